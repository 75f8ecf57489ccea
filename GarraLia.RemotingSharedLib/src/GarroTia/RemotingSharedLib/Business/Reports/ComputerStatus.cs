/*
 * Registration state of a computer, serialised as "register" or "unregister" under data contracts.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.Reports
{
    public enum ComputerStatus
    {
        [EnumMember(Value = "register")]
        Register,
        [EnumMember(Value = "unregister")]
        Unregister
    }
}
