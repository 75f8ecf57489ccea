using System;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// A scheduled backup entry for a backup set; Order sets the order of execution among entries.
    /// </summary>
    public interface IScheduleTask
    {
        #region Properties

        /// <summary>
        /// Gets or sets the identifier of therequest.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// The date of creation.
        /// </summary>
        DateTime CreationDate { get; set; }

        /// <summary>
        /// A flag indicating the frequency of the execution of the task.
        /// </summary>
        TaskFrequency Frequency { get; set; }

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
        bool Suspended { get; set; }

        /// <summary>
        /// Gets or sets the execution order.
        /// </summary>
        int Order { get; set; }

        /// <summary>
        /// Gets or sets the number of version that should be maintained.
        /// </summary>
        int MaxSnapshot { get; set; }

        /// <summary>
        /// Read-only; derived by the implementation from Frequency, ScheduleTime and ScheduleSpan.
        /// </summary>
        string CronSchedule { get; }

        /// <summary>
        /// Whether this run may reclaim storage space.
        /// </summary>
        bool OptimiseStorageSpace { get; set; }

        #endregion // Properties

        /// <summary>
        /// Human-readable description of the schedule.
        /// </summary>
        string GetSummary();
    }
}
