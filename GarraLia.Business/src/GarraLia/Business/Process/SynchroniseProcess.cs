/*
 * Uploads a save set's disconnected backup data to the server and records the outcome as one
 * report. Synchronise builds a child Unity container through RegisterUnityObjects, which creates
 * the process control and the communication transport that every later step uses. It then sends
 * blocks, then sequences, then each pending report UUID's snapshot, restore and error data, and
 * finally the logs. The run's result lives in the shared _backupsInfo, which other resolved
 * components receive from the container. Cancel, Pause, Continue and CheckStopEvents forward to
 * _processControl, which exists only once RegisterUnityObjects has run; until then they do
 * nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Castle.DynamicProxy;
using GarraLia.Business.Logs;
using GarraLia.Communication.BackupLocal;
using GarraLia.Communication.Interceptors;
using GarraLia.Localization;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;
using Unity.Lifetime;
using NLog;
using GarraLia.DataAccess;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Business.Process
{
    /// <summary>
    /// Implements IProcessControl by forwarding to a ProcessControl that Synchronise creates. The
    /// controls therefore only act while a synchronisation is running.
    /// </summary>
    public class SynchroniseProcess : IProcessControl
    {
        private readonly SynchroParameters _synchroParameters;
        /// <summary>
        /// The report for this run. The container holds it under both ReportInfo and its own type,
        /// so every component shares this one instance. Its Result sets the event severity and is
        /// handed to the process log sender at the end.
        /// </summary>
        private readonly BackupsInfo _backupsInfo;
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IMessage _client;
        private readonly ISaveSetPreferences _preferencesSaveSet;
        /// <summary>
        /// Rebuilt at the start of each Synchronise call and disposed in that call's final cleanup.
        /// </summary>
        private IProgressEvent _progressHelper;
        private readonly IUnityContainer _mainContainer;
        private readonly SaveSet _saveset;
        /// <summary>
        /// Stays null until RegisterUnityObjects resolves it, which is why most members reach it
        /// through null checks.
        /// </summary>
        private ProcessControl _processControl;
        /// <summary>
        /// Once true, further Cancel calls skip all propagation.
        /// </summary>
        private bool _isCancelled;
        private StorageInfo _storageInfo;
        private Guid _taskId;
        private IImpersonation _impersonation;

        /// <summary>
        /// Only gathers parameters here; no server or file work happens until Synchronise runs.
        /// </summary>
        public SynchroniseProcess(IUnityContainer container, SaveSet callingSaveSet, IMessage client, Guid taskId, bool isScheduled)
        {
            _taskId = taskId;
            _mainContainer = container;
            _saveset = callingSaveSet;
            _client = client;
            _preferencesSaveSet = _saveset.SaveSetPreferences;
            _impersonation = container.Resolve<IImpersonation>();

            // Begin and end start at the same tick. EndTime is overwritten only when the
            // post-synchronisation step is reached.
            long timestamp = TimeService.Now.Ticks;

            _backupsInfo = new BackupsInfo
            {
                SaveSetId = _saveset.SaveSetID,
                BeginTime = timestamp,
                EndTime = timestamp
            };

            // If no schedule task has this id, scheduleTask is null. Retention then falls back to
            // the save set's SnapshotDeletionDelay, Frequency and CronSchedule stay null, and
            // OptimiseStorageSpace is true.
            IScheduleTask scheduleTask = _saveset.GetScheduleTasks().FirstOrDefault(p => p.Id == taskId);

            ScheduleInfo scheduleInfo = new ScheduleInfo
            {
                TaskId = taskId,
                Frequency = scheduleTask?.Frequency,
                RetentionUnits = scheduleTask != null ? scheduleTask.MaxSnapshot : _preferencesSaveSet.SnapshotDeletionDelay,
                CronSchedule = scheduleTask != null ? scheduleTask.CronSchedule : null,
                OptimiseStorageSpace = scheduleTask == null || scheduleTask.OptimiseStorageSpace
            };

            _synchroParameters = new SynchroParameters
            {
                ReportsInfo = _backupsInfo,
                MaxServerSize = _saveset.UserInfo.Storage.MaximumSpace,
                StorageLimited = _saveset.StorageType == SaveSetStorageType.Remote && _saveset.SaveSetType != SaveSetType.Server,
                StorageType = _saveset.StorageType,
                TempFolder = _mainContainer.Resolve<IPreferencesManager>().ServerPref.TempFolder,
                IsDiagnostics = _saveset.SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}",
                ScheduleInfo = scheduleInfo
            };

            _synchroParameters.IsScheduled = isScheduled;
        }

        /// <summary>
        /// Set by RegisterUnityObjects and left null when the provider returns no transport;
        /// Synchronise then ends early. It is disposed in Synchronise's outer finally.
        /// </summary>
        private ISyncCommProvider CommunicationTransport { get; set; }

        protected LocalizedStrings Strings => LocalizedStrings.Instance;

        /// <summary>
        /// Reads and writes _processControl directly, with no null check, so it can only be used
        /// after RegisterUnityObjects has run.
        /// </summary>
        public bool ShouldReconnect
        {
            get { return _processControl.ShouldReconnect; }
            set { _processControl.ShouldReconnect = value; }
        }
        /// <summary>
        /// SendDbProgress is attached to this only while disconnected data is being sent. It is
        /// handed to the synchroniser's snapshot, restore and log methods.
        /// </summary>
        private event ProgressHandler OnSendFile;
        /// <summary>
        /// Raised by the first Cancel call only.
        /// </summary>
        private event EventHandler CancelRequested;

        /// <summary>
        /// A stopped synchronisation state ends the call at once, with no report, no event and no
        /// process log.
        /// </summary>
        public void Synchronise(IHttpProtocolProvider httpProtocolProvider)
        {
            if (_saveset.SynchronizationState == SynchronizationState.Stopped)
                return;

            using (_impersonation.SuppressPromptCredentials())
            {
                // Everything registered in RegisterUnityObjects lives in this child container, so
                // its repositories and singletons last for this run only.
                using (var childContainer = _mainContainer.CreateChildContainer())
                {
                    _progressHelper = new ProgressEventHelper(_saveset, OperationType.Synchronization, _client.RaiseSynchroProgress);
                    // A new GUID with its hyphens removed, giving 32 hex characters. It identifies
                    // the report and is also handed to the transport.
                    _backupsInfo.UUID = Guid.NewGuid().ToString().Replace("-", "");

                    var processLogSender = childContainer.Resolve<ProcessLogSender>();
                    // Started before the try so that the outer finally can always call Stop with
                    // the final Result.
                    processLogSender.Start(OperationType.Synchronization, _saveset.SaveSetElement, SoftwareInfo.Version, _synchroParameters);

                    try
                    {
                        _progressHelper.RaiseNewStep(ProgressSteps.Preparing);
                        // Must run before the null check below, because this call creates
                        // CommunicationTransport and _processControl.
                        RegisterUnityObjects(childContainer);

                        // Returning here still runs the outer finally: progress ends, the temp
                        // folder is cleaned and the log sender stops with the Result as it stands.
                        if (CommunicationTransport == null)
                            return;

                        CommunicationTransport.UUID = _backupsInfo.UUID;

                        _logger.Info("Synchro report GUID: {0}", _backupsInfo.UUID);

                        // A status other than Ok throws SuspendedSaveSetException. The outer catch
                        // first sets FatalError, then SetSynchroState replaces it with
                        // SavesetSuspended.
                        _saveset.SaveSetElement.Config = CommunicationTransport.GetSaveSetConfig(out SaveSetStatus status);
                        _saveset.Status = status;

                        if (_saveset.Status != SaveSetStatus.Ok)
                        {
                            _client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.SaveSetSuspended));
                            _saveset.ServiceConfig.InitBackupStatusTimer(true);
                            throw new SuspendedSaveSetException(LocalizedStrings.Instance.Suspended_SaveSet_Exception_msg);
                        }

                        _impersonation.RefreshDriveMappingCache(_mainContainer.Resolve<IPreferencesManager>().LocalPref.LastUserSID);

                        // If the update installs, the run ends without synchronising. The finally
                        // block still closes everything down.
                        if (CommunicationTransport.CheckForCriticalUpdate())
                        {
                            try
                            {
                                var updateManager = childContainer.Resolve<UpdateManager>();
                                if (updateManager.DoInstall(_client, OoConstants.UpdateTimeout, SoftwareInstallMethod.Auto, _processControl))
                                {
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Do not prevent backup if update fails of cannot be proceeded.
                            }
                        }

                        using (var processBuilder = childContainer.Resolve<ProcessBuilder>())
                        {
                            string identity = _impersonation.GetCurrentIdentity();
                            if (!string.IsNullOrEmpty(identity))
                            {
                                _logger.Info("Service account: {0} - Current thread language: {1}",
                                    identity, Thread.CurrentThread.CurrentCulture.DisplayName);
                            }

                            // Evaluated left to right, so the two helper checks run only for
                            // remote storage. The first false check skips the rest.
                            bool isLocalBackupDriveAvailable = _saveset.StorageType == SaveSetStorageType.Remote &&
                                                               _mainContainer.Resolve<BackupLocalHelper>().IsLocalDriveConnected(_saveset.LocalStoragePath) &&
                                                               _mainContainer.Resolve<BackupLocalHelper>().CheckValidLocalPath(_saveset.LocalStoragePath, _saveset.SaveSetID);

                            _backupsInfo.BackupMethod = _synchroParameters.IsScheduled ? BackupMethod.Scheduled : BackupMethod.Manual;
                            _backupsInfo.Type = _saveset.IsBackupOffline ? ReportType.Disconnected : ReportType.Synchro;

                            // Detached in the finally of the inner try, so the handler never
                            // outlives this run.
                            OnSendFile += SendDbProgress;

                            IDisconnectedSynchroniser disconnectedSynchroniser = null;
                            try
                            {
                                // Gives the transport the same process control and progress helper
                                // that the rest of the run uses.
                                CommunicationTransport.Initialise(_processControl, _progressHelper);

                                string dbPath = childContainer.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(_saveset.SaveSetID);
                                disconnectedSynchroniser = CommunicationTransport.GetDisconnectedSynchroniser(dbPath);
                                // A null synchroniser leaves through the inner finally and the
                                // outer finally. The post-synchronisation event is then skipped.
                                if (disconnectedSynchroniser == null)
                                    return;

                                // Caught by the catch below. Because the synchroniser exists but
                                // has no data, that catch marks the disconnected backup stopped,
                                // cleans its data and rethrows.
                                if (!disconnectedSynchroniser.HasBackupData)
                                    throw new DisconnectedSyncException(
                                        "Error during Synchronisation of disconnected data. Cannot read synchro data file for saveset");

                                _progressHelper.StartNotification(childContainer.Resolve<ICountingService>(), OperationType.Synchronization);
                                disconnectedSynchroniser.ValidateBaseSnapshots();

                                // The report method is a direct cast of the BackupMethod set
                                // above.
                                disconnectedSynchroniser.BeginSynchro((ReportMethod)_backupsInfo.BackupMethod);

                                // On any failure here the Result is recorded and the synchroniser
                                // is ended with FatalError. The exception is then rethrown to the
                                // catch below.
                                try
                                {
                                    // Pre-requisites to start process
                                    processBuilder.Run<ServerAuthentication>(_mainContainer.Resolve<IServicePlatformFactory>().OSHelper.SerialNumberV6, _saveset.SaveSetID, true, CommunicationTransport);
                                    processBuilder.Run<CheckPowerSupply>(_client, _synchroParameters.IsScheduled);
                                    // Configuration is sent only while the local preferences say
                                    // it has not yet reached the server.
                                    if (!_mainContainer.Resolve<IPreferencesManager>().LocalPref.IsConfigSentToServer)
                                    {
                                        CommunicationTransport.SynchronizeConfiguration();
                                    }

                                    // Run additional checks on backup info and save set
                                    _logger.Info("Starting CheckInfo...");

                                    // Also fills _storageInfo through the out parameter.
                                    _synchroParameters.FreeSpaceRemaining = GetFreeSpaceRemaining(_saveset, out _storageInfo);

                                    // Only remote storage needs the local drive. The availability
                                    // was computed before the transport started.
                                    if (_saveset.StorageType == SaveSetStorageType.Remote && !isLocalBackupDriveAvailable)
                                    {
                                        _logger.Error("Backup local path or drive not available '{0}'", _saveset.LocalStoragePath);
                                        throw new BackupLocalDrivePathNotFoundException();
                                    }

                                    childContainer.Resolve<ReferentialsSynchroniser>().SynchroniseReferentials(out IHashRepository sequencesReferential, out IHashRepository blocksReferential);
                                    // Bytes to transfer is the total size of the disconnected
                                    // storage folder. The file counts reported beside it are cast
                                    // to int.
                                    _backupsInfo.BytesToTransfer = childContainer.Resolve<IFileSystem>().Directory.GetDirectorySize(_saveset.DisconnectedStoragePath);
                                    _progressHelper.RaiseScanResult((int)_backupsInfo.FilesScanned, (int)_backupsInfo.FilesToTransfer, _backupsInfo.BytesToTransfer);

                                    _progressHelper.RaiseNewStep(ProgressSteps.Transferring);

                                    // The repository passed here is the one that
                                    // SynchroniseSequences checks with AllExist for each
                                    // sequence's blocks, so blocks must be handled first. Each
                                    // checksum is read after its step and before the connections
                                    // close.
                                    SynchroniseBlocks(sequencesReferential, disconnectedSynchroniser, childContainer);
                                    var blockIndexFile_checksum = sequencesReferential.Checksum;

                                    SynchroniseSequences(blocksReferential, sequencesReferential, disconnectedSynchroniser, childContainer);
                                    var sequenceIndexFile_checksum = blocksReferential.Checksum;

                                    sequencesReferential.CloseConnection();
                                    blocksReferential.CloseConnection();

                                    // Each UUID is handled in full: stop check, snapshot, restore
                                    // report, error report, then a copy of its report info. It is
                                    // then removed, so finished entries are not processed again.
                                    var uuids = disconnectedSynchroniser.GetUuids();

                                    _progressHelper.RaiseNewStep(ProgressSteps.ReportSynchro);
                                    foreach (var uuidData in uuids)
                                    {
                                        CheckStopEvents();
                                        if (uuidData.HasSnapshot)
                                        {
                                            disconnectedSynchroniser.SyncSnapshot(uuidData, childContainer.Resolve<ISaveSetRepository>(), _saveset.ServiceConfig, blockIndexFile_checksum, sequenceIndexFile_checksum, OnSendFile);
                                        }

                                        if (uuidData.HasRestoreReport)
                                        {
                                            disconnectedSynchroniser.SyncEndRestore(uuidData, OnSendFile);
                                        }

                                        if (uuidData.HasErrorReport)
                                        {
                                            disconnectedSynchroniser.SyncErrorReport(uuidData);
                                        }

                                        UpdateReportsInfos(childContainer, uuidData.Uuid);

                                        disconnectedSynchroniser.RemoveUuid(uuidData);
                                    }

                                    _progressHelper.RaiseNewStep(ProgressSteps.PostTransfer);
                                    disconnectedSynchroniser.SyncLogs(OnSendFile);

                                    // A run that completes is ended as HasWarning, not Success.
                                    disconnectedSynchroniser.EndSynchro(ReportResult.HasWarning);
                                }
                                catch (Exception e)
                                {
                                    SetSynchroState("Synchro process has stopped", childContainer, e);
                                    disconnectedSynchroniser.EndSynchro(ReportResult.FatalError);
                                    throw;
                                }

                                // Reached only when the inner try succeeds. It closes pending
                                // disconnected report sessions, removes the local disconnected
                                // data and marks synchronisation stopped.
                                childContainer.Resolve<IReportInfoRepository>("Disconnected").ClosePendingSessions();
                                disconnectedSynchroniser.CleanupData();

                                childContainer.Resolve<IServiceConfig>().SetSynchronizationState(_saveset.SaveSetID, SynchronizationState.Stopped);

                                // A run that completes and still holds Success is reported as
                                // HasWarning.
                                if (_backupsInfo.Result == ReportResult.Success)
                                    _backupsInfo.Result = ReportResult.HasWarning;
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, "Error during Synchronisation of disconnected data");
                                SetSynchroState("Synchro process has stopped", childContainer, e);

                                if (disconnectedSynchroniser != null && !disconnectedSynchroniser.HasBackupData)
                                {
                                    _logger.Info($"Remove disconnected data for saveset: {_saveset.SaveSetName}.");
                                    _saveset.SetDisconnectedBackup(SynchronizationState.Stopped);
                                    disconnectedSynchroniser.CleanupData();
                                    throw;
                                }
                            }
                            finally
                            {
                                OnSendFile -= SendDbProgress;
                            }

                            _progressHelper.StopNotification();

                            try
                            {
                                // Pausing is turned off once the transfer is over.
                                // RegisterUnityObjects had turned it on.
                                _processControl.CanPause = false;
                                _backupsInfo.EndTime = TimeService.Now.Ticks;
                                AddEvent(string.Empty);
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e, "Unexpected errors in post synchronisation actions");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Unexpected exception");
                        _backupsInfo.Result = ReportResult.FatalError;
                        SetSynchroState("Unexpected exception", childContainer, ex);
                        AddEvent(ex.Message);
                    }
                    finally
                    {
                        // Runs on every exit, including the early returns, so temp files are
                        // removed and the transport is disposed in each case.
                        _progressHelper?.RaiseTransferEnded();
                        _progressHelper?.Dispose();
                        CleanTempFolder();

                        // The session is closed only if something registered the repository in
                        // this child container.
                        if (childContainer.IsRegistered<IServiceItemsRepository>())
                        {
                            _logger.Info("Closing saveset.");
                            childContainer.Resolve<IServiceItemsRepository>().CloseSession();

                        }
                        _impersonation.Revert();

                        // CommunicationTransport may still be null here if the provider returned
                        // none.
                        processLogSender.Stop(_backupsInfo.Result, _synchroParameters.TempFolder, CommunicationTransport);

                        CommunicationTransport?.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads every sequence reader in turn. Sequences already in sequenceRepository are
        /// skipped. A sequence with any chunk hash missing from blockRepository stops the whole run
        /// with DisconnectedSyncException.
        /// </summary>
        private void SynchroniseSequences(IHashRepository sequenceRepository, IHashRepository blockRepository, IDisconnectedSynchroniser synchroniser, IUnityContainer container)
        {
            // Collects items into frames and sends a frame once its content grows past the save
            // set's ContentSize.
            var databaseStore = new DataFrameStore(_processControl,
                                                   container.Resolve<ILogger>(),
                                                   container.Resolve<IFileSystem>(),
                                                   _saveset.SaveSetElement.Config.FrameFormatVersion,
                                                   container.Resolve<ICountingService>());

            var readers = synchroniser.GetSequenceReaders();
            foreach (IHeaderContentReader headerContentReader in readers)
            {
                // Each reader is disposed as soon as its entries have been read.
                using (headerContentReader)
                {
                    foreach (var headerValues in headerContentReader.ReadHeaderValues(0, container.Resolve<ICryptoService>().HashLength))
                    {
                        if (sequenceRepository.Exists(headerValues.Key))
                            continue;

                        if (blockRepository.AllExist(headerContentReader.ReadContentChunks(headerValues.Value, container.Resolve<ICryptoService>().HashLength)))
                        {
                            // Stops the same hash from being added twice to the frame waiting to
                            // be sent.
                            if (!databaseStore.ContainsHash(headerValues.Key))
                            {
                                // The stored content keeps no record of its size before compression, so its own length is counted.
                                var content = headerContentReader.ReadContent(headerValues.Value);
                                if (databaseStore.AddItem(headerValues.Key, content, content.Length))
                                {
                                    // For example, with a limit of 4 MiB and items of 1.5 MiB, the
                                    // third AddItem brings ContentSize to 4.5 MiB and triggers a
                                    // send. The stop check runs just before each send.
                                    if (databaseStore.ContentSize > _saveset.SaveSetElement.Config.ContentSize)
                                    {
                                        CheckStopEvents();
                                        container.Resolve<ICountingService>().StartProcessingFile(Strings.saveSet_Sync, databaseStore.ContentSize, false);
                                        databaseStore.SendDataFrame(sequenceRepository, synchroniser.SyncSequences);
                                        container.Resolve<ICountingService>().StopProcessingFile();
                                    }
                                }
                            }
                        }
                        else
                        {
                            throw new DisconnectedSyncException($"Disconnected Synchronisation error, Sequence {headerValues.Key.ToHexString()} has missing blocks");
                        }
                    }
                }
            }

            // Sends whatever is left after the loops, so a final frame below the limit is not
            // lost.
            databaseStore.SendDataFrame(sequenceRepository, synchroniser.SyncSequences);
        }

        /// <summary>
        /// Works like SynchroniseSequences, but without the AllExist check: every block not yet in
        /// blockRepository is queued, skipping those already in the pending frame.
        /// </summary>
        private void SynchroniseBlocks(IHashRepository blockRepository, IDisconnectedSynchroniser synchroniser, IUnityContainer container)
        {
            var databaseStore = new DataFrameStore(_processControl,
                                                   container.Resolve<ILogger>(),
                                                   container.Resolve<IFileSystem>(),
                                                   _saveset.SaveSetElement.Config.FrameFormatVersion,
                                                   container.Resolve<ICountingService>());

            var readers = synchroniser.GetBlockReaders();
            foreach (IHeaderContentReader headerContentReader in readers)
            {
                using (headerContentReader)
                {
                    foreach (var headerValues in headerContentReader.ReadHeaderValues(0, container.Resolve<ICryptoService>().HashLength))
                    {
                        if (blockRepository.Exists(headerValues.Key))
                            continue;

                        if (!databaseStore.ContainsHash(headerValues.Key))
                        {
                            // The stored content keeps no record of its size before compression, so its own length is counted.
                            var content = headerContentReader.ReadContent(headerValues.Value);
                            if (databaseStore.AddItem(headerValues.Key, content, content.Length))
                            {
                                if (databaseStore.ContentSize > _saveset.SaveSetElement.Config.ContentSize)
                                {
                                    CheckStopEvents();
                                    container.Resolve<ICountingService>().StartProcessingFile(Strings.saveSet_Sync, databaseStore.ContentSize, false);
                                    databaseStore.SendDataFrame(blockRepository, synchroniser.SyncBlocks);
                                    container.Resolve<ICountingService>().StopProcessingFile();
                                }
                            }
                        }
                    }
                }
            }

            // Sends the last frame that was still below the size limit.
            databaseStore.SendDataFrame(blockRepository, synchroniser.SyncBlocks);
        }

        /// <summary>
        /// Sends progress only when Throttle allows it, which limits how often events are raised
        /// during file sends.
        /// </summary>
        private void SendDbProgress(ProgressEventArgs e)
        {
            if(_progressHelper.Throttle())
                _progressHelper.RaiseProgress(Strings.saveSet_sendFile, e.Processed, e.Target);
        }

        /// <summary>
        /// Directory listing goes through System.IO directly, while deletion goes through the
        /// injected IFileSystem.
        /// </summary>
        private void CleanTempFolder()
        {
            var fileSystem = _mainContainer.Resolve<IFileSystem>();

            try
            {
                // Only entries matching "*.garralia" are removed. Each entry is deleted on its own,
                // so one locked file does not stop the others. An unreadable folder is only
                // logged.
                foreach (string path in Directory.GetFileSystemEntries(_synchroParameters.TempFolder, "*.garralia"))
                {
                    try
                    {
                        // Matching directories are deleted recursively; every other entry is
                        // deleted as a file.
                        if (fileSystem.Directory.Exists(false, path))
                        {
                            fileSystem.Directory.Delete(path, true, true);
                        }
                        else
                        {
                            fileSystem.File.Delete(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Cannot remove '{0}', {1}", path, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Cannot clean temporary folder, {0}", ex.Message);
            }
        }

        /// <summary>
        /// Registers two repositories on the same save set id: the default ones on the database
        /// folder, and ones named "Disconnected" on the disconnected folder. Any failure is logged
        /// and rethrown to Synchronise's outer catch.
        /// </summary>
        private void RegisterUnityObjects(IUnityContainer container)
        {
            try
            {
                var saveSetPaths = container.Resolve<SaveSetPathHelper>();
                var databaseFolderPath = saveSetPaths.GetDatabaseFolderPath(_saveset.SaveSetID);

                var saveSetRepository = new SaveSetRepository(container, databaseFolderPath, _saveset.SaveSetID);
                container.RegisterInstance<ISaveSetRepository>(saveSetRepository);
                container.RegisterInstance<IReportInfoRepository>(saveSetRepository.GetReportInfoRepository());

                var disconnectedStoragePath = saveSetPaths.GetDisconnectedDatabaseFolderPath(_saveset.SaveSetID);
                var disconnectedRepository = new SaveSetRepository(container, disconnectedStoragePath, _saveset.SaveSetID);
                container.RegisterInstance("Disconnected", (ISaveSetRepository)disconnectedRepository);
                container.RegisterInstance<IReportInfoRepository>("Disconnected", disconnectedRepository.GetReportInfoRepository());

                // Container-controlled lifetime gives one CountingService per child container. The
                // sync methods and the progress notification therefore share the same counters.
                container.RegisterType<ICountingService, CountingService>(new ContainerControlledLifetimeManager()); // Task synchronised between Service and UI
                container.RegisterType<ProcessBuilder>(new ContainerControlledLifetimeManager());

                // The run's own instances are registered so that components resolved later receive
                // these exact objects.
                container.RegisterInstance(_synchroParameters);

                container.RegisterInstance(typeof(ReportInfo), _backupsInfo);
                container.RegisterInstance(_backupsInfo);
                container.RegisterInstance(_preferencesSaveSet);
                container.RegisterInstance(_progressHelper);
                container.RegisterInstance(_saveset.SaveSetElement.Config);

                // Resolved only after the registrations above, so that it can be built with them.
                // CanPause stays true until the transfer finishes.
                _processControl = container.Resolve<ProcessControl>();
                _processControl.CanPause = true;
                container.RegisterInstance<IProcessControl>(_processControl);

                var proxyGenerator = new ProxyGenerator();

                var retryInterceptor = container.Resolve<RetryInterceptor>();
                // The HTTP provider from the main container is wrapped in a Castle DynamicProxy
                // interface proxy. Every call then passes through RetryInterceptor before it
                // reaches the real provider.
                var httpProtocolProvider = (IHttpProtocolProvider)proxyGenerator.CreateInterfaceProxyWithTarget(
                                                    typeof(IHttpProtocolProvider), 
                                                    _mainContainer.Resolve<IHttpProtocolProvider>(),
                                                    retryInterceptor);
                container.RegisterInstance(httpProtocolProvider);

                CommunicationTransport = httpProtocolProvider.CreateSynchronisationProvider(httpProtocolProvider, _saveset, container, _synchroParameters.ScheduleInfo);
                // The transport is registered only when the provider returned one. Synchronise
                // checks for null right after this method.
                if (CommunicationTransport != null)
                {
                    container.RegisterInstance<ICommProvider>(CommunicationTransport);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot initialize unity container, " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Records one application event per run, keyed by the report UUID and tagged as an online
        /// synchronisation.
        /// </summary>
        protected void AddEvent(string message)
        {
            // If diagnostics synchronisation, do not add an event in database.
            if (_synchroParameters.IsDiagnostics)
                return;

            _saveset.ServiceConfig.AddEvent(new ApplicationEvent()
            {
                ReportId = _backupsInfo.UUID.ToString(CultureInfo.InvariantCulture),
                SaveSetId = _saveset.SaveSetID,
                EventType = ApplicationEventType.SynchronizationOnline,
                Timestamp = TimeService.Now,
                SaveSetName = _saveset.SaveSetName,
                Severity = GetSeverity(),
                Message = message
            }, true);
        }

        /// <summary>
        /// Error whenever the report is not marked succeeded, Success otherwise; no other severity
        /// is produced.
        /// </summary>
        private ApplicationEventSeverity GetSeverity()
        {
            if (!_backupsInfo.Succeeded)
                return ApplicationEventSeverity.Error;

            return ApplicationEventSeverity.Success;
        }

        /// <summary>
        /// Stores the result mapped from the exception and logs it. A null exception gives an empty
        /// message and maps to FatalError.
        /// </summary>
        private void SetSynchroState(string message, IUnityContainer container, Exception exception)
        {
            _backupsInfo.Result = GetReportResultFromException(container, exception);
            _logger.Error(exception, string.Format("{0}, {1} {2}", message, exception?.Message ?? "", _backupsInfo.Result));
        }

        /// <summary>
        /// The first match wins, and because the checks use "is", derived exception types map the
        /// same way. Any other exception gives FatalError.
        /// </summary>
        private ReportResult GetReportResultFromException(IUnityContainer container, Exception ex)
        {
            if (ex is AuthenticationException)
                return ReportResult.AuthenticationFailed;

            if (ex is SuspendedAccountException)
                return ReportResult.AccountIsNotOk;

            if (ex is PowerVerificationException)
                return ReportResult.PowerVerificationError;

            if (ex is PlanificationException)
                return ReportResult.ScheduleError;

            if (ex is ComputerVerificationException)
                return ReportResult.ComputerVerificationError;

            if (ex is InvalidTempFolderException)
                return ReportResult.InvalidTempFolder;

            if (ex is BackupLocalDrivePathNotFoundException)
                return ReportResult.OfflineStorageLocationNotFound;

            if (ex is BackupLocalSnapshotsDesynchronizationException)
                return ReportResult.OfflineStorageSnapshotsDesynchronized;

            if (ex is SuspendedSaveSetException)
                return ReportResult.SavesetSuspended;

            return ReportResult.FatalError;
        }

        /// <summary>
        /// For remote storage, the limit is the user's maximum local storage derived from the
        /// maximum space. A negative limit means unlimited.
        /// </summary>
        private long GetFreeSpaceRemaining(SaveSet saveSet, out StorageInfo storageInfo)
        {
            var userInfo = saveSet.UserInfo;
            storageInfo = _saveset.ServiceConfig.GetStorageInfo(_saveset.StorageType);
            long storageLimit = (saveSet.StorageType == SaveSetStorageType.Remote) ? userInfo.GetMaxLocalStorage(userInfo.Storage.MaximumSpace)
                                                                                    : userInfo.Storage.MaximumSpace;
            if (storageLimit < 0)
                storageLimit = long.MaxValue;

            // If no storage info is found, the whole limit is returned. For example, a limit of
            // 100 with 30 used gives 70.
            return (storageLimit - storageInfo?.StorageUsed) ?? storageLimit;
        }

        /// <summary>
        /// False until a process control exists.
        /// </summary>
        public bool IsPaused
        {
            get { return _processControl != null && _processControl.IsPaused; }
        }

        /// <summary>
        /// Before a process control exists, reads give null and writes are ignored.
        /// </summary>
        public DateTime? AutoStopTime
        {
            get { return _processControl?.AutoStopTime; }
            set { if (_processControl != null) _processControl.AutoStopTime = value; }
        }

        /// <summary>
        /// Only the first call propagates; later calls only set the flag again. A call made before
        /// Synchronise creates the process control still sets the flag, and then later calls do
        /// nothing.
        /// </summary>
        public void Cancel(bool cancelledByUser)
        {
            if (!_isCancelled)
            {
                _processControl?.Cancel(cancelledByUser);
                CancelRequested?.Invoke(this, null);
                _progressHelper?.RaiseNewStep(ProgressSteps.Cancelling);
                _saveset?.CancelSelectionAnalysis();
            }

            _isCancelled = true;
        }

        public void Pause()
        {
            _processControl?.Pause();
        }

        public void Continue()
        {
            _processControl?.Continue();
        }

        /// <summary>
        /// Does nothing before the process control exists.
        /// </summary>
        public void CheckStopEvents(long timeout = 0)
        {
            _processControl?.CheckStopEvents(timeout);
        }

        /// <summary>
        /// Copies one UUID's report info from the "Disconnected" repository into the default
        /// repository. If the UUID is not found, nothing is copied. Errors are logged and not
        /// rethrown, so one bad report does not stop the UUID loop.
        /// </summary>
        private void UpdateReportsInfos(IUnityContainer container, string uuid)
        {
            try
            {
                _logger.Info("Updating report info...");

                var reportInfoRepo = container.Resolve<IReportInfoRepository>("Disconnected");
                var reportInfo = reportInfoRepo.GetReportInfosByGuid(uuid);
                if (reportInfo == null)
                    return;

                var reportInfoId = reportInfo.Id;
                container.Resolve<IReportInfoRepository>().Create(reportInfo, null);
                _logger.Info("end updating report info...");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error updating report info...");
            }
        }
    }
}
