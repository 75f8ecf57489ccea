/*
 * Quartz job that calls DoBreadPolling on the configuration service, only through the
 * SequentialJobProcessor: with no processor in the data map nothing runs. It is skipped while a
 * backup, restore or sync is running or queued, and while a job with its own key is still waiting.
 */
using System.Linq;
using GarroTia.RemotingSharedLib;
using log4net;
using Microsoft.Practices.ServiceLocation;
using Quartz;
using System;
using GarroTia.RemotingSharedLib.Business;

namespace GarroTia.RemotingServer.Jobs
{
    /// <summary>
    /// Quartz will not run two firings of the same job detail at the same time.
    /// </summary>
    [DisallowConcurrentExecution]
    public class BreadPollingJob : IJob
    {
        private static readonly ILog Logger = LogManager.GetLogger("BreadPollingJob");

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                var jobKey = context.JobDetail.Key;
                var dataMap = context.JobDetail.JobDataMap;
                var jobProcessor = dataMap.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
                dataMap.Get(DataMapEntry.MessageClient);

                Action action = () =>
                {
                    var remoting = ServiceLocator.Current.GetInstance<IRemotingConfig>();
                    // Polling happens only on a configured Workstation edition, and the
                    // configuration is resolved when the action runs, not when it is queued.
                    if (remoting.ApplicationPreferences.Local.IsConfigured && (remoting.GetSoftwareConfiguration().SoftwareEdition == Edition.Workstation))
                    {
                        try
                        {
                            remoting.DoBreadPolling();
                        }
                        catch (Exception)
                        {
                            // Any exception could be logged, filling up the log files. Exceptions are swallowed.
                        }
                    }
                };

                if (jobProcessor != null)
                {
                    var alreadyQueued = jobProcessor.GetPendingJobs(jobKey).Any();
                    var checkActiveTransfer = jobProcessor.CheckActiveOrPendingTransfer();

                    if (!alreadyQueued && !checkActiveTransfer)
                    {
                        jobProcessor.Enqueue(new SequentialJob(JobKind.BreadPolling, jobKey, context.ScheduledFireTimeUtc, action));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while reading the data map or enqueuing are logged here; failures
                // inside the queued action are swallowed there or by SequentialJob.
                Logger.Error("Exception when executing Bread Polling job", ex);
            }
        }
    }
}
