/*
 * Runs a scheduled Quartz backup for one save set. It reads the processor, save set, task and
 * scheduled flag from the job data map and wraps the backup in an action. It then either enqueues
 * that action on the sequential processor or, when there is no processor, runs it at once on the
 * Quartz thread.
 */
using System;
using System.Threading.Tasks;
using NLog;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business;
using Quartz;

namespace GarraLia.Business.Jobs
{
    /// <summary>
    /// Quartz will not run two instances of this job with the same key at the same time.
    /// </summary>
    [DisallowConcurrentExecution]
    internal class BackupJob : IJob
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        public async Task Execute(IJobExecutionContext context)
        {
            var jobKey = context.JobDetail.Key;

            var data = context.JobDetail.JobDataMap;

            var jobProcessor = data.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
            var saveSet = data.Get(DataMapEntry.SaveSet) as ISaveSet;
            // A missing IsScheduled entry counts as scheduled; only an explicit false marks a
            // manual run.
            bool isScheduled =
                !data.Keys.Contains(DataMapEntry.IsScheduled) || (bool)data.Get(DataMapEntry.IsScheduled);
            var scheduleTask = data.Get(DataMapEntry.Task) as ScheduleTask;

            if (scheduleTask == null || saveSet == null)
                return;

            var jobToDo = new Action(() =>
            {
                _logger.Info("Execute backup job '{0}' at {1}", jobKey.Name, TimeService.Now.ToString("r"));
                // The status and CheckFor calls are evaluated when the action runs, which with a
                // processor may be later than this Execute call.
                if (saveSet?.Status == RemotingSharedLib.Business.SaveSetStatus.Initialized
                    && !saveSet.CheckForBackup()
                    && !saveSet.CheckForRestore()
                    && !saveSet.CheckForSync()
                   )
                    saveSet.Backup(scheduleTask.Id, isScheduled);
            });

            if (jobProcessor != null)
            {
                _logger.Info("Enqueue backup job '{0}' for task  <{1}><{2}>", saveSet.SaveSetName, scheduleTask.ScheduleTime, scheduleTask.Id);
                jobProcessor.Enqueue(
                    new SequentialJob(
                        JobKind.Backup,
                        jobKey,
                        context.ScheduledFireTimeUtc,
                        jobToDo));
            }

            else
                jobToDo.Invoke();
        }
    }
}
