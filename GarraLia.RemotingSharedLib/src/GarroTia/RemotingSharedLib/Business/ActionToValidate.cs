/*
 * Names two actions that need validation; their implicit values are 0 and 1.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum ActionToValidate
    {
        BackupAfterConnectionLost,
        AcceptWarningOfflineBackup
    }
}
