using System;
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Old schedule shape, kept only to read and migrate earlier configurations; new code uses
    /// IScheduleTask.
    /// </summary>
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public interface IScheduleTaskConfiguration
    {
        #region Properties

        /// <summary>
        /// The requested identifier.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// The main request.
        /// </summary>
        long MainTaskId { get; set; }

        /// <summary>
        /// The date of creation.
        /// </summary>
        DateTime CreationDate { get; set; }

        /// <summary>
        /// A flag indicating if the request is the main one.
        /// </summary>
        bool IsMainTask { get; set; }

        /// <summary>
        /// A flag indicating the frequency of the execution of the task.
        /// </summary>
        ScheduleTaskFrequency Frequency { get; set; }

        /// <summary>
        /// The time of the schedule.
        /// </summary>
        TimeSpan? ScheduleTime { get; set; }

        /// <summary>
        /// The time gap between backup operations.
        /// </summary>
        string ScheduleSpan { get; set; }

        /// <summary>
        /// A flag indicating if the request is suspended.
        /// </summary>
        bool SuspendAutomaticLaunchTemporarily { get; set; }

        /// <summary>
        /// The list of sub-task identifiers.
        /// </summary>
        List<long> SubTasks { get; set; }

        /// <summary>
        /// Gets or sets the execution order.
        /// </summary>
        int Order { get; set; }
        /// <summary>
        /// Gets or sets the action associated to the task (backup with shadow, restore with shadow, backup/restore from production).
        /// </summary>
        ScheduleTaskActions Action { get; set; }

        #endregion          // #region Properties
    }
}
