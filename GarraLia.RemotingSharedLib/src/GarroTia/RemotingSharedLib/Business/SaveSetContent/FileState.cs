/*
 * Enumerates per-file states covering backup, restore and removal outcomes, failure and skip
 * reasons, and server-side markers, each with a fixed explicit number.
 */
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public enum FileState
    {
        Undefined = 0,
        NotModified = 1,
        New = 2,
        InUse = 3,
        /// <summary>
        /// ToDelete and ToDeleteLater keep their numbers but are marked obsolete, so any use
        /// compiles with a warning.
        /// </summary>
        [System.Obsolete]
        ToDelete = 7,
        [System.Obsolete]
        ToDeleteLater = 8,
        ToBackup = 10,
        BackupOk = 11,
        BackupFailed = 19,
        ToRestore = 20,
        RestoreOk = 21,
        NotRestoredOk = 22,
        RestoreFailed = 29,
        RemoveOk = 31,
        StockSizeTooSmall = 40,
        PathTooLong = 41,
        AvailableFreeSpace = 42,
        FileNotFound = 44,
        AccessDenied = 45,
        InvalidFilter = 47,
        ServerError = 48,
        CommunicationLost = 50,
        ManualStop = 51,
        TooMuchOpenConnection = 52,
        NetworkShareUnavailable = 53,
        InvalidPathChars = 54,
        DirectoryNotFound = 55,
        InvalidFile = 56,
        InvalidToolIntegration = 57,
        Excluded = 58,
        UnSelected = 59,
        MultipleConnectionByUser = 60,
        FileNotAvailable = 61,
        VirusDetected = 62,
        DiskCorrupted = 63,
        FileCorrupted = 64,

        /// <summary>
        /// The server entries start at 1000, well clear of the 0 to 64 range used above.
        /// </summary>
        HashServer = 1000,
        ServerOnly = 1001,
    }
}
