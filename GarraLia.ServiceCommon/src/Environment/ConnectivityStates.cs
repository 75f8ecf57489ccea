using System;

namespace GarraLia.ServiceCommon.Environment
{
    /// <summary>
    /// The NLM_CONNECTIVITY flags returned by the Network List Manager; the numbers are fixed by
    /// Windows.
    /// </summary>
    [Flags]
    public enum ConnectivityStates
    {
        None = 0,
        IPv4NoTraffic = 1,
        IPv6NoTraffic = 2,
        IPv4Subnet = 0x10,
        IPv4LocalNetwork = 0x20,
        IPv4Internet = 0x40,
        IPv6Subnet = 0x100,
        IPv6LocalNetwork = 0x200,
        IPv6Internet = 0x400
    }
}
