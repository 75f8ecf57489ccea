/*
 * Installs the program as an automatically started LocalSystem service. Install records the
 * DP_TargetDir setup parameter. After installation, it logs every context parameter, copies the
 * referenced assemblies of a client executable from a source folder into the client folder, and
 * starts the installed service. Log writes each message to the installer context and appends it to
 * a text file, ignoring any errors.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.ServiceProcess;
using System.IO;

namespace GarraLia.RemotingService
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Filled in by Install from the DP_TargetDir parameter.
        /// </summary>
        string _install_path = "";

        public ProjectInstaller()
        {
            InitializeComponent();

            AfterInstall += ProjectInstaller_AfterInstall;
            BeforeInstall += ProjectInstaller_BeforeInstall;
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
        /// base.Install runs first. TargetDir is then stored in savedState, which the Installer
        /// framework hands to the later commit, rollback and uninstall phases.
        /// </summary>
        public override void Install(IDictionary savedState)
        {
            Log("Install");

            string targetDir = Context.Parameters["DP_TargetDir"];
            this._install_path = targetDir;

            BeforeInstallScene(targetDir);

            base.Install(savedState);
            savedState.Add("TargetDir", targetDir);
        }

        /// <summary>
        /// Scans all services for the name set in the designer. It waits through StopPending and
        /// starts the service only when it is Stopped. A running or missing service is left as it
        /// is.
        /// </summary>
        private void StartService()
        {
            Log("StartService");
            ServiceController[] scServices;
            scServices = ServiceController.GetServices();

            ServiceController sc = null;

            foreach (ServiceController scTemp in scServices)
            {
                if (scTemp.ServiceName == this.serviceInstaller1.ServiceName)
                    sc = scTemp;
            }

            if (sc != null)
            {
                if (sc.Status == ServiceControllerStatus.StopPending)
                {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                }

                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }
            }
        }
        /// <summary>
        /// Paths are built by plain concatenation with no separator after targetDir. For example,
        /// targetDir "C:\App\", client folder "Client" and client "Client.exe" give
        /// "C:\App\Client\Client.exe", so targetDir must end with a separator.
        /// </summary>
        void CopyReferencedDLLs()
        {
            Log("CopyReferencedDLLs");
            string targetDir = Context.Parameters["DP_TargetDir"];
            string targetClientFolder = Context.Parameters["DP_TargetClientFolder"];
            string targetClient = Context.Parameters["DP_TargetClient"];
            string sourceFolder = Context.Parameters["DP_SourceFolder"];
            string file = string.Format("{0}{1}\\{2}", targetDir, targetClientFolder, targetClient);
            string assemblyDir = string.Format("{0}{1}", targetDir, sourceFolder);
            Log("Loading assembly from path " + file);
            // ReflectionOnlyLoadFrom reads metadata only, so the reference list can be read
            // without running the client's code.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.ReflectionOnlyLoadFrom(file);
            var names = new System.Collections.Generic.List<System.Reflection.AssemblyName>(assembly.GetReferencedAssemblies());

            var setupInfo = new System.AppDomainSetup()
            {
                ApplicationName = "setupInstallerApp",
                ApplicationBase = assemblyDir,
                ShadowCopyFiles = "false"
            };
            AppDomain newAppDomain = AppDomain.CreateDomain("setupInstallerDomain", null, setupInfo);
            foreach (System.Reflection.AssemblyName name in names)
            {
                System.Reflection.Assembly ass = null;
                try
                {
                    // Each reference is looked up as Name.dll in the source folder. References
                    // with no such file, such as framework assemblies, fail here, are logged and
                    // are skipped.
                    ass = System.Reflection.Assembly.LoadFile(assemblyDir + Path.DirectorySeparatorChar + name.Name + ".dll");
                }
                catch (Exception e)
                {
                    Log("Assembly.LoadFile " + name.Name + e.Message);
                    continue;
                }

                string oldLocation = ass.Location;
                string newLocation = string.Format("{0}{1}\\{2}", targetDir, targetClientFolder, name.Name + ".dll");
                if (File.Exists(oldLocation) && oldLocation != null)
                {
                    try
                    {
                        // Overwrites an existing file of the same name in the client folder.
                        File.Copy(oldLocation, newLocation, true);
                        Log(string.Format("Assembly {0} was copied to client app directory ", oldLocation));
                    }
                    catch (Exception e)
                    {
                        Log("File.Copy" + oldLocation + " " + e.Message);
                    }
                }
            }

            AppDomain.Unload(newAppDomain);
        }

        /// <summary>
        /// base.OnAfterInstall raises the AfterInstall event. Exceptions from copying or starting
        /// are logged and not rethrown, so they do not fail the installation.
        /// </summary>
        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            Log("OnAfterInstall");
            foreach (System.Collections.DictionaryEntry parameterKVP in Context.Parameters)
            {
                string key = System.Convert.ToString(parameterKVP.Key);
                string val = System.Convert.ToString(parameterKVP.Value);
                Log(string.Format("Key {0} Value {1}", key, val));
            }
            base.OnAfterInstall(savedState);
            
            try
            {
                CopyReferencedDLLs();
                StartService();
            }
            catch(Exception e)
            {
                Log(e.Message);
            }
        }
		
        /// <summary>
        /// The file is opened and closed for each message. Any failure, including a missing folder,
        /// is ignored so that logging never interrupts installation.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                Context.LogMessage(message);
                var sw = new StreamWriter(@"C:\temp" + "/GarroTiaInstall.txt", true);
                sw.WriteLine(message);
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handler wired to serviceInstaller1 in InitializeComponent; it only records that the
        /// event fired.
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
