/*
 * Runs the server's timed work on a Quartz scheduler and funnels it into a SequentialJobProcessor,
 * and relays job progress and messages to clients through the event broker. Start builds the
 * Quartz jobs: the daily updater, the per-minute poller and, through each remoting save set, its
 * tasks. Each task then comes back through RescheduleTask or RescheduleTaskAt, which build cron
 * triggers whose keys come from GetTriggerKey and GetJobKey. Every Quartz job gets the shared
 * processor and this object in its data map, so jobs can queue work and report progress back here.
 * Lookups such as next fire times and pending-day checks rebuild those same keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.Business;
using GarroTia.RemotingServer.Jobs;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Calendar;
using Quartz.Impl.Matchers;

namespace GarroTia.RemotingServer
{
    /// <summary>
    /// Fields that hold live services are marked non-serialized, so a serialized copy carries none
    /// of the scheduler, manager, processor or event subscribers.
    /// </summary>
    [Serializable]
    public class JobScheduler : IJobScheduler, IMessage
    {
        [NonSerialized]
        private readonly IRemotingSaveSetManager _remotingManager;

        [NonSerialized]
        private IScheduler _scheduler;

        [NonSerialized]
        private static readonly ILog _logger = LogManager.GetLogger("JobScheduler");
        [NonSerialized]
        private readonly SequentialJobProcessor _jobProcessor;
        public JobScheduler(IRemotingSaveSetManager remotingManager)
        {
            // Registers this instance as the broker publisher for the four progress and message
            // events before any job can raise them.
            RemotingServer.EventBroker.RegisterPublisher(this, "onBackupProgressEvent");
            RemotingServer.EventBroker.RegisterPublisher(this, "onRestoreProgressEvent");
            RemotingServer.EventBroker.RegisterPublisher(this, "onMessageEvent");
            RemotingServer.EventBroker.RegisterPublisher(this, "onSyncProgressEvent");

            _remotingManager = remotingManager;

            _jobProcessor = new SequentialJobProcessor();
            // The scheduler is created here but not started; nothing fires until Start is called.
            CreateScheduler();
        }

        /// <summary>
        /// Wraps the action in a SequentialJob stamped with the current UTC time and hands it to
        /// the shared processor, which owns the run order.
        /// </summary>
        public void EnqueueAction(JobKind kind, JobKey key, Action action)
        {
            _jobProcessor.Enqueue(new SequentialJob(kind, key, DateTimeOffset.UtcNow, action));
        }

        static void JobScheduler_onBackupEnded(object sender, EventArgs e)
        {
            RemotingServer.EventBroker.Raise("onBackupEnded", sender, e);
        }

        static void JobScheduler_onRestoreEnded(object sender, EventArgs e)
        {
            RemotingServer.EventBroker.Raise("onRestoreEnded", sender, e);
        }
        [field: NonSerialized]
        public event MessageEventHandler onMessageEvent;
        [field: NonSerialized]
        public event ProgressHandler onBackupProgressEvent;
        [field: NonSerialized]
        public event ProgressHandler onRestoreProgressEvent;
        [field: NonSerialized]
        public event ProgressHandler onSyncProgressEvent;

        public void SendBackupProgress(object sender, ProgressEventArgs e)
        {
            // With no subscribers the event field is null, so the call is skipped rather than
            // throwing.
            if (onBackupProgressEvent != null) onBackupProgressEvent(sender, e);
        }

        public void SendRestoreProgress(object sender, ProgressEventArgs e)
        {

            if (onRestoreProgressEvent != null) onRestoreProgressEvent(sender, e);
        }

        public void SendSyncProgress(object sender, ProgressEventArgs e)
        {

            if (onSyncProgressEvent != null) onSyncProgressEvent(sender, e);
        }

        static void JobScheduler_onSyncEnded(object sender, EventArgs e)
        {
            RemotingServer.EventBroker.Raise("onSyncEnded", sender, e);
        }

        public void SendMessage(MessageEventArgs e)
        {
            if (onMessageEvent != null) onMessageEvent(e);
        }

        /// <summary>
        /// Obtains a scheduler from the standard factory and registers the "holidays" calendar that
        /// every trigger here is modified by; the AnnualCalendar has no days added, so it excludes
        /// none.
        /// </summary>
        private void CreateScheduler()
        {
            ISchedulerFactory schedFact = new StdSchedulerFactory();
            _scheduler = schedFact.GetScheduler();

            AnnualCalendar cal = new AnnualCalendar();
            // replace: true lets this run again after Stop without failing on an existing calendar
            // name.
            _scheduler.AddCalendar("holidays", cal, replace: true, updateTriggers: false);
        }

        /// <summary>
        /// Brings the scheduler up, recreating it if Stop discarded it.
        /// </summary>
        public void Start()
        {
            if (_scheduler == null)
            {
                CreateScheduler();
            }
            // A running scheduler that is not in standby is left alone, so repeated calls do not
            // re-register jobs. After StandByScheduler it passes this check, so jobs are rebuilt
            // and the scheduler is started again.
            if (_scheduler.IsStarted && !_scheduler.InStandbyMode)
            {
                return;
            }
            // Jobs are registered before the scheduler starts, so triggers are in place when it
            // begins firing.
            InitializeScheduler();

            _logger.Info("Starting Job Scheduler");
            _scheduler.Start();

            if (!_jobProcessor.IsRunning)
            {
                _jobProcessor.Start();
            }

        }
        /// <summary>
        /// Waits for running Quartz jobs to finish, stops the sequential processor and drops the
        /// scheduler, so the next Start builds a fresh one and re-registers all jobs.
        /// </summary>
        public void Stop()
        {
            _logger.Info("Stop Job Scheduler");
            _scheduler.Shutdown(waitForJobsToComplete: true);
            if (_jobProcessor.IsRunning)
            {
                _jobProcessor.Stop();
            }
            _scheduler = null;
        }

        /// <summary>
        /// Registers the updater and poller jobs, then asks each save set from the manager to
        /// reschedule its own tasks.
        /// </summary>
        private void InitializeScheduler()
        {
            RescheduleUpdater();
            RescheduleBreadPoller();
            foreach (IRemotingSaveSet saveSet in _remotingManager.GetSaveSetList())
            {
                saveSet.RescheduleTasks();
            }

        }
        /// <summary>
        /// Removes every Quartz job of a save set, both its task jobs and its synchronisation job.
        /// </summary>
        public void RemoveSaveSetJobs(string groupName)
        {
            // The save set's own group and its "Sync_" group are both matched by exact name.
            GroupMatcher<JobKey> matcher = GroupMatcher<JobKey>.GroupEquals(groupName);
            GroupMatcher<JobKey> syncMatcher = GroupMatcher<JobKey>.GroupEquals("Sync_" + groupName);
            // ToList takes the keys up front, so deleting jobs inside the loop does not disturb
            // the enumeration.
            foreach (JobKey jobkey in _scheduler.GetJobKeys(matcher).Concat(_scheduler.GetJobKeys(syncMatcher)).ToList())
            {
                // Queued work already handed to the processor under this key is cancelled before
                // the job itself is deleted, so nothing from the removed save set runs later.
                foreach (var job in _jobProcessor.GetPendingJobs(jobkey))
                {
                    job.Cancel();
                }
                _scheduler.DeleteJob(jobkey);
            }
        }

        /// <summary>
        /// Installs or removes the recurring trigger of one task, choosing between the
        /// last-day-of-month path and the regular cron path.
        /// </summary>
        public void RescheduleTask(ISaveSetExt saveSetExt, IScheduleTask task)
        {
            string group = saveSetExt.SaveSetID.ToString();
            ITrigger trigger;

            /**** Cron for last day of every month scheduling ****/
            if (task.Frequency == TaskFrequency.Monthly && task.ScheduleSpan.StartsWith("D") && task.ScheduleSpan.Contains("32"))
            {
                // A suspended task, or one with no schedule time, has only its LDM trigger
                // unscheduled, and the method returns without touching the regular trigger key.
                if (task.Suspended || !task.ScheduleTime.HasValue)
                {
                    _scheduler.UnscheduleJob(GetTriggerKey(task.Id, false, true, group));
                    return;
                }

                trigger = CreateLastDayMonthTrigger(saveSetExt, task);
                RescheduleTask(task, saveSetExt, trigger);
                return;
            }

            // CreateTrigger returns null for a suspended task or a missing schedule time, and in
            // that case the regular trigger is unscheduled below instead.
            trigger = CreateTrigger(saveSetExt, task);
            if (trigger != null)
            {
                RescheduleTask(task, saveSetExt, trigger);
                _logger.Info(string.Format("RescheduleTask for saveset {0} task {1} at {2}, suspended : {3}",
                    saveSetExt.SaveSetName, task.Id, trigger.StartTimeUtc.ToLocalTime(), task.Suspended));
                return;
            }
            _scheduler.UnscheduleJob(GetTriggerKey(task.Id, firstRun: false, isLastDayMonth: false, group: group));
        }

        /// <summary>
        /// Schedules a one-off run of a task as soon as allowed and returns the chosen local time.
        /// </summary>
        public DateTime RescheduleTaskAt(ISaveSetExt saveSetExt, IScheduleTask task, IServerApplicationPref pref)
        {
            // The start is a few seconds ahead and pushed past the standby window if needed; see
            // FindStartTimeAsap.
            DateTime date = FindStartTimeAsap(pref, task.Order);
            _logger.Info(string.Format("RescheduleTaskAt for saveset {0} task {1} at {2}",
                saveSetExt.SaveSetName, task.Id, date));

            string group = saveSetExt.SaveSetID.ToString();
            // The cron expression pins second, minute, hour, day, month and year, so it fires
            // once. For 14:05:09 on day 3 of month 3 it reads "9 5 14 3 3 ? Y", with Y the year.
            // The date is local time, and the cron builder reads it in the local zone unless a
            // zone is set.
            CronScheduleBuilder builder =
                CronScheduleBuilder.CronSchedule(string.Format("{0} {1} {2} {3} {4} ? {5}",
                    date.Second, date.Minute, date.Hour, date.Day, date.Month, date.Year))
                    .WithMisfireHandlingInstructionIgnoreMisfires();

            // Priority packs the save set's backup order and the task order into one number.
            // BackupOrder 2 and Order 3 give 203. Subtracting from int.MaxValue lets lower orders
            // win when triggers fire at the same moment.
            int priorityByOrder = saveSetExt.BackupOrder * 100 + task.Order;

            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(GetTriggerKey(task.Id, firstRun: true, isLastDayMonth: false, group: group))
                .ForJob(GetJobKey(task.Id, saveSetExt.SaveSetName, firstRun: true, group: group))
                .StartAt(TimeService.UtcNow)
                .EndAt(null)
                .WithSchedule(builder)
                .WithPriority(int.MaxValue - priorityByOrder)
                .ModifiedByCalendar("holidays")
                .Build();

            RescheduleTask(task, saveSetExt, trigger);
            return date;
        }
        
        /// <summary>
        /// Returns now plus taskOrder + 3 seconds, so tasks with higher orders start later: order 2
        /// at 10:00:00 gives 10:00:05.
        /// </summary>
        private DateTime FindStartTimeAsap(IServerApplicationPref pref, int taskOrder)
        {
            DateTime res = TimeService.Now + new TimeSpan(0, 0, taskOrder + 3);
            
            TimeSpan resTimeSpan = new TimeSpan(res.Hour, res.Minute, res.Second);
            // When standby is on and that time of day is not out of the standby range, the start
            // moves to today's standby finish time. If that finish has already passed, it moves to
            // tomorrow. With a 22:00–06:00 window at 23:00, today 06:00 has passed, so the result
            // is tomorrow 06:00.
            if (pref.IsStandByTime &&
                !resTimeSpan.IsOutOfRange(pref.StandByStartTime, pref.StandByFinishTime))
            {
                res = TimeService.Today + pref.StandByFinishTime;
                if (res <= TimeService.Now)
                {
                    res += new TimeSpan(1, 0, 0, 0);
                }
            }

            return res;
        }


        /// <summary>
        /// Builds a BackupJob under the trigger's job key and passes it the processor, save set,
        /// this object as message client, and the task.
        /// </summary>
        private void RescheduleTask(IScheduleTask task, ISaveSetExt saveSetExt, ITrigger trigger)
        {
            JobDataMap dataMap = new JobDataMap();
            dataMap.Put("JobProcessor", _jobProcessor);
            dataMap.Put("SaveSet", saveSetExt);
            dataMap.Put("MessageClient", this);
            dataMap.Put("Task", task);

            IJobDetail jobDetail = JobBuilder.Create()
                .WithIdentity(trigger.JobKey)
                .OfType<BackupJob>()
                .UsingJobData(dataMap)
                .Build();

            // An existing job with the same key is deleted first, which also removes its triggers.
            // Quartz's ScheduleJob rejects a duplicate job key, so this step is needed. The LDM
            // and regular triggers of a task target the same job key, so scheduling either one
            // removes the other.
            if (_scheduler.CheckExists(jobDetail.Key))
            {
                _scheduler.DeleteJob(jobDetail.Key);
            }
            _scheduler.ScheduleJob(jobDetail, trigger);
        }

        const string UpdaterGroupName = "ScheduledUpdater";
        /// <summary>
        /// Registers the updater job to run daily at 06:00 local time, with name and group both set
        /// to the constant.
        /// </summary>
        private void RescheduleUpdater()
        {
            // Any failure is logged and swallowed, so Start goes on to schedule the save set
            // tasks.
            try
            {
                _logger.Info("Reschedule updater job scheduler");

                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity(UpdaterGroupName, UpdaterGroupName)
                    .ForJob(UpdaterGroupName, UpdaterGroupName)
                    .StartAt(TimeService.UtcNow)
                    .EndAt(null)
                    .WithSchedule(
                        CronScheduleBuilder.DailyAtHourAndMinute(6, 0).WithMisfireHandlingInstructionIgnoreMisfires())
                    .ModifiedByCalendar("holidays")
                    .Build();

                JobDataMap dataMap = new JobDataMap();
                dataMap.Put("JobProcessor", _jobProcessor);
                dataMap.Put("MessageClient", this);

                IJobDetail jobDetail = JobBuilder.Create()
                    .WithIdentity(trigger.JobKey)
                    .OfType<UpdaterJob>()
                    .UsingJobData(dataMap)
                    .Build();

                if (_scheduler.CheckExists(jobDetail.Key))
                {
                    _scheduler.DeleteJob(jobDetail.Key);
                }
                _scheduler.ScheduleJob(jobDetail, trigger);

                _logger.Info("updater job is scheduled at 6:00 AM");
            }
            catch (Exception ex)
            {
                _logger.Error("Can not schedule updater job", ex);
            }

        }
        const string BreadPollingGroupName = "ScheduledBreadPolling";
        /// <summary>
        /// Registers the poller job under the constant name and group, with the same
        /// replace-then-schedule steps as the updater.
        /// </summary>
        private void RescheduleBreadPoller()
        {
            try
            {
                _logger.Info("Reschedule Bread polling job scheduler");

                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity(BreadPollingGroupName, BreadPollingGroupName)
                    .ForJob(BreadPollingGroupName, BreadPollingGroupName)
                    .StartAt(TimeService.UtcNow)
                    .EndAt(null)
                    .WithSchedule(
                        CronScheduleBuilder.CronSchedule("0 0/1 * * * ?").WithMisfireHandlingInstructionIgnoreMisfires())
                    .ModifiedByCalendar("holidays")
                    .Build();

                JobDataMap dataMap = new JobDataMap();
                dataMap.Put("JobProcessor", _jobProcessor);
                dataMap.Put("MessageClient", this);

                IJobDetail jobDetail = JobBuilder.Create()
                    .WithIdentity(trigger.JobKey)
                    .OfType<BreadPollingJob>()
                    .UsingJobData(dataMap)
                    .Build();

                if (_scheduler.CheckExists(jobDetail.Key))
                {
                    _scheduler.DeleteJob(jobDetail.Key);
                }
                _scheduler.ScheduleJob(jobDetail, trigger);

                _logger.Info("Bread polling job is scheduled every 5 minutes");
            }
            catch (Exception ex)
            {
                _logger.Error("Can not schedule Bread polling job", ex);
            }

        }

        /// <summary>
        /// Schedules a one-off synchronisation of a save set at the earliest allowed time, order 0
        /// giving now plus 3 seconds, and returns that time even when scheduling fails.
        /// </summary>
        public DateTime RescheduleSynchronisation(ISaveSetExt saveSetExt, IServerApplicationPref pref)
        {
            DateTime date = FindStartTimeAsap(pref, 0);

            try
            {
                _logger.Info("Reschedule synchronisation job scheduler");
                // Trigger and job share the name and group "Sync_" plus the save set ID.
                // RemoveSaveSetJobs matches that group, and each save set keeps at most one
                // pending synchronisation.
                string saveSetGroup = string.Format("Sync_{0}", saveSetExt.SaveSetID);

                CronScheduleBuilder builder =
                    CronScheduleBuilder.CronSchedule(string.Format("{0} {1} {2} {3} {4} ? {5}",
                        date.Second, date.Minute, date.Hour, date.Day, date.Month, date.Year))
                        .WithMisfireHandlingInstructionIgnoreMisfires();

                ITrigger trigger = TriggerBuilder.Create()
                    .WithIdentity(saveSetGroup, saveSetGroup)
                    .ForJob(saveSetGroup, saveSetGroup)
                    .StartAt(TimeService.UtcNow)
                    .EndAt(null)
                    .WithSchedule(builder)
                    .ModifiedByCalendar("holidays")
                    .Build();

                JobDataMap dataMap = new JobDataMap();
                dataMap.Put("JobProcessor", _jobProcessor);
                dataMap.Put("MessageClient", this);

                dataMap.Put("SaveSet", saveSetExt);

                IJobDetail jobDetail = JobBuilder.Create()
                    .WithIdentity(trigger.JobKey)
                    .OfType<SynchronisationJob>()
                    .UsingJobData(dataMap)
                    .Build();

                if (_scheduler.CheckExists(jobDetail.Key))
                {
                    _scheduler.DeleteJob(jobDetail.Key);
                }
                _scheduler.ScheduleJob(jobDetail, trigger);

                _logger.Info(string.Format("synchronisation job for saveset {0} is scheduled at {1}", saveSetExt.SaveSetName, date));
                return date;
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Can not schedule synchronisation job for saveset {0}", saveSetExt.SaveSetName), ex);
            }

            return date;
        }

        /// <summary>
        /// Builds a trigger key name of "CronTrigger" plus the task ID, then "FirstRun" and then
        /// "LDM" as flagged, so one task can own up to four distinct trigger keys in its save set's
        /// group.
        /// </summary>
        public static TriggerKey GetTriggerKey(Guid taskId, bool firstRun, bool isLastDayMonth, string group)
        {
            string stringKey = "CronTrigger" + taskId;
            if (firstRun)
            {
                stringKey += "FirstRun";
            }

            if (isLastDayMonth)
            {
                stringKey += "LDM";
            }

            return new TriggerKey(stringKey, group);
        }

        /// <summary>
        /// The job name embeds the task ID and save set name with an optional "FirstRun" suffix but
        /// no LDM suffix, so the LDM and regular triggers point at one job.
        /// </summary>
        public static JobKey GetJobKey(Guid taskId, string saveSetName, bool firstRun, string group)
        {
            string stringKey = string.Format("Job{0}<{1}>", taskId, saveSetName);
            if (firstRun)
            {
                stringKey += "FirstRun";
            }
            return new JobKey(stringKey, group);
        }

        /// <summary>
        /// The priority is computed the same way as in RescheduleTaskAt and CreateTrigger, so
        /// last-day jobs order alongside the rest of the save set.
        /// </summary>
        private ITrigger CreateLastDayMonthTrigger(ISaveSetExt saveSetExt, IScheduleTask task)
        {
            int priorityByOrder = saveSetExt.BackupOrder * 100 + task.Order;

            CronScheduleBuilder builder = CronScheduleBuilder
                .CronSchedule(task.CronSchedule).WithMisfireHandlingInstructionIgnoreMisfires();

            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(GetTriggerKey(task.Id, false, true, saveSetExt.SaveSetID.ToString()))
                .ForJob(GetJobKey(task.Id, saveSetExt.SaveSetName, false, saveSetExt.SaveSetID.ToString()))
                .StartAt(TimeService.UtcNow)
                .EndAt(null)
                .WithSchedule(builder)
                .WithPriority(int.MaxValue - priorityByOrder)
                .ModifiedByCalendar("holidays")
                .Build();

            return trigger;
        }
        private ITrigger CreateTrigger(ISaveSetExt saveSetExt, IScheduleTask task)
        {
            // A task with Continuously frequency may lack a schedule time. Any other task without
            // one, or any suspended task, gets no trigger.
            if (task.Suspended || (!task.ScheduleTime.HasValue && task.Frequency != TaskFrequency.Continuously))
            {
                return null;
            }
            int priorityBySaveSet = saveSetExt.BackupOrder;
            int priorityByOrder = task.Order;

            int priority = priorityBySaveSet * 100 + priorityByOrder;

            CronScheduleBuilder builder = CronScheduleBuilder
                .CronSchedule(task.CronSchedule).WithMisfireHandlingInstructionIgnoreMisfires();

            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(GetTriggerKey(task.Id, false, false, saveSetExt.SaveSetID.ToString()))
                .ForJob(GetJobKey(task.Id, saveSetExt.SaveSetName, false, saveSetExt.SaveSetID.ToString()))
                .StartAt(TimeService.UtcNow)
                .EndAt(null)
                .WithSchedule(builder)
                .WithPriority(int.MaxValue - priority)
                .ModifiedByCalendar("holidays")
                .Build();

            return trigger;
        }
        /// <summary>
        /// Has Pending Scheduled Jobs For The Current Day according the start day time
        /// </summary>
        /// <param name="startDayTime">start time of the day</param>
        public bool HasPendingScheduledJobsForTheCurrentDay(TimeSpan startDayTime)
        {
            foreach (KeyValuePair<long, IRemotingSaveSet> kvp in _remotingManager.GetRemotingSaveSets())
            {
                // GroupContains is a substring match on the save set ID, so the "Sync_" group of
                // that save set is checked too.
                foreach (TriggerKey key in _scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.GroupContains(kvp.Value.SaveSetID.ToString())))
                {
                    ITrigger trigger = _scheduler.GetTrigger(key);

                    if (CheckFireTime(startDayTime, trigger.GetNextFireTimeUtc()))
                    {
                        return true;
                    }
                }
            }

            // When no Quartz trigger qualifies, queued sequential jobs are checked by their fire
            // times as well.
            return _jobProcessor.PendingJobs.Any(j => CheckFireTime(startDayTime, j.FireTimeUtc));
        }

        /// <summary>
        /// Decides whether a fire time belongs to the current working day starting at startDayTime.
        /// A null time counts as not pending.
        /// </summary>
        private static bool CheckFireTime(TimeSpan startDayTime, DateTimeOffset? dt)
        {
            DateTime today = DateTime.Today;
            DateTime now = DateTime.Now;

            if (dt.HasValue)
            {
                var localTime = dt.Value.ToLocalTime();
                var startTime = new DateTime(today.Year, today.Month, today.Day,
                                               startDayTime.Hours, startDayTime.Minutes, 0);

                var endTime = new DateTime(today.Year, today.Month, today.Day,
                                             startDayTime.Hours, startDayTime.Minutes, 0)
                                              .Add(new TimeSpan(0, 23, 59, 59));

                // Anything before today's start counts as pending. With an 08:00 start at 07:00, a
                // 07:30 fire time is true, but a 10:00 one is false until 08:00 has passed.
                if (localTime < startTime)
                {
                    return true;
                }

                // Once the day has started, times from the start through the next 23:59:59 count.
                // With an 08:00 start at 09:00, tomorrow 07:00 is within the window, but tomorrow
                // 08:30 is not.
                if (now >= startTime && localTime >= startTime && localTime <= endTime)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the earliest next fire time over the regular and last-day triggers of the save
        /// set's non-suspended tasks, or null when no task exists.
        /// </summary>
        public DateTimeOffset? GetNextBackupFireUTCTime(IRemotingSaveSet remotingSaveset)
        {
            IList<IScheduleTask> tasks = remotingSaveset.GetScheduleTasks();
            if (!tasks.Any())
                return null;

            //get the smallest fire time
            List<ITrigger> triggers_0 = tasks.Where(tsk => !tsk.Suspended).Select(t => _scheduler.GetTrigger(GetTriggerKey(t.Id, false, false, remotingSaveset.SaveSetID.ToString()))).ToList();
            List<ITrigger> triggers_1 = tasks.Where(tsk => !tsk.Suspended).Select(t => _scheduler.GetTrigger(GetTriggerKey(t.Id, false, true, remotingSaveset.SaveSetID.ToString()))).ToList();

            // GetTrigger yields null for keys that do not exist, so those are dropped. Min over
            // nullable values returns null if nothing is left.
            return triggers_0.Union(triggers_1)
                .Where(t => t != null)
                .ToList()
                .Min(t => (DateTimeOffset?)t.GetNextFireTimeUtc());
        }


        /// <summary>
        /// Forwards progress to subscribers, and on the Finished state also raises "onBackupEnded"
        /// through the broker. The restore and sync variants below follow the same pattern.
        /// </summary>
        public void BackupProgressRaise(object sender, ProgressEventArgs e)
        {
            SendBackupProgress(sender, e);
            if (e.EventProgressState == ProgressState.Finished)
            {
                JobScheduler_onBackupEnded(sender, new EventArgs());
            }
        }

        public void RestoreProgressRaise(object sender, ProgressEventArgs e)
        {
            SendRestoreProgress(sender, e);
            if (e.EventProgressState == ProgressState.Finished)
            {
                JobScheduler_onRestoreEnded(sender, new EventArgs());

            }
        }

        public void UpdateProgressRaise(object sender, ProgressEventArgs e)
        {
            
        }

        public void RaiseCountBackupSelectionProgress(object sender, ProgressEventArgs e)
        {
            
        }

        public void SynchroProgressRaise(object sender, ProgressEventArgs e)
        {
            SendSyncProgress(sender, e);
            if (e.EventProgressState == ProgressState.Finished)
            {
                JobScheduler_onSyncEnded(sender, new EventArgs());

            }
        }


        /// <summary>
        /// Same string as the job data key under which this object is passed to every job.
        /// </summary>
        public string Identifier
        {
            get
            {
                return "MessageClient";
            }
        }
        public void RaiseMessageEvent(MessageEventArgs e)
        {
            SendMessage(e);
        }

        /// <summary>
        /// _jobProcessor is null on a deserialized copy because the field is not serialized, so
        /// that case reports no transfer.
        /// </summary>
        public bool CheckActiveOrPendingTransfer()
        {
            if (_jobProcessor == null)
            {
                return false;
            }
            return _jobProcessor.CheckActiveOrPendingTransfer();
        }

        /// <summary>
        /// Min skips nulls and returns null when the task has no triggers. The DateTime result
        /// carries UTC kind, so the implicit conversion gives a zero offset.
        /// </summary>
        public DateTimeOffset? GetNextFireTimeUTC(IRemotingSaveSet saveSet, IScheduleTask task, DateTime after)
        {

            //get the smallest nextFireTime 
            return GetTriggersForTask(saveSet, task).Select(t => GetNextFireTimeUTC(t, after)).Min();
        }

        private IEnumerable<ITrigger> GetTriggersForTask(IRemotingSaveSet saveSet, IScheduleTask task)
        {
            ITrigger defaultTrigger = _scheduler.GetTrigger(GetTriggerKey(task.Id, firstRun: false, isLastDayMonth: false, group: saveSet.SaveSetID.ToString()));

            if (defaultTrigger != null)
            {
                yield return defaultTrigger;
            }

            ITrigger lastDayMonthTrigger = _scheduler.GetTrigger(GetTriggerKey(task.Id, firstRun: false, isLastDayMonth: true, group: saveSet.SaveSetID.ToString()));

            if (lastDayMonthTrigger != null)
            {
                yield return lastDayMonthTrigger;
            }
        }

        /// <summary>
        /// Recomputes the next time from the cron string alone, so the trigger's own state, end
        /// time and calendar are not consulted. Non-cron triggers give null.
        /// </summary>
        private static DateTime? GetNextFireTimeUTC(ITrigger trigger, DateTime after)
        {
            ICronTrigger cronTrigger = trigger as ICronTrigger;

            if (cronTrigger == null)
            {
                return null;
            }
            // new DateTimeOffset(after) takes its offset from after.Kind: UTC gives zero, and
            // local or unspecified gives the local offset.
            DateTimeOffset? nextFireTimeUTC = new CronExpression(cronTrigger.CronExpressionString).GetTimeAfter(new DateTimeOffset(after));

            if (nextFireTimeUTC == null)
            {
                return null;
            }
            return ((DateTimeOffset)nextFireTimeUTC).UtcDateTime;
        }


        /// <summary>
        /// Puts the scheduler in standby, and Start brings it back by rebuilding the jobs.
        /// </summary>
        public void StandByScheduler()
        {
            _scheduler.Standby();
        }

        /// <summary>
        /// Pause and resume act on every trigger group at once, while the sequential processor
        /// keeps running.
        /// </summary>
        public void PauseAll()
        {
            _scheduler.PauseAll();
        }

        public void ResumeAll()
        {
            _scheduler.ResumeAll();
        }
       
    }
}
