/*
 * Process entry point that prepares logging and then hosts GarroTiaService. It first lets a
 * registry value "DataFolder" override the common application data folder, initializes the native
 * DLL path, and configures log4net from a log4net.xml beside the executable. If that file is
 * missing or cannot be opened, it falls back to the embedded resource.
 */
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;
using GarroTia.Utils.Threading;
using log4net;
using log4net.Config;
using log4net.Util;
using Microsoft.Win32;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.RemotingService
{
    static class Program
    {
        public static string Log4NetConfigFile
        {
            get { return Path.Combine(Application.StartupPath, "log4net.xml"); }
        }

        static void Main()
        {
            Stream stream = null;
            SpecialFolder.CommonApplicationData = RegistryHelper.GetKeyValue("DataFolder", SpecialFolder.CommonApplicationData);
            AssemblyHelper.InitNativeDllPath();
            try
            {
                if (File.Exists(Log4NetConfigFile))
                {
                    try
                    {
                        stream = File.OpenRead(Log4NetConfigFile);
                    }
                    catch
                    {
                    }
                }
                if (stream == null)
                {
                    var currentNamespace = typeof(Program);
                    // For example, "GarroTia.RemotingService" + "." + "log4net.xml" gives the
                    // resource name "GarroTia.RemotingService.log4net.xml".
                    string resourceName = currentNamespace.Namespace + "." + Path.GetFileName(Log4NetConfigFile);
                    stream = currentNamespace.Assembly.GetManifestResourceStream(resourceName);
                }
                // Set before Configure, because the configuration is read there and can refer to
                // these properties.
                GlobalContext.Properties["CommonApplicationData"] = SpecialFolder.CommonApplicationData;
                GlobalContext.Properties["LogFilename"] = @"logfile.txt";
                XmlConfigurator.Configure(stream);
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }

            // Blocks until the service control manager stops the service.
            ServiceBase.Run(new ServiceBase[] {
                    new GarroTiaService() });
        }
    }
}
