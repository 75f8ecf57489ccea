using System;

namespace GarroTia.RemotingSharedLib
{
    /// <summary>
    /// Schedule query used across the service boundary.
    /// </summary>
    public interface IJobScheduler
    {
        /// <summary>
        /// Verify if there are remaining scheduled jobs for current day
        /// </summary>
        bool HasPendingScheduledJobsForTheCurrentDay(TimeSpan startDayTime);
    }
}
