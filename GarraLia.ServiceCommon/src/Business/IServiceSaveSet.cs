/*
 * Defines the service-side contract for one save set. It combines selection browsing from
 * ISelectionBrowser with disposal, and puts the save set's selections, filters, schedule tasks,
 * snapshots, reports and storage settings behind one object. Long operations come paired with a
 * cancel method: Backup with CancelBackup, Restore with CancelRestore and Search with
 * CancelSearch, alongside CancelSynchronisation and CancelDownloadReport. Preferences are reached
 * through the PreferencesManager property, and the underlying data through SaveSet and
 * SaveSetElement.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using System;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.Business
{
    public interface IServiceSaveSet : ISelectionBrowser, IDisposable
    {
        bool SavePermissions { get; }
        IPreferencesManager PreferencesManager { get; }
        IList<ISelectionItem> GetSelectionsWithFilters();
        void SetBackupSelection(IList<ISelectionItem> selectionItems);
        void SetScheduleTasks(IList<IScheduleTask> tasksList);
        SnapshotElement GetLastSnapshot();
		/// <summary>
		/// letterDrive is optional and defaults to null when a caller leaves it out.
		/// </summary>
		List<SnapshotElement> GetSnapshotList(string letterDrive = null);
        bool CheckForBackup();
        IList<IScheduleTask> GetScheduleTasks();
        IList<IReportInfo> GetReportInfos();
        bool CheckForRestore();
        IList<ISelectionItem> GetBackupSelections();
        /// <summary>
        /// Takes the snapshot id and its hash as separate arguments along with an IRemotingClient,
        /// so callers must supply all three.
        /// </summary>
        void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash);
        void RescheduleTasks();
        IList<FileItem> GetExcludedItems();
        IList<FileItem> GetNotSavedItems(SnapshotElement snapshot);
        IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot);
        IList<GroupItem> GetExcludedGroups();
        ISaveSet SaveSet { get; }
        string SaveSetName { get; }
        int BackupOrder { get; set; }
        SaveSetElement SaveSetElement { get; }
        void SetBackupFilters(IList<ISelectionFilter> selectionFilters);
        /// <summary>
        /// Returns a nullable DateTime, so a task may have no next fire time after the given
        /// instant and callers must check HasValue.
        /// </summary>
        DateTime? GetNextFireTimeUTC(IScheduleTask task, DateTime after);
        bool IsDisconnectable { get; }
        SaveSetStatus Status { get; set; }
        SaveSetStorageType StorageType { get; }
        string LocalStoragePath { get; }
        void RenameSaveSet(string newName);
        string DisconnectedStoragePath { get; }
        void StatusUpdated();
        bool CheckForSync();
        void CancelSearch();
        string GetComputerId();
        SaveSetInfo GetSaveSetInfo();
        void SetSaveSetInfo(SaveSetInfo info);
        void CleanDisconnectedFolder(string oldDisconnectedPath = null);
        IList<IReportInfo> GetBackupsInfos();
        IList<IReportInfo> GetRestorationsInfos();
        SaveSetType SaveSetType { get; }
        void DeleteScheduledTask(Guid taskId);
        void Reconnect();
        bool IsBackupOffline { get; }
        DateTime? GetNextBackupFireUTCTime();
        void SetLocalStoragePath(string newPath);
        bool IsLocalDriveConnected(string localStoragePath);
        void CancelDownloadReport();
        bool IsSnapshotToDownload(byte[] snapshotHash);
        void DeleteSnapshot(SnapshotElement snapshot);
        void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples);
        void Backup(Guid taskGuid);
        void CancelBackup();
        void Restore(string restorePath, RestoreOptions restoreOptions);
        void CancelRestore();
        void CancelSynchronisation();
        /// <summary>
        /// cancelled is an out parameter, so whether the search was cancelled comes back through
        /// it, and it is always assigned when the method returns normally.
        /// </summary>
        void Search(string searchText, IRemotingClient client, out bool cancelled);
    }
}
