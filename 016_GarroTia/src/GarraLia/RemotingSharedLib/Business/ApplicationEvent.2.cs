using System.Runtime.Serialization;
using GarraLia.RemotingSharedLib.Utils;

namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// EnumMember fixes the serialized text of each value, so renaming a member does not change the
    /// wire form as long as the attribute stays.
    /// </summary>
    public enum ApplicationEventSeverity
    {
        [EnumMember(Value = "Information")]
        Information,
        [EnumMember(Value = "Success")]
        Success,
        [EnumMember(Value = "Warning")]
        Warning,
        [EnumMember(Value = "Error")]
        Error,
        [EnumMember(Value = "NotDone")]
        NotDone,
        [EnumMember(Value = "CancelledAutomatically")]
        CancelledAutomatically,
        [EnumMember(Value = "CancelledByUser")]
        CancelledByUser,
        [EnumMember(Value = "ErrorWithoutSnapshot")]
        ErrorWithoutSnapshot,
        [EnumMember(Value = "MaintenanceMode")]
        MaintenanceMode,
        Alert = 9,
        Cancelled = 10,
        Critical = 11,
        Empty = 12,
        Failure = 13,
        Info = 14,
        Notification = 15,
        Paused = 16,
        Question = 17,
        ServiceUnavailable = 18,
    }
    /// <summary>
    /// The members up to DeleteSnapshot have no EnumMember and serialize by their member name or
    /// position. Renaming or reordering them changes what is stored.
    /// </summary>
    public enum ApplicationEventType
    {
        Creation,
        Backup,
        Restore,
        Deletion,
        Update,
        NetworkConnection,
        ReportUpload,
        ReportDownload,
        Install,
        ImportConfiguration,
        Renamed,
        Modified,
        Synchro,
        DeleteSnapshot,
        /// <summary>
        /// The console actions carry explicit serialized names, so these names must stay stable.
        /// </summary>
        [EnumMember(Value = "ConsoleActionCreateSaveset")]
        ConsoleActionCreateSaveset,
        [EnumMember(Value = "ConsoleActionRunBackup")]
        ConsoleActionRunBackup,
        [EnumMember(Value = "ConsoleActionEnableRestrictedAccess")]
        ConsoleActionEnableRestrictedAccess,
        [EnumMember(Value = "ConsoleActionDisableRestrictedAccess")]
        ConsoleActionDisableRestrictedAccess,
        [EnumMember(Value = "ConsoleActionConfig")]
        ConsoleActionConfig,
        [EnumMember(Value = "ConsoleActionSynchroConnect")]
        ConsoleActionSynchroConnect,
        [EnumMember(Value = "ConsoleActionSynchroDisconnect")]
        ConsoleActionSynchroDisconnect,
        [EnumMember(Value = "ConsoleActionSynchroFailure")]
        ConsoleActionSynchroFailure,
        [EnumMember(Value = "ConsoleActionChangeWorkSpace")]
        ConsoleActionChangeWorkSpace,
        AddSaveset = 23,
        ConnectionStatus = 24,
        ConsoleCommandAddSaveSet = 25,
        ConsoleCommandConfig = 26,
        ConsoleCommandDisableRestrictedAccess = 27,
        ConsoleCommandEnableRestrictedAccess = 28,
        ConsoleCommandRunBackup = 29,
        ConsoleCommandSynchroConnect = 30,
        ConsoleCommandSynchroDisconnect = 31,
        ConsoleCommandSynchroFail = 32,
        DeleteSaveSetEntries = 33,
        EndOfBackup = 34,
        ExportImport = 35,
        Installation = 36,
        Network = 37,
        Restoration = 38,
        RestoreConfiguration = 39,
        SaveSetModified = 40,
        SaveSetProperties = 41,
        SaveSetRenamed = 42,
        SaveSetSchedulerUpdated = 43,
        SnapshotDeleted = 44,
        Synchronization = 45,
        SynchronizationOnline = 46,
        UpdateInstall = 47,
        WorkSpaceChanging = 48,
        Update_Preferences = 49,
    }
}
