/*
 * Declares the WCF service contract that clients use to drive a backup service, along with the
 * enums carried in its messages. The operations cover authentication, encryption policy, save
 * sets, backup selections, backup and restore runs, schedules, snapshots, retention, proxy
 * settings, options, credentials and storage information. Most operations identify a save set by a
 * long saveSetId, and the task-related ones identify a task by a Guid taskId. Each FaultContract
 * attribute names a typed fault the service may send back for that operation. Authenticate and ten
 * other operations list the CommunicationLost, SuspendedAccount and BackupServer faults, while the
 * selection, run, schedule, snapshot and credential operations list none of these three. Under
 * DataContractSerializer, enum members travel by name, so the explicit numbers in ItemType (275,
 * 26 and 023, where the leading zero still means decimal 23) and the implicit numbers elsewhere
 * matter only inside .NET code.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using RalteZo.Backup.API.Fault;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// The contract namespace comes from the same Namespaces.DataContract constant the enums below
    /// use, and it qualifies every message and WSDL name, so changing it breaks clients built
    /// against the current value.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.DataContract)]
    public interface IBackupService
    {
        /// <summary>
        /// No fault contracts are declared here, so any error from this call reaches the client
        /// only as an untyped fault.
        /// </summary>
        [OperationContract]
        string GetAPIVersion();

        /// <summary>
        /// The workspace, login and password are passed as plain strings. Unlike nearly every other
        /// operation, this one does not list AccessDeniedFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(InvalidCredentialFault))]
        void Authenticate(String workspace, String login, String password);

        /// <summary>
        /// Besides Authenticate, this is the only operation that declares InvalidCredentialFault,
        /// and the only one that declares EncryptionPolicyFault, presumably raised over the
        /// passphrase or the policy.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(EncryptionPolicyFault))]
        [FaultContract(typeof(InvalidCredentialFault))]
        void SetEncryptionPolicy(EncryptionPolicy policy, String passphrase);

        /// <summary>
        /// This read counterpart of SetEncryptionPolicy lists only the access fault and the three
        /// connection-related faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        EncryptionPolicy GetEncryptionPolicy();

        /// <summary>
        /// InvalidSaveSetNameFault and DuplicateNameFault both concern the single name argument,
        /// and the created save set is returned to the caller.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(InvalidSaveSetNameFault))]
        [FaultContract(typeof(DuplicateNameFault))]
        SaveSet CreateSaveSet(string saveSetname);

        /// <summary>
        /// The save set is addressed by id, and UnknownSaveSetFault is declared for an id the
        /// service does not recognise.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void DeleteSaveSet(long saveSetId);

        /// <summary>
        /// The IEnumerable result is serialized as a collection, so the client receives a
        /// materialized sequence rather than a lazy one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        IEnumerable<SaveSet> GetSaveSets();

        /// <summary>
        /// Returns the items of one save set's selection. This getter lists only AccessDeniedFault
        /// and UnknownSaveSetFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        IEnumerable<SelectionItem> GetBackupSelection(long saveSetId);

        /// <summary>
        /// Takes the whole new selection as one sequence, unlike AddToBackupSelection and
        /// RemoveFromBackupSelection, which each take a single path. PathNotFoundFault is declared
        /// for entries in that sequence.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        [FaultContract(typeof(PathNotFoundFault))]
        void SetBackupSelection(long saveSetId, IEnumerable<SelectionItem> newSelection);

        /// <summary>
        /// Returns nothing, so a caller wanting a result beyond a fault has to ask through another
        /// call, such as GetLastOperationInfo for the same saveSetId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(InvalidOperationFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void Backup(long saveSetId);

        /// <summary>
        /// Takes the same parameters as RestoreLatest plus a trailing snapshotId that names the
        /// snapshot to restore from.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(InvalidOperationFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void RestorePrevious(long saveSetId, IEnumerable<SelectionItem> selection, FileReplaceMode replaceMode, string restorePath, long snapshotId);

        /// <summary>
        /// The selection, the FileReplaceMode and the restorePath are given per call. Both restore
        /// operations declare the same three faults as Backup.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(InvalidOperationFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void RestoreLatest(long saveSetId, IEnumerable<SelectionItem> selection, FileReplaceMode replaceMode, string restorePath);

        /// <summary>
        /// Reports on one save set, identified by saveSetId, with UnknownSaveSetFault declared for
        /// an unrecognised id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        OperationInfo GetLastOperationInfo(long saveSetId);

        /// <summary>
        /// Declares exactly the same fault list as SetBackupScheduleTasks, including the day-span
        /// and launch-time faults, even though it only reads.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        [FaultContract(typeof(ScheduleTaskFault))]
        [FaultContract(typeof(ScheduleTaskInvalidDaySpan))]
        [FaultContract(typeof(ScheduleTaskInvalidLaunchTime))]
        IEnumerable<ScheduleTask> GetBackupScheduleTasks(long saveSetId);

        /// <summary>
        /// Takes the complete list of tasks for the save set in one call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        [FaultContract(typeof(ScheduleTaskFault))]
        [FaultContract(typeof(ScheduleTaskInvalidDaySpan))]
        [FaultContract(typeof(ScheduleTaskInvalidLaunchTime))]
        void SetBackupScheduleTasks(long saveSetId, IEnumerable<ScheduleTask> tasks);

        /// <summary>
        /// Takes no saveSetId, so the storage information it returns is not tied to a single save
        /// set.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        StorageInfo GetStorageInfo();

        /// <summary>
        /// Returns the snapshots of one save set. GetSnapshotsByTask narrows this by an additional
        /// Guid taskId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        IEnumerable<Snapshot> GetSnapshots(long saveSetId);

        /// <summary>
        /// The taskId has the same Guid type that GetManualTaskId returns and that the retention
        /// operations accept.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        IEnumerable<Snapshot> GetSnapshotsByTask(long saveSetId, Guid taskId);

        /// <summary>
        /// Cancelling targets one save set, while PauseOperation and ContinueOperation take no save
        /// set argument.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void CancelOperation(long saveSetId);

        /// <summary>
        /// Takes no arguments and declares only AccessDeniedFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        void PauseOperation();

        /// <summary>
        /// Mirrors PauseOperation, with no arguments and only AccessDeniedFault declared.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        void ContinueOperation();

        /// <summary>
        /// Unlike the other setters, which return void, this one returns a bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(InvalidProxyParametersFault))]
        bool SetProxyParameters(ProxyParameters proxyParameters);

        /// <summary>
        /// This getter also declares InvalidProxyParametersFault, in addition to the access and
        /// connection faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(InvalidProxyParametersFault))]
        ProxyParameters GetProxyParameters();

        /// <summary>
        /// ArgumentOutOfRangeFault is declared for the options value, alongside the save-set and
        /// connection faults.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(ArgumentOutOfRangeFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void SetBackupOptions(long saveSetId, BackupOptions options);

        /// <summary>
        /// Declares the same faults as SetBackupOptions except ArgumentOutOfRangeFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(CommunicationLostFault))]
        [FaultContract(typeof(SuspendedAccountFault))]
        [FaultContract(typeof(BackupServerFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        BackupOptions GetBackupOptions(long saveSetId);

        /// <summary>
        /// The itemType value from the ItemType enum goes with the path, and the declared faults
        /// cover both the path cases and the Group case. The checkExists flag is passed to the
        /// service with the request.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        [FaultContract(typeof(PathNotFoundFault))]
        [FaultContract(typeof(InvalidPathFault))]
        [FaultContract(typeof(GroupNotFoundFault))]
        [FaultContract(typeof(InvalidGroupFault))]
        void AddToBackupSelection(long saveSetId, ItemType itemType, String path, SelectionState selectionState, bool checkExists);

        /// <summary>
        /// The item to remove is identified by its path alone, with no ItemType or SelectionState.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        void RemoveFromBackupSelection(long saveSetId, String path);

        /// <summary>
        /// A single operation covers both adding and updating a credential.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        void AddOrUpdateCredential(Credential credential);

        /// <summary>
        /// The credential to remove is passed as a whole Credential object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        void RemoveCredential(Credential credential);

        /// <summary>
        /// Returns the credentials as one sequence and takes no filter.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        IEnumerable<Credential> GetCredentials();

        /// <summary>
        /// Retention is set per save set and per task, and ArgumentOutOfRangeFault is declared for
        /// the int value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        [FaultContract(typeof(ArgumentOutOfRangeFault))]
        void SetTaskRetention(long saveSetId, Guid taskId, int retention);

        /// <summary>
        /// Even this getter declares ArgumentOutOfRangeFault, as its setter does.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(UnknownSaveSetFault))]
        [FaultContract(typeof(ArgumentOutOfRangeFault))]
        int GetTaskRetention(long saveSetId, Guid taskId);

        /// <summary>
        /// Returns a Guid of the kind accepted as taskId by GetSnapshotsByTask, SetTaskRetention
        /// and GetTaskRetention.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        Guid GetManualTaskId();

        /// <summary>
        /// The operation name on the wire defaults to this method name as spelled, so renaming it
        /// would break existing clients. InvalidGroupFault is the only fault declared.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidGroupFault))]
        IEnumerable<ApplicationGroupItem> GetApplcationGroupItems(String virtualPath);

    } // interface IBackupService


    /// <summary>
    /// Type of a selection item i.e. a directory or a file.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum ItemType
    {
        ///<summary>
        ///item is a directory
        ///</summary>
        [EnumMember] Directory = 275,

        ///<summary>
        ///item is a group
        ///</summary>
        [EnumMember] Group = 26,

        ///<summary>
        ///item is a file
        ///</summary>
        [EnumMember] File = 023
    }

    /// <summary>
    /// The result of an operation lauched by the API.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum OperationResult
    {
        ///<summary>
        ///The operation is not finished
        ///</summary>
        [EnumMember] InProgress = 0,
        ///<summary>
        ///The operation succeeded.
        ///</summary>
        [EnumMember] Succeeded,
        ///<summary>
        ///The operation succeeded but with minor issues.
        ///</summary>
        [EnumMember] SucceededWithWarning,
        ///<summary>
        ///The operation failed.
        ///</summary>
        [EnumMember] Failed
    }

    /// <summary>
    /// Specify whether an operation is a backup or a restore operaion.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum OperationType
    {
        /// <summary>
        /// Operation type is backup.
        /// </summary>
        [EnumMember] Backup=0,

        /// <summary>
        /// Operation type is restore.
        /// </summary>
        [EnumMember] Restore
    }

    /// <summary>
    /// State of an item selection in the specified save set.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum SelectionState
    {
        ///<summary>
        ///item is selected.
        ///</summary>
        [EnumMember] Selected = 0,
        ///<summary>
        ///item is excluded.
        ///</summary>
        [EnumMember] Excluded
    }    

    /// <summary>
    /// The type of planned task.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum TaskType
    {
        ///<summary>
        ///run all days at a launch time
        ///</summary>
        [EnumMember] Daily = 0,
        ///<summary>
        ///run selected days at a launch time
        ///</summary>
        [EnumMember] Weekly,
        ///<summary>
        ///run selected days at a launch time
        ///</summary>
        [EnumMember] Monthly,
        /// <summary>
        /// Continued takes the implicit value 3 after Monthly. DataContractSerializer writes enum
        /// members by name, so renaming or removing this member breaks existing clients, while
        /// reordering changes only the local number.
        /// </summary>
        [EnumMember] Continued,
    }    
}
