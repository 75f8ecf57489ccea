/*
 * Declares an operation report with identifiers, result, backup method, timing, application
 * version, counters, schedule details and status flags. The counters and flags are read-only here,
 * so code holding this interface can read them but not change them. The identifiers, times and
 * ScheduleTime are settable.
 */
using GarroTia.RemotingSharedLib.Business.Communication;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    using System;

    public interface IReportInfo
    {
        /// <summary>
        /// Identifiant unique du rapport
        /// </summary>
        long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Identifiant du jeu de sauvegarde
        /// </summary>
        long SaveSetId
        {
            get;
            set;
        }

        /// <summary>
        /// Résultat de l'opération
        /// </summary>
        ReportResult Result
        {
            get;
            set;
        }

        BackupMethod BackupMethod
        {
            get;
            set;
        }

        /// <summary>
        /// UUID du rapport
        /// </summary>
        string UUID
        {
            get;
            set;
        }

        /// <summary>
        /// Date de début de l'opération
        /// </summary>
        long BeginTime
        {
            get;
            set;
        }

        /// <summary>
        /// Date de fin de l'opération
        /// </summary>
        long EndTime
        {
            get;
            set;
        }

        /// <summary>
        /// Durée de l'opération
        /// </summary>
        TimeSpan Duration { get; }

        ReportOperationType ReportOperationType
        {
            get;
            set;
        }

        string AppVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Twelve counters follow: processed, warning, error and removed counts for each of files,
        /// groups and volumes. BytesTransferred comes after them.
        /// </summary>
        long FilesProcessedCount { get; }

        long FilesWarningCount { get; }

        long FilesErrorCount { get; }

        long FilesRemovedCount { get; }

        long GroupsProcessedCount { get; }

        long GroupsWarningCount { get; }

        long GroupsErrorCount { get; }

        long GroupsRemovedCount { get; }

        long VolumesProcessedCount { get; }

        long VolumesWarningCount { get; }

        long VolumesErrorCount { get; }

        long VolumesRemovedCount { get; }

        long BytesTransferred { get; }

        string ScheduleUuid { get; }

        string ScheduleCron { get; }

        /// <summary>
        /// Nullable, so consumers must handle a report that has no frequency value. ScheduleTime is
        /// nullable too but, unlike the other schedule fields, it is also settable.
        /// </summary>
        TaskFrequency? ScheduleFrequency { get; }

        TimeSpan? ScheduleTime { get; set; }

        /// <summary>
        /// These are three separate read-only flags, and nothing in this declaration ties them to
        /// Result or to the counters, so each must be read on its own.
        /// </summary>
        bool Succeeded { get; }

        bool Error { get; }

        bool Warning { get; }
    }
}
