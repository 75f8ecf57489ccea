/*
 * Backup, Restore and Sync take 0 to 2, while Diagnostic and Other are negative.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public enum OperationType
    {
        Diagnostic = -2,
        Other = -1,
        Backup = 0,
        Restore = 1,
        Sync = 2
    }
}
