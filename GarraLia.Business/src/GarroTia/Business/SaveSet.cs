/*
 * Represents one saveset inside a remoting service. It holds the saveset's identity and status,
 * and it reads and writes preferences, selections, filters and schedule tasks through the
 * preferences manager and remoting config from the service locator. Backup, restore and
 * synchronisation each create a process object, keep it in a field while the run lasts and clear
 * it afterwards. A manual-reset event is unsignalled during a run, so callers can wait for the run
 * to end. Snapshot lists come from the HTTP protocol provider and are merged with local
 * disconnected data while the synchronisation state is not None. Downloaded snapshot databases are
 * cached per saveset, checked by hash and pruned, and a single held disk analyser serves the
 * analysis result queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Instrumentation;
using System.Net;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using GarroTia.DataAccess;
using GarroTia.DataAccess.DiskAnalyzer;
using GarroTia.DataAccess.IO;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Vmware;
using GarroTia.Utils.Extensions.Collections;
using Castle.Components.DictionaryAdapter;
using Castle.Core.Logging;
using log4net;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using GarroTia.IOSystem.Impersonation;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using ICryptoService = GarraLia.ServiceCommon.Services.ICryptoService;
using SelectionAnalysisResultItem = GarroTia.RemotingSharedLib.SelectionAnalysisResultItem;
using SimpleProgressEventArgs = GarroTia.RemotingSharedLib.SimpleProgressEventArgs;

namespace GarroTia.Business
{
    /// <summary>
    /// This class represents a saveset.
    /// </summary>
    public class SaveSet : MarshalByRefObject, ISaveSetExt
    {
        #region avar
        /// <summary>
        /// Set by either constructor. With the container constructor it stays null when the
        /// container has no ISaveSetRepository registration. Report, snapshot-open and
        /// snapshot-check methods all read it.
        /// </summary>
        private readonly ISaveSetRepository _saveSetRepository;
        /// <summary>
        /// Created on first need by CheckDisconnectedRepository, pointing at the Disconnected
        /// subfolder of this saveset's database folder, and reused on every later call.
        /// </summary>
        private ISaveSetRepository _disconnectedSaveSetRepository;

        // The set of preferences. If value not yet set, it will be taken from the settings.
        ISaveSetPreferences _preferences;

        /// <summary>
        /// The backup process that handles backup/synchro for this saveset.
        /// </summary>
        private BackupProcess _backupProcess;
        /// <summary>
        /// Non-null only while Restore runs. CheckForRestore, CancelRestore, Reconnect and
        /// CurrentProcess read it.
        /// </summary>
        private RestorationProcess _restoreProcess;
        /// <summary>
        /// Non-null only during the synchronisation phase of Backup or during Sync. Both clear it
        /// as soon as Synchronise returns, and again in their finally blocks.
        /// </summary>
        private SynchroniseProcess _syncProcess;
        /// <summary>
        /// Starts signalled, meaning idle. Backup, Restore and Sync reset it before any work and
        /// set it in their finally blocks, so WaitTransferEnd returns even when a run throws.
        /// </summary>
        private readonly ManualResetEvent _isIdleEvent = new ManualResetEvent(true);

        #endregion

        #region Log4Net
        /// <summary>
        /// Main logger for this class
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger("SaveSet");
        /// <summary>
        /// Name pattern for cached snapshot databases, where {0} is the hash string: hash "ab12"
        /// gives "Snapshot.ab12.db". GetSnapshotHashFromPath takes back the text after the last
        /// dot, and CheckSnapshotHash also uses the pattern with a snapshot id for its temp file
        /// name.
        /// </summary>
        public const string SnapshotFileName = "Snapshot.{0}.db";
        
        #endregion
        #region Ctors

        /// <summary>
        /// Constructor taking the repository directly. No container is stored, so UnityContainer
        /// stays null and every member that resolves from it, builds up with it or passes it on
        /// receives null.
        /// </summary>
        public SaveSet(ISaveSetRepository repository, string name, long id, SaveSetStatus status)
        {
            SaveSetID = id;
            SaveSetName = name;
            Status = status;
            // Same default storage type as the container constructor, so both paths start as
            // local-and-remote.
            StorageType = SaveSetStorageType.LocalAndRemote;

            _saveSetRepository = repository;
        }

        /// <summary>
        /// Constructor used with a container. It resolves the repository when one is registered,
        /// then puts into the container the remoting config and preferences manager instances that
        /// the service locator currently returns, so objects built from this container share them.
        /// </summary>
        public SaveSet(IUnityContainer container, string setName, long setId)
        {
            SaveSetID = setId;
            SaveSetName = setName;
            UnityContainer = container;
            // The IsRegistered check keeps construction from failing when no repository is
            // registered. The field then stays null.
            if (container.IsRegistered<ISaveSetRepository>())
            {
                _saveSetRepository = container.Resolve<ISaveSetRepository>();
            }

            Status = SaveSetStatus.Ok; //set ok as default status
            StorageType = SaveSetStorageType.LocalAndRemote; //set local and remote as default storage type

            //Register this very instance of the remoting config in the IUnityContainer
            // We should be able to remove all of these dependencies ... but i can't find a working way to to so.
            UnityContainer.RegisterInstance(RemotingConfig);
            
            //Register this very instance of the preferences manager in the IUnityContainer
            // We should be able to remove all of these dependencies ... but i can't find a working way to to so.
            UnityContainer.RegisterInstance(PreferencesManager);

            // The type is registered with no instance, so each resolve builds a new
            // SelectionManager until ResetSelectionManager or SetSelectionItems registers a
            // specific instance.
            UnityContainer.RegisterType<SelectionManager>();
        }

        #endregion

        #region IUnityContainerController
        /// <summary>
        /// Every read goes back to the service locator, so this and the other locator-backed
        /// properties return whatever is registered at that moment rather than a value cached here.
        /// </summary>
        public IRemotingConfig RemotingConfig
        {
            get { return ServiceLocator.Current.GetInstance<IRemotingConfig>(); }
        }

        public IPreferencesManager PreferencesManager
        {
            get { return ServiceLocator.Current.GetInstance<IPreferencesManager>(); }
        }

        /// <summary>
        /// The single channel for server calls here: synchronisation, backup, snapshot listing and
        /// download, and deletion of tasks and snapshots.
        /// </summary>
        private GarraLia.ServiceCommon.Protocols.IHttpProtocolProvider HttpProtocolProvider
        {
            get { return ServiceLocator.Current.GetInstance<GarraLia.ServiceCommon.Protocols.IHttpProtocolProvider>(); }
        }
        #endregion

        #region Properties

        #region SaveSet Properties
        /// <summary>
        /// Assigned only by the container constructor.
        /// </summary>
        public IUnityContainer UnityContainer { get; private set; }

        public string SaveSetName { get; set; }
        public SaveSetStatus Status { get; set; }

        public long SaveSetID { get; set; }

        public int BackupOrder { get; set; }

        public SaveSetStorageType StorageType { get; set; }

        public string LocalStoragePath { get; set;}

        public SaveSetType SaveSetType { get; set; }

        /// <summary>
        /// Reads through SaveSetPreferences, which returns only the cached field, so GetPreferences
        /// or SetPreferences must have filled it before this is read.
        /// </summary>
        public bool IsDisconnectable
        {
            get { return SaveSetPreferences.IsDisconnectable; }
        }

        public string DisconnectedStoragePath
        {
            get
            {
                // Builds <root>\Disconnected\<id>: root "D:\Store" with id 42 gives
                // "D:\Store\Disconnected\42". Without a configured root the result is an empty
                // string.
                if (!string.IsNullOrEmpty(ApplicationPreferences.Server.DisconnectedStorageRoot))
                    return Path.Combine(ApplicationPreferences.Server.DisconnectedStorageRoot, string.Format(@"{0}\{1}", "Disconnected", SaveSetID));

                return "";
            }
        }

        /// <summary>
        /// Indicates if the save set is currently in backup offline mode.
        /// </summary>
        public bool IsBackupOffline { get; set; }

        /// <summary>
        /// Gets the SaveSet preferences object.
        /// </summary>
        public ISaveSetPreferences SaveSetPreferences
        {
            // Returns the cached field without loading. GetPreferences is the accessor that loads
            // on first use.
            get { return _preferences; }
        }

        public IApplicationPreferences ApplicationPreferences
        {
            get { return ServiceLocator.Current.GetInstance<IApplicationPreferences>(); }
        }

        /// <summary>
        /// Returns current saveSet process as processControl interface
        /// </summary>
        public IProcessControl CurrentProcess
        {
            // Priority is backup, then restore, then sync. The cast on the restore process gives
            // both operands of the inner ?? the common IProcessControl type.
            get { return _backupProcess ?? (_restoreProcess as IProcessControl ?? _syncProcess); }
        }

        /// <summary>
        /// DeleteSnapshot and SetScheduleTasks overwrite its TotalSize and FileCount with server
        /// storage figures, and SetLocalStoragePath compares its TotalSize against free disk space.
        /// </summary>
        public SaveSetElement SaveSetElement { get; set; }
        #endregion

        #region User Properties
        public IUserInfo UserInfo
        {
            get { return RemotingConfig.UserInfo; }
        }
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Applies the given list of inclusion filters to the preferences and 
        /// finally saves the settings persistently.
        /// </summary>
        /// <param name="selectionFilters">The list of new selection filters.</param>
        public void SetBackupFilters(IList<ISelectionFilter> selectionFilters)
        {
            // A null list is ignored, while an empty list is still saved.
            if (selectionFilters == null)
            {
                return; // nothing to do...
            }

            PreferencesManager.SaveBackupFilters(SaveSetID, selectionFilters);
        }

        /// <summary>
        /// Applies the given list of inclusions to the preferences and 
        /// finally saves the settings persistently.
        /// </summary>
        /// <param name="selectionFiles">The list of new selection path.</param>
        public void SetBackupSelection(IList<ISelectionItem> selectionFiles)
        {
            if (selectionFiles == null)
            {
                return; // nothing to do...
            }

            PreferencesManager.SaveBackupSelection(SaveSetID, selectionFiles);
        }

        /// <summary>
        /// Sets SaveSetPreferences and saves them
        /// </summary>
        /// <param name="preferences"></param>
        public void SetPreferences(ISaveSetPreferences preferences)
        {
            // The cache is replaced before persisting, so if saving throws, later reads through
            // SaveSetPreferences still return the new object.
            _preferences = preferences;

            PreferencesManager.SetSaveSetPreferences(preferences, SaveSetID);
        }

        /// <summary>
        /// Gets SaveSetPreferences
        /// </summary>
        /// <returns></returns>
        public ISaveSetPreferences GetPreferences()
        {
            // The first call loads from the preferences manager and caches the result. Later calls
            // return the cache, so stored changes made elsewhere are not seen until SetPreferences
            // replaces it.
            return _preferences ?? (_preferences = PreferencesManager.LoadSaveSetPreferences(SaveSetID));
        }
        /// <summary>
        /// Executes backup (if disconnectable, also invokes synchro)
        /// </summary>
        /// <param name="client"></param>
        /// <param name="taskId"> </param>
        /// <param name="storageLimited">true if backup have to handle storageLimited</param>
        public void Backup(IMessage client, Guid taskId, bool storageLimited)
        {
            try
            {
                // The saveset is marked busy before anything that can throw, so WaitTransferEnd
                // blocks for the whole run, including the synchronisation phase.
                _isIdleEvent.Reset();
                // For a disconnectable saveset with a synchronisation state other than None,
                // synchronisation runs before the backup.
                if (IsDisconnectable && SynchronizationState != SynchronizationState.None)
                {
                    _syncProcess = new SynchroniseProcess(UnityContainer, this, client, storageLimited, taskId);
                    // The licence is checked separately for each phase. When the check fails, the
                    // process object is created but never started.
                    if (CheckLicence())
                    {
                        _syncProcess.Synchronise(HttpProtocolProvider);
                    }
                    // Cleared right away so CheckForSync and CurrentProcess stop reporting
                    // synchronisation before the backup process is assigned.
                    _syncProcess = null;
                }

                // File groups are fetched from the remoting config each time a backup process is
                // built.
                _backupProcess = new BackupProcess(UnityContainer, this, client, storageLimited, RemotingConfig.GetFileGroups(), taskId);
                if (CheckLicence())
                {
                    _backupProcess.Backup(HttpProtocolProvider);

                    // For a disconnectable saveset, a backup that ends with DataWritingError or
                    // Aborted is run once more by a fresh process with the same arguments. The
                    // licence is not checked again, and the second result is not inspected.
                    if(IsDisconnectable && (_backupProcess.GetBackupResult == ReportResult.DataWritingError || _backupProcess.GetBackupResult == ReportResult.Aborted))
                    {
                        _backupProcess = new BackupProcess(UnityContainer, this, client, storageLimited, RemotingConfig.GetFileGroups(), taskId);
                        _backupProcess.Backup(HttpProtocolProvider);
                    }
                    
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error during backup", e);
                // Only the manual task sends a warning message to the client. Failures of
                // scheduled tasks are only logged.
                if (taskId == SharedConstants.ManualTaskId)
                {
                    var eventMessage = new MessageEventArgs
                    {
                        Message = e.Message,
                        Title = LocalizedStrings.Instance.saveSet_saveError,
                        MessageType = MessageEventType.Warning
                    };
                    client.RaiseMessageEvent(eventMessage);
                }
            }
            finally
            {
                // Both process fields are cleared and the idle event is set on every exit path, so
                // the Check methods report false afterwards.
                _syncProcess = null;
                _backupProcess = null;
                _isIdleEvent.Set();
            }
        }

        /// <summary>
        /// Tell if the licence is valid
        /// </summary>
        /// <returns></returns>
        public bool CheckLicence()
        {
            // Returns false only when the subscription ended more than 30 whole days ago. Pro
            // versions, a disabled check and any exception during the check all give true.
            try
            {
                // Licence verification is skipped for the Pro version or when disabled
                if (SoftwareInfo.IsProVersion || !SoftwareInfo.SoftwareConfig.CheckLicence)
                {
                    return true;
                }
                var endSubscriptionDate = UserInfo.Subscription.SubscriptionEndDate;
                var tsr = endSubscriptionDate.Subtract(DateTime.Now);
                // TimeSpan.Days truncates toward zero. An end date 31 days ago gives Days -31, so
                // -31 + 30 = -1 < 0 and the result is false. An end date 30 days and some hours
                // ago gives -30 + 30 = 0 and the result is true.
                if ((tsr.Days + 30) < 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // A failure while reading the subscription, for example a missing subscription
                // object, is only logged and falls through to true.
                _logger.Warn("Unable to check licence ", e);
            }
            return true;
        }

        /// <summary>
        /// Executes restore
        /// </summary>
        /// <param name="client"></param>
        /// <param name="restorePath"></param>
        /// <param name="restoreOptions"></param>
        public void Restore(IMessage client, string restorePath, RestoreOptions restoreOptions)
        {
            try
            {
                _isIdleEvent.Reset();
                //create an application preferences copy for restore process exclusion
                var parameters = new RestoreParameters(restoreOptions);
                parameters.TempFolder = ApplicationPreferences.Server.TempFolder;
                // IsDiagnostics is true only for a saveset whose name is exactly this fixed
                // string.
                parameters.IsDiagnostics = SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}";
                parameters.RestorePath = restorePath;

                // True when the options carry no item ids, whether the list is null or empty.
                parameters.IsRestoreSelection = restoreOptions.ItemIds.IsNullOrEmpty();

                // The process receives the current LocalStoragePath and the drive letter taken
                // from the options.
                _restoreProcess = new RestorationProcess(UnityContainer, client, parameters, LocalStoragePath, this, restoreOptions.DriveLetter);
                _restoreProcess.Restore(restoreOptions);
            }
            catch (Exception e)
            {
                // Unlike Backup, every restore failure is reported to the client, and as an error
                // rather than a warning.
                _logger.Error("Error during restauration", e);
                var eventMessage = new MessageEventArgs
                {
                    Message = e.Message,
                    Title = LocalizedStrings.Instance.saveSet_restoreError,
                    MessageType = MessageEventType.Error
                };
                client.RaiseMessageEvent(eventMessage);
            }
            finally
            {
                _restoreProcess = null;
                _isIdleEvent.Set();
            }
        }

        /// <summary>
        /// Check for backup
        /// </summary>
        /// <returns>True if a backup is running, else false</returns>
        public bool CheckForBackup()
        {
            // These checks read the fields, which the runs clear in finally, so each is true only
            // while its operation is in progress.
            return _backupProcess != null;
        }

        /// <summary>
        /// Check for restore
        /// </summary>
        /// <returns>True if a restore is running, else false</returns>
        public bool CheckForRestore()
        {
            return _restoreProcess != null;
        }

        /// <summary>
        /// True only during a Sync call or the synchronisation phase of Backup.
        /// </summary>
        public bool CheckForSync()
        {
            return _syncProcess != null;
        }

        /// <summary>
        /// Gets the Saveset Biscotti for the current computer
        /// </summary>
        /// <returns>An ID representing the current cookie for the current computer.</returns>
        public string GetComputerId()
        {
            // Gives an empty string when no saveset info is stored.
            var info = PreferencesManager.GetSaveSetInfo(SaveSetID);
            if (info != null)
            {
                return info.ComputerID;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets the Saveset Biscotti for the current computer.
        /// </summary>
        /// <param name="computerId">The new ID of the current computer's cookie.</param>
        public void SetComputerId(string computerId)
        {
            // When no saveset info is stored, nothing is saved and no error is raised.
            var info = PreferencesManager.GetSaveSetInfo(SaveSetID);
            if (info != null)
            {
                info.ComputerID = computerId;
                PreferencesManager.SetSaveSetInfo(info);
            }
        }

        /// <summary>
        /// Gets all the backup selections including included/excluded files/folders.
        /// </summary>
        /// <returns>The list of all selected files/folders</returns>
        public IList<ISelectionItem> GetSelectionsWithFilters()
        {
            // ToList makes a copy, so removing neutral items does not change the list returned by
            // GetBackupSelections.
            var userSelections = GetBackupSelections().ToList();

            userSelections.RemoveAll(selectionItem => selectionItem.State == SelectionItemState.Neutral); // remove all that has no rule set
            var fileFilters = GetBackupFileFilters();

            // Each filter that has a path is attached to the first remaining selection whose
            // ItemPath is equal (case-sensitive ==). Filters with no path or no matching selection
            // are dropped, and the selection objects themselves are changed.
            foreach (var filter in fileFilters)
            {
                if (string.IsNullOrEmpty(filter.ItemPath))
                    continue;
                var selection = userSelections.FirstOrDefault(s => s.ItemPath == filter.ItemPath);
                if (selection != null)
                {
                    if (selection.Filters == null)
                        selection.Filters = new List<FileFilter>();

                    selection.Filters.Add(filter);
                }
            }

            return userSelections;
        }

        /// <summary>
        /// Retrieves selections for the current backup mode.
        /// </summary>
        /// <returns>List of selections with the associated filter.</returns>
        public IList<ISelectionItem> GetBackupSelections()
        {
            // Materialised to a list, so callers can filter and change it without touching the
            // manager's collection.
            return PreferencesManager.GetBackupSelectionItems(SaveSetID).ToList();
        }

        /// <summary>
        /// Retrieves filters for the current backup mode.
        /// </summary>
        /// <returns>List of selections with the associated filter.</returns>
        public IEnumerable<ISelectionFilter> GetBackupFilters()
        {
            return PreferencesManager.GetBackupFilters(SaveSetID);
        }


        /// <summary>
        /// Retrieves filters for the current backup mode.
        /// </summary>
        /// <returns>List of filters.</returns>
        public IEnumerable<FileFilter> GetBackupFileFilters()
        {
            // The as-cast needs the located manager to be the concrete PreferencesManager, or the
            // cast gives null. Each stored filter is turned back into a FileFilter by
            // FileFilter.Parse.
            return (PreferencesManager as PreferencesManager).GetBackupFilters(SaveSetID).Select(sf => FileFilter.Parse(sf)).ToList();
        }
        /// <summary>
        /// Deletes all the selection items of this saveset.
        /// </summary>
        public void DeleteAllSelectionItems()
        {
            PreferencesManager.DeleteAllSelectionItems(SaveSetID);
        }

        /// <summary>
        /// Applies the given list of backup file filters to the preferences and 
        /// finally saves the settings persistently.
        /// </summary>
        /// <param name="fileFilters">The list of new selection filters.</param>
        public void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters)
        {
            // Each FileFilter is stored as its ToString text with no path. GetBackupFileFilters
            // parses that text back, so ToString and FileFilter.Parse must round-trip.
            var selectionFilters = fileFilters.Select(f => new SelectionFilter()
                {
                    Filter = f.ToString()
                }).ToList<ISelectionFilter>();
            PreferencesManager.SaveBackupFilters(SaveSetID, selectionFilters);
        }

        /// <summary>
        /// Applies the given list of backup file filters to the preferences and 
        /// finally saves the settings persistently.
        /// </summary>
        /// <param name="filterTuples">The list of new selection filters.</param>
        public void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples)
        {
            // Same storage as SetBackupFileFilters, but each filter keeps its ItemPath, which
            // GetSelectionsWithFilters uses to attach it to the matching selection.
            var selectionFilters = filterTuples.Select(s => new SelectionFilter()
            {
                Filter = s.Filter.ToString(),
                ItemPath = s.ItemPath
            }).ToList<ISelectionFilter>();
            PreferencesManager.SaveBackupFilters(SaveSetID, selectionFilters);
        }

        /// <summary>
        /// Gets the saveset info from the local serveur.
        /// </summary>
        /// <returns></returns>
        public SaveSetInfo GetSaveSetInfo()
        {
            return PreferencesManager.GetSaveSetInfo(SaveSetID);
        }

        /// <summary>
        /// Sets infos related to saveset reading only value from user.
        /// </summary>
        /// <param name="info">New info for this saveset.</param>
        public void SetSaveSetInfo(SaveSetInfo info)
        {
            // The info is persisted first, then the in-memory offline flag is copied from it.
            PreferencesManager.SetSaveSetInfo(info);
            IsBackupOffline = info.IsBackupOffline;
        }

        /// <summary>
        /// Sets the value of the backup in "IsBackupOffline" state and saves it persistently.
        /// </summary>
        /// <param name="value">If typped true, saveset will enter in "backup offline" state.
        /// Else shall be restored in its previous "backup online" state.</param>
        public void SetIsBackupOffline(bool value)
        {
            // The in-memory flag changes before persisting, so it holds the new value even if
            // saving fails.
            IsBackupOffline = value;

            //* Persistently save the offline/online state...
            PreferencesManager.SetIsBackupOffline(SaveSetID, value);
        }

        #region Events
        public event ProgressHandler onRestoreProgress;
        public event ProgressHandler onBackupProgress;
        public event ProgressHandler onSyncProgress;
        #endregion

        #region Process Management Methods
        /// <summary>
        /// Cancels the current backup
        /// </summary>
        public void CancelBackup()
        {
            // Cancelling does nothing when no backup is running. The restore and synchronisation
            // cancels follow the same rule.
            if (_backupProcess != null)
            {
                _backupProcess.Cancel(true);
            }
        }

        /// <summary>
        /// Cancels the current restore
        /// </summary>
        public void CancelRestore()
        {
            if (_restoreProcess != null)
            {
                _restoreProcess.Cancel(true);
            }
        }

        /// <summary>
        /// Cancel synchronisation
        /// </summary>
        public void CancelSynchronisation()
        {
            if (_syncProcess != null)
            {
                _syncProcess.Cancel(true);
            }
        }

        /// <summary>
        /// Sets ShouldReconnect in action process (backup/restore or sync)	</summary>
        public void Reconnect()
        {
            // Only the first running process, in the same backup, restore, sync priority as
            // CurrentProcess, gets the reconnect flag.
            if (_backupProcess != null)
            {
                _backupProcess.ShouldReconnect = true;
            }
            else if (_restoreProcess != null)
            {
                _restoreProcess.ShouldReconnect = true;
            }
            else if (_syncProcess != null)
            {
                _syncProcess.ShouldReconnect = true;
            }
        }

        /// <summary>
        /// wait transfer end </summary>
        public bool WaitTransferEnd(int timeout)
        {
            // Returns true as soon as no run is active, at once if idle already, or false when the
            // timeout in milliseconds passes first. Timeout.Infinite (-1) waits without limit.
            return _isIdleEvent.WaitOne(timeout);
        }

        #endregion

        /// <summary>
        /// Returns the db folder store path
        /// </summary>
        public static string SaveSetFolderPath
        {
            get
            {
                // The root of all per-saveset database folders: <CommonApplicationData>\SaveSets.
                return Path.Combine(GarroTia.IOSystem.Impersonation.SpecialFolder.CommonApplicationData, "SaveSets");
            }
        }

        /// <summary>
        /// Returns the db folder store path, according to the current Id
        /// </summary>
        public static string GetDatabaseFolderPath(long saveSetId)
        {
            // Invariant culture keeps the id free of culture-specific formatting: id 42 gives
            // ...\SaveSets\42.
            return Path.Combine(SaveSetFolderPath, saveSetId.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetDisconnectedDatabaseFolderPath(long saveSetId)
        {
            // For id 42 this gives ...\SaveSets\42\Disconnected, the folder
            // CheckDisconnectedRepository opens.
            return Path.Combine(SaveSetFolderPath, saveSetId.ToString(CultureInfo.InvariantCulture),"Disconnected");
        }

        public void UpdateReportInfo(IReportInfo reportInfo)
        {
            // A report repository is obtained and disposed for each call. The other report methods
            // follow the same pattern.
            using (var reportInfoRepo = _saveSetRepository.GetReportInfoRepository())
            {
                reportInfoRepo.Update(reportInfo);
            }
        }

        public IList<IScheduleTask> GetScheduleTasks()
        {
            return PreferencesManager.GetScheduleTasks(SaveSetID);
        }

        public void SetScheduleTasks(IList<IScheduleTask> tasksList)
        {
            // Stored tasks whose Id is absent from the new list count as deleted: stored A, B, C
            // with new list A, C gives deleted B.
            var deletedTasks = GetScheduleTasks().Where(task => tasksList.All(t => t.Id != task.Id)).ToList();

            if (deletedTasks.Any())
            {
                // The server deletion runs first and returns the storage figures used to refresh
                // the cached size and file count. If it throws, neither local store is updated.
                var storageInfo = HttpProtocolProvider.DeleteScheduledTask(SaveSetID, deletedTasks.Select(task => task.Id).ToList());
                SaveSetElement.TotalSize = storageInfo.StorageUsed; // update TotalSize
                SaveSetElement.FileCount = storageInfo.BackupFileCount; // update FileCount
            }

            // Both stores get the new task list only after any server-side deletion has succeeded.
            // The remoting config keeps just the task ids.
            PreferencesManager.SetScheduleTasks(SaveSetID, tasksList);
            RemotingConfig.SaveScheduleTasks(SaveSetID, tasksList.Select(task => task.Id).ToList());
        }

        public void AddReports(IEnumerable<IReportInfo> reports)
        {
            // Replaces all reports in one transaction, deleting first and then inserting each one.
            // Commit is reached only after every insert succeeded, and an exception leaves the
            // using blocks before it.
            using (var reportInfoRepo = _saveSetRepository.GetReportInfoRepository())
            using (var transaction = reportInfoRepo.CreateDbTransaction())
            {
                reportInfoRepo.DeleteAllReports(transaction.Transaction);
                foreach (var reportInfo in reports)
                {
                    reportInfoRepo.Create(reportInfo, transaction.Transaction);
                }
                transaction.Commit();
            }
        }

        private bool _cancelDownloadReport;
        public void CancelDownloadReport()
        {
            _cancelDownloadReport = true;
        }

        /// <summary>
        /// One analyser at a time. Each AnalyzeSelection call replaces it, and the result query
        /// methods read from whichever analyser is current.
        /// </summary>
        IDiskAnalyser _diskAnalyzer;

        /// <summary>
        /// Disposes the analyser and clears the field, so the result queries return empty lists
        /// until the next analysis.
        /// </summary>
        public void DisposeDiskAnalyzer()
        {
            if (_diskAnalyzer != null)
            {
                _diskAnalyzer.Dispose();
                _diskAnalyzer = null;
            }
        }

        /// <summary>
        /// Client-facing overload. The outcome always goes back through
        /// RaiseSelectionAnalysisComplete, and any exception is passed in the event's Error with
        /// isCached false rather than thrown.
        /// </summary>
        public void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IEnumerable<FileFilter> fileFilters)
        {
            // Update saveset preferences
            try
            {
                // The analysis date is stamped, in ticks, and persisted only when preferences are
                // loaded and the id is non-zero.
                if (SaveSetPreferences != null && SaveSetID != 0)
                {
                    SaveSetPreferences.LastAutomaticAnalysisDate = DateTime.Now.Ticks;
                    SetPreferences(SaveSetPreferences);
                }
                // Connections of the previous analyser are closed before the field is replaced by
                // a new one.
                if (_diskAnalyzer != null)
                {
                    _diskAnalyzer.CloseAllConnections();
                }

                // The same name is used on every run for one saveset, for example "folderscan_42".
                // AnalyseSelection reports through isCached whether its result came from cache.
                var databaseName = "folderscan_" + SaveSetID;

                _diskAnalyzer = CreateDiskAnlyser(databaseName, RemotingConfig, selections);

                bool isCached;
                _diskAnalyzer.AnalyseSelection(fileFilters, out isCached);
                client.RaiseSelectionAnalysisComplete(this, new SelectionAnalysisCompleteEventArgs(isCached));
            }
            catch (Exception ex)
            {
                client.RaiseSelectionAnalysisComplete(this, new SelectionAnalysisCompleteEventArgs(false) { Error = ex});
            }
        }

        /// <summary>
        /// Both AnalyzeSelection overloads create their analyser through this public method.
        /// </summary>
        public IDiskAnalyser CreateDiskAnlyser(string databaseName, IRemotingConfig remotingConfig, IList<ISelectionItem> selections)
        {
            return new DiskAnalyser(databaseName, remotingConfig, selections);
        }
        /// <summary>
        /// Synchronous overload. It prepares the analyser the same way, but exceptions propagate to
        /// the caller and the result is a set of counters.
        /// </summary>
        public IDictionary<SelectionAnalysisCounterType, long> AnalyzeSelection(IList<ISelectionItem> selections, IEnumerable<FileFilter> fileFilters)
        {
            // Update saveset preferences
            if (SaveSetPreferences != null && SaveSetID != 0)
            {
                SaveSetPreferences.LastAutomaticAnalysisDate = DateTime.Now.Ticks;
                SetPreferences(SaveSetPreferences);
            }
            if (_diskAnalyzer != null)
            {
                _diskAnalyzer.CloseAllConnections();
            }

            bool isCached;
            var databaseName = "folderscan_" + SaveSetID;
            _diskAnalyzer = CreateDiskAnlyser(databaseName, RemotingConfig, selections);

            _diskAnalyzer.AnalyseSelection(fileFilters, out isCached);

            // Each counter counts with only the filters whose Criteria, and for types the Operand,
            // match exactly. Filters with Criteria "Type" and Operand "img" feed ImgFiles.
            // IsAccessDenied filters feed both the folder count (PathDenied) and the file count
            // (FileDenied), and NbFoldersFiles takes no filter.
            return new Dictionary<SelectionAnalysisCounterType, long>
                            {

                                    {
                                        SelectionAnalysisCounterType.TotalSizeFiles,
                                        _diskAnalyzer.GetFilesAnalysisCount(fileFilters.Where(f => f.Criteria == "Size").ToArray())
                                    }, {
                                        SelectionAnalysisCounterType.PathTooLong,
                                        _diskAnalyzer.GetFilesAnalysisCount(fileFilters.Where(f => f.Criteria == "IsPathTooLong").ToArray())
                                    }, {
                                        SelectionAnalysisCounterType.ImgFiles,
                                        _diskAnalyzer.GetFilesAnalysisCount(fileFilters.Where(f => f.Criteria == "Type" && f.Operand == "img").ToArray())
                                    }, {
                                        SelectionAnalysisCounterType.MusFiles,
                                        _diskAnalyzer.GetFilesAnalysisCount(fileFilters.Where(f => f.Criteria == "Type" && (f.Operand == "mus")).ToArray())
                                    }, {
                                        SelectionAnalysisCounterType.PathDenied, _diskAnalyzer.GetFoldersAnalysisCount(fileFilters.Where(f => f.Criteria == "IsAccessDenied").ToArray())
                                    }, {
                                        SelectionAnalysisCounterType.FileDenied, _diskAnalyzer.GetFilesAnalysisCount(fileFilters.Where(f => f.Criteria == "IsAccessDenied").ToArray())
                                    }, {
                                        SelectionAnalysisCounterType.SystemFile, _diskAnalyzer.GetFilesAnalysisCount(fileFilters.Where(f => f.Criteria == "IsSystem").ToArray())
                                    }, {
                                         SelectionAnalysisCounterType.NbFoldersFiles, _diskAnalyzer.GetFoldersFilesCount()
                                    }
                            };
        }

        /// <summary>
        /// Without a current analyser an empty list is returned rather than null. The folder and
        /// virtual machine queries follow the same rule.
        /// </summary>
        public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            if (_diskAnalyzer != null)
            {
                return _diskAnalyzer.GetFilesAnalysisResult(filters, sortProperty, sortDirection);
            }
            IList<AnalysisResultFileItem> result = new List<AnalysisResultFileItem>();
            return result;
        }

        public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
        {
            if (_diskAnalyzer != null)
            {
                return _diskAnalyzer.GetFoldersAnalysisResult(filters, sortProperty, sortDirection);
            }
            IList<AnalysisResultFolderItem> result = new List<AnalysisResultFolderItem>();
            return result;
        }

        public IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter)
        {
            if (_diskAnalyzer != null)
            {
                return _diskAnalyzer.GetVirtualMachineAnalysisResult(filter);
            }
            IList<AnalysisResultVirtualMachineItem> result = new List<AnalysisResultVirtualMachineItem>();
            return result;
        }

        public void CancelSelectionAnalysis()
        {
            // Does nothing when no analysis has been started or the analyser was disposed.
            if (_diskAnalyzer == null) return;
            _diskAnalyzer.Cancel();
        }

        public List<SnapshotElement> GetSnapshotList(string letterDrive = null)
        {
            var lstSnap = new List<SnapshotElement>();
            try
            {
                // Server snapshots are ordered newest first by CreationDate, which GetLastSnapshot
                // relies on.
                lstSnap = HttpProtocolProvider.GetSnapshotsList(SaveSetID).OrderByDescending(p => p.CreationDate).ToList();
            }
            catch (CommunicationLostException)
            {
                //if the communication failed, but the saveset is not in dattachable mode, we don't want to use any other thing because its needed.
                if (RemotingConfig.GetSynchronizationState(SaveSetID) == SynchronizationState.None)
                    throw;
            }

            // With a drive letter, only snapshots whose archive exists in the offline restore
            // folder are kept, at <dir>\snapshot\snapshot_<id>.zip, so id 7 needs
            // snapshot\snapshot_7.zip. This path returns early and adds no disconnected snapshots.
            if (!string.IsNullOrEmpty(letterDrive))
            {
                var fileSystem = UnityContainer.Resolve<IFileSystem>();

                return lstSnap.Where(s => fileSystem.File.Exists(false, Path.Combine(BackupOfflineHelper.GetRestoreOfflineSaveSetDirectory(letterDrive, SaveSetID),
                          string.Format(@"{0}\{1}_{2}.zip", "snapshot", "snapshot", s.Id))))
                             .ToList();
            }

            //to update lstSnap with disconnected snapshot
            if (RemotingConfig.GetSynchronizationState(SaveSetID) != SynchronizationState.None)
            {
                // While synchronisation is active, snapshots recorded in the disconnected data.bin
                // are merged with the server list. Union drops duplicates by SnapshotElement
                // equality, and the merged list is sorted newest first again.
                var disconnectedSnapshotPath = Path.Combine(DisconnectedStoragePath, "data.bin");
                return
                    DisconnectedBackupData.LoadFromFile(UnityContainer.Resolve<IFileSystem>(), disconnectedSnapshotPath)
                        .SnapShots.Union(lstSnap).OrderByDescending(p => p.CreationDate).ToList();
            }

            return lstSnap;
        }

        /// <summary>
        /// Deletes cached snapshot databases except those whose hash is the last recorded hash of
        /// any scheduled task or of the manual task, then deletes every working.*.db file. Failures
        /// are logged per file or for the whole pass and never thrown.
        /// </summary>
        public void CleanSnapshotFiles()
        {
            try
            {
                //Remove all old cached snapshots
                var folderPath = GetDatabaseFolderPath(SaveSetID);

                // The manual task has no entry in the schedule list, so its last hash is added
                // separately.
                var lastHashes = GetScheduleTasks().Select(t => GetLastSnapshotHash(t.Id)).ToList();
                lastHashes.Add(GetLastSnapshotHash(SharedConstants.ManualTaskId));

                // Tasks with no recorded hash are dropped, and duplicates are removed ignoring
                // case, matching the case-insensitive comparison below.
                lastHashes = lastHashes.Where(h => !String.IsNullOrEmpty(h)).Distinct(StringComparer.InvariantCultureIgnoreCase).ToList();

                // On Windows this wildcard matches case-insensitively, so it covers the
                // Snapshot.<hash>.db names built from SnapshotFileName.
                Directory.GetFiles(folderPath, "snapshot*.db").ToList().ForEach(snapshotFile =>
                    {
                        // A file is kept when the hash taken from its name equals one of the last
                        // hashes, ignoring case. Any other file is deleted.
                        var hash = GetSnapshotHashFromPath(snapshotFile);
                        if (lastHashes.Any(last => last.Equals(hash, StringComparison.InvariantCultureIgnoreCase)))
                            return;

                        try
                        {
                            File.Delete(snapshotFile);
                            _logger.InfoFormat("Remove database file '{0}'", snapshotFile);
                        }
                        catch (Exception e)
                        {
                            _logger.Warn(string.Format("Unable to remove snapshot file '{0}'", snapshotFile), e);
                        }
                    });

                //remove workingclone tmp files
                var tempCloneFiles = Directory.GetFiles(folderPath, "working.*.db");
                foreach (var file in tempCloneFiles)
                {
                    try
                    {
                        File.Delete(file);
                        _logger.InfoFormat("Remove database file '{0}'", file);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn(string.Format("Unable to remove snapshot file '{0}'", file), e);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warn("Unable to clear snapshot files", e);
            }
        }

        /// <summary>
        /// "...\Snapshot.ab12.db" becomes "Snapshot.ab12" without the extension, then "ab12" after
        /// the last dot. A name with no dot gives LastIndexOf -1, so the whole name is returned.
        /// Any exception gives null.
        /// </summary>
        private string GetSnapshotHashFromPath(string file)
        {
            try
            {
                var hash = Path.GetFileNameWithoutExtension(file);
                if (!string.IsNullOrEmpty(hash))
                {
                    hash = hash.Substring(hash.LastIndexOf('.') + 1);
                    return hash;
                }
            }
            catch
            {
            }
            return null;
        }

        public SnapshotElement GetLastSnapshot(Guid taskId)
        {
            // The list is newest first, so this is the newest snapshot of the task, disconnected
            // ones included, or null when the task has none.
            return GetSnapshotList().FirstOrDefault(snapshot => snapshot.TaskId == taskId);
        }

        public SnapshotElement GetLastSnapshot()
        {
            // The newest snapshot overall, or null when there are none.
            return GetSnapshotList().FirstOrDefault();
        }


        public void SuspendSaveSetStatus()
        {
            // The status is updated in the remoting config first. Then the offline flag is cleared
            // and persisted, and finally the in-memory status changes.
            RemotingConfig.UpdateSaveSetStatus(SaveSetID, SaveSetStatus.Suspended);
            SetIsBackupOffline(false); // UpdateSaveSetStatus must be called before (to avoid this call when soft open)
            Status = SaveSetStatus.Suspended;
        }

        public void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash)
        {
            try
            {
                // Downloads only when no valid local copy exists. Progress 10 is reported before
                // the download and 100 with Completed after it, each only when a client is given.
                if (IsSnapshotToDownload(snapshotHash))
                {
                    var hash = BlockData.HashToString(snapshotHash);

                    if (client != null)
                        client.RaiseReportDownload(this, new SimpleProgressEventArgs(10));

                    var databaseFolderPath = GetDatabaseFolderPath(SaveSetID);
                    if (!Directory.Exists(databaseFolderPath))
                        Directory.CreateDirectory(databaseFolderPath);

                    // The target is <database folder>\Snapshot.<hash>.db, the same pattern
                    // CleanSnapshotFiles parses.
                    string snapFile = string.Format(@"{0}\{1}", databaseFolderPath, string.Format(SnapshotFileName, hash));

                    HttpProtocolProvider.GetSnapshot(SaveSetID, snapshotId, snapFile);
                    if (client != null)
                        client.RaiseReportDownload(this, new SimpleProgressEventArgs(100) { Completed = true });
                }
            }
            catch (Exception e)
            {
                // Any failure sends error progress 0 to the client. Communication loss is rethrown
                // unchanged, and every other exception is wrapped in DataBaseException.
                if (client != null)
                    client.RaiseReportDownload(this, new SimpleProgressEventArgs(0) { HasError = true });

                if (e is CommunicationLostException)
                    throw;

                throw new DataBaseException(e);
            }
        }

        /// <summary>
        /// Tells whether the snapshot has to be downloaded (no valid local copy)
        /// </summary>
        /// <param name="snapshotHash"></param>
        /// <returns></returns>
        public bool IsSnapshotToDownload(byte[] snapshotHash)
        {
            var hash = BlockData.HashToString(snapshotHash);
            // The repository gets the hash and whether the synchronisation state is not None, and
            // returns the local file name to check.
            var filename = _saveSetRepository.GetSnapshotFilename(hash, SynchronizationState != SynchronizationState.None);

            // check if snapshot exists
            var downloadSnap = !File.Exists(filename);

            // check hash to prevent too small file
            if (!downloadSnap && !_saveSetRepository.CheckSnapshot(filename, UnityContainer.Resolve<GarraLia.ServiceCommon.Services.ICryptoService>(), hash))
            {
                // A local copy that fails the hash check is deleted so the download writes a fresh
                // one. If it cannot be deleted, the error is logged and rethrown.
                _logger.WarnFormat("Local copy of snapshot {0} has an invalid hash (# expected was {0})", hash);
                try
                {
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    _logger.ErrorFormat("Cannot delete snapshot {0}, {1}", hash, ex.Message);
                    throw;
                }
                downloadSnap = true;
            }

            return downloadSnap;
        }

        /// <summary>
        /// Loads the last snapshot of the given task
        /// </summary>
        /// <returns>True if a snapshot was found, else false</returns>
        public bool LoadLastSnapshot(IRemotingClient client, Guid taskId)
        {
            // Returns false when the task has no snapshot. WebException from building the snapshot
            // list is wrapped in DataBaseException, while LoadSnapshot does its own wrapping.
            try
            {
                var lastSnap = GetLastSnapshot(taskId);

                if (lastSnap == null)
                    return false;

                LoadSnapshot(client, lastSnap.Id, lastSnap.Hash);
                return true;
            }
            catch (WebException ex)
            {
                throw new DataBaseException(ex);
            }
        }

        /// <summary>
        /// True only for a disconnectable saveset whose synchronisation state is not None. In that
        /// case it also makes sure the disconnected repository exists. It reads IsDisconnectable,
        /// so preferences must already be loaded.
        /// </summary>
        private bool CheckDisconnectedRepository()
        {
            if (IsDisconnectable && SynchronizationState != SynchronizationState.None)
            {
                if (_disconnectedSaveSetRepository == null)
                    _disconnectedSaveSetRepository = new SaveSetRepository(GetDisconnectedDatabaseFolderPath(SaveSetID), SaveSetID);
                return true;
            }

            return false;
        }

        public IList<IReportInfo> GetBackupsInfos()
        {
            List<IReportInfo> result;

            // The main repository's backup reports are read first. The repository is disposed
            // right after materialising.
            using (var reportInfoRepo = _saveSetRepository.GetReportInfoRepository())
                result = reportInfoRepo.GetBackupsInfos(SaveSetID).ToList();


            //load disconnected informations
            if (CheckDisconnectedRepository())
            {
                // Disconnected reports come first in the union, and duplicates are dropped by
                // IReportInfo equality.
                using (var reportInfoRepo = _disconnectedSaveSetRepository.GetReportInfoRepository())
                    result = reportInfoRepo.GetBackupsInfos(SaveSetID).ToList().Union(result).ToList(); ;
            }

            return result;
        }

        public IList<IReportInfo> GetRestorationsInfos()
        {
            // Same pattern as GetBackupsInfos, applied to restoration reports.
            List<IReportInfo> result;
            using (var reportInfoRepo = _saveSetRepository.GetReportInfoRepository())
                result = reportInfoRepo.GetRestorationsInfos(SaveSetID).ToList();

            //load disconnected informations
            if (CheckDisconnectedRepository())
            {
                using (var reportInfoRepo = _disconnectedSaveSetRepository.GetReportInfoRepository())
                    result = reportInfoRepo.GetRestorationsInfos(SaveSetID).ToList().Union(result).ToList(); ;
            }

            return result;
        }

        public IList<IReportInfo> GetReportInfos()
        {
            // Without stored saveset info the result is empty. The main query uses the info's id,
            // while the disconnected query uses SaveSetID.
            var info = PreferencesManager.GetSaveSetInfo(SaveSetID);
            var result = new List<IReportInfo>();
            if (info != null)
            {
                using (var reportInfoRepo = _saveSetRepository.GetReportInfoRepository())
                    result = reportInfoRepo.GetReportInfos(info.SaveSetID).ToList();

                //load disconnected informations
                if (CheckDisconnectedRepository())
                {
                    using (var reportInfoRepo = _disconnectedSaveSetRepository.GetReportInfoRepository())
                        result = reportInfoRepo.GetReportInfos(SaveSetID).ToList().Union(result).ToList(); ;
                }
            }
            return result;
        }

        /// <summary>
        /// Tel when report is dettachable
        /// </summary>
        /// <param name="uuid"></param>
        /// <returns></returns>
        public bool IsDisconnectedReport(string uuid)
        {
            // True only when the disconnected repository is active and holds a report with this
            // uuid.
            if (CheckDisconnectedRepository())
            {
                using (var reportInfoRepo = _disconnectedSaveSetRepository.GetReportInfoRepository())
                    return reportInfoRepo.GetReportInfosByGuid(uuid) != null;
            }

            return false;
        }

        public void SetLocalStoragePath(string newPath)
        {
            try
            {
                // Storage under a root is laid out as <root>\local\<id> and <root>\content\<id>:
                // for id 42 and "E:\Backup" these are E:\Backup\local\42 and E:\Backup\content\42.
                var info = GetSaveSetInfo();
                var newLocalStoragePath = Path.Combine(newPath, "local", SaveSetID.ToString());
                var oldLocalStoragePath = Path.Combine(info.LocalStoragePath, "local", SaveSetID.ToString());
                var newBackupStoragePath = Path.Combine(newPath, "content", SaveSetID.ToString());
                var oldBackupStoragePath = Path.Combine(info.LocalStoragePath, "content", SaveSetID.ToString());
                var newFolderRoot = Path.GetPathRoot(newPath);
                var diskUsage = UnityContainer.Resolve<IFileSystem>().GetDiskUsage(newFolderRoot);

                // When the new root already has local data, it is accepted only if every listed
                // snapshot has a matching hashed file and the content and sequence folders pass
                // CheckLocalSaveSetPath. Free space is not checked on this branch.
                if (Directory.Exists(newLocalStoragePath))
                {
                    if (!CheckSnapshots(Path.Combine(newLocalStoragePath, "snapshot")) || !CheckLocalSaveSetPath(newLocalStoragePath))
                    {
                        throw new Exception(LocalizedStrings.Instance.change_backup_location_error1);
                    }
                    // The still-current LocalStoragePath is written into the new local folder.
                    // This must happen before LocalStoragePath is reassigned below.
                    if (Directory.Exists(oldBackupStoragePath) && !Directory.Exists(newBackupStoragePath))
                    {
                        //legacy indication code
                        SaveOldLocalStoragePath(newLocalStoragePath);
                    }
                }
                else
                {
                    // With no local data at the new root, the move is refused in three cases: new
                    // content exists while old local data also exists; neither content folder
                    // exists but old local data does; or no content exists anywhere while
                    // snapshots are listed.
                    if (Directory.Exists(newBackupStoragePath))
                    {
                        if (Directory.Exists(oldLocalStoragePath))
                        {
                            throw new Exception(LocalizedStrings.Instance.change_backup_location_error2);
                        }
                    }
                    else
                    {
                        if (Directory.Exists(oldLocalStoragePath))
                        {
                            throw new Exception(LocalizedStrings.Instance.change_backup_location_error3);
                        }
                        if (!Directory.Exists(oldBackupStoragePath) && GetSnapshotList().Any())
                        {
                            throw new Exception(LocalizedStrings.Instance.change_backup_location_error4);
                        }
                    }

                    // Free space is compared in bytes with >=, so equal values are refused: a
                    // TotalSize of 10 GB with exactly 10 GB free fails.
                    if (SaveSetElement.TotalSize >= (long)diskUsage.AvailableFreeSpace)
                    {
                        throw new Exception(string.Format(LocalizedStrings.Instance.local_storage_not_enough_free_space,
                                                          FormatHelper.FormatSizeToString(SaveSetElement.TotalSize)));
                    }
                }
                // The path is changed in memory, then in the saveset info, then the configuration
                // is saved. SetSaveSetInfo also copies IsBackupOffline back from the info.
                LocalStoragePath = newPath;
                info.LocalStoragePath = newPath;
                SetSaveSetInfo(info);
                PreferencesManager.SaveConfiguration(true);
            }
            catch (Exception e)
            {
                // Every refusal and failure is logged here and rethrown unchanged to the caller.
                _logger.Error("Error changing local storage path", e);
                throw;
            }
        }

        /// <summary>
        /// Every listed snapshot needs a file in the folder named exactly its numeric id whose
        /// content hash matches: snapshot 7 needs a file "7". An empty list gives true. A missing
        /// folder makes GetFiles throw.
        /// </summary>
        private bool CheckSnapshots(string snapshotpath)
        {
            var snaplist = GetSnapshotList();
            var cryptoService = UnityContainer.Resolve<ICryptoService>();
            var localSnapshots = Directory.GetFiles(snapshotpath).ToList();

            //Check all element in GetsnapList existe in localstorage    
            return snaplist.All(o => localSnapshots.Any(p =>
            {
                long result;
                return Int64.TryParse(Path.GetFileName(p), out result) && o.Id == result &&
                       CheckSnapshotHash(p, cryptoService, result, o.Hash);
            }));
        }

        /// <summary>
        /// Extracts every zip entry, one after another, into a single temp file, hashes that file
        /// and compares the bytes with the expected hash. Snapshot 7 uses Snapshot.7.db.garralia in
        /// the temp folder.
        /// </summary>
        private bool CheckSnapshotHash(string snapshotFilename, ICryptoService cryptoService, long snapid, IEnumerable<byte> expectedHash)
        {
            //Decompression temp file
            var tempFilename = Path.Combine(ApplicationPreferences.Server.TempFolder, string.Format(SnapshotFileName, snapid) + ".garralia");

            using (var zipArchive = new ZipArchive(File.OpenRead(snapshotFilename), ZipArchiveMode.Read))
            {
                using (var outstream = new FileStream(tempFilename, FileMode.Create, FileAccess.ReadWrite))
                {
                    foreach (var archiveEntry in zipArchive.Entries)
                    {
                        using (var entryStream = archiveEntry.Open())
                        {
                            // Entries are appended in archive order through a 2048-byte buffer, so
                            // several entries are hashed as one stream.
                            entryStream.CopyTo(outstream, 2048);
                        }
                    }
                }
            }

            // Check hash
            bool match;
            // The hash is compared byte for byte in order through SequenceEqual.
            using (var file = File.Open(tempFilename, FileMode.Open, FileAccess.Read))
            {
                match = cryptoService.Hash(file).SequenceEqual(expectedHash);
            }

            // A failure to delete the temp file is only logged, and the result of the comparison
            // is still returned.
            try
            {
                //Remove tempFile
                if (File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
            }
            catch (Exception ex)
            {
                _logger.WarnFormat("unable to delete file : {0} {1}", tempFilename, ex);
            }

            return match;
        }

        /// <summary>
        /// The path must exist and both its content and sequence folders must hold the same
        /// non-zero number of header_N and content_N files. Having header_1 and header_2 with
        /// content_1 and content_2 passes. Having only header_1 gives 1 against 0 and fails.
        /// </summary>
        private bool CheckLocalSaveSetPath(string localSaveSetPath)
        { 
            if(!Directory.Exists(localSaveSetPath))
            {
                return false;   
            }

            var newPathBackupStoragePath = Path.Combine(localSaveSetPath, "content");
            if (!Directory.Exists(newPathBackupStoragePath))
            {
                return false;
            }

            // The regex is anchored only at the end, so a path ending in header_12 counts and
            // header_12.tmp does not.
            var count = Directory.GetFiles(newPathBackupStoragePath, "header_*").Count(p => Regex.IsMatch(p, @"header_[0-9]+$", RegexOptions.IgnoreCase));
            var countContent = Directory.GetFiles(newPathBackupStoragePath, "content_*").Count(p => Regex.IsMatch(p, @"content_[0-9]+$", RegexOptions.IgnoreCase));
            if (count != countContent || count == 0)
            {
                return false;
            }

            var newPathBackupSequencePath = Path.Combine(localSaveSetPath, "sequence");
            if (!Directory.Exists(newPathBackupSequencePath))
            {
                return false;
            }

            count = Directory.GetFiles(newPathBackupSequencePath, "header_*").Count(p => Regex.IsMatch(p, @"header_[0-9]+$", RegexOptions.IgnoreCase));
            countContent = Directory.GetFiles(newPathBackupSequencePath, "content_*").Count(p => Regex.IsMatch(p, @"content_[0-9]+$", RegexOptions.IgnoreCase));
            if (count != countContent || count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the folder when needed, then overwrites Storagepath.txt with the current
        /// LocalStoragePath.
        /// </summary>
        private void SaveOldLocalStoragePath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            using (var streamWriter = new StreamWriter(Path.Combine(path, "Storagepath.txt"), false))
            {
                streamWriter.WriteLine(LocalStoragePath);
            }
        }

        #region SelectionManager 

        /// <summary>
        /// Gets a <see cref="SelectionManager"/>.
        /// </summary>
        public SelectionManager SelectionManager { get; private set; }

        /// <summary>
        /// Reset the <see cref="SelectionManager"/> client instance.
        /// </summary>
        public void ResetSelectionManager(bool isBackupMode)
        {
            // Refresh the drive mapping cache when the last user has changed
            if (ApplicationPreferences != null)
            {
                // The drive mapping cache is refreshed for the last user's SID before the new
                // manager loads its selections.
                GarroTia.IOSystem.Impersonation.ImpersonationProxy.RefreshDriveMappingCache(ApplicationPreferences.Local.LastUserSID);
            }

            // A new manager is built on every call. BuildUp injects its dependencies,
            // RegisterInstance makes later resolves of SelectionManager return this instance, and
            // ReloadSelections runs last, once injection is done.
            SelectionManager = new SelectionManager(isBackupMode, SaveSetID);
            UnityContainer.BuildUp(SelectionManager);
            
            ////Override last registered selection manager
            UnityContainer.RegisterInstance(SelectionManager);

            SelectionManager.ReloadSelections();
        }

        /// <summary>
        /// Save the <see cref="SelectionManager"/> in the storage file.
        /// </summary>
        public void SaveSelectionManager()
        {
            // This and the other selection methods throw InstanceNotFoundException until
            // ResetSelectionManager or SetSelectionItems has created a manager.
            if (SelectionManager == null)
                throw new InstanceNotFoundException("SaveSelectionManager : SelectionManager instance not found");

            SelectionManager.Save();
        }
        /// <summary>
        /// Toggle the selection state.
        /// </summary>
        /// <param name="selectionPath">The file path to toggle.</param>
        /// <param name="type">The <see cref="FileAttributeType" /> of the file.</param>
        /// <returns>The <see cref="SelectionItemState">new state.</see></returns>
        public SelectionItemState ToggleSelectionState(string selectionPath, FileAttributeType type)
        {
            if (SelectionManager == null)
                throw new InstanceNotFoundException("ToggleSelectionState : SelectionManager instance not found");

            return SelectionManager.ToggleState(selectionPath, type);
        }

        /// <summary>
        /// Retrieve the selection state.
        /// </summary>
        /// <param name="selectionPath">The file path to toggle.</param>
        /// <param name="type">The <see cref="FileAttributeType" /> of the file.</param>
        /// <returns>The <see cref="SelectionItemState">current state.</see></returns>
        public SelectionItemState GetSelectionState(string selectionPath, FileAttributeType type)
        {
            if (SelectionManager == null)
                throw new InstanceNotFoundException("GetSelectionState : SelectionManager instance not found");

            return SelectionManager.GetState(selectionPath, type);
        }

        /// <summary>
        /// Retrieve the user selection list.
        /// </summary>
        /// <returns>The user selection list.</returns>
        public IList<ISelectionItem> GetSelectionItems()
        {
            if (SelectionManager == null)
                throw new InstanceNotFoundException("GetSelectionItems : SelectionManager instance not found");

            return SelectionManager.GetSelectionsItems(null);
        }

        /// <summary>
        /// Save the user selection list for the specified mode.
        /// </summary>
        /// <param name="isBackupMode">Indicates if the selection is for backup or restore.</param>
        /// <param name="selections">The user selection list.</param>
        public void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections)
        {
            // Unlike the other selection methods, this one creates the manager when missing. An
            // existing manager keeps its original mode, and isBackupMode is then ignored.
            if (SelectionManager == null)
            {
                SelectionManager = new SelectionManager(isBackupMode, SaveSetID);
                UnityContainer.BuildUp(SelectionManager);

                UnityContainer.RegisterInstance(SelectionManager);
            }

            SelectionManager.SetSelections(selections);
        }

        #endregion
        /// <summary>
        /// Get List of backup selection items excluded
        /// </summary>
        /// <returns></returns>
        public IList<FileItem> GetExcludedItems()
        {
            // Keeps non-neutral, non-directory selections marked Excluded, sorted by path. Each
            // becomes a FileItem with zero numeric fields.
            return GetBackupSelections()
                .Where(p => p.State != SelectionItemState.Neutral && p.Type != FileAttributeType.Directory)
                .OrderBy(p => p.ItemPath)
                .ToList()
                .Where(s => s.Excluded)
                .Select(fileInfo => new FileItem(fileInfo.ItemPath, 0, 0, 0))
                .ToList();
        }

        /// <summary>
        /// Get List of backup selection groups excluded
        /// </summary>
        /// <returns></returns>
        public IList<GroupItem> GetExcludedGroups()
        {
            // Same selection as GetExcludedItems but for directories. Name and VirtualPath both
            // take the item path.
            return GetBackupSelections()
                .Where(p => p.State != SelectionItemState.Neutral && p.Type == FileAttributeType.Directory)
                .OrderBy(p => p.ItemPath)
                .ToList()
                .Where(s => s.Excluded)
                .Select(gr => new GroupItem { VirtualPath = gr.ItemPath, Name = gr.ItemPath })
                .ToList();
        }

        /// <summary>
        /// Gets the not restorable Items (UnAuthorized)
        /// </summary>
        /// <returns></returns>
        public IList<FileItem> GetNotSavedItems(SnapshotElement snapshot)
        {
            // The snapshot database is opened by hash, id and disconnected flag. ToList runs
            // inside the using block, so the query completes before the repository is disposed.
            using (var fileRepo = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected))
            {
                fileRepo.CloseSession();
                // Each file becomes a FileItem carrying its full name, a zero, its modification
                // ticks and its size.
                return fileRepo
                    .GetNotRestorableFiles()
                    .Select(fileInfo =>
                        new FileItem(
                            fileInfo.FullName,
                            0,
                            fileInfo.ModificationDate.Ticks,
                            fileInfo.Size))
                    .ToList();
            }
        }

        /// <summary>
        /// Get the list of not restorable Groups (UnAuthorized)
        /// </summary>
        /// <param name="snapshot"></param>
        /// <returns></returns>
        public IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot)
        {
            using (var fileRepo = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected))
            {
                return fileRepo.GetNotRestorableGroups().ToList();
            }
        }

        private IEnumerable<FileGroup> GetFileGroups()
        {
            // File groups are read from the remoting config each call, with no caching here.
            return ServiceLocator.Current.GetInstance<IRemotingConfig>().GetFileGroups();
        }

        /// <summary>
        /// Returns the FileSystemState for a given file/folder.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="type"></param>
        /// <param name="fileFilters"></param>
        /// <returns></returns>
        public FileSystemState GetFileSystemState(string path, FileAttributeType type, IList<FileFilter> fileFilters)
        {
            if (SelectionManager == null)
                throw new InstanceNotFoundException("GetSelectionItems : SelectionManager instance not found");

            return SelectionManager.GetFileSystemState(path, type, fileFilters, GetFileGroups());
        }

        public void SaveLastSnapshotHash(Guid taskId, string snapshotHash)
        {
            // Stored per saveset and task. CleanSnapshotFiles keeps only the snapshot databases
            // whose hashes are recorded here.
            RemotingConfig.SaveLastSnapshotHash(SaveSetID, taskId, snapshotHash);
        }

        public string GetLastSnapshotHash(Guid taskId)
        {
            return RemotingConfig.GetLastSnapshotHash(SaveSetID, taskId);
        }

        public void SaveNtfsUsnInfos(Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos)
        {
            // Stored per saveset and task. DeleteSnapshot resets this data for the snapshot it
            // removes.
            RemotingConfig.SaveNtfsUsnInfos(SaveSetID, taskId, ntfsUsnInfos);
        }

        public List<NtfsUsnInfo> GetNtfsUsnInfos(Guid taskId)
        {
            return RemotingConfig.GetNtfsUsnInfos(SaveSetID, taskId);
        }

        public void SetDisconnectedBackup(SynchronizationState value)
        {
            // Setting None makes SynchronizationState None. That turns off the synchronisation
            // phase in Backup, the merges of disconnected snapshots and reports, and the
            // disconnected snapshot file location.
            RemotingConfig.SetSynchronizationState(SaveSetID, value);
        }

        public void Sync(IMessage client)
        {
            try
            {
                _isIdleEvent.Reset();
                // A standalone synchronisation gets a fresh random task id and storageLimited
                // false. Failures are only logged and never reported to the client.
                _syncProcess = new SynchroniseProcess(UnityContainer, this, client, false, Guid.NewGuid());
                if (CheckLicence())
                {
                    _syncProcess.Synchronise(HttpProtocolProvider);
                }
                _syncProcess = null;
            }
            catch (Exception e)
            {
                _logger.Error("Error during Sync", e);
            }
            finally
            {
                _syncProcess = null;
                _backupProcess = null;
                _isIdleEvent.Set();
            }
        }

        public SynchronizationState SynchronizationState
        {
            get
            {
                 // Read from the remoting config on every access, so a change made through
                 // SetDisconnectedBackup shows up at once.
                 return RemotingConfig.GetSynchronizationState(SaveSetID);
            }
        }

        #region Disconnection management

        /// <summary>
        /// Clean disconnected folder
        /// </summary>
        public void CleanDisconnectedFolder(string oldDisconnectedPath = null)
        {
            try
            {
                // The state is set to None synchronously before the folder deletion is queued.
                // This catch covers only these two steps, because the deletion runs later on a
                // thread-pool thread.
                SetDisconnectedBackup(SynchronizationState.None);
                ThreadPool.QueueUserWorkItem(th =>
                {
                    // The path is worked out when the worker runs. With an old root such as
                    // "D:\Old" and id 42 it becomes D:\Old\Disconnected\42.
                    var path = DisconnectedStoragePath;
                    if (oldDisconnectedPath != null)
                    {
                        path = Path.Combine(oldDisconnectedPath, string.Format(@"{0}\{1}", "Disconnected", SaveSetID));
                    }
                    UnityContainer.Resolve<IFileSystem>().Directory.Delete(path, true, false);
                });
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Error while cleanning folder '{0}'", DisconnectedStoragePath), e);
            }
        }

        #endregion
        #region Communication with server

        /// <summary>
        /// Used to delete snapshots remotly
        /// </summary>
        /// <param name="snapshot"></param>
        public void DeleteSnapshot(SnapshotElement snapshot)
        {
            try
            {
                // The server deletes the snapshot first and returns storage figures, which refresh
                // the cached count and size before the NTFS USN data for that snapshot is reset.
                // On failure nothing local changes, and the error is logged and rethrown.
                var storageInfo = HttpProtocolProvider.DeleteSnapshot(SaveSetID, snapshot.Id, snapshot.TaskId);
                SaveSetElement.FileCount = storageInfo.BackupFileCount;
                SaveSetElement.TotalSize = storageInfo.StorageUsed;
                RemotingConfig.ResetNtfsUsnInfo(SaveSetID, snapshot);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format("Cannot delete snapshot '{0}' : {1}", snapshot.Id, e.Message), e);
                throw;
            }
        }

        #endregion
        #endregion
    }
}
