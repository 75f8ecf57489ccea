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
        ForlderErrorCount = 70
    }
}
