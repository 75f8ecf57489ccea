using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// Enumération des différents plateformes utilisées par la recherche des logiciels
    /// </summary>
    [Serializable]
    public enum OperationSystemPlatform
    {
        /// <summary>
        /// Members after Unknown get implicit values 1, 2 and 3, so inserting a member in the
        /// middle renumbers every later one.
        /// </summary>
        Unknown = 0,
        Linux,
        OSX,
        Windows,
        NotDefined = Unknown,
    }

    /// <summary>
    /// Représente les dossiers d'accès rapide
    /// </summary>
    [Serializable]
    public enum QuickAccessFolders
    {
        /// <summary>
        /// The Description text is not the member name, for example MyDocuments is described as
        /// "Personal", so lookups by description must use these strings.
        /// </summary>
        [Description("Desktop")]
        Desktop,
        [Description("Personal")]
        MyDocuments,
        [Description("My Video")]
        MyVideos,
        [Description("My Pictures")]
        MyPictures,
        [Description("My Music")]
        MyMusic
    }

    /// <summary>
    /// Enumeration des types clients
    /// </summary>
    public enum Edition
    {
        /// <summary>
        /// The JSON names are lowercase and the XML names are capitalized, so each format has to be
        /// matched with its own attribute.
        /// </summary>
        [EnumMember(Value = "pro")]
        [XmlEnum("Pro")]
        Pro = 0,
        [EnumMember(Value = "perso")]
        [XmlEnum("Perso")]
        Perso = 1,
        [EnumMember(Value = "unknown")]
        [XmlEnum("Unknown")]
        Unknown = 2
    }

    /// <summary>
    /// Enumeration du champ "profile" utilisateur
    /// </summary>
    public enum UserProfile
    {
        /// <summary>
        /// The XML name for Admin is all uppercase, "ADMIN", unlike Restricted.
        /// </summary>
        [XmlEnum("Restricted")]
        Restricted,

        /// <summary>
        /// Admin gets the implicit value 1, after Restricted at 0.
        /// </summary>
        [XmlEnum("ADMIN")]
        Admin,
    }

    /// <summary>
    /// Itération des différentes actions utilisateurs, utilisé lors du système de statistiques anonymes
    /// </summary>
    public enum UserActionType
    {
        /// <summary>
        /// The numbers do not follow the order in the source, for example ConfigAlertsOptions is 21
        /// and Diagnostic is 8; a new member must take the next unused value, 28, not the number
        /// that follows its neighbour.
        /// </summary>
        SetEncryptionMode = 0,
        ResetEncryptionMode = 1,

        ConfigConnection = 2,
        ConfigFileGroup = 3,
        ConfigGeneral = 4,
        ConfigProtection = 5,
        ConfigPerformance = 6,
        ConfigExecutionOptions = 7,
        ConfigAlertsOptions = 21,
        ChangeBackupLocation = 22,
        ChangeDisconnetedMode = 23,

        Diagnostic = 8,
        StartTransfer = 9,
        CancelTransfer = 10,

        SavesetCreation = 11,
        SavesetOption = 12,
        SavesetShow = 25,
        SavesetSelection = 13,
        SavesetPlanif = 14,
        SavesetDelete = 15,
        SavesetPriority = 16,
        SavesetRestore = 17,
        SavesetLaunchBackup = 26,
        SavesetRenamed = 20,

        SnapshotDelete = 24,

        TransferePause = 18,
        TransfereContinue = 19,

        /// <summary>
        /// None is 27, not 0, so a default(UserActionType) is SetEncryptionMode rather than None.
        /// </summary>
        None = 27,
        AddSaveSet = 28,
        Alert = 29,
        ConfigureOptions = 30,
        CreateSaveSet = 31,
        DeleteSnapshot = 32,
        FilterSub = 33,
        ForceSaveSetBackup = 34,
        History = 35,
        LaunchOptions = 36,
        ModeEncrypt = 37,
        ModeEncryptReset = 38,
        ModificationsApplied = 39,
        ModifyBandwidthUsage = 40,
        ModifyDestination = 41,
        ModifyDisconnectedConfiguration = 42,
        ModifyFileGroups = 43,
        ModifyProxy = 44,
        PauseTransfer = 45,
        PlanifyBackup = 46,
        ProtectionDataChanged = 47,
        RemoveSaveSet = 48,
        Restore = 49,
        RestoreRulesRemoved = 50,
        SaveSetBrowser = 51,
        SaveSetDeleted = 52,
        SaveSetModify = 53,
        SaveSetProperties = 54,
        SaveSetsPrioritiesChanged = 55,
        StopTransfer = 56,
        UnPauseTransfer = 57,
        UpdateSaveSetFilters = 58,
        Update_Preferences = 59,
    }

    public enum SaveSetStorageType
    {
        /// <summary>
        /// The wire strings are uppercase, "ONLINE" and "LOCAL".
        /// </summary>
        [EnumMember(Value = "ONLINE")]
        Online = 0,
        [EnumMember(Value = "LOCAL")]
        Local = 1,
        Both = 2,
        Other = 4,
        Remote = 5,
    }

    public enum SynchronizationState
    {
        Synchronized = 0,
        NotSynchronized = 1,
        Error = 2,
        Copied = NotSynchronized,
        // Nothing pending to synchronise: the state a connected save set is in.
        Done = Synchronized,
        IN_SYNC = Synchronized,
        Idle = Synchronized,
        InProgress = 7,
        NeverSynchronized = 8,
        None = Synchronized,
        Stopped = Synchronized,
    }

    /// <summary>
    /// Statut d'un JobSaveSet pouvant être :
    /// - Supendu => Inactif mais ensemble de sauvegarde risque de passer à l'état ou il va réutiliser des ressources du client
    /// - TODelte => Ensemble de sauvegarde supprimé mis en file d'attente de création certif de destruction du côté du serveur
    /// </summary>
    public enum SaveSetStatus
    {
        /// <summary>
        /// The wire names do not match the member names: Active goes out as "OPEN" and Deleted as
        /// "CLOSE".
        /// </summary>
        [EnumMember(Value = "OPEN")]
        Active = 1,
        [EnumMember(Value = "CLOSE")]
        Deleted = 2,
        [EnumMember(Value = "TO_DELETE")]
        ToDelete = 3,
        /// <summary>
        /// No member is 0, so default(SaveSetStatus) matches no named status.
        /// </summary>
        [EnumMember(Value = "SUSPENDED")]
        Suspended = 4,
        CompletedBackup = Active,
        DISABLED = Suspended,
        Deleting = ToDelete,
        Disabled = DISABLED,
        /// <summary>
        /// The engine reads an open save set (sent as "OPEN") under this name and Initialized.
        /// </summary>
        Enabled = Active,
        /// <summary>
        /// The state a save set is built in (SaveSet's constructor), ready for a backup: the
        /// scheduled backup job reads it as Initialized.
        /// </summary>
        IDLE = Active,
        None = 10,
        Offline = Suspended,
        Ok = Active,
        Online = Active,
        Running = 14,
        Waiting = 15,
        Initialized = Active,
    }

    /// <summary>
    /// Enumération du champ "restore" d'un SaveSet
    /// </summary>
    public enum RestoreRule
    {
        /// <summary>
        /// The values are implicit, 0 to 2, so reordering the members changes any stored numbers.
        /// </summary>
        ReplaceLocalIfOlder,

        AlwaysReplace,

        NeverReplace,
        CreateAllLocations = ReplaceLocalIfOlder,
        Newer = ReplaceLocalIfOlder,
        Normal = ReplaceLocalIfOlder,
        Overwrite = AlwaysReplace,
        RESTORE_WITH_DIRECTORIES = ReplaceLocalIfOlder,
        Skip = NeverReplace,
    }

    /// <summary>
    /// Enumération du champ "type" de SaveSet
    /// </summary>
    public enum SaveSetType
    {
        /// <summary>
        /// DEFAULT is 0 and BMR is 1, by position.
        /// </summary>
        DEFAULT,

        BMR,
        AllDomain = 2,
        Backup = 3,
        Bmr = BMR,
        FileLevel = 5,
        GranularHyperV = 7,
        Mirror = 9,
        MsExchange = 10,
        Professional = 12,
        Server = 13,
        Shadow = 14,
        VirtualStandby = 16,
        VmwareEsx = 17,
        SyncOnly = 18,
    }

    public enum GroupApplicationType
    {
        RemoteSqlServer = 0,
        VMwareHypervisor = 1,
        Standard = 2,
        // Other names of the two applications: the remote SQL server screen creates its
        // application as Custom and the configuration export reads it as OracleRman; the export,
        // the VMware restore and the migration read the hypervisor as Hypervisor, VMWareVM and VMware.
        Custom = RemoteSqlServer,
        CustomerApplication = RemoteSqlServer,
        Hypervisor = VMwareHypervisor,
        HypervisorApplication = VMwareHypervisor,
        Normal = Standard,
        OracleRman = RemoteSqlServer,
        Simple = RemoteSqlServer,
        System = Standard,
        Undefined = Standard,
        VMWareVM = VMwareHypervisor,
        VMware = VMwareHypervisor,
        VmProcess = VMwareHypervisor,
    }

    [Serializable]
    public enum SoftwareInstallOperation
    {
        /// <summary>
        /// Install is 0 and Update is 1, by position, and they are serialized as the lowercase
        /// strings.
        /// </summary>
        [EnumMember(Value = "install")]
        Install,
        [EnumMember(Value = "update")]
        Update
    }

    [DataContract]
    public enum ReportMethod
    {
        /// <summary>
        /// The JSON and XML names both use "manuel", not "manual"; SoftwareInstallMethod uses
        /// "manual" instead.
        /// </summary>
        [EnumMember(Value = "manuel")]
        [XmlEnum("manuel")]
        Manual = 0,
        [EnumMember(Value = "auto")]
        [XmlEnum("auto")]
        Auto,
        [EnumMember(Value = "deletion")]
        [XmlEnum("deletion")]
        Deletion,
        [EnumMember(Value = "partial")]
        [XmlEnum("partial")]
        Partial,
    }

    /// <summary>
    /// Enumération de l'état de l'install
    /// </summary>
    [Serializable]
    public enum SoftwareInstallState
    {
        /// <summary>
        /// Failure takes 0, so a default(SoftwareInstallState) reads as a failure.
        /// </summary>
        [EnumMember(Value = "failure")]
        Failure,
        [EnumMember(Value = "success")]
        Success,
        InProgress = 2,
    }

    /// <summary>
    /// Enumération du mode d'install
    /// </summary>
    [Serializable]
    public enum SoftwareInstallMethod
    {
        [EnumMember(Value = "auto")]
        Auto,
        [EnumMember(Value = "manual")]
        Manual,
        Unknown = 3,
    }

    /// <summary>
    /// Enumération des types de planification
    /// </summary>
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public enum PlanificationType
    {
        /// <summary>
        /// Kept only so older configuration can be read during migration; the numbers must stay as
        /// they are for that.
        /// </summary>
        Manual = 0,
        OnComputerStart = 1,
        Custom = 2,
        Cdp = 3,
        Realtime = 4,
    }

    /// <summary>
    /// Enumération de la fréquence des backups automatiques
    /// </summary>
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public enum ScheduleTaskFrequency
    {
        None = 0,
        Manual = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        OnComputerStart = 5,
        OneOff = 6,
        AfterFileChange = 7,
        /// <summary>
        /// The comment that follows applies to Custom.
        /// </summary>
        Custom = 8,/// affecté aux tâches dont la date de start n'est pas la première.
                    /// Exemple : création d'une tâche quotidienne démarrant le lundi mais non exécutée car l'utilisateur n'était pas connecté au prochaine backup, il faut alors 
                    /// remplacer la date de début par la date du prochain backup afin de synchroniser le rythme de la planification.
        CDP = 9,
        Realtime = 10,
    }

    /// <summary>
    /// Enumération du type d'action pour les backups automatiques
    /// </summary>
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public enum ScheduleTaskActions
    {
        Backup = 1,
        Restore = 2,
        DoNotExecuteBackup = 3,
    }

    /// <summary>
    /// Enumération de la fréquence des tâches partagées par les différentes applications
    /// </summary>
    public enum TaskFrequency
    {
        /// <summary>
        /// Daily is 0, so an unset TaskFrequency reads as Daily.
        /// </summary>
        [EnumMember(Value = "daily")]
        Daily       = 0,

        [EnumMember(Value = "weekly")]
        Weekly      = 1,

        [EnumMember(Value = "monthly")]
        Monthly     = 2,

        /// <summary>
        /// Continued is serialized as "continued".
        /// </summary>
        [EnumMember(Value = "continued")]
        Continued   = 3,
        AfterEveryBackup = 4,
    }

    /// <summary>
    /// Enumération du mode d'édition de tâche programmée
    /// </summary>
    public enum ScheduleTaskEditMode
    {
        Create,
        Update,
        Add = 2,
        Modify = 3,
    }

    /// <summary>
    /// Enumération des compteurs utilisés par l'analyse d'une sélection
    /// </summary>
    public enum SelectionAnalysisCounterType
    {
        /// <summary>
        /// The values are explicit, so reordering the members does not change them.
        /// </summary>
        Size = 0,
        PathTooLong = 1,
        Music = 2,
        PicturesAndVideo = 3,
        AccessDeniedFolders = 4,
        AccessDeniedFiles = 5, 
        System = 6,
        LargeFileCount = 7,
        FilesAccessDenied = 8,
        FilesMultimedia = 9,
        FilesMusic = 10,
        FilesPathTooLong = 11,
        FilesSize = 12,
        FilesSystem = 13,
        FilesTotalCount = 14,
        FoldersAccessDenied = 15,
    }

    public enum FileAttributeType
    {
        /// <summary>
        /// The values are not contiguous: Directory is 275 while the other kinds run from 23 to 28.
        /// </summary>
        [EnumMember(Value = "Directory")]
        Directory = 275,

        [EnumMember(Value = "File")]
        File = 23,

        [EnumMember(Value = "Drive")]
        Drive = 24,

        [EnumMember(Value = "Volume")]
        Volume = 25,

        [EnumMember(Value = "Group")]
        Group = 26,

        [EnumMember(Value = "VirtualFile")]
        VirtualFile = 27,

        [EnumMember(Value = "VirtualDirectory")]
        VirtualDirectory = 28,
        AnyDirectory = Directory,
        AnyFile = File,
        AppDescendant = Group,
        Application = Group,
        ApplicationGroup = Group,
        Archive = 281,
        CustomApplication = 282,
        CustomApplicationAttribute = 283,
        Deep = 284,
        Disk = 285,
        EntireVolume = Volume,
        Folder = Directory,
        Hidden = 288,
        Multiple = 289,
        Protection = 290,
        ReadOnly = 291,
        Recursive = 292,
        ReparsePoint = 293,
        SPECIAL_FILE = SpecialFile,
        SPECIAL_FOLDER = 295,
        SnapshotFile = 296,
        SnapshotFolder = 297,
        SnapshotSource = 298,
        SpecialFile = 299,
        System = 300,
        SystemState = 301,
    }

    /// <summary>
    /// Flags: a single item can combine several states, e.g. Filtered | AccessDenied = 12; test
    /// with HasFlag or a mask rather than ==.
    /// </summary>
    [Flags]
    public enum FileSystemState
    {       
        [EnumMember(Value = "None")]
        None = 0,
        [EnumMember(Value = "Inselectable")]
        Inselectable = 1,
        [EnumMember(Value = "NotAccessible")]
        NotAccessible = 2,
        [EnumMember(Value = "Filtered")]
        Filtered = 4,
        [EnumMember(Value = "AccessDenied")]
        AccessDenied = 8,
        [EnumMember(Value = "PathTooLong")]
        PathTooLong = 16,
        [EnumMember(Value = "InvalidPath")]
        InvalidPath = 32,
        /// <summary>
        /// The next free bit for a new state is 128.
        /// </summary>
        [EnumMember(Value = "IsExist")]
        IsExist = 64,
        Completed = 128,
        Default = 256,
        Deleted = 512,
        Directory = 1024,
        Fss = 2048,
        Hidden = 4096,
        IsFiltered = Filtered,
        IsInvalidPath = 16384,
        NonExisting = 32768,
        Nonexistent = NonExisting,
        Normal = 131072,
        PermissionDenied = 262144,
        UnableToAccess = NotAccessible,
        Undefined = 1048576,
    }

    public enum RuleTarget
    {
        /// <summary>
        /// The values run from 0 by position.
        /// </summary>
        File,
        Folder,
        VirtualMachine
    }

    /// <summary>
    /// The order of the members follows the order the steps run in, and their values follow from
    /// that position.
    /// </summary>
    public enum ProgressSteps
    {
        /// <summary>
        /// réinitialisation des compteurs, parsing des filtres, purge des fichiers LOG et TEMP
        /// </summary>
        Init,

        /// <summary>
        /// Analyse du fichier sélection, parsing des règles sur les fichiers et execution des actions préparatoires (Construction cache SQLITE, crypto des password, sauvegarde application...)
        /// </summary>
        Processing,
        
        /// <summary>
        /// Finalisation de la sauvegarde, destruction éventuelle d'un cliché VSS, execution d'une action de fin de sauvegarde, déconnexion...
        /// </summary>
        Finalisation,

        /// <summary>
        /// Synchronisation avec une destination distante, etape optionnelle
        /// </summary>
        Synchronisation,

        /// <summary>
        /// Etape facultative, demande d'annulation en cours d'exécution (uniquement dispo pour l'analyse de la sélection)
        /// </summary>
        Cancel,

        /// <summary>
        /// A la suite d'un cancel ou d'une operation dans une etape précédente, l'on effectue un nettoyage.
        /// </summary>
        Clean,
        // The names the processes raise and ProgressEventHelper reads stand for the five steps above.
        AuthentificationStep = Init,
        Canceling = Cancel,
        Canceling_task = Cancel,
        Cancelling = Cancel,
        CreateReport = Reporting,
        EndBackup = Finalisation,
        Executing = Processing,
        File = 13,
        None = 14,
        Optimisation = 15,
        PostTransfer = Finalisation,
        Preparing = Init,
        ReportSynchro = Reporting,
        Reporting = 19,
        Restore = Processing,
        SaveReport = 21,
        Scanning = Init,
        SendResults = Reporting,
        Sending = Finalisation,
        SendingSnapshot = Finalisation,
        Terminating = Finalisation,
        Transferring = Processing,
    }

    [Serializable]
    public enum FileDeletionReason
    {
        /// <summary>
        /// Retention is obsolete but still keeps its value 3, so stored values stay valid.
        /// </summary>
        None,
        Exclusion,
        UnSelection,
        [Obsolete]
        Retention,
        NotDeleted = 4,
    }

    [Serializable]
    public enum OperationType
    {
        /// <summary>
        /// Negative values mark operations that are neither a backup, a restore nor a sync.
        /// </summary>
        Diagnostic = -2,
        Other = -1,
        Backup = 0,
        Restore = 1,
        Sync = 2,
        NoCommand = 3,
        None = 4,
        // The backup, restore and sync processes start their progress and logs under these names.
        RestoreCalculation = Restore,
        Save = Backup,
        Synchronization = Sync,
        Update = 8,
    }

    /// <summary>
    /// Enumération de type de commande passé au GUI depuis l'historique utilisateur
    /// </summary>
    public enum HistoryCommand
    {
        /// <summary>
        /// The values are implicit and follow the order of the list, so new commands must go at the
        /// end to keep the earlier values.
        /// </summary>
        SearchLaunch, // Lancement de la recherche dans les ensembles de sauvegarde
        SearchFiltered, // Parcours de la recherche filtrée
        SearchRestore, // Restauration de la recherche filtrée
        SaveSetShowReport, // Affichage du rapport de backup de l'ensemble de sauvegarde
        SaveSetBrowser, // Visionnage de l'ensemble de sauvegarde
        SavetSetBrowserAllFiles, // Visionnage de tous les fichiers sauvegardés
        SavetSetBrowserNotSavedFiles, // Visionnage des fichiers non sauvegardés
        SavetSetBrowserRestore, // Restauration d'un fichier ou d'un dossier depuis l'ensemble de sauvegarde
        RestoreRestoreNow, // Restauration de la dernière version du fichier depuis l'ensemble de sauvegarde
        RestoreLastBackup, // Restauration à partir du dernier backup
        RestoreOlderBackup, // Restauration d'une version de fichier sélectionné
        RestoreFiltered, // Restauration d'une version d'un fichier ou d'un dossier ajouté depuis la liste filtrée
        RestoreSelectAllFiles, // Restauration depuis la liste de tous les fichiers depuis la liste filtrée
        RestoreSelectManual, // Restauration à partir d'une sélection manuelle
        RestoreSelectGranular, // Restauration à partir d'une sélection granulaire
        RestoreSelection, // Restauration à partir de la selection
        BackupSelection, // Backup à partir de la sélection
        Planification,
        AdvancedOptions,
        AddNewSaveSet, // Ajout d'un ensemble de sauvegarde depuis l'écran principal
        AddNewSaveSetMenuItemClick, //  Ajout d'un ensemble de sauvegarde depuis le menu contextuel
        LaunchBackup, // Lancement du backup
        Diagnostic, // Diagnostic
        QuickDiagnostic, // Diagnostic rapide
        CompleteDiagnostic, // Diagnostic approfondi
        GotoWebCommand, // Redirection vers le site web
        Help, // Redirection vers la fenetre d'aide
        StatusReport, // Redirection vers la page de status (page d'accueil du site)
        DeleteSaveSet, // Suppression d'un ensemble de sauvegarde depuis l'écran principal
        ExportSaveSetConfig,
        ImportSaveSetConfig,
        OrderSaveSetList, // Tri d'un ensemble de sauvegarde - non utilisé
        ChangePassword, // Changement du mot de passe de l'utilisateur
        SetProxy, // Configuration d'un proxy
        ImportSelection, // Import d'une sélection depuis un fichier
        ChangeProfilService, // Changement de service de backup pour l'utilisateur
        AddWindowsProfil,
        /// <summary>
        /// Obsolete but kept in place, because removing it would shift the value of every command
        /// after it.
        /// </summary>
        [Obsolete("Ancienne protection par mot de passe remplacé par l'accès restreint")]AccessPassword, // Création du mot de passe d'accès 
        RestrictedAccess, // Création du mot de passe d'accès
        SendReportToEmailAdresse, // Envoi du rapport de l'ensemble de sauvegarde vers une adresse e-mail
        ActivationRetentionAlert,
        ActivationEmptySelectionAlert,
        ActivationStorageGainAlert,
        ActivationAutomaticAnalysisAlert,
        ImportGeneralConfig,
        ExportGeneralConfig,
        AddFileGroup,
        DeleteFileGroup,
        AddFileExtention,
        DeleteFileExtention,
        TransferSpeedLimitation,  // Limitation du débit réseau
        TransferSpeedIntervall,  // Ajout d'une tranche horaire de limitation du débit
        ReportFiltered, // Filtrage du tableau du rapport
        ReportFilterShowBackup, // Suppression du filtre : Affichage des backup
        ReportFilterShowRestore, // Suppression du filtre : Affichage des restore
        ReportFilterShowOnlineSaveSets, // Suppression du filtre : Affichage des ensembles de backup ONLINE
        ReportFilterShowLocalSaveSets, // Suppression du filtre : Affichage des ensembles de backup LOCAL
        LocalSaveSetPathSelection,
        FilterSaveSetListComplete, // Filtrage de l'écran backup : Affichage des backups complets
        FilterSaveSetListNotComplete, // Filtrage de l'écran backup : Affichage des backups non complets
        FilterSaveSetListNotDone, // Filtrage de l'écran backup : Affichage des backups non complets
        FirstBackupTimeScheduled,
        SortColumnReport, // Tri des colonnes du tableau récapitulatif des rapports
        SaveSetShowReportFromActivityList,
        ShowMinimizedOnStartup, // Raccourcis clavier : Affichage Démarrer minimisé
        ShowSplashScreen, // Raccourcis clavier : Affichage écran de démarrage
        ExecuteBackupInForeground, // Raccourcis clavier : Exécuter les backups en téche d'avant plan
        ExecuteBackupWhileOnBattery, // Raccourcis clavier : Exécuter les backups meme sur batterie
        ShutdownComputer, // Raccourcis clavier : Eteindre l'ordinateur à la fin  d'un backup
        BackupStandbyTime,
        SavetSetBrowserExcludedFiles, // Visionnage des fichiers exclus,
        AddNewBMRSaveSetMenuItemClick,
        AccessAccount, // Affichage sur le web de la page de modification des comptes utilisateurs
        AddComputer, // Lien vers le site web pour ajout d'un poste
        DeleteComputer, // Lien vers le site web pour suppression d'un poste
        ApplyConfigChanges, // Apply les modifications de configurations du côté du serveur
        CancelConfigChanges, // Annule les changements de configurations en jours
        EndOfflineRestore, // Clic sur boutton valider du suivi de restauration hors ligne 
        OfflineRestore, // Clic sur l'element de menu de création de restauration hors ligne
        CheckUpdate, // Recherche de mise à jour
        CancelDiagnostic,
        StopDiagnostic,
        BrowseTempPath, // chemin de fichiers temporaires
        EndCreateSaveSet, // Fin de création d'ensemble de sauvegarde
        CancelCreateSaveSet, // Annulation de création d'ensemble de sauvegarde
        RenameSaveSet, // Changement de nom d'ensemble de sauvegarde
        ForgottenAccessPassword, // Celui qui a oublié son mot de passe d'accès
        AddFilter, // Ajout d'un elt de filtre d'inclusion ou d'exclusion
        ValidateFilter, // Validation du filtre pour analyse dynamique rapide
        RemoveFilter, // Suppression d'un elt de filtre d'inclusion ou d'exclusion
        AddTask, // Ajout d'une tâche automatique
        ModifyTask, // Modification d'une tâche automatique
        DeleteTask, // Suppression d'une tâche automatique
        TaskPriorityUp, // Augmenter priorité de la tâche
        TaskPriorityDown, // Diminuer priorité de la tâche
        TaskStatus, // Désactiver/Activer la tâche
        AddNetworkLocation, // Ajout d'une localisation de sauvegarde sur un volume réseau
        AnalyseSelection, // Analyse de la sélection
        LicenceLink, // Ouverture d'un lien sur le site web concernant la licence
        ShowFullReport, // Rapport de sauvegarde automatique
        ScriptAbort, // Cancel from the script creator form
        ScriptExport, // Export from the script creator form
        ScriptImport, // Import from the script creator form
        ScriptRun, // Run from the script creator form
        ValidateSaveSetOptions, // Barre de progression dans le process de création d'ensemble de sauvegarde
        FileGroupModifyExtension, // Ajout d'une extention à un groupe de fichier
        Login, // Connexion au compte ZalriRel
        ForgottenPassword, // Lien mot de passe oublié
        ExitLogin, // Bouton quitter l'écran de login
        ShowDashBoard, // Bouton accueil
        ShowAccess, // Bouton switch user
        StopTransfer, // Bouton stop transfer
        PauseTransfer, // Bouton pause transfer
        ReconnectTransfer, // Bouton reconnexion transfer
        BrowseRestoreLocation, // Emplacement de restauration
        CancelSearchView, // Bouton close search
        StartSearch, // Bouton search
        ValidateSelectionAnalysis,
        CancelSelectionAnalysis,
        ForgottenPassphrase, // Lien mot de passe oublié
        ShowInExplorer,
        ShowSaveSetBackupList, // Bouton backup settings show versions
        ShowReports, // Bouton backup settings show reports
        ShowRestore, // Bouton backup settings restore
        ShowTransfers, // Onglet tranfer settings
        ShowProtectionConfiguration, // Onglet connexion Protection
        ShowExecutionOptions, // Onglet connexion Execution
        ShowAlertsOptions, // Onglet connexion Alertes
        ShowConnectionConfiguration, // Onglet connexion compte
        ShowFileGroupsConfiguration, // Onglet connexion Filtres
        ShowProfilesConfiguration, // Onglet connexion Services
        ShowPerformanceConfiguration, // Onglet connexion Performance
        ShowDisconnectedOptions, // Onglet connexion Options
        ShowCustomApplicationsOptions, // Onglet connexion Logiciel
        DeleteSnapshot, // Bouton suppression snapshot
        BrowseSnapshot, // Bouton consultation snapshot
        ShowSystematicExtensionsOptions, // Onglet connexion extentions systématiques
        ActivationCorruptedDiskAlert, // Activation de l'alerte fichier corrompu
        ActivationRansomwareAlert, // Activation de l'alerte fichier ransonware
        ActivateAccount, // Employé a clicker sur le bouton activer le compte
        ADPROFILEADD = 140,
        ADPROFILESERVICECHANGE = 141,
        AUTHENTICATION_KEY_RESETED = 142,
        AddGroup = 143,
        AddSchedule = 144,
        Alerts = 145,
        ApplyChanges = 146,
        BACKUP_SELECTION = 147,
        BackupListView = 148,
        BrowseDisconnectedStoragePath = 149,
        CONFIGURE_OPTIONS = 150,
        CancelBackup = 151,
        CancelChanges = 152,
        ChangeBackupLocation = 153,
        Cmd_RENAME_SAVESET = 154,
        Connection = 155,
        CustomApplications = 156,
        DeleteGroup = 157,
        DeleteSchedule = 158,
        DiagnosticView = 159,
        Disconnected = 160,
        DisplayCompleted = 161,
        DisplayNotDone = 162,
        DisplayUncompleted = 163,
        Execution = 164,
        ExportConfig = 165,
        FileGroups = 166,
        FilterTransfersAll = 167,
        GenerateReport = 168,
        GoToWebSiteMenu = 169,
        HelpMenu = 170,
        ImportConfig = 171,
        MassStorageFilter = 172,
        ModifyProxy = 173,
        ModifySchedule = 174,
        MoveSaveSetUp = 175,
        Ok = 176,
        OpenHelpForgottenPassword = 177,
        Performance = 178,
        Profiles = 179,
        Protection = 180,
        ProxyCommand = 181,
        Quit = 182,
        Reconnect = 183,
        ReportView = 184,
        ResetFilters = 185,
        ResetPassphrase = 186,
        Restore = 187,
        RestoreNow = 188,
        RestoreSelectFiles = 189,
        SAVESET_BROWSER = 190,
        SaveSet = 191,
        SaveSetBmr = 192,
        Search = 193,
        SendReport = 194,
        ShowAccessMode = 195,
        ShowDashboard = ShowDashBoard,
        ShowLocalBackupReports = 196,
        ShowLocalReports = 197,
        ShowLocalRestoreReports = 198,
        ShowLogFile = 199,
        ShowOnlineReports = 200,
        ShowReport = 201,
        ShowSaveSetBrowser = 202,
        ShowSelection = 203,
        StartOfflineRestore = 204,
        SystematicExtensions = 205,
        TransferSpeedInterval = 206,
        Transferts = 207,
        UC_AutomaticAnalysisAlert = 208,
        UC_ChangeTempFolderPath = 209,
        UC_CorruptedDiskAlert = 210,
        UC_EmailReport = 211,
        UC_EmptySelectionAlert = 212,
        UC_ExecuteBackupInForeground = 213,
        UC_ExecuteBackupWhileOnBattery = 214,
        UC_MinimizedOnLaunch = 215,
        UC_RansomwareAlert = 216,
        UC_RetentionAlert = 217,
        UC_ShowSplash = 218,
        UC_ShutdownComputer = 219,
        UC_StorageGainAlert = 220,
        UC_UseStandBy = 221,
        UPDATE_COMPUTERLIST = 222,
        UPDATE_PROTECTION = 223,
        UPDATE_RESTRICTEDMODE = 224,
        configuration_fileextensions_add = 225,
        configuration_fileextensions_delete = 226,
        configuration_fileextensions_modify = 227,
        AddExtensionGroupFile = 228,
        DeleteExtensionGroupFile = 229,
        ModifyExtensionGroupFile = 230,
        Browse = 231,
        RestoreBrowsePath = 232,
        SaveSetOption_Disconnected = 233,
        SaveSetOption_BeforeAfter_Abort = 234,
        UpdatePreferences = 235,
        RunScript = 236,
        ImportScript = 237,
        ExportScript = 238,
    }

    public enum SelectionItemState
    {
        /// <summary>
        /// Values 0 to 3 are explicit and go out under the member names.
        /// </summary>
        [EnumMember(Value = "Selected")]
        Selected = 0,
        [EnumMember(Value = "Excluded")]
        Excluded = 1,
        [EnumMember(Value = "Unselected")]
        Unselected = 2,
        [EnumMember(Value = "Partial")]
        Partial = 3,
        All = 4,
        Both = 5,
        // The scanners, the restore and the selection tree read a stored selection (Selected,
        // Excluded, Unselected) under these names.
        Deselected = Unselected,
        Error = 8,
        Exclude = Excluded,
        Include = Selected,
        Included = Selected,
        Inherited = 13,
        MixedSelection = 14,
        None = 15,
        Normal = 16,
        NotSelected = 17,
        NotVerified = 18,
        Optional = 19,
        Outdated = 20,
        ReadOnly = 21,
        RemovedFromGroup = 22,
        SELECTED = Selected,
        Select = Selected,
        Unchanged = Selected,
        Unchecked = Unselected,
        Undefined = 26,
        Unknown = 27,
    }
}
