/*
 * Lists the outcome codes that backup, restore, deletion and synchronisation runs report, grouped
 * by numeric range: 100s for backup, 300s for restore, 500s for deletion, and 600s for account,
 * scheduling and environment conditions.
 */
using System;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public enum ReportResult
    {
        /// <summary>
        /// Undefined at -1 stands for a result not yet set, and Started at 0 comes before any final
        /// outcome.
        /// </summary>
        Undefined = -1,
        Started = 0,
        BackupSuccessful = 100,
        [Obsolete("V5 uniquement")]
        BackupManualStopWithError = 101,
        /// <summary>
        /// Within a block, the 15x values pair with the 10x ones; for example, connection lost is
        /// 102 as an error and 152 as a warning.
        /// </summary>
        BackupConnectionLostError = 102,
        BackupAuthenticationError = 103,
        [Obsolete("V4 uniquement")]
        BackupScanUnavailableFiles = 104,
        BackupFailed = 149,     //non utilisé
        BackupManualStop = 151,
        BackupConnectionLostWarning = 152,
        BackupRansomwareWarning = 153,
        [Obsolete("BackupUnavailableFiles est obsolète, utiliser BackupFailed à la place")]
        BackupUnavailableFiles = 154,
        BackupUncomplete = 199,  //non utilisé
        /// <summary>
        /// Restore codes mirror backup codes shifted by 200, so BackupConnectionLostError 102 maps
        /// to RestoreConnectionLostError 302.
        /// </summary>
        RestoreSuccessful = 300,
        [Obsolete("V5 uniquement")]
        RestoreManualStopWithError = 301,
        RestoreConnectionLostError = 302,
        RestoreAuthenticationError = 303,
        RestoreScanUnavailableFiles = 304,
        RestoreFailed = 349,    //non utilisé
        RestoreManualStop = 351,
        RestoreConnectionLostWarning = 352,
        [Obsolete("RestoreUnavailableFiles est obsolète, utiliser RestoreFailed à la place")]
        RestoreUnavailableFiles = 354,
        RestoreUncomplete = 399,    //non utilisé
        DeletionSuccessful = 500,
        DeletionInProgress = 501,
        DeletionFailed = 549,   // pour les "DeletionFailed" du web
        DisabledAccount = 600,
        PowerVerificationError = 601,
        PlanificationError = 602,
        UnauthorizedComputer = 603,
        [Obsolete("Utilisée seulement pour l'affichage des anciens rapports")]
        NetworkLimitation = 604,    // utilisée seulement pour les anciens rapports
        NoFilesScanned = 605,
        DatabaseUploadFailed = 606,
        LocalBackupFolderNotFound = 607,
        InvalidTempFolder = 608,
        BackupFailedWithoutSnapshot = 609,
        MaintenanceModeError = 610,
        SuspendedSaveSet = 611,
        /// <summary>
        /// No member takes 613, so SynchroFailed follows SynchroSuccessful with a gap.
        /// </summary>
        SynchroSuccessful = 612,
        SynchroFailed = 614,
    }
}
