/*
 * Lists the kinds of application event, numbered from zero in declaration order. Only the
 * ConsoleAction members carry an EnumMember value, and each value equals its member name.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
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
        /// Values are implicit, so inserting a member before the end renumbers every member after
        /// it, which changes any stored numeric form.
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
        ConsoleActionConfig
    }
}
