/*
 * Outcome of a response, serialized as the strings ok and failed.
 */
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
    public enum CSResponseType
    {
        [EnumMember(Value = "ok")]
        OK = 0,
        [EnumMember(Value = "failed")]
        Failed = 1
    }
}
