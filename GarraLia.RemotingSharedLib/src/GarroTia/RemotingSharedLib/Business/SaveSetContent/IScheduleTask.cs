/*
 * Declares a schedule task keyed by a Guid, with frequency, optional time, span text, suspension,
 * order, snapshot limit, a read-only cron text and a summary. It also declares an older task shape
 * that is kept for configuration migration.
 */
using System;
namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public interface IScheduleTask
    {
        Guid Id
        {
            get;
            set;
        }

        DateTime CreationDate
        {
            get;
            set;
        }

        TaskFrequency Frequency
        {
            get;
            set;
        }

        TimeSpan? ScheduleTime
        {
            get;
            set;
        }

        string ScheduleSpan
        {
            get;
            set;
        }

        bool Suspended
        {
            get;
            set;
        }

        int Order
        {
            get;
            set;
        }

        int MaxSnapshot
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only here, so callers cannot set a cron string directly through this interface.
        /// </summary>
        string CronSchedule
        {
            get;
        }

        string GetSummary();
    }

    /// <summary>
    /// Marked obsolete with a message restricting it to configuration migration, so any use
    /// compiles with a warning. Unlike IScheduleTask, it identifies tasks by long ids and links
    /// them through MainTaskId and the SubTasks id list.
    /// </summary>
    [System.Obsolete("Utilisé seulement pour la migration de la configuration")]
    public interface IScheduleTaskConfiguration
    {
        long Id
        {
            get;
            set;
        }

        long MainTaskId
        {
            get;
            set;
        }

        DateTime CreationDate
        {
            get;
            set;
        }

        bool IsMainTask
        {
            get;
            set;
        }


        ScheduleTaskFrequency Frequency
        {
            get;
            set;
        }

        TimeSpan? ScheduleTime
        {
            get;
            set;
        }

        string ScheduleSpan
        {
            get;
            set;
        }

        bool SuspendAutomaticLaunchTemporarily
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so a migrated task may carry no first run date.
        /// </summary>
        DateTime? FirstRunDate
        {
            get;
            set;
        }

        System.Collections.Generic.List<long> SubTasks
        {
            get;
            set;
        }

        int Order
        {
            get;
            set;
        }

        ScheduleTaskActions Action
        {
            get;
            set;
        }
    }
}
