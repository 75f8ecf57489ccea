/*
 * Contract for the component that drives save set jobs. It starts and stops the scheduler,
 * reschedules tasks and synchronisation around a stand-by window given by start and finish times,
 * and queues actions tagged with a job kind, task and save set. It also answers next-fire-time
 * queries and pauses or resumes all jobs.
 */
using System;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.Business
{
    public interface IJobScheduler
    {
        void Start();
        void Stop();
        void RemoveSaveSetJobs(string groupName);
        bool HasPendingScheduledJobsForTheCurrentDay(TimeSpan startDayTime);
        DateTime RescheduleTaskAt(ISaveSet saveSet, IScheduleTask task, bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool isScheduled = true);
        DateTime RescheduleSynchronisation(ISaveSet saveSet, bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool isScheduled=true);
        DateTime RescheduleNow();
        bool CheckActiveOrPendingTransfer();
        void ReschedulePolling();
        void EnqueueAction(JobKind jobKind, Guid taskGuid, string saveSetName, bool firstRun, long savesetId, Action action);
        /// <summary>
        /// The result is nullable, so callers must handle a missing fire time.
        /// </summary>
        DateTimeOffset? GetNextBackupFireUTCTime(IServiceSaveSet serviceSaveset);
        DateTimeOffset? GetNextFireTimeUTC(IServiceSaveSet saveSet, IScheduleTask task, DateTime after);
        void RescheduleTask(ISaveSet saveSet, IScheduleTask task);
        void StandByScheduler();
        void PauseAll();
        void ResumeAll();
    }
}
