/*
 * Declares the backup service contract as an abstract base: every IBackupService operation is left
 * abstract, so a subclass supplies all behaviour. Because InstanceContextMode is Single, one
 * instance of that subclass serves every client call, so any state it keeps is shared across
 * callers and calls. Most operations are keyed by a save-set id, the Int64 SaveSet.Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// RalteZo Backup: A tool designed to backup files on a network drive.
    /// </summary>
    [ServiceBehavior(Namespace = Namespaces.DataContract, InstanceContextMode = InstanceContextMode.Single)]
    public abstract class GarraLiaService : IBackupService
    {
        public abstract string GetAPIVersion();

        public abstract void Authenticate(String workspace, String login, String password);

        /// <summary>
        /// The passphrase goes with EncryptionPolicy.Manual. Auto uses the workspace key instead,
        /// and None stores files as-is.
        /// </summary>
        public abstract void SetEncryptionPolicy(EncryptionPolicy policy, String passphrase);

        public abstract EncryptionPolicy GetEncryptionPolicy();

        public abstract SaveSet CreateSaveSet(string saveSetname);

        public abstract void DeleteSaveSet(long saveSetId);

        public abstract IEnumerable<SaveSet> GetSaveSets();

        public abstract IEnumerable<SelectionItem> GetBackupSelection(long saveSetId);

        public abstract void SetBackupSelection(long saveSetId, IEnumerable<SelectionItem> newSelection);

        public abstract void Backup(long saveSetId);

        /// <summary>
        /// snapshotId is a Snapshot.Id for this save set. RestoreLatest takes the same arguments
        /// without it.
        /// </summary>
        public abstract void RestorePrevious(long saveSetId, IEnumerable<SelectionItem> selection, FileReplaceMode replaceMode, string restorePath, long snapshotId);

        public abstract void RestoreLatest(long saveSetId, IEnumerable<SelectionItem> selection, FileReplaceMode replaceMode, string restorePath);

        public abstract OperationInfo GetLastOperationInfo(long saveSetId);

        public abstract IEnumerable<ScheduleTask> GetBackupScheduleTasks(long saveSetId);

        public abstract void SetBackupScheduleTasks(long saveSetId, IEnumerable<ScheduleTask> tasks);

        public abstract StorageInfo GetStorageInfo();

        public abstract IEnumerable<Snapshot> GetSnapshots(long saveSetId);

        /// <summary>
        /// taskId is matched against Snapshot.TaskId, where Guid.Empty marks snapshots made without
        /// a task.
        /// </summary>
        public abstract IEnumerable<Snapshot> GetSnapshotsByTask(long saveSetId, Guid taskId);

        public abstract void CancelOperation(long saveSetId);

        /// <summary>
        /// Pause and continue take no save-set id, unlike CancelOperation.
        /// </summary>
        public abstract void PauseOperation();

        public abstract void ContinueOperation();

        public abstract bool SetProxyParameters(ProxyParameters proxyParameters);

        public abstract ProxyParameters GetProxyParameters();

        public abstract void SetBackupOptions(long saveSetId, BackupOptions options);

        public abstract BackupOptions GetBackupOptions(long saveSetId);

        public abstract void AddToBackupSelection(long saveSetId, ItemType itemType, String path, SelectionState selectionState, bool checkExists);

        public abstract void RemoveFromBackupSelection(long saveSetId, String path);

        public abstract void AddOrUpdateCredential(Credential credential);

        public abstract void RemoveCredential(Credential credential);

        public abstract IEnumerable<Credential> GetCredentials();

        /// <summary>
        /// As with ScheduleTask.Retention, a retention of zero keeps every snapshot of that task.
        /// </summary>
        public abstract void SetTaskRetention(long saveSetId, Guid taskId, int retention);

        public abstract int GetTaskRetention(long saveSetId, Guid taskId);

        public abstract Guid GetManualTaskId();

        /// <summary>
        /// virtualPath is matched against ApplicationGroupItem.VirtualPath values.
        /// </summary>
        public abstract IEnumerable<ApplicationGroupItem> GetApplcationGroupItems(String virtualPath);
    }
}
