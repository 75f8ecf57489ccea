namespace GarroTia.RemotingSharedLib.Business.Communication
{
    /// <summary>
    /// Records whether a backup was started by the user or by the scheduler.
    /// </summary>
    public enum BackupMethod
    {
        Manual,  // Backup lance par l'utilisateur
        Scheduled // Backup lance de maniere planifie
    }

    public enum ReportOperationType
    {
        Backup,
        Restore
    }
}
