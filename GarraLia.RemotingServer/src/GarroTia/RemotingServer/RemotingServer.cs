/*
 * Runs a long-lived backend object that clients reach through .NET Remoting over an IPC channel,
 * and optionally through a WCF service host. The constructor runs InitServer in a fixed order:
 * load preferences; build the save-set manager, the HTTP protocol provider with its interception
 * proxy and the job scheduler; publish them through a Unity container as the global service
 * locator; then authenticate, synchronize configuration, load save sets and start scheduling.
 * Connected clients live in _activeClients, keyed by identifier. Server-side events such as
 * application events, credential prompts, validation prompts and device or file changes are fanned
 * out to a snapshot of that table. A client whose remote call throws RemotingException is dropped.
 * InitializeRemoting must be called after construction to expose this instance on the channel, and
 * Dispose tears the pieces down again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using GarroTia.Business;
using GarroTia.Communication.Protocols;
using GarroTia.IOSystem.FileSystem;
using GarroTia.IOSystem.GroupSystem;
using GarroTia.IOSystem.Impersonation;
using GarroTia.IOSystem.ShadowCopy;
using GarroTia.RemotingServer.Events;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Core;
using Castle.DynamicProxy;
using HttpNamespaceManager.Lib;
using log4net;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using GarraLia.Logger;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using RalteZo.Backup.API;

namespace GarroTia.RemotingServer
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remoting clients hold a proxy to this one instance
    /// rather than a serialized copy. Returning null from InitializeLifetimeService keeps that
    /// proxy from expiring while the host runs.
    /// </summary>
    public class RemotingServer : MarshalByRefObject, IRemotingServer, IApplicationEventLogger, IOoTweaking, IDisposable
    {
        private readonly ILog _logger = LogManager.GetLogger("RemotingServer");
        /// <summary>
        /// Maps each client's Identifier to its IRemotingClient callback object. Connect and
        /// Disconnect write through a synchronized wrapper. The broadcast helpers iterate an array
        /// snapshot from GetActiveClients, so removing a dead client inside the loop does not
        /// disturb the enumeration.
        /// </summary>
        private readonly Hashtable _activeClients = new Hashtable();
        public IPreferencesManager PreferencesManager { get; set; }
        /// <summary>
        /// Static, so every instance shares it. Connect registers each client's completion
        /// callbacks here under the named keys "onBackupEnded", "onRestoreEnded" and "onSyncEnded".
        /// </summary>
        public static readonly EventBroker EventBroker = new EventBroker();

        // used to communicate with the garrotia server
        private HttpProtocolProvider _localProtocolProvider;
        /// <summary>
        /// Interface proxy around _localProtocolProvider; calls made on it pass through the
        /// CommunicationProviderProxy interceptor first. Calls made on _localProtocolProvider
        /// directly, such as GetSoftwareConfiguration, SendSoftwareInstallInfos and
        /// GetReportStatusInfo, do not pass through that interceptor.
        /// </summary>
        private IHttpProtocolProvider _localProtocolProviderProxy;
        // JobScheduler for this server
        private JobScheduler _jobScheduler;

        /// <summary>
        /// Created after the Unity container, because it receives that container together with the
        /// save-set manager and this server.
        /// </summary>
        private RemotingConfig _remotingConfig;
        private RemotingSaveSetManager _remotingSaveSetManager;

        /// <summary>
        /// Source of the application events that OnEventAdded forwards to clients; GetEvents and
        /// AddEvent delegate to it.
        /// </summary>
        private readonly IApplicationEventLogger _eventLogger = new ApplicationEventLogger();
        private IApplicationPreferences _preferences;
        private Log4NetCleaner _log4NetCleaner;

        private NetworkStatusWatcher _networkStatusWatcher;

        /// <summary>
        /// Assigned at the end of the constructor whether or not InitServer threw, so Poll reports
        /// true as soon as construction returns.
        /// </summary>
        private readonly bool _isReady;
        private IUnityContainer _container;
        /// <summary>
        /// Guards Dispose(bool) so the teardown steps run only on the first call.
        /// </summary>
        private bool _disposedValue;
        private ServiceHost _apiService;
        /// <summary>
        /// Any exception from InitServer is logged and swallowed, so the object is still created.
        /// The two static event subscriptions sit after InitServer inside the same try, so they are
        /// made only when initialization completed without throwing.
        /// </summary>
        public RemotingServer()
        {
            try
            {
                InitServer();

                GarraLia.ServiceCommon.Environment.UserValidationHelper.Instance.UserValidationNeeded +=
                    UserValidationHelperUserValidationNeeded;

                ImpersonationProxy.NetworkShareCredentialsNeeded += ImpersonationHelperNetworkShareCredentialsNeeded;
            }
            catch (Exception exception)
            {
                _logger.Error("Cannot create remoting server", exception);
            }
            _isReady = true;
        }

        /// <summary>
        /// Preferences are loaded first because nearly every later step reads them. The container
        /// is built only after the protocol proxy and the job scheduler exist, because
        /// RegisterInstance captures those objects. Everything after RegisterUnityContainer,
        /// including the IEnvironment lookup in the retry loop, relies on the service locator it
        /// installs.
        /// </summary>
        private void InitServer()
        {
            // The false argument is passed as is to PreferencesManager; the resulting instance is
            // also registered in the container and used by SetUserPaths.
            PreferencesManager = new PreferencesManager(false);

            _preferences = PreferencesManager.LoadApplicationPreferences();
            // The rolling-day limit comes from the preferences just loaded, so the cleaner is
            // created after them.
            _log4NetCleaner = new Log4NetCleaner(_preferences.Local.MaxRollingDays);

            // The manager receives a synchronized wrapper over the same hashtable, so it sees the
            // clients added by Connect.
            _remotingSaveSetManager = new RemotingSaveSetManager(Hashtable.Synchronized(_activeClients));

            _logger.Info("Save set manager started");

            // init communication channels
            _localProtocolProvider = new HttpProtocolProvider
            {
                ServerUrl = _preferences.Local.UserURI,
                UserWorkspace = _preferences.Local.UserWorkspace,
                Language = _preferences.Local.Language
            };

            // Castle DynamicProxy generates the runtime proxy type; CreateInterfaceProxyWithTarget
            // routes each interface call through the given interceptor before the call reaches the
            // target.
            var proxyGenerator = new ProxyGenerator();

            _localProtocolProviderProxy = (IHttpProtocolProvider)proxyGenerator
                .CreateInterfaceProxyWithTarget(typeof(IHttpProtocolProvider), _localProtocolProvider,
                    new CommunicationProviderProxy());

            // The scheduler wraps the save-set manager; it is started near the end of
            // initialization, after save sets may have been loaded.
            _jobScheduler = new JobScheduler(_remotingSaveSetManager);

            RegisterUnityContainer();

            _remotingConfig = new RemotingConfig(_container, _remotingSaveSetManager, this);

            // Records the UTC instant from which the user command logger counts commands.
            UserCommandLogger.StartLoggingDate = DateTime.UtcNow;
            _logger.Info("Server configuration loaded");

            // The API host is opened before the web proxy is set and before authentication, so the
            // WCF service can be reachable while save sets are still loading.
            StartAPIService();

            // Stays null when UseProxy is false, and that null is assigned to the provider so no
            // explicit web proxy is used.
            WebProxy proxy = null;
            if (_preferences.Local.UseProxy)
            {
                proxy = new WebProxy(_preferences.Local.ProxyHostName, _preferences.Local.ProxyTCPPort);
                proxy.UseDefaultCredentials = false;
                // The proxy password is stored encrypted in the preferences and decrypted with
                // LocalDecrypt only here.
                proxy.Credentials = new NetworkCredential(
                    _preferences.Local.ProxyUserName,
                    CryptoManager.LocalDecrypt(_preferences.Local.ProxyPassword),
                    _preferences.Local.ProxyDomain);
            }

            _localProtocolProviderProxy.Proxy = proxy;
            _logger.Info("Web proxy initialized");

            // Network management
            _networkStatusWatcher = new NetworkStatusWatcher(_remotingSaveSetManager, _eventLogger);

            // Software configuration
            try
            {
                // Fetches the software configuration from the server and caches it. On any failure
                // the last cached copy is used, so startup continues without a connection.
                SoftwareInfo.SoftwareConfig = _localProtocolProvider.GetSoftwareConfiguration();
                SoftwareInfo.SoftwareConfig.SaveToCache();
            }
            catch (Exception exception)
            {
                _logger.Error("Can't get Software configuration from server", exception);
                SoftwareInfo.SoftwareConfig = SoftwareConfig.GetCachedConfig();
            }

            // load save sets
            if (_preferences.Local.IsConfigured)
            {
                _localProtocolProviderProxy.UserName = _preferences.Local.UserName;
                string password = CryptoManager.LocalDecrypt(_preferences.Local.UserPassword);
                _localProtocolProviderProxy.UserPassword = password;

                // Retries only on communication loss, meaning a SocketException anywhere in the
                // exception chain or a CommunicationLostException. Each retry waits 30000 ms and
                // is attempted only while no interactive user is logged on. For example, if the
                // server is unreachable at boot with nobody logged on, the constructor keeps
                // blocking in 30 s steps until the call succeeds or a user logs on. Any other
                // exception is logged and ends the loop.
                var retry = false;

                do
                {
                    retry = false;
                    try
                    {
                        //auto login the user
                        var authResult = _remotingConfig.AuthenticateSilently();

                        if (authResult)
                        {
                            // Runs only after a successful silent login, because it reads the
                            // provider's ComputerId and sends a report to the server.
                            CheckSoftwareInstallInfos();

                            //synchronize local preferences with server if needed
                            var synch = _remotingConfig.SynchronizeConfiguration();
                            // Save sets load asynchronously and only when SynchronizeConfiguration
                            // returns true.
                            if (synch)
                                _remotingSaveSetManager.LoadSaveSetsAsync();
                        }
                    }
                    catch (Exception exception)
                    {
                        //this is an attempt to detect communication loss
                        var commandLost = exception.IsCausedBy<SocketException>() ||
                                          exception is CommunicationLostException;
                        if (commandLost)
                        {
                            // Blocks the constructing thread for 30 seconds before deciding
                            // whether to retry.
                            Thread.Sleep(30000);
                            retry = !ServiceLocator.Current.GetInstance<IEnvironment>().InteractiveUserLogged();
                            _logger.Warn(string.Format("Communication with server lost, {0}", retry ? "retring..." : "stop retrying (an interactive user is logged)"));
                        }
                        else
                        {
                            _logger.Error("Cannot load existing savesets", exception);
                        }
                    }
                } while (retry);


            }

            // Runs whether or not the application is configured or authentication succeeded; it
            // depends only on the preferences and profile held by _remotingConfig.
            MigratePasswords();

            // schedule jobs
            _jobScheduler.Start();

            // get events from server
            _eventLogger.EventAdded += OnEventAdded;

            // The EventAdded subscription above comes last, so events added during initialization,
            // such as install reports, are recorded but not forwarded. No client can be connected
            // at that point anyway.
            _logger.Info("Remoting server is initialized");
        }

        /// <summary>
        /// Instances are registered under the compile-time type of the expression, so the proxy is
        /// registered as IHttpProtocolProvider. The scheduler is registered twice, once as
        /// JobScheduler and once as IJobScheduler, and both resolve to the same object.
        /// ContainerControlledLifetimeManager keeps one IVssHelper and one IFileSystem per
        /// container, while GroupBrowserManager is created anew on each resolve. SetLocatorProvider
        /// replaces the process-wide ServiceLocator.Current with this container.
        /// </summary>
        private void RegisterUnityContainer()
        {
            // init unity container with specific dependency injection (for tests purposes)
            _container = new Microsoft.Practices.Unity.UnityContainer();
            _container.RegisterInstance(_localProtocolProviderProxy);
            _container.RegisterInstance(_preferences);
            _container.RegisterInstance(PreferencesManager);
            _container.RegisterInstance<IEnvironment>(new EnvironmentService());
            _container.RegisterInstance(_jobScheduler);
            _container.RegisterInstance<IJobScheduler>(_jobScheduler);
            _container.RegisterInstance(TimeService.Current);

            _container.RegisterType<IVssHelper, VssHelper>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IFileSystem, FileSystemService>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IGroupBrowserManager, GroupBrowserManager>();

            _container.AddNewExtension<LogCreation>();
            _container.RegisterType<ILogService>();

            var _locator = new UnityServiceLocator(_container);
            ServiceLocator.SetLocatorProvider(() => { return _locator; });
        }

        /// <summary>
        /// remoting service method
        /// </summary>
        /// <returns>true if server is ready to accept a call</returns>
        public bool Poll() { return _isReady; }


        /// <summary>
        /// Does nothing unless UseAPI is set. The URL reservation is made before the host opens.
        /// ServiceHost is given an already-built service object, and WCF requires such a service to
        /// use single instance context mode. If Open throws, the error is logged and _apiService
        /// keeps the unopened host; StopAPIService later handles it by its state.
        /// </summary>
        private void StartAPIService()
        {
            if (_preferences.Local.UseAPI)
            {
                try
                {
                    _logger.Info("Starting API web service...");
                    // Create the ServiceHost.

                    SetApiNameSpace();

                    var apiService = new GarraLiaServiceImpl(_remotingSaveSetManager);
                    _apiService = new ServiceHost(apiService);
                    _apiService.Open();
                    _logger.Info("API web service is started");
                }
                catch (Exception ex)
                {
                    _logger.Error("Cannot start Wcf API service", ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Closes an opened host, aborts a faulted one, and leaves hosts in other states untouched.
        /// A TimeoutException from Close is only logged as a warning. _apiService is cleared in
        /// finally in every case, so a second call does nothing.
        /// </summary>
        private void StopAPIService()
        {
            if (_apiService != null)
            {
                _logger.Info("Stopping API web service...");
                try
                {
                    if (_apiService.State == CommunicationState.Opened)
                        _apiService.Close();
                    else if (_apiService.State == CommunicationState.Faulted)
                    {
                        _apiService.Abort();
                    }

                    _logger.Info("API web service is stopped");
                }
                catch (TimeoutException)
                {
                    // for some reasons the close will go in timeout which abord is needed to cut the remaining connections, but at this time, nothing will process anymore
                    _logger.Warn("API service shutdown has timeout");
                }
                finally
                {
                    _apiService = null;
                }
            }
        }

        private void SetApiNameSpace()
        {
            try
            {
                //Read Server config file
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string configFilePath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                doc.Load(configFilePath);

                //Get the URL for the netsh http add urlacl in endpoints
                XmlNode baseAddressNode = doc.SelectSingleNode("//baseAddresses//add");
                // A configuration without a baseAddresses entry needs no reservation, so the
                // method returns quietly.
                if (baseAddressNode == null) return;

                if (baseAddressNode.Attributes != null)
                {
                    string baseAddress = baseAddressNode.Attributes["baseAddress"].Value.Replace("localhost", "+");

                    //Setup access for current user
                    if (baseAddressNode.Attributes["baseAddress"].Value != null)
                    {
                        using (HttpApi httpApi = new HttpApi())
                        {
                            WindowsIdentity currentEntry = WindowsIdentity.GetCurrent();
                            // The warning-level log is written only when GrantAccess returns true.
                            if (currentEntry != null && httpApi.GrantAccess(baseAddress, currentEntry))
                                _logger.WarnFormat("Http access added for user '{0}' on url '{1}'", currentEntry.Name,
                                    baseAddress);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Cannot grant access to wcf endpoint", e);
            }

        }

        /// <summary>
        /// This method is called when event occurs on server.
        /// It dispath this event to all active clients
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEventAdded(object sender, EventArgs e)
        {
            // Forwards each application event to every connected client. A client that throws
            // RemotingException is removed, and other errors are logged so the remaining clients
            // are still notified.
            foreach (DictionaryEntry dic in GetActiveClients())
            {
                try
                {
                    ((IRemotingClient)dic.Value).RaiseEventAdded(this, e);
                }
                catch (RemotingException)
                {
                    // if the client is unavailable just remove it from the list
                    _activeClients.Remove(dic.Key);
                }
                catch (Exception exception)
                {
                    _logger.Error("Error while adding event", exception);
                }
            }
        }

        public void SaveDiagnosticTestReport(string report)
        {
            // Delegates the report to RemotingConfig, which owns diagnostic persistence.
            _remotingConfig.SaveDiagnosticTestReport(report);
        }

        /// <summary>
        /// This helps us prevent the remoting object being expired.
        /// </summary>
        public override object InitializeLifetimeService()
        {

            // Returning null indicates that this instance should live
            // as long as the host application
            return null;
        }

        #region Method To Call By Client

        /// <summary>
        /// A second Connect with the same Identifier replaces the stored client. Disconnect must
        /// receive the same caller object so that its UnRegister calls match these delegates, since
        /// delegates compare equal only by target and method.
        /// </summary>
        public void Connect(IRemotingClient caller)
        {
            Hashtable.Synchronized(_activeClients)[caller.Identifier] = caller;
            EventBroker.Register("onBackupEnded", caller.BackupEnded);
            EventBroker.Register("onRestoreEnded", caller.RestorationEnded);
            EventBroker.Register("onSyncEnded", caller.SyncEnded);
        }

        public void Disconnect(IRemotingClient caller)
        {
            // Removes the client by Identifier and unregisters the three callbacks registered by
            // Connect.
            Hashtable.Synchronized(_activeClients).Remove(caller.Identifier);
            EventBroker.UnRegister("onBackupEnded", caller.BackupEnded);
            EventBroker.UnRegister("onRestoreEnded", caller.RestorationEnded);
            EventBroker.UnRegister("onSyncEnded", caller.SyncEnded);
        }

        /// <summary>
        /// Checks if the softwre install method from the winser is correct and send the profil report accordingly
        /// </summary>
        public void CheckSoftwareInstallInfos()
        {
            // Reports the result of a previous install or update that was recorded in the profile
            // registry key. Nothing happens unless SoftwareInstallState is present. Missing values
            // default to method Unknown, operation Update, an empty from-version and the running
            // version as to-version. Fail writes an error event; Success writes an info event, and
            // for Update also stamps LastUpdateDate. Other states are only sent to the server.
            _logger.Info("Check software install informations");
            using (RegistryKey softwareInstallRegKey = RegistryHelper.GetProfileKey(true))
            {
                if (softwareInstallRegKey == null) return;

                var softwareInstallState = softwareInstallRegKey.GetValue("SoftwareInstallState");

                if (softwareInstallState == null) return;

                var softwareInstallMethod = softwareInstallRegKey.GetValue("SoftwareInstallMethod");
                var softwareInstallOperation = softwareInstallRegKey.GetValue("SoftwareInstallOperation");
                var softwareInstallVersionFrom = softwareInstallRegKey.GetValue("SoftwareInstallVersionFrom");
                var softwareInstallVersionTo = softwareInstallRegKey.GetValue("SoftwareInstallVersionTo");
                var softwareInstallLogValue = (string)softwareInstallRegKey.GetValue("SoftwareInstallLog");
                try
                {
                    // Registry values are stringified before Enum.Parse, which accepts either
                    // member names or numbers. A DWORD value 1 becomes "1" and maps to the enum
                    // member with value 1. An unknown name throws and lands in the catch.
                    var result = (SoftwareInstallState)Enum.Parse(typeof(SoftwareInstallState), softwareInstallState.ToString());
                    var method = softwareInstallMethod != null ? (SoftwareInstallMethod)Enum.Parse(typeof(SoftwareInstallMethod), softwareInstallMethod.ToString()) : SoftwareInstallMethod.Unknown;
                    var operation = softwareInstallOperation != null ? (SoftwareInstallOperation)Enum.Parse(typeof(SoftwareInstallOperation), softwareInstallOperation.ToString()) : SoftwareInstallOperation.Update;
                    var versionFrom = softwareInstallVersionFrom != null ? softwareInstallVersionFrom.ToString() : string.Empty;
                    var versionTo = softwareInstallVersionTo != null ? softwareInstallVersionTo.ToString() : SoftwareInfo.Version.ToString();

                    switch (result)
                    {
                        case SoftwareInstallState.Fail:
                            var msg = string.Format("Update from {0} to {1} starts but didn't succeded", versionFrom, versionTo);
                            _logger.WarnFormat("Update from {0} to {1} starts but didn't succeded", versionFrom, versionTo);
                            AddEvent(new ApplicationEvent()
                            {
                                ReportId = string.Empty,
                                SaveSetId = null,
                                EventType = ApplicationEventType.SoftwareUpdate,
                                Timestamp = TimeService.Now,
                                SaveSetName = string.Empty,
                                Severity = ApplicationEventSeverity.Error,
                                Message = msg,
                            });
                            break;
                        case SoftwareInstallState.Success:
                            // For example, with operation Install and VersionTo absent, the
                            // message reads "Install of" followed by the running version, and the
                            // event type is SoftwareInstall.
                            var message = operation == SoftwareInstallOperation.Install
                                ? string.Format("Install of {0} succeded", versionTo)
                                : string.Format("Update from {0} to {1} succeded", versionFrom, versionTo);
                            _logger.InfoFormat(message);
                            AddEvent(new ApplicationEvent()
                            {
                                ReportId = string.Empty,
                                SaveSetId = null,
                                EventType = operation == SoftwareInstallOperation.Update
                                ? ApplicationEventType.SoftwareUpdate
                                : ApplicationEventType.SoftwareInstall,
                                Timestamp = TimeService.Now,
                                SaveSetName = string.Empty,
                                Severity = ApplicationEventSeverity.Info,
                                Message = message,
                            });
                            if (operation == SoftwareInstallOperation.Update)
                            {
                                _preferences.Local.LastUpdateDate = TimeService.Now.Ticks;
                                // Assigning the preferences back through RemotingConfig is how the
                                // new LastUpdateDate is applied.
                                _remotingConfig.ApplicationPreferences = _preferences;
                            }
                            break;
                    }

                    // For an Install the from-version is sent empty and the to-version is always
                    // the running version, ignoring the registry values. int.Parse throws on a
                    // non-numeric ComputerId, which is logged by the catch below.
                    var softwareInstallInfos = new SoftwareInstallInfo
                    {
                        ComputerId = int.Parse(_localProtocolProvider.ComputerId),
                        SoftwareEdition = SoftwareInfo.SoftwareConfig.SoftwareEdition.ToString(),
                        Operation = operation,
                        Method = method,
                        Result = result,
                        VersionFrom = operation == SoftwareInstallOperation.Install ? string.Empty : versionFrom,
                        VersionTo = operation == SoftwareInstallOperation.Install ? SoftwareInfo.Version.ToString() : versionTo
                    };

                    // Sent through the raw provider, so the interceptor on the proxy is not
                    // involved.
                    _localProtocolProvider.SendSoftwareInstallInfos(softwareInstallInfos);
                }
                catch (Exception ex)
                {
                    _logger.Error("Couldn't send install/update state query", ex);
                }
                finally
                {
                    //remove updater loging if any
                    try
                    {
                        // The six values are deleted even when parsing or sending failed, so each
                        // recorded result is reported at most once. The false argument makes a
                        // missing value not an error.
                        softwareInstallRegKey.DeleteValue("SoftwareInstallState", false);
                        softwareInstallRegKey.DeleteValue("SoftwareInstallMethod", false);
                        softwareInstallRegKey.DeleteValue("SoftwareInstallOperation", false);
                        softwareInstallRegKey.DeleteValue("SoftwareInstallVersionFrom", false);
                        softwareInstallRegKey.DeleteValue("SoftwareInstallVersionTo", false);
                        softwareInstallRegKey.DeleteValue("SoftwareInstallLog", false);
                    }
                    catch
                    {
                        //residual content cannot be deleted, will be overridden at next restart
                    }
                }
            }
        }

        public void AddUserAction(string xmlAction)
        {
            // Delegates the raw XML action to the static UserActionLogHelper.
            UserActionLogHelper.AddUserAction(xmlAction);
        }

        public void AddUserCommand(UserCommand command)
        {
            UserCommandLogger.AddCommand(command);
        }

        public DiskUsageInfo GetDiskUsage(string path)
        {
            // Resolved from the container, where IFileSystem is a single shared instance.
            var fileSystem = _container.Resolve<IFileSystem>();
            return fileSystem.GetDiskUsage(path);
        }

        public bool IsServerPaused
        {
            // Reflects the pause flag kept by the save-set manager, which PauseServer and
            // ContinueServer toggle.
            get { return _remotingSaveSetManager.IsPaused; }
        }

        public void PauseServer()
        {
            _logger.Info("Server PAUSED");
            _remotingSaveSetManager.Pause();
        }

        public void ContinueServer()
        {
            _logger.Info("Server CONTINUED");
            _remotingSaveSetManager.Continue();
        }

        /// <summary>
        /// This method shuts down the server. 
        /// </summary>
        public void ShutdownNow()
        {
            // Shutdown handling is left entirely to ShutdownHelper; ShutdownAbort cancels through
            // the same helper.
            ShutdownHelper.ShutdownNow();
        }

        public void ShutdownAbort()
        {
            ShutdownHelper.AbortShutdown();
        }

        #endregion

        #region Observable image to presentation

        public IRemotingSaveSetManager GetRemotingSaveSetManager()
        {
            // Returns the live manager object; remoting clients receive it by reference when it is
            // marshal-by-reference.
            return _remotingSaveSetManager;
        }

        public IRemotingConfig GetRemotingConfig()
        {
            return _remotingConfig;
        }

        /// <summary>
        /// Save sets are searched in list order. The first one that sets result to true ends the
        /// loop. An exception in one save set is logged and the search moves on. The client always
        /// receives exactly one RaiseSearchComplete, carrying false when the list is empty or
        /// nothing matched.
        /// </summary>
        public void Search(string searchText, IRemotingClient client)
        {
            IList<IRemotingSaveSet> saveSetList = _remotingSaveSetManager.GetSaveSetList();
            bool result = false;
            foreach (IRemotingSaveSet saveSet in saveSetList)
            {
                try
                {
                    saveSet.Search(searchText, client, out result);
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Search failed for saveset '{0}', {1}", saveSet.SaveSetName, ex.Message), ex);
                }

                if (result)
                    break;
            }

            client.RaiseSearchComplete(this, new SearchCompleteEventArgs(result));
        }

        public void Search(string searchText, int savesetId, IRemotingClient client)
        {
            // An unknown id leaves foundSaveSet null, so the client is still told the search
            // completed, with false.
            IRemotingSaveSet foundSaveSet = _remotingSaveSetManager.GetSaveSetList().FirstOrDefault(s => s.SaveSetID == savesetId);

            bool result = false;
            if (foundSaveSet != null)
            {
                foundSaveSet.Search(searchText, client, out result);
            }
            client.RaiseSearchComplete(this, new SearchCompleteEventArgs(result));
        }

        public void CancelSearch()
        {
            // Cancellation is sent to every save set, not only to those still searching.
            foreach (IRemotingSaveSet remotingSaveSet in _remotingSaveSetManager.GetSaveSetList())
            {
                remotingSaveSet.CancelSearch();
            }
        }



        #endregion

        #region Abort resuming
        public void ResumeAbortedBackups(bool forceResume)
        {
            // The watcher is null when InitServer failed before creating it, in which case the
            // call does nothing.
            if (_networkStatusWatcher != null)
                _networkStatusWatcher.ResumeAbortedBackup(forceResume);
        }

        #endregion
        #region Scheduling control

        public bool CheckActiveOrPendingTransfer()
        {
            return _jobScheduler.CheckActiveOrPendingTransfer();
        }

        /// <summary>
        /// Continue is called first so a pause set by PauseServer does not survive standby. If any
        /// transfer is active or pending after the scheduler stands by, both backup and restore are
        /// cancelled on every save set.
        /// </summary>
        public void StandByScheduler()
        {
            //this will reset the pause
            _remotingSaveSetManager.Continue();
            _jobScheduler.StandByScheduler();

            if (CheckActiveOrPendingTransfer())
            {
                foreach (var savesetItem in _remotingSaveSetManager.GetRemotingSaveSets())
                {
                    savesetItem.Value.CancelBackup();
                    savesetItem.Value.CancelRestore();
                }
            }
        }

        /// <summary>
        /// Pausing and resuming all jobs is delegated to the scheduler.
        /// </summary>
        public void PauseAll()
        {
            _jobScheduler.PauseAll();
        }

        public void ResumeAll()
        {
            _jobScheduler.ResumeAll();
        }

        public void StartScheduler()
        {
            // Restarts the scheduler after standby; InitServer uses the same Start call during
            // startup.
            _jobScheduler.Start();
        }

        #endregion

        /// <summary>
        /// Cleanup runs on the first call regardless of the disposing flag. The order is: stop the
        /// scheduler, dispose the save-set manager, the log cleaner, the API host, and finally
        /// detach from the device watcher when one was created.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _jobScheduler.Stop();

                _remotingSaveSetManager.Dispose();

                _log4NetCleaner.Dispose();

                StopAPIService();

                if(DevicesWatcher != null)
                {
                    DevicesWatcher.OnDeviceChange -= OnDeviceStatuschange;
                }
            }
            _disposedValue = true;
        }

        /// <summary>
        /// Standard dispose pattern: SuppressFinalize tells the garbage collector no finalizer work
        /// remains.
        /// </summary>
        public void Dispose()
        {
            // Ne changez pas ce code. Placez le code de nettoyage dans la méthode Dispose(bool disposing).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Start/stop server

        /// <summary>
        /// Set by StartWatchDevices; SetDriveWatchers adds drives to it and Dispose detaches the
        /// change handler.
        /// </summary>
        private DeviceWatcher _devicesWatcher;
        public DeviceWatcher DevicesWatcher
        {
            get { return _devicesWatcher; }
            set { _devicesWatcher = value; }
        }

        /// <summary>
        /// Creates and starts the watcher for the given service handle, then subscribes to its
        /// changes. A failure is logged, and DevicesWatcher may then be null or set without the
        /// subscription.
        /// </summary>
        public void StartWatchDevices(string serviceName, IntPtr serviceHandle, Action stopAction)
        {
            try
            {
                DevicesWatcher = new DeviceWatcher(serviceName, serviceHandle, stopAction);
                DevicesWatcher.StartWatcher();
                DevicesWatcher.OnDeviceChange += new EventHandler<DeviceChangedEventArgs>(OnDeviceStatuschange);
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot create device watcher", ex);
            }
        }
        /// <summary>
        /// Wraps a device change as a FileChangedEventArgs with a null second argument, so it
        /// reaches clients through the same path filter as file changes.
        /// </summary>
        private void OnDeviceStatuschange(object sender, DeviceChangedEventArgs e)
        {
            FileWatcherFileChanged(this, new FileChangedEventArgs(e.Path, null, e.VolumeLabel, e.ChangeType));
        }

        /// <summary>
        /// Expects StartWatchDevices to have set DevicesWatcher. Only fixed, network and removable
        /// drives are examined, and among the ready ones only a drive whose volume label equals the
        /// literal below gets a watcher.
        /// </summary>
        public void SetDriveWatchers()
        {
            try
            {
                // watch all drives to detect restore device
                // observe only drive of interest to avoid useless noise event during save/restore (file add, ...)
                foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => d.DriveType.In(DriveType.Fixed, DriveType.Network, DriveType.Removable)))
                {
                    // populate drive list
                    try
                    {
                        // IsReady and VolumeLabel can throw for a single drive; the inner catch
                        // logs that and lets the remaining drives still be checked.
                        if (drive.IsReady)
                        {
                            if (drive.VolumeLabel == "6036A6EF-B49B-403c-8124-D8FC070E")
                            {

                                DevicesWatcher.AddDeviceWatcher(drive.Name, drive.VolumeLabel);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Invalid drive found", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot create device watcher for offline backup or restore", ex);
            }

            // READONLY PARTITION (for Disaster Recovery)
            string roPath = RegistryHelper.GetKeyValue("RODirectory", "");
            if (!string.IsNullOrEmpty(roPath))
            {
                DevicesWatcher.AddDeviceWatcher(roPath, "6036A6EF-B49B-403c-8124-D8FC070E");
            }
        }

        #endregion

        #region IRemotingServer

        /// <summary>
        /// Tests writability by creating a randomly named subdirectory of the path. The result is
        /// true if creation succeeds and false on any exception. Deletion is attempted in finally
        /// either way, and a failed delete, which includes the case where nothing was created, is
        /// only logged.
        /// </summary>
        public bool IsFolderWritable(string path)
        {
            var fileSystem = ServiceLocator.Current.GetInstance<IFileSystem>();
            string testpath = Path.Combine(path, Path.GetRandomFileName());
            try
            {
                fileSystem.Directory.CreateDirectory(testpath);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                try
                {
                    fileSystem.Directory.Delete(testpath, false, true);
                }
                catch (Exception ex)
                {
                    _logger.Error("Cannot delete writable test file", ex);
                }
            }
        }

        public IList<string> VssRestorableGroups
        {
            // Exposes the shared constant list unchanged.
            get { return OoConstants.VssRestorableGroups; }
        }

        /// <summary>
        /// After configuring remoting from the file and ensuring the IPC channel, each well-known
        /// singleton entry whose type is exactly this class is bound to this already-initialized
        /// instance at its configured URI. Clients therefore reach this object instead of one that
        /// remoting would construct.
        /// </summary>
        public void InitializeRemoting(string configFile, bool ensureSecurity)
        {
            RemotingConfiguration.Configure(configFile, ensureSecurity);
            RegisterIpcChannel();

            foreach (WellKnownServiceTypeEntry wke in RemotingConfiguration.GetRegisteredWellKnownServiceTypes())
            {
                if (wke.Mode == WellKnownObjectMode.Singleton &&
                    wke.ObjectType == GetType())
                {
                    RemotingServices.Marshal(this, wke.ObjectUri, wke.ObjectType);
                    ChannelServices.GetUrlsForObject(this);
                }
            }
        }

        /// <summary>
        /// Skips registration when a channel named "ipc", the IpcChannel default name, already
        /// exists. The well-known World SID is translated to its local account name because that
        /// name differs by system language; the literal is used when translation yields nothing.
        /// Full type filtering lets clients pass their marshal-by-reference callback objects to
        /// Connect. The server sink chain runs the binary formatter and then
        /// InterceptorServerChannelSinkProvider, and the client provider serves calls back into
        /// clients.
        /// </summary>
        private void RegisterIpcChannel()
        {
            if (ChannelServices.GetChannel("ipc") == null)
            {

                // Set the properties for the IPC channel.
                IDictionary properties = new Hashtable();
                //As per http://stackoverflow.com/a/6521378
                var authorizedGroup = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;
                properties["portName"] = GarroTiaInstance.RemotingPort;
                properties["authorizedGroup"] = authorizedGroup != null ? authorizedGroup.Value : "Tout le monde";
                properties["exclusiveAddressUse"] = false;
                // Provide a sink chain that provides secure communications using binary formatting.
                var providerRoot = new BinaryServerFormatterSinkProvider();
                providerRoot.TypeFilterLevel = TypeFilterLevel.Full;
                providerRoot.Next = new InterceptorServerChannelSinkProvider();
                var clientProvider = new BinaryClientFormatterSinkProvider();

                // Create configured channel.
                var ipcChannel = new IpcChannel(properties, clientProvider, providerRoot);
                // The false argument registers the channel without the channel-level security
                // option.
                ChannelServices.RegisterChannel(ipcChannel, false);

            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Asks connected clients for network share credentials one at a time. Each client gets its
        /// own copy of the arguments by reference, and that copy is written back into e after the
        /// call. The loop stops at the first client that marks the request handled: with three
        /// clients where the second sets Handled, the third is never asked.
        /// </summary>
        private void ImpersonationHelperNetworkShareCredentialsNeeded(object sender,
            NetworkShareCredentialsNeededEventArgs e)
        {
            foreach (DictionaryEntry dic in GetActiveClients())
            {
                var eventArgsCopy = e.Copy();
                try
                {
                    ((IRemotingClient)dic.Value).RaiseOnNetworkShareCredentialsNeeded(ref eventArgsCopy);
                }
                catch (RemotingException)
                {
                    // if the client is unavailable just remove it from the list
                    _activeClients.Remove(dic.Key);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error while prompting the client for credentials", ex);
                }

                // Also runs after a failed call, so e then receives the copy as it stood when the
                // call failed.
                eventArgsCopy.CopyTo(e);
                if (e.Handled)
                    break;
            }
        }

        /// <summary>
        /// Follows the same one-client-at-a-time copy, write-back and stop-on-Handled rule as the
        /// credential handler, here for user validation prompts.
        /// </summary>
        private void UserValidationHelperUserValidationNeeded(object sender, UserValidationNeededEventArgs e)
        {
            foreach (DictionaryEntry dic in GetActiveClients())
            {
                var eventArgsCopy = e.Copy();

                try
                {
                    ((IRemotingClient)dic.Value).RaiseOnUserValidationNeeded(ref eventArgsCopy);
                }
                catch (RemotingException)
                {
                    // if the client is unavailable just remove it from the list
                    _activeClients.Remove(dic.Key);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error while prompting the client action validation", ex);
                }

                eventArgsCopy.CopyTo(e);
                if (e.Handled)
                    break;
            }
        }

        /// <summary>
        /// Broadcasts an update notice with Updated set to true; unreachable clients are dropped as
        /// in the other broadcasts.
        /// </summary>
        public void RaiseBreadUpdated()
        {
            foreach (DictionaryEntry dic in GetActiveClients())
            {
                try
                {
                    ((IRemotingClient)dic.Value).RaiseBreadUpdated(new BreadUpdatedEventArgs()
                    {
                        Updated = true
                    });
                }
                catch (RemotingException)
                {
                    _activeClients.Remove(dic.Key);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error while notifying bread update to client", ex);
                }
            }
        }

        /// <summary>
        /// Paths under the server temp folder or under the common application data folder are not
        /// forwarded, so the server's own working files are not reported to clients. StartsWith
        /// without a comparison argument is case-sensitive.
        /// </summary>
        private void FileWatcherFileChanged(object sender, FileChangedEventArgs e)
        {
            if (!e.Path.StartsWith(_preferences.Server.TempFolder) &&
                !e.Path.StartsWith(SpecialFolder.CommonApplicationData))
                foreach (DictionaryEntry dic in GetActiveClients())
                {
                    try
                    {
                        ((IRemotingClient)dic.Value).RaiseOnFileChanged(e);
                    }
                    catch (RemotingException)
                    {
                        _activeClients.Remove(dic.Key);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error while notifying file change to client", ex);
                    }
                }
        }

        /// <summary>
        /// Returns a copy of the table's entries, so callers can remove clients from _activeClients
        /// while iterating over it.
        /// </summary>
        private DictionaryEntry[] GetActiveClients()
        {
            return _activeClients.Cast<DictionaryEntry>().ToArray();
        }

        #endregion

        #region EventLogger

        /// <summary>
        /// A null include means every save set that is non-null and not Deleted. An empty list is
        /// passed on unchanged.
        /// </summary>
        public IList<ApplicationEvent> GetEvents(DateTime fromDate, IList<ISaveSetExt> include)
        {
            if (include == null)
            {
                include = _remotingSaveSetManager.GetSaveSetList()
                    .Where(s => s != null && s.Status != SaveSetStatus.Deleted)
                    .Select(s => s.SaveSetExt)
                    .ToList();
            }
            return _eventLogger.GetEvents(fromDate, include);
        }

        public void AddEvent(ApplicationEvent appEvent)
        {
            // Adding an event also raises the event logger's EventAdded, which OnEventAdded
            // forwards to clients once InitServer has subscribed.
            _eventLogger.AddEvent(appEvent);
        }

        #endregion

        #region Tweak

        public event EventHandler EventAdded;

        /// <summary>
        /// Copying the delegate to a local first avoids a race with a handler unsubscribing between
        /// the null check and the call.
        /// </summary>
        protected void OnEventAdded()
        {
            EventHandler handler = EventAdded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets a static count, so it applies to every provider proxy in the process, not just this
        /// server's.
        /// </summary>
        public void SetRequestReplay(int count)
        {
            RetryCommunicationProviderProxy.RequestReplayCount = count;
            _logger.InfoFormat("Tweak mode : set request replay to {0}", count);
        }

        public void SetMaintenanceMode(bool maintenanceMode)
        {
            // Also static, so the maintenance flag is seen by every HttpProtocolProvider.
            HttpProtocolProvider.IsMaintenance = maintenanceMode;
            _logger.InfoFormat("Tweak mode : set maintenance mode to {0}", maintenanceMode);
        }

        public int GetPreferredMtu()
        {
            try
            {
                var platformUri = _preferences.Local.UserURI.Replace(
                    _preferences.Local.UserURI.StartsWith("https")
                        ? "https://"
                        : "http://", string.Empty);
                _logger.InfoFormat("GetPreferredMtu from Url {0}", platformUri);
                return ServiceLocator.Current.GetInstance<IEnvironment>().GetPreferredMtu(platformUri);
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so the caller still sees the failure.
                _logger.Error(ex);
                throw;
            }
        }

        public int GetConnectedAdapterMtu()
        {
            // Both MTU calls go to the IEnvironment instance registered in the container.
            return ServiceLocator.Current.GetInstance<IEnvironment>().GetConnectedAdapterMtu();
        }

        public void SetConnectedAdapterMtu(int mtu)
        {
            ServiceLocator.Current.GetInstance<IEnvironment>().SetConnectedAdapterMtu(mtu);
        }

        #endregion

        public ReportStatusInfo GetReportStatusInfo()
        {
            return _localProtocolProvider.GetReportStatusInfo();
        }

        public void SetUserPaths(string userSID, string appData, string localAppData, string favorite,
            string userProfile)
        {
            // Evaluated before the new paths overwrite the old ones, so migration runs when any of
            // the four paths was empty before this call, typically the first time paths are set.
            bool mustMigratePreferences = string.IsNullOrEmpty(_preferences.Local.AppData)
                                          || string.IsNullOrEmpty(_preferences.Local.LocalAppData)
                                          || string.IsNullOrEmpty(_preferences.Local.Favorites)
                                          || string.IsNullOrEmpty(_preferences.Local.UserProfile);
            _preferences.Local.LastUserSID = userSID;
            _preferences.Local.AppData = appData;
            _preferences.Local.LocalAppData = localAppData;
            _preferences.Local.Favorites = favorite;
            _preferences.Local.UserProfile = userProfile;
            // Preferences are saved before MigrateGroups runs; it receives the manager cast to the
            // concrete PreferencesManager type.
            PreferencesManager.SetApplicationPreferences(_preferences);
            if (mustMigratePreferences)
            {
                PreferenceManagerMigrator.MigrateGroups((PreferencesManager)PreferencesManager);
            }
        }

        public IEnumerable<VssSelectedComponent> GetVssComponents(IList<Guid> writers)
        {
            var vssHelper = ServiceLocator.Current.GetInstance<IVssHelper>();
            // When no helper is resolved, an empty sequence is returned instead of null.
            if (vssHelper != null)
            {
                return vssHelper.GetComponents(writers);
            }
            return Enumerable.Empty<VssSelectedComponent>();
        }

        /// <summary>
        /// Lists the volumes reported by the Automated System Recovery writer under the logical
        /// path "Volumes". Each component name gets the \\?\ prefix and is matched
        /// case-insensitively against the disk pack information. A component named Vol1 becomes
        /// \\?\Vol1. Unmatched volumes are still listed, with Guid.Empty, empty label and drive
        /// letter, and zero sizes. IsUnselectable copies the component's IsSelected flag.
        /// </summary>
        public IEnumerable<VolumeInformations> GetDisksAndVolumes()
        {
            var currentList = new List<VolumeInformations>();

            var components = GetVssComponents(new List<Guid>()
            {
                VssWriters.AutomatedSystemRecovery
            }).ToList();

            // The disk service is disposed after the loop, once all matching is done.
            using (var hpr = new ReadOnlyDiskService())
            {
                var diskPackInfos = hpr.GetDiskPackInfo();

                foreach (var component in components.Where(c => c.LogicalPath == "Volumes"))
                {
                    var volumeName = @"\\?\" + component.ComponentName;
                    var disk = diskPackInfos.FirstOrDefault(p => p.VolumeInfos.Any(v => string.Compare(v.VolumeName, volumeName, StringComparison.OrdinalIgnoreCase) == 0));
                    var volume = disk?.VolumeInfos.FirstOrDefault(v => string.Compare(v.VolumeName, volumeName, StringComparison.OrdinalIgnoreCase) == 0);
                    currentList.Add(new VolumeInformations()
                    {
                        Guid = volume?.Guid ?? Guid.Empty,
                        Name = volumeName,
                        Label = volume?.FriendlyName ?? string.Empty,
                        DriveLetter = volume?.DriveLetter ?? string.Empty,
                        Size = volume?.Size ?? 0,
                        UsedSpace = volume?.UsedSpace ?? 0,
                        IsUnselectable = component.IsSelected
                    });
                }
            }
            return currentList;
        }

        public GarroTia.RemotingSharedLib.Business.Filesystem.DirectoryItem GetFolderInfo(string path)
        {
            IDirectoryInfo directoryInfo = ServiceLocator.Current.GetInstance<IFileSystem>().GetFolderInfo(false, path);
            // The item always carries the Directory attribute and size 0; the state flags below
            // are added independently, so both can be set together.
            var directoryItem = new GarroTia.RemotingSharedLib.Business.Filesystem.DirectoryItem(directoryInfo.FullName, FileAttributes.Directory, 0);
            if (directoryInfo.Exists)
            {
                directoryItem.FileSystemState |= FileSystemState.Exists;
            }

            if (directoryInfo.IsAccessDenied)
            {
                directoryItem.FileSystemState |= FileSystemState.AccessDenied;
            }
            return directoryItem;
        }


        /// <summary>
        /// Moves a legacy server access password into the restricted-access profile when one is in
        /// use and the profile is not yet restricted. The stored password is decrypted and applied,
        /// the old settings are cleared, the restricted-access message is suppressed, and
        /// preferences and configuration are saved. Because UseAccessPassword is then false, a
        /// later startup does not repeat the migration.
        /// </summary>
        private void MigratePasswords()
        {
            if (_remotingConfig.ApplicationPreferences.Server.UseAccessPassword &&
                !_remotingConfig.UserInfo.UserProfile.IsRestrictedAccess)
            {
                _remotingConfig.SetUserProfileAccess(
                    true,
                    _remotingConfig.UserInfo.UserProfile.AdministratorEmail,
                    CryptoManager.ServerDecrypt(_remotingConfig.ApplicationPreferences.Server.AccessPassword));
                _remotingConfig.ApplicationPreferences.Server.UseAccessPassword = false;
                _remotingConfig.ApplicationPreferences.Server.AccessPassword = null;
                _remotingConfig.ApplicationPreferences.Local.DontDisplayRestrictedAccessMessage = true;

                _remotingConfig.SavePreferences();
                _remotingConfig.SaveConfiguration();
                _logger.Info("Migrating the access password to restricted access password.");
            }
        }
    }
}
