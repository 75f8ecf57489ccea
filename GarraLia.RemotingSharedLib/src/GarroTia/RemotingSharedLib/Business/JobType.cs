/*
 * Serializable job kind; All is -1, outside the Backup and Restore values 0 and 1.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public enum JobType
    {
        All = -1,
        Backup = 0,
        Restore = 1
    }
}
