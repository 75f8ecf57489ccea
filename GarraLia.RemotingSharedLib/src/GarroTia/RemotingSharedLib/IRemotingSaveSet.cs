/*
 * Declares the client's view of one server save set, together with the delegates and enums that
 * carry progress and messages. IRemotingSaveSet combines ISaveSet, ISelectionBrowser and
 * IDisposable, so one object runs backups and restores and also lets a client browse and select
 * files. Browsing is token based: StartLoadingBranch or StartLoadingGroup returns a long token,
 * the caller passes that token with a timeout to pull batches of items, and StopLoadingBranch or
 * StopLoadingGroup ends the load. Long-running calls such as Backup, Restore and AnalyzeSelection
 * are OneWay, so results come back through the IMessage or IRemotingClient argument, not through a
 * return value.
 */
using System;
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using System.Collections;
using GarroTia.RemotingSharedLib.Utils;
using System.IO;
using System.ComponentModel;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.ComputerContent;
using GarroTia.RemotingSharedLib.Business.ComputerContent.Repository;
using GarroTia.RemotingSharedLib.Business.ComputerContent.Volumes;
using GarroTia.RemotingSharedLib.Business.ComputerContent.System;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.ComputerContent.Shares;
using GarroTia.RemotingSharedLib.Commands;
using GarroTia.RemotingSharedLib.Utils.Network;
using Net = GarroTia.RemotingSharedLib.Utils.Network;
using Task = GarroTia.RemotingSharedLib.Business.SaveSetContent.IScheduleTask;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using System.Runtime.Remoting.Messaging;
using GarroTia.RemotingSharedLib.Securities;
using GarroTia.RemotingSharedLib.Transfers;
using Microsoft.Win32;
using GarraLia.Localization;
using GarraLia.Localization.BusinessException;
using GarraLia.Utils;
using GarraLia.Utils.Helpers;
using GarraLia.Utils.Security;
using ApplicationException = GarraLia.Localization.BusinessException.ApplicationException;
using static GarroTia.RemotingSharedLib.Constants.ConstantsSelection;
using static GarroTia.RemotingSharedLib.Constants.ConstantsBusiness;
using static GarroTia.RemotingSharedLib.Constants.ConstantsSystem;
using static GarraLia.Utils.Constants.ConstantsApplication;
using static GarroTia.RemotingSharedLib.Constants.ConstantsReport;
using static GarroTia.RemotingSharedLib.Constants.ConstantsTransfer;

namespace GarroTia.RemotingSharedLib
{
	/// <summary>
	/// What a window does when closed; its implicit values run from 0 for Close to 3 for Show.
	/// </summary>
	[Serializable]
	public enum WindowCloseAction
    {
        Close,
        Hide,
        Minimize,
        Show
    }

    public delegate void ProgressScanHandler(object sender, ProgressDirectoryScanArgs e);

    /// <summary>
    /// Two progress phases, Running and End, with the values 0 and 1.
    /// </summary>
    [Serializable]
    public enum ProgressState
    {
        Running,
        End
    }

    public delegate void ProgressTransferHandler(object sender, ProgressTransferArgs e);

    public delegate void ProgressHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Unlike the other handlers here, this one takes no sender, only the event args.
    /// </summary>
    public delegate void MessageEventHandler(MessageEventArgs e);

    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    /// <summary>
    /// Kinds of message event. NetworkError is marked Obsolete but keeps its place, because
    /// removing it would renumber every member after it.
    /// </summary>
    [Serializable]
    public enum MessageEventType
    {
        Default,
        DontStartTaskWhileOnBattery,
        BackupError,
        RestoreError,
        [Obsolete]
        NetworkError,
        LoadSavesetError,
        ShutdownNow,
        RestartAfterUpdate,
        MaintenanceMode,
        UpdateSaveSetStatus
    }
    /// <summary>
    /// Selection and browsing operations for the save set identified by SaveSetId.
    /// </summary>
    public interface ISelectionBrowser
    {
        long SaveSetId { get; }
        IEnumerable<FileFilter> GetFileFiltersForSelection();
        IPreferencesManager PreferencesManager { get; }
        ISaveSetPreferences SaveSetPreferences { get; set; }
        void SavePreferences();

        void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters);
        void CancelSelectionCounters();
        void CancelSelectionCounter(string path);
        [OneWay]
        void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem, string id, SnapshotElement snapshot = null, string letterDrive = null);
        /// <summary>
        /// Unlike the group variant above, this method is not OneWay, so the caller waits for it to
        /// return. It still returns nothing, so any counts have to come back through client or
        /// other members.
        /// </summary>
        void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem, string id, IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null, string letterDrive = null);

        long StartLoadingBranch(string path, ScanOptions scanOptions, IEnumerable<FileFilter> fileFilters = null, SnapshotElement snapshot = null, string letterDrive = null);

        /// <summary>
        /// Call this repeatedly with the token from StartLoadingBranch; each call passes a timeout
        /// as an int whose unit the signature does not give.
        /// </summary>
        List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout);

        void StopLoadingBranch(long branchToken);

        long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null);

        List<GroupItem> GetNextGroupItems(long branchToken, int timeout);

        List<FileItem> GetGroupFileItems(long branchToken, int timeout);

        void StopLoadingGroup(long groupToken);

        /// <summary>
        /// The result is a set of FileSystemState flags, so one path can report several problems at
        /// once, and None means no flag is set.
        /// </summary>
        FileSystemState GetFileSystemState(string path, FileAttributeType type, IList<FileFilter> fileFilters);
        List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive);

        Dictionary<QuickAccessFolders, string> GetQuickAccessFolders();

        /// <summary>
        /// Fills the caller's array through ref and also returns a dictionary. Because the array is
        /// passed by ref it may be replaced, so read it only after the call returns.
        /// </summary>
        Dictionary<QuickAccessFolders, bool> GetVisibleRoots(ref bool[] visibleRoots, long? granularGroupId, Dictionary<QuickAccessFolders, string> quickAccessFolders, SnapshotElement snapshot, string letterDrive = null);

        void ResetSelectionManager(bool isBackupMode);

        void SaveSelectionManager();

        /// <summary>
        /// Returns the state that results from the toggle, so the caller need not call
        /// GetSelectionState again.
        /// </summary>
        SelectionItemState ToggleSelectionState(string selectionPath, FileAttributeType type);
        SelectionItemState GetSelectionState(string selectionPath, FileAttributeType type);
        IList<ISelectionItem> GetSelectionItems();

        void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections);

        IList<FileItem> GetExcludedItems();

        IList<FileItem> GetNotSavedItems(SnapshotElement snapshot);
        IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot);

        IList<GroupItem> GetExcludedGroups();

        void DisposeDiskAnalyzer();

        /// <summary>
        /// One-way analysis: results are fetched later through the Get...AnalysisResult methods,
        /// and CancelSelectionAnalysis stops the analysis.
        /// </summary>
        [OneWay]
        void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IEnumerable<FileFilter> fileFilters);

        [OneWay]
        void CancelSelectionAnalysis();

        /// <summary>
        /// The result is sorted by the property named in sortProperty, in the direction given by
        /// sortDirection.
        /// </summary>
        IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);

        IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);

        IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter);
        void EndApplicationsBrowsing();
    }
    /// <summary>
    /// Represents a remoting connection to a server's save set
    /// </summary>
    public interface IRemotingSaveSet : ISaveSet, ISelectionBrowser, IDisposable
    {
        IApplicationPreferences ApplicationPreferences { get; set; }
        bool IsBackupOffline { get;  }
        DateTime? GetNextBackupFireUTCTime();
        /// <summary>
        /// Task here is the alias for IScheduleTask declared in the usings, not
        /// System.Threading.Tasks.Task.
        /// </summary>
        DateTime? GetNextFireTimeUTC(Task task, DateTime after);
        /// <summary>
        /// Pair with UnRegisterOperationHandler and pass the same client object to remove it.
        /// </summary>
        void RegisterOperationHandler(IMessage client);
        void UnRegisterOperationHandler(IMessage client);
        /// <summary>
        /// Uses the EventHandler shape, so it can be attached directly to an event.
        /// </summary>
        void BackupEnded(object sender, EventArgs e);
        void RestorationEnded(object sender, EventArgs e);

        /// <summary>
        /// Starts the backup process on the remotely connected server
        /// </summary>
        [OneWay]
        void Backup(IMessage client, bool storageLimited);

        /// <summary>
        /// Starts the restoration process on the current machine
        /// </summary>
        /// <param name="restorePath">Path where to restore</param>
        /// <param name="restoreOptions">Restoration preferences</param>
        [OneWay]
        void Restore(IMessage client, String restorePath, RestoreOptions restoreOptions);

        ISaveSetExt SaveSetExt { get; }

        void RescheduleTasks();

        void CancelDownloadReport();

        bool IsLocalDriveConnected(string localStoragePath);
        void RenameSaveSet(string newName);

        /// <summary>
        /// Unlike the one-way Search on IRemotingServer, this method runs synchronously and reports
        /// cancellation through the out flag, which must be assigned before it returns.
        /// </summary>
        void Search(string searchText, IRemotingClient client, out bool cancelled);

        void CancelSearch();

        void SetLocalStoragePath(string newPath);
        void StatusUpdated();
        void CleanDisconnectedFolder(string oldDisconnectedPath = null);
        void DeleteSnapshot(SnapshotElement snapshot);
	}
}
