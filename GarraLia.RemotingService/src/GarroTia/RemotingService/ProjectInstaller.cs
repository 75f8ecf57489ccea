/*
 * Installer picked up through RunInstaller(true) that installs the service as LocalSystem with
 * automatic start. Install stores the DP_TargetDir parameter in the saved state as "TargetDir".
 * OnAfterInstall runs the base step, logs every context parameter, copies the DLLs that the client
 * executable references from the source folder into the client folder, and then starts the
 * service. Each step logs through Log, which writes to the install context and also appends to a
 * text file, ignoring any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Linq;

namespace GarroTia.RemotingService
{
    /// <summary>
    /// Defines project service installer class.
    /// </summary>
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        private string _install_path;

        public ProjectInstaller()
        {
            InitializeComponent();
            // These handlers are added on top of the designer-wired serviceInstaller1 handlers,
            // and like them only log.
            AfterInstall += new InstallEventHandler(ProjectInstaller_AfterInstall);
            BeforeInstall += new InstallEventHandler(ProjectInstaller_BeforeInstall);

        }


        void ProjectInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            Log("ProjectInstaller_BeforeInstall");
        }

        void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            Log("ProjectInstaller_AfterInstall");

        }

        private void BeforeInstallScene(string install_path)
        {

        }


        /// <summary>
        /// Performs the installation and records the target directory
        /// in the saved state.
        /// </summary>
        /// <param name="savedState"></param>

        public override void Install(IDictionary savedState)
        {
            Log("Install");
            // Taken from the installer context parameters; it is null when the parameter is not
            // passed.
            var install_path = Context.Parameters["DP_TargetDir"];
            _install_path = install_path;

            BeforeInstallScene(install_path);

            base.Install(savedState);
            // Added after base.Install succeeds; Add throws if "TargetDir" is already present in
            // the saved state.
            savedState.Add("TargetDir", install_path);
        
    }

        /// <summary>
        /// Starts installed service. 
        /// </summary>
        private void StartService()
        {
            Log("StartService");
            // Scans all services for the name given to serviceInstaller1. If none matches, nothing
            // happens. A stop-pending service is waited on with no timeout, and only a stopped
            // service is started.
            ServiceController[] services = ServiceController.GetServices();
            ServiceController service = null;
            foreach (ServiceController sc in services)
            {
                if (sc.ServiceName == serviceInstaller1.ServiceName)
                {
                    service = sc;
                }
            }
            if (service != null)
            {
                if (service.Status == ServiceControllerStatus.StopPending)
                {
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                if (service.Status == ServiceControllerStatus.Stopped)
                    service.Start();
            }
        }

        /// <summary>
        /// Copies referenced assemblyes to application folder.
        /// </summary>
        private void CopyReferencedDLLs()
        {
            Log("CopyReferencedDLLs");

            string path = Context.Parameters["DP_TargetDir"];
            string client_folder = Context.Parameters["DP_TargetClientFolder"];
            string client_name = Context.Parameters["DP_TargetClient"];
            string source_folder = Context.Parameters["DP_SourceFolder"];

            // No separator is inserted after path, so DP_TargetDir must end with one. For example,
            // "C:\App\" + "Client" + "\" + "Client.exe" gives "C:\App\Client\Client.exe", and
            // _domain_path becomes "C:\App\" + source folder.
            string _path = String.Format("{0}{1}\\{2}", path, client_folder, client_name);
            string _domain_path = String.Format("{0}{1}",path,source_folder);

            Log("Loading assembly from path " + _path);

            // A reflection-only load reads the client's reference list without running its code.
            List<AssemblyName> _assembly_names = new List<AssemblyName>(Assembly.ReflectionOnlyLoadFrom(_path).GetReferencedAssemblies());
            AppDomainSetup domaininfo = new AppDomainSetup();
            domaininfo.ApplicationName = "setupInstallerApp";
            domaininfo.ApplicationBase = _domain_path;
            domaininfo.ShadowCopyFiles = "false";
            AppDomain _setupDomain = AppDomain.CreateDomain("setupInstallerDomain", null, domaininfo);

            foreach (AssemblyName _name in _assembly_names)
            {
                Assembly _referenced_assembly = null;
                try
                {
                    // Each reference is looked up as <Name>.dll in the source folder; any that
                    // cannot be loaded is logged and skipped.
                    _referenced_assembly = Assembly.LoadFile(_domain_path + Path.DirectorySeparatorChar + _name.Name + ".dll");
                }
                catch (Exception _ex)
                {
                    Log("Assembly.LoadFile " + _name.Name + _ex.Message);
                    continue;
                }

                string  s1 = _referenced_assembly.Location;
                // The target is <path><client_folder>\<Name>.dll, and an existing file there is
                // overwritten.
                string s2 = String.Format("{0}{1}\\{2}", path, client_folder, _name.Name + ".dll");
                string s3 = s1;
                if (File.Exists(s3) && s3 != null)
                {
                    try
                    {
                        File.Copy(s3, s2, true);
                        Log(String.Format("Assembly {0} was copied to client app directory ", s1));
                    }
                    catch (Exception s4)
                    {
                        Log("File.Copy" + s1 + " " + s4.Message);
                    }
                }
            }
            AppDomain.Unload(_setupDomain);
        }

        /// <summary>
        /// Executes after 
        /// </summary>
        /// <param name="savedState"></param>

        protected override void OnAfterInstall(IDictionary savedState)
        {
            Log("OnAfterInstall");
            foreach (DictionaryEntry entry in Context.Parameters)
            {
                string key = Convert.ToString(entry.Key);
                string value = Convert.ToString(entry.Value);
                Log(String.Format("Key {0} Value {1}", key, value));
            }
            base.OnAfterInstall(savedState);
            // Both steps share one try, so a copy failure also skips StartService. The exception
            // is only logged and is not rethrown from OnAfterInstall.
            try
            {
                CopyReferencedDLLs();
                StartService();
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
        }

        private void Log(string message)
        {
            try
            {
                Context.LogMessage(message);
                // Resolves to "C:\temp/GarroTiaInstall.txt", opened in append mode. A missing
                // folder or any other write error is swallowed by the empty catch.
                string fileName = String.Format("{0}{1}/GarroTiaInstall.txt", "C:\\temp", "");
                StreamWriter w = new StreamWriter(fileName, true);
                w.WriteLine(message);
                w.Close();
            }
            catch (Exception)
            {

            }
       }

        /// <summary>
        /// Wired in InitializeComponent to serviceInstaller1's AfterInstall event; it only logs.
        /// </summary>
        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            Log("serviceInstaller1_AfterInstall");
        }

        private void serviceInstaller1_BeforeInstall(object sender, InstallEventArgs e)
        {
            Log("serviceInstaller1_BeforeInstall");
        }
    }
}
