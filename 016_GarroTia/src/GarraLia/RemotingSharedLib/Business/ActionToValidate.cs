namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// Each value names a step that needs the user's go-ahead, used with the validation request
    /// that IMessage raises.
    /// </summary>
    public enum ActionToValidate
    {
        BackupAfterConnectionLost,
        AcceptWarningOfflineBackup,
        Backup = 2,
        BackupOfflineFinishedWithWarning = 3,
        BeginBackup = 4,
        ExecuteOfflineBackup = 5,
    }
}
