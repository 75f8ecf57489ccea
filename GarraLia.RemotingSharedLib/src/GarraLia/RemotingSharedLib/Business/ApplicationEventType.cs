/*
 * Enumerates kinds of application event: the first 23 members are numbered 0 to 22 in declaration
 * order, and many alias names then reuse those numbers. Because an alias shares its target's
 * value, code that compares, switches on or stores the number cannot tell an alias from its
 * target, and Enum.ToString on a shared value may return any of its names. The console actions are
 * the only members carrying EnumMember names, and each of those names equals the member name
 * itself.
 */
using System.Runtime.Serialization;
using GarraLia.RemotingSharedLib.Utils;

namespace GarraLia.RemotingSharedLib.Business
{
    public enum ApplicationEventType
    {
        /// <summary>
        /// Values come from position, so inserting a member here renumbers every later member, and
        /// numbers kept from before would then map to different names.
        /// </summary>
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
        /// The EnumMember value is the text written by a serializer that honors it; here it matches
        /// the member name, e.g. ConsoleActionRunBackup stays 15 as a number and
        /// "ConsoleActionRunBackup" as text.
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
        /// <summary>
        /// Aliases take the target's number, e.g. Modified, SaveSetModified, SaveSetProperties,
        /// SaveSetSchedulerUpdated and Update_Preferences are all 11, so parsing any of them and
        /// formatting it back can yield a different name.
        /// </summary>
        AddSaveset = Creation,
        ConnectionStatus = NetworkConnection,
        ConsoleCommandAddSaveSet = ConsoleActionCreateSaveset,
        ConsoleCommandConfig = ConsoleActionConfig,
        ConsoleCommandDisableRestrictedAccess = ConsoleActionDisableRestrictedAccess,
        ConsoleCommandEnableRestrictedAccess = ConsoleActionEnableRestrictedAccess,
        ConsoleCommandRunBackup = ConsoleActionRunBackup,
        ConsoleCommandSynchroConnect = ConsoleActionSynchroConnect,
        ConsoleCommandSynchroDisconnect = ConsoleActionSynchroDisconnect,
        ConsoleCommandSynchroFail = ConsoleActionSynchroFailure,
        DeleteSaveSetEntries = Deletion,
        EndOfBackup = Backup,
        ExportImport = ImportConfiguration,
        Installation = Install,
        Network = NetworkConnection,
        Restoration = Restore,
        RestoreConfiguration = ImportConfiguration,
        SaveSetModified = Modified,
        SaveSetProperties = Modified,
        SaveSetRenamed = 42,
        SaveSetSchedulerUpdated = Modified,
        SnapshotDeleted = DeleteSnapshot,
        Synchronization = Synchro,
        SynchronizationOnline = Synchro,
        UpdateInstall = Update,
        WorkSpaceChanging = ConsoleActionChangeWorkSpace,
        Update_Preferences = Modified,
    }
}
