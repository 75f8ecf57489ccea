/*
 * Kinds of user action, covering encryption and configuration changes, transfers, and save set and
 * snapshot edits.
 */
using GarroTia.RemotingSharedLib.Business.Preferences;

namespace GarroTia.RemotingSharedLib.Business
{
    public enum UserActionType
    {
        /// <summary>
        /// Values are implicit from 0, so SetEncryptionMode is 0 and None, placed last, is 26.
        /// Adding a member before None changes None's number.
        /// </summary>
        SetEncryptionMode,
        ResetEncryptionMode,
        ConfigConnection,
        ConfigFileGroup,
        ConfigGeneral,
        ConfigProtection,
        ConfigPerformance,
        ConfigExecutionOptions,
        Diagnostic,
        StartTransfer,
        CancelTransfer,
        SavesetCreation,
        SavesetOption,
        SavesetSelection,
        SavesetPlanif,
        SavesetDelete,
        SavesetPriority,
        SavesetRestore,
        TransferePause,
        TransfereContinue,
        SavesetRenamed,
        ConfigAlertsOptions,
        ChangeBackupLocation,
        ChangeDisconnetedMode,
        SnapshotDelete,
        SavesetShow,

        //Default value
        None
    }
}
