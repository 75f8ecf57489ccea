/*
 * Flags enum in which All (3) equals Connected | Disconnected.
 */
using System;

namespace GarraLia.ServiceCommon.Environment
{
    [Flags]
    public enum NetworkConnectivityLevels
    {
        Connected = 1,
        Disconnected = 2,
        All = 3
    }
}
