/*
 * Lists the kinds of bread action. The EnumMember values, not the C# names, are the serialized
 * text, so data-contract text for CreatSaveset reads CREATE_SAVESET and RunBackup reads
 * RUN_BACKUP.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public enum BreadActionType
    {
        [EnumMember(Value = "RUN_BACKUP")]
        RunBackup,
        [EnumMember(Value = "UPDATE_SELECTION")]
        UpdateSelection,
        [EnumMember(Value = "UPDATE_SCHEDULE")]
        UpdateSchedule,
        [EnumMember(Value = "CREATE_SAVESET")]
        CreatSaveset,
        [EnumMember(Value = "ENABLE_RESTRICTED_ACCESS")]
        EnableRestrictedAccess,
        [EnumMember(Value = "DISABLE_RESTRICTED_ACCESS")]
        DisableRestrictedAccess
    }
}
