/*
 * Runs one restoration of files from a save set snapshot and exposes pause, continue and cancel to
 * callers through IProcessControl. A public Restore overload fills the shared scan parameters from
 * either a selection map or a list of item ids, then the protected Restore checks the save set
 * status, builds a per-run Unity child container with the snapshot repositories and the shared
 * state objects, creates a report record and runs authentication, network and power checks.
 * RunProcess then drives a scanner that feeds a downloader, which feeds a reporter. Exceptions are
 * mapped to a ReportResult, report parts are sent, sessions are closed and a tray message is
 * raised. Cancel reaches the running ProcessBuilder through the CancelRequested event.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using GarroTia.IOSystem;
using GarroTia.IOSystem.Impersonation;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.Practices.Unity;
using GarraLia.Logger;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using PingWorker = GarraLia.ProcessToolbox.Modules.PingWorker;
using ProgressSteps = GarroTia.RemotingSharedLib.Business.ProgressSteps;
using RestoreParameters = GarroTia.RemotingSharedLib.Business.SaveSetContent.RestoreParameters;

#endregion Usings

namespace GarroTia.Business
{
    internal class SaveSetRestorationProcess : IProcessControl
    {
        #region static readonly fields

        /// <summary>
        /// Looked up by a fixed name. GetMainAppender searches the whole log4net repository, not
        /// just this logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("SaveSetRestorationProcess");

        #endregion static readonly fields

        #region fields

        /// <summary>
        /// RunProcess subscribes a handler here that cancels its ProcessBuilder and removes it in
        /// its finally block. Cancel raises this event. Outside a run there are no subscribers, so
        /// the null check in Cancel skips raising it.
        /// </summary>
        private event EventHandler CancelRequested;

        /// <summary>
        /// The file groups are registered into the per-run container so the workers can resolve
        /// them.
        /// </summary>
        private readonly IEnumerable<FileGroup> _fileGroups;
        /// <summary>
        /// This is the report record for the run, registered as IReportInfo so the workers and the
        /// counting service write into the same object. Its Result holds the running outcome, which
        /// the later steps read and overwrite.
        /// </summary>
        private readonly RestorationsInfo _restorationsInfo;
        /// <summary>
        /// Shared mutable restore options, registered into the container. Cancel sets StopOperation
        /// and CancelledByUser on this object while a run is active.
        /// </summary>
        private readonly RestoreParameters _restoreParameters;
        private readonly string _restorePath;
        /// <summary>
        /// Filled by one of the InitScanParameters overloads before each run and registered into
        /// the container for the scanner to read.
        /// </summary>
        private readonly ScanParametersRestore _restoreScanParameters;
        /// <summary>
        /// Parent of the per-run child container. Registrations made during a run go into the
        /// child, so they are dropped when the child is disposed at the end of Restore.
        /// </summary>
        private readonly IUnityContainer _MainContainer;
        private readonly IApplicationPreferences _appPreferences;
        private readonly IMessage _client;
        private readonly RetryCommunicationProviderProxy _retryProxy;
        private readonly IHttpProtocolProvider _httpProtocolProvider;
        /// <summary>
        /// Stays null until RegisterUnityObjects resolves it. Every IProcessControl member below
        /// checks for null, so calls made before a run do nothing.
        /// </summary>
        private ProcessControl _processControl;
        /// <summary>
        /// Set by Cancel and never cleared in this class. Once true, later Cancel calls do no
        /// further work, and the post-run shutdown check in Restore is skipped.
        /// </summary>
        private bool _isCancelled;
        private readonly MessageEventHandler _messageEventHandler;
        private readonly ISaveSetPreferences _preferencesSaveSet;

        private readonly IProgressEvent _progressHelper;

        protected LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }

        #endregion fields

        /// <summary>
        /// Source of the save set status, name, id, filters and preferences. Its RemotingConfig is
        /// used to refresh the status and to record application events.
        /// </summary>
        private readonly SaveSet _saveset;

        public IApplicationPreferences AppPreferences
        {
            get { return _appPreferences; }
        }

        /// <summary>
        /// Passes straight through to the retry proxy; this class keeps no copy of the value.
        /// </summary>
        public bool ShouldReconnect
        {
            get { return _retryProxy.ShouldReconnect; }
            set { _retryProxy.ShouldReconnect = value; }
        }

        #region restore process

        /// <summary>
        /// Selection mode: the map pairs each item with a flag, and only items whose flag is true
        /// are scanned. The shared path then runs.
        /// </summary>
        public void Restore(IDictionary<ISelectionItem, bool> selection, RestoreParams parameters, bool isJobSchedule)
        {
            InitScanParameters(selection);
            Restore(parameters, isJobSchedule);
        }

        /// <summary>
        /// Id mode: Selection and Filters are cleared so the scanner works from the id list only.
        /// </summary>
        public void Restore(IList<long> itemIds, RestoreParams parameters, bool isJobSchedule)
        {
            InitScanParameters(itemIds);
            Restore(parameters, isJobSchedule);
        }

        /// <summary>
        /// The three nested usings are disposed innermost first: the child container, then the
        /// credential-prompt suppression, then the keep-alive ping worker. This keeps the HTTP
        /// session alive until every other part of the run has finished.
        /// </summary>
        protected void Restore(RestoreParams parameters, bool isJobSchedule)
        {
            // Resets the connection before the ping worker is created, so keep-alive pings start
            // on the reset connection.
            _httpProtocolProvider.ResetConnection();

            using (KeepSessionAlive())
            {
                using (ImpersonationProxy.SuppressPromptCredentials())
                {
                    using (var mainContainer = _MainContainer.CreateChildContainer())
                    {
                        // display restore progress message
                        _progressHelper.RaiseNewStep(ProgressSteps.RestoreSnapshot);

                        //raise an error message and exit process if the saveset has changed
                        _saveset.RemotingConfig.RefreshSaveSetStatus();
                        // When the refreshed status is not Valid, the client is told the save set
                        // changed and the backup status timer is restarted. The method then
                        // returns before any container registration, report creation or logout.
                        if (_saveset.Status != SaveSetStatus.Valid)
                        {
                            _client.RaiseMessageEvent(
                                new MessageEventArgs(MessageEventType.SaveSetHasChanged));
                            _saveset.RemotingConfig.InitBackupStatusTimer();
                            return;
                        }

                        // Must run before the Resolve calls below, because the report sender, the
                        // report repository and the ProcessBuilder depend on the instances
                        // registered here. An exception thrown here propagates out of Restore
                        // without reaching the finally block below.
                        RegisterUnityObjects(mainContainer, parameters.SnapshotId, parameters.DriveLetter);

                        var restorationReportSender =
                            mainContainer.Resolve<RestorationReportSender>();
                        var reportInfoRepository = mainContainer.Resolve<IReportInfoRepository>();

                        using (var processBuilder = mainContainer.Resolve<ProcessBuilder>())
                        {
                            try
                            {
                                LanguageHelper.SetLanguageFromRegistry();
                                Logger.Info("*******************************************");
                                Logger.InfoFormat("Starting restoration for saveset {0} ({1})",
                                                  _saveset.SaveSetName, _saveset.SaveSetID);

                                var identity = WindowsIdentity.GetCurrent();
                                if (identity != null)
                                {
                                    Logger.InfoFormat(
                                        "Service account: {0} - Current thread language: {1}",
                                        identity.Name,
                                        Thread.CurrentThread.CurrentCulture.DisplayName);
                                }
                                // A scheduled job is recorded as BackupMethod.Scheduled, and a
                                // manual run as BackupMethod.Manual.
                                _restorationsInfo.BackupMethod = isJobSchedule
                                                                    ? BackupMethod.Scheduled
                                                                    : BackupMethod.Manual;
                                _restoreParameters.IsScheduled = isJobSchedule;

                                try
                                {
                                    // A manual path with an empty restore path ends the transfer
                                    // before a report record exists. The return skips both report
                                    // blocks and the shutdown check; only the outer finally block
                                    // runs.
                                    if (string.IsNullOrEmpty(_restoreParameters.RestorePath) &&
                                        parameters.IsManualPath)
                                    {
                                        _progressHelper.RaiseTransferEnded();
                                        return;
                                    }

                                    // init restoReport guid
                                    _restorationsInfo.UUID = Guid.NewGuid().ToString().Replace("-", "");
                                    // The GUID loses its hyphens, leaving 32 hex characters. The
                                    // HTTP provider receives the same value, so later requests
                                    // carry the report id.
                                    Logger.InfoFormat("Restore report GUID: {0}",
                                                      _restorationsInfo.UUID);

                                    _httpProtocolProvider.UUID = _restorationsInfo.UUID;

                                    // The record is created before any checks run, so its Id is
                                    // available to AddEvent and SendFullReport on every later
                                    // path, including the failure paths.
                                    reportInfoRepository.Create(_restorationsInfo);

                                    InitRestorationParameters(parameters, _restoreScanParameters);

                                    Logger.Info("Retrieving selection");
                                    // Example: in selection mode, the map {A:false, B:false}
                                    // yields an empty Selection and the run ends as
                                    // EmptyRestoreSelection. In id mode, an empty id list does the
                                    // same. Both paths return before the final report parts are
                                    // sent and before the shutdown check.
                                    if ((_restoreScanParameters.IsRestoreSelection &&
                                         _restoreScanParameters.Selection.Count == 0)
                                        || (!_restoreScanParameters.IsRestoreSelection &&
                                            _restoreScanParameters.ItemIds.Count == 0))
                                    {
                                        _restorationsInfo.Result = ReportResult.EmptyRestoreSelection;
                                        reportInfoRepository.Update(_restorationsInfo);

                                        if (!_restoreParameters.IsDiagnostics)
                                        {
                                            AddEvent(_restorationsInfo,
                                                     Strings.FullReport_NoFilesToRestore);
                                        }

                                        _progressHelper.RaiseTransferEnded();
                                        return;
                                    }

                                    // The first report part goes out before the checks.
                                    // Authentication, the dial-up network check and the power
                                    // check then run in order. Any exception from them skips
                                    // RunProcess and is mapped in the catch below; for example, a
                                    // PowerVerificationException becomes PowerVerificationFailed.
                                    restorationReportSender.SendFirstReportPart();

                                    // Start to process
                                    processBuilder.Run<ServerAuthentication>(
                                        Locker.SerialNumberV6,
                                        _saveset.SaveSetID);
                                    processBuilder.Run<CheckDialupNetwork>(
                                        ActionToValidate.RestoreSaveSet,
                                        _restoreParameters.CheckNetworkLimitationEnabled);
                                    processBuilder.Run<CheckPowerSupply>(_client, isJobSchedule);

                                    // Start to process
                                    RunProcess(mainContainer);

                                    // this point is passed when no error occurred
                                    if (_restorationsInfo.Result == ReportResult.Ok)
                                    {
                                        // A run that ends Ok but scanned no files is reported as
                                        // NoFilesFoundInRestoration. Its event and report follow
                                        // as for any other result.
                                        if (_restorationsInfo.FilesScanned == 0)
                                        {
                                            _restorationsInfo.Result =
                                                ReportResult.NoFilesFoundInRestoration;
                                            _progressHelper.RaiseTransferEnded();
                                        }
                                        else
                                        {
                                            // When files were scanned, a path-too-long flag raised
                                            // during the run still downgrades the result to
                                            // NoFilesFoundInRestoration. Otherwise the result is
                                            // Ok.
                                            _restorationsInfo.Result = _restoreParameters.HasPathTooLong
                                                                           ? ReportResult.NoFilesFoundInRestoration
                                                                           : ReportResult.Ok;
                                        }
                                    }

                                    // The event message is left empty; AddEvent derives the
                                    // severity from the result flags in _restorationsInfo.
                                    if (!_restoreParameters.IsDiagnostics)
                                    {
                                        AddEvent(_restorationsInfo, string.Empty);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // MaintenanceException is not listed in
                                    // GetReportResultFromException. It falls through to the
                                    // fallback, which keeps a non-Ok Result or turns Ok into
                                    // RestorePartial.
                                    if (ex is MaintenanceException)
                                    {
                                        _client.RaiseMessageEvent(
                                            new MessageEventArgs(
                                                MessageEventType.MaintenanceInProgress));
                                    }
                                    SetRestoreState(ex);
                                }

                                // Each of the two final blocks has its own try, so a failure while
                                // sending the final part still lets the repository update and the
                                // full report go ahead.
                                try
                                {
                                    // Runs on both the success path and the mapped-failure path.
                                    // It marks the report Terminated, stamps the end time and
                                    // persists the record.
                                    UpdateRestoreInfo(mainContainer);

                                    _progressHelper.RaiseNewStep(ProgressSteps.DisplayReport);
                                    Logger.Info("Sending report part 2");
                                    restorationReportSender.SendFinalReportPart();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Cannot send final report", ex);
                                }

                                try
                                {
                                    // Stores the record one last time before the full report,
                                    // which is looked up by Id and UUID.
                                    reportInfoRepository.Update(_restorationsInfo);
                                    restorationReportSender.SendFullReport(_restorationsInfo.Id,
                                                                           _restorationsInfo.UUID,
                                                                           _saveset);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches what the inner blocks do not, such as failures in the
                                // language setup, the logging or the parameter assignments before
                                // the first inner try.
                                Logger.Error(ex);
                            }
                            finally
                            {
                                // Runs on every exit from the try, including the early returns
                                // after the manual-path check and the empty-selection check. The
                                // repository sessions are closed only after logout, and the tray
                                // message uses the Succeeded flag of whatever Result was reached.
                                _httpProtocolProvider.Logout();
                                _progressHelper.Dispose();

                                mainContainer.Resolve<IClientItemsRepository>().CloseSession();
                                mainContainer.Resolve<IReportInfoRepository>().CloseSession();

                                ImpersonationProxy.Revert();
                                if (_restorationsInfo.Succeeded)
                                {
                                    RaiseSysTrayEvent(
                                        Strings.saveSet_restoreShortReportOK);
                                }
                                else
                                {
                                    RaiseSysTrayEvent(Strings.saveSet_restoreShortReportKO);
                                }
                                _progressHelper.RaiseTransferEnded();

                                Logger.InfoFormat(
                                    "Finishing restore for saveset {0} ({1}), result is {2}",
                                    _saveset.SaveSetName, _saveset.SaveSetID,
                                    _restorationsInfo.Result);
                                Logger.Info("*******************************************");

                                // Writes out the buffered log events before a possible shutdown
                                // below.
                                FlushPendingLogs(GetMainAppender());
                            }
                        }

                        // Only reached when the body completed without returning early, and
                        // skipped after any Cancel call.
                        if (!_isCancelled)
                        {
                            ShutdownComputerIfNecessary();
                        }
                    } // IUnityContainer
                }// ImpersonationProxy.SuppressPromptCredentials()
            } // PingWorker
        }

        /// <summary>
        /// Failures leave this method as exceptions after _restorationsInfo.Result has been set.
        /// Restore's catch then maps them again, using that Result as the fallback.
        /// </summary>
        private void RunProcess(IUnityContainer mainContainer)
        {
            RaiseSysTrayEvent(Strings.scanFile);

            // Check event state
            _processControl.CheckStopEvents();

            // Declared outside the try so the finally block can unsubscribe it even if setup
            // failed partway.
            EventHandler signal = null;
            try
            {
                using (var container = mainContainer.CreateChildContainer())
                {
                    using (var processBuilder = container.Resolve<ProcessBuilder>())
                    {
                        // Pipeline: the RestoreScanner producer feeds the restore worker
                        // (FileBlockDownloader, consuming FileWorkItem), which in turn feeds the
                        // report worker (Reporter, consuming ReportFileWorkItem). All three share
                        // the child container's singletons.
                        try
                        {
                            //define report worker
                            var reportWorker = processBuilder.AddConsumer<Reporter, ReportFileWorkItem>(
                                "Report");

                            //define restore worker
                            var restoreWorker =
                                processBuilder.AddConsumer<FileBlockDownloader, FileWorkItem>(
                                    "Restore", null, reportWorker);

                            //start progress notification
                            _progressHelper.StartNotification(container.Resolve<ICountingService>(),
                                                              OperationType.Restore);

                            //relay cancel to processbuilder
                            signal =
                                (s, o) => processBuilder.Cancel();
                            // While this run is active, Cancel reaches this builder through the
                            // event. The lambda captures this builder only.
                            CancelRequested += signal;

                            //restoration scan progress
                            _progressHelper.RaiseNewStep(ProgressSteps.RestoreScan);

                            //scan for restoration selection
                            processBuilder.RunProducer<RestoreScanner>(restoreWorker);

                            //send report
                            container.Resolve<RestorationReportSender>().SendScanReport();

                            //restoration progress
                            RaiseSysTrayEvent(Strings.saveSet_restore);
                            _progressHelper.RaiseNewStep(ProgressSteps.RestoreFiles);

                            //wait all
                            processBuilder.Wait(restoreWorker);
                            // The restore worker is awaited before the report worker because it is
                            // the report worker's source. WaitAll then covers whatever remains.
                            processBuilder.Wait(reportWorker);

                            processBuilder.WaitAll();
                        }
                        catch (Exception ex)
                        {
                            //workers has been stopped ... wait the end of process
                            processBuilder.WaitAll(ex);
                        }
                        finally
                        {
                            //free all locks and pending resource
                            _progressHelper.StopNotification();

                            //grab reporting state
                            container.Resolve<ICountingService>().FillReport(_restorationsInfo);

                            // By this point FillReport has copied the counters into
                            // _restorationsInfo, even on failure; Restore later reads FilesScanned
                            // from there. Removing the handler stops a later Cancel from reaching
                            // a builder that is about to be disposed.
                            if (signal != null)
                            {
                                CancelRequested -= signal;
                            }
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                //need to dump inner exceptions, to expose correct message
                Exception result = ex.InnerException;
                // ExceptionDefinition.Create maps each inner exception to a ReportResult. Because
                // result already holds the first inner exception, a CancelByUser mapping replaces
                // it only when InnerException is null. Any other mapping overwrites Result and the
                // exception to throw, but only while Result is not yet an error according to
                // FileStateHelper.IsError. Once an error result is set, later inner exceptions are
                // only logged.
                Logger.Warn("RunProcess has stopped, start dumping aggregated exceptions");
                foreach (var it in ex.InnerExceptions)
                {
                    ExceptionDefinition resultException = ExceptionDefinition.Create(it);
                    if (!FileStateHelper.IsError(_restorationsInfo.Result))
                    {
                        if (resultException.ReportResult != ReportResult.CancelByUser || result == null)
                        {
                            _restorationsInfo.Result = resultException.ReportResult;
                            result = it;
                        }
                    }
                    Logger.Error(string.Format(" === {0}", it.Message), it);
                }
                Logger.Warn("Aggregated exceptions dump ended");

                throw result;
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("RunProcess stopped with exception {0}", ex.Message), ex);
                // Restore's catch maps this exception again. For example, an
                // OperationCanceledException turns the RestorePartial set here into CancelByUser,
                // while an unlisted exception type keeps RestorePartial.
                _restorationsInfo.Result = ReportResult.RestorePartial;
                throw;
            }
        }

        #endregion restore process

        #region methods register and configure unity object

        /// <summary>
        /// OpenSnapshot must run first because it registers the repositories. ProcessBuilder,
        /// CountingService and RestorationReportSender use a container-controlled lifetime, so
        /// resolving each from this container returns one instance for the run.
        /// </summary>
        private void RegisterUnityObjects(IUnityContainer container, long snapshotId, string letterDrive = null)
        {
            try
            {
                OpenSnapshot(container, snapshotId, letterDrive);

                container.RegisterInstance(_appPreferences);
                container.RegisterType<ICountingService, CountingService>(
                    new ContainerControlledLifetimeManager());
                container.RegisterType<ProcessBuilder>(new ContainerControlledLifetimeManager());
                container.RegisterType<RestorationReportSender>(new ContainerControlledLifetimeManager());
                container.RegisterInstance(_restoreParameters);
                // Registered under IReportInfo so the workers receive this same record and fill it
                // in.
                container.RegisterInstance(typeof (IReportInfo), _restorationsInfo);
                container.RegisterInstance(_restoreScanParameters);
                container.RegisterInstance(_preferencesSaveSet);
                container.RegisterInstance(_fileGroups);
                container.RegisterInstance(_progressHelper);
                container.RegisterInstance(_saveset.PreferenceManager);
                container.RegisterInstance(_saveset.SaveSetElement.Config);

                // Resolved only after all the registrations above, so that its dependencies can be
                // met. Pausing is then disabled, and the instance is registered as IProcessControl
                // for the workers. This class's IProcessControl members forward to it.
                _processControl = container.Resolve<ProcessControl>();
                _processControl.CanPause = false;
                container.RegisterInstance<IProcessControl>(_processControl);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Cannot initialize unity container, {0}", ex.Message), ex);
                throw;
            }
        }

        /// <summary>
        /// Opening the snapshot yields the client items repository as an out value; the drive
        /// letter may be null. The report info and report detail repositories come from the save
        /// set repository. Restore's finally block closes the sessions of the client items and
        /// report info repositories.
        /// </summary>
        private void OpenSnapshot(IUnityContainer container, long snapshotId, string letterDrive)
        {
            var saveSetRepository = container.Resolve<ISaveSetRepository>();
            IClientItemsRepository clientItemsRepository;

            saveSetRepository.OpenSnapshot(snapshotId, out clientItemsRepository, letterDrive);
            container.RegisterInstance(clientItemsRepository);

            container.RegisterInstance(container.Resolve<ISaveSetRepository>().GetReportInfoRepository());
            container.RegisterInstance(
                container.Resolve<ISaveSetRepository>().GetReportDetailRepository());
        }

        #endregion methods register and configure unity object

        #region states methods

        /// <summary>
        /// The record is logged before the snapshot totals and end time are filled in. The end time
        /// is stored as UTC ticks, and the record is then persisted.
        /// </summary>
        private void UpdateRestoreInfo(IUnityContainer container)
        {
            var clientItemsRepository = container.Resolve<IClientItemsRepository>();

            _restorationsInfo.ReportState = ReportState.Terminated;
            Logger.Info(_restorationsInfo);

            long size, count;

            clientItemsRepository.GetSnapshotInfo(out size, out count);
            _restorationsInfo.SnapshotFilesSize = size;
            _restorationsInfo.SnapshotFilesCount = count;

            _restorationsInfo.EndTime = TimeService.UtcNow.Ticks;

            var reportInfoRepository = container.Resolve<IReportInfoRepository>();
            reportInfoRepository.Update(_restorationsInfo);

            Logger.InfoFormat(
                "Restore result : {0} files transfered, {1} files not transfered, {2} files failed",
                _restorationsInfo.FilesTransferred, _restorationsInfo.FilesNotTransferred,
                _restorationsInfo.FilesFailed);
        }

        /// <summary>
        /// Copies the caller's options into the shared restore parameters that the workers read.
        /// The RestoreSelection value is taken from the scan parameters.
        /// </summary>
        private void InitRestorationParameters(RestoreParams parameters, ScanParametersRestore restoreScanParameters)
        {
            _restoreParameters.RestoreSelection = restoreScanParameters.RestoreSelection;

            _restoreParameters.RestoreOption = parameters.RestoreOption;
            _restoreParameters.IsManualPath = parameters.IsManualPath;
            _restoreParameters.ForceDecrypt = parameters.ForceDecrypt;
            _restoreParameters.ForceUnzip = parameters.ForceUnzip;
            // UseRestoreGodMode is read from the shared parameters, not set here. Example: with
            // ForceDecrypt true and ForceUnzip false, the warning ends in " Decrypt".
            if (_restoreParameters.UseRestoreGodMode)
            {
                Logger.WarnFormat("Restoration god mode is activated :{0}{1}",
                                  parameters.ForceDecrypt ? " Decrypt" : "",
                                  parameters.ForceUnzip ? " Unzip" : "");
            }
        }

        private void InitScanParameters(IList<long> itemIds)
        {
            _restoreScanParameters.IsRestoreSelection = false;
            _restoreScanParameters.ItemIds = itemIds;
            _restoreScanParameters.Selection = null;
            _restoreScanParameters.Filters = null;
        }

        /// <summary>
        /// Example: {A:true, B:false, C:true} gives Selection [A, C]. The full map is kept in
        /// RestoreSelection, and the filters come from the save set for TypeFilter.Restore.
        /// </summary>
        private void InitScanParameters(IDictionary<ISelectionItem, bool> selection)
        {
            _restoreScanParameters.RestoreSelection = selection;
            _restoreScanParameters.IsRestoreSelection = true;
            _restoreScanParameters.Selection =
                selection.Where(s => s.Value)
                    .Select(s => s.Key)
                    .ToList();
            _restoreScanParameters.Filters = _saveset.GetFiltersForSelection(TypeFilter.Restore).ToList();
        }

        #endregion states methods

        #region helpers

        /// <summary>
        /// Checks run in order and the first match wins. Because `is` also matches derived types,
        /// reordering the checks can change the result. A CommunicationLostException is split by a
        /// live internet check. The fallback keeps a prior non-Ok result; for example, an earlier
        /// ServerConnectionLost survives an unlisted exception, while Ok becomes RestorePartial.
        /// </summary>
        private static ReportResult GetReportResultFromException(Exception ex, ReportResult reportResult)
        {
            if (ex is AuthenticationException)
            {
                return ReportResult.CancelByComputerUserChoice;
            }
            if (ex is SuspendedAccountException)
            {
                return ReportResult.AccountSuspended;
            }
            if (ex is OperationCanceledException)
            {
                return ReportResult.CancelByUser;
            }
            if (ex is CommunicationLostException)
            {
                var environment = ServiceLocator.Instance.GetService<IEnvironment>();
                if (!environment.IsConnectedToInternet())
                {
                    return ReportResult.InternetConnectionMissed;
                }
                return ReportResult.ServerConnectionLost;
            }
            if (ex is PowerVerificationException)
            {
                return ReportResult.PowerVerificationFailed;
            }
            if (ex is PlanificationException)
            {
                return ReportResult.PlanificationFailed;
            }
            if (ex is NetworkLimitationException)
            {
                return ReportResult.NetworkLimitationFailed;
            }
            if (ex is ComputerVerificationException)
            {
                return ReportResult.ComputerVerificationFailed;
            }
            if (ex is InvalidTempFolderException)
            {
                return ReportResult.TempFolderAccessFailed;
            }

            return reportResult != ReportResult.Ok ? reportResult : ReportResult.RestorePartial;
        }

        /// <summary>
        /// The result is mapped with the current Result as the fallback, and an empty-message event
        /// is added unless the run is in diagnostics mode.
        /// </summary>
        private void SetRestoreState(Exception ex)
        {
            _restorationsInfo.Result = GetReportResultFromException(ex, _restorationsInfo.Result);
            Logger.Error(ex);
            if (!_restoreParameters.IsDiagnostics)
            {
                AddEvent(_restorationsInfo, string.Empty);
            }
        }

        #endregion helpers

        #region ScheduledBackupHelper dependency

        /// <summary>
        /// Only the message is filled in. With no handler, the call does nothing.
        /// </summary>
        public void RaiseSysTrayEvent(string message)
        {
            var args = new MessageEventArgs {Message = message};
            if (_messageEventHandler != null)
            {
                _messageEventHandler(args);
            }
        }


        /// <summary>
        /// The ping worker uses the provider's non-proxy instance, and pinging lasts until
        /// Restore's outermost using disposes it.
        /// </summary>
        protected IDisposable KeepSessionAlive()
        {
            return new PingWorker(_httpProtocolProvider.NonProxyInstance);
        }

        /// <summary>
        /// Shutdown happens only when the preference is enabled. It is skipped when the scheduler
        /// reports jobs still pending today from the configured start time; a missing scheduler
        /// service does not prevent shutdown.
        /// </summary>
        protected void ShutdownComputerIfNecessary()
        {
            if (_saveset.ApplicationPreferences.ShutdownComputerPostTasks)
            {
                var scheduler = ServiceLocator.Instance.GetService<IJobScheduler>();
                if (scheduler != null &&
                    scheduler.HasPendingScheduledJobsForTheCurrentDay(
                        _saveset.ApplicationPreferences.StartTime))
                {
                    return;
                }

                Logger.Info("Shutdown computer...");
                // Shut down the computer after waiting 62 seconds to allow other activity to cease
                ShutdownHelper.DoDelayedShutdown(TimeSpan.FromSeconds(62));
                _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.ShutDownComputer));
            }
        }

        #endregion

        #region ApplicationEvent dependency

        /// <summary>
        /// Severity: a report with the Warning flag becomes Warning only for
        /// VolumeShadowCopyCannotBeUsed, and Information otherwise. Without the flag, severity is
        /// Succeed or Failed by Succeeded; for example, Warning false and Succeeded false gives
        /// Failed. The report id is formatted with the invariant culture.
        /// </summary>
        protected void AddEvent(ReportInfo reportInfo, string message)
        {
            _saveset.RemotingConfig.AddEvent(new ApplicationEvent
                                                 {
                                                     ReportId =
                                                         reportInfo.Id.ToString(
                                                             CultureInfo.InvariantCulture),
                                                     SaveSetId = _saveset.SaveSetID,
                                                     EventType = ApplicationEventType.Report,
                                                     Timestamp = TimeService.Now,
                                                     SaveSetName = _saveset.SaveSetName,
                                                     Severity = reportInfo.Warning
                                                                    ? reportInfo.Result == ReportResult.VolumeShadowCopyCannotBeUsed
                                                                          ? ApplicationEventSeverity.Warning
                                                                          : ApplicationEventSeverity.Information
                                                                    : reportInfo.Succeeded
                                                                          ? ApplicationEventSeverity.Succeed
                                                                          : ApplicationEventSeverity.Failed,
                                                     Message = message
                                                 });
        }

        #endregion ApplicationEvent dependency

        #region Logger dependency

        /// <summary>
        /// Returns the first LoggerFileAppender found on the default repository, cast as a log4net
        /// Hierarchy, or null when there is none.
        /// </summary>
        protected LoggerFileAppender GetMainAppender()
        {
            return
                ((Hierarchy)LogManager.GetRepository()).GetAppenders().FirstOrDefault(
                    a => a is LoggerFileAppender) as
                LoggerFileAppender;
        }

        /// <summary>
        /// A null appender is ignored, so a missing file appender does not stop the cleanup in
        /// Restore's finally block.
        /// </summary>
        protected void FlushPendingLogs(LoggerFileAppender appender)
        {
            if (appender != null)
            {
                appender.WritePendingEvents(true, false);
            }
        }

        #endregion

        #region GarroTia.RemotingSharedLib.IProcessControl Membres

        /// <summary>
        /// Returns false before a run, while _processControl is still null.
        /// </summary>
        public bool IsPaused
        {
            get { return _processControl != null && _processControl.IsPaused; }
        }

        /// <summary>
        /// Returns null before a run, and a value set before the run is discarded.
        /// </summary>
        public DateTime? AutoStopTime
        {
            get { return _processControl == null ? null : _processControl.AutoStopTime; }
            set
            {
                if (_processControl != null)
                {
                    _processControl.AutoStopTime = value;
                }
            }
        }

        /// <summary>
        /// Only the first call does the work. It forwards the cancel to the process control, flags
        /// the shared parameters that the workers read, cancels the active builder through the
        /// event and shows the Cancel step. _isCancelled is set even when no run is active.
        /// </summary>
        public void Cancel(bool cancelledByUser)
        {
            if (!_isCancelled)
            {
                if (_processControl != null)
                {
                    _processControl.Cancel(cancelledByUser);
                }

                _restoreParameters.CancelledByUser = cancelledByUser;
                _restoreParameters.StopOperation = true;

                if (CancelRequested != null)
                {
                    CancelRequested(this, null);
                }

                _progressHelper.RaiseNewStep(ProgressSteps.Cancel);
            }

            _isCancelled = true;
        }

        /// <summary>
        /// Does nothing before a run. RegisterUnityObjects sets CanPause to false on the process
        /// control this forwards to.
        /// </summary>
        public void Pause()
        {
            if (_processControl != null)
            {
                _processControl.Pause();
            }
        }

        public void Continue()
        {
            if (_processControl != null)
            {
                _processControl.Continue();
            }
        }

        /// <summary>
        /// Does nothing before a run; during a run it delegates to the per-run process control.
        /// </summary>
        public void CheckStopEvents()
        {
            if (_processControl != null)
            {
                _processControl.CheckStopEvents();
            }
        }

        #endregion
    }
}
