/*
 * Quartz job that backs up one save set for one schedule task. It reads its inputs from the job
 * data map and wraps the backup in an action. That action is queued on the shared
 * SequentialJobProcessor, or run on the Quartz thread when no processor was stored.
 */
using System;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Service;
using log4net;
using Quartz;

namespace GarroTia.RemotingServer.Jobs
{
    public class BackupJob : IJob
    {
        private static readonly ILog _logger = LogManager.GetLogger("BackupJob");

        public void Execute(IJobExecutionContext context)
        {
            var jobKey = context.JobDetail.Key;
            var dataMap = context.JobDetail.JobDataMap;
            var jobProcessor = dataMap.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
            var saveSet = dataMap.Get(DataMapEntry.SaveSet) as ISaveSetExt;
            var messageClient = dataMap.Get(DataMapEntry.MessageClient) as IMessage;
            var task = dataMap.Get(DataMapEntry.Task) as ScheduleTask;
            // Without a task or a save set the firing is ignored; a missing message client is
            // passed on as null.
            if (task == null || saveSet == null)
            {
                return;
            }

            Action action = () =>
            {
                _logger.InfoFormat("Execute backup job '{0}' at {1}", jobKey.Name, TimeService.Now.ToString("r"));

                // Checked when the action runs rather than when Quartz fires, because a queued
                // backup may wait behind other jobs.
                if (saveSet?.Status == SaveSetStatus.Idle && !saveSet.CheckForBackup() && !saveSet.CheckForRestore() && !saveSet.CheckForSync())
                {
                    saveSet.RemotingConfig.ReloadApplicationPreferences();
                    saveSet.Backup(messageClient, task.Id, false);
                }
            };

            if (jobProcessor != null)
            {
                _logger.InfoFormat("Enqueue backup job '{0}' for task  <{1}><{2}>", saveSet.SaveSetName, task.ScheduleTime, task.Id);
                jobProcessor.Enqueue(new SequentialJob(JobKind.Backup, jobKey, context.ScheduledFireTimeUtc, action));
            }
            else
            {
                action();
            }
        }
    }
}
