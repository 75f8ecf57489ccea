/*
 * Runs one synchronisation job for a save set. The constructor derives the report record, the
 * schedule data and the size limit into SynchroParameters. RegisterUnityObjects then places
 * repositories, preferences, those parameters, the transport, the progress helper and the process
 * control into a Unity container. SynchroniseBlocks and SynchroniseSequences read hashed items
 * from the synchroniser's readers and send the ones missing from a repository in size-bounded data
 * frames, polling the shared ProcessControl before each send. Failures become a ReportResult on
 * the shared BackupsInfo, which also sets the severity of events passed to the remoting
 * configuration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using Microsoft.Practices.Unity;
using GarraLia.ProcessToolbox.Connectors;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.StorageCenter;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.DataAccess;
using GarroTia.Localization;
using GarroTia.Utils.Extensions.Core;
using GarraLia.Utils.Extensions;
using GarraLia.ProcessToolbox.Modules;

namespace GarroTia.Business
{
    // ReSharper disable once InconsistentNaming
    public class SynchroniseProcess : IProcessControl
    {
        #region fields

        private readonly ILog _logger = LogManager.GetLogger("SynchroniseProcess");
        private readonly IApplicationPreferences _appPreferences;
        private readonly SynchroParameters _synchroParameters;
        /// <summary>
        /// The same instance is put into _synchroParameters.ReportsInfo and registered in the
        /// container as both ReportInfo and BackupsInfo, so a result written to any of them is seen
        /// by all.
        /// </summary>
        private readonly BackupsInfo _backupsInfo;
        private readonly IMessage _client;
        /// <summary>
        /// ShouldReconnect reads and writes this proxy directly, so it must be assigned before that
        /// property is used.
        /// </summary>
        private RetryCommunicationProviderProxy _retryProxy;
        private readonly ISaveSetPreferences _preferencesSaveSet;
        /// <summary>
        /// Used without a null check by Cancel and SendDbProgress, and registered in the container
        /// with whatever value it holds at that moment.
        /// </summary>
        private IProgressEvent _progressHelper;
        private readonly IUnityContainer _mainContainer;
        private readonly SaveSet _saveset;
        /// <summary>
        /// The IProcessControl members forward to this and do nothing while it is null;
        /// RegisterUnityObjects sets CanPause on it and so needs it set first.
        /// </summary>
        private ProcessControl _processControl;
        /// <summary>
        /// Lets Cancel run its side effects only on the first call.
        /// </summary>
        private bool _isCancelled;
        private StorageInfo _storageInfo;
        private Guid _taskId;

        #endregion

        #region events

        private event EventHandler CancelRequested;

        // ReSharper disable once EventNeverSubscribedTo.Local
        private event ProgressHandler OnSendFile;
        
        #endregion

        #region ctor

        public SynchroniseProcess(IUnityContainer container, SaveSet callingSaveSet, IMessage client, bool storageLimited, Guid taskId)
        {
            _taskId = taskId;
            _mainContainer = container;
            _saveset = callingSaveSet;
            _client = client;
            _appPreferences = _saveset.ApplicationPreferences;
            _preferencesSaveSet = _saveset.SaveSetPreferences;

            // Both times come from a single read, so a job that records nothing else has a zero
            // duration.
            var now = TimeService.Now.Ticks;
            _backupsInfo = new BackupsInfo
            {
                SaveSetId = _saveset.SaveSetID,
                BeginTime = now,
                EndTime = now
            };

            // Null when no schedule task of the save set has this id; the schedule info below then
            // falls back to save-set preferences.
            var scheduleTask = _saveset.GetScheduleTasks().FirstOrDefault(p => p.Id == taskId);
            
            var scheduleInfo = new ScheduleInfo
            {
                TaskId = taskId,
                // ReSharper disable once PossibleNullReferenceException
                Frequency =  scheduleTask?.Frequency,
                RetentionUnits = scheduleTask != null ? scheduleTask.MaxSnapshot : _preferencesSaveSet.SnapshotDeletionDelay
            };

            _synchroParameters = new SynchroParameters
            {
                ReportsInfo = _backupsInfo,
                MaxServerSize = _saveset.UserInfo.StorageSpace.MaximumStorageSpace,
                // ReSharper disable once ConditionIsAlwaysTrueOrFalse
                StorageLimited = storageLimited || _saveset.StorageType == SaveSetStorageType.RemoteStorage && _saveset.SaveSetType != SaveSetType.Hyperv,
                StorageType = _saveset.StorageType,
                TempFolder = _appPreferences.Server.TempFolder,
                IsDiagnostics = _saveset.SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}",
                ScheduleInfo = scheduleInfo
            };
        }
        #endregion----------------------------------------------------------------------------------------------

        #region properties

        /// <summary>
        /// Registered in the container as ICommProvider, so it must be set before
        /// RegisterUnityObjects runs.
        /// </summary>
        private ISyncCommProvider CommunicationTransport { get; set; }
        protected LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }

        public bool ShouldReconnect
        {
            get { return _retryProxy.ShouldReconnect; }
            set { _retryProxy.ShouldReconnect = value; }
        }

        #endregion---------------------------------------------------------------------------------------------

        /// <summary>
        /// Synchronise temporary repository with opened repository
        /// </summary>
        /// <param name="sequenceRepository"></param>
        /// <param name="blockRepository"></param>
        /// <param name="synchroniser"></param>
        /// <param name="container"></param>
        private void SynchroniseSequences(IHashRepository sequenceRepository, IHashRepository blockRepository,
            IDisconnectedSynchroniser synchroniser, IUnityContainer container)
        {
            
            // One store batches sequences into a frame. The frame is sent each time its
            // ContentSize passes the configured ContentSize, and once more after all readers to
            // flush what is left.
            var dataStore = new DataFrameStore(_processControl, container.Resolve<ILogService>(), container.Resolve<IFileSystem>(),
                _saveset.SaveSetElement.Config.FrameFormatVersion, container.Resolve<ICountingService>());

            foreach (var readers in synchroniser.GetSequenceReaders())
            {
                // Each reader is disposed once its entries are handled, also when the exception
                // below leaves the loop.
                using (readers)
                {
                    // Header values are read from offset 0 using the crypto service's hash length;
                    // each entry pairs a hash key with a value that locates its content.
                    foreach (var indice in readers.ReadHeaderValues(0, container.Resolve<ICryptoService>().HashLength))
                    {
                        // Sequences already in the repository are skipped. Any other sequence is
                        // accepted only if every block hash listed in its content is already in
                        // blockRepository.
                        if (!sequenceRepository.Exists(indice.Key))
                        {
                            //check if blocks exist 
                            if (blockRepository.AllExist(readers.ReadContentChunks(indice.Value, container.Resolve<ICryptoService>().HashLength)))
                            {
                                // Short-circuit order: a hash already in the store is not read
                                // again, and a send happens only after a successful add pushes the
                                // size past the limit; e.g. limit 100, store at 90, adding 20
                                // gives 110 and sends.
                                if (!dataStore.ContainsHash(indice.Key) && dataStore.AddItem(indice.Key, readers.ReadContent(indice.Value)) && dataStore.ContentSize > _saveset.SaveSetElement.Config.ContentSize)
                                {
                                    // Checked before each send, so a cancel, pause or auto-stop
                                    // takes effect between frames rather than inside one.
                                    CheckStopEvents();
                                    // The counting service brackets each frame send with its size.
                                    container.Resolve<ICountingService>().StartProcessingFile(Strings.saveSet_Sync, dataStore.ContentSize, false);

                                    dataStore.SendDataFrame(sequenceRepository, synchroniser.SyncSequences);
                                    container.Resolve<ICountingService>().StopProcessingFile();
                                }
                            }
                            else
                            {
                                // Leaving here means items still buffered in dataStore are never
                                // sent by this call.
                                throw new DisconnectedSyncException(string.Format("Disconnected Synchronisation error, Sequence {0} has missing blocks", indice.Key.ToHexString()));
                            }
                        }
                    }
                }
            }
            //send remaining chunks
            dataStore.SendDataFrame(sequenceRepository, synchroniser.SyncSequences);
        }

        /// <summary>
        /// Synchronise temporary repository with opened repository
        /// </summary>
        /// <param name="blockRepository"></param>
        /// <param name="synchroniser"></param>
        /// <param name="container"></param>
        private void SynchroniseBlocks(IHashRepository blockRepository, IDisconnectedSynchroniser synchroniser, IUnityContainer container)
        {
            // Same batching as SynchroniseSequences, but a block is sent without any dependency
            // check.
            var dataStore = new DataFrameStore(_processControl, container.Resolve<ILogService>(),  container.Resolve<IFileSystem>(),
                _saveset.SaveSetElement.Config.FrameFormatVersion, container.Resolve<ICountingService>());
            
            foreach (var readers in synchroniser.GetBlockReaders())
            {
                using (readers)
                {
                    foreach (var indice in readers.ReadHeaderValues(0, container.Resolve<ICryptoService>().HashLength))
                    {
                        // Blocks already in the repository are skipped.
                        if (!blockRepository.Exists(indice.Key) )
                        {
                            // Same rule as for sequences: add only new hashes and send once the
                            // store grows past the configured ContentSize.
                            if (!dataStore.ContainsHash(indice.Key) &&  dataStore.AddItem(indice.Key, readers.ReadContent(indice.Value)) && dataStore.ContentSize > _saveset.SaveSetElement.Config.ContentSize)
                            {
                                CheckStopEvents();
                                container.Resolve<ICountingService>().StartProcessingFile(Strings.saveSet_Sync, dataStore.ContentSize, false);                               
                                dataStore.SendDataFrame(blockRepository, synchroniser.SyncBlocks);
                                container.Resolve<ICountingService>().StopProcessingFile();
                            }
                        }
                    }
                }
            }
            //send remaining chunks
            dataStore.SendDataFrame(blockRepository, synchroniser.SyncBlocks);
        }

        /// <summary>
        /// Forwards progress as a send-file step. Throttle decides whether this event may be
        /// raised, which limits how often progress is reported.
        /// </summary>
        private void SendDbProgress(object sender, ProgressEventArgs e)
        {
            if (_progressHelper.Throttle())
            {
                _progressHelper.RaiseProgress(Strings.saveSet_sendFile, e.Processed, e.Target);
            }
        }

        private void CleanTempFolder()
        {
            // Entries are listed through System.IO but checked and deleted through the container's
            // IFileSystem.
            var fs = _mainContainer.Resolve<IFileSystem>();
            try
            {
                // Only entries matching *.garralia in the temp folder are removed. A failure on one
                // entry is logged and the loop moves on, and a failure to list the folder is
                // logged without being rethrown.
                foreach (var path in Directory.GetFileSystemEntries(_synchroParameters.TempFolder, "*.garralia"))
                {
                    try
                    {
                        // A directory entry is removed with its contents; any other entry is
                        // deleted as a file.
                        if (fs.Directory.Exists(false, path))
                        {
                            fs.Directory.Delete(path, true, true);
                        }
                        else
                        {
                            fs.File.Delete(path);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.WarnFormat("Cannot remove '{0}', {1}", path, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WarnFormat("Cannot clean temporary folder, {0}", ex.Message);
            }
        }

        /// <summary>
        /// Register service classes (repositories, parameters, etc.) in the given Unity container
        /// </summary>
        /// <param name="container"></param>
        private void RegisterUnityObjects(IUnityContainer container)
        {
            try
            {
                // Two repositories are registered: the main one under the default name and the
                // disconnected one under "Disconnected". UpdateReportsInfos resolves both by these
                // names.
                var databaseFullPath = SaveSet.GetDatabaseFolderPath(_saveset.SaveSetID);
                var repository = new SaveSetRepository(databaseFullPath, _saveset.SaveSetID);
                _ = container.RegisterInstance<ISaveSetRepository>(repository);
                _ = container.RegisterInstance(repository.GetReportInfoRepository());

                var databaseDisconnFullPath = SaveSet.GetDisconnectedDatabaseFolderPath(_saveset.SaveSetID);
                var repositoryDisconn = new SaveSetRepository(databaseDisconnFullPath, _saveset.SaveSetID);
                _ = container.RegisterInstance<ISaveSetRepository>("Disconnected", repositoryDisconn);
                _ = container.RegisterInstance("Disconnected", repositoryDisconn.GetReportInfoRepository());

                
                _ = container.RegisterInstance(_appPreferences);
                // ContainerControlledLifetimeManager keeps one instance per container, so repeated
                // Resolve<ICountingService>() calls on this container return the same object for
                // StartProcessingFile and StopProcessingFile.
                _ = container.RegisterType<ICountingService, CountingService>(new ContainerControlledLifetimeManager());
                _ = container.RegisterType<ProcessBuilder>(new ContainerControlledLifetimeManager());
                //server parameters
                _ = container.RegisterInstance(_synchroParameters);
                // The same report object is registered under both its base type and its own type.
                _ = container.RegisterInstance(typeof(ReportInfo), _backupsInfo);
                _ = container.RegisterInstance(_backupsInfo);
                // Instances are registered by their current value, so a later reassignment of
                // these fields does not reach the container.
                _ = container.RegisterInstance<ICommProvider>(CommunicationTransport);
                _ = container.RegisterInstance(_preferencesSaveSet);
                _ = container.RegisterInstance(_progressHelper);
                _ = container.RegisterInstance(_saveset.SaveSetElement.Config);

                _processControl.CanPause = true;
                _ = container.RegisterInstance<IProcessControl>(_processControl);
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its original stack trace, so the
                // caller sees the same failure.
                _logger.Error(string.Format("Cannot initialize unity container, {0}", ex.Message), ex);
                throw;
            }
        }

        protected void AddEvent(string message)
        {
            // Diagnostics runs record no events.
            if (!_synchroParameters.IsDiagnostics)
            {
                var evt = new ApplicationEvent
                {
                    ReportId = _backupsInfo.UUID.ToString(CultureInfo.InvariantCulture),
                    SaveSetId = _saveset.SaveSetID,
                    EventType = ApplicationEventType.Synchro,
                    Timestamp = TimeService.Now,
                    SaveSetName = _saveset.SaveSetName,
                    Severity = GetSeverity(),
                    Message = message
                };
                _saveset.RemotingConfig.AddEvent(evt);
            }
        }

        private ApplicationEventSeverity GetSeverity()
        {
            // The severity follows the report's Succeeded flag at the moment the event is built.
            return _backupsInfo.Succeeded ? ApplicationEventSeverity.Normal : ApplicationEventSeverity.Error;
        }

        private void SetSynchroState(string message, IUnityContainer container, Exception exception)
        {
            // A null exception gives an empty message text and, since no type test matches null,
            // UnexpectedError.
            _backupsInfo.Result = GetReportResultFromException(container, exception);
            _logger.Error(string.Format("{0}, {1} {2}", message, exception?.Message ?? "", _backupsInfo.Result), exception);                
        }

        private ReportResult GetReportResultFromException(IUnityContainer container, Exception ex)
        {
            // The first matching type wins, and any exception not listed maps to UnexpectedError.
            if (ex is AuthenticationException)
            {
                return ReportResult.InvalidAuthToken;
            }
            else if (ex is SuspendedAccountException)
            {
                return ReportResult.RefusedBySupervisorSuspendedAccount;
            }
            else if (ex is PowerVerificationException)
            {
                return ReportResult.RefusedBySupervisorPowerVerification;
            }
            else if (ex is PlanificationException)
            {
                return ReportResult.RefusedBySupervisorPlanification;
            }
            else if (ex is ComputerVerificationException)
            {
                return ReportResult.RefusedBySupervisorComputerVerification;
            }
            else if (ex is InvalidTempFolderException)
            {
                return ReportResult.TempFolderInvalid;
            }
            else if (ex is BackupLocalDrivePathNotFoundException)
            {
                return ReportResult.BackupLocalDrivePathNotFound;
            }
            else if (ex is SuspendedSaveSetException)
            {
                return ReportResult.SaveSetSuspended;
            }
            else
            {
                return ReportResult.UnexpectedError;
            }
        }

        /// <summary>
        /// Returns writable space minus used space. UserInfo and the storage type come from the
        /// saveSet argument, but storageInfo is read from the field's remoting configuration.
        /// </summary>
        private long GetFreeSpaceRemaining(SaveSet saveSet, out StorageInfo storageInfo)
        {
            var userInfo = saveSet.UserInfo;
            storageInfo = _saveset.RemotingConfig.GetStorageInfo(_saveset.StorageType);
            long maxWritableSpace;
            if (saveSet.StorageType == SaveSetStorageType.RemoteStorage)
            {
                maxWritableSpace = userInfo.GetMaxLocalStorage(userInfo.StorageSpace.MaximumStorageSpace);
            }
            else
            {
                maxWritableSpace = userInfo.StorageSpace.MaximumStorageSpace;
            }
            // A negative maximum is treated as no limit; e.g. -1 becomes long.MaxValue, and with
            // 300 used the result is long.MaxValue - 300.
            if (maxWritableSpace < 0)
            {
                maxWritableSpace = long.MaxValue;
            }
            // Lifted arithmetic: a null storageInfo makes free null, and the method then returns
            // the whole maximum; e.g. 1000 max and 300 used gives 700.
            var free = maxWritableSpace - storageInfo?.StorageUsed;
            if (free != null)
            {
                return free.GetValueOrDefault();
            }

            return maxWritableSpace;
        }

        #region IProcessControl
        /// <summary>
        /// False while no process control is set.
        /// </summary>
        public bool IsPaused => _processControl != null && _processControl.IsPaused;

        public DateTime? AutoStopTime
        {
            get
            {
                // Reads give null, and writes are ignored, while no process control is set.
                return _processControl?.AutoStopTime;
            }
            set
            {
                if (_processControl != null)
                {
                    _processControl.AutoStopTime = value;
                }
            }
        }

        public void Cancel(bool cancelledByUser)
        {
            // Only the first call forwards the cancel, raises CancelRequested, reports the Cancel
            // step and stops selection analysis; later calls only set the flag again.
            if (!_isCancelled)
            {
                _processControl?.Cancel(cancelledByUser);
                CancelRequested?.Invoke(this, null);
                // Unlike the other calls here, this one has no null check, so _progressHelper must
                // be set.
                _progressHelper.RaiseNewStep(ProgressSteps.Cancel);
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

        public void CheckStopEvents(long timeout = 0)
        {
            _processControl?.CheckStopEvents(timeout);
        }
        #endregion IProcessControl

        private void UpdateReportsInfos(IUnityContainer container, string uuid)
        {
            try
            {
                _logger.Info("Updating report info...");

                // Copies one report, found by uuid, from the disconnected repository into the main
                // one; a report that is not found is skipped.
                IReportInfoRepository reportInfoRepoDisc = container.Resolve<IReportInfoRepository>("Disconnected");
                var reportInfoDisc = reportInfoRepoDisc.GetReportInfosByGuid(uuid);

                if (reportInfoDisc == null)
                {
                    return;
                }

                _ = container.Resolve<IReportInfoRepository>().Create(reportInfoDisc, null);
                _logger.Info("end updating report info...");
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed copy does not end the caller's
                // work.
                _logger.Error("Error updating report info...", ex);
            }
        }

        private void ch()
        {
            // Checks stop events with the default zero timeout.
            CheckStopEvents();
        }
    }
}
