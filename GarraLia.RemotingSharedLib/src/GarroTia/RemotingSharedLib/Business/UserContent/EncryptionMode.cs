/*
 * Encryption choice whose EnumMember values fix the serialized names NONE, AUTO and MANUAL apart
 * from the numbers 0 to 2.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public enum EncryptionMode
    {

        [EnumMember(Value = "NONE")]
        NONE = 0,

        [EnumMember(Value = "AUTO")]
        AUTO = 1,

        [EnumMember(Value = "MANUAL")]
        MANUAL = 2
    }
}
