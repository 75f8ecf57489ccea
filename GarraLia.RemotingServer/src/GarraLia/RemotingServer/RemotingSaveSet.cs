/*
 * Exposes one service-side save set to remoting clients: the class derives from
 * MarshalByRefObject, so clients hold a proxy and every member runs here and reaches the
 * IServiceSaveSet given to the constructor. Apart from DeleteSnapshot, InitializeLifetimeService
 * and the empty Dispose, every member forwards its arguments and result unchanged and adds no
 * state, locking or validation. DeleteSnapshot is the one member with extra steps: after the
 * delete, it resolves an HTTP protocol provider and the service configuration from the container
 * to refresh the stored last-snapshot hash of the snapshot's task. The Container property is
 * filled by Unity property injection and is read only by DeleteSnapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Unity;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Unity;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Protocols;

namespace GarraLia.RemotingServer
{
	/// <summary>
	/// Remoting facade over one IServiceSaveSet, handed to clients by reference so each call runs
	/// in the service process.
	/// </summary>
	public class RemotingSaveSet : MarshalByRefObject, IRemotingSaveSet, ISelectionBrowser, IDisposable
	{
		/// <summary>
		/// The wrapped service save set, assigned once in the constructor and never replaced. It is
		/// not null-checked, so a null argument surfaces as a NullReferenceException on the first
		/// forwarded call rather than at construction.
		/// </summary>
		private IServiceSaveSet _saveSet;

		/// <summary>
		/// Read only by DeleteSnapshot, to resolve IHttpProtocolProvider and IServiceConfig. Unity
		/// sets it when it builds the object, so an instance created with new leaves it null, and
		/// DeleteSnapshot would then throw once it reaches the hash refresh.
		/// </summary>
		[Dependency]
		public IUnityContainer Container { get; set; }

		public RemotingSaveSet(IServiceSaveSet saveset)
		{
			_saveSet = saveset;
		}

        /// <summary>
        /// Returns null so the lease of the remote object never expires
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public bool SavePermissions
		{
			get
			{
				return _saveSet.SavePermissions;
			}
		}

		#region IRemotingSaveSet Members

		public string SaveSetName
		{
			get
			{
				return _saveSet.SaveSetName;
			}
		}

		public int BackupOrder
		{
			get
			{
				return _saveSet.BackupOrder;
			}
			// Writes straight into the service save set; nothing is cached here, so the next get
			// returns whatever the service object now holds.
			set
			{
				_saveSet.BackupOrder = value;
			}
		}

		public SaveSetElement SaveSetElement
		{
			get
			{
				return _saveSet.SaveSetElement;
			}
		}

		public bool IsDisconnectable
		{
			get
			{
				return _saveSet.IsDisconnectable;
			}
		}

		public SaveSetStatus Status
		{
			get
			{
				return _saveSet.Status;
			}
		}

		public SaveSetStorageType StorageType
		{
			get
			{
				return _saveSet.StorageType;
			}
		}

		public string LocalStoragePath
		{
			get
			{
				return _saveSet.LocalStoragePath;
			}
		}

		public SaveSetType SaveSetType
		{
			get
			{
				return _saveSet.SaveSetType;
			}
		}

        public bool IsBackupOffline
        {
            get
            {
                return _saveSet.IsBackupOffline;
            }
        }
        #endregion

        #region ISelectionBrowser Members

        public long SaveSetID
		{
			get { return _saveSet.SaveSetID; }
		}

		public ISaveSetPreferences SaveSetPreferences
		{
			get { return _saveSet.SaveSetPreferences; }
			// The assigned preferences object goes to the service save set as received; this
			// setter does not call SavePreferences, which is a separate forwarded method.
			set { _saveSet.SaveSetPreferences = value; }
		}

		/// <summary>
		/// client and fileFilters pass through unchanged and no analysis state is kept here.
		/// CancelSelectionAnalysis and the result getters (GetFilesAnalysisResult,
		/// GetFoldersAnalysisResult, GetVirtualMachinesAnalysisResult) all reach the same wrapped
		/// object.
		/// </summary>
		public void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IList<FileFilter> fileFilters)
		{
			_saveSet.AnalyzeSelection(selections, client, fileFilters);
		}

		public void Backup(Guid taskGuid)
		{
            _saveSet.Backup(taskGuid);
		}

		public void CancelBackup()
		{
            _saveSet.CancelBackup();
		}

		public void CancelDownloadReport()
		{
            _saveSet.CancelDownloadReport();
		}

		public void CancelRestore()
		{
            _saveSet.CancelRestore();
		}

		public void CancelSelectionAnalysis()
		{
			_saveSet.CancelSelectionAnalysis();
		}

		public void CancelSelectionCounter(string path)
		{
			_saveSet.CancelSelectionCounter(path);
		}

		public void CancelSelectionCounters()
		{
			_saveSet.CancelSelectionCounters();
		}

		public void CancelSynchronisation()
		{
            _saveSet.CancelSynchronisation();
		}

		/// <summary>
		/// A call without an argument forwards null; no default path is chosen at this level.
		/// </summary>
		public void CleanDisconnectedFolder(string oldDisconnectedPath = null)
		{
            _saveSet.CleanDisconnectedFolder(oldDisconnectedPath);
		}

		public void DeleteScheduledTask(Guid taskId)
		{
            _saveSet.DeleteScheduledTask(taskId);
		}

		/// <summary>
		/// Deletes through the service save set first, then refreshes the saved hash of that task's
		/// last snapshot.
		/// </summary>
		public void DeleteSnapshot(SnapshotElement snapshot)
		{
            _saveSet.DeleteSnapshot(snapshot);

            // Updating last snapshot hash
            if(_saveSet.SaveSet.LoadLastSnapshot(null, snapshot.TaskId))
            {
                // Both services are resolved from Container on each call rather than held in
                // fields. The hash is fetched by save set ID and task ID and written back under
                // the same pair.
                string hash = Container.Resolve<IHttpProtocolProvider>().GetLastTaskSnapshotHash(_saveSet.SaveSetID, snapshot.TaskId);
                Container.Resolve<IServiceConfig>().SaveLastSnapshotHash(_saveSet.SaveSetID, snapshot.TaskId, hash);
            }
		}

		/// <summary>
		/// Releases nothing: the wrapped IServiceSaveSet is neither disposed nor detached, so
		/// disposing this facade leaves the service object as it was.
		/// </summary>
		public void Dispose()
		{
            
		}

		public void DisposeDiskAnalyzer()
		{
			_saveSet.DisposeDiskAnalyzer();
		}

		public void EndApplicationsBrowsing()
		{
			_saveSet.EndApplicationsBrowsing();
		}

		public IList<ISelectionItem> GetBackupSelections()
		{
			return _saveSet.GetBackupSelections();
		}

		public IList<IReportInfo> GetBackupsInfos()
		{
			return _saveSet.GetBackupsInfos();
		}

		public string GetComputerId()
		{
			return _saveSet.GetComputerId();
		}

		public IList<GroupItem> GetExcludedGroups()
		{
			return _saveSet.GetExcludedGroups();
		}

		public IList<FileItem> GetExcludedItems()
		{
			return _saveSet.GetExcludedItems();
		}

		public IEnumerable<FileFilter> GetFileFiltersForSelection()
		{
			return _saveSet.GetFileFiltersForSelection();
		}

		public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
		{
			return _saveSet.GetFilesAnalysisResult(filters, sortProperty, sortDirection);
		}

		public FileSystemState GetFileSystemState(string path, FileAttributeType type, IList<FileFilter> fileFilters)
		{
			return _saveSet.GetFileSystemState(path, type, fileFilters);
		}

		public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection)
		{
			return _saveSet.GetFoldersAnalysisResult(filters, sortProperty, sortDirection);
		}

		/// <summary>
		/// The long token and timeout are forwarded as given; the wrapped save set interprets both.
		/// </summary>
		public List<FileItem> GetGroupFileItems(long branchToken, int timeout)
		{
			return _saveSet.GetGroupFileItems(branchToken, timeout);
		}

		public SnapshotElement GetLastSnapshot()
		{
			return _saveSet.GetLastSnapshot();
		}

		public DateTime? GetNextBackupFireUTCTime()
		{
			return _saveSet.GetNextBackupFireUTCTime();
		}

		/// <summary>
		/// Paging call for a branch load, where the long token and timeout go unchanged to the
		/// wrapped save set, which interprets both.
		/// </summary>
		public List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout)
		{
			return _saveSet.GetNextBranchItems(branchToken, timeout);
		}

		public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
		{
			return _saveSet.GetNextGroupItems(branchToken, timeout);
		}

		public IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot)
		{
			return _saveSet.GetNotSavedGroups(snapshot);
		}

		public IList<FileItem> GetNotSavedItems(SnapshotElement snapshot)
		{
			return _saveSet.GetNotSavedItems(snapshot);
		}

		public Dictionary<QuickAccessFolders, string> GetQuickAccessFolders()
		{
			return _saveSet.GetQuickAccessFolders();
		}

		public List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive)
		{
			return _saveSet.GetRestorableVirtualMachine(snapshot, letterDrive);
		}

		public IList<IReportInfo> GetRestorationsInfos()
		{
			return _saveSet.GetRestorationsInfos();
		}

		public SaveSetInfo GetSaveSetInfo()
		{
			return _saveSet.GetSaveSetInfo();
		}

		public IList<IScheduleTask> GetScheduleTasks()
		{
			return _saveSet.GetScheduleTasks();
		}

		public IList<ISelectionItem> GetSelectionItems()
		{
			return _saveSet.GetSelectionItems();
		}

		public SelectionItemState GetSelectionState(string selectionPath, FileAttributeType type)
		{
			return _saveSet.GetSelectionState(selectionPath, type);
		}

		public IList<ISelectionItem> GetSelectionsWithFilters()
		{
			return _saveSet.GetSelectionsWithFilters();
		}

		public List<SnapshotElement> GetSnapshotList(string letterDrive = null)
		{
			return _saveSet.GetSnapshotList(letterDrive);
		}

		public IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter)
		{
			return _saveSet.GetVirtualMachinesAnalysisResult(filter);
		}

		/// <summary>
		/// visibleRoots is passed by ref straight through, so an array the service assigns or
		/// changes reaches the caller too, alongside the returned dictionary.
		/// </summary>
		public Dictionary<QuickAccessFolders, bool> GetVisibleRoots(ref bool[] visibleRoots, long? granularGroupId, Dictionary<QuickAccessFolders, string> quickAccessFolders, SnapshotElement snapshot, string letterDrive = null)
		{
			return _saveSet.GetVisibleRoots(ref visibleRoots, granularGroupId, quickAccessFolders, snapshot, letterDrive);
		}

		public bool IsLocalDriveConnected(string localStoragePath)
		{
			return _saveSet.IsLocalDriveConnected(localStoragePath);
		}

        public bool IsSnapshotToDownload(byte[] snapshotHash)
        {
            return _saveSet.IsSnapshotToDownload(snapshotHash);
        }

		/// <summary>
		/// snapshotId and snapshotHash go through as given. IsSnapshotToDownload takes the same
		/// kind of byte array hash, and both calls are answered by the wrapped save set.
		/// </summary>
		public void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash)
		{
            _saveSet.LoadSnapshot(client, snapshotId, snapshotHash);
		}

		public void Reconnect()
		{
            _saveSet.Reconnect();
		}

		public void ResetSelectionManager(bool isBackupMode)
		{
			_saveSet.ResetSelectionManager(isBackupMode);
		}

		public void Restore(string restorePath, RestoreOptions restoreOptions)
		{
            _saveSet.Restore(restorePath, restoreOptions);
		}

		public void SavePreferences()
		{
			_saveSet.SavePreferences();
		}

		public void SaveSelectionManager()
		{
			_saveSet.SaveSelectionManager();
		}

		public void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters)
		{
			_saveSet.SetBackupFileFilters(fileFilters);
		}

		public void SetBackupSelection(IList<ISelectionItem> selectionItems)
		{
            _saveSet.SetBackupSelection(selectionItems);
		}

		public void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples)
		{
			_saveSet.SetFileFiltersForPaths(filterTuples);
		}

		public void SetLocalStoragePath(string newPath)
		{
            _saveSet.SetLocalStoragePath(newPath);
		}

		public void SetSaveSetInfo(SaveSetInfo info)
		{
			_saveSet.SetSaveSetInfo(info);
		}

		public void SetScheduleTasks(IList<IScheduleTask> tasksList)
		{
			_saveSet.SetScheduleTasks(tasksList);
		}

		public void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections)
		{
			_saveSet.SetSelectionItems(isBackupMode, selections);
		}

		/// <summary>
		/// Neither client nor id is kept here, so CancelSelectionCounter(path) and
		/// CancelSelectionCounters work only through the wrapped save set. Omitted snapshot and
		/// letterDrive arrive there as null.
		/// </summary>
		public void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem, string id, IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null, string letterDrive = null)
		{
			_saveSet.StartCountBackupSelectionFiles(client, selectionItem, id, fileFilters, scanOptions, snapshot, letterDrive);
		}

		public void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem, string id, SnapshotElement snapshot = null, string letterDrive = null)
		{
			_saveSet.StartCountBackupSelectionFilesForGroup(client, selectionItem, id, snapshot, letterDrive);
		}

		/// <summary>
		/// Returns the wrapped save set's long token unchanged. GetNextBranchItems and
		/// StopLoadingBranch take a long token and forward it to the same object, so the token only
		/// has meaning there.
		/// </summary>
		public long StartLoadingBranch(string path, ScanOptions scanOptions, IEnumerable<FileFilter> fileFilters = null, SnapshotElement snapshot = null, string letterDrive = null)
		{
			return _saveSet.StartLoadingBranch(path, scanOptions, fileFilters, snapshot, letterDrive);
		}

		/// <summary>
		/// Same pattern as StartLoadingBranch: the returned long comes from the wrapped save set,
		/// and GetNextGroupItems, GetGroupFileItems and StopLoadingGroup forward their long tokens
		/// back to it.
		/// </summary>
		public long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null)
		{
			return _saveSet.StartLoadingGroup(path, snapshot, letterDrive);
		}

		public void StopLoadingBranch(long branchToken)
		{
			_saveSet.StopLoadingBranch(branchToken);
		}

		public void StopLoadingGroup(long groupToken)
		{
			_saveSet.StopLoadingGroup(groupToken);
		}

		/// <summary>
		/// Returns the state the service reports after toggling. Nothing is cached here, so a later
		/// GetSelectionState asks the service again.
		/// </summary>
		public SelectionItemState ToggleSelectionState(string selectionPath, FileAttributeType type)
		{
			return _saveSet.ToggleSelectionState(selectionPath, type);
		}

		#endregion
	}
}
