/*
 * Represents one backup set, keyed by SaveSetID, on the service side. It keeps that set's
 * preferences, selection, filters and schedule through collaborators resolved from the Unity
 * container, and it runs backup, restoration and disconnected synchronisation through process
 * objects. It also answers queries about snapshots, reports and selection analysis. Backup,
 * Restore and Sync reset a shared manual-reset event on entry and set it again in their finally
 * blocks. They fill a process field only while they run, and the Check*, Cancel*, Reconnect and
 * CurrentProcess members read that field. Snapshot databases are stored in the set's database
 * folder under names built from SnapshotFileName. CleanSnapshotFiles keeps only those whose hash
 * matches a last hash recorded for a task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using GarraLia.Business.Process;
using GarraLia.DataAccess.DiskAnalyzer;
using GarraLia.Localization;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.Utils.Extensions.Collections;
using Unity;
using NLog;

namespace GarraLia.Business
{
    public class SaveSet : ISaveSet
    {
        /// <summary>
        /// Starts signalled, so WaitTransferEnd returns true at once when nothing is running.
        /// Backup, Restore and Sync reset it on entry and set it in their finally blocks, so a
        /// waiter blocks only while one of those runs.
        /// </summary>
        private ManualResetEvent _isIdleEvent = new ManualResetEvent(true);

        private NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Repository over this set's database folder, fixed by the constructor. Report reads and
        /// writes, snapshot file lookups and snapshot opening all go through it.
        /// </summary>
        private readonly ISaveSetRepository _saveSetRepository;
        /// <summary>
        /// Stays null until CheckDisconnectedRepository first finds a disconnectable set with a
        /// synchronisation state other than None. It is then built once over the disconnected
        /// database folder and reused by the report getters.
        /// </summary>
        private ISaveSetRepository _disconnectedSaveSetRepository;
        private readonly IUnityContainer _container;
        /// <summary>
        /// Cache behind SaveSetPreferences. It is filled on first read and replaced only by
        /// SetPreferences, so stored changes made elsewhere are not reread by this instance.
        /// </summary>
        private ISaveSetPreferences _preferences;

        // Process object for backup
        private BackupProcess _backupProcess;

        // Process object for restoration
        private RestorationProcess _restoreProcess;

        // Process object for disconnected synchronisation
        private SynchroniseProcess _syncProcess;

        /// <summary>
        /// Holds the analyser from the most recent Analyze call. The result getters return empty
        /// lists while it is null, for example before any analysis or after DisposeDiskAnalyzer.
        /// </summary>
        IDiskAnalyser _diskAnalyzer;

        /// <summary>
        /// Composite format with one slot. LoadSnapshot fills it with the hash string, so hash
        /// "ab12" gives "Snapshot.ab12.db". CheckSnapshotHash fills it with a snapshot id for its
        /// temp file name. GetSnapshotHashFromPath reads the slot back as the text after the last
        /// dot.
        /// </summary>
        public const string SnapshotFileName = "Snapshot.{0}.db";

        public SelectionManager SelectionManager { get; private set; }

        /// <summary>
        /// This and the next three properties resolve from the container on every access and cache
        /// nothing, so each call in a method body may perform a fresh resolution.
        /// </summary>
        public IServiceConfig ServiceConfig => _container.Resolve<IServiceConfig>();

        private IPreferencesManager PreferencesManager => _container.Resolve<IPreferencesManager>();

        private IHttpProtocolProvider HttpProtocolProvider => _container.Resolve<IHttpProtocolProvider>();

        private IMessage Message => _container.Resolve<IMessage>();

        public IUnityContainer Container => _container;

        public string SaveSetName { get; internal set; }

        public SaveSetStatus Status { get; set; }

        public long SaveSetID { get; set; }

        public int BackupOrder { get; set; }

        public SaveSetStorageType StorageType { get; set; }

        public string LocalStoragePath { get; set; }

        public SaveSetType SaveSetType { get; set; }

        /// <summary>
        /// Goes through SaveSetPreferences, so the first check of this flag loads the set's
        /// preferences from the preferences manager.
        /// </summary>
        public bool IsDisconnectable => SaveSetPreferences.IsDisconnectable;

        /// <summary>
        /// Layout is root, then "Disconnected", then the set id. For root "D:\Store" and id 42 this
        /// gives "D:\Store\Disconnected\42". CleanDisconnectedFolder rebuilds the same layout when
        /// it is given an older root.
        /// </summary>
        public string DisconnectedStoragePath
        {
            get
            {
                if (!string.IsNullOrEmpty(PreferencesManager.ServerPref.DisconnectedStorageRoot))
                {
                    return Path.Combine(PreferencesManager.ServerPref.DisconnectedStorageRoot, "Disconnected", $"{SaveSetID}");
                }
                else
                {
                    // With no disconnected root configured, the path is empty. GetSnapshotList
                    // would then look for "data.bin" relative to the working directory if the set
                    // is in a synchronisation state.
                    return "";
                }
            }
        }

        public bool IsBackupOffline { get; set; }

        public ISaveSetPreferences SaveSetPreferences
        {
            get
            {
                // Lazy load on first read only. Later reads return the cached object even if the
                // stored preferences change.
                if (_preferences == null)
                {
                    _preferences = PreferencesManager.LoadSaveSetPreferences(SaveSetID);
                }

                return _preferences;
            }
        }

        /// <summary>
        /// Process object for the current operation (null if no current operation)
        /// </summary>
        public IProcessControl CurrentProcess => (IProcessControl)_backupProcess ?? (IProcessControl)_restoreProcess ?? _syncProcess;

        public SaveSetElement SaveSetElement { get; set; }

        /// <summary>
        /// Read through ServiceConfig on every access. CheckLicence uses it for the subscription
        /// end date.
        /// </summary>
        public IUserInfo UserInfo => ServiceConfig.UserInfo;


        /// <summary>
        /// Create a new Saveset
        /// </summary>
        /// <param name="container">Unity Container </param>
        /// <param name="setName">Saveset's name </param>
        /// <param name="setId">Saveset's id </param>
        public SaveSet(IUnityContainer container, string setName, long setId)
        {
            // The id and name are set before the repository branch, because the fallback
            // repository path is computed from SaveSetID.
            _container = container;
            SaveSetID = setId;
            SaveSetName = setName;
            // An ISaveSetRepository already registered in the container is reused. Otherwise one
            // is built over this set's database folder and registered by interface type, so later
            // constructions with the same container take the reuse branch.
            if (_container.IsRegistered<ISaveSetRepository>())
            {
                _saveSetRepository = _container.Resolve<ISaveSetRepository>();
            }
            else
            {
                _saveSetRepository = new GarraLia.DataAccess.SaveSetRepository(container, container.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(SaveSetID), SaveSetID);
                _container.RegisterInstance(_saveSetRepository);
            }
            // New instances always start IDLE with Local storage, whatever the stored info says.
            // Callers that need other values assign the public setters afterwards.
            Status = SaveSetStatus.IDLE;
            StorageType = SaveSetStorageType.Local;
        }

        #region Save Config

        /// <summary>
        /// Set backup filters
        /// </summary>
        /// <param name="selectionFilters"></param>
        public void SetBackupFilters(IList<ISelectionFilter> selectionFilters)
        {
            // A null list is ignored and leaves the stored filters as they were. An empty list is
            // passed on to the preferences manager.
            if (selectionFilters == null)
            {
                return;
            }
            PreferencesManager.SaveBackupFilters(SaveSetID, selectionFilters);
        }

        /// <summary>
        /// Set backup selection
        /// </summary>
        /// <param name="selectionFiles"></param>
        public void SetBackupSelection(IList<ISelectionItem> selectionFiles)
        {
            // Same null rule as SetBackupFilters: null leaves the stored selection unchanged,
            // while an empty list is forwarded.
            if (selectionFiles == null)
            {
                return;
            }
            PreferencesManager.SaveBackupSelection(SaveSetID, selectionFiles);
        }

        /// <summary>
        /// Save new Saveset Preferences
        /// </summary>
        /// <param name="preferences">SaveSetsPreferences object </param>
        public void SetPreferences(ISaveSetPreferences preferences)
        {
            // The cache is replaced before persisting. If SetSaveSetPreferences throws, this
            // instance still serves the new object from SaveSetPreferences.
            _preferences = preferences;
            PreferencesManager.SetSaveSetPreferences(preferences, SaveSetID);
        }

        #endregion

        #region Backup & Restoration

        /// <summary>
        /// Returns false in one case only: a non-pro build with licence checking enabled whose
        /// subscription ended more than 30 whole days ago. Any exception while checking is logged
        /// and treated as a valid licence.
        /// </summary>
        public bool CheckLicence()
        {
            try
            {
                var sw = _container.Resolve<SoftwareConfig>();
                if (sw.IsProVersion || !sw.CheckLicence)
                {
                    return true;
                }

                var endDate = UserInfo.SubscriptionEndDate;
                // TimeSpan.Days truncates toward zero. An end date 45 days ago gives -45, and -45
                // + 30 = -15 < 0, so the result is false. An end date 30.5 days ago gives -30, and
                // -30 + 30 = 0, so the result is still true.
                var remainDate = endDate.Subtract(DateTime.Now);
                if (remainDate.Days + 30 < 0)
                {
                    // expired means out of date for over 30 days
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to check licence ");
            }
            return true;
        }

        /// <summary>
        /// Execute backup
        /// </summary>
        public void Backup(Guid taskId, bool isScheduled)
        {
            try
            {
                // From here until the finally block, WaitTransferEnd callers block. The finally
                // block sets the event again even when the run throws.
                _isIdleEvent.Reset();

                // A disconnectable set with pending synchronisation state is synchronised before
                // the backup. The sync process is created before the licence check, so it exists
                // briefly even when the licence fails.
                if (IsDisconnectable && SynchronizationState != SynchronizationState.None)
                {
                    _syncProcess = new SynchroniseProcess(_container, this, Message, taskId, isScheduled);
                    if (CheckLicence())
                    {
                        // Synchronise data first
                        _syncProcess.Synchronise(HttpProtocolProvider);
                    }
                    // Cleared before the backup process is created, so CurrentProcess, Reconnect
                    // and CheckForSync refer to the backup and not the finished sync.
                    _syncProcess = null;
                }

                // The licence is checked again here independently of the sync step. A failed check
                // skips the backup and raises the warning in the else branch.
                _backupProcess = new BackupProcess(_container, this, Message, ServiceConfig.GetFileGroups(), taskId, isScheduled);
                if (CheckLicence())
                {
                    _backupProcess.Backup(HttpProtocolProvider);

                    // The second attempt runs only for disconnectable sets whose first result was
                    // one of the two communication errors. Its own result is not inspected again.
                    if (IsDisconnectable)
                    {
                        if (_backupProcess.GetBackupResult == ReportResult.CommunicationError
                            || _backupProcess.GetBackupResult == ReportResult.CommunicationLostError)
                        {
                            // if connection lost during disconnected backup, continue in disconnected mode
                            _backupProcess = new BackupProcess(_container, this, Message, ServiceConfig.GetFileGroups(), taskId, isScheduled);
                            _backupProcess.Backup(HttpProtocolProvider);
                        }
                    }
                }
                else
                {
                    // The run ends at the licence check; the connected clients are told why.
                    _logger.Warn("Backup not started: " + LocalizedStrings.Instance.licence_reason_finished);
                    Message.RaiseMessageEvent(new MessageEventArgs { Message = LocalizedStrings.Instance.licence_reason_finished, Title = LocalizedStrings.Instance.saveSet_saveError, MessageType = MessageEventType.WARNING });
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error during backup");
                // Only manual runs push the exception text to connected clients. Scheduled runs
                // that throw are only logged.
                if (taskId == SharedConstants.ManualTaskId)
                {
                    MessageEventArgs arg = new MessageEventArgs
                    {
                        Message = ex.Message,
                        Title = LocalizedStrings.Instance.saveSet_saveError,
                        MessageType = MessageEventType.WARNING
                    };
                    Message.RaiseMessageEvent(arg);
                }
            }
            finally
            {
                // Both fields are cleared unconditionally, so after any exit CheckForBackup and
                // CheckForSync return false, and Cancel and Reconnect become no-ops.
                _syncProcess = null;
                _backupProcess = null;
                _isIdleEvent.Set();
            }
        }

        /// <summary>
        /// Execute restoration
        /// </summary>
        public void Restore(IMessage client, string restorePath, RestoreOptions restoreOptions)
        {
            try
            {
                _isIdleEvent.Reset();

                // IsDiagnostics is true only when the set's name equals that fixed literal.
                // IsRestoreSelection is taken from the IsNullOrEmpty check on
                // restoreOptions.ItemIds.
                var parameters = new RestoreParameters(restoreOptions)
                {
                    TempFolder = PreferencesManager.ServerPref.TempFolder,
                    IsDiagnostics = (SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}"),
                    RestorePath = restorePath,
                    IsRestoreSelection = restoreOptions.ItemIds.IsNullOrEmpty()
                };

                // Instanciate a restoration object
                _restoreProcess = new RestorationProcess(Container, client, parameters, LocalStoragePath, this, restoreOptions.DriveLetter);

                // Unlike Backup, failures are reported to the caller-supplied client rather than
                // the container's IMessage, always with ERROR severity.
                _restoreProcess.Restore(restoreOptions);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error during restauration");

                MessageEventArgs messageEventArgs = new MessageEventArgs
                {
                    Message = ex.Message,
                    Title = LocalizedStrings.Instance.saveSet_restoreError,
                    MessageType = MessageEventType.ERROR
                };
                client.RaiseMessageEvent(messageEventArgs);
            }
            finally
            {
                // Cleared even on failure, so CheckForRestore and CancelRestore see no running
                // restoration once this method returns.
                _restoreProcess = null;
                _isIdleEvent.Set();
            }
        }

        /// <summary>
        /// This and the next two checks are true only between the creation of the corresponding
        /// process and the end of the method that created it.
        /// </summary>
        public bool CheckForBackup()
        {
            return _backupProcess != null;
        }

        public bool CheckForRestore()
        {
            return _restoreProcess != null;
        }

        public bool CheckForSync()
        {
            return _syncProcess != null;
        }

        #endregion

        #region User Content

        /// <summary>
        /// Returns an empty string, not null, when no SaveSetInfo is stored for this id.
        /// </summary>
        public string GetComputerId()
        {
            var info = PreferencesManager.GetSaveSetInfo(SaveSetID);
            if (info != null)
            {
                return info.ComputerID;
            }
            return string.Empty;
        }

        /// <summary>
        /// With no stored SaveSetInfo the call does nothing, so the computer id is not saved in
        /// that case.
        /// </summary>
        public void SetComputerId(string computerId)
        {
            var info = PreferencesManager.GetSaveSetInfo(SaveSetID);
            if (info != null)
            {
                info.ComputerID = computerId;
                PreferencesManager.SetSaveSetInfo(info);
            }
        }

        /// <summary>
        /// Starts from the stored selection without unchecked items. Each filter that has a path is
        /// then attached to the first remaining item whose ItemPath is exactly equal (ordinal,
        /// case-sensitive). Filters with an empty path, or a path matching no kept item, are left
        /// out of the result.
        /// </summary>
        public IList<ISelectionItem> GetSelectionsWithFilters()
        {
            var result = GetBackupSelections().ToList();
            result.RemoveAll(selectionItem => selectionItem.State == SelectionItemState.Unchecked);

            var fileFilters = GetBackupFileFilters();
            foreach (var fileFilter in fileFilters)
            {
                if (string.IsNullOrEmpty(fileFilter.ItemPath))
                {
                    continue;
                }

                // Example: items "C:\Docs" and "C:\Pics" and filters scoped to "C:\Docs", "" and
                // "C:\Music". Only "C:\Docs" gains a filter, and its Filters list is created first
                // if it was null.
                var item = result.FirstOrDefault(s => s.ItemPath == fileFilter.ItemPath);
                if (item != null)
                {
                    if (item.Filters == null)
                    {
                        item.Filters = new List<FileFilter>();
                    }
                    item.Filters.Add(fileFilter);
                }
            }

            return result;
        }

        public IList<ISelectionItem> GetBackupSelections()
        {
            return PreferencesManager.GetBackupSelectionItems(SaveSetID).ToList();
        }

        public IEnumerable<ISelectionFilter> GetBackupFilters()
        {
            return PreferencesManager.GetBackupFilters(SaveSetID);
        }

        public IEnumerable<FileFilter> GetBackupFileFilters()
        {
            // The `as` cast requires the container's IPreferencesManager to be the concrete
            // Preferences.PreferencesManager. Each stored filter is turned into a FileFilter by
            // FileFilter.Parse, and the list is materialised at once.
            return ((PreferencesManager as Preferences.PreferencesManager).GetBackupFilters(SaveSetID))
                .Select(sf => FileFilter.Parse(sf)).ToList();
        }

        public void DeleteAllSelectionItems()
        {
            PreferencesManager.DeleteAllSelectionItems(SaveSetID);
        }

        public void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters)
        {
            // Stores the filters without an ItemPath, so they count as set-wide filters and are
            // skipped by GetSelectionsWithFilters. SetFileFiltersForPaths is the path-scoped
            // counterpart.
            var filters = fileFilters.Select(f => new SelectionFilter
            {
                Filter = f.ToString()
            }).ToList<ISelectionFilter>();

            PreferencesManager.SaveBackupFilters(SaveSetID, filters);
        }

        public void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples)
        {
            // Each tuple keeps its ItemPath, which lets GetSelectionsWithFilters later attach the
            // filter to the selection item with the same path.
            var filters = filterTuples.Select(s => new SelectionFilter
            {
                Filter = s.Filter.ToString(),
                ItemPath = s.ItemPath
            }).ToList<ISelectionFilter>();

            PreferencesManager.SaveBackupFilters(SaveSetID, filters);
        }

        public SaveSetInfo GetSaveSetInfo()
        {
            return PreferencesManager.GetSaveSetInfo(SaveSetID);
        }

        /// <summary>
        /// Persists the info, then mirrors its IsBackupOffline into the in-memory flag so both
        /// agree after the call.
        /// </summary>
        public void SetSaveSetInfo(SaveSetInfo info)
        {
            PreferencesManager.SetSaveSetInfo(info);
            IsBackupOffline = info.IsBackupOffline;
        }

        /// <summary>
        /// The in-memory flag is set before the preferences write, so it already holds the new
        /// value if the write throws.
        /// </summary>
        public void SetIsBackupOffline(bool value)
        {
            IsBackupOffline = value;
            PreferencesManager.SetIsBackupOffline(SaveSetID, value);
        }

        #endregion

        #region Communication methods


        /// <summary>
        /// Cancel the current backup
        /// </summary>
        public void CancelBackup()
        {
            // The null-conditional makes this a no-op when no backup is running. cancelledByUser
            // is always true from here, as in the other two cancel methods.
            _backupProcess?.Cancel(cancelledByUser: true);
        }

        /// <summary>
        /// Cancel the current restoration
        /// </summary>
        public void CancelRestore()
        {
            _restoreProcess?.Cancel(cancelledByUser: true);
        }

        /// <summary>
        /// Cancel the current synchronisation
        /// </summary>
        public void CancelSynchronisation()
        {
            _syncProcess?.Cancel(cancelledByUser: true);
        }

        /// <summary>
        /// ServiceCommon progress reconnection
        /// </summary>
        public void Reconnect()
        {
            // Flags at most one process, checking backup, then restoration, then synchronisation.
            // Backup clears the sync field before creating its backup process, so during a backup
            // the sync branch is not reached.
            if (_backupProcess != null)
            {
                _backupProcess.ShouldReconnect = true;
                return;
            }
            if (_restoreProcess != null)
            {
                _restoreProcess.ShouldReconnect = true;
                return;
            }
            if (_syncProcess != null)
            {
                _syncProcess.ShouldReconnect = true;
                return;
            }
        }

        /// <summary>
        /// Wait end of transfer if the process thread is busy during specified timeout
        /// </summary>
        /// <param name="timeout">in millisecond</param>
        /// <returns></returns>
        public bool WaitTransferEnd(int timeout)
        {
            // wait signal for a period of time. If the time is exeeded the method will returns false.
            return _isIdleEvent.WaitOne(timeout);
        }

        #endregion
        #region Schedule

        /// <summary>
        /// List of scheduled task
        /// </summary>
        /// <returns></returns>
        public IList<IScheduleTask> GetScheduleTasks()
        {
            return PreferencesManager.GetScheduleTasks(SaveSetID);
        }

        /// <summary>
        /// Update schedule tasks list
        /// </summary>
        /// <param name="tasksList"></param>
        public void SetScheduleTasks(IList<IScheduleTask> tasksList)
        {
            //delete snapshot first if needed
            var tasksToDelete = GetScheduleTasks().Where(task => tasksList.All(t => t.Id != task.Id)).ToList();
            // Tasks stored now but absent by Id from the new list are deleted on the server first.
            // Stored {A,B,C} and new {B,D} delete A and C. The returned storage figures refresh
            // SaveSetElement, which must be set whenever such a deletion happens.
            if (tasksToDelete.Any())
            {
                var storageInfo = HttpProtocolProvider.DeleteScheduledTask(SaveSetID, tasksToDelete.Select(task => task.Id).ToList());
                SaveSetElement.TotalSize = storageInfo.StorageUsed;
                SaveSetElement.FileCount = storageInfo.BackupFileCount;
            }

            // The local lists are saved only after the server deletion, so an exception from the
            // server call leaves the stored schedule unchanged.
            PreferencesManager.SetScheduleTasks(SaveSetID, tasksList);
            ServiceConfig.SaveScheduleTasks(SaveSetID, tasksList.Select(task => task.Id).ToList());
        }

        #endregion

        #region Analysis

        public void AddReports(IEnumerable<IReportInfo> reports)
        {
            // Replaces the whole report table in one transaction: delete everything, insert each
            // report, then commit. An empty sequence leaves the table empty, and an exception from
            // Create prevents Commit from being reached.
            using (IReportInfoRepository repository = _saveSetRepository.GetReportInfoRepository())
            using (var transaction = repository.CreateDbTransaction())
            {
                repository.DeleteAllReports(transaction.Transaction);
                foreach (var report in reports)
                {
                    repository.Create(report, transaction.Transaction);
                }
                transaction.Commit();
            }
        }

        #endregion
        #region Selection analysis

        public void CancelDownloadReport()
        {
        }

        /// <summary>
        /// After this, the Get*AnalysisResult methods return empty lists until Analyze creates a
        /// new analyser.
        /// </summary>
        public void DisposeDiskAnalyzer()
        {
            if (_diskAnalyzer != null)
            {
                _diskAnalyzer.Dispose();
                _diskAnalyzer = null;
            }
        }

        // Analyze in background
        public void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IList<FileFilter> fileFilters)
        {
            // The bool given to the completion event is Analyze's cancelled flag. If the analysis
            // throws, false is sent with Error set, so clients always get exactly one completion
            // event.
            try
            {
                var result = Analyze(selections, fileFilters);

                client.RaiseSelectionAnalysisComplete(new SelectionAnalysisCompleteEventArgs(result));
            }
            catch (Exception ex)
            {
                client.RaiseSelectionAnalysisComplete(new SelectionAnalysisCompleteEventArgs(false) { Error = ex });
            }
        }

        private bool Analyze(IList<ISelectionItem> selections, IList<FileFilter> fileFilters)
        {
            // Connections of the previous analyser are closed before it is replaced by the new
            // instance below.
            _diskAnalyzer?.CloseAllConnections();

            // Scan database name per set, for example "folderscan_42" for id 42.
            string databaseName = "folderscan_" + SaveSetID;
            _diskAnalyzer = CreateDiskAnlyser(databaseName, ServiceConfig, selections);

            bool cancelled;
            _diskAnalyzer.AnalyseSelection(fileFilters, out cancelled);

            try
            {
                // The analysis date is reported only for runs that were not cancelled and only for
                // non-zero ids. Any failure here is swallowed, so a server error does not change
                // the returned flag.
                if (!cancelled && SaveSetID != 0)
                {
                    // update lastAnalysisDate
                    HttpProtocolProvider.SetLastAnalysisDate(SaveSetID, DateTime.Now);
                }
            }
            catch (Exception)
            {
            }

            // True means the analysis was cancelled. The foreground AnalyzeSelection discards this
            // flag and queries the analyser anyway.
            return cancelled;
        }

        public IDiskAnalyser CreateDiskAnlyser(string databaseName, IServiceConfig serviceConfig, IList<ISelectionItem> selections)
        {
            return new DiskAnalyser(Container, databaseName, serviceConfig, selections);
        }

        // Analyze in foreground
        public IDictionary<SelectionAnalysisCounterType, long> AnalyzeSelection(IList<ISelectionItem> selections, IList<FileFilter> selectionFilters, IList<FileFilter> analysisFilters)
        {
            // analyze the selection
            Analyze(selections, selectionFilters);

            // return the results
            var results = new Dictionary<SelectionAnalysisCounterType, long>
            {
                {SelectionAnalysisCounterType.FilesSize,                _diskAnalyzer.GetFilesAnalysisCount(analysisFilters.Where(f => f.Criteria == "Size").ToArray())},
                {SelectionAnalysisCounterType.FilesPathTooLong,         _diskAnalyzer.GetFilesAnalysisCount(analysisFilters.Where(f => f.Criteria == "IsPathTooLong").ToArray())},
                {SelectionAnalysisCounterType.FilesMultimedia,          _diskAnalyzer.GetFilesAnalysisCount(analysisFilters.Where(f => f.Criteria == "Type" && (f.Operand == "img" || f.Operand == "vid")).ToArray())},
                {SelectionAnalysisCounterType.FilesMusic,               _diskAnalyzer.GetFilesAnalysisCount(analysisFilters.Where(f => f.Criteria == "Type" && f.Operand == "mus").ToArray())},
                {SelectionAnalysisCounterType.FoldersAccessDenied,      _diskAnalyzer.GetFoldersAnalysisCount(analysisFilters.Where(f => f.Criteria == "IsAccessDenied").ToArray())},
                {SelectionAnalysisCounterType.FilesAccessDenied,        _diskAnalyzer.GetFilesAnalysisCount(analysisFilters.Where(f => f.Criteria == "IsAccessDenied").ToArray())},
                {SelectionAnalysisCounterType.FilesSystem,              _diskAnalyzer.GetFilesAnalysisCount(analysisFilters.Where(f => f.Criteria == "IsSystem").ToArray())},
                {SelectionAnalysisCounterType.FilesTotalCount,          _diskAnalyzer.GetFoldersFilesCount()}
            };
            // Each counter above asks the analyser with the subset of analysisFilters whose
            // Criteria (and, for types, Operand) matches. FilesMultimedia uses Type filters with
            // operand "img" or "vid", and FoldersAccessDenied counts folders while
            // FilesAccessDenied counts files. Only FilesTotalCount ignores analysisFilters.
            return results;
        }

        /// <summary>
        /// Return result.
        /// </summary>
        public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            // Falls back to an empty list when no analyser exists. The folder and virtual-machine
            // getters below follow the same rule.
            if (_diskAnalyzer != null)
            {
                return _diskAnalyzer.GetFilesAnalysisResult(filters, sortProperty, sortDirection);
            }
            IList<AnalysisResultFileItem> list = new List<AnalysisResultFileItem>();
            return list;
        }

        /// <summary>
        /// Get List of AnalysisResultItem result.
        /// </summary>
        /// <returns>List<AnalysisResultItem></returns>			
        public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            if (_diskAnalyzer != null)
            {
                return _diskAnalyzer.GetFoldersAnalysisResult(filters, sortProperty, sortDirection);
            }
            IList<AnalysisResultFolderItem> list = new List<AnalysisResultFolderItem>();
            return list;
        }

        /// <summary>
        /// Get List of AnalysisResultItem result.
        /// </summary>
        /// <returns>List<AnalysisResultItem></returns>			
        public IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter)
        {
            if (_diskAnalyzer != null)
            {
                return _diskAnalyzer.GetVirtualMachineAnalysisResult(filter);
            }
            IList<AnalysisResultVirtualMachineItem> list = new List<AnalysisResultVirtualMachineItem>();
            return list;
        }

        /// <summary>
        /// Abort the analysis
        /// </summary>
        public void CancelSelectionAnalysis()
        {
            _diskAnalyzer?.Cancel();
        }

        #endregion

        #region SaveSet path management

        /// <summary>
        /// Get snapshot list from distant ElreLinvider sorted by creation date
        /// </summary>
        /// <returns>a sorted snapshot List </returns>
        public List<SnapshotElement> GetSnapshotList(string letterDrive = null)
        {
            // An empty list here is the fallback if the server call fails while a synchronisation
            // state is set.
            var result = new List<SnapshotElement>();

            try
            {
                // Server snapshots are sorted newest first. GetLastSnapshot and
                // CleanSnapshotFiles' callers depend on that order when they take the first
                // element.
                result = HttpProtocolProvider.GetSnapshotsList(SaveSetID).OrderByDescending(p => p.CreationDate).ToList();
            }
            catch (CommunicationLostException)
            {
                // if has been disconnected communication backup but this communication problem happen only on local storage backup
                if (ServiceConfig.GetSynchronizationState(SaveSetID) == SynchronizationState.None)
                {
                    throw;
                }
            }

            // With a drive letter, only snapshots whose archive exists offline are returned. Id 7
            // needs "snapshot\snapshot_7.zip" under the offline set directory. This branch returns
            // early and does not merge disconnected snapshots.
            if (!string.IsNullOrEmpty(letterDrive))
            {
                // We are in disconnectedmode, we need to see if the local backup destination is connected
                var fileSystem = _container.Resolve<IFileSystem>();
                return result.Where(s => fileSystem.File.Exists(false, Path.Combine(
                                    _container.Resolve<BackupOfflineHelper>().GetRestoreOfflineSaveSetDirectory(letterDrive, SaveSetID),
                                    Path.Combine("snapshot", $"snapshot_{s.Id}.zip")))).ToList();
            }
            // In a synchronisation state, snapshots recorded in the disconnected "data.bin" are
            // combined with the server ones by Union and sorted newest first again.
            if (ServiceConfig.GetSynchronizationState(SaveSetID) != SynchronizationState.None)
            {
                // if disconnected saveset should check disconnected snapshots and displays
                string fileFullPath = Path.Combine(DisconnectedStoragePath, "data.bin");
                return DisconnectedBackupData.LoadFromFile(_container.Resolve<IFileSystem>(), _container.Resolve<IServicePlatformFactory>(), fileFullPath).SnapShots.Union(result).OrderByDescending(p => p.CreationDate).ToList();
            }
            return result;
        }

        /// <summary>
        /// clean snapshot files not in snapshot directory
        /// </summary>
        public void CleanSnapshotFiles()
        {
            try
            {
                // Any failure from here to the end, such as a missing folder, reaches the outer
                // catch and is only logged, so this method never throws.
                var databaseFolder = _container.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(SaveSetID);
                // Collects the last recorded snapshot hash for each scheduled task, plus the
                // manual task's hash added on the next statement.
                var lastHashes = GetScheduleTasks().Select(t => GetLastSnapshotHash(t.Id)).ToList();

                // Manual task snapshot
                lastHashes.Add(GetLastSnapshotHash(SharedConstants.ManualTaskId));

                // Empty or null hashes are dropped, and duplicates are removed case-insensitively.
                // If every hash is empty, no snapshot database is kept.
                lastHashes = lastHashes.Where(h => !string.IsNullOrEmpty(h)).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();

                Directory.GetFiles(databaseFolder, "snapshot*.db").ToList().ForEach(snapshotFile =>
                {
                    var hash = GetSnapshotHashFromPath(snapshotFile);
                    // A file survives only if its hash segment equals a kept hash ignoring case. A
                    // null segment equals nothing, so such a file is deleted. A failed deletion is
                    // logged and the loop goes on with the next file.
                    if (!lastHashes.Any(last => last.Equals(hash, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        try
                        {
                            File.Delete(snapshotFile);
                            _logger.Info("Remove database file '{0}'", snapshotFile);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn(ex, "Unable to remove snapshot file '" + snapshotFile + "'");
                        }
                    }
                });

                // Clean old working databases if exists (should never exists)
                foreach (var file in Directory.GetFiles(databaseFolder, "working.*.db"))
                {
                    // Every working.*.db file is removed whatever the hashes are. Each failure is
                    // logged and skipped like the snapshot deletions.
                    try
                    {
                        File.Delete(file);
                        _logger.Info("Remove database file '{0}'", file);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn(ex, "Unable to remove snapshot file '" + file + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to clear snapshot files");
            }
        }

        /// <summary>
        /// Returns the text after the last dot of the name without its extension.
        /// "C:\db\Snapshot.ab12.db" gives "ab12". A name with no dot is returned whole, because
        /// LastIndexOf gives -1 and the substring then starts at 0.
        /// </summary>
        private string GetSnapshotHashFromPath(string file)
        {
            try
            {
                string baseName = Path.GetFileNameWithoutExtension(file);
                if (!string.IsNullOrEmpty(baseName))
                {
                    baseName = baseName.Substring(baseName.LastIndexOf('.') + 1);
                    return baseName;
                }
            }
            catch
            {
                // do nothing
            }
            // Null is returned for an empty base name or any exception, and CleanSnapshotFiles
            // then deletes that file.
            return null;
        }

        /// <summary>
        /// return the last snapshot list
        /// </summary>
        public SnapshotElement GetLastSnapshot(Guid taskId)
        {
            // Each call fetches the whole list again. Because the list is newest first,
            // FirstOrDefault gives the latest snapshot for the task, or null if there is none.
            return GetSnapshotList().FirstOrDefault(snapshot => snapshot.TaskId == taskId);
        }

        /// <summary>
        /// Newest snapshot of any task, or null when the list is empty.
        /// </summary>
        public SnapshotElement GetLastSnapshot()
        {
            return GetSnapshotList().FirstOrDefault();
        }

        /// <summary>
        /// Suspend a saveset (no backup will occur)
        /// </summary>
        public void SuspendSaveSetStatus()
        {
            // Order: the service configuration is marked DISABLED, the offline flag is cleared and
            // persisted, and only then is the in-memory status changed.
            ServiceConfig.UpdateSaveSetStatus(SaveSetID, SaveSetStatus.DISABLED);
            SetIsBackupOffline(false);
            Status = SaveSetStatus.DISABLED;
        }

        /// <summary>
        /// Download a snapsot file
        /// </summary>
        /// <param name="client"></param>
        /// <param name="snapshotId"></param>
        /// <param name="snapshotHash"></param>
        public void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash)
        {
            try
            {
                // Downloads only when IsSnapshotToDownload reports a missing or invalid local
                // copy. An invalid copy has already been deleted by that call, so nothing is
                // overwritten in place.
                if (IsSnapshotToDownload(snapshotHash))
                {
                    string hashString = BlockData.HashToString(snapshotHash);

                    // Progress is reported at 10 before the transfer and at 100 with Completed
                    // after it. The client may be null, in which case nothing is reported.
                    client?.RaiseReportDownload(new SimpleProgressEventArgs(10));
                    string databaseFolder = _container.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(SaveSetID);

                    if (!Directory.Exists(databaseFolder))
                    {
                        Directory.CreateDirectory(databaseFolder);
                    }

                    // Built as database folder, separator, then "Snapshot.<hash>.db", matching the
                    // pattern CleanSnapshotFiles scans.
                    var snapshotFullPath = string.Format("{0}{1}{2}", databaseFolder, Path.DirectorySeparatorChar, string.Format(SnapshotFileName, hashString));
                    HttpProtocolProvider.GetSnapshot(SaveSetID, snapshotId, snapshotFullPath);

                    client?.RaiseReportDownload(new SimpleProgressEventArgs(100) { Completed = true });
                }
            }
            catch (Exception ex)
            {
                // Every failure sends an error progress event first. CommunicationLostException is
                // rethrown as is, and anything else is wrapped in DataBaseException, including
                // failures from IsSnapshotToDownload.
                client?.RaiseReportDownload(new SimpleProgressEventArgs(0) { HasError = true });
                if (ex is CommunicationLostException)
                {
                    throw;
                }
                throw new DataBaseException(ex);
            }
        }

        /// <summary>
        /// Returns true if the local file is missing, or if it exists but fails CheckSnapshot, in
        /// which case it is deleted first. Returns false only for an existing valid copy. A failed
        /// deletion is logged and rethrown.
        /// </summary>
        public bool IsSnapshotToDownload(byte[] snapshotHash)
        {
            // First check if snapshot already exists locally
            var hashString = BlockData.HashToString(snapshotHash);
            var snapshotFullPath = _saveSetRepository.GetSnapshotFilename(hashString, SynchronizationState != SynchronizationState.None);

            // The file location comes from the repository, which is told whether a synchronisation
            // state is set so it can choose the disconnected location.
            bool needDownload = !File.Exists(snapshotFullPath);
            if (!needDownload)
            {
                if (!_saveSetRepository.CheckSnapshot(snapshotFullPath, _container.Resolve<ICryptoService>(), hashString))
                {
                    _logger.Warn("Local copy of snapshot {0} has an invalid hash (# expected was {0})", hashString);
                    try
                    {
                        File.Delete(snapshotFullPath);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Cannot delete snapshot {0}, {1}", hashString, ex.Message);
                        throw;
                    }
                    return true;
                }
            }
            return needDownload;
        }

        /// <summary>
        /// Download last snapshot file
        /// </summary>
        /// <param name="client"></param>
        public bool LoadLastSnapshot(IRemotingClient client, Guid taskId)
        {
            // Returns false when the task has no snapshot. WebException is wrapped here, while
            // other errors are already wrapped or rethrown by LoadSnapshot.
            try
            {
                var snapshot = GetLastSnapshot(taskId);
                if (snapshot == null)
                {
                    return false;
                }
                LoadSnapshot(client, snapshot.Id, snapshot.Hash);
                return true;
            }
            catch (WebException ex)
            {
                throw new DataBaseException(ex);
            }
        }


        /// <summary>
        /// build all report information
        /// </summary>
        /// <returns></returns>
        public IList<IReportInfo> GetBackupsInfos()
        {
            // Main-repository reports are read first. In a disconnected state, the disconnected
            // repository's reports are combined in front of them by Union, which drops duplicates
            // under IReportInfo equality.
            List<IReportInfo> list;
            using (IReportInfoRepository repository = _saveSetRepository.GetReportInfoRepository())
            {
                list = repository.GetBackupsInfos(SaveSetID).ToList();
            }
            if (CheckDisconnectedRepository())
            {
                using (IReportInfoRepository disrepository = _disconnectedSaveSetRepository.GetReportInfoRepository())
                {
                    list = disrepository.GetBackupsInfos(SaveSetID).ToList().Union(list).ToList();
                }
            }
            return list;
        }

        /// <summary>
        /// build all report information
        /// </summary>
        /// <returns></returns>
        public IList<IReportInfo> GetRestorationsInfos()
        {
            List<IReportInfo> list;
            using (IReportInfoRepository repository = _saveSetRepository.GetReportInfoRepository())
            {
                list = repository.GetRestorationsInfos(SaveSetID).ToList();
            }
            if (CheckDisconnectedRepository())
            {
                using (IReportInfoRepository disrepository = _disconnectedSaveSetRepository.GetReportInfoRepository())
                {
                    list = disrepository.GetRestorationsInfos(SaveSetID).ToList().Union(list).ToList();
                }
            }
            return list;
        }

        /// <summary>
        /// build all report information
        /// </summary>
        /// <returns></returns>
        public IList<IReportInfo> GetReportInfos()
        {
            // GetRestorationsInfos above follows the same merge. Here an empty list is returned
            // when no SaveSetInfo is stored, and neither repository is opened in that case.
            var info = PreferencesManager.GetSaveSetInfo(SaveSetID);
            List<IReportInfo> list = new List<IReportInfo>();
            if (info != null)
            {
                using (IReportInfoRepository repository = _saveSetRepository.GetReportInfoRepository())
                {
                    list = repository.GetReportInfos(info.SaveSetID).ToList();
                }

                if (CheckDisconnectedRepository())
                {
                    using (IReportInfoRepository disrepository = _disconnectedSaveSetRepository.GetReportInfoRepository())
                    {
                        list = disrepository.GetReportInfos(SaveSetID).ToList().Union(list).ToList();
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Moves the set's local storage root after checking consistency. New root "E:\Bk" with id
        /// 42 means "E:\Bk\local\42" for backup data and "E:\Bk\content\42" for snapshots. Any
        /// check failure throws a localised message, and nothing is persisted because the save
        /// steps come last.
        /// </summary>
        public void SetLocalStoragePath(string newPath)
        {
            try
            {
                // The stored info and its LocalStoragePath must be non-null, because Path.Combine
                // below throws on a null path.
                var info = GetSaveSetInfo();

                // can store files in local storage
                var newFolderBackupLocation = Path.Combine(newPath, "local", SaveSetID.ToString());
                var oldFolderBackupLocation = Path.Combine(info.LocalStoragePath, "local", SaveSetID.ToString());

                // can store snapshots in directories
                var newFolderSnapshotsLocation = Path.Combine(newPath, "content", SaveSetID.ToString());
                var oldFolderSnapshotsLocation = Path.Combine(info.LocalStoragePath, "content", SaveSetID.ToString());

                // free space information on destination (unc path are not supported and will generate an error)
                var driveInfos = _container.Resolve<IFileSystem>().GetDiskUsage(Path.GetPathRoot(newPath));

                // When backup data already exists at the new root, it must hold valid snapshot
                // archives for every server snapshot and a consistent content and sequence layout.
                // The free-space check is skipped in this branch.
                if (Directory.Exists(newFolderBackupLocation))
                {
                    // same restore location for the same saveset id
                    if (!CheckSnapshots(Path.Combine(newFolderBackupLocation, "snapshot")) || !CheckLocalSaveSetPath(newFolderBackupLocation))
                    {
                        throw new Exception(LocalizedStrings.Instance.change_backup_location_error1);
                    }
                    // Records the current, not yet replaced, LocalStoragePath in the new folder.
                    // This must run before LocalStoragePath is reassigned below.
                    if (Directory.Exists(newFolderSnapshotsLocation) == false && Directory.Exists(oldFolderSnapshotsLocation))
                    {
                        SaveOldLocalStoragePath(newFolderBackupLocation);
                    }
                }
                else
                {
                    // no need to check local directory because first backup has not be done
                    if (Directory.Exists(newFolderSnapshotsLocation))
                    {
                        // Snapshots already exist at the new root while backup data is still at
                        // the old root, so the move is refused.
                        if (Directory.Exists(oldFolderBackupLocation))
                        {
                            // inconsistency
                            throw new Exception(LocalizedStrings.Instance.change_backup_location_error2);
                        }
                    }
                    else
                    {
                        // backup local at new location does not exist
                        if (Directory.Exists(oldFolderBackupLocation))
                        {
                            // should never happen (inconsistency but we won't delete that since we had no access to it from the initial setup of the app)
                            throw new Exception(LocalizedStrings.Instance.change_backup_location_error3);
                        }

                        // With no snapshots folder at either root, the move is refused if the
                        // server still lists snapshots for the set.
                        if (Directory.Exists(oldFolderSnapshotsLocation) == false)
                        {
                            // if no current snapshot exist no need to check if un space enought
                            if (GetSnapshotList(null).Any())
                            {
                                throw new Exception(LocalizedStrings.Instance.change_backup_location_error4);
                            }
                        }
                    }
                    // Needs SaveSetElement set. A size equal to the free space also fails, because
                    // the test is >=.
                    if (SaveSetElement.TotalSize >= driveInfos.AvailableFreeSpace)
                    {
                        throw new Exception(string.Format(LocalizedStrings.Instance.local_storage_not_enough_free_space, FormatHelper.FormatSizeToString(SaveSetElement.TotalSize)));
                    }
                }
                // Persisted only after all checks pass. SetSaveSetInfo also re-syncs
                // IsBackupOffline, and SaveConfiguration(true) writes the configuration out.
                LocalStoragePath = newPath;
                info.LocalStoragePath = newPath;
                SetSaveSetInfo(info);
                PreferencesManager.SaveConfiguration(true);
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so callers see the localised message of the
                // failing check.
                _logger.Error(ex, "Error changing local storage path");
                throw;
            }
        }

        /// <summary>
        /// Check the snapshot content if they still exists SaveSetSnapshot object target
        /// </summary>
        /// <param name="snapshotpath"> path for snapshot folder  in saveset folder</param>
        /// <returns></returns>
        private bool CheckSnapshots(string snapshotpath)
        {
            // Fetches the current snapshot list again, and lists the folder, which throws if it is
            // missing.
            var snapshot = GetSnapshotList();
            var cryptoService = _container.Resolve<ICryptoService>();
            var localSnapshots = Directory.GetFiles(snapshotpath).ToList();

            // True when every listed snapshot has a file whose whole name parses as its id, for
            // example a file named "17" for id 17, and whose content hash matches. An empty
            // snapshot list returns true.
            return snapshot.All(o =>
            {
                return localSnapshots.Any(p =>
                {
                    long snapid;
                    return long.TryParse(Path.GetFileName(p), out snapid) && o.Id == snapid && CheckSnapshotHash(p, cryptoService, snapid, o.Hash);
                });
            });
        }

        /// <summary>
        /// Check if the hash is identical for the newest version of the snapshot
        /// </summary>
        /// <param name="snapshotFilename"> snap</param>
        /// <param name="cryptoService"></param>
        /// <param name="snapid"></param>
        /// <param name="expectedHash"></param>
        /// <returns></returns>
        private bool CheckSnapshotHash(string snapshotFilename, ICryptoService cryptoService, long snapid, IEnumerable<byte> expectedHash)
        {
            // Archive entries are concatenated in order into one temp file,
            // "Snapshot.<id>.db.garralia", and that file is hashed. FileMode.Create overwrites any
            // earlier temp file of the same name.
            string tmpfile = Path.Combine(PreferencesManager.ServerPref.TempFolder, string.Format(SnapshotFileName, snapid) + ".garralia");
            // Entries are read in archive order, and the concatenated bytes are what gets hashed.
            using (var file = File.OpenRead(snapshotFilename))
            using (var archive = new ZipArchive(file, ZipArchiveMode.Read))
            using (var outfile = new FileStream(tmpfile, FileMode.Create, FileAccess.ReadWrite))
            {
                foreach (var entry in archive.Entries)
                {
                    using (var innerFile = entry.Open())
                    {
                        innerFile.CopyTo(outfile);
                    }
                }
            }

            bool result;
            // Compared byte by byte against the expected hash. The temp file is opened only after
            // the writer above has been disposed.
            using (var filestream = File.Open(tmpfile, FileMode.Open, FileAccess.Read))
            {
                result = cryptoService.Hash(filestream).SequenceEqual(expectedHash);
            }

            // A failed cleanup is only logged and does not change the result.
            try
            {
                if (File.Exists(tmpfile))
                {
                    File.Delete(tmpfile);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("unable to delete file : {0} {1}", tmpfile, ex);
            }

            return result;
        }

        /// <summary>
        /// Valid only if both "content" and "sequence" exist and each holds at least one header_N
        /// file and the same count of content_N files.
        /// </summary>
        private bool CheckLocalSaveSetPath(string localSaveSetPath)
        {
            if (!Directory.Exists(localSaveSetPath))
            {
                return false;
            }

            //content
            var cDir = Path.Combine(localSaveSetPath, "content");
            if (!Directory.Exists(cDir))
            {
                return false;
            }
            // The regex is anchored only at the end, so "header_12" counts but "header_12.bak"
            // does not. With header_1 and header_2 against content_1 and content_2, 2 equals 2 and
            // the check passes.
            var header = Directory.GetFiles(cDir, "header_*").Count(p => Regex.IsMatch(p, "header_[0-9]+$", RegexOptions.IgnoreCase));
            var data = Directory.GetFiles(cDir, "content_*").Count(p => Regex.IsMatch(p, "content_[0-9]+$", RegexOptions.IgnoreCase));
            // info file is not compulsory
            if (header != data
                || header == 0)
            {
                return false;
            }

            // Same count rule as for content, applied to the sequence folder.
            var sDir = Path.Combine(localSaveSetPath, "sequence");
            // sequence dir no exists so not valid
            if (!Directory.Exists(sDir))
            {
                return false;
            }
            header = Directory.GetFiles(sDir, "header_*").Count(p => Regex.IsMatch(p, "header_[0-9]+$", RegexOptions.IgnoreCase));
            data = Directory.GetFiles(sDir, "content_*").Count(p => Regex.IsMatch(p, "content_[0-9]+$", RegexOptions.IgnoreCase));
            // info file is not compulsory
            if (header != data
                || header == 0)
            {
                return false;
            }

            return true;
        }

        private void SaveOldLocalStoragePath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // append false overwrites any earlier Storagepath.txt, so it always holds the single
            // most recent previous path.
            using (StreamWriter sw = new StreamWriter(Path.Combine(path, "Storagepath.txt"), false))
            {
                sw.WriteLine(LocalStoragePath);
            }

        }

        #endregion

        #region select management

        /// <summary>
        /// Replaces the selection manager. Dependencies are injected with BuildUp, the instance is
        /// registered in the container, and its selections are reloaded from storage.
        /// </summary>
        public void ResetSelectionManager(bool isBackupMode)
        {
            //Force roaming profile update in case selection contains mapped drive
            if (PreferencesManager != null)
            {
                // The drive-mapping cache for the last user SID is refreshed before the selection
                // loads, so selections on mapped drives can resolve.
                _container.Resolve<IImpersonation>().RefreshDriveMappingCache(PreferencesManager.LocalPref.LastUserSID);
            }

            SelectionManager = new SelectionManager(isBackupMode, SaveSetID);
            Container.BuildUp(SelectionManager);
            Container.RegisterInstance(SelectionManager);
            SelectionManager.ReloadSelections();
        }

        /// <summary>
        /// This method and the three below it throw InvalidSelectionException until
        /// ResetSelectionManager or SetSelectionItems has created a manager.
        /// </summary>
        public void SaveSelectionManager()
        {
            if (SelectionManager == null)
            {
                throw new InvalidSelectionException("SaveSelectionManager : SelectionManager instance not found");
            }

            SelectionManager.Save();
        }

        public SelectionItemState ToggleSelectionState(string selectionPath, FileAttributeType type)
        {
            if (SelectionManager == null)
            {
                throw new InvalidSelectionException("ToggleSelectionState : SelectionManager instance not found");
            }

            return SelectionManager.ToggleState(selectionPath, type);
        }

        public SelectionItemState GetSelectionState(string selectionPath, FileAttributeType type)
        {
            if (SelectionManager == null)
            {
                throw new InvalidSelectionException("GetSelectionState : SelectionManager instance not found");
            }

            return SelectionManager.GetState(selectionPath, type);
        }

        public IList<ISelectionItem> GetSelectionItems()
        {
            if (SelectionManager == null)
            {
                throw new InvalidSelectionException("GetSelectionItems : SelectionManager instance not found");
            }

            return SelectionManager.GetSelectionsItems();

        }

        /// <summary>
        /// isBackupMode matters only when no manager exists yet. A manager created here is
        /// registered but not reloaded, and the given selections are set directly.
        /// </summary>
        public void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections)
        {
            if (SelectionManager == null)
            {
                SelectionManager = new SelectionManager(isBackupMode, SaveSetID);
                Container.BuildUp(SelectionManager);
                Container.RegisterInstance(SelectionManager);
            }
			SelectionManager.SetSelections(selections);
        }

        /// <summary>
        /// Only checked, non-group items flagged Excluded are kept, sorted by path. They become
        /// FileItems with zero attributes, time and size.
        /// </summary>
        public IList<FileItem> GetExcludedItems()
        {
            return PreferencesManager.GetBackupSelectionItems(SaveSetID).Where(p => p.State != SelectionItemState.Unchecked && p.Type != FileAttributeType.Group).OrderBy(p => p.ItemPath).ToList()
                            .Where(s => s.Excluded).Select(fileInfo => new FileItem(fileInfo.ItemPath, (FileAttributes)0, 0, 0))
                            .ToList();
        }

        public IList<GroupItem> GetExcludedGroups()
        {
            // Same filter for group items. Each GroupItem uses the item path for both its name and
            // its path.
            return PreferencesManager.GetBackupSelectionItems(SaveSetID).Where(p => p.State != SelectionItemState.Unchecked && p.Type == FileAttributeType.Group).OrderBy(p => p.ItemPath).ToList()
                            .Where(s => s.Excluded).Select(gr => new GroupItem(gr.ItemPath, gr.ItemPath, gr.State)).ToList();
        }

        /// <summary>
        /// The snapshot database is opened for the snapshot's hash, id and disconnected flag. The
        /// session is closed before the not-restorable files are read, and those files are mapped
        /// with their modification ticks and size.
        /// </summary>
        public IList<FileItem> GetNotSavedItems(SnapshotElement snapshot)
        {
            using (var snapshotrepository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected))
            {
                snapshotrepository.CloseSession();
                return snapshotrepository.GetNotRestorableFiles().Select(fileInfo => new FileItem(fileInfo.FullName, (FileAttributes)0, fileInfo.ModificationDate.Ticks, fileInfo.Size)).ToList();
            }
        }

        /// <summary>
        /// Same opening as GetNotSavedItems, but without closing the session before the query.
        /// </summary>
        public IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot)
        {
            using (var snapshotrepository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected))
            {
                return snapshotrepository.GetNotRestorableGroups().ToList();
            }
        }

        private IEnumerable<FileGroup> GetFileGroups()
        {
            return this.ServiceConfig.GetFileGroups();
        }

        /// <summary>
        /// The file groups come fresh from ServiceConfig on each call.
        /// </summary>
        public FileSystemState GetFileSystemState(string path, FileAttributeType type, IList<FileFilter> fileFilters)
        {
            if (SelectionManager == null)
            {
                throw new InvalidSelectionException("GetSelectionItems : SelectionManager instance not found");
            }
            return SelectionManager.GetFileSystemState(path, type, fileFilters, GetFileGroups());
        }
        #endregion

        #region ScheduledTask

        /// <summary>
        /// Save Snapshotid on backup success
        /// </summary>
        public void SaveLastSnapshotHash(Guid taskId, string snapshotHash)
        {
            // Keyed by set id and task id. CleanSnapshotFiles reads these hashes back to decide
            // which snapshot databases to keep.
            ServiceConfig.SaveLastSnapshotHash(SaveSetID, taskId, snapshotHash);
        }

        /// <summary>
        /// Return the last snapshot saved for the given taskid
        /// </summary>
        public string GetLastSnapshotHash(Guid taskId)
        {
            return ServiceConfig.GetLastSnapshotHash(SaveSetID, taskId);
        }

        /// <summary>
        /// Save the Usn Info Changes for the given task
        /// </summary>
        public void SaveNtfsUsnInfos(Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos)
        {
            // Stored per set and task. DeleteSnapshot resets this state through ServiceConfig
            // after a successful server deletion.
            ServiceConfig.SaveNtfsUsnInfos(SaveSetID, taskId, ntfsUsnInfos);
        }

        /// <summary>
        /// Get Ntfs
        /// </summary>
        public List<NtfsUsnInfo> GetNtfsUsnInfos(Guid taskId)
        {
            return ServiceConfig.GetNtfsUsnInfos(SaveSetID, taskId);
        }

        #endregion

        #region Synchronisation

        /// <summary>
        /// The SynchronizationState property reads this value back from ServiceConfig on every
        /// access, so the change is visible to the next check.
        /// </summary>
        public void SetDisconnectedBackup(SynchronizationState value)
        {
            ServiceConfig.SetSynchronizationState(SaveSetID, value);
        }

        /// <summary>
        /// Returns true only for a disconnectable set with a state other than None. The
        /// disconnected repository is built once over the disconnected database folder and is not
        /// registered in the container.
        /// </summary>
        private bool CheckDisconnectedRepository()
        {
            if (IsDisconnectable && SynchronizationState != SynchronizationState.None)
            {
                if (_disconnectedSaveSetRepository == null)
                {
                    _disconnectedSaveSetRepository = new GarraLia.DataAccess.SaveSetRepository(_container, _container.Resolve<SaveSetPathHelper>().GetDisconnectedDatabaseFolderPath(SaveSetID), SaveSetID);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// call process for synchronize current sqlite with disconnected sqlite
        /// </summary>
        public void Sync()
        {
            // Standalone synchronisation. Exceptions are only logged, and no client message is
            // raised, unlike manual backups.
            try
            {
                _isIdleEvent.Reset();
                // A fresh task id and isScheduled true are used, whereas Backup passes its
                // caller's values.
                _syncProcess = new SynchroniseProcess(Container, this, Message, Guid.NewGuid(), true);
                if (CheckLicence())
                {
                    _syncProcess.Synchronise(HttpProtocolProvider);
                }
                _syncProcess = null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error during Sync");
            }
            finally
            {
                _syncProcess = null;
                _backupProcess = null;
                _isIdleEvent.Set();
            }
        }

        /// <summary>
        /// Not cached: each read asks ServiceConfig, so Backup and CheckDisconnectedRepository
        /// always see the current stored state.
        /// </summary>
        public SynchronizationState SynchronizationState
        {
            get { return ServiceConfig.GetSynchronizationState(SaveSetID); }
        }

        public void CleanDisconnectedFolder(string oldDisconnectedPath = null)
        {
            try
            {
                // The state is set to None synchronously before deletion is queued, so later
                // disconnected checks stop using the folder at once.
                SetDisconnectedBackup(SynchronizationState.None);

                // The recursive delete runs on a thread-pool thread after this method returns. The
                // path is computed inside the worker, and a given oldDisconnectedPath replaces the
                // current root. The catch covers only the state change and the queuing.
                ThreadPool.QueueUserWorkItem(th =>
                   {
                       var backupDatabase = DisconnectedStoragePath;
                       if (oldDisconnectedPath != null)
                       {
                           backupDatabase = Path.Combine(oldDisconnectedPath, "Disconnected", $"{SaveSetID}");
                       }
                       _container.Resolve<IFileSystem>().Directory.Delete(backupDatabase, true, false);
                   });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error while cleanning folder '" + DisconnectedStoragePath + "'");
                return;
            }
        }
        #endregion

        #region maintenance

        public void DeleteSnapshot(SnapshotElement snapshot)
        {
            try
            {
                // The server returns storage figures that refresh SaveSetElement, which must be
                // set. The task's NTFS USN state is reset only after that succeeds, and any
                // failure is logged and rethrown.
                var storageInfo = HttpProtocolProvider.DeleteSnapshot(SaveSetID, snapshot.Id, snapshot.TaskId);
                SaveSetElement.FileCount = storageInfo.BackupFileCount;
                SaveSetElement.TotalSize = storageInfo.StorageUsed;
                // reset the ntfsUsnInfo after a successfull manual deletion
                ServiceConfig.ResetNtfsUsnInfo(SaveSetID, snapshot);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Cannot delete snapshot '{snapshot.Id}' : {ex.Message}");
                throw;
            }
        }

        public void DeleteScheduledTask(Guid taskId)
        {
            try
            {
                // Unlike SetScheduleTasks, the returned storage figures are discarded and the
                // locally stored schedule lists are left unchanged.
                HttpProtocolProvider.DeleteScheduledTask(SaveSetID, new List<Guid> { taskId });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Cannot delete task schedule {taskId}: {ex.Message}");
                throw;
            }
        }

        #endregion
    }
}
