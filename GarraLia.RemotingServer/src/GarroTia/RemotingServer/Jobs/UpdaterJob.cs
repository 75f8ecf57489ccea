/*
 * Quartz job that checks for a software update and installs it automatically only when the
 * reported level is High. The check runs in an action that is queued on the SequentialJobProcessor
 * when one is in the data map, or run on the Quartz thread otherwise; errors on the Quartz thread
 * are logged.
 */
using System;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Service;
using log4net;
using Microsoft.Practices.ServiceLocation;
using Quartz;

namespace GarroTia.RemotingServer.Jobs
{
    /// <summary>
    /// Quartz will not overlap two firings of this job detail.
    /// </summary>
    [DisallowConcurrentExecution]
    public class UpdaterJob : IJob
    {
        private static readonly ILog Logger = LogManager.GetLogger("UpdaterJob");

        public void Execute(IJobExecutionContext context)
        {
            try
            {
                var jobKey = context.JobDetail.Key;
                var dataMap = context.JobDetail.JobDataMap;
                var jobProcessor = dataMap.Get(DataMapEntry.JobProcessor) as SequentialJobProcessor;
                var messageClient = dataMap.Get(DataMapEntry.MessageClient) as IMessage;

                Action action = () =>
                {
                    Logger.InfoFormat("Execute updater job '{0}' at {1}", jobKey.Name, TimeService.Now.ToString("r"));
                    // The out text from CheckForUpdate is discarded and only the level is used;
                    // lower levels leave the software as it is.
                    if (ServiceLocator.Current.GetInstance<IRemotingConfig>().CheckForUpdate(out string _).Level == UpdateLevel.High)
                    {
                        ServiceLocator.Current.GetInstance<IRemotingConfig>().UpdateSoftware(messageClient, SoftwareInstallMethod.Automatic);
                    }
                };

                if (jobProcessor != null)
                {
                    Logger.InfoFormat("Enqueue job '{0}' for update", jobKey.Name);
                    jobProcessor.Enqueue(new SequentialJob(JobKind.Update, jobKey, context.ScheduledFireTimeUtc, action));
                }
                else
                {
                    action();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Exception when execute updater job", exception);
            }
        }
    }
}
