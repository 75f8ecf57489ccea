using GarraLia.RemotingSharedLib.Business.Communication;
using System;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Summary of one backup or restore run, with per-level counts for files, folders, groups and
    /// volumes.
    /// </summary>
    public interface IReportInfo
    {
        #region Proprietes

        /// <summary>
        /// Id du rapport, généré par base de données
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Backup set the report belongs to.
        /// </summary>
        long SaveSetId { get; set; }

        /// <summary>
        ///  Résultat du rapport
        /// </summary>
        ReportResult Result { get; set; }

        /// <summary>
        /// Méthode de sauvegarde
        /// </summary>
        BackupMethod BackupMethod { get; set; }

        /// <summary>
        /// Uuid du rapport
        /// </summary>
        string UUID { get; set; }

        /// <summary>
        /// Date de début du backup
        /// </summary>
        long BeginTime { get; set; }

        /// <summary>
        /// Date de fin du déroulement du backup
        /// </summary>
        long EndTime { get; set; }

        /// <summary>
        /// The total duration time of the report.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Type d'operation
        /// </summary>
        ReportOperationType ReportOperationType { get; set; }

        /// <summary>
        /// Version de l'application
        /// </summary>
        string AppVersion { get; set; }

        /// <summary>
        /// Nombre de fichiers traités
        /// </summary>
        long FilesProcessedCount { get; }

        /// <summary>
        /// Nombre de fichiers traités avec des avertissements
        /// </summary>
        long FilesWarningCount { get; }

        /// <summary>
        /// Nombre de fichiers traités avec erreurs
        /// </summary>
        long FilesErrorCount { get; }

        /// <summary>
        /// Nombre de fichiers supprimés
        /// </summary>
        long FilesRemovedCount { get; }

        /// <summary>
        /// Nombre de repertoires ayant des avertissements
        /// </summary>
        long FoldersWarningCount { get; }

        /// <summary>
        /// Nombre de répertoires ayant des erreurs.
        /// </summary>
        long FoldersErrorCount { get; }

        /// <summary>
        /// Nombre de groupes de fichiers traités
        /// </summary>
        long GroupsProcessedCount { get; }

        /// <summary>
        /// Nombre de groupes de fichiers traités avec avertissements.
        /// </summary>
        long GroupsWarningCount { get; }

        /// <summary>
        /// Nombre de groupes de fichiers traités ayant des erreurs
        /// </summary>
        long GroupsErrorCount { get; }

        /// <summary>
        /// Number of file groups removed.
        /// </summary>
        long GroupsRemovedCount { get; }

        /// <summary>
        /// Nombre de volumes de fichiers traités
        /// </summary>
        long VolumesProcessedCount { get; }

        /// <summary>
        /// Nombre de volumes de fichiers traités avec des avertissements
        /// </summary>
        long VolumesWarningCount { get; }

        /// <summary>
        /// Nombre de volumes de fichiers traités avec des erreurs
        /// </summary>
        long VolumesErrorCount { get; }

        /// <summary>
        /// Nombre de volumes de fichiers supprimés.
        /// </summary>
        long VolumesRemovedCount { get; }

        /// <summary>
        /// Octets transférés
        /// </summary>
        long BytesTransferred { get; }

        /// <summary>
        /// Uuid de tache ordonnancé
        /// </summary>
        string ScheduleUuid { get; }

        /// <summary>
        /// La tâche ordonnancée au format cron.
        /// </summary>
        string ScheduleCron { get; }

        /// <summary>
        /// Frequence d'exĂ©cution de la tĂ¢che
        /// </summary>
        TaskFrequency? ScheduleFrequency { get; }

        /// <summary>
        /// Heure de l'exĂ©cution de la tĂ¢che
        /// </summary>
        TimeSpan? ScheduleTime { get; set; }

        /// <summary>
        /// Overall outcome flags, derived by the implementation from Result or the counts.
        /// </summary>
        bool Succeeded { get; }

        bool Error { get; }

        bool Warning { get; }

        #endregion          // Properties
    }
}
