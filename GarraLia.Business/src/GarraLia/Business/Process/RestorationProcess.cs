/*
 * Runs a restore of one save set and returns its report info. The constructor takes shared
 * services from the main Unity container and wires progress, messages and report data to the
 * client. Restore then nests a credential-prompt scope, a file-system restore scope and a child
 * container. It registers the restore communication provider and snapshot repositories, checks the
 * server status, authenticates, runs the restore, classifies the result and sends the report. A
 * finally block closes repository sessions, commits the working report, finalizes the transport
 * and tells the client how the restore ended.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using GarraLia.Business.Logs;
using GarraLia.Communication.BackupLocal;
using GarraLia.DataAccess;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.Business.Process
{
    /// <summary>
    /// Restore driver for one save set; it can run standalone or on behalf of a calling SaveSet,
    /// which then owns progress attribution, events and the status timer.
    /// </summary>
    public class RestorationProcess : RestorationProcessBase
    {
        /// <summary>
        /// Client channel that receives messages, restore progress and the obsolete or maintenance
        /// notices.
        /// </summary>
        private readonly IMessage _client;
        /// <summary>
        /// Kept from Initialize so that RaiseSysTrayEvent can reach the client without touching
        /// _client again.
        /// </summary>
        private MessageEventHandler _messageEventHandler;
        /// <summary>
        /// Empty by default; passed on to CreateRestoreComProvider when the provider is built.
        /// </summary>
        private readonly string _driveLetter;
        private readonly string _localStoragePath;
        /// <summary>
        /// Optional; when null, progress is reported against this process and AddEvent records
        /// nothing.
        /// </summary>
        private readonly SaveSet _callingSaveSet;

        public IPreferencesManager PreferencesManager { get; set; }
        public SaveSetElement SaveSet { get; set; }

        /// <summary>
        /// SaveSet and PreferencesManager are resolved before Initialize runs, because Initialize
        /// reads SaveSet.Id and PreferencesManager.FileGroups.
        /// </summary>
        public RestorationProcess(IUnityContainer mainContainer, IMessage client, RestoreParameters restoreParameters, string localStoragePath, SaveSet callingSaveSet = null, string driveLetter="")
        {
            MainContainer = mainContainer;
            SaveSet = MainContainer.Resolve<SaveSetElement>();
            PreferencesManager = MainContainer.Resolve<IPreferencesManager>();
            _localStoragePath = localStoragePath;
            _client = client;
            RestoreParameters = restoreParameters;
            _callingSaveSet = callingSaveSet;
            _driveLetter = driveLetter;
            Initialize();
        }

        private void Initialize()
        {
            _messageEventHandler = _client.RaiseMessageEvent;
            ProgressHandler progressHandler = _client.RaiseRestoreProgress;
            // Progress events are attributed to the calling save set when there is one, otherwise
            // to this process.
            ProgressHelper = _callingSaveSet == null
                ? new ProgressEventHelper(this, OperationType.Restore, progressHandler)
                : new ProgressEventHelper(_callingSaveSet, OperationType.Restore, progressHandler);
            // Links the report to the save set and shares the same ReportInfo object with
            // RestoreParameters, so later updates show in both.
            RestorationsInfo.SaveSetId = SaveSet.Id;
            RestoreParameters.ReportsInfo = RestorationsInfo;
            FileGroups = PreferencesManager.FileGroups;
        }

        /// <summary>
        /// Gets its result by mutating RestorationsInfo through the steps below; each return path
        /// hands back that same object.
        /// </summary>
        public ReportInfo Restore(RestoreOptions restoreOptions)
        {
            var impersonation = MainContainer.Resolve<IImpersonation>();
            // The three usings are disposed in reverse order, so the child container goes first
            // and the prompt suppression is lifted last.
            using (impersonation.SuppressPromptCredentials())
            {
                using (MainContainer.Resolve<IFileSystem>().PrepareForRestore())
                {
                    using (var container = MainContainer.CreateChildContainer())
                    {
                        var logSender = container.Resolve<ProcessLogSender>();
                        logSender.Start(OperationType.Restore, SaveSet, SoftwareInfo.Version);
                        // Builds the restore communication provider and the snapshot repositories
                        // in the child container before anything below resolves them.
                        RegisterUnityObjects(container, MainContainer.Resolve<IHttpProtocolProvider>(), restoreOptions.SnapshotId, restoreOptions.SnapshotHash, restoreOptions.DriveLetter);
                        SaveSetStatus saveSetStatus;
                        //get config from server
                        SaveSet.Config = CommunicationTransport.GetSaveSetConfig(out saveSetStatus);

                        ////Verifies if backup is deleted
                        if (saveSetStatus == SaveSetStatus.Deleted && string.IsNullOrEmpty(restoreOptions.DriveLetter))
                        {
                            _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.SaveSetObsolete));
                            _callingSaveSet?.ServiceConfig.InitBackupStatusTimer(true);
                            return RestorationsInfo;
                        }
                        
                        var sendReport = container.Resolve<RestorationReportSender>();
                        using (var processBuilder = container.Resolve<ProcessBuilder>())
                        {
                            // The outer catch only logs errors from report sending. Errors from
                            // the restore itself are turned into report state by the inner catch.
                            try
                            {
                                //At the beginning of the process send an event to intialize the progress bar
                                ProgressHelper.RaiseNewStep(ProgressSteps.AuthentificationStep);

                                var currentIdentity = impersonation.GetCurrentIdentity();
                                if (!string.IsNullOrEmpty(currentIdentity))
                                {
                                    _logger.Info("Service account: {0} - Current thread language: {1}", currentIdentity, Thread.CurrentThread.CurrentCulture.DisplayName);
                                }
                                try
                                {
                                    // A manual-path restore with no path chosen ends the progress
                                    // and returns. Because it is inside the try, the finally
                                    // cleanup still runs.
                                    if (string.IsNullOrEmpty(RestoreParameters.RestorePath) && restoreOptions.IsManualPath)
                                    {
                                        ProgressHelper.RaiseTransferEnded();
                                        return RestorationsInfo;
                                    }

                                    CreateReport(container);

                                    //Verify if local path still exists
                                    if (!CommunicationTransport.IsDisconnected && SaveSet.StorageType == SaveSetStorageType.Local)
                                    {
                                        if (!container.Resolve<BackupLocalHelper>().CheckValidLocalPath(_localStoragePath, SaveSet.Id))
                                        {
                                            _logger.Error("Backup local path or drive not available '{0}'", _localStoragePath);
                                            throw new BackupLocalDrivePathNotFoundException();
                                        }
                                    }

                                    // builtIn is true only when the restore was started from a
                                    // calling save set.
                                    var builtIn = _callingSaveSet != null;
                                    processBuilder.Run<ServerAuthentication>(container.Resolve<IServicePlatformFactory>().OSHelper.SerialNumberV6, SaveSet.Id, builtIn, CommunicationTransport);
                                    processBuilder.Run<CheckPowerSupply>(_client, false);
                                    impersonation.RefreshDriveMappingCache(PreferencesManager.LocalPref.LastUserSID);
                                    // The second argument is true when granular options carry a
                                    // group id or when the save set is file-level.
                                    RunProcess(container, restoreOptions.GetCustomParameters<GranularOptions>()?.GranularGroupId != null || SaveSet.SaveSetType == SaveSetType.FileLevel);

                                    // None means the run set no result of its own. For example, 0
                                    // files scanned gives WarningFilesNotFound. 120 files scanned
                                    // gives WarningFilesNotFound when any path was too long, and
                                    // Success otherwise.
                                    if (RestorationsInfo.Result == ReportResult.None)
                                    {
                                        if (RestorationsInfo.FilesScanned == 0)
                                        {
                                            RestorationsInfo.Result = ReportResult.WarningFilesNotFound;
                                            ProgressHelper.RaiseTransferEnded();
                                        }
                                        else {
                                            RestorationsInfo.Result = RestoreParameters.HasPathTooLong ? ReportResult.WarningFilesNotFound: ReportResult.Success;
                                        }
                                         
                                    }
                                    
                                    // Diagnostics runs do not add an application event.
                                    if (!RestoreParameters.IsDiagnostics)
                                    {
                                        AddEvent(RestorationsInfo, string.Empty);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Maintenance errors also notify the client; every error then
                                    // goes to SetRestoreState, and the report is still sent below.
                                    if (e is MaintenanceException)
                                    {
                                        _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.Maintenance));
                                    }

                                    SetRestoreState(e);
                                }
                                SendRestorationReport(container);
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e);
                            }

                            finally
                            {
                                ProgressHelper.Dispose();
                                container.Resolve<IClientItemsRepository>().CloseSession();
                                container.Resolve<IReportInfoRepository>().CloseSession();
                                container.Resolve<IServiceReportItemsRepository>().CloseSession();
                                var saveSetRepository = container.Resolve<ISaveSetRepository>();
                                var serviceItemsRepository = container.Resolve<IServiceReportItemsRepository>();
                                saveSetRepository.CommitWorkingReport(serviceItemsRepository, RestorationsInfo.UUID);
                                impersonation.Revert();
                                RestoreParameters.CommunicationTransport.FinalizeOperation(null);
                                // Succeeded is read after the result was classified or set from an
                                // error, so the tray message matches the final outcome.
                                if (RestorationsInfo.Succeeded)
                                {
                                    RaiseSysTrayEvent(Strings.saveSet_restoreShortReportOK);
                                }
                                else
                                {
                                    RaiseSysTrayEvent(Strings.saveSet_restoreShortReportKO);
                                }
                                ProgressHelper.RaiseTransferEnded();
                                // Log sending stops with the final result, before the transport is
                                // disposed on the last line.
                                logSender.Stop(RestorationsInfo.Result, RestoreParameters.TempFolder, CommunicationTransport);
                                GC.Collect();
                                CommunicationTransport.Dispose();
                            }
                        }
                    }
                }
            }
            return RestorationsInfo;
        }

        /// <summary>
        /// Runs the base registrations first, then adds preferences, the server config and the
        /// restore item type.
        /// </summary>
        protected override void RegisterUnityObjects(IUnityContainer container, IHttpProtocolProvider mainProtocolProvider, long snapshotId, byte[] snapshotHash, string letterDrive = null)
        {
            base.RegisterUnityObjects(container, mainProtocolProvider, snapshotId, snapshotHash, letterDrive);
            container.RegisterInstance<IPreferencesManager>(PreferencesManager);
            container.RegisterInstance<BackupConfig>(SaveSet.Config);
            container.RegisterType<IRestoreItem, RestoreItem>();
            // The provider built here is assigned to RestoreParameters and then registered as both
            // ICommProvider and IRestoreCommProvider, so both resolve to one instance.
            RestoreParameters.CommunicationTransport = CreateRestoreComProvider(container, mainProtocolProvider, SaveSet, _driveLetter, _localStoragePath, RestoreParameters.Options.IsDisconnected, _callingSaveSet?.DisconnectedStoragePath);
            container.RegisterInstance<ICommProvider>(RestoreParameters.CommunicationTransport);
            container.RegisterInstance<IRestoreCommProvider>(RestoreParameters.CommunicationTransport);
            // The snapshot is opened last, after the provider registrations above.
            OpenSnapshot(container, snapshotId, snapshotHash, letterDrive);
        }

        /// <summary>
        /// Ensures the snapshot database exists locally as snapshot.&lt;hash&gt;.db in the save
        /// set's database folder.
        /// </summary>
        private void DownloadSnapshot(long snapshotId, byte[] snapshotHash)
        {
            string snapshotHashStr = BlockData.HashToString(snapshotHash);

            string databaseFolder = MainContainer.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(SaveSet.Id);
            var snapshotPath = Path.Combine(databaseFolder, "snapshot."+ snapshotHashStr + ".db");

            // The folder is created first so that the download has a place to write.
            if (!Directory.Exists(databaseFolder))
            {
                Directory.CreateDirectory(databaseFolder);
            }

            //Download the snapshot which is missing
            if (!File.Exists(snapshotPath))
            {
                //Download the snapshot
                CommunicationTransport.GetSnapshot(snapshotId, snapshotPath);
                _logger.Info("Snapshot {0} is downloaded ", snapshotId);
            }
        }

        /// <summary>
        /// Only restores without a drive letter fetch the snapshot file into the database folder.
        /// With a letter, the repositories are opened directly with that letter.
        /// </summary>
        protected override void OpenSnapshot(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive)
        {
            if (string.IsNullOrEmpty(letterDrive))
            {
                DownloadSnapshot(snapshotId, snapshotHash);
                 
            }
             // The repository is registered in the child container, so the finally block in
             // Restore can resolve the same instance to commit the report.
             var saveSetRepository = new SaveSetRepository(container, container.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(SaveSet.Id), SaveSet.Id);
            container.RegisterInstance<ISaveSetRepository>(saveSetRepository);

            var isDiconnected = RestoreParameters.Options.IsDisconnected;
            // One report repository serves both IServiceItemsRepository and
            // IServiceReportItemsRepository. Closing the session through one interface therefore
            // closes it for both.
            var reportRepository = saveSetRepository.CreateReportFromSnapshot(snapshotHash, snapshotId, isDiconnected, letterDrive);
            container.RegisterInstance<IServiceItemsRepository>(reportRepository);
            container.RegisterInstance<IServiceReportItemsRepository>(reportRepository);
            // The client items come from the same snapshot hash, id, disconnected flag and drive
            // letter as the report.
            var clientRepository = saveSetRepository.OpenSnapshot(snapshotHash, snapshotId, isDiconnected, letterDrive);
            container.RegisterInstance<IClientItemsRepository>(clientRepository);
            container.RegisterInstance<IReportInfoRepository>(saveSetRepository.GetReportInfoRepository());
        }

        protected override void RaiseSysTrayEvent(string message)
        {
            MessageEventArgs messageArgs = new MessageEventArgs { Message = message };
            // With no handler stored, the message is dropped without error.
            _messageEventHandler?.Invoke(messageArgs);
        }

        /// <summary>
        /// Records an event only when a calling save set exists. Severity is Critical for
        /// WarningModificationDuringBackup, Warning for any other warning, Success when succeeded,
        /// and Error otherwise.
        /// </summary>
        protected override void AddEvent(ReportInfo reportInfo, string message)
        {
            _callingSaveSet?.ServiceConfig.AddEvent(new ApplicationEvent()
            {
                ReportId = reportInfo.UUID.ToString(CultureInfo.InvariantCulture),
                SaveSetId = SaveSet.Id,
                EventType = ApplicationEventType.Restoration,
                Timestamp = TimeService.Now,
                SaveSetName = SaveSet.Name,
                Severity =
                    reportInfo.Warning
                        ? reportInfo.Result == ReportResult.WarningModificationDuringBackup
                            ? ApplicationEventSeverity.Critical
                            : ApplicationEventSeverity.Warning
                        : reportInfo.Succeeded
                            ? ApplicationEventSeverity.Success
                            : ApplicationEventSeverity.Error,
                Message = message
            }, true);
        }  
    }
}
