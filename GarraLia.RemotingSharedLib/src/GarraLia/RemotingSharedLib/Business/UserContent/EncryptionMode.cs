/*
 * Lists encryption modes. Only NONE, AUTO and MANUAL carry EnumMember serialization names; the
 * rest are aliases or extra values.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public enum EncryptionMode
    {
        [EnumMember(Value = "NONE")]
        NONE = 0,

        [EnumMember(Value = "AUTO")]
        AUTO = 1,

        [EnumMember(Value = "MANUAL")]
        MANUAL = 2,
        Auto = AUTO,
        CONFIG_AND_FILE = 3,
        Generated = AUTO,
        None = NONE,
        PassPhrase = MANUAL,
        /// <summary>
        /// Passphrase points at PassPhrase, so it also resolves to MANUAL (2).
        /// </summary>
        Passphrase = PassPhrase,
        Unknow = 6,
        UserPassPhrase = MANUAL,
        Account = AUTO,
        EncryptionFromWeb = 9,
    }
}
