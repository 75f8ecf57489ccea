/*
 * Report sending choices, serialized under their EnumMember names. The last three names are
 * aliases, so OnlyWhenErrorsOccured and WhenError both equal AfterBackupError (1).
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public enum SendReportType
    {
        [EnumMember(Value = "NONE")]
        None = 0,

        [EnumMember(Value = "AFTER_BACKUP_ERROR")]
        AfterBackupError = 1,

        [EnumMember(Value = "AFTER_EACH_BACKUP")]
        AfterEachBackup = 2,
        NoReport = None,
        OnlyWhenErrorsOccured = AfterBackupError,
        WhenError = AfterBackupError,
    }
}
