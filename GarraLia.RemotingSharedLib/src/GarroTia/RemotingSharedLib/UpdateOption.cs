/*
 * Serializable update option enum with a single Normal value of zero.
 */
using System;

namespace GarroTia.RemotingSharedLib
{
    [Serializable]
    public enum UpdateOption
    {
        Normal = 0
    }
}
