using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib.Remoting
{
    /// <summary>
    /// A remoting instance of a saveset.
    /// </summary>
    public interface IRemotingSaveSet : ISelectionBrowser, IDisposable
    {
        /// <summary>
        /// Whether to save file permissions along with the files.
        /// </summary>
        bool SavePermissions { get; }

        /// <summary>
        /// A string identifying this saveset. Unique.
        /// </summary>
        string SaveSetName { get; }

        /// <summary>
        /// The order this saveset will be backed up on the server. Lower numbers
        /// indicate a higher priority.
        /// </summary>
        int BackupOrder { get; set; }

        /// <summary>
        /// An object that this remoting saveset represents.
        /// </summary>
        SaveSetElement SaveSetElement { get; }

        /// <summary>
        /// Indicates whether the saveset storage is disconnectable (i.e. can disconnect from the remote location).
        /// For example this property may return false if the saveset is local.
        /// </summary>
        bool IsDisconnectable { get; }

        /// <summary>
        /// Indicates what state the backup server is in with regard to the saveset and the remote location.
        /// </summary>
        SaveSetStatus Status { get; }

        /// <summary>
        /// Indicates whether the saveset storage is local or remote.
        /// </summary>
        SaveSetStorageType StorageType { get; }

        /// <summary>
        /// Indicates the path where the saveset storage is located if this saveset is local.
        /// </summary>
        string LocalStoragePath { get; }

        /// <summary>
        /// Indicates whether the saveset is of VSS or disk.
        /// </summary>
        SaveSetType SaveSetType { get; }

        /// <summary>
        /// A flag to indicate whether the backup is physically on the remote location or
        /// exists in the cache folder.
        /// </summary>
        bool IsBackupOffline { get; }

        /// <summary>
        /// Constructs a selection file &amp; folder graph from the saved database that
        /// the destination remote has - along with any filters information that might be
        /// present on the selection.
        /// </summary>
        IList<ISelectionItem> GetSelectionsWithFilters();

        /// <summary>
        /// Saves a set of selection items on the saveset's storage.
        /// </summary>
        /// <param name="selectionItems">A list of selected items.</param>
        void SetBackupSelection(IList<ISelectionItem> selectionItems);

        /// <summary>
        /// Saves an array of scheduled backup task form the remote destination.
        /// </summary>
        /// <param name="tasksList">A list of selected items.</param>
        void SetScheduleTasks(IList<IScheduleTask> tasksList);

        /// <summary>
        /// Returns the last snapshot on the remote reporsitory.
        /// </summary>
        SnapshotElement GetLastSnapshot();

        /// <summary>
        /// Returns a list of all snapshots on the saveset.
        /// </summary>
        /// <param name="letterDrive">if not null, return only the snapshot on a particular volume</param>
        List<SnapshotElement> GetSnapshotList(string letterDrive = null);

        /// <summary>
        /// Gets the list of tasks that were set on the server side for the saveset.
        /// </summary>
        IList<IScheduleTask> GetScheduleTasks();

        /// <summary>
        /// Gets the backup selections that were set on the server side for the saveset.
        /// </summary>
        IList<ISelectionItem> GetBackupSelections();

        /// <summary>
        /// Selects the specified snapshot to be added into the cache. If the snapshot
        /// is not yet cached, the first step is to select the snapshot for loading. Then the actual
        /// cache load action will perform a check for each file in the local cache as to whether
        /// that file has been deleted in any of the snapshots up to the one specified here. Any such
        /// files will be deleted from the cache as part of the cache loading. All files not so
        /// deleted will remain in the cache, but no new copies of these files will be added to the cache
        /// until at least one snapshot that contains such a file is selected.
        /// </summary>
        /// <param name="client">GUI</param>
        /// <param name="snapshotId">The database id of the snapshot to add to the cache</param>
        /// <param name="snapshotHash">The hash generated from the snapshot</param>
        /// <remarks>
        /// Note that loading a snapshot causes a remove of all files that qualify for deletion
        /// for all current snapshots, not just the one selected here. This means that this command
        /// can delete more files from the cache than it adds, even in the worst case. But in the
        /// worst case there are twice as many files deleted as there are added so the net result
        /// over time is that the cache stabilizes in some average size and stays there.
        /// </remarks>
        void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash);

        /// <summary>
        /// Returns the list of excluded items.
        /// </summary>
        IList<FileItem> GetExcludedItems();

        /// <summary>
        /// Returns the list of files that should have been included in a backup but were not
        /// </summary>
        IList<FileItem> GetNotSavedItems(SnapshotElement snapshot);

        /// <summary>
        /// Returns the list of groups that should have been included in a backup but were not
        /// </summary>
        IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot);

        /// <summary>
        /// Returns the groups excluded from this saveset's selection, the group-level counterpart
        /// of GetExcludedItems. Unlike GetNotSavedGroups it takes no snapshot, so the answer
        /// reflects the current selection rather than what any one backup actually skipped.
        /// </summary>
        IList<GroupItem> GetExcludedGroups();

        /// <summary>
        /// Returns the identifier of the computer this saveset belongs to, as a plain string.
        /// Callers should treat it as opaque and compare it only for equality, since the contract
        /// says nothing about its format.
        /// </summary>
        string GetComputerId();

        /// <summary>
        /// Returns the backup directory a friendly name and the size of the backup directory.
        /// </summary>
        SaveSetInfo GetSaveSetInfo();

        /// <summary>
        /// updates the friendly name of the backup directory
        /// </summary>
        void SetSaveSetInfo(SaveSetInfo info);

        /// <summary>
        /// Deletes the remnants of the disconnected path, after taking care to send a message to
        /// any current client that the path is no longer valid. For an online backup there is no
        /// disconnected folder and this call has no effect.
        /// This should be called when something is known to have made the backup unable to reconnect,
        /// such as a mergeSaveSet call or a configuration change that changes the connection in some
        /// permanent way.
        /// </summary>
        void CleanDisconnectedFolder(string oldDisconnectedPath = null);

        /// <summary>
        /// Retrieves a list of backup report infos. If a client has disconnected from a client messenger
        /// connection but not saved set, this list can help the client to gather them back.
        /// </summary>
        IList<IReportInfo> GetBackupsInfos();

        /// <summary>
        /// Retrieves a list of restoration report infos. If a client has disconnected from a client messenger
        /// connection but not saved set, this list can help the client to gather them back.
        /// </summary>
        IList<IReportInfo> GetRestorationsInfos();

        /// <summary>
        /// Deletes a specified scheduled task and shuts down the backup scheduler if there are none left.
        /// This special method deleted both on a disk and on an online saveset.
        /// The argument is the Guid assigned to the task when it was created on the client.
        /// </summary>
        void DeleteScheduledTask(Guid taskId);

        /// <summary>
        /// Causes a reconnection at the next file access. Does not force a reconnection now.
        /// </summary>
        void Reconnect();

        /// <summary>
        /// Retrieves the datetime of the next scheduled backup, or null if there are no scheduled
        /// backups pending. The UTC value is returned for this saveset and may be more than
        /// 23 hours in the future.
        /// </summary>
        DateTime? GetNextBackupFireUTCTime();

        /// <summary>
        /// Changes where a local saveset keeps its storage. LocalStoragePath is read-only on this
        /// interface, so this method is the only way a remote client can move the storage. For a
        /// remote saveset, LocalStoragePath is documented as meaningful only when the storage is
        /// local, so callers should check StorageType first.
        /// </summary>
        void SetLocalStoragePath(string newPath);

        /// <summary>
        /// Takes the path as an argument instead of reading LocalStoragePath, so a client can test
        /// a candidate location before committing it with SetLocalStoragePath. Returns a plain
        /// bool, so a missing drive gives false rather than an exception crossing the remoting
        /// boundary.
        /// </summary>
        bool IsLocalDriveConnected(string localStoragePath);

        /// <summary>
        /// Allows the client to abort a pending snapshot report request
        /// </summary>
        void CancelDownloadReport();

        /// <summary>
        /// Check whether a snapshot is already downloaded on disk or not
        /// </summary>
        bool IsSnapshotToDownload(byte[] snapshotHash);

        /// <summary>
        /// Delete a specific snapshot from the machine
        /// </summary>
        void DeleteSnapshot(SnapshotElement snapshot);
        /// <summary>
        /// Sets the same file filters over multiple paths.
        /// </summary>
        void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples);

        /// <summary>
        /// Starts a backup.
        /// </summary>
        /// <param name="taskGuid">The GUID of the task that instigated this backup.</param>
        [OneWay]
        void Backup(Guid taskGuid);

        /// <summary>
        /// Cancels a backup.
        /// </summary>
        [OneWay]
        void CancelBackup();

        /// <summary>
        /// Starts a restore, making a tentative selection if one is provided,
        /// and then starting the restore at 99% of the tentative burn down.
        /// </summary>
        /// <param name="restorePath">the path to which to download files and groups.</param>
        /// <param name="restoreOptions"> Various restore options </param>
        [OneWay]
        void Restore(string restorePath, RestoreOptions restoreOptions);

        /// <summary>
        /// Cancels a restore.
        /// </summary>
        [OneWay]
        void CancelRestore();

        /// <summary>
        /// Cancels a synchronisation between the disconnected location and the connected location.
        /// </summary>
        [OneWay]
        void CancelSynchronisation();
    }
}
