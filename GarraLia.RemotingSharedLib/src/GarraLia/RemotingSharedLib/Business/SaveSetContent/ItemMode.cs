namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Kind of a report counter line (ReportActionType.Mode). The numbers go to the server: those
    /// that ReportActionMode also has carry its numbers; the others follow after the highest.
    /// </summary>
    public enum ItemMode
    {
        FilesScanned = 1,
        FilesNew = 2,
        FilesModified = 3,
        ToDelete = 71,
        ToBackup = 6,
        BackupOk = 7,
        FilesFailed = 8,
        RemoveOk = 9,
        FilesTotal = 11,
        InUse = 74,
        ToRestore = 75,
        RestoreOk = 14,
        FileNotFound = 15,
        BackupFailed = 77,
        RestoreFailed = 78,
        StockSizeTooSmall = 79,
        PathTooLong = 80,
        AvailableFreeSpace = 81,
        AccessDenied = 82,
        ServerError = 83,
        CommunicationLost = 84,
        ManualStop = 85,
        ToDeleteLater = 86,
        TooMuchOpenConnection = 87,
        NetworkShareUnavailable = 88,
        InvalidPathChars = 89,
        DirectoryNotFound = 90,
        InvalidFile = 91,
        FilesProcessedCount = 57,
        FilesWarningCount = 58,
        FilesErrorCount = 59,
        FilesRemovedCount = 60,
        GroupsProcessedCount = 61,
        GroupsWarningCount = 62,
        GroupsErrorCount = 63,
        GroupsRemovedCount = 64,
        VolumesProcessedCount = 65,
        VolumesWarningCount = 66,
        VolumesErrorCount = 67,
        VolumesRemovedCount = 68,
        FolderWarningCount = 69,
        ForlderErrorCount = 70
    }
}
