/*
 * Runs one restore job from start to finish. The constructor takes the save set element and
 * preferences from the Unity container. Restore then fetches the save set configuration and fills
 * a per-run child container with the snapshot repositories. It runs authentication, a power check
 * and the restore steps, grades the result, records an event and sends the report. Cleanup in the
 * finally block closes the repository sessions, commits the working report and disposes the
 * transport. A delayed shutdown can follow only for jobs that were given a calling save set.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using GarroTia.DataAccess;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Service;
using GarraLia.Native.Vds;
using GarraLia.ProcessToolbox;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Reports;
using GarraLia.Utils;
using Microsoft.Practices.ServiceLocation;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Utils;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Reports.Items;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.VMwareLib;


namespace GarroTia.Business
{
    /// <summary>
    /// Restore job bound to one save set element; the caller supplies restore parameters and,
    /// optionally, the calling save set and a drive letter.
    /// </summary>
    public class RestorationProcess : RestorationProcessBase
    {
        /// <summary>
        /// Receives the user-facing message events: offline configuration, maintenance and
        /// shutdown.
        /// </summary>
        private readonly IMessage _client;
        private MessageEventHandler _messageEventHandler;
        private readonly string _driveLetter;
        private readonly string _localStoragePath;
        /// <summary>
        /// When null, AddEvent records nothing, ShutdownComputerIfNecessary returns at once, and
        /// authentication runs with localHosted set to false.
        /// </summary>
        private readonly SaveSet _callingSaveSet;

        public IApplicationPreferences ApplicationPreferences { get; set; }
        public IPreferencesManager PreferencesManager { get; set; }
        public SaveSetElement SaveSet { get; set; }

        /// <summary>
        /// Resolves the save set element and both preference objects from the main container before
        /// anything else, so those properties are set before Initialize runs.
        /// </summary>
        public RestorationProcess(IUnityContainer mainContainer, IMessage client, RestoreParameters restoreParameters,
            string localStoragePath, SaveSet callingSaveSet = null, string driveLetter = "")
        {
            MainContainer = mainContainer;

            SaveSet = MainContainer.Resolve<SaveSetElement>();
            ApplicationPreferences = MainContainer.Resolve<IApplicationPreferences>();
            PreferencesManager = MainContainer.Resolve<IPreferencesManager>();

            _localStoragePath = localStoragePath;
            _client = client;
            RestoreParameters = restoreParameters;
            _callingSaveSet = callingSaveSet;
            _driveLetter = driveLetter;
            // Called only after every field and property has been assigned.
            Initialize();
        }

        /// <summary>
        /// Returns RestorationsInfo on every path that gets past the configuration fetch. Failures
        /// inside the process are caught and logged, but an exception from GetSaveSetConfig or
        /// RegisterUnityObjects leaves this method.
        /// </summary>
        public ReportInfo Restore(RestoreOptions restoreOptions)
        {
            using (ImpersonationProxy.SuppressPromptCredentials())
            {
                // The child container scopes every registration made for this run and is disposed
                // when the run ends.
                using (var container = MainContainer.CreateChildContainer())
                {
                    var processLogSender = container.Resolve<ProcessLogSender>();
                    processLogSender.Start(OperationType.Restore, SaveSet, SoftwareInfo.Version);

                    // và récupère la configuration à restaurer ...
                    SaveSetStatus status;
                    SaveSet.Config = ((ICommProvider)CommunicationTransport).GetSaveSetConfig(out status);

                    // Example: the status is not Available and the options have no drive letter,
                    // so the client gets OfflineConfiguration and the method returns before any
                    // report exists. When a drive letter is given, the snapshot is read from that
                    // drive and no download is needed.
                    if (status != SaveSetStatus.Available && string.IsNullOrEmpty(restoreOptions.DriveLetter))
                    {
                        _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.OfflineConfiguration));

                        if (_callingSaveSet != null)
                        {
                            // Restarts the calling save set's backup status timer before the early
                            // return.
                            _callingSaveSet.RemotingConfig.InitBackupStatusTimer(true);
                        }                        

                        return RestorationsInfo;
                    }

                    // Must run before the resolves below, because the report sender,
                    // ProcessBuilder and the cleanup repositories all come from these
                    // registrations.
                    RegisterUnityObjects(container, restoreOptions.SnapshotId, restoreOptions.SnapshotHash,
                        restoreOptions.DriveLetter);
                    container.Resolve<RestorationReportSender>();

                    using (var process = container.Resolve<ProcessBuilder>())
                    {
                        try
                        {
                            LanguageHelper.SetLanguageFromRegistry();
                            ProgressHelper.RaiseNewStep(ProgressSteps.Init);

                            var identity = WindowsIdentity.GetCurrent();
                            if (identity != null)
                                Logger.InfoFormat("Service account: {0} - Current thread language: {1}", identity.Name,
                                    Thread.CurrentThread.CurrentCulture.DisplayName);

                            try
                            {
                                // A manual path with no restore path ends the transfer and
                                // returns. The outer finally still closes the sessions and commits
                                // the report, but SendRestorationReport is skipped.
                                if (string.IsNullOrEmpty(RestoreParameters.RestorePath) && restoreOptions.IsManualPath)
                                {
                                    ProgressHelper.RaiseTransferEnded();
                                    return RestorationsInfo;
                                }

                                CreateReport(container);

                                var localHosted = _callingSaveSet != null;

                                // localHosted is true only when a calling save set was supplied.
                                process.Run<ServerAuthentication>(Locker.SerialNumberV6, SaveSet.Id, localHosted,
                                    CommunicationTransport);
                                process.Run<CheckPowerSupply>(_client, false);
                                ImpersonationProxy.RefreshDriveMappingCache(ApplicationPreferences.Local.LastUserSID);

                                // The second argument is true for VMware save sets or when a
                                // granular group id is set.
                                RunProcess(container,
                                        SaveSet.SaveSetType == SaveSetType.VMware ||
                                        restoreOptions.GranularGroupId != null);

                                // Result None means no step set an outcome. Example: FilesScanned
                                // 0 gives Success_Warning; 10 files with a path that was too long
                                // give Success_Warning; 10 files otherwise give Success.
                                if (RestorationsInfo.Result == ReportResult.None)
                                {
                                    if (RestorationsInfo.FilesScanned == 0)
                                    {
                                        RestorationsInfo.Result = ReportResult.Success_Warning;
                                        ProgressHelper.RaiseTransferEnded();
                                    }
                                    else
                                    {
                                        RestorationsInfo.Result = RestoreParameters.HasPathTooLong
                                            ? ReportResult.Success_Warning
                                            : ReportResult.Success;
                                    }
                                }

                                // Diagnostics runs leave no application event.
                                if (!RestoreParameters.IsDiagnostics)
                                {
                                    AddEvent(RestorationsInfo, string.Empty);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Maintenance failures also notify the client; SetRestoreState
                                // then records the outcome for every exception, so the report
                                // below is still sent.
                                if (ex is MaintenanceException)
                                {
                                    _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.Maintenance));
                                }

                                SetRestoreState(ex);
                            }
                            // Reached after success or after a caught step failure.
                            SendRestorationReport(container);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                        finally
                        {
                            // The sessions are closed first. The working report is then committed
                            // under this run's UUID, impersonation is reverted and the transport
                            // is finalized.
                            ProgressHelper.Dispose();
                            container.Resolve<IClientItemsRepository>().CloseSession();
                            container.Resolve<IReportInfoRepository>().CloseSession();
                            container.Resolve<IServiceReportItemsRepository>().CloseSession();

                            var repo = container.Resolve<ISaveSetRepository>();
                            var report = container.Resolve<IServiceReportItemsRepository>();
                            repo.CommitWorkingReport(report, RestorationsInfo.UUID);

                            ImpersonationProxy.Revert();

                            RestoreParameters.CommunicationTransport.FinalizeOperation();

                            if (RestorationsInfo.Succeeded)
                            {
                                RaiseSysTrayEvent(Strings.saveSet_restoreShortReportOK);
                            }
                            else
                            {
                                RaiseSysTrayEvent(Strings.saveSet_restoreShortReportKO);
                            }

                            ProgressHelper.RaiseTransferEnded();

                            // Receives CommunicationTransport, so it must run before the Dispose
                            // call below.
                            processLogSender.Stop(RestorationsInfo.Result, RestoreParameters.TempFolder,
                                CommunicationTransport);

                            // Force immediate garbage collection.
                            GC.Collect();

                            CommunicationTransport.Dispose();
                        }
                    }
                    // Cancelled jobs never trigger a shutdown. The check runs after the cleanup
                    // above has finished.
                    if (!IsCancelled)
                    {
                        ShutdownComputerIfNecessary();
                    }
                }
            }

            return RestorationsInfo;
        }

        /// <summary>
        /// Registers the preferences, configuration, transport and the VMware and restore item
        /// types, then defers to the base registration with the snapshot id, hash and drive letter.
        /// </summary>
        protected override void RegisterUnityObjects(IUnityContainer container, long snapshotId, byte[] snapshotHash,
            string letterDrive = null)
        {
            container.RegisterInstance(PreferencesManager);
            container.RegisterInstance(SaveSet.Config);
            container.RegisterInstance(ApplicationPreferences);
            container.RegisterInstance(RestoreParameters.CommunicationTransport);
            container.RegisterType<IRestoreItem, RestoreItem>();
            container.RegisterType<IVmMachine, VmMachine>();
            container.RegisterType<IVmHost, VmWareHost>();

            base.RegisterUnityObjects(container, snapshotId, snapshotHash, letterDrive);
        }

        /// <summary>
        /// Stores the snapshot as snapshot.&lt;hash string&gt;.db in the save set's database folder
        /// and creates the folder if it is missing. An existing file is reused, so a repeated
        /// restore of the same hash downloads nothing.
        /// </summary>
        void DownloadSnapshot(long snapshotId, byte[] snapshotHash)
        {
            string hashString = BlockData.HashToString(snapshotHash);

            string databaseFolderPath = GarroTia.Business.SaveSet.GetDatabaseFolderPath(SaveSet.Id);
            string snapshotPath = Path.Combine(databaseFolderPath, string.Format("snapshot.{0}.db", hashString));

            if (!Directory.Exists(databaseFolderPath))
            {
                Directory.CreateDirectory(databaseFolderPath);
            }

            if (!File.Exists(snapshotPath))
            {
                ((ICommProvider)CommunicationTransport).GetSnapshot(snapshotId, snapshotPath);
                Logger.InfoFormat("Snapshot {0} is downloaded ", snapshotId);
            }
        }

        /// <summary>
        /// The download happens only without a drive letter. The repository then opens from the
        /// local database folder in both cases.
        /// </summary>
        protected override void OpenSnapshot(IUnityContainer container, long snapshotId, byte[] snapshotHash,
            string letterDrive)
        {
            // Open snapshot
            if (string.IsNullOrEmpty(letterDrive))
            {
                DownloadSnapshot(snapshotId, snapshotHash);
            }

            var repository = new SaveSetRepository(GarroTia.Business.SaveSet.GetDatabaseFolderPath(SaveSet.Id), SaveSet.Id);
            container.RegisterInstance<ISaveSetRepository>(repository);

            // Passed to both the report creation and the snapshot opening below.
            var isDisconnected = RestoreParameters.Options.IsDisconnected;

            // One object serves as both the service item repository and the service report item
            // repository, so the cleanup in Restore closes and commits the same instance.
            var serviceRepo =
                repository.CreateReportFromSnapshot(snapshotHash, snapshotId, isDisconnected, letterDrive);
            container.RegisterInstance<IServiceItemsRepository>(serviceRepo);
            container.RegisterInstance<IServiceReportItemsRepository>(serviceRepo);
            var clientRepo = repository.OpenSnapshot(snapshotHash, snapshotId, isDisconnected, letterDrive);
            container.RegisterInstance(clientRepo);
            container.RegisterInstance(repository.GetReportInfoRepository());
        }

        /// <summary>
        /// Does nothing when no handler is set.
        /// </summary>
        protected override void RaiseSysTrayEvent(string message)
        {
            var mea = new MessageEventArgs
                      {
                          Message = message
                      };

            if (_messageEventHandler != null)
            {
                _messageEventHandler(mea);
            }
        }

        /// <summary>
        /// Shuts the machine down only when every early exit is passed: a calling save set exists,
        /// the server preference asks for shutdown after tasks, the save set name differs from the
        /// literal below, and no scheduled job is pending today.
        /// </summary>
        protected void ShutdownComputerIfNecessary()
        {
            // Called from cmd
            if (_callingSaveSet == null)
            {
                return;
            }

            if (!ApplicationPreferences.Server.ShutdownComputerPostTasks)
            {
                return;
            }

            // if it's recovery job, don't shut down
            if (_callingSaveSet.SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}") 
            {
                return;
            }

            var jobScheduler = ServiceLocator.Current.GetInstance<IJobScheduler>();
            // A null scheduler does not block the shutdown. Pending jobs are judged against the
            // server start time.
            if (jobScheduler != null && jobScheduler.HasPendingScheduledJobsForTheCurrentDay(ApplicationPreferences.Server.StartTime))
            {
                return;
            }

            Logger.Info("Shutdown computer...");
            // Schedules the shutdown 62 seconds ahead, then tells the client.
            ShutdownHelper.DoDelayedShutdown(TimeSpan.FromSeconds(62));
            _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.Shutdown));
        }

        /// <summary>
        /// Records nothing without a calling save set.
        /// </summary>
        protected override void AddEvent(ReportInfo reportInfo, string message)
        {
            if (_callingSaveSet == null)
            {
                return;
            }

            _callingSaveSet.RemotingConfig.AddEvent(new ApplicationEvent
            {
                ReportId = reportInfo.UUID.ToString(CultureInfo.InvariantCulture),
                SaveSetId = SaveSet.Id,
                EventType = ApplicationEventType.Restore,
                Timestamp = TimeService.Now,
                SaveSetName = SaveSet.Name,
                Severity =
                    reportInfo.Warning
                        ? (int) reportInfo.Result == (int) TransferState.Warning_PartiallyCompleted
                            ? ApplicationEventSeverity.PartiallyCompleted
                            : ApplicationEventSeverity.Warning
                        : reportInfo.Succeeded
                            ? ApplicationEventSeverity.Successful
                            : ApplicationEventSeverity.Failed,
                Message = message
            });
        }
    }
}
