/*
 * Runs a restore of a save set and produces its report, and provides a retry interceptor for the
 * server connection. A subclass opens a snapshot and calls RegisterUnityObjects, which fills a
 * Unity container with the shared RestorationsInfo, the parameters, the progress sink and a
 * ProcessControl. RunProcess then builds a scanner, downloader and DataUpdater pipeline in a child
 * container and records the outcome in RestorationsInfo. CreateReport and SendRestorationReport
 * create, update and send the report under a fresh UUID. CreateRestoreComProvider wraps the HTTP
 * protocol in a Castle proxy whose RetryCommunicationProviderProxy retries calls that lose the
 * connection, waiting a doubling, jittered time between attempts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Exceptions;
using Castle.DynamicProxy;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarroTia.Utils.Extensions.Core;
using ProgressSteps = GarroTia.RemotingSharedLib.Business.ProgressSteps;
using log4net;

namespace GarroTia.Business
{
    /// <summary>
    /// Holds the state of one restore run. RestorationsInfo is the single report object that every
    /// registered component writes into, and IsCancelled makes cancellation happen once only.
    /// </summary>
    public abstract class RestorationProcessBase : IProcessControl
    {
        /// <summary>
        /// GetCurrentMethod here is this class's constructor, so every subclass logs under the name
        /// RestorationProcessBase.
        /// </summary>
        protected readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Name);
        /// <summary>
        /// Set only by CreateRestoreComProvider; ShouldReconnect dereferences it, so that method
        /// must run first.
        /// </summary>
        private RetryCommunicationProviderProxy _retryProxy;
        /// <summary>
        /// Set only by RegisterUnityObjects. Until then the control members below do nothing,
        /// except RunProcess, which uses it without a null check.
        /// </summary>
        private ProcessControl              _processControl;

        protected IProgressEvent                ProgressHelper;
        protected RestorationsInfo              RestorationsInfo;
        protected bool                          IsCancelled;
        protected RestoreParameters             RestoreParameters;
        protected IUnityContainer               MainContainer;
        protected IEnumerable<FileGroup>        FileGroups;
        /// <summary>
        /// RestoreParameters must be assigned before this is read, as it is read through that
        /// object with no check.
        /// </summary>
        protected IRestoreCommProvider          CommunicationTransport      { get { return RestoreParameters.CommunicationTransport; } }
        protected LocalizedStrings              Strings { get { return LocalizedStrings.Instance; } }

        /// <summary>
        /// Forwarded to the retry interceptor: setting it true while a retry countdown runs ends
        /// the wait early and retries without spending a retry.
        /// </summary>
        public bool ShouldReconnect
        {
            get { return _retryProxy.ShouldReconnect; }
            set { _retryProxy.ShouldReconnect = value; }
        }

        protected RestorationProcessBase()
        {
            // Begin and end share one timestamp, so the report shows a zero duration until
            // UpdateRestoreInfo sets EndTime.
            long ticks          = TimeService.Now.Ticks;
            RestorationsInfo    = new RestorationsInfo
            {
                BeginTime       = ticks,
                EndTime         = ticks,
                Type            = ReportType.Synchronisation,
                ReportOperationType = ReportOperationType.RestoreSet,
                BackupMethod    = BackupMethod.File
            };
            // Empty rather than null, so it is a usable sequence even when a subclass assigns no
            // groups.
            FileGroups = Enumerable.Empty<FileGroup>();
        }

        protected abstract void RaiseSysTrayEvent(string message);
        /// <summary>
        /// Called first in RegisterUnityObjects, before the standard registrations are made.
        /// </summary>
        protected abstract void OpenSnapshot(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive);

        /// <summary>
        /// False until RegisterUnityObjects has created the ProcessControl.
        /// </summary>
        public bool IsPaused
        {
            get { return _processControl != null && _processControl.IsPaused; }
        }
        /// <summary>
        /// La date d'arrêt automatique (facultatif)
        /// </summary>
        /// <remarks>La notion d'arrêt automatique est optionnelle et doit être explicitement supportée.</remarks>
        /// <value>Une valeur <c>null</c> indique qu'aucune date d'arrêt automatique n'a été définie.</value>
        public DateTime? AutoStopTime { get { return _processControl == null ? null : _processControl.AutoStopTime; } set { if (_processControl != null) _processControl.AutoStopTime = value; } }
        /// <summary>
        /// Raised by Cancel. RunProcess subscribes a handler that cancels that run's ProcessBuilder
        /// and removes the handler in its finally block.
        /// </summary>
        private event EventHandler CancelRequested;
        public void Cancel(bool cancelledByUser)
        {
            // A second call returns at once, so the ProcessControl, the handlers and the progress
            // step see a single cancellation.
            if (IsCancelled)
                return;
            IsCancelled = true;
            if (_processControl != null)
                _processControl.Cancel(cancelledByUser);

            if (CancelRequested != null)
                CancelRequested(this, null);

            // ProgressHelper must be assigned before Cancel is called, because it is used without
            // a check.
            ProgressHelper.RaiseNewStep(ProgressSteps.RESTORATION_CANCELING);
        }
        public void Pause()
        {
            if (_processControl != null)
                _processControl.Pause();
        }
        public void Continue()
        {
            if (_processControl != null)
                _processControl.Continue();
        }
        public void CheckStopEvents(long timeout = 0)
        {
            if (_processControl != null)
                _processControl.CheckStopEvents(timeout);
        }

        /// <summary>
        /// Builds the restore communication provider. A Castle interface proxy over the protocol's
        /// NonProxyInstance sends every IHttpProtocolProvider call through a new
        /// RetryCommunicationProviderProxy. The proxy itself is then passed to
        /// CreateRestoreProvider together with MainContainer, which must already be set.
        /// </summary>
        public IRestoreCommProvider CreateRestoreComProvider(IHttpProtocolProvider http, IApplicationPreferences appPreferences, SaveSetElement saveSet,
            string driveLetter, string localStoragePath, bool isDisconnected, string disconnectedStoragePath)
        {
            var proxyGenerator  = new ProxyGenerator();
            // The stop check lets a cancel interrupt a retry wait. A maxSeconds of 0 disables the
            // cap on total waited seconds, so only the retry count ends the retries.
            _retryProxy         = new RetryCommunicationProviderProxy(() => CheckStopEvents(), appPreferences, ProgressHelper, 0);
            var proxyHttp       = (IHttpProtocolProvider)proxyGenerator.CreateInterfaceProxyWithTarget(typeof(IHttpProtocolProvider),
                http.NonProxyInstance, _retryProxy);

            // A non-empty drive letter wins over localStoragePath. For example, "E" is passed with
            // useDriveLetter true, while null or "" passes localStoragePath with false.
            bool useDriveLetter = !string.IsNullOrEmpty(driveLetter);
            return proxyHttp.CreateRestoreProvider(proxyHttp, MainContainer, saveSet, useDriveLetter ? driveLetter : localStoragePath, useDriveLetter, isDisconnected, disconnectedStoragePath);
        }

        /// <summary>
        /// Runs the restore pipeline and records its result. It needs RegisterUnityObjects to have
        /// run first, because _processControl is used directly. Exceptions are rethrown after
        /// RestorationsInfo.Result has been set.
        /// </summary>
        protected void RunProcess(IUnityContainer mainContainer, bool isGranular)
        {
            EventHandler cancelHandler = null; 

            RaiseSysTrayEvent(Strings.scanFileToTransfert);
            _processControl.CheckStopEvents();

            try
            {
                // A Unity child container resolves its parent's registrations, so
                // container-controlled singletons registered in mainContainer are shared with
                // later calls that use mainContainer.
                using (var container = mainContainer.CreateChildContainer())
                using (var processBuilder = container.Resolve<ProcessBuilder>())
                {
                    try
                    {
                        // Resets the processing state of the report items in one committed
                        // transaction before any item is processed. A failure here reaches the
                        // catch below, just like a pipeline failure.
                        PrepareReport(container);

                        // Final consumer; both branches route the downloader's output into this
                        // stage.
                        var dataUpdater = processBuilder.AddConsumer<DataUpdater, IWorkItem>("DataUpdater");
                        // A granular restore chains GranularRestoreScanner, GranularFileDownloader
                        // and DataUpdater on FileWorkItem. The other branch uses RestoreScanner
                        // with FileBlockDownloader, and its scanner is also given the DataUpdater
                        // directly.
                        if (isGranular)
                        {
                            var granularFileDownloader = processBuilder.AddConsumer<GranularFileDownloader, FileWorkItem>("Restore",
                                null, dataUpdater);

                            ProgressHelper.StartNotification(container.Resolve<ICountingService>(), OperationType.Restore);
                            // Subscribed only after the pipeline is built, so a Cancel reaches
                            // this run's builder; the finally block removes it.
                            cancelHandler = (s, o) => { processBuilder.Cancel(); };
                            CancelRequested += cancelHandler;

                            processBuilder
                                .RunProducer<GranularRestoreScanner>(granularFileDownloader);
                            // The report is filled after the producer has run, and the UI is
                            // switched to the running step before the method waits for the
                            // consumers.
                            container.Resolve<RestorationReportSender>().FillRestoreReport();
                            RaiseSysTrayEvent(Strings.saveSet_Restore);
                            ProgressHelper.RaiseNewStep(ProgressSteps.RESTORATION_RUNNING);
                            processBuilder.Wait(granularFileDownloader, dataUpdater);
                        }
                        else
                        {
                            var fileBlockDownloader = processBuilder.AddConsumer<FileBlockDownloader, IWorkItem>("Restore",
                                null, dataUpdater);

                            ProgressHelper.StartNotification(container.Resolve<ICountingService>(), OperationType.Restore);
                            cancelHandler = (s, o) => { processBuilder.Cancel(); };
                            CancelRequested += cancelHandler;

                            processBuilder
                                .RunProducer<RestoreScanner>(fileBlockDownloader, dataUpdater);
                            container.Resolve<RestorationReportSender>().FillRestoreReport();
                            RaiseSysTrayEvent(Strings.saveSet_Restore);
                            ProgressHelper.RaiseNewStep(ProgressSteps.RESTORATION_RUNNING);
                            processBuilder.Wait(fileBlockDownloader, dataUpdater);
                        }
                        // Reached only when both consumers finished without throwing; null marks a
                        // normal end.
                        processBuilder.WaitAll(null);
                    }
                    catch (Exception ex)
                    {
                        // The failure is handed to WaitAll instead of being rethrown here; the
                        // outer catches handle whatever escapes.
                        processBuilder.WaitAll(ex);
                    }
                    finally
                    {
                        // Runs on both success and failure. The VSS restore is closed with the
                        // current success flag, notifications stop and the counters are copied
                        // into RestorationsInfo. The cancel handler is then detached, so a later
                        // Cancel does not reach the disposed builder.
                        container.Resolve<IVssHelper>().EndRestore(RestorationsInfo.Succeeded);
                        ProgressHelper.StopNotification();
                        container.Resolve<ICountingService>().FillReport(RestorationsInfo);
                        if (cancelHandler != null)
                            CancelRequested -= cancelHandler;
                    }
                }
            }
            catch (AggregateException ae)
            {
                // Starts with the first inner exception. A Canceled result is therefore adopted
                // only when the aggregate has no inner exception, while any other result replaces
                // it.
                var exception = ae.InnerException;
                Logger.Warn("RunProcess has stopped, start dumping aggregated exceptions");
                foreach (var innerException in ae.InnerExceptions)
                {
                    var ex = ExceptionDefinition.Create(innerException);
                    // Once Result holds an error, later inner exceptions are only logged. For
                    // example, with inners [cancel, connection lost] and no prior error, the
                    // cancel is skipped, and the connection loss sets Result from its definition
                    // and is the one rethrown.
                    if (!FileStateHelper.IsError(RestorationsInfo.Result))
                    {
                        if (ex.ReportResult != ReportResult.Canceled || exception == null)
                        {
                            RestorationsInfo.Result = ex.ReportResult;
                            exception = innerException;
                        }
                    }
                    Logger.Error($" === {innerException.Message}", innerException);
                }
                Logger.Warn("Aggregated exceptions dump ended");
                // Rethrows one chosen inner exception rather than the aggregate.
                throw exception;
            }
            catch (Exception ex)
            {
                Logger.Error($"RunProcess stopped with exception {ex.Message}", ex);
                // Any other failure is reported as ProcessError and rethrown with its original
                // stack.
                RestorationsInfo.Result = ReportResult.ProcessError;
                throw;
            }
        }
        /// <summary>
        /// Registers the run's shared objects in the container and creates the ProcessControl.
        /// RestorationsInfo, RestoreParameters and ProgressHelper must be set beforehand, because
        /// their current instances are the ones registered.
        /// </summary>
        protected virtual void RegisterUnityObjects(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive = null)
        {
            try
            {
                // The snapshot is opened before any other registration. If it throws, nothing else
                // is registered and the error is logged and rethrown.
                OpenSnapshot(container, snapshotId, snapshotHash, letterDrive);

                // Container-controlled lifetime makes each of these one instance per container, so
                // every pipeline stage shares the same counter, builder, report sender and helper.
                container.RegisterType<ICountingService, CountingService>(new ContainerControlledLifetimeManager());
                container.RegisterType<ProcessBuilder>(new ContainerControlledLifetimeManager());
                container.RegisterType<RestorationReportSender>(new ContainerControlledLifetimeManager());
                container.RegisterType<RestoreHelper>(new ContainerControlledLifetimeManager());
                container.RegisterInstance(RestoreParameters);
                // Registered under both ReportInfo and RestorationsInfo, so components asking for
                // either type write to the same object that RunProcess and the report methods
                // read.
                container.RegisterInstance(typeof(ReportInfo), RestorationsInfo);
                container.RegisterInstance(RestorationsInfo);
                container.RegisterInstance<ICommProvider>(CommunicationTransport);
                container.RegisterInstance(FileGroups);
                container.RegisterInstance<IProgressEvent>(ProgressHelper);
                // Resolved after all registrations so that its dependencies are available. It is
                // then registered as IProcessControl, so components get it rather than this
                // object; pausing is turned off.
                _processControl = container.Resolve<ProcessControl>();
                _processControl.CanPause = false;
                container.RegisterInstance<IProcessControl>(_processControl);
            }
            catch (Exception ex)
            {
                Logger.Error($"Cannot initialize unity container, {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Logs and rethrows on failure, so RunProcess sees the original exception.
        /// </summary>
        private void PrepareReport(IUnityContainer container)
        {
            try
            {
                Logger.Info("Prepare report initialise processed state");
                var serviceItemsRepository = container.Resolve<IServiceReportItemsRepository>();
                using (var transDb = serviceItemsRepository.CreateDbTransaction())
                {
                    serviceItemsRepository.InitializeProcessingState(transDb.Transaction);
                    transDb.Commit();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Cannot prepare report, {ex.Message}", ex);
                throw;
            }
        }
        /// <summary>
        /// Copies the snapshot's total size and file count, together with the end time, into
        /// RestorationsInfo and saves it locally. SendRestorationReport calls this before sending
        /// the final report.
        /// </summary>
        protected void UpdateRestoreInfo(IUnityContainer container)
        {
            var itemsRepository = container.Resolve<IClientItemsRepository>();

            Logger.Info(RestorationsInfo);
            itemsRepository.GetSnapshotInfo(out var snapLenght, out var snapCount);

            RestorationsInfo.SnapshotFilesSize = snapLenght;
            RestorationsInfo.SnapshotFilesCount = snapCount;
            RestorationsInfo.EndTime = TimeService.Now.Ticks;
            var reportInfoRepository = container.Resolve<IReportInfoRepository>();
            reportInfoRepository.Update(RestorationsInfo);
            Logger.InfoFormat("Restore result : {0} files transfered, {1} files not transfered, {2} files failed", RestorationsInfo.FilesTransferred, RestorationsInfo.FilesNotTransferred, RestorationsInfo.FilesFailed);
        }

        /// <summary>
        /// Starts the report. A new UUID is given to both RestorationsInfo and the transport, the
        /// report row is created locally, and then the first part is sent, so the transport already
        /// holds the UUID for that send.
        /// </summary>
        protected void CreateReport(IUnityContainer container)
        {
            var restorationReportSender = container.Resolve<RestorationReportSender>();
            var reportInfoRepository    = container.Resolve<IReportInfoRepository>();

            // A Guid without its dashes, which leaves 32 hexadecimal characters.
            RestorationsInfo.UUID = Guid.NewGuid().ToString().Replace("-", "");
            Logger.InfoFormat("Restore report GUID: {0}", RestorationsInfo.UUID);
            CommunicationTransport.UUID = RestorationsInfo.UUID;
            reportInfoRepository.Create(RestorationsInfo);
            restorationReportSender.SendFirstReportPart();
        }

        /// <summary>
        /// Sends the final report, falling back to an error report, then saves RestorationsInfo
        /// locally. Failures after the two resolves are logged, not thrown.
        /// </summary>
        protected void SendRestorationReport(IUnityContainer container)
        {
            var restorationReportSender = container.Resolve<RestorationReportSender>();
            var reportInfoRepository    = container.Resolve<IReportInfoRepository>();
            try
            {
                UpdateRestoreInfo(container);
                ProgressHelper.RaiseNewStep(ProgressSteps.CREATE_REPORT);
                restorationReportSender.SendRestorationReport();
                Logger.InfoFormat("Final report {0} sent to server", RestorationsInfo.UUID);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Cannot send final report {0}", RestorationsInfo.UUID), ex);
                // If the final report fails, an error report is tried, and its own failure is
                // logged too.
                try
                {
                    restorationReportSender.SendErrorReport();
                }
                catch (Exception)
                {
                    Logger.Error(string.Format("Cannot send error report {0}", RestorationsInfo.UUID), ex);
                }
            }

            // Attempted whatever happened above, so the local database keeps the latest result.
            try
            {
                reportInfoRepository.Update(RestorationsInfo);
            }
            catch (Exception ex)
            {
                Logger.Error("Cannot update local report database", ex);
            }
        }

        /// <summary>
        /// Maps known exception types to a report result; the first matching test wins, and `is`
        /// also matches subclasses. Any other exception keeps reportResult unless it is None. For
        /// example, an IOException with None gives ProcessError, while with Canceled the result
        /// stays Canceled.
        /// </summary>
        protected static ReportResult GetReportResultFromException(Exception ex, ReportResult reportResult)
        {
            if (ex is AuthenticationException)
                return ReportResult.BadCredentials;
            if (ex is SuspendedAccountException)
                return ReportResult.AccountSuspended;
            if (ex is OperationCanceledException)
                return ReportResult.Canceled;
            // A lost connection is split by asking the located IEnvironment whether the internet
            // is reachable: no internet gives NoInternetConnection, otherwise NoServerConnection.
            if (ex is CommunicationLostException)
            {
                var environment = ServiceLocator.Current.GetInstance<IEnvironment>();
                if (!environment.IsConnectedToInternet())
                    return ReportResult.NoInternetConnection;
                return ReportResult.NoServerConnection;
            }
            if (ex is PowerVerificationException)
                return ReportResult.PowerVerificationError;
            if (ex is PlanificationException)
                return ReportResult.PlanificationError;
            if (ex is RansomwareException)
                return ReportResult.RansomwareDetected;
            if (ex is ComputerVerificationException)
                return ReportResult.ComputerVerificationError;
            if (ex is InvalidTempFolderException)
                return ReportResult.InvalidTempFolder;

            return reportResult == ReportResult.None ? ReportResult.ProcessError : reportResult;
        }

        /// <summary>
        /// Records a failure. Result is derived from ex and the current Result, then an event is
        /// added unless this is a diagnostics run.
        /// </summary>
        protected void SetRestoreState(Exception ex)
        {
            RestorationsInfo.Result = GetReportResultFromException(ex, RestorationsInfo.Result);
            Logger.Error("Restoration has failed", ex);

            if (!RestoreParameters.IsDiagnostics)
                AddEvent(RestorationsInfo, string.Empty);
        }

        /// <summary>
        /// Does nothing here; subclasses may override it to record the event.
        /// </summary>
        protected virtual void AddEvent(ReportInfo reportInfo, string message)
        {
        }
    }

    /// <summary>
    /// Castle interceptor that calls the real method. When the call fails with
    /// CommunicationLostException, it waits a doubling number of seconds and retries, until the
    /// call succeeds, the retries run out or another exception occurs.
    /// </summary>
    public class RetryCommunicationProviderProxy : IInterceptor
    {
        public bool ShouldReconnect { get; set; }

        /// <summary>
        /// The configured server back-off with about 20% random spread either way; it is the base
        /// unit of every wait.
        /// </summary>
        private readonly int                                        _backOff;
        /// <summary>
        /// The second at which an interrupted countdown resumes. It is kept when ShouldReconnect
        /// cut the wait short and reset to 0 when a retry is spent.
        /// </summary>
        private int                                                 _lastRetryCpt;
        private readonly ILog                                       _log;
        private readonly Action                                     _checkStopEvents;
        private readonly IApplicationPreferences                    _preferences;
        private readonly IProgressEvent                             _progressHelper;
        private readonly int                                        _maxSeconds;
        /// <summary>
        /// Seconds spent waiting since the last success; compared with _maxSeconds only when that
        /// value is positive.
        /// </summary>
        protected int _totalSecondsTimedOut;

        public RetryCommunicationProviderProxy(Action checkStopEvents, IApplicationPreferences preferences, IProgressEvent progressHelper, int maxSeconds)
        {
            var rand            = new Random();
            _checkStopEvents    = checkStopEvents;
            _preferences        = preferences;
            _progressHelper     = progressHelper;
            _log                = LogManager.GetLogger("Retry proxy");
            // Random.Next excludes the upper bound, so a BackOff of 10 gives a value from 8 to 11.
            _backOff            = rand.Next((int)(_preferences.Server.BackOff * 0.8), (int)(_preferences.Server.BackOff * 1.2));
            _maxSeconds = maxSeconds;

            // The retry budget starts full and is refilled after each successful call.
            RetryRemaining      = _preferences.Local.MaxConnectionRetry;
            _totalSecondsTimedOut = 0;
        }

        public int RetryRemaining { get; set; }
        /// <summary>
        /// Static, so it applies to every proxy: each call is first replayed this many extra times,
        /// and the replays' errors are only logged.
        /// </summary>
        public static int RequestReplayCount { get; set; }

        public void Intercept(IInvocation invocation)
        {
            // Loops until the call succeeds; the only other way out is an exception.
            bool    hasSucceeded = false;
            do
            {
                try
                {
                    // Replays go directly to the target. Streams are rewound after each replay, so
                    // the real call reads its arguments from the start.
                    for (var rp = 0; rp < RequestReplayCount; rp++)
                        try
                        {
                            _log.WarnFormat("Duplicated request {1} (N° {0})", rp, invocation.Method.Name);
                            invocation.GetConcreteMethodInvocationTarget().Invoke(invocation.InvocationTarget, invocation.Arguments);
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormat("Duplicated request has failed {1} (N° {0}), {2}", rp, invocation.Method.Name, ex.Message);
                        }
                        finally { RewindStreams(invocation); }

                    // Cleared before each attempt, so a reconnect request only affects the
                    // countdown that follows a failure.
                    ShouldReconnect         = false;
                    // Reflection Invoke wraps target exceptions in TargetInvocationException,
                    // which is why only that type is caught below.
                    invocation.ReturnValue  = invocation.GetConcreteMethodInvocationTarget().Invoke(invocation.InvocationTarget, invocation.Arguments);
                    hasSucceeded            = true;
                    // Success refills the retry budget and clears the waited time for the next
                    // failure.
                    RetryRemaining          = _preferences.Local.MaxConnectionRetry;
                    _totalSecondsTimedOut = 0;
                }
                catch (TargetInvocationException ex)
                {    
                    if (ex.InnerException is CommunicationLostException)
                    {
                        // Gives up when no retries remain or, with a positive cap, when the waited
                        // seconds have reached it. The inner exception is thrown with its stack
                        // kept.
                        if (RetryRemaining <= 0 || (_maxSeconds > 0 && _maxSeconds <= _totalSecondsTimedOut))
                        {
                            ex.InnerException.PreserveStackTrace();
                            throw ex.InnerException;
                        }
                        // The attempt number is derived from the retries spent. For example, with
                        // MaxConnectionRetry 5 it is 1 when RetryRemaining is 5 and 3 when
                        // RetryRemaining is 3.
                        var retryCpt    = _preferences.Local.MaxConnectionRetry - RetryRemaining + 1;
                        var ttAddSecond = retryCpt > 1 ? (Math.Pow(2, retryCpt - 1) - 1) * _backOff : 0;
                        // The wait is (2^n - 1)·b minus (2^(n-1) - 1)·b, which equals 2^(n-1)·b.
                        // With b = 10, attempts 1, 2 and 3 wait 10, 20 and 40 seconds.
                        var ttSecond    = (Math.Pow(2, retryCpt) - 1) * _backOff - ttAddSecond;
                        _log.WarnFormat("Method: {0} - Retry #{1} after {2}s", invocation.Method.Name, retryCpt, ttSecond);
                        // Counts down one second per step and shows the remaining time. Starting
                        // at _lastRetryCpt resumes a countdown that a reconnect request
                        // interrupted.
                        for (var i = _lastRetryCpt; i < ttSecond; i++)
                        {

                            if (_maxSeconds > 0 && _maxSeconds <= _totalSecondsTimedOut)
                            {
                                break;
                            }
                            var time    = TimeSpan.FromSeconds(ttSecond - i);
                            var answer = string.Format(LocalizedStrings.Instance.connection_lost + " {0:00h}:{1:00m}:{2:00s}", time.Hours, time.Minutes, time.Seconds);
                            _progressHelper.RaiseMessage(answer, true);
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                            _totalSecondsTimedOut++;
                            // The stop check runs every second, so a cancel is seen during the
                            // wait. If it throws, the exception leaves Intercept and ends the
                            // retries.
                            _checkStopEvents();

                            // A reconnect request ends the wait early and keeps both the position
                            // and the retry count, so the next attempt does not spend a retry.
                            if (ShouldReconnect)
                            {
                                _lastRetryCpt = i;
                                break;
                            }
                        }
                        // Clears the countdown message. The arguments are then rewound, so the
                        // retried call reads its streams from the start.
                        _progressHelper.RaiseMessage("", true);
                        RewindStreams(invocation);

                        if (!ShouldReconnect)
                        {
                            _lastRetryCpt = 0;
                            RetryRemaining--;
                        }
                    }
                    else
                    {
                        // Any other failure is not retried; the inner exception is rethrown with
                        // its original stack.
                        ex.InnerException.PreserveStackTrace();
                        throw ex.InnerException;
                    }
                }
            } while (!hasSucceeded);
        }

        /// <summary>
        /// Resets stream arguments to their start: seekable streams by Seek, and others only when
        /// they implement IsRewindable. StreamReader arguments get the same treatment on their base
        /// stream, and all other arguments are left alone.
        /// </summary>
        private static void RewindStreams(IInvocation invocation)
        {
            foreach (var arg in (object[])invocation.Arguments)
            {
                if (arg is Stream)
                {
                    var stream = (Stream)arg;
                    if (stream.CanSeek)
                        stream.Seek(0, SeekOrigin.Begin);
                    else if (stream is IsRewindable)
                        ((IsRewindable)stream).Rewind();
                }
                else if (arg is StreamReader)
                {
                    var reader = (StreamReader)arg;
                    if (reader.BaseStream.CanSeek)
                        reader.BaseStream.Seek(0, SeekOrigin.Begin);
                    else if (reader.BaseStream is IsRewindable)
                        ((IsRewindable)reader.BaseStream).Rewind();
                }
            }
        }
    }
}
