/*
 * Three enums describe a software install report: how it was started, whether it succeeded, and
 * whether it was an install or an update. Each has the lowercase string used under data contract
 * serialisation.
 */
using System;
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public enum SoftwareInstallMethod
    {
        [EnumMember(Value = "auto")]
        Auto,
        [EnumMember(Value = "manual")]
        Manual
    }

    [Serializable]
    public enum SoftwareInstallState
    {
        [EnumMember(Value = "failure")]
        Failure,
        [EnumMember(Value = "success")]
        Success
    }

    [Serializable]
    public enum SoftwareInstallOperation
    {
        [EnumMember(Value = "install")]
        Install,
        [EnumMember(Value = "update")]
        Update
    }
}
