/*
 * Flag set naming configuration sections. Each value is a distinct power of two, so several
 * sections combine with bitwise OR; for example, SaveSets | FileGroups is 18.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// Liste des sections de configuration
    /// </summary>
    [Flags]
    public enum ConfigureChange
    {
        Preferences                     = 1,
        SaveSets                        = 2,
        Applications                    = 4,
        Impersonation                   = 8,
        FileGroups                      = 16,
        CustomApps                      = 32,
        SystematicExtensions            = 64,
        UpdateVersion                   = 128,
        Version                         = 256
    }

}
