/*
 * Contract for browsing live or snapshot file systems, editing a saveset's backup or restore
 * selection, and analysing it. Explorer loading is token based: StartLoadingBranch or
 * StartLoadingGroup returns a long token, GetNext calls with a timeout fetch items as lists, and
 * StopLoading ends the load. Three members are OneWay, so a remoting caller returns at once and
 * receives neither a result nor an exception.
 */
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business;
using System.ComponentModel;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.RemotingSharedLib
{
    public interface ISelectionBrowser
    {
        long SaveSetID { get; }

        ISaveSetPreferences SaveSetPreferences { get; set; }
        IEnumerable<FileFilter> GetFileFiltersForSelection();
        void SavePreferences();
        void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters);
        void CancelSelectionCounters();
        void CancelSelectionCounter(string path);
        Dictionary<QuickAccessFolders, string> GetQuickAccessFolders();
        /// <summary>
        /// visibleRoots is passed by ref so the callee can replace the array; granularGroupId may
        /// be null, and letterDrive defaults to null.
        /// </summary>
        Dictionary<QuickAccessFolders, bool> GetVisibleRoots(ref bool[] visibleRoots, long? granularGroupId, Dictionary<QuickAccessFolders, string> quickAccessFolders, SnapshotElement snapshot, string letterDrive = null);
        void DisposeDiskAnalyzer();
        IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter);
        void EndApplicationsBrowsing();

        // get the size of selectionItem in backup mode and update the SelectionItem.
        void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem, string id, IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null, string letterDrive = null);

        //Explorer functions
        long StartLoadingBranch(string path, ScanOptions scanOptions, IEnumerable<FileFilter> fileFilters = null, SnapshotElement snapshot = null, string letterDrive = null);
        /// <summary>
        /// Pass the token that StartLoadingBranch returned; timeout limits how long this call
        /// waits.
        /// </summary>
        List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout);
        void StopLoadingBranch(long branchToken);
        /// <summary>
        /// Returns the token that GetNextGroupItems, GetGroupFileItems and StopLoadingGroup take.
        /// </summary>
        long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null);
        List<GroupItem> GetNextGroupItems(long branchToken, int timeout);
        List<FileItem> GetGroupFileItems(long branchToken, int timeout);
        void StopLoadingGroup(long groupToken);
        FileSystemState GetFileSystemState(string path, FileAttributeType type, IList<FileFilter> fileFilters);
        List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive);


        //Selection Functions
        void ResetSelectionManager(bool isBackupMode);
        void SaveSelectionManager();
        SelectionItemState ToggleSelectionState(string selectionPath, FileAttributeType type);
        SelectionItemState GetSelectionState(string selectionPath, FileAttributeType type);
        IList<ISelectionItem> GetSelectionItems();
        void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections);

        /// <summary>
        /// Being OneWay, the call returns before the analysis ends; the client is passed in
        /// alongside, and CancelSelectionAnalysis exists to stop the analysis.
        /// </summary>
        [OneWay]
        void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IList<FileFilter> fileFilters);
        [OneWay]
        void CancelSelectionAnalysis();
        /// <summary>
        /// Unlike StartCountBackupSelectionFiles, this group variant is OneWay and takes no filters
        /// or scan options; snapshot and letterDrive again default to null.
        /// </summary>
        [OneWay]
        void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem, string id, SnapshotElement snapshot = null, string letterDrive = null);
    }
}
