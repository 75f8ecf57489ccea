/*
 * Adapts one save set for remote callers: most members forward to a wrapped SaveSet, and this
 * class adds job queuing, cancellation events, streamed search and snapshot root visibility on
 * top. One of InitialiseSaveSet, InitialiseMigrateSaveSet or InitDummySaveSet must run first. They
 * create the SaveSet, its database repository and the SelectionCounter, which most other members
 * use directly. Backup and restore run as actions that the job scheduler queues when a concrete
 * scheduler resolves, or that run inline otherwise; flags set inside those actions widen
 * CheckForBackup and CheckForRestore to cover the running job. The Cancel methods raise events
 * whose handlers, attached during initialisation, forward to the SaveSet, and Dispose detaches
 * them again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using NLog;
using GarraLia.Business.Jobs;
using GarraLia.Communication.BackupLocal;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.DataAccess;
using Unity;
using Unity.Lifetime;

namespace GarraLia.Business
{
    public partial class ServiceSaveSet : IServiceSaveSet, ISelectionBrowser, IDisposable
    {
        /// <summary>
        /// Parent container. Each save set gets a child container built from it, and services such
        /// as the scheduler, preferences and protocol provider are resolved from it on every access
        /// rather than cached.
        /// </summary>
        private readonly IUnityContainer _container;
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Wrapped save set; null until one of the initialise methods has run.
        /// </summary>
        private SaveSet _saveSet;
        /// <summary>
        /// Local database repository for this save set, used to open snapshots for Search and
        /// GetVisibleRoots; InitDummySaveSet does not assign it.
        /// </summary>
        private ISaveSetRepository _saveSetRepository;

        /// <summary>
        /// True only while the body of a Backup action executes, so CheckForBackup reports true for
        /// that window whatever the SaveSet itself reports.
        /// </summary>
        private bool _backupRun;
        /// <summary>
        /// True only while the body of a Restore action executes, read by CheckForRestore in the
        /// same way as _backupRun.
        /// </summary>
        private bool _restoreRun;
        /// <summary>
        /// Set by CancelSearch and read by the Search loop before each match; Search resets it on
        /// entry, so a cancel issued before a search starts is discarded.
        /// </summary>
        private bool _searchCancelled;

        /// <summary>
        /// Number of matches collected before Search raises one result event to the client.
        /// </summary>
        private const int SearchBatchSize = 10;

        /// <summary>
        /// Handles selection counting, branch and group loading and application browsing; created
        /// by each initialise method.
        /// </summary>
        private SelectionCounter _selectionCounter;

        /// <summary>
        /// Filled by Unity property injection when this class is resolved; StatusUpdated raises
        /// events on it and Restore passes it to SaveSet.Restore.
        /// </summary>
        [Dependency]
        public IMessage Message { get; set; }

        public ServiceSaveSet(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The resolved instance is cast to the concrete JobScheduler class, so an implementation
        /// of another type yields null; Backup and Restore then run inline and RescheduleTask does
        /// nothing.
        /// </summary>
        private IJobScheduler JobScheduler
        {
            get { return _container.Resolve<IJobScheduler>() as JobScheduler; }
        }

        /// <summary>
        /// Writes this class's SaveSetPreferences copy, set by InitPreferences or by a caller
        /// through the setter, back into the SaveSet.
        /// </summary>
        public void SavePreferences()
        {
            _saveSet.SetPreferences(SaveSetPreferences);
        }

        #region ISaveSet Members

        public SaveSetElement SaveSetElement
        {
            get { return _saveSet.SaveSetElement; }
            set { _saveSet.SaveSetElement = value; }
        }

        public string SaveSetName
        {
            get { return _saveSet.SaveSetName; }
        }

        public long SaveSetID
        {
            get { return _saveSet.SaveSetID; }
        }

        public SaveSetStatus Status
        {
            get { return _saveSet.Status; }
            set { _saveSet.Status = value; }
        }

        public int BackupOrder
        {
            get { return _saveSet.BackupOrder; }
            set { _saveSet.BackupOrder = value; }
        }

        public void SetBackupFilters(IList<ISelectionFilter> selectionFilters)
        {
            _saveSet.SetBackupFilters(selectionFilters);
        }

        public void SetBackupSelection(IList<ISelectionItem> selectionFiles)
        {
            _saveSet.SetBackupSelection(selectionFiles);
        }

        public SaveSetInfo GetSaveSetInfo()
        {
            return _saveSet.GetSaveSetInfo();
        }

        public void SetSaveSetInfo(SaveSetInfo info)
        {
            _saveSet.SetSaveSetInfo(info);
        }

        public IList<IScheduleTask> GetScheduleTasks()
        {
            return _saveSet.GetScheduleTasks();
        }

        public void SetScheduleTasks(IList<IScheduleTask> newTasks)
        {
            // The old list is read before it is replaced, so each task from it can be marked
            // Suspended and handed to the scheduler once more; RescheduleTasks then handles the
            // tasks now stored.
            IList<IScheduleTask> oldTasks = _saveSet.GetScheduleTasks();
            _saveSet.SetScheduleTasks(newTasks);

            foreach (IScheduleTask task in oldTasks)
            {
                task.Suspended = true;
                RescheduleTask(task);
            }

            RescheduleTasks();
        }

        public void RescheduleTasks()
        {
            // Each task is read back from the SaveSet, so the scheduler sees the list as stored,
            // not the list a caller passed in.
            foreach (IScheduleTask task in GetScheduleTasks())
            {
                RescheduleTask(task);
            }
        }

        public IList<ISelectionItem> GetBackupSelections()
        {
            return _saveSet.GetBackupSelections();
        }

        public List<SnapshotElement> GetSnapshotList(string letterDrive = null)
        {
            return _saveSet.GetSnapshotList(letterDrive);
        }

        public SnapshotElement GetLastSnapshot()
        {
            return _saveSet.GetLastSnapshot();
        }

        public void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash)
        {
            _saveSet.LoadSnapshot(client, snapshotId, snapshotHash);
        }

        public bool IsSnapshotToDownload(byte[] snapshotHash)
        {
            return _saveSet.IsSnapshotToDownload(snapshotHash);
        }

        public void Reconnect()
        {
            _saveSet.Reconnect();
        }

        public IList<IReportInfo> GetBackupsInfos()
        {
            return _saveSet.GetBackupsInfos();
        }

        public IList<IReportInfo> GetRestorationsInfos()
        {
            return _saveSet.GetRestorationsInfos();
        }

        public void SetLocalStoragePath(string newPath)
        {
            _saveSet.SetLocalStoragePath(newPath);
            // The property setter also writes into the SaveSet, after SetLocalStoragePath has
            // handled the change there.
            LocalStoragePath = newPath;
        }

        public void StatusUpdated()
        {
            // Clients learn of status changes only through this event; nothing here reads the
            // status.
            Message.RaiseMessageEvent(new MessageEventArgs(MessageEventType.SaveSetStatusUpdated));
        }

        public void CleanDisconnectedFolder(string oldDisconnectedPath = null)
        {
            _saveSet.CleanDisconnectedFolder(oldDisconnectedPath);
        }

        public void DeleteSnapshot(SnapshotElement snapshot)
        {
            _saveSet.DeleteSnapshot(snapshot);
        }

        public void DeleteScheduledTask(Guid taskId)
        {
            _saveSet.DeleteScheduledTask(taskId);
        }

        public Dictionary<QuickAccessFolders, string> GetQuickAccessFolders()
        {
            // Paths come from the file system service using the stored preferences, with the
            // pro-version flag from SoftwareConfig passed along.
            return _container.Resolve<IFileSystem>().GetQuickAccessFolders(
               _container.Resolve<IPreferencesManager>(), _container.Resolve<SoftwareConfig>().IsProVersion);
        }

        /// <summary>
        /// Fills four root-visibility flags in the caller's array, replacing it with an all-true
        /// array when null, and returns a map of quick-access folders to whether each exists in the
        /// snapshot. Exchange save sets and granular group browsing show only index 1 and return an
        /// empty map without opening the snapshot; every other case opens the snapshot, so it must
        /// not be null there.
        /// </summary>
        public Dictionary<QuickAccessFolders, bool> GetVisibleRoots(ref bool[] visibleRoots, long? granularGroupId, Dictionary<QuickAccessFolders, string> quickAccessFolders, SnapshotElement snapshot, string letterDrive = null)
        {
            if (visibleRoots == null)
            {
                visibleRoots = new bool[4] { true, true, true, true };
            }
            Dictionary<QuickAccessFolders, bool> folders = new Dictionary<QuickAccessFolders, bool>();

            if (SaveSetType == SaveSetType.MsExchange || granularGroupId.HasValue)
            {
                visibleRoots[0] = false;
                visibleRoots[1] = true;
                visibleRoots[2] = false;
                visibleRoots[3] = false;
            }
            else
            {
                using (IClientItemsRepository snapdata = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive))
                {
                    // Each quick-access folder maps to true when its path resolves to a folder in
                    // the snapshot.
                    folders = quickAccessFolders.ToDictionary(folder => folder.Key, folder => snapdata.GetFolderByPath(folder.Value) != null);
                    // Index 0 is true when at least one quick-access folder was found.
                    visibleRoots[0] = folders.Any(folder => folder.Value);
                    // Index 1 is true when at least one root does not start with two backslashes;
                    // All over no roots is true, so a snapshot without roots gives false. Roots
                    // C:\ and \\server\share give true; only \\server\share gives false.
                    visibleRoots[1] = !snapdata.GetRoots().All(root => root.FullName.StartsWith("\\\\"));
                    // Index 2 is true when some root starts with two backslashes and is not
                    // exactly \\?\; roots C:\ and \\server\share give true, a lone \\?\ root gives
                    // false.
                    visibleRoots[2] = snapdata.GetRoots().Any(root => root.FullName.StartsWith("\\\\") && !root.FullName.Equals("\\\\?\\"));
                    // Index 3 is true when the snapshot holds at least one restorable group at top
                    // level, that is, with a null parent id.
                    visibleRoots[3] = snapdata.GetRestorableGroupsByParentId(null).Any();
                }
            }

            return folders;
        }
        #endregion

        #region Local stuff

        /// <summary>
        /// Copies the SaveSet's preferences into this class; skipped while no SaveSet exists.
        /// </summary>
        private void InitPreferences()
        {
            if (_saveSet == null) return;

            SaveSetPreferences = _saveSet.SaveSetPreferences;
        }

        /// <summary>
        /// Creates a fresh save set. Its existing database folder is deleted recursively, its info
        /// is stored in preferences with a version string of version.revision.build, and then the
        /// SaveSet, repository, preferences copy, stop handlers and selection counter are built in
        /// that order. Failures are logged and rethrown.
        /// </summary>
        public void InitialiseSaveSet(SaveSetElement element, string computerId, bool isBackupOffline, int backupOrder, string storagepath, SaveSetType saveSetType)
        {
            try
            {
                var saveSetPathHelper = _container.Resolve<SaveSetPathHelper>();
                
                string dbFolder = saveSetPathHelper.GetDatabaseFolderPath(element.Id);
                
                if (Directory.Exists(dbFolder))
                {
                    Directory.Delete(dbFolder, true);
                }

                _container.Resolve<IPreferencesManager>().SetSaveSetInfo(element.Id, element.Name, computerId, SoftwareInfo.SoftwareVersion + "." + SoftwareInfo.SoftwareRevision + "." + SoftwareInfo.SoftwareBuild, isBackupOffline, backupOrder, element.StorageType, storagepath, saveSetType);

                // The child container is built before _saveSetRepository is assigned below, so on
                // a first call it gets no repository registration. LocalStoragePath is kept only
                // for local storage and is empty for any other storage type.
                _saveSet = new SaveSet(CreateContainerForSaveSet(element), element.Name, element.Id)
                {
                    SaveSetElement = element,
                    SaveSetID = element.Id,
                    IsBackupOffline = isBackupOffline,
                    BackupOrder = backupOrder,
                    StorageType = element.StorageType,
                    LocalStoragePath = element.StorageType == SaveSetStorageType.Local ? storagepath : string.Empty,
                    SaveSetType = saveSetType
                };

                // The repository uses the same database folder path that was deleted above.
                _saveSetRepository = new SaveSetRepository(_container, saveSetPathHelper.GetDatabaseFolderPath(element.Id), element.Id);

                InitPreferences();

                // Attaches the handlers that turn the public stop events into SaveSet cancel
                // calls; before this point CancelBackup, CancelSynchronisation and CancelRestore
                // have no effect.
                onBackupStop += RemotingSaveSet_onBackupStop;
                onSyncStop += RemotingSaveSet_onSyncStop;
                onRestoreStop += RemotingSaveSet_onRestoreStop;
                // The counter gets the SaveSet's child container and the repository just created.
                _selectionCounter = new SelectionCounter(_saveSet.Container, _saveSetRepository, _saveSet.SaveSetElement);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot initialise Saveset");
                throw;
            }
        }


        /// <summary>
        /// Rebuilds the save set from info already stored in preferences instead of creating new
        /// info, and returns with nothing built when none exists for the id. The preferences
        /// manager is cast to its concrete class to reach the GetSaveSetInfo overload that takes a
        /// flag.
        /// </summary>
        public void InitialiseMigrateSaveSet(SaveSetElement element)
        {
            try
            {
                var saveSetinfo = ((Preferences.PreferencesManager)_container.Resolve<IPreferencesManager>()).GetSaveSetInfo(element.Id, false);

                if (saveSetinfo == null) return;

                // Unlike InitialiseSaveSet, the id, storage type and path and the other settings
                // come from the stored info, and the database folder is kept.
                _saveSet = new SaveSet(CreateContainerForSaveSet(element), element.Name, element.Id)
                {
                    SaveSetElement = element,
                    SaveSetID = Convert.ToInt64(saveSetinfo.SaveSetID),
                    IsBackupOffline = saveSetinfo.IsBackupOffline,
                    BackupOrder = saveSetinfo.BackupOrder,
                    StorageType = saveSetinfo.StorageType,
                    LocalStoragePath = saveSetinfo.LocalStoragePath,
                    SaveSetType = saveSetinfo.SaveSetType
                };
                
                _saveSetRepository = new SaveSetRepository(_container, _container.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(element.Id), element.Id);

                // The info record in the save set's database is brought up to date before it is
                // written back: the current computer id when the service config returns a
                // computer, and the running version string.
                var saveSetDatabaseInfo = _saveSet.GetSaveSetInfo();
                var computer = _container.Resolve<IServiceConfig>().GetComputer();
                string version = SoftwareInfo.SoftwareVersion + "." + SoftwareInfo.SoftwareRevision + "." + SoftwareInfo.SoftwareBuild;
                
                if (computer != null)
                {
                    saveSetDatabaseInfo.ComputerID = computer.Id;
                }

                if (saveSetDatabaseInfo.Version != null || saveSetDatabaseInfo.Version != version)
                {
                    saveSetDatabaseInfo.Version = version;
                }

                _saveSet.SetSaveSetInfo(saveSetDatabaseInfo);

                InitPreferences();

                onBackupStop += RemotingSaveSet_onBackupStop;
                onSyncStop += RemotingSaveSet_onSyncStop;
                onRestoreStop += RemotingSaveSet_onRestoreStop;

                // Same handler wiring and counter creation as InitialiseSaveSet, so both paths
                // leave the instance in the same usable state.
                _selectionCounter = new SelectionCounter(_saveSet.Container, _saveSetRepository, element);


            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot initialise Saveset");
                throw;
            }
        }

        private void RescheduleTask(IScheduleTask task)
        {
            // Does nothing when no concrete JobScheduler resolves.
            JobScheduler?.RescheduleTask(_saveSet, task);
        }

        /// <summary>
        /// The child container inherits the parent's registrations and adds instances for this save
        /// set: the repository when one exists, the shared validation helper, the protocol provider
        /// resolved at this moment, and the element.
        /// </summary>
        private IUnityContainer CreateContainerForSaveSet(SaveSetElement element)
        {
            IUnityContainer newContainer = _container.CreateChildContainer();
            if (_saveSetRepository != null)
            {
                newContainer.RegisterInstance(_saveSetRepository);
            }
            newContainer.RegisterInstance<IUserValidationHelper>(UserValidationHelper.Instance);
            newContainer.RegisterInstance<IHttpProtocolProvider>(ProtocolProvider);
            newContainer.RegisterInstance<SaveSetElement>(element);
            // The stored local cipher key is decrypted on every call, but it is used only when a
            // crypto service is created.
            string clearLocalKey = _container.Resolve<IServicePlatformFactory>().Crypto.LocalDecrypt(PreferencesManager.LocalPref.EncryptionCipherKey);
            // Id 0 is the id InitDummySaveSet uses, and it gets no crypto service; any other id
            // gets one built from the clear key and the element's config, held once per child
            // container by ContainerControlledLifetimeManager.
            if (element.Id != 0)
            {
                ICryptoService cryptoService = _container.Resolve<IServicePlatformFactory>().CreateCryptoService(clearLocalKey, element.Config);
                newContainer.RegisterInstance<ICryptoService>(cryptoService, new ContainerControlledLifetimeManager());
            }
            return newContainer;
        }

        /// <summary>
        /// Builds a placeholder SaveSet with id 0, no name and a default BackupConfig, so selection
        /// browsing can work without a real save set. It creates no repository, loads no
        /// preferences and attaches no stop handlers.
        /// </summary>
        public void InitDummySaveSet()
        {
            SaveSetElement element = new SaveSetElement
            {
                Config = new BackupConfig()
            };
            _saveSet = new SaveSet(CreateContainerForSaveSet(element), null, 0);
            _selectionCounter = new SelectionCounter(_saveSet.Container, _saveSetRepository, element);
        }

        public ISaveSet SaveSet
        {
            get { return _saveSet; }
        }

        public bool SavePermissions
        {
            // False when no SaveSet exists; reads the SaveSet's own preferences, not this class's
            // SaveSetPreferences copy.
            get { return _saveSet?.SaveSetPreferences.SavePermissions ?? false; }
        }

        public IHttpProtocolProvider ProtocolProvider
        {
            // Resolved again on each access; CreateContainerForSaveSet registers the instance
            // current at that moment.
            get { return _container.Resolve<IHttpProtocolProvider>(); }
        }

        public SaveSetStorageType StorageType
        {
            get { return _saveSet.StorageType; }
            set { _saveSet.StorageType = value; }
        }

        public string LocalStoragePath
        {
            get { return _saveSet.LocalStoragePath; }
            set { _saveSet.LocalStoragePath = value; }
        }
        public bool IsDisconnectable
        {
            // False instead of an exception before initialisation.
            get { return _saveSet?.IsDisconnectable ?? false; }
        }
        public string DisconnectedStoragePath
        {
            get { return _saveSet.DisconnectedStoragePath; }
        }
        public SaveSetType SaveSetType
        {
            get { return _saveSet.SaveSetType; }
            set { _saveSet.SaveSetType = value; }
        }
        #endregion

        #region Event Management

        public delegate void BackupStopHandler(object sender, EventArgs e);

        public delegate void RestoreStopHandler(object sender, EventArgs e);

        public delegate void SyncStopHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised by CancelBackup; the only handler shown is the one attached during
        /// initialisation.
        /// </summary>
        public event BackupStopHandler onBackupStop;

        /// <summary>
        /// Raised by CancelRestore, with the same handler arrangement as onBackupStop.
        /// </summary>
        public event RestoreStopHandler onRestoreStop;

        /// <summary>
        /// Raised by CancelSynchronisation, with the same handler arrangement as onBackupStop.
        /// </summary>
        public event SyncStopHandler onSyncStop;

        private void RemotingSaveSet_onRestoreStop(object sender, EventArgs e)
        {
            _saveSet.CancelRestore();
        }

        private void RemotingSaveSet_onBackupStop(object sender, EventArgs e)
        {
            _saveSet.CancelBackup();
        }

        private void RemotingSaveSet_onSyncStop(object sender, EventArgs e)
        {
            _saveSet.CancelSynchronisation();
        }

        #endregion

        public IList<IReportInfo> GetReportInfos()
        {
            return _saveSet.GetReportInfos();
        }

        public IEnumerable<FileFilter> GetFileFiltersForSelection()
        {
            return _saveSet.GetBackupFileFilters();
        }

        public void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters)
        {
            _saveSet.SetBackupFileFilters(fileFilters);
        }

        public void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples)
        {
            _saveSet.SetFileFiltersForPaths(filterTuples);
        }

        /// <summary>
        /// Downloads reports from the server only when none are held locally, and sorts them by
        /// BeginTime ascending before adding them. Any error is logged and not rethrown, so a
        /// failed download leaves the list empty and a later call tries again.
        /// </summary>
        public void InitialiseReports()
        {
            try
            {
                if (!GetReportInfos().Any())
                {
                    var reports = ProtocolProvider.GetReports(SaveSetID).OrderBy(r => r.BeginTime).ToList();
                    if (reports.Any())
                        _saveSet.AddReports(reports);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Reports not downloaded from server for saveset " + SaveSetName);
            }
        }

        public void CancelBackup()
        {
            // Nothing happens when no handler is attached, as before initialisation.
            onBackupStop?.Invoke(this, new EventArgs());
        }

        public void CancelRestore()
        {
            onRestoreStop?.Invoke(this, new EventArgs());
        }

        public void CancelSynchronisation()
        {
            onSyncStop?.Invoke(this, new EventArgs());
        }

        public bool CheckForSync()
        {
            // False before initialisation instead of an exception.
            return _saveSet != null && _saveSet.CheckForSync();
        }

        public void CancelSelectionCounter(string path)
        {
            _selectionCounter.CancelSelectionCounter(path);
        }

        public void CancelSelectionCounters()
        {
            _selectionCounter.CancelSelectionCounters();
        }

        public void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem, string id, IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null, string letterDrive = null)
        {
            _selectionCounter.StartCountBackupSelectionFiles(client, selectionItem, id, fileFilters, scanOptions, snapshot, letterDrive);
        }

        public IPreferencesManager PreferencesManager => _container.Resolve<IPreferencesManager>();

        public void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem, string id,
            SnapshotElement snapshot = null, string letterDrive = null)
        {
            _selectionCounter.StartCountBackupSelectionFilesForGroup(client, selectionItem, id, snapshot, letterDrive);
        }

        public bool CheckForBackup()
        {
            // Either a Backup action is running here or the SaveSet's own check reports a backup;
            // the null check lets this run before initialisation.
            return _backupRun || (_saveSet != null && _saveSet.CheckForBackup());
        }

        public bool CheckForRestore()
        {
            return _restoreRun || (_saveSet != null && _saveSet.CheckForRestore());
        }

        /// <summary>
        /// The action sets _backupRun only for the duration of SaveSet.Backup and clears it in
        /// finally, even when the backup throws. A queued action does not set the flag until the
        /// scheduler starts it.
        /// </summary>
        public void Backup(Guid taskGuid)
        {
            Action backup = () =>
            {
                _backupRun = true;
                try
                {
                    _saveSet.Backup(taskGuid, false);
                }
                finally
                {
                    _backupRun = false;
                }
            };

            if (JobScheduler != null)
            {
                JobScheduler.EnqueueAction(JobKind.Backup, taskGuid, SaveSetName, false, SaveSetID, backup);
            }
            else
            {
                // Without a concrete scheduler the backup runs on the caller's thread and blocks
                // until it ends.
                backup();
            }
        }

        public void Restore(string restorePath, RestoreOptions restoreOptions)
        {
            // Application browsing is ended before the restore is queued or run.
            _selectionCounter.EndApplicationsBrowsing();

            Action restore = () =>
            {
                _restoreRun = true;
                try
                {
                    _saveSet.Restore(Message, restorePath, restoreOptions);
                }
                finally
                {
                    _restoreRun = false;
                }
            };

            if (JobScheduler != null)
            {
                // Restores are always queued under SharedConstants.ManualTaskId, unlike backups,
                // which carry the task id they were given.
                JobScheduler.EnqueueAction(JobKind.Restore, SharedConstants.ManualTaskId, SaveSetName, false, SaveSetID, restore);
            }
            else
            {
                restore();
            }
        }

        public IList<ISelectionItem> GetSelectionsWithFilters()
        {
            return _saveSet.GetSelectionsWithFilters();
        }

        public string GetComputerId()
        {
            return _saveSet.GetComputerId();
        }

        public void SetComputerId(string computerId)
        {
            _saveSet.SetComputerId(computerId);
        }

        public void CancelSearch()
        {
            // Only sets the flag; a running Search notices it before its next match.
            _searchCancelled = true;
        }

        /// <summary>
        /// Searches the latest snapshot by name and streams matches to the client in batches of
        /// SearchBatchSize. With 23 matches, events carry 10, 10 and 3 items; if a cancel arrives
        /// after 15 matches, only the first 10 are sent and the 5 gathered are dropped. When there
        /// is no snapshot, no event is raised and cancelled comes back false.
        /// </summary>
        public void Search(string searchText, IRemotingClient client, out bool cancelled)
        {
            _searchCancelled = false;
            var snapshotInfo = GetLastSnapshot();
            if (snapshotInfo != null)
            {
                using (var snapshot = _saveSetRepository.OpenSnapshot(snapshotInfo.Hash, snapshotInfo.Id, snapshotInfo.IsDisconnected, null))
                {
                    if (snapshot != null)
                    {
                        try
                        {
                            List<SearchResultItem> searchItems = new List<SearchResultItem>();
                            foreach (var result in snapshot.GetAllSavedItemsByName(searchText))
                            {
                                if (_searchCancelled)
                                {
                                    break;
                                }

                                SearchResultItem item = new SearchResultItem(result.FullName, result.Size, result.ModificationDate, result.Id);
                                searchItems.Add(item);

                                // A full batch is sent at once, and the list is cleared and reused
                                // for the next batch.
                                if (searchItems.Count >= SearchBatchSize)
                                {
                                    SearchResultEventArgs searchResult = new SearchResultEventArgs(SaveSetName, searchItems);
                                    client.RaiseSearchResult(searchResult);
                                    searchItems.Clear();
                                }
                            }

                            // The last partial batch is sent only when the search was not
                            // cancelled.
                            if (!_searchCancelled & searchItems.Count > 0)
                            {
                                SearchResultEventArgs searchResult = new SearchResultEventArgs(SaveSetName, searchItems);
                                client.RaiseSearchResult(searchResult);
                            }
                        }
                        finally
                        {
                            // The session is closed in finally, even when enumeration or a client
                            // call throws, before the using block disposes the snapshot.
                            snapshot.CloseSession();
                        }
                    }
                }
            }
            // Reports the flag as it stands now, so a cancel that arrives after the loop has ended
            // also reports true.
            cancelled = _searchCancelled;
        }

        public DateTime? GetNextBackupFireUTCTime()
        {
            // The scheduler's nullable result stays null or is unwrapped to its UtcDateTime.
            var result = JobScheduler.GetNextBackupFireUTCTime(this);
            if (result == null)
            {
                return null;
            }

            return result.Value.UtcDateTime;
        }

        /// <summary>
        /// Working copy of the preferences, filled by InitPreferences and written back by
        /// SavePreferences.
        /// </summary>
        public ISaveSetPreferences SaveSetPreferences { get; set; }

        public bool IsBackupOffline
        {
            get { return _saveSet.IsBackupOffline; }
        }

        public void CancelDownloadReport()
        {
            _saveSet.CancelDownloadReport();
        }

        public bool IsLocalDriveConnected(string localStoragePath)
        {
            return _container.Resolve<BackupLocalHelper>().IsLocalDriveConnected(localStoragePath);
        }

        public DateTime? GetNextFireTimeUTC(IScheduleTask task, DateTime after)
        {
            // Same unwrapping as GetNextBackupFireUTCTime, for one task and the first firing after
            // the given time.
            var result = JobScheduler.GetNextFireTimeUTC(this, task, after);

            if (result == null)
            {
                return null;
            }

            return result.Value.UtcDateTime;
        }

        /// <summary>
        /// The server is renamed first, so if that call throws the local name and stored info stay
        /// unchanged. After it succeeds, both the in-memory name and the stored info record are
        /// updated.
        /// </summary>
        public void RenameSaveSet(string newName)
        {
            ProtocolProvider.RenameSaveSet(SaveSetID, newName);
            _saveSet.SaveSetName = newName;
            var info = _saveSet.GetSaveSetInfo();
            info.SaveSetName = newName;
            _saveSet.SetSaveSetInfo(info);
        }

        public void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IList<FileFilter> fileFilters)
        {
            _saveSet.AnalyzeSelection(selections, client, fileFilters);
        }
        
        public void DisposeDiskAnalyzer()
        {
            _saveSet.DisposeDiskAnalyzer();
        }

        public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            return _saveSet.GetFilesAnalysisResult(filters, sortProperty, sortDirection);
        }

        public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            return _saveSet.GetFoldersAnalysisResult(filters, sortProperty, sortDirection);
        }

        public IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter)
        {
            return _saveSet.GetVirtualMachinesAnalysisResult(filter);
        }

        public void EndApplicationsBrowsing()
        {
            _selectionCounter.EndApplicationsBrowsing();
        }

        public void CancelSelectionAnalysis()
        {
            _saveSet.CancelSelectionAnalysis();
        }

        public long StartLoadingBranch(string path, ScanOptions scanOptions, IEnumerable<FileFilter> fileFilters = null, SnapshotElement snapshot = null, string letterDrive = null)
        {
            // The current LocalStoragePath is passed along, so this needs an initialised SaveSet.
            // The returned token is what GetNextBranchItems and StopLoadingBranch take.
            return _selectionCounter.StartLoadingBranch(path, scanOptions, fileFilters, snapshot, letterDrive, LocalStoragePath);
        }

        public List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout)
        {
            // Polls the next items for a token from StartLoadingBranch, waiting up to the timeout
            // that SelectionCounter applies.
            return _selectionCounter.GetNextBranchItems(branchToken, timeout);
        }

        public void StopLoadingBranch(long branchToken)
        {
            _selectionCounter.StopLoadingBranch(branchToken);
        }

        public long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null)
        {
            // Returns a token for GetNextGroupItems, GetGroupFileItems and StopLoadingGroup, as
            // branch loading does for files.
            return _selectionCounter.StartLoadingGroup(path, snapshot, letterDrive);
        }

        public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
        {
            return _selectionCounter.GetNextGroupItems(branchToken, timeout);
        }

        public List<FileItem> GetGroupFileItems(long branchToken, int timeout)
        {
            return _selectionCounter.GetGroupFileItems(branchToken, timeout);
        }

        public void StopLoadingGroup(long groupToken)
        {
            _selectionCounter.StopLoadingGroup(groupToken);
        }

        public FileSystemState GetFileSystemState(string path, FileAttributeType type, IList<FileFilter> fileFilters)
        {
            return _saveSet.GetFileSystemState(path, type, fileFilters);
        }

        public List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive)
        {
            return _selectionCounter.GetRestorableVirtualMachine(snapshot, letterDrive);
        }

        public void ResetSelectionManager(bool isBackupMode)
        {
            // Ends application browsing before the SaveSet's selection manager is reset, as
            // Restore does before it starts.
            _selectionCounter.EndApplicationsBrowsing();
            _saveSet.ResetSelectionManager(isBackupMode);
        }

        public void SaveSelectionManager()
        {
            _saveSet.SaveSelectionManager();
        }

        public SelectionItemState ToggleSelectionState(string selectionPath, FileAttributeType type)
        {
            return _saveSet.ToggleSelectionState(selectionPath, type);
        }

        public SelectionItemState GetSelectionState(string selectionPath, FileAttributeType type)
        {
            return _saveSet.GetSelectionState(selectionPath, type);
        }

        public IList<ISelectionItem> GetSelectionItems()
        {
            return _saveSet.GetSelectionItems();
        }

        public void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections)
        {
            _saveSet.SetSelectionItems(isBackupMode, selections);
        }

        public IList<FileItem> GetExcludedItems()
        {
            return _saveSet.GetExcludedItems();
        }

        public IList<GroupItem> GetExcludedGroups()
        {
            return _saveSet.GetExcludedGroups();
        }

        public IList<FileItem> GetNotSavedItems(SnapshotElement snapshot)
        {
            return _saveSet.GetNotSavedItems(snapshot);
        }

        public IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot)
        {
            return _saveSet.GetNotSavedGroups(snapshot);
        }

        /// <summary>
        /// Detaches the stop handlers and stops the counters and the disk analyzer; the
        /// null-conditionals let an instance that was never initialised be disposed.
        /// </summary>
        public void Dispose()
        {
            onBackupStop -= RemotingSaveSet_onBackupStop;
            onSyncStop -= RemotingSaveSet_onSyncStop;
            onRestoreStop -= RemotingSaveSet_onRestoreStop;
            _selectionCounter?.CancelSelectionCounters();
            _saveSet?.DisposeDiskAnalyzer();
        }
    }
}
