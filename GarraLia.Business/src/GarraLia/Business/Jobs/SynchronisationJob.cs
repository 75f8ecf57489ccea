/*
 * A Quartz job that synchronises the saveset stored in its job data map. It builds a step that
 * syncs only when the saveset is Online and none of CheckForBackup, CheckForRestore or
 * CheckForSync returns true. It queues that step as a Synchronisation job on the shared processor
 * or, when there is no processor, runs it straight away on the Quartz thread. Without a saveset in
 * the map, the trigger does nothing.
 */
using System;
using System.Threading.Tasks;
using NLog;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business;
using Quartz;

namespace GarraLia.Business.Jobs
{
    [DisallowConcurrentExecution]
    internal class SynchronisationJob : IJob
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                var key = context.JobDetail.Key;
                var map = context.JobDetail.JobDataMap;
                var processor = map.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
                var saveset = map.Get(DataMapEntry.SaveSet) as ISaveSet;

                // check if saveset
                if (saveset != null)
                {
                    Action sync = () =>
                    {
                        _logger.Info("Execute synchronisation job '{0}' at {1} for saveset {2}", key.Name, TimeService.Now.ToString("r"), saveset.SaveSetName);
                        // These checks are made when the step runs, which can be seconds after the
                        // trigger if the queue is busy.
                        bool mustSync = saveset.Status == SaveSetStatus.Online && !saveset.CheckForBackup() && !saveset.CheckForRestore() && !saveset.CheckForSync();
                        if (mustSync)
                            saveset.Sync();
                    };

                    // if has a JobProcessor then enqueue the syncronisation
                    if (processor != null)
                    {
                        _logger.Info("Enqueue synchronisation job '{0}'", key.Name);
                        // Enqueue drops a trigger whose key is already queued. While this job is
                        // queued or running, it also stops PollingJob from queuing.
                        processor.Enqueue(new SequentialJob(JobKind.Synchronisation, key, context.ScheduledFireTimeUtc, sync));
                    }
                    else
                    {
                        sync();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception when execute synchronisation job");
            }
        }
    }
}
