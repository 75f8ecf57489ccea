/*
 * Report kinds, each with the lowercase string used under data contract serialisation; no member
 * takes the value 2.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public enum ReportType
    {
        [EnumMember(Value = "backup")]
        Backup = 0,
        [EnumMember(Value = "restauration")]
        Restauration = 1,
        [EnumMember(Value = "synchro")]
        Synchro = 3,
        [EnumMember(Value = "backupoffline")]
        BackupOffline = 4
    }
}
