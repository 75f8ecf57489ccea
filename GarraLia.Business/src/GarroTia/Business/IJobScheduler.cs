/*
 * Contract for asking whether scheduled jobs remain pending today.
 */
using System;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.Business
{
    public interface IJobScheduler
    {
        bool HasPendingScheduledJobsForTheCurrentDay(TimeSpan startDayTime);
    }
}
