namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Values are persisted and exchanged as numbers, so existing numbers must not change; gaps
    /// such as 4 to 6 and 12 to 18 are unused.
    /// </summary>
    public enum FileState
    {
        /// <summary>
        /// Fichier non analyse
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Fichier traité + non modifié
        /// </summary>
        NotModified = 1,

        /// <summary>
        /// Fichier traité + modifié
        /// </summary>
        New = 2,

        /// <summary>
        /// Fichier utilisé
        /// </summary>
        InUse = 3,

        /// <summary>
        /// Fichier a supprimé
        /// </summary>
        [System.Obsolete]
        ToDelete = 7,

        /// <summary>
        /// Fichier supprimé
        /// </summary>
        [System.Obsolete]
        ToDeleteLater = 8,

        /// <summary>
        /// Fichier à sauvegarder
        /// </summary>
        ToBackup = 10,

        /// <summary>
        /// Fichier sauvegardé
        /// </summary>
        BackupOk = 11,

        /// <summary>
        /// Fichier non sauvegardé
        /// </summary>
        BackupFailed = 19,

        /// <summary>
        /// Fichier en attente de restoration
        /// </summary>
        ToRestore = 20,

        /// <summary>
        /// Fichier restoré
        /// </summary>
        RestoreOk = 21,

        /// <summary>
        /// Le fichier n'a pas pu être restauré et la restolash a choisi de garder le même
        /// </summary>
        NotRestoredOk = 22,

        /// <summary>
        /// Fichier pas restoré
        /// </summary>
        RestoreFailed = 29,

        /// <summary>
        /// Fichier supprimé
        /// </summary>
        RemoveOk = 31,

        /// <summary>
        /// Espace disponible sur le disque insuffisant
        /// </summary>
        StockSizeTooSmall = 40,

        /// <summary>
        /// Chemin du fichier est trop long
        /// </summary>
        PathTooLong = 41,

        /// <summary>
        /// Fichier exclus du à l'espace d'file disponible dans stockage local
        /// </summary>
        AvailableFreeSpace = 42,

        /// <summary>
        /// Fichier non trouvé
        /// </summary>
        FileNotFound = 44,

        /// <summary>
        /// Fichier pas lisible
        /// </summary>
        AccessDenied = 45,

        /// <summary>
        /// Filtre non valide
        /// </summary>
        InvalidFilter = 47,

        /// <summary>
        /// Erreur du serveur [Notification d'erreurs du serveur sur les fichiers non sauvegardés/non copiés/non restorés]
        /// L'erreur du serveur lors d'accès à un fichier provoque l'arrêt d'automate chez le client
        /// </summary>
        ServerError = 48,

        /// <summary>
        /// Communication interrompue entre le serveur et l'automate
        /// </summary>
        CommunicationLost = 50,

        /// <summary>
        /// Opération interrompue par l'utilisateur
        /// </summary>
        ManualStop = 51,

        /// <summary>
        /// Trop de connexion pour un partage réseau : net use failed with 1219 errror
        /// </summary>
        TooMuchOpenConnection = 52,

        /// <summary>
        /// Partage Réseau Indisponible
        /// </summary>
        NetworkShareUnavailable = 53,

        /// <summary>
        /// le nom du fichier, du répertoire ou la syntaxe de la status de volume est incorrecte
        /// </summary>
        InvalidPathChars = 54,

        /// <summary>
        /// le chemin cible fournit est un dossier
        /// </summary>
        DirectoryNotFound = 55,

        /// <summary>
        /// Fichier non valide
        /// </summary>
        InvalidFile = 56,

        /// <summary>
        /// Support media non valide [Tool integration for offline restore]
        /// </summary>
        InvalidToolIntegration = 57,

        /// <summary>
        /// Fichier exclu
        /// </summary>
        Excluded = 58,

        /// <summary>
        /// Fichier non selectionné
        /// </summary>
        UnSelected = 59,

        /// <summary>
        /// Tentative de plusieurs connexions sur une meme session logon par 2 utilisateurs différents
        /// </summary>
        MultipleConnectionByUser = 60,

        /// <summary>
        /// Fichier non disponible
        /// </summary>
        FileNotAvailable = 61,

        /// <summary>
        /// Virus détecté
        /// </summary>
        VirusDetected = 62,

        /// <summary>
        /// Notification automate une corruption du stock historique, en attente de vérification/réparation côté serveur
        /// </summary>
        DiskCorrupted = 63,

        /// <summary>
        /// Notification du serveur : fichier supprime automatiquement comme il était corrompu coté serveur
        /// </summary>
        FileCorrupted = 64,

        /// <summary>
        /// La restauration des permissions NTFS a échouée
        /// </summary>
        RestorePermissionFailed = 65,

        /// <summary>
        /// Block de hash non trouve dans le serveur
        /// </summary>
        HashBlockNotFound = 66,

        /// <summary>
        /// Erreur lors de l'acquisition d'un semaphore
        /// </summary>
        SemaphoreTimeoutPeriodExpired = 67,

        /// <summary>
        /// Erreur de communication avec le serveur de fichier externe : erreur de synchronisation d'heure client serveur 
        /// </summary>
        TimeSkewBetweenClientServer = 68,

        /// <summary>
        /// Values from 1000 upward sit apart from the per-file result codes above.
        /// </summary>
        HashServer = 1000,

        ServerOnly = 1001,
        Active = 1002,
        Added = 1003,
        AddedToBootPartition = 1004,
        ApplicationFailed = BackupFailed,
        BackupFatalError = BackupFailed,
        BackupInvalidFilter = InvalidFilter,
        BackupPathTooLong = PathTooLong,
        BackupPauseTimeOut = ManualStop,
        BackupValidated = NotModified,
        Backuped = 1011,
        BadPath = InvalidPathChars,
        BlockInaccessible = HashBlockNotFound,
        Cancelled = ManualStop,
        ConnectionError = TooMuchOpenConnection,
        ConnectionLost = CommunicationLost,
        CorruptedFile = FileCorrupted,
        DONE = 1018,
        DateFuture = TimeSkewBetweenClientServer,
        DeletedFile = RemoveOk,
        DiskOverflow = AvailableFreeSpace,
        EndOk = RestoreOk,
        Error = BackupFailed,
        FailedToBackup = BackupFailed,
        FailedToComplete = BackupFailed,
        FileCreated = ToBackup,
        FileCreatedInDuplicateGroup = 1027,
        FileNotFoundOnDestination = FileNotFound,
        FileRead = NotModified,
        FileRemovedIndexed = RemoveOk,
        FileSkipped = ToBackup,
        FileUnchanged = 1032,
        FilteredOut = 1033,
        FolderMissingInFilesystem = DirectoryNotFound,
        IdenticalOnDestination = 1035,
        IdenticalOnDestinationModified = 1036,
        Ignored = 1037,
        IgnoredReadOnly = 1038,
        InError = BackupFailed,
        Included = BackupOk,
        InvalidSize = InvalidFile,
        ItemDisappeared = FileNotFound,
        ItemIgnored = NotRestoredOk,
        ItemRestored = RestoreOk,
        ItemUpdated = ToRestore,
        LocalArchiveIsCorrupt = FileCorrupted,
        Locked = InUse,
        LockedOrInUse = InUse,
        MissingInFilesystem = FileNotFound,
        Modified = 1050,
        MoveDetected = RestoreOk,
        MovedAndModified = 1052,
        MultipleConnectionsSameUser = MultipleConnectionByUser,
        NetworkError = NetworkShareUnavailable,
        NoChange = 1055,
        None = Undefined,
        Normal = Undefined,
        NotFound = DirectoryNotFound,
        NotProcessed = 1059,
        NotSeen = UnSelected,
        PermissionError = RestorePermissionFailed,
        Processed = ToBackup,
        ProcessedModified = 1063,
        ProcessedMoved = 1064,
        ProcessedUnchanged = 1065,
        Processing = Restoring,
        Removed = RemoveOk,
        Renamed = 1068,
        RenamedAndModified = 1069,
        ReparseTag = 1070,
        RestorableUnsynchronized = 1071,
        RestoreError = RestoreFailed,
        RestoreExcluded = 1073,
        RestoreFatalError = RestoreFailed,
        RestoreInaccessible = AccessDenied,
        RestoreIncomplete = RestoreFailed,
        RestoreMarked = ToRestore,
        RestorePathNotFound = FileNotFound,
        RestorePauseTimeOut = ManualStop,
        RestoreSuccess = RestoreOk,
        Restored = RestoreOk,
        Restoring = 1082,
        SCANNED = 1083,
        SavedToCatalog = BackupOk,
        SemaphoreTimeout = SemaphoreTimeoutPeriodExpired,
        Sent = 1086,
        Skipped = NotRestoredOk,
        SkippedOnRestore = NotRestoredOk,
        SoftLinkProcessed = 1089,
        StorageExcluded = 1090,
        StorageFull = StockSizeTooSmall,
        Stored = 1092,
        ToValidateBackuped = NotModified,
        Unchanged = 1094,
        UpdatedDataAndShape = ToBackup,
        UpdatedShapePermissions = BackupOk,
        UploadError = ServerError,
        VirusInfected = VirusDetected,
        Waiting = 1099,
        ContentAdded = ToBackup,
        CorruptedDisk = 1101,
        EnumerableFile = ToRestore,
        LastChanceBugStateCorruptedFiles = 1103,
        Missed = 1104,
        Shadowed = 1105,
        Specified = NotModified,
    }
}
