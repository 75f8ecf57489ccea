/*
 * Bit flags marking which configuration areas changed. SaveSets | FileGroups is 18, and there is
 * no named member for zero.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Flags]
    public enum ConfigureChange
    {
        Preferences = 1,
        SaveSets = 2,
        Applications = 4,
        Impersonation = 8,
        FileGroups = 16,
        CustomApps = 32,
        SystematicExtensions = 64,
        UpdateVersion = 128,
        Version = 256
    }
}
