/*
 * Lists the states of a bread action. Each EnumMember value is the upper-case text written by
 * data-contract serialization, so InProgress becomes IN_PROGRESS.
 */
using System;
using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public enum BreadActionState
    {
        [EnumMember(Value = "WAITING")]
        Waiting,
        [EnumMember(Value = "IN_PROGRESS")]
        InProgress,
        [EnumMember(Value = "SUCCESS")]
        Success,
        [EnumMember(Value = "ERROR")]
        Error
    }
}
