/*
 * Chooses fixed or rabin block splitting; the lower-case strings are the serialized forms.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum BlockAlgorithm
    {
        [EnumMember(Value = "fixed")]
        Fixed,
        [EnumMember(Value = "rabin")]
        Rabin
    }
}
