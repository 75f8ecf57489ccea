/*
 * Defines the remote contract for one backup set: its identity, status and storage, its selection
 * and filters, cancellation of backup, restore and synchronisation, scheduled tasks, snapshots and
 * report history. The cancel methods are marked OneWay, so over .NET Remoting the caller does not
 * wait for them and gets no result or exception back. The matching Check methods are plain calls
 * that return a bool.
 */
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Communication;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace GarroTia.RemotingSharedLib.Business
{
    public interface ISaveSet
    {
        event ProgressHandler onRestoreProgress;
        event ProgressHandler onBackupProgress;

        SaveSetElement SaveSetElement { get; }

        string SaveSetName { get; }

        long SaveSetID { get; }

        SaveSetStatus Status { get; set; }

        int BackupOrder { get; set; }

        SaveSetStorageType StorageType { get; }

        string LocalStoragePath { get; }

        SaveSetType SaveSetType { get; }

        bool IsDisconnectable { get; }

        string DisconnectedStoragePath { get; }

        void SetBackupFilters(IList<ISelectionFilter> selectionFilters);

        IEnumerable<ISelectionFilter> GetBackupFilters();

        void SetBackupSelection(IList<ISelectionItem> selectionItems);

        IList<ISelectionItem> GetSelectionsWithFilters();

        IList<ISelectionItem> GetBackupSelections();

        void DeleteAllSelectionItems();

        void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples);

        /// <summary>
        /// Because the call is OneWay, it returns at once; a caller that needs to know the state
        /// afterwards has to ask, for example through CheckForBackup.
        /// </summary>
        [OneWay]
        void CancelBackup();

        bool CheckForBackup();

        [OneWay]
        void CancelRestore();

        bool CheckForRestore();

        [OneWay]
        void CancelSynchronisation();

        bool CheckForSync();

        void Reconnect();

        /// <summary>
        ///  Renvoi l'Id Globalement Unique Tirer par le dernier Backup. 
        ///  Ou string(empty) si le saveset n'a jamais été sauvegarder.
        /// </summary>
        /// <returns></returns>
        string GetComputerId();

        void SetComputerId(string computerId);

        IList<IScheduleTask> GetScheduleTasks();

        /// <summary>
        /// There are two overloads: one takes a plain list of tasks, the other maps each task to a
        /// bool.
        /// </summary>
        void SetScheduleTasks(IList<IScheduleTask> tasksList);

        void SetScheduleTasks(Dictionary<IScheduleTask, bool> tasks);

        void UpdateReportInfo(IReportInfo reportInfo);

        SaveSetInfo GetSaveSetInfo();

        void SetSaveSetInfo(SaveSetInfo info);

        /// <summary>
        /// letterDrive defaults to null, so callers may leave it out.
        /// </summary>
        List<SnapshotElement> GetSnapshotList(string letterDrive = null);
        SnapshotElement GetLastSnapshot();
        /// <summary>
        /// This overload selects the latest snapshot for a single task id rather than for the whole
        /// set.
        /// </summary>
        SnapshotElement GetLastSnapshot(Guid taskId);
        /// <summary>
        /// LoadSnapshot takes a hash along with the id, and IsSnapshotToDownload takes the same
        /// kind of byte-array hash to decide whether a download is needed.
        /// </summary>
        void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash);
        /// <summary>
        /// Unlike LoadSnapshot, this call returns a bool.
        /// </summary>
        bool LoadLastSnapshot(IRemotingClient client, Guid taskId);
        bool IsSnapshotToDownload(byte[] snapshotHash);

        IList<IReportInfo> GetBackupsInfos();

        IList<IReportInfo> GetRestorationsInfos();

        IList<IReportInfo> GetReportInfos();

        bool IsDisconnectedReport(string uuid);
    }
}
