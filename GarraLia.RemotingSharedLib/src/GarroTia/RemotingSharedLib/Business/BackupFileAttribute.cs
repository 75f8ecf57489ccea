/*
 * Bit flags for backup files that combine; VMDisk | VMConfig gives 12.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Flags]
    public enum BackupFileAttribute
    {
        HashedSequence = 1,
        VMDiskConfig = 2,
        VMDisk = 4,
        VMConfig = 8,
        VMBios = 16
    }
}
