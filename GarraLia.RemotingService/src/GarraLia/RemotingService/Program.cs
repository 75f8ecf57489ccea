/*
 * Process entry point. It applies the DataFolder override, sets up the native DLL path and loads
 * the embedded NLog configuration. It then runs the service through ServiceBase.Run, which blocks
 * until the service stops, and finally flushes NLog.
 */
using System;
using System.IO;
using System.Xml;
using System.ServiceProcess;
using NLog;
using GarraLia.IOSystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.Services;
using GarraLia.Utils.Extensions.Core;
using GarraLia.Utils.Threading;

namespace GarraLia.RemotingService
{
    static class Program
    {
        private static void Main()
        {
            string folder = new RegistryHelper().GetKeyValue("DataFolder", "");
            if (!folder.IsNullOrEmpty())
            {
                SpecialFolder.CommonApplicationData = folder;
            }

            // Runs before any service code is created, so native libraries resolve from the
            // configured path.
            AssemblyHelper.InitNativeDllPath();

            Type currentType = typeof(Program);
            string resource = currentType.Namespace + ".NLog.config";

            using (Stream resourceStream = currentType.Assembly.GetManifestResourceStream(resource))
            using (XmlReader reader = XmlReader.Create(resourceStream))
            {
                NLog.Config.XmlLoggingConfiguration config = new NLog.Config.XmlLoggingConfiguration(reader, ".");

                if (!folder.IsNullOrEmpty())
                {
                    config.Variables["logDirectory"] = SpecialFolder.CommonApplicationData;
                }

                LogManager.Configuration = config;
                LogManager.ReconfigExistingLoggers();
            }

            ServiceBase[] servicesToRun =
            {
                new GarroTiaService()
            };

            ServiceBase.Run(servicesToRun);

            // Reached only after ServiceBase.Run returns; it flushes pending log messages before
            // the process exits.
            LogManager.Shutdown();
        }
    }
}
