/*
 * Lists actions to validate; the four aliases reuse the two real values, so Backup, BeginBackup
 * and BackupAfterConnectionLost are all 0.
 */
namespace GarraLia.RemotingSharedLib.Business
{
    public enum ActionToValidate
    {
        BackupAfterConnectionLost,
        AcceptWarningOfflineBackup,
        Backup = BackupAfterConnectionLost,
        BackupOfflineFinishedWithWarning = AcceptWarningOfflineBackup,
        BeginBackup = BackupAfterConnectionLost,
        ExecuteOfflineBackup = AcceptWarningOfflineBackup,
    }
}
