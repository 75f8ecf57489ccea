/*
 * Runs a restore as an abstract base that subclasses drive through a Unity container.
 * RegisterUnityObjects registers the shared per-run services and creates the ProcessControl that
 * Pause, Continue, Cancel and the stop checks delegate to, so it has to run before RunProcess,
 * which uses that control without a null check. RunProcess works in a child container: it resets
 * the processing state, then wires a scanner producer into a downloader consumer that feeds a
 * DataUpdater consumer, and waits for all of them. RestorationsInfo is the one report object
 * shared by the container, the counting service and the report sender. CreateReport gives it a
 * UUID, SendRestorationReport completes and sends it, and GetReportResultFromException turns
 * failures into its Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Castle.DynamicProxy;
using Unity;
using Unity.Lifetime;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.Communication.Interceptors;
using GarraLia.Localization;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;


namespace GarraLia.Business.Process
{
    public abstract class RestorationProcessBase : IProcessControl
    {
        /// <summary>
        /// Assigned only in RegisterUnityObjects and null before that; the ?. members tolerate
        /// this, but ShouldReconnect and RunProcess do not.
        /// </summary>
        private  ProcessControl                    _processControl;
        protected readonly NLog.Logger                  _logger = LogManager.GetCurrentClassLogger();
        protected IProgressEvent                   ProgressHelper;
        protected RestorationsInfo                 RestorationsInfo;
        /// <summary>
        /// Set once by Cancel and never reset, so any later Cancel call does nothing.
        /// </summary>
        protected bool                             IsCancelled;
        protected RestoreParameters                RestoreParameters;
        protected IUnityContainer                  MainContainer;
        protected IEnumerable<FileGroup>           FileGroups;

        /// <summary>
        /// Read from RestoreParameters on each access, so RestoreParameters must be assigned before
        /// the transport is used.
        /// </summary>
        protected IRestoreCommProvider CommunicationTransport => RestoreParameters.CommunicationTransport;
        
        protected LocalizedStrings Strings => LocalizedStrings.Instance;
        
        public    bool ShouldReconnect { get { return _processControl.ShouldReconnect; } set { _processControl.ShouldReconnect = value; } }

        protected RestorationProcessBase( )
        {
            // Begin and end share one tick value, so the report shows zero duration until
            // UpdateRestoreInfo stamps the real EndTime.
            var now = TimeService.Now.Ticks;
            RestorationsInfo = new RestorationsInfo{
                BeginTime       = now,
                EndTime         = now,
                Type            = ReportType.Restauration,
                ReportOperationType = ReportOperationType.Automatic,
                BackupMethod    = BackupMethod.Normal
            };
            // Keeps FileGroups non-null for RegisterInstance when a subclass never assigns groups.
            FileGroups = Enumerable.Empty<FileGroup>();
        }

        public bool IsPaused => _processControl != null && _processControl.IsPaused;
        /// <summary>
        /// Before the container is set up the getter returns null and the setter drops the value.
        /// </summary>
        public DateTime? AutoStopTime
        {
            get
            {
                return _processControl?.AutoStopTime;
            }
            set
            {
                if (_processControl != null)
                    _processControl.AutoStopTime = value;
            }
        }

        /// <summary>
        /// RunProcess subscribes builder.Cancel here only for the duration of a run, so Cancel
        /// reaches the pipeline only while one is active.
        /// </summary>
        private event EventHandler          CancelRequested;

        protected abstract void RaiseSysTrayEvent(string message);

        protected abstract void OpenSnapshot(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive);

        /// <summary>
        /// Order: set the flag, stop the process control, cancel any running pipeline, then report
        /// the Cancelling step. ProgressHelper must be set, because it is called without a null
        /// check.
        /// </summary>
        public void Cancel(bool cancelledByUser)
        {
            if(!IsCancelled)
            {
                IsCancelled = true;
                _processControl?.Cancel(cancelledByUser);

                if (CancelRequested != null)
                    CancelRequested(this, null);
                
                ProgressHelper.RaiseNewStep(ProgressSteps.Cancelling);
            }
        }
        
        public void Pause()
        {
            _processControl?.Pause();
        }
        
        public void Continue()
        {
            _processControl?.Continue();
        }

        public void CheckStopEvents(long timeout = 0)
        {
            _processControl?.CheckStopEvents(timeout);
        }
        
        public IRestoreCommProvider CreateRestoreComProvider(IUnityContainer container, IHttpProtocolProvider mainProtocolProvider, SaveSetElement saveSet, string driveLetter,
            string localStoragePath, bool isDisconnected, string disconnectedStoragePath)
        {
            // Wraps the main provider in a Castle interface proxy so that each of its calls goes
            // through the RetryInterceptor resolved from the container.
            var proxyGenerator  = new ProxyGenerator();
            var retryInterceptor  = container.Resolve<RetryInterceptor>();
            var retryMainProtocolProvider  = (IHttpProtocolProvider)proxyGenerator
                .CreateInterfaceProxyWithTarget(typeof(IHttpProtocolProvider), mainProtocolProvider, retryInterceptor);


            // Example: driveLetter "E:" passes "E:" with useDrive true; a null or empty
            // driveLetter passes localStoragePath with useDrive false.
            var useDrive = string.IsNullOrEmpty(driveLetter) == false;
            // The proxy is both the target and an argument, so the transport it builds also calls
            // the provider through the retry interceptor.
            var communicationTransport = retryMainProtocolProvider.CreateRestoreProvider(
                retryMainProtocolProvider, container,
                saveSet, useDrive ? driveLetter : localStoragePath, useDrive, isDisconnected, disconnectedStoragePath);

            return communicationTransport;
        }

        protected void RunProcess(IUnityContainer mainContainer, bool isGranular)
        {
            EventHandler cancelEvent = null;

            RaiseSysTrayEvent(Strings.scanFileToTransfert);

            // Stops early on a pending cancel or stop, before any container or pipeline is
            // created.
            _processControl.CheckStopEvents();

            try
            {
                // Disposing the child container and the builder at the end of the using blocks
                // tears down the pipeline for this run.
                using (var container = mainContainer.CreateChildContainer())
                using (var builder = container.Resolve<ProcessBuilder>())
                {
                    try
                    {
                        // Resets the processing state in the report items repository in its own
                        // committed transaction, before any consumer exists.
                        PrepareReport(container);
                        // The DataUpdater consumer is created first so that the downloader can be
                        // chained to it as its next stage.
                        var itemActor = builder.AddConsumer<DataUpdater, IWorkItem>("DataUpdater", null);

                        // Granular mode pairs GranularFileDownloader (FileWorkItem only) with
                        // GranularRestoreScanner feeding that stage alone; otherwise
                        // RestoreScanner is handed both the block downloader and the updater.
                        if (isGranular)
                        {
                            var fileActor = builder.AddConsumer<GranularFileDownloader, FileWorkItem>("Restore", null,
                                itemActor);
                            ProgressHelper.StartNotification(
                                container.Resolve<ICountingService>(), OperationType.RestoreCalculation);
                            // Subscribed after the consumers exist and before the producer runs,
                            // so a cancel during scanning also cancels the builder.
                            cancelEvent = (s, o) => builder.Cancel();
                            CancelRequested += cancelEvent;
                            builder.WaitRunning();
                            builder.RunProducer<GranularRestoreScanner>(fileActor);
                            // Fills the restore report once the producer call has returned, before
                            // waiting on the consumers.
                            container.Resolve<RestorationReportSender>().FillRestoreReport();

                            RaiseSysTrayEvent(Strings.saveSet_Restore);
                            ProgressHelper.RaiseNewStep(ProgressSteps.Restore);
                            builder.Wait(fileActor, itemActor);
                        }
                        else
                        {
                            var actor = builder.AddConsumer<FileBlockDownloader, IWorkItem>("Restore", null, itemActor);
                            ProgressHelper.StartNotification(
                                container.Resolve<ICountingService>(), OperationType.RestoreCalculation);
                            cancelEvent = (s, o) => builder.Cancel();
                            CancelRequested += cancelEvent;
                            builder.WaitRunning();
                            builder.RunProducer<RestoreScanner>(actor, itemActor);
                            container.Resolve<RestorationReportSender>().FillRestoreReport();

                            RaiseSysTrayEvent(Strings.saveSet_Restore);
                            ProgressHelper.RaiseNewStep(ProgressSteps.Restore);
                            builder.Wait(actor, itemActor);
                        }

                        // A null argument marks a normal end; the catch below passes the failure
                        // to WaitAll instead of rethrowing it here.
                        builder.WaitAll(null);
                    }
                    catch (Exception ex)
                    {
                        builder.WaitAll(ex);
                    }
                    finally
                    {
                        // Runs on success and on failure: the snapshot helper learns whether the
                        // restore succeeded, and the counting totals are copied into
                        // RestorationsInfo.
                        container.Resolve <IVssHelper>().EndRestore(RestorationsInfo.Succeeded);

                        ProgressHelper.StopNotification();
                        container.Resolve<ICountingService>().FillReport(RestorationsInfo);
                        // Removing the handler means a later Cancel no longer reaches this builder
                        // once it is disposed.
                        if (cancelEvent != null)
                            CancelRequested -= cancelEvent;
                    }
                }
            }
            catch (AggregateException e)
            {
                // Starts with the first inner exception as the one to rethrow.
                var exception = e.InnerException;
                _logger.Warn("RunProcess has stopped, start dumping aggregated exceptions");
                foreach (var innerException in e.InnerExceptions)
                {
                    var ex = ExceptionDefinition.Create(innerException, false);
                    // The first error result wins; once Result is an error, later inner exceptions
                    // are only logged. A Suspended result is skipped whenever exception is already
                    // set, which is the case from the start, so Suspended never replaces an
                    // earlier candidate.
                    if (!FileStateHelper.IsError(RestorationsInfo.Result) &&
                        !(ex.ReportResult == ReportResult.Suspended && exception != null))
                    {
                        RestorationsInfo.Result = ex.ReportResult;
                        exception = innerException;
                    }
                    _logger.Error(innerException, " === " + innerException.Message);
                }

                _logger.Warn("Aggregated exceptions dump ended");
                throw exception;
            }
            catch (Exception e)
            {
                // Any other failure marks the report Aborted and is rethrown with its stack
                // intact.
                _logger.Error(e, "RunProcess stopped with exception " + e.Message);
                RestorationsInfo.Result = ReportResult.Aborted;
                throw;
            }
        }

        /// <summary>
        /// Hook where subclasses add their own registrations; it also creates the ProcessControl
        /// that RunProcess depends on.
        /// </summary>
        protected virtual void RegisterUnityObjects(IUnityContainer container, IHttpProtocolProvider mainProtocolProvider, long snapshotId, byte[] snapshotHash, string letterDrive = null)
        {
            try
            {
                // Container-controlled lifetime gives one shared instance per container, so every
                // pipeline stage sees the same counting service, builder, report sender and
                // restore helper.
                container.RegisterType<ICountingService, CountingService>(new ContainerControlledLifetimeManager());
                container.RegisterType<ProcessBuilder>(new ContainerControlledLifetimeManager());
                container.RegisterType<RestorationReportSender>(new ContainerControlledLifetimeManager());
                container.RegisterType<RestoreHelper>(new ContainerControlledLifetimeManager());
                container.RegisterInstance(RestoreParameters);
                // The same object is registered under both ReportInfo and RestorationsInfo, so
                // either type resolves to the live report.
                container.RegisterInstance(typeof(ReportInfo), RestorationsInfo);
                container.RegisterInstance(RestorationsInfo);
                container.RegisterInstance(FileGroups);
                container.RegisterInstance(ProgressHelper);
                // Resolved after the registrations above so they can supply its dependencies. It
                // is then registered as IProcessControl so resolved components see this same
                // instance.
                _processControl = container.Resolve<ProcessControl>();
                _processControl.CanPause = false;
                container.RegisterInstance<IProcessControl>(_processControl);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot initialize unity container, " + ex.Message);
                throw;
            }
        }
        
        private void PrepareReport(IUnityContainer container)
        {
            try
            {
                _logger.Info("Prepare report initialise processed state");
                var repository = container.Resolve<IServiceReportItemsRepository>();
                using(var dbTran = repository.CreateDbTransaction())
                {
                    repository.InitializeProcessingState(dbTran.Transaction);
                    dbTran.Commit();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot prepare report, " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Copies the snapshot size and file count from the client repository, stamps EndTime and
        /// persists the report before logging the transfer counts.
        /// </summary>
        protected void UpdateRestoreInfo(IUnityContainer container)
        {
            var repository = container.Resolve<IClientItemsRepository>();
            _logger.Info(RestorationsInfo);
            repository.GetSnapshotInfo(out var filesSize, out var filesCount);
            RestorationsInfo.SnapshotFilesSize = filesSize;
            RestorationsInfo.SnapshotFilesCount = filesCount;
            RestorationsInfo.EndTime = TimeService.Now.Ticks;
            
            container.Resolve<IReportInfoRepository>().Update(RestorationsInfo, null);
            
            _logger.Info(
                "Restore result : {0} files transfered, {1} files not transfered, {2} files failed",
                RestorationsInfo.FilesTransferred,
                RestorationsInfo.FilesNotTransferred, RestorationsInfo.FilesFailed);
        }

        /// <summary>
        /// Must run before the final report is sent, because the transport, the repository row and
        /// the sender all key on the UUID set here.
        /// </summary>
        protected void CreateReport(IUnityContainer container)
        {
            var reportSender    = container.Resolve<RestorationReportSender>();
            var reportRepository= container.Resolve<IReportInfoRepository>();

            // A GUID string with its hyphens removed leaves 32 hex characters.
            RestorationsInfo.UUID = Guid.NewGuid().ToString().Replace("-", "");

            _logger.Info("Restore report GUID: {0}", RestorationsInfo.UUID);

            CommunicationTransport.UUID = RestorationsInfo.UUID;

            reportRepository.Create(RestorationsInfo, null);

            reportSender.SendFirstReportPart();
        }
        
        /// <summary>
        /// Never throws for a send failure: it falls back to an error report, logs both failures,
        /// and still tries to update the local report database.
        /// </summary>
        protected void SendRestorationReport(IUnityContainer container)
        {
            var reportSender = container.Resolve<RestorationReportSender>();
            var reportRepository = container.Resolve<IReportInfoRepository>();
            
            try
            {
                UpdateRestoreInfo(container);
                
                ProgressHelper.RaiseNewStep(ProgressSteps.CreateReport);

                reportSender.SendRestorationReport();
                
                _logger.Info("Final report {0} sent to server", RestorationsInfo.UUID);
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Cannot send final report " + RestorationsInfo.UUID);
                try
                {
                    reportSender.SendErrorReport();
                }
                catch (Exception)
                {
                    _logger.Error(exc, "Cannot send error report " + RestorationsInfo.UUID);
                }
            }

            try
            {
                // Runs whether or not the send succeeded, so the local record keeps the latest
                // result.
                reportRepository.Update(RestorationsInfo, null);
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Cannot update local report database");
            }
        }

        /// <summary>
        /// The checks use `is`, so a derived exception type matches its first listed base type. An
        /// unmatched exception keeps the given result, or becomes Aborted when that result is
        /// NotDefined.
        /// </summary>
        protected ReportResult GetReportResultFromException(Exception ex, ReportResult reportResult)
        {
            if (ex is AuthenticationException)
                return ReportResult.LoginFailed;
            if (ex is SuspendedAccountException)
                return ReportResult.SuspendedAccount;
            if (ex is OperationCanceledException)
                return ReportResult.Suspended;
            if (ex is CommunicationLostException)
            {
                // Example: a lost communication while the machine is online gives
                // CommunicationLost; while it is offline it gives ConnectionLost. This needs
                // MainContainer to be set.
                return MainContainer.Resolve<IEnvironment>().IsConnectedToInternet()
                    ? ReportResult.CommunicationLost
                    : ReportResult.ConnectionLost;
            }
            if (ex is PowerVerificationException)
                return ReportResult.PowerVerificationFailure;
            if (ex is PlanificationException)
                return ReportResult.PlanificationException;
            if (ex is RansomwareException)
                return ReportResult.AlreadyBackFiles;
            if (ex is ComputerVerificationException)
                return ReportResult.ComputerVerificationFailure;
            if (ex is InvalidTempFolderException)
                return ReportResult.InvalidTempFolder;
            if (ex is BackupLocalDrivePathNotFoundException)
                return ReportResult.NeedLocalBackupDrive;
            if (ex is LocalStorageCorruptedException)
                return ReportResult.CorruptedLocalStorage;
            if (ex is HashNotFoundException)
                return ReportResult.CorruptedLocalStorageHash;
            if (reportResult != ReportResult.NotDefined)
                return reportResult;
            return ReportResult.Aborted;
        }

        protected void SetRestoreState(Exception ex)
        {
            // Passing the current Result means an unrecognised exception keeps any result already
            // recorded.
            RestorationsInfo.Result = GetReportResultFromException(ex, RestorationsInfo.Result);
            _logger.Error(ex, "Restoration has failed");

            // Diagnostic runs skip the event.
            if (!RestoreParameters.IsDiagnostics)
            {
                 AddEvent(RestorationsInfo, string.Empty);
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to record the event.
        /// </summary>
        protected virtual void AddEvent(ReportInfo reportInfo, string message)
        {
        }
    }
}
