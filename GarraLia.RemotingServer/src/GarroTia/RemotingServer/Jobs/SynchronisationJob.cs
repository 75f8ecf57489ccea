/*
 * Quartz job that synchronises one save set. Like the backup job, it queues the sync on the
 * SequentialJobProcessor, or runs it at once when none was stored. It needs no schedule task. Any
 * exception raised here while preparing, or during an inline run, is logged instead of reaching
 * Quartz.
 */
using System;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Service;
using log4net;
using Quartz;

namespace GarroTia.RemotingServer.Jobs
{
    /// <summary>
    /// Quartz will not overlap two firings of this job detail.
    /// </summary>
    [DisallowConcurrentExecution]
    public class SynchronisationJob : IJob
    {
        private static readonly ILog Logger = LogManager.GetLogger("SynchronisationJob");

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                var jobKey = context.JobDetail.Key;
                var dataMap = context.JobDetail.JobDataMap;
                var jobProcessor = dataMap.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
                var saveSet = dataMap.Get(DataMapEntry.SaveSet) as ISaveSetExt;
                var messageClient = dataMap.Get(DataMapEntry.MessageClient) as IMessage;
                // Without a save set the firing is ignored; the message client may be null.
                if (saveSet == null)
                {
                    return;
                }

                Action action = () =>
                {
                    Logger.InfoFormat("Execute synchronisation job '{0}' at {1} for saveset {2}", jobKey.Name, TimeService.Now.ToString("r"), saveSet.SaveSetName);
                    // Re-checked at run time, because a queued sync may start long after the
                    // trigger fired.
                    if (saveSet.Status == SaveSetStatus.Idle && !saveSet.CheckForBackup() && !saveSet.CheckForRestore() && !saveSet.CheckForSync())
                    {
                        saveSet.RemotingConfig.ReloadApplicationPreferences();
                        saveSet.Sync(messageClient);
                    }
                };

                if (jobProcessor != null)
                {
                    Logger.InfoFormat("Enqueue synchronisation job '{0}'", jobKey.Name);
                    jobProcessor.Enqueue(new SequentialJob(JobKind.Sync, jobKey, context.ScheduledFireTimeUtc, action));
                }
                else
                {
                    action();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception when execute synchronisation job", exception);
            }
        }
    }
}
