using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Castle.DynamicProxy;
using NLog;
using GarraLia.Business.Jobs;
using GarraLia.Business.Logs;
using GarraLia.Business.Preferences;
using GarraLia.Communication.Interceptors;
using GarraLia.Communication.Protocols;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.Business
{
    /// <summary>
    /// The engine of the service. Built once by the service start with the container that already
    /// holds the platform services; it registers the engine's own services (preferences, server
    /// protocol, scheduler, messages to clients), then signs in silently, loads the save sets and
    /// starts the scheduler.
    /// </summary>
    public class Service : IService
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IUnityContainer _container;
        private readonly ApplicationEventLogger _eventLogger;
        private readonly NetworkStatusWatcher _networkStatusWatcher;
        private readonly bool _isReady;

        public event EventHandler EventAdded;

        private IServicePlatformFactory PlatformFactory
        {
            get { return _container.Resolve<IServicePlatformFactory>(); }
        }

        public Service(IUnityContainer container)
        {
            _container = container;

            _container.RegisterInstance<IService>(this);
            _container.RegisterInstance<ITimeService>(TimeService.Current);

            var messageService = new MessageService();
            _container.RegisterInstance(messageService);
            _container.RegisterInstance<IMessage>(messageService);

            var preferencesManager = new PreferencesManager(_container, _container.Resolve<IFileSystem>().CommonApplicationData);
            _container.RegisterInstance<IPreferencesManager>(preferencesManager);

            // Every call to the server goes through the OAuth interceptor, which refreshes the
            // access token once when the server refuses it.
            var httpProtocolProvider = _container.Resolve<HttpProtocolProvider>();
            var httpProtocolProviderProxy = (IHttpProtocolProvider)new ProxyGenerator().CreateInterfaceProxyWithTarget(
                typeof(IHttpProtocolProvider), httpProtocolProvider, _container.Resolve<OAuthInterceptor>());
            _container.RegisterInstance(httpProtocolProviderProxy);

            var jobScheduler = _container.Resolve<JobScheduler>();
            _container.RegisterInstance<IJobScheduler>(jobScheduler);

            _container.Resolve<UserCommandLogger>().StartLoggingDate = DateTime.UtcNow;
            _logger.Info("Server configuration loaded");

            httpProtocolProviderProxy.Proxy = CreateWebProxy(preferencesManager.LocalPref);
            _logger.Info("Web proxy initialized");

            _eventLogger = _container.Resolve<ApplicationEventLogger>();
            _networkStatusWatcher = new NetworkStatusWatcher(_container, _container.Resolve<IServiceSaveSetManager>(), _eventLogger);

            try
            {
                _container.RegisterInstance(httpProtocolProvider.GetSoftwareConfiguration());
            }
            catch (Exception e)
            {
                _logger.Error(e, "Can't get Software configuration from server");
            }

            // Questions and news for the user go to the connected clients.
            UserValidationHelper.Instance.UserValidationNeeded += (sender, e) => messageService.RaiseOnUserValidationNeeded(ref e);
            _container.Resolve<IImpersonation>().NetworkShareCredentialsNeeded += (sender, e) => messageService.RaiseOnNetworkShareCredentialsNeeded(ref e);
            var controlStationManager = _container.Resolve<IControlStationManager>();
            controlStationManager.RaiseCSUpdated += goToDashboard => messageService.RaiseCSUpdated(new CSUpdatedEventArgs { Updated = true, GoToDashboard = goToDashboard });
            controlStationManager.RaiseCSSynchroConnected += connected => messageService.RaiseCSSynchroConnected(new CSSynchroConnectedArgs { Connected = connected });

            if (preferencesManager.LocalPref.IsConfigured)
            {
                LoadSaveSets(preferencesManager);
            }

            jobScheduler.Start();

            _eventLogger.EventAdded += OnEventAdded;

            _logger.Info("Remoting server is initialized");
            _isReady = true;
        }

        /// <summary>
        /// Signs in with the stored credentials, takes the server configuration if it is newer,
        /// and loads the save sets. While the server cannot be reached and no user is logged on,
        /// this is tried again every 30 seconds.
        /// </summary>
        private void LoadSaveSets(IPreferencesManager preferencesManager)
        {
            var serviceConfig = _container.Resolve<IServiceConfig>();
            bool retry;
            do
            {
                retry = false;
                try
                {
                    if (serviceConfig.AuthenticateSilently())
                    {
                        if (preferencesManager.SynchronizeConfiguration())
                        {
                            _container.Resolve<IServiceSaveSetManager>().LoadSaveSetsAsync(null);
                        }
                    }
                }
                catch (Exception exception)
                {
                    var communicationLost = exception.IsCausedBy<SocketException>() || exception is CommunicationLostException;
                    if (communicationLost)
                    {
                        Thread.Sleep(30000);
                        retry = !_container.Resolve<IEnvironment>().InteractiveUserLogged();
                        _logger.Warn("Communication with server lost, {0}", retry ? "retrying..." : "stop retrying (an interactive user is logged)");
                    }
                    else
                    {
                        _logger.Error(exception, "Cannot load existing savesets");
                    }
                }
            } while (retry);
        }

        private IWebProxy CreateWebProxy(GarraLia.RemotingSharedLib.Business.Preferences.IRemotingLocalApplicationPref localPref)
        {
            if (!localPref.UseProxy)
                return null;

            return new WebProxy(localPref.ProxyHostName, localPref.ProxyTCPPort)
            {
                UseDefaultCredentials = false,
                Credentials = new NetworkCredential(localPref.ProxyUserName,
                    PlatformFactory.Crypto.LocalDecrypt(localPref.ProxyPassword), localPref.ProxyDomain)
            };
        }

        private void OnEventAdded(object sender, EventArgs e)
        {
            EventAdded?.Invoke(this, e);
            _container.Resolve<MessageService>().RaiseEventAdded(e);
        }

        public bool Poll()
        {
            return _isReady;
        }

        public void ResumeAbortedBackups(bool forceResume)
        {
            _networkStatusWatcher.ResumeAbortedBackup(forceResume);
        }

        /// <summary>
        /// The installer leaves the outcome of the last install or update in the local
        /// configuration. It is recorded as an application event, sent to the server, then
        /// removed, so it is reported once.
        /// </summary>
        public void CheckSoftwareInstallInfos()
        {
            _logger.Info("Check software install informations");
            var localConfig = PlatformFactory.Configuration;

            var softwareInstallState = localConfig.GetKeyValue<string>("SoftwareInstallState", null);
            if (softwareInstallState == null) return;

            var softwareInstallMethod = localConfig.GetKeyValue<string>("SoftwareInstallMethod", null);
            var softwareInstallOperation = localConfig.GetKeyValue<string>("SoftwareInstallOperation", null);
            var versionFrom = localConfig.GetKeyValue("SoftwareInstallVersionFrom", string.Empty);
            var versionTo = localConfig.GetKeyValue("SoftwareInstallVersionTo", SoftwareInfo.Version.ToString());
            try
            {
                var result = (SoftwareInstallState)Enum.Parse(typeof(SoftwareInstallState), softwareInstallState);
                var method = softwareInstallMethod != null ? (SoftwareInstallMethod)Enum.Parse(typeof(SoftwareInstallMethod), softwareInstallMethod) : SoftwareInstallMethod.Unknown;
                var operation = softwareInstallOperation != null ? (SoftwareInstallOperation)Enum.Parse(typeof(SoftwareInstallOperation), softwareInstallOperation) : SoftwareInstallOperation.Update;

                switch (result)
                {
                    case SoftwareInstallState.Failure:
                        var msg = string.Format("Update from {0} to {1} starts but didn't succeded", versionFrom, versionTo);
                        _logger.Warn(msg);
                        AddEvent(new ApplicationEvent
                        {
                            ReportId = string.Empty,
                            SaveSetId = null,
                            EventType = ApplicationEventType.Update,
                            Timestamp = TimeService.Now,
                            SaveSetName = string.Empty,
                            Severity = ApplicationEventSeverity.Error,
                            Message = msg,
                        });
                        break;
                    case SoftwareInstallState.Success:
                        var message = operation == SoftwareInstallOperation.Install
                            ? string.Format("Install of {0} succeded", versionTo)
                            : string.Format("Update from {0} to {1} succeded", versionFrom, versionTo);
                        _logger.Info(message);
                        AddEvent(new ApplicationEvent
                        {
                            ReportId = string.Empty,
                            SaveSetId = null,
                            EventType = operation == SoftwareInstallOperation.Update
                                ? ApplicationEventType.Update
                                : ApplicationEventType.Install,
                            Timestamp = TimeService.Now,
                            SaveSetName = string.Empty,
                            Severity = ApplicationEventSeverity.Info,
                            Message = message,
                        });
                        if (operation == SoftwareInstallOperation.Update)
                        {
                            var preferencesManager = _container.Resolve<IPreferencesManager>();
                            preferencesManager.SetLocalPrefLastUpdateDate(TimeService.Now.Ticks);
                            preferencesManager.SaveLocalApplicationPreferences();
                        }
                        break;
                }

                var httpProtocolProvider = _container.Resolve<IHttpProtocolProvider>();
                httpProtocolProvider.SendSoftwareInstallInfos(new SoftwareInstallInfo
                {
                    ComputerId = int.Parse(httpProtocolProvider.ComputerId),
                    SoftwareEdition = SoftwareInfo.SoftwareEdition,
                    Operation = operation,
                    Method = method,
                    Result = result,
                    VersionFrom = operation == SoftwareInstallOperation.Install ? string.Empty : versionFrom,
                    VersionTo = operation == SoftwareInstallOperation.Install ? SoftwareInfo.Version.ToString() : versionTo
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Couldn't send install/update state query");
            }
            finally
            {
                foreach (var keyName in new[] { "SoftwareInstallState", "SoftwareInstallMethod", "SoftwareInstallOperation",
                                                "SoftwareInstallVersionFrom", "SoftwareInstallVersionTo", "SoftwareInstallLog" })
                {
                    try
                    {
                        localConfig.DeleteValue(keyName);
                    }
                    catch
                    {
                        // residual content cannot be deleted, will be overridden at next restart
                    }
                }
            }
        }

        public void AddUserAction(string xmlAction)
        {
            _container.Resolve<UserActionLogHelper>().AddUserAction(xmlAction);
        }

        public void AddUserCommand(UserCommand command)
        {
            _container.Resolve<UserCommandLogger>().AddCommand(command);
        }

        public void ForceCSPolling()
        {
            _container.Resolve<IJobScheduler>().RescheduleNow();
        }

        /// <summary>
        /// Without a list, the events of every save set not deleted are returned, with the
        /// events of no save set.
        /// </summary>
        public IList<ApplicationEvent> GetEvents(DateTime fromDate, IList<ISaveSet> include)
        {
            if (include == null)
            {
                include = _container.Resolve<IServiceSaveSetManager>().GetSaveSetList()
                    .Where(s => s != null && s.Status != SaveSetStatus.Deleted)
                    .Select(s => s.SaveSet)
                    .ToList();
            }
            return _eventLogger.GetEvents(fromDate, include);
        }

        public void AddEvent(ApplicationEvent appEvent, bool notify = true)
        {
            _eventLogger.AddEvent(appEvent, notify);
        }
    }
}
