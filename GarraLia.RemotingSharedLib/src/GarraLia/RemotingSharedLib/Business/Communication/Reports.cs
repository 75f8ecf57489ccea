using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business.Communication
{
    /// <summary>
    /// Enumération du type de Backup pour les rapports
    /// </summary>
    public enum BackupMethod
    {
        /// <summary>
        /// Backup manuel
        /// </summary>
        Manual,

        /// <summary>
        /// Backup effectué par le ServiceBackup (planifié ou alerte sélection)
        /// </summary>
        Scheduled,
        Normal = Manual,
    }

    /// <summary>
    /// Enumération du type d'opération d'un rapport
    /// </summary>
    public enum ReportOperationType
    {
        /// <summary>
        /// Matches the first two values of OperationType.
        /// </summary>
        Backup = 0,
        Restore = 1,
        Automatic = Restore,
        BACKUP = Backup,
        RESTORE = Restore,
        Restoration = Restore,
    }

    /// <summary>
    /// Enumération du champ "result" d'un rapport
    /// </summary>
    public enum ReportResult
    {
        /// <summary>
        /// Cas de non backus déclenché nulle part
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Cas de backup démarré
        /// </summary>
        Started = 0,

        /// <summary>
        /// Cas de backup automatique ou manuel correct
        /// </summary>
        BackupSuccessful = 100,
        /// <summary>
        /// Cas de backup manuel, perte de la connexion ayant stoppé le backup
        /// </summary>
        BackupConnectionLostError = 102,

        /// <summary>
        /// Cas de backup manuel, erreur d'authentification
        /// </summary>
        BackupAuthenticationError = 103,

        /// <summary>
        /// Cas de backup échoué au stade de Verification.
        /// </summary>
        BackupFailed = 149,

        /// <summary>
        /// Cas d'arret manuel du backup en cours
        /// </summary>
        BackupManualStop = 151,

        /// <summary>
        /// Cas de backup automatique, perte de la connexion mais pas stoppé le backup
        /// </summary>
        BackupConnectionLostWarning = 152,

        /// <summary>
        /// Cas du déclenchement de l'alerte fichier corrompu pendant un backup
        /// </summary>
        BackupRansomwareWarning = 153,

        /// <summary>
        /// Cas de sélection de chemin invalide dans la sélection
        /// </summary>
        BackupInvalidPathInSelectionWarning = 155,

        /// <summary>
        /// Cas de backup manuel, backup automatique a stoppé le backup en cours
        /// </summary>
        BackupUncomplete = 199,

        /// <summary>
        /// Cas de restauration normale réussie.
        /// </summary>
        RestoreSuccessful = 300,

        /// <summary>
        /// Cas de restauration manuel, perte de la connexion ayant stoppé la restore
        /// </summary>
        RestoreConnectionLostError = 302,

        /// <summary>
        /// Cas de restauration manuel, erreur d'authentification
        /// </summary>
        RestoreAuthenticationError = 303,

        /// <summary>
        /// Cas de restauration échouée au stade de Verification.
        /// </summary>
        RestoreFailed = 349,

        /// <summary>
        /// Cas d'arret manuel de la restauration en cours
        /// </summary>
        RestoreManualStop = 351,

        /// <summary>
        /// Cas de restauration manuel, perte de la connexion mais sans stopper la restauration
        /// </summary>
        RestoreConnectionLostWarning = 352,

        /// <summary>
        /// Cas de restauration incomplète (crash, ...)
        /// </summary>
        RestoreUncomplete = 399,

        /// <summary>
        /// Cas de suppression normale réussie
        /// </summary>
        DeletionSuccessful = 500,

        /// <summary>
        /// Results are grouped in hundreds: 100 for backup, 300 for restore, 500 for deletion, and
        /// 600 and up for account and environment errors. Within a group, xx49 means failed and
        /// xx99 means incomplete.
        /// </summary>
        DeletionInProgress = 501,

        /// <summary>
        /// Follows the xx49 pattern used for failures, like BackupFailed at 149 and RestoreFailed
        /// at 349.
        /// </summary>
        DeletionFailed = 549,

        /// <summary>
        /// Plus de nombre d'appareils deja inscrit
        /// </summary>
        DisabledAccount = 600,

        /// <summary>
        /// Session en mode écran de désactivé.
        /// </summary>
        PowerVerificationError = 601,

        /// <summary>
        /// Compte en attente activation planification
        /// </summary>
        PlanificationError = 602,

        /// <summary>
        /// Cas d'un appareil non inscrit
        /// </summary>
        UnauthorizedComputer = 603,

        /// <summary>
        /// Sélection ne permettant pas de backup, aucun fichiers, autres...
        /// </summary>
        NoFilesScanned = 605,

        /// <summary>
        /// Echec de l'upload de la base de données compréssée sur le serveur FTP ou cloud
        /// </summary>
        DatabaseUploadFailed = 606,

        /// <summary>
        /// Le chemin LocalBackupFolder est introuvable en local ou réseau.
        /// </summary>
        LocalBackupFolderNotFound = 607,

        /// <summary>
        /// Le chemin de TempFolder d'un SQLite est invalid.
        /// </summary>
        InvalidTempFolder = 608,

        /// <summary>
        /// Cas de backup échoué faute de cliché VSS utilisable mais des fichiers ont été identifiés.
        /// </summary>
        BackupFailedWithoutSnapshot = 609,

        /// <summary>
        /// Le moteur RTR est bloqué car l'utilisateur est en cours de restauration.
        /// </summary>
        MaintenanceModeError = 610,

        /// <summary>
        /// L'ensemble de sauvegarde est suspendu par le service.
        /// </summary>
        SuspendedSaveSet = 611,

        /// <summary>
        /// Synchronisation réussie.
        /// </summary>
        SynchroSuccessful = 612,

        /// <summary>
        /// Synchronisation échouée.
        /// </summary>
        SynchroFailed = 614,

        /// <summary>
        /// 2021-01-25 [OB-5660] - Le backup en coquille vide à été arrèté suite à un quota dépassé
        /// </summary>
        LocalStorageSpaceOptimisationError = 615,

        /// <summary>
        /// 2021-01-25 [OB-5660] - Le backup en coquille vide à été arrèté suite à une corruption
        /// </summary>
        LocalStorageCorruptedError = 616,

        /// <summary>
        /// Le backup est incohérent. Services DB - Les segments des hashes ne sont pas cohérents
        /// </summary>
        HashBlockMissing = 617,

        /// <summary>
        /// Le backup est incohérent. Les base de données journalière et fourre tout ne sont pas synchronisées
        /// </summary>
        LocalBackupSnapshotsDesynchronization = 618,

        /// <summary>
        /// Erreur disque plein
        /// </summary>
        DiskFull = 619,
        Aborted = RestoreFailed,
        AbortedByServer = 621,
        AccountIsNotOk = DisabledAccount,
        AlreadyBackFiles = 623,
        AuthenticationFailed = BackupAuthenticationError,
        Backup = 625,
        BackupIssuesDetected = 626,
        BackupItemsError = 627,
        BackupItemsWarning = 628,
        BackupSuccessWithErrors = 629,
        BackupSuccessWithWarnings = 630,
        BackupWarningDetected = 631,
        BadComputer = UnauthorizedComputer,
        Cancelled = BackupManualStop,
        CannotOptimizeLocalStorage = LocalStorageSpaceOptimisationError,
        CommunicationError = 635,
        CommunicationLost = RestoreConnectionLostError,
        CommunicationLostError = BackupConnectionLostError,
        ComputerVerificationError = UnauthorizedComputer,
        ComputerVerificationException = UnauthorizedComputer,
        ComputerVerificationFailure = UnauthorizedComputer,
        ConnectionLost = RestoreConnectionLostWarning,
        CorruptedLocalStorage = LocalStorageCorruptedError,
        CorruptedLocalStorageHash = HashBlockMissing,
        Empty_snapshot_Succeeded = NoFilesScanned,
        Failed = BackupFailed,
        Failed_BackupLocalDrivePathNotFound = LocalBackupFolderNotFound,
        Failed_LocalSnapshotsDesynchronized = LocalBackupSnapshotsDesynchronization,
        Failed_cancelled = BackupManualStop,
        Failed_communicationLost = BackupConnectionLostError,
        Failed_networkUnavailable = BackupConnectionLostWarning,
        Fatal = BackupConnectionLostError,
        FatalError = SynchroFailed,
        FileCancel = BackupManualStop,
        FileError = BackupFailed,
        FileErrorUnknown = BackupFailed,
        FileRestoreCancel = RestoreManualStop,
        FileRestoreError = RestoreFailed,
        FileRestoreErrorUnknown = RestoreFailed,
        Halted = BackupConnectionLostWarning,
        HasWarning = 660,
        IllegalPathException = BackupInvalidPathInSelectionWarning,
        IncompatibleVolumeTarget = 662,
        Incomplete = BackupUncomplete,
        InvalidTempFolderException = InvalidTempFolder,
        LoginFailed = RestoreAuthenticationError,
        NeedLocalBackupDrive = LocalBackupFolderNotFound,
        None = Started,
        NotDefined = Started,
        OfflineStorageLocationNotFound = LocalBackupFolderNotFound,
        OfflineStorageSnapshotsDesynchronized = LocalBackupSnapshotsDesynchronization,
        PlanificationException = PlanificationError,
        PlanificationFailed = PlanificationError,
        PowerVerificationFailed = PowerVerificationError,
        PowerVerificationFailure = PowerVerificationError,
        RESULT_FINISHED = Started,
        RESULT_TRANSFERT_COMPLETED = RestoreSuccessful,
        RESULT_TRANSFERT_COMPLETED_BUT_ERROR_DETECTED = RestoreUncomplete,
        RansomwareDetected = BackupRansomwareWarning,
        Restore = 679,
        RestoreFatal = RestoreConnectionLostError,
        RestoreHalted = RestoreConnectionLostWarning,
        RestoreIssuesDetected = 682,
        RestoreSuccessWithErrors = 683,
        RestoreSuccessWithWarnings = 684,
        RestoreWarningDetected = 685,
        SavesetSuspended = SuspendedSaveSet,
        ScheduleError = PlanificationError,
        StorageSafeSetCorrupted = LocalStorageCorruptedError,
        Succeeded = BackupSuccessful,
        Success = RestoreSuccessful,
        Suspended = RestoreManualStop,
        SuspendedAccount = DisabledAccount,
        SuspendedAccountException = DisabledAccount,
        SuspendedSaveSetException = SuspendedSaveSet,
        SyncItemsError = 695,
        SyncItemsWarning = 696,
        Unkown = Started,
        WarningFilesNotFound = RestoreUncomplete,
        WarningModificationDuringBackup = 699,
        ERROR_BACKUP_CREATE_SHADOW = BackupFailedWithoutSnapshot,
    }

    /// <summary>
    /// Enumération des types de rapports
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        /// Rapport de backup
        /// </summary>
        [EnumMember(Value = "backup")]
        Backup = 0,

        /// <summary>
        /// Rapport de restauration
        /// </summary>
        [EnumMember(Value = "restauration")]
        Restauration = 1,

        /// <summary>
        /// Rapport de synchronization
        /// </summary>
        [EnumMember(Value = "synchro")]
        Synchro = 3,

        /// <summary>
        /// Rapport de restauration hors ligne
        /// </summary>
        [EnumMember(Value = "backupoffline")]
        BackupOffline = 4,
        BACKUP = Backup,
        Disconnected = 5,
    }

    /// <summary>
    /// Enumération des niveaux de mise à jour
    /// </summary>
    public enum UpdateLevel
    {
        /// <summary>
        /// Erreur de traitement
        /// </summary>
        Error = -1,
        /// <summary>
        /// Aucune mise à jour disponibles
        /// </summary>
        None = 0,
        /// <summary>
        /// Mise à jour version mineure
        /// </summary>
        Normal = 1,
        /// <summary>
        /// Mise à jour version majeure
        /// </summary>
        Critical = 2,
        CONNECTION_ERROR = Error,
        FORCE_WITH_CONFIRMATION = Critical,
        Mandatory = Critical,
        NONE = None,
        SUGGEST = Normal,
        Version = 7,
    }
}
