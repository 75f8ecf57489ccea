/*
 * Bit flags for path problems, with None as 0. AccessDenied | PathTooLong is 24.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business
{
    [Flags]
    public enum FileSystemState
    {
        None = 0,
        Inselectable = 1,
        NotAccessible = 2,
        Filtered = 4,
        AccessDenied = 8,
        PathTooLong = 16,
        InvalidPath = 32,
        IsExist = 64
    }
}
