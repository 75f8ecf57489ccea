/*
 * Where a save set is stored, serialised as "ONLINE" or "LOCAL"; Online is the zero default.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum SaveSetStorageType
    {
        [EnumMember(Value = "ONLINE")]
        Online,
        [EnumMember(Value = "LOCAL")]
        Local
    }
}
