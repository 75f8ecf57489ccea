/*
 * Hosts the remoting server as a Windows service. On start it points the ipc channel's
 * authorizedGroup in the application config file at the local name of the world SID. It then
 * builds a Unity container on a thread-pool thread, publishes it through CommonServiceLocator,
 * resolves the remoting server and starts it from that same config file. Stop and shutdown both
 * unregister every remoting channel and dispose the server. The static fields carry the server,
 * container and service identity between OnStart, the worker thread and the stop path.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Security.Principal;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Xml;
using CommonServiceLocator;
using NLog;
using GarraLia.Business;
using GarraLia.Communication.OAuth;
using GarraLia.ControlStation;
using GarraLia.Native.Vds;
using GarraLia.IOSystem;
using GarraLia.IOSystem.DiscUtils;
using GarraLia.IOSystem.FileSystem;
using GarraLia.IOSystem.GroupSystem;
using GarraLia.IOSystem.GroupSystem.CustomApplications;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.Services;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.Logger;
using GarraLia.RemotingServer;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.DataAccess.LevelDB;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.Utils.Extensions.Core;
using GarraLia.VMwareLib;
using Unity;
using Unity.Lifetime;
using Unity.ServiceLocation;
using CryptoManager = GarraLia.IOSystem.Services.CryptoManager;
using EnvironmentService = GarraLia.IOSystem.Services.EnvironmentService;
using RegistryHelper = GarraLia.IOSystem.Services.RegistryHelper;

namespace GarraLia.RemotingService
{
    public class GarroTiaService : ServiceBase
    {
        /// <summary>
        /// Set by StartRemotingServer on a pool thread and read and cleared by StopRemoting. If the
        /// service stops before the worker resolves the server, this is still null and disposal is
        /// skipped.
        /// </summary>
        private static RemotingServer.RemotingServer _remotingServer;
        /// <summary>
        /// A new container is created on each start. All registrations must be in place before the
        /// remoting server is resolved from it.
        /// </summary>
        private static UnityContainer _container;
        /// <summary>
        /// Copied from ServiceBase in OnStart so the worker thread can pass the name and handle to
        /// StartWatchDevices.
        /// </summary>
        private static string _serviceName;
        private static IntPtr _serviceHandle;

        /// <summary>
        /// Created when the type loads, before any configuration is set; InitLogger replaces it
        /// once the embedded configuration is applied.
        /// </summary>
        static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// InitializeComponent sets ServiceName before the logger is configured.
        /// </summary>
        public GarroTiaService()
        {
            InitializeComponent();
            InitLogger();
        }

        /// <summary>
        /// A non-empty DataFolder registry value redirects CommonApplicationData and overrides the
        /// NLog logDirectory variable. With an empty value, the embedded config keeps its own
        /// directory.
        /// </summary>
        private void InitLogger()
        {
            string logFolder = new RegistryHelper().GetKeyValue("DataFolder", "");
            if (!logFolder.IsNullOrEmpty())
            {
                SpecialFolder.CommonApplicationData = logFolder;
            }

            // NLog should be initialized before because some events may occur during components registration
            Type currentType = typeof(Program);
            string resource = currentType.Namespace + ".NLog.config";

            // The resource name is the namespace of Program plus ".NLog.config". If no such
            // embedded resource exists, the stream is null and XmlReader.Create throws, which
            // fails service construction.
            using (Stream resourceStream = currentType.Assembly.GetManifestResourceStream(resource))
            using (XmlReader reader = XmlReader.Create(resourceStream))
            {
                NLog.Config.XmlLoggingConfiguration config = new NLog.Config.XmlLoggingConfiguration(reader, ".");

                if (!logFolder.IsNullOrEmpty())
                {
                    config.Variables["logDirectory"] = SpecialFolder.CommonApplicationData;
                }

                LogManager.Configuration = config;
                // Applies the new configuration to loggers that were created before it, such as
                // the static field.
                LogManager.ReconfigExistingLoggers();
                _logger   = LogManager.GetCurrentClassLogger();
                _logger.Info("----------------------------- Logger folder is  " + logFolder +
                             " ------------------------------------------------------------");
            }
        }

        /// <summary>
        /// OnStart returns right after queuing the worker, so failures inside StartRemotingServer
        /// are only logged and the service keeps running. Only the config rewrite below can stop
        /// the service from here.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            _logger.Info("================== Remoting Service has started {0}", SoftwareInfo.Version);

            try
            {
                // A service process starts with the system directory as its current directory.
                // Resetting it makes relative paths resolve against the executable's folder.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // Fix authorized group in app.config/machine.config (*) to CURRENT environment (fixed)
                // (*) - We can't change authorizedGroup for ipc after install (and it marked maximum restrictive by default),
                // because remote client can be different and resolve missing authorizationGroup as non optimal (old) builtIn UserAccountName("Everyone")
                if (ChannelServices.GetChannel("ipc") != null)
                {
                    // The config file is edited here, before the worker is queued, because
                    // InitializeRemoting later reads this same file.
                    var appConfilgFileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.Load(appConfilgFileName);
                    // Takes the first channel element anywhere in the document. If it has no
                    // authorizedGroup attribute, the indexer returns null and the access throws,
                    // which lands in the catch below and stops the service.
                    XmlNode channelSection = xDoc.SelectSingleNode("//channel");

                    // The world SID is translated rather than hard-coded because the account name
                    // is localized, for example "Everyone" on an English system.
                    var worldSid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                    NTAccount AccountEveryone = worldSid.Translate(typeof(System.Security.Principal.NTAccount)) as System.Security.Principal.NTAccount;
                    // The file is saved only when the value differs, so an already matching config
                    // is left untouched.
                    if (channelSection.Attributes["authorizedGroup"].Value != AccountEveryone.Value)
                    {
                        channelSection.Attributes["authorizedGroup"].Value = AccountEveryone.Value;
                        xDoc.Save(appConfilgFileName);
                    }
                }

                _serviceName = ServiceName;
                _serviceHandle = ServiceHandle;

                // The start arguments are passed on so the worker can look for "/update".
                ThreadPool.QueueUserWorkItem(StartRemotingServer, args);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unexpected error when remoting service start");
                Stop();
            }
        }

        /// <summary>
        /// Steps run in this order: create the container, register types, set the locator, resolve
        /// the server, resume backups, initialize remoting, then watch devices. An exception at any
        /// step skips all later steps and is only logged.
        /// </summary>
        private void StartRemotingServer(object param)
        {
            // The match is exact and case-sensitive, so "/Update" does not trigger the backup
            // resume.
            var bUpdate = ((string[]) param).Contains("/update");
            try
            {
                var registryHelper = new RegistryHelper();
                // With this registry flag set, startup polls every 100 ms and does not continue
                // until a debugger attaches, and then it breaks into it.
                if (registryHelper.GetKeyValue("WaitDebuggerAttached", false))
                {
                    while (!System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    System.Diagnostics.Debugger.Break();
                }

                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                var appConfilgFileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

                _container = new UnityContainer();
                RegisterContainerTypes(_container);

                // Registered after RegisterContainerTypes and before any Resolve, so every later
                // resolution sees this single EnvironmentService instance.
                _container.RegisterInstance<GarraLia.ServiceCommon.Environment.IEnvironment>(new EnvironmentService());

                var srvLocator = new UnityServiceLocator(_container);
                // The locator is installed before Business.Service is built and before any
                // resolution, so code reached from those steps can use ServiceLocator.
                ServiceLocator.SetLocatorProvider(() => srvLocator);

                // The instance is not kept; only its constructor runs with the container.
                new GarraLia.Business.Service(_container);

                // Resolves the concrete type directly. The IRemotingServer mapping is transient,
                // so resolving it elsewhere creates a different instance.
                _remotingServer    = _container.Resolve<GarraLia.RemotingServer.RemotingServer>();

                if (bUpdate)
                {
                    _logger.Warn("Complete scheduled backups after upgrade to {0}", SoftwareInfo.Version);
                    _remotingServer.ResumeAbortedBackups(true);
                }

                _remotingServer.InitializeRemoting(appConfilgFileName, false);

                _logger.Info("Remoting service is started");

                // StopService is passed as the callback, so the device watcher can stop the whole
                // service.
                _remotingServer.StartWatchDevices(_serviceName, _serviceHandle, StopService);
            }
            catch (Exception ex)
            {
                // Stop is not called here, so after a failure the service stays running without a
                // remoting server.
                _logger.Error(ex, "Unexpected error when remoting service start");
            }
        }

        /// <summary>
        /// Types registered with ContainerControlledLifetimeManager resolve to a single instance
        /// per container. Types registered without a lifetime manager get a new instance on each
        /// resolve.
        /// </summary>
        private void RegisterContainerTypes(IUnityContainer container)
        {
            container.RegisterType<IBrowserFactory, BrowserFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<IControlStationManager, ControlStationManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICustomApplications, CustomApplicationsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDiskService, ReadOnlyDiskService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileSystem, FileSystemService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IGroupBrowserManager, GroupBrowserManager>();
            container.RegisterType<IImpersonation, WindowsImpersonation>(new ContainerControlledLifetimeManager());

            // These extensions are added partway through registration and affect builds done after
            // they are added. LogCreation supplies NLog.ILogger dependencies through NLogFactory.
            container
                .AddNewExtension<BuildTracking>()
                .AddNewExtension<LogCreation<NLog.ILogger, NLogFactory>>();

            container.RegisterType<IOAuthProvider, OAuthServiceProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServicePlatformFactory, ServicePlatformFactory>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceSaveSetManager, ServiceSaveSetManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceConfig, ServiceConfig>(new ContainerControlledLifetimeManager());
            container.RegisterType<GarraLia.Business.Logs.UserCommandLogger>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVirtualDisk, VirtualDiskService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IOSHelper, OSHelperWin>(new ContainerControlledLifetimeManager());
            container.RegisterType<ICryptoManager, CryptoManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILocalConfig, RegistryHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISystemInfoBuilder, SystemInfoBuilder>();
            container.RegisterType<IVssHelper, VssHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IVmMachine, VmMachine>();
            container.RegisterType<IVmHost, VmWareHost>();

            container.RegisterType<IHashDataRepository<IHeaderIndexData>, HashDataRepository>();
            container.RegisterType<IHashRepository, HashRepository>();

            container.RegisterType<IRemotingServer, RemotingServer.RemotingServer>();
            container.RegisterType<IRemotingSaveSetManager, RemotingSaveSetManager>();
            container.RegisterType<IRemotingConfig, RemotingConfig>();
            container.RegisterType<IRemotingSaveSet, RemotingSaveSet>();
        }


        /// <summary>
        /// Parameterless wrapper that matches the callback StartWatchDevices expects.
        /// </summary>
        private void StopService()
        {
            Stop();
        }

        /// <summary>
        /// Remoting is torn down before the base class completes the stop.
        /// </summary>
        protected override void OnStop()
        {
            _logger.Info("Stopping remoting service... (manual stop)");
            StopRemoting();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            _logger.Info("Stopping remoting service... (shutdown)");
            StopRemoting();
            base.OnShutdown();
        }

        /// <summary>
        /// Each channel is unregistered in its own try block, so one failure is logged and does not
        /// keep the other channels registered.
        /// </summary>
        private void StopRemoting()
        {
            foreach (var channel in ChannelServices.RegisteredChannels)
            {
                try
                {
                    ChannelServices.UnregisterChannel(channel);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Cannot unregister remoting channel");
                }
            }

            if (_remotingServer != null)
            {
                _remotingServer.Dispose();
                // Clearing the field makes a second call, such as a shutdown after a stop, skip
                // disposal.
                _remotingServer = null;
            }

            _logger.Info("================== Remoting Service has stopped {0}", SoftwareInfo.Version);
        }
        #region Component Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "GarraLia Service";
        }

        #endregion
    }
}
