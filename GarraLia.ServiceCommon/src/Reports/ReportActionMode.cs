namespace GarraLia.ServiceCommon.Reports
{
    /// <summary>
    /// Values are fixed numeric codes, not ordinals, so existing numbers must not change.
    /// </summary>
    public enum ReportActionMode
    {
        FilesScanned = 1,
        FilesNew = 2,
        FilesModified = 3,
        FilesFailed = 8,

        BackupOk = 7,
        RestoreOk = 14,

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
        ForlderErrorCount = 70,

        // Names under which BackupsInfo writes and reads its records. Each takes the number of
        // the record it names: the scan totals, the snapshot total (11, read as the snapshot
        // count by RestorationsInfo too), and the removed and not-found counts that ReportInfo
        // sends for FileState.Removed (9) and FileState.FileNotFoundOnDestination (15).
        ScanOk = FilesScanned,
        ScanFileNew = FilesNew,
        ScanFileMod = FilesModified,
        AllFileOk = 11,
        RemoveOk = 9,
        FileNotFound = 15,

        // Names under which the report list read from the server (HttpProtocolProvider.DecodeReports)
        // takes the records back: the transferred bytes of a backup (7) or a restore (14), and
        // the totals sent under 57 to 70.
        Uploaded = BackupOk,
        Transferred = RestoreOk,
        FilesUploaded = FilesProcessedCount,
        FilesSkipped = FilesWarningCount,
        FilesassertionFailed = FilesErrorCount,
        FilesCleanup = FilesRemovedCount,
        GroupsUploaded = GroupsProcessedCount,
        GroupsSkipped = GroupsWarningCount,
        GroupsassertionFailed = GroupsErrorCount,
        GroupsCleanup = GroupsRemovedCount,
        VolumesUploaded = VolumesProcessedCount,
        VolumesSkipped = VolumesWarningCount,
        VolumesassertionFailed = VolumesErrorCount,
        VolumesCleanup = VolumesRemovedCount,
        FoldersIgnored = FolderWarningCount,
        FoldersError = ForlderErrorCount
    }
}
