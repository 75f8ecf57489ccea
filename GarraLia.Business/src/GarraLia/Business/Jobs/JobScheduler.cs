/*
 * Schedules saveset backup tasks, a daily updater, a repeating poll, a one-shot poll and
 * per-saveset synchronisation as Quartz jobs, and also feeds a SequentialJobProcessor directly.
 * Every Quartz job gets the shared _jobProcessor and the Unity container in its JobDataMap, so
 * jobs fired by Quartz and actions from EnqueueAction reach the same processor. Start registers
 * the updater, the polling job and each saveset's tasks, then starts Quartz and the processor. Job
 * and trigger names come from GetJobKey and GetTriggerKey, so every lookup, replacement and
 * removal depends on those formats staying in step. Quartz calls are made to block with Wait or
 * Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.Utils.Extensions.Core;
using Quartz;
using Quartz.Impl;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using NLog;
using GarraLia.RemotingSharedLib;
using Unity;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;

namespace GarraLia.Business.Jobs
{
    public class JobScheduler : IJobScheduler
    {
        /// <summary>
        /// Created in the constructor and set to null by Stop; every other member dereferences it
        /// without a check.
        /// </summary>
        IScheduler _scheduler;
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One processor for the whole scheduler, created once and shared with every job through
        /// the data maps.
        /// </summary>
        private readonly SequentialJobProcessor _jobProcessor;
        static JobScheduler()
        {
            // Runs once per process, before any instance builds a scheduler, and turns off
            // Quartz's own log provider.
            Quartz.Logging.LogProvider.IsDisabled = true;
        }

        /// <summary>
        /// Unity fills these properties after construction, so the constructor cannot use them.
        /// InitializeScheduler, ReschedulePolling and every job data map rely on them being set.
        /// </summary>
        [Dependency]
        public IServiceSaveSetManager ServiceManager { get; set; }

        [Dependency]
        public IMessage Message { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Builds the processor and the Quartz scheduler but starts neither; Start does that.
        /// </summary>
        public JobScheduler()
        {
            _jobProcessor = new Jobs.SequentialJobProcessor();
            CreateScheduler();
        }

        /// <summary>
        /// Bypasses Quartz: the action is queued at once with the current UTC time as its fire
        /// time. It uses the same key format as scheduled jobs, with the saveset id as group, so
        /// RemoveSaveSetJobs can match it through GetPendingJobs.
        /// </summary>
        public void EnqueueAction(JobKind jobKind, Guid taskGuid, string saveSetName, bool firstRun, long savesetId, Action action)
        {
            // For example, task g, saveset "Daily", firstRun true and id 7 give job
            // "Job{g}<Daily>FirstRun" in group "7".
            JobKey jobKey = GetJobKey(taskGuid, saveSetName, firstRun, savesetId.ToString());

            _jobProcessor.Enqueue(new SequentialJob(jobKind, jobKey, DateTimeOffset.UtcNow, action));

        }

        public void SendMessage(MessageEventArgs e)
        {
            Message.RaiseMessageEvent(e);
        }

        #region [Methods]

        #region Scheduler

        private void CreateScheduler()
        {
            // Grab the Scheduler instance from the Factory 
            StdSchedulerFactory factory = new Quartz.Impl.StdSchedulerFactory();
            // GetScheduler is asynchronous; Result blocks the constructor until the scheduler
            // exists.
            _scheduler = factory.GetScheduler().Result;
        }

        public void Start()
        {
            // Returns early only when Quartz is running and not in standby. A scheduler in standby
            // therefore goes through InitializeScheduler again, which replaces all of its standard
            // jobs before it resumes.
            if (_scheduler.IsStarted && !_scheduler.InStandbyMode)
                return;

            InitializeScheduler();
            _logger.Info("Starting Job Scheduler");
            _scheduler.Start().Wait();
            // The processor starts after Quartz, and only if it is not already running.
            if (!_jobProcessor.IsRunning) _jobProcessor.Start();
        }

        public void Stop()
        {
            _logger.Info("Stop Job Scheduler");
            // Shutdown(true) waits for running Quartz jobs to finish before the processor is
            // stopped.
            _scheduler.Shutdown(true).Wait();
            if(_jobProcessor.IsRunning)
                _jobProcessor.Stop();
            _scheduler = null;
        }

        private void InitializeScheduler()
        {
            // The updater and polling jobs come first. Then each saveset from the service manager
            // reschedules its own tasks.
            RescheduleUpdater();
            ReschedulePolling();
            foreach (IServiceSaveSet saveSet in ServiceManager.GetSaveSetList())
            {
                saveSet.RescheduleTasks();
            }
        }

        public void RemoveSaveSetJobs(string groupName)
        {
            // GroupEquals matches the group name exactly, so only this saveset's jobs and its
            // "Sync_" synchronisation job are included.
            IEnumerable<JobKey> jobsKeys = new[] { groupName, "Sync_" + groupName }
                .SelectMany(group => _scheduler.GetJobKeys(Quartz.Impl.Matchers.GroupMatcher<JobKey>.GroupEquals(group)).Result);

            foreach (JobKey jobKey in jobsKeys)
            {
                // Queued work that still carries this key is cancelled before the Quartz job is
                // deleted, so it does not run later for a removed saveset.
                IEnumerable<IJobDescription> pendingJobs = _jobProcessor.GetPendingJobs(jobKey);
                foreach (IJobDescription job in pendingJobs)
                    job.Cancel();

                // In Quartz, deleting a job also removes all of its triggers.
                _scheduler.DeleteJob(jobKey).Wait();
            }

        }

        /// <summary>
        /// Reschedule a saveset task
        /// </summary>
        public void RescheduleTask(ISaveSet saveSet, IScheduleTask task)
        {
            // Backup task jobs and triggers are grouped by saveset id. The same id string is what
            // RemoveSaveSetJobs expects as groupName.
            string group = saveSet.SaveSetID.ToString();
            // Last day of month
            if (task.Frequency == TaskFrequency.Monthly && task.ScheduleSpan.StartsWith("D") && task.ScheduleSpan.Contains("32"))
            {
                // In the last-day-of-month case a suspended task, or one with no time, loses only
                // its LDM trigger; the regular trigger key is not touched here.
                if (!task.Suspended && task.ScheduleTime != null)
                {
                    ITrigger ldmTrigger = CreateLastDayMonthTrigger(saveSet, task);
                    // The LDM and regular triggers point at the same job key (firstRun false).
                    // Replacing the job here deletes it with every trigger it had, whichever kind.
                    RescheduleTask(task, saveSet, ldmTrigger);
                }
                else _scheduler.UnscheduleJob(GetTriggerKey(task.Id, false, true, group)).Wait();
            }
            else
            {
                // CreateTrigger returns null for a suspended task, or for one with no time unless
                // it runs after every backup. In that case the regular trigger is unscheduled.
                ITrigger ldmTrigger = CreateTrigger(saveSet, task);
                if (ldmTrigger != null)
                {
                    RescheduleTask(task, saveSet, ldmTrigger);

                    _logger.Info($"RescheduleTask for saveset {saveSet.SaveSetName} task {task.Id} at {ldmTrigger.StartTimeUtc.ToLocalTime()}, suspended : {task.Suspended}");
                }
                else _scheduler.UnscheduleJob(GetTriggerKey(task.Id, false, false, group)).Wait();
            }
        }

        /// <summary>
        /// Schedules a single extra run of the task at the earliest allowed moment and returns that
        /// moment. It uses the FirstRun trigger and job keys, so the task's regular job and
        /// triggers stay in place.
        /// </summary>
        public DateTime RescheduleTaskAt(ISaveSet saveSet, IScheduleTask task, bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool isScheduled = true)
        {
            DateTime dt = FindStartTimeAsap(isStandByTime, standByStartTime, standByFinishTime, task.Order);

            _logger.Info($"RescheduleTaskAt for saveset {saveSet.SaveSetName} task {task.Id} at {dt}");

            string group = saveSet.SaveSetID.ToString();
            // The expression includes the year, so it matches only one instant. A dt of 14:05:30
            // on day d of month m in year y gives "30 5 14 d m ? y".
            CronScheduleBuilder cronBuilder = CronScheduleBuilder.CronSchedule($"{dt.Second} {dt.Minute} {dt.Hour} {dt.Day} {dt.Month} ? {dt.Year}").InTimeZone(TimeZoneInfo.Local).WithMisfireHandlingInstructionIgnoreMisfires();
            // For BackupOrder 2 and task Order 3 this is 203, giving priority int.MaxValue - 203.
            // Savesets and tasks with lower orders get higher priority, and Quartz fires the
            // higher priority first when triggers are due together.
            int iPriority = 100 * saveSet.BackupOrder + task.Order;

            ITrigger jobTrigger = TriggerBuilder.Create()
                    .WithIdentity(GetTriggerKey(task.Id, true, false, group))
                    .ForJob(GetJobKey(task.Id, saveSet.SaveSetName, true, group))
                    .StartAt(TimeService.Now)
                    .WithSchedule(cronBuilder)
                    .WithPriority(int.MaxValue - iPriority)
                    .Build();

            RescheduleTask(task, saveSet, jobTrigger, isScheduled);

            return dt;

        }

        /// <summary>
        /// Starts from now plus taskOrder + 3 seconds, so tasks of increasing order are spaced one
        /// second apart. If standby is on and that time of day is not out of the standby range, the
        /// start moves to today's standby finish time. If that time is not after now, it moves to
        /// the same time the next day. For example, a window of 01:00 to 05:00, a time of 02:00:00
        /// and order 2 give 02:00:05, which is inside the window, so the result is today at 05:00.
        /// </summary>
        private DateTime FindStartTimeAsap(bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, int taskOrder)
        {
            DateTime startTime = TimeService.Now + new TimeSpan(0, 0, taskOrder + 3);

            // Only the time of day is compared with the standby bounds; the date is dropped.
            TimeSpan time = new TimeSpan(startTime.Hour, startTime.Minute, startTime.Second);

            if (isStandByTime && !time.IsOutOfRange(standByStartTime, standByFinishTime))
            {
                startTime = TimeService.Today + standByFinishTime;
                if (startTime <= TimeService.Now)
                    startTime += new TimeSpan(1, 0, 0, 0);
            }
            return startTime;
        }


        /// <summary>
        /// The job detail takes its key from the trigger, so the job and trigger always agree.
        /// Replacing an existing job deletes every trigger it had, including other triggers that
        /// shared its key.
        /// </summary>
        private void RescheduleTask(IScheduleTask task, ISaveSet saveSet, ITrigger trigger, bool isScheduled = true)
        {
            JobDataMap jobData = new JobDataMap();
            jobData.Put(DataMapEntry.JobProcessor, _jobProcessor);
            jobData.Put(DataMapEntry.Unity, Container);
            jobData.Put(DataMapEntry.SaveSet, saveSet);
            jobData.Put(DataMapEntry.Task, task);
            jobData.Put(DataMapEntry.IsScheduled, isScheduled);

            // Get a Job and add to scheduler 
            IJobDetail jobDetail = JobBuilder.Create()
                .WithIdentity(trigger.JobKey)
                .OfType<BackupJob>()
                .UsingJobData(jobData)
                .Build();

            // Check and remove old job                     
            if (_scheduler.CheckExists(jobDetail.Key).Result)
            {
                // Quartz rejects ScheduleJob for a job key that already exists, so the old job is
                // deleted first.
                _scheduler.DeleteJob(jobDetail.Key).Wait();
            }
            
            _scheduler.ScheduleJob(jobDetail, trigger).Wait();
            // Resuming by job key means the new trigger is not left paused when its group was
            // paused, for example by PauseAll.
            _scheduler.ResumeJob(jobDetail.Key).Wait();

        }

        /// <summary>
        /// Errors are logged and not rethrown, so a failure here does not stop InitializeScheduler
        /// from scheduling polling and saveset tasks.
        /// </summary>
        private void RescheduleUpdater()
        {
            try
            {
                _logger.Info("Reschedule updater job scheduler");
                string group = "ScheduledUpdater";

                // Next's upper bound is exclusive, so the hour is 4 or 5 and the minute is 0 to
                // 58.
                int hour = new Random().Next(4, 6);
                int minutes = new Random().Next(0, 59);
                ITrigger jobTriggerWighNewSchedule;

                // The job and the trigger are both named and grouped "ScheduledUpdater", and Start
                // replaces them each time it initializes.
                jobTriggerWighNewSchedule = TriggerBuilder.Create()
                .WithIdentity(group, group)
                .ForJob(group, group)
                .StartAt(TimeService.Now)
                .WithSchedule(CronScheduleBuilder.DailyAtHourAndMinute(hour, minutes)
                    .InTimeZone(TimeZoneInfo.Local)
                    .WithMisfireHandlingInstructionIgnoreMisfires())
                .Build();

                JobDataMap jobData = new JobDataMap();
                jobData.Put(DataMapEntry.JobProcessor, _jobProcessor);
                jobData.Put(DataMapEntry.Unity, Container);

                // Get a Job and add to scheduler 
                IJobDetail jobDetail = JobBuilder.Create()
                    .WithIdentity(jobTriggerWighNewSchedule.JobKey)
                    .OfType<UpdaterJob>()
                    .UsingJobData(jobData)
                    .Build();

                // Check and remove old job                     
                if (_scheduler.CheckExists(jobDetail.Key).Result)
                {
                    _scheduler.DeleteJob(jobDetail.Key).Wait();
                }

                _scheduler.ScheduleJob(jobDetail, jobTriggerWighNewSchedule).Wait();

                _logger.Info($"updater job is scheduled at 6:00 AM");
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Can not schedule updater job");
            }
        }

        public void ReschedulePolling()
        {
            try
            {
                // Two minutes is used whenever no IPreferencesManager is registered in the
                // container.
                int serverPollingIntervalMinutes = 2;

                if (Container.IsRegistered<IPreferencesManager>())
                {
                    serverPollingIntervalMinutes = Container.Resolve<IPreferencesManager>().ServerPref.PollingInterval;
                }

                _logger.Info($"Reschedule polling job scheduler");
                string group = "ScheduledPolling";
                ITrigger jobTriggerWighNewSchedule;

                // The trigger is built before the old job is deleted. An exception while building
                // it is caught below and leaves the previous polling job in place.
                jobTriggerWighNewSchedule = TriggerBuilder.Create()
                .WithIdentity(group, group)
                .ForJob(group, group)
                .StartAt(TimeService.Now)
                .WithSchedule(SimpleScheduleBuilder.RepeatMinutelyForever(serverPollingIntervalMinutes).WithMisfireHandlingInstructionIgnoreMisfires())
                .Build();

                JobDataMap jobData = new JobDataMap();
                jobData.Put(DataMapEntry.JobProcessor, _jobProcessor);
                jobData.Put(DataMapEntry.Unity, Container);

                // Get a Job and add to scheduler 
                IJobDetail jobDetail = JobBuilder.Create()
                    .WithIdentity(jobTriggerWighNewSchedule.JobKey)
                    .OfType<PollingJob>()
                    .UsingJobData(jobData)
                    .Build();

                // Check and remove old job                     
                if (_scheduler.CheckExists(jobDetail.Key).Result)
                {
                    _scheduler.DeleteJob(jobDetail.Key).Wait();
                }

                _scheduler.ScheduleJob(jobDetail, jobTriggerWighNewSchedule).Wait();

                _logger.Info($"Polling job is scheduled every {serverPollingIntervalMinutes} minute");
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Can not schedule polling job");
            }
        }

        /// <summary>
        /// Adds a one-shot poll named "ScheduledPollingNow" in the polling group, so the repeating
        /// "ScheduledPolling" job is not replaced. Unlike ReschedulePolling there is no try/catch,
        /// so Quartz errors reach the caller.
        /// </summary>
        public DateTime RescheduleNow()
        {
            // The returned time is now plus two seconds, worked out before anything is scheduled.
            DateTime dateTime = TimeService.Now + new TimeSpan(0, 0, 2);

            _logger.Info($"Reschedule polling job scheduler now");

            // The arguments are total count 1 and a 2-second interval, so the trigger fires a
            // single time from its start time.
            SimpleScheduleBuilder schedleBuilder = SimpleScheduleBuilder.RepeatSecondlyForTotalCount(1, 2).WithMisfireHandlingInstructionNextWithExistingCount();

            string group = "ScheduledPolling";
            string jobName = "ScheduledPollingNow";
            ITrigger jobTriggerWithNewSchedule = TriggerBuilder.Create()
                .WithIdentity(jobName, group)
                .ForJob(jobName, group)
                .StartAt(TimeService.Now)
                .WithSchedule(schedleBuilder)
                .Build();

            JobDataMap jobData = new JobDataMap();
            jobData.Put(DataMapEntry.JobProcessor, _jobProcessor);
            jobData.Put(DataMapEntry.Unity, Container);

            // Get a Job and add to scheduler 
            IJobDetail jobDetail = JobBuilder.Create()
                .WithIdentity(jobTriggerWithNewSchedule.JobKey)
                .OfType<PollingJob>()
                .UsingJobData(jobData)
                .Build();

            // Check and remove old job                     
            if (_scheduler.CheckExists(jobDetail.Key).Result)
            {
                _scheduler.DeleteJob(jobDetail.Key).Wait();
            }

            _scheduler.ScheduleJob(jobDetail, jobTriggerWithNewSchedule).Wait();

            return dateTime;
        }


        /// <summary>
        /// Uses taskOrder 0, so the run is at now plus 3 seconds unless standby moves it. dt is
        /// returned even when scheduling fails and the error is only logged.
        /// </summary>
        public DateTime RescheduleSynchronisation(ISaveSet saveSet,bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool isScheduled = true)
        {
            DateTime dt = FindStartTimeAsap(isStandByTime, standByStartTime, standByFinishTime, 0);
            try
            {
                _logger.Info($"Reschedule synchronisation job scheduler");
                // Both the job and the group are named "Sync_" plus the saveset id, which is the
                // second group RemoveSaveSetJobs clears.
                string groupAndJobName = $"Sync_{saveSet.SaveSetID}";

                // Has the same single-instant cron form as RescheduleTaskAt, built from dt
                // including its year.
                CronScheduleBuilder cronBuilder= CronScheduleBuilder.CronSchedule($"{dt.Second} {dt.Minute} {dt.Hour} {dt.Day} {dt.Month} ? {dt.Year}").InTimeZone(TimeZoneInfo.Local).WithMisfireHandlingInstructionIgnoreMisfires();

                ITrigger syncTrigger = TriggerBuilder.Create()
                .WithIdentity(groupAndJobName, groupAndJobName)
                .ForJob(groupAndJobName, groupAndJobName)
                .StartAt(TimeService.Now)
                .WithSchedule(cronBuilder)
                .Build();

                JobDataMap jobData = new JobDataMap();
                jobData.Put(DataMapEntry.JobProcessor, _jobProcessor);
                jobData.Put(DataMapEntry.Unity, Container);
                jobData.Put(DataMapEntry.SaveSet, saveSet);
                jobData.Put(DataMapEntry.IsScheduled, isScheduled);

                // Get a Job and add to scheduler 
                IJobDetail jobDetail = JobBuilder.Create()
                    .WithIdentity(syncTrigger.JobKey)
                    .OfType<SynchronisationJob>()
                    .UsingJobData(jobData)
                    .Build();

                // Check and remove old job                     
                if (_scheduler.CheckExists(jobDetail.Key).Result)
                {
                    _scheduler.DeleteJob(jobDetail.Key).Wait();
                }

                _scheduler.ScheduleJob(jobDetail, syncTrigger).Wait();

                _logger.Info($"synchronisation job for saveset {saveSet.SaveSetName} is scheduled at {dt}");
            }
            catch (Exception exc)
            {
                _logger.Error(exc, $"Can not schedule synchronisation job for saveset " + saveSet.SaveSetName);
            }
            return dt;
        }

        /// <summary>
        /// Builds "CronTrigger{id}" plus "FirstRun" and/or "LDM", so one task can have separate
        /// regular, last-day-of-month and first-run triggers in the same saveset group.
        /// </summary>
        public static TriggerKey GetTriggerKey(Guid taskId, bool firstRun, bool isLastDayMonth, string group)
        {
            string triggerName = $"CronTrigger{taskId.ToString()}";
            if (firstRun) triggerName += $"FirstRun";
            if (isLastDayMonth) triggerName += $"LDM";             

            return new TriggerKey(triggerName, group);
        }

        /// <summary>
        /// The saveset name is part of the job name, so the same task under a renamed saveset gets
        /// a new key. RemoveSaveSetJobs matches by group and still finds both.
        /// </summary>
        public static JobKey GetJobKey(Guid taskId, string saveSetName, bool firstRun, string group)
        {
            string jobName = $"Job{taskId}<{saveSetName}>";
            if (firstRun) jobName += $"FirstRun";

            return new JobKey(jobName, group);
        }

        /// <summary>
        /// The task's cron string is used as given. Only the trigger key differs from
        /// CreateTrigger; the job key is the regular one.
        /// </summary>
        private ITrigger CreateLastDayMonthTrigger(ISaveSet saveSet, IScheduleTask task)
        {
            int iPriority = 100 * saveSet.BackupOrder + task.Order;
            CronScheduleBuilder cronBuilder = CronScheduleBuilder.CronSchedule(task.CronSchedule).InTimeZone(TimeZoneInfo.Local).WithMisfireHandlingInstructionIgnoreMisfires();

            string group = saveSet.SaveSetID.ToString();

            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(GetTriggerKey(task.Id, false, true, group))
                .ForJob(GetJobKey(task.Id, saveSet.SaveSetName, false, group))
                .StartAt(TimeService.Now)
                .WithSchedule(cronBuilder)
                .WithPriority(int.MaxValue - iPriority)
                .Build();

            return trigger;
        }

        /// <summary>
        /// Returns null for a suspended task, or for one with no time unless it runs after every
        /// backup. An unparsable CronSchedule makes CronSchedule throw.
        /// </summary>
        private ITrigger CreateTrigger(ISaveSet saveSet, IScheduleTask task)
        {
            if (task.Suspended || (task.ScheduleTime == null && task.Frequency != TaskFrequency.AfterEveryBackup))
                return null;

            int iPriority = 100 * saveSet.BackupOrder + task.Order;
            CronScheduleBuilder cronBuilder = CronScheduleBuilder.CronSchedule(task.CronSchedule).InTimeZone(TimeZoneInfo.Local).WithMisfireHandlingInstructionIgnoreMisfires();

            string group = saveSet.SaveSetID.ToString();
           
            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity(GetTriggerKey(task.Id, false, false, group))
                .ForJob(GetJobKey(task.Id, saveSet.SaveSetName, false, group))
                .StartAt(TimeService.Now)
                .WithSchedule(cronBuilder)
                .WithPriority(int.MaxValue - iPriority)
                .Build();

            return trigger;
        }

        /// <summary>
        /// Returns true when any trigger of any saveset, or any job still queued in the processor,
        /// passes CheckFireTime.
        /// </summary>
        public bool HasPendingScheduledJobsForTheCurrentDay(TimeSpan startDayTime)
        {
            foreach (KeyValuePair<long, IServiceSaveSet> ss in ServiceManager.GetSaveSets())
            {
                // GroupContains matches part of a name, so the "Sync_" group of the saveset is
                // checked too.
                foreach (TriggerKey triggerKey in _scheduler.GetTriggerKeys(Quartz.Impl.Matchers.GroupMatcher<TriggerKey>.GroupContains(ss.Value.SaveSetID.ToString())).Result)
                {
                    ITrigger trigger = _scheduler.GetTrigger(triggerKey).Result;

                    if (CheckFireTime(startDayTime, trigger.GetNextFireTimeUtc()))
                        return true;
                }
            }

            if (_jobProcessor.PendingJobs.Any(j => CheckFireTime(startDayTime, j.FireTimeUtc)))
                return true;

            return false;
        }

        /// <summary>
        /// The window runs from today at startDayTime for 23:59:59. A fire time before the window
        /// start always counts. A fire time inside the window counts only once now has passed the
        /// start. A null time never counts. With a start of 08:40 and a fire time of 02:15
        /// tomorrow, the result is true at 10:00 and false at 07:00. A fire time of 07:00 today is
        /// true at any hour.
        /// </summary>
        private static bool CheckFireTime(TimeSpan startDayTime, DateTimeOffset? dt)
        {
            DateTime today = DateTime.Today;

            DateTime now = DateTime.Now;

            if (dt != null)
            {
                DateTimeOffset localFireTime = dt.Value.ToLocalTime();
                // Seconds in startDayTime are ignored; the window starts on a whole minute.
                DateTime start = new DateTime(today.Year, today.Month, today.Day, startDayTime.Hours, startDayTime.Minutes, 0);
                DateTime end = new DateTime(today.Year, today.Month, today.Day, startDayTime.Hours, startDayTime.Minutes, 0) + new TimeSpan(0, 23, 59, 59);
                // case 1 : [yesterday] afterBackup:backup file_{today_8:40}_{after_backup:{tomorrow_2:15}}
                if (localFireTime < start) return true;

                if (now >= start && localFireTime >= start && localFireTime <= end)
                {
                    // case 2 : [today_2:15] afterBackup:backup file_{today_8:40}_{after_backup:{tomorrow_2:15}}
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns null when the saveset has no tasks. It also returns null when no non-suspended
        /// task has a regular or LDM trigger, because Min over an empty list of nullable values
        /// gives null. FirstRun triggers are not counted.
        /// </summary>
        public DateTimeOffset? GetNextBackupFireUTCTime(IServiceSaveSet serviceSaveset)
        {
            IList<IScheduleTask> tasks = serviceSaveset.GetScheduleTasks();

            if (!tasks.Any())
                return null;

            List<ITrigger> triggerNoLdmTasks = tasks.Where(tsk => !tsk.Suspended).Select(
                t => _scheduler.GetTrigger(GetTriggerKey(t.Id, false, false, serviceSaveset.SaveSetID.ToString())).Result
            ).ToList();

            // Last day of month task
            List<ITrigger> triggerLdmTasks = tasks.Where(tsk => !tsk.Suspended).Select(
                t => _scheduler.GetTrigger(GetTriggerKey(t.Id, false, true, serviceSaveset.SaveSetID.ToString())).Result
            ).ToList();

            // Null triggers are dropped, and Union removes a trigger that appears in both lists.
            var minFireTime = triggerNoLdmTasks.Union(triggerLdmTasks).Where(t => t != null).ToList().Min(t => t.GetNextFireTimeUtc());
            return minFireTime;
        }

        public bool CheckActiveOrPendingTransfer()
        {
            // When the processor does not exist, nothing is reported as active or pending.
            if (_jobProcessor == null)
                return false;

            return _jobProcessor.CheckActiveOrPendingTransfer();
        }

        /// <summary>
        /// Regardless of the task category, return the datetime of the nearest trigger. Return null if none.
        /// </summary>
        /// <param name="saveSet"></param>
        /// <param name="task"></param>
        /// <returns>null if no fire time after date is set</returns>
        public DateTimeOffset? GetNextFireTimeUTC(IServiceSaveSet saveSet, IScheduleTask task, DateTime after)
        {
            // For each existing regular or LDM trigger, computes the first cron time after
            // 'after'. Min skips the nulls that non-cron triggers give, so the result is null when
            // no trigger gives a time.
            DateTime? fireime = GetTriggersForTask(saveSet, task).Select(t => GetNextFireTimeUTC(t, after)).Min();
            return fireime == null ? (DateTimeOffset?)null : fireime.Value;
        }

        /// <summary>
        /// The iterator is lazy: Quartz is queried only as the caller enumerates, and missing
        /// triggers are skipped.
        /// </summary>
        private IEnumerable<ITrigger> GetTriggersForTask(IServiceSaveSet saveSet, IScheduleTask task)
        {
            var trigger = _scheduler.GetTrigger(GetTriggerKey(task.Id, false, false, saveSet.SaveSetID.ToString())).Result;
            if (trigger != null)
                yield return trigger;

            var ldmTrigger = _scheduler.GetTrigger(GetTriggerKey(task.Id, false, true, saveSet.SaveSetID.ToString())).Result;
            if (ldmTrigger != null)
                yield return ldmTrigger;
        }

        /// <summary>
        /// Only cron triggers are handled. The time is computed from the expression string, not
        /// from the trigger's own next fire time.
        /// </summary>
        private static DateTime? GetNextFireTimeUTC(ITrigger trigger, DateTime after)
        {
            var cronTrigger = trigger as ICronTrigger;
            if (cronTrigger == null)
                return null;

            var time = new CronExpression(cronTrigger.CronExpressionString).GetTimeAfter(new DateTimeOffset(after));
            if (time == null)
                return null;

            return time.Value.UtcDateTime;
        }

        /// <summary>
        /// Standby stops triggers from firing. A later Start sees the standby state and runs
        /// InitializeScheduler again.
        /// </summary>
        public void StandByScheduler()
        {
            _scheduler.Standby().Wait();
        }
        /// <summary>
        /// Pauses every trigger group. Triggers added afterwards by the RescheduleTask path are
        /// resumed there by job key.
        /// </summary>
        public void PauseAll()
        {
            _scheduler.PauseAll().Wait();
        }
        public void ResumeAll()
        {
            _scheduler.ResumeAll().Wait();
        }


        #endregion

        #endregion


    }
}
