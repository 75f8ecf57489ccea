/*
 * Bit flags for backup files that combine by OR; VMDisk | DirectWrite is 36, and Plain means no
 * flag set.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business
{
    [Flags]
    public enum BackupFileAttribute
    {
        HashedSequence = 1,
        VMDiskConfig = 2,
        VMDisk = 4,
        VMConfig = 8,
        VMBios = 16,
        DirectWrite = 32,
        Ignore = 64,
        Plain = 0,
    }
}
