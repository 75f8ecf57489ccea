/*
 * File-system item kinds with explicit numbers: Directory is 275 and the others run from 23 to 27.
 * Changing a number changes any integer form already stored.
 */
using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum FileAttributeType
    {
        [EnumMember(Value = "Directory")]
        Directory = 275,
        [EnumMember(Value = "File")]
        File = 23,
        [EnumMember(Value = "Drive")]
        Drive = 24,
        [EnumMember(Value = "Volume")]
        Volume = 25,
        [EnumMember(Value = "Group")]
        Group = 26,
        [EnumMember(Value = "VirtualFile")]
        VirtualFile = 27
    }
}
