/*
 * A Quartz job that, on each trigger, queues a polling step onto the shared SequentialJobProcessor
 * taken from the job data map. The step resolves services from the Unity container in that map. It
 * polls only when local preferences are configured and the software configuration is the pro
 * version. Queuing is skipped while a job with the same key is pending or any backup, restore or
 * synchronisation is running or queued. Without a processor, nothing runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using Quartz;
using Unity;

namespace GarraLia.Business.Jobs
{
    [DisallowConcurrentExecution]
    internal class PollingJob : IJob
    {
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                var key = context.JobDetail.Key;
                var map = context.JobDetail.JobDataMap;
                var processor = map.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
                var container = map.Get(DataMapEntry.Unity) as Unity.IUnityContainer;

                Action action = () =>
                {
                    var config = container.Resolve<IServiceConfig>();
                    // Services are resolved when the queued step runs, not when Quartz fires, so
                    // the container must still be usable at that later time.
                    if (container.Resolve<IPreferencesManager>().LocalPref.IsConfigured && config.GetSoftwareConfiguration().IsProVersion)
                    {
                        // Polling errors are swallowed here, so the SequentialJob still reports
                        // success. Errors from the resolves above reach SequentialJob.Execute and
                        // mark the job failed.
                        try
                        {
                            config.DoCSPolling();
                        }
                        catch
                        {
                        }
                    }
                };
                if (processor != null)
                {
                    if (!processor.GetPendingJobs(key).Any() && !processor.CheckActiveOrPendingTransfer())
                        processor.Enqueue(new SequentialJob(JobKind.Polls, key, context.ScheduledFireTimeUtc, action));
                }
            }
            catch (Exception e)
            {
                // Failures in reading the map or in enqueuing are logged and not rethrown to
                // Quartz.
                _logger.Error(e, "Exception when executing Polling job");
            }
        }
    }
}
