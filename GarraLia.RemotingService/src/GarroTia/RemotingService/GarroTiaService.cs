/*
 * Runs the remoting server as a Windows service. OnStart may rewrite the config file's channel
 * "authorizedGroup" attribute, stores the service name and handle in static fields, and queues
 * StartRemotingServer on a thread-pool thread, so OnStart returns without waiting for the server.
 * The worker optionally waits for a debugger, resumes aborted backups when started with "/update",
 * loads remoting from the config file and starts device watching with StopService as its stop
 * callback. OnStop and OnShutdown both go through StopRemoting, which unregisters the channels and
 * disposes the static server.
 */
using GarroTia.RemotingServer;
using GarroTia.RemotingSharedLib;
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Xml;
using System.Security.AccessControl;
using System.Threading;

namespace GarroTia.RemotingService
{
    public partial class GarroTiaService : ServiceBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("GarroTiaService");
        /// <summary>
        /// Assigned on the worker thread and cleared by StopRemoting, so it stays null if the
        /// worker fails before construction or has not reached it yet.
        /// </summary>
        private static RemotingServer.RemotingServer _remotingServer;
        private static string _serviceName;
        private static IntPtr _serviceHandle;
        private IContainer components = null;

        public GarroTiaService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            Logger.InfoFormat("================== Remoting Service has started {0}", SoftwareInfo.Version);
            try
            {
                // A service starts in the system directory, so relative paths would otherwise
                // resolve there instead of the install folder.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // The rewrite runs only when a channel named "ipc" is already registered at this
                // point. The saved file is the same configFile that InitializeRemoting later
                // loads.
                if (ChannelServices.GetChannel("ipc") != null)
                {
                    var fileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    var document = new XmlDocument();
                    // A null resolver stops Load from fetching external DTDs or entities
                    // referenced by the file.
                    document.XmlResolver = null;
                    document.Load(fileName);
                    var node = document.SelectSingleNode("//channel");
                    // Translating the World SID gives the local name of the Everyone group, for
                    // example "Everyone" on an English system, without hardcoding it. A missing
                    // channel node or attribute throws, which reaches the catch and stops the
                    // service.
                    var user = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;
                    // The file is saved only when the value differs, so an already-correct file is
                    // left untouched.
                    if (node.Attributes["authorizedGroup"].Value != user.Value)
                    {
                        node.Attributes["authorizedGroup"].Value = user.Value;
                        document.Save(fileName);
                    }
                }
                _serviceName = ServiceName;
                _serviceHandle = ServiceHandle;
                // The args array is the work-item state and is cast back to string[] in
                // StartRemotingServer.
                ThreadPool.QueueUserWorkItem(StartRemotingServer, args);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error when remoting service start", ex);
                Stop();
            }
        }

        private void StartRemotingServer(object param)
        {
            // Needs an exact "/update" element; "/UPDATE" or "/update=1" do not match.
            var upgrade = ((string[]) param).Contains("/update");
            try
            {
                using (var key = RemotingSharedLib.Utils.RegistryHelper.GetProfileKey())
                {
                    // A profile value WaitDebuggerAttached of 1 makes startup poll every 100 ms
                    // until a debugger attaches, then break into it.
                    if (key != null && (int) key.GetValue("WaitDebuggerAttached", 0) == 1)
                    {
                        while (!Debugger.IsAttached)
                        {
                            Thread.Sleep(100);
                        }
                        Debugger.Break();
                    }
                }
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                var configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                _remotingServer = new RemotingServer.RemotingServer();
                if (upgrade)
                {
                    Logger.WarnFormat("Complete scheduled backups after upgrade to {0}", SoftwareInfo.Version);
                    // Runs before InitializeRemoting, and only on the upgrade path.
                    _remotingServer.ResumeAbortedBackups(true);
                }
                _remotingServer.InitializeRemoting(configFile, false);
                Logger.Info("Remoting service is started");
                // The server gets the handle and name cached in OnStart and can call StopService
                // to stop the whole service.
                _remotingServer.StartWatchDevices(_serviceName, _serviceHandle, StopService);
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the service stays in the running state, unlike
                // failures in OnStart, which call Stop.
                Logger.Error("Unexpected error when remoting service start", ex);
            }
        }

        private void StopService()
        {
            Stop();
        }

        protected override void OnStop()
        {
            Logger.Info("Stopping remoting service... (manual stop)");
            StopRemoting();
            base.OnStop();
        }

        protected override void OnShutdown()
        {
            Logger.Info("Stopping remoting service... (shutdown)");
            StopRemoting();
            base.OnShutdown();
        }

        /// <summary>
        /// Each channel is unregistered in its own try, so one failure is logged and the rest are
        /// still removed before the server is disposed.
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
                    Logger.Error("Cannot unregister remoting channel", ex);
                }
            }
            if (_remotingServer != null)
            {
                _remotingServer.Dispose();
                _remotingServer = null;
            }
            Logger.InfoFormat("================== Remoting Service has stopped {0}", SoftwareInfo.Version);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "GarraLia Service";
        }

        #endregion
    }
}
