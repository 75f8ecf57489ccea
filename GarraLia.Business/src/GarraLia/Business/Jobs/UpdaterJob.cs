/*
 * A Quartz job that checks for a software update and, when the returned level is Mandatory, starts
 * an automatic install. The check is queued as a CheckForUpdate job on the shared processor from
 * the job data map. When no processor is present, it runs at once on the Quartz thread. Services
 * come from the Unity container in the same map.
 */
using System;
using System.Threading.Tasks;
using NLog;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business;
using Quartz;
using Unity;


namespace GarraLia.Business.Jobs
{
    [DisallowConcurrentExecution]
    internal class UpdaterJob : IJob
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
                       _logger.Info("Execute updater job '{0}' at {1}", key.Name,TimeService.Now.ToString("r"));

                       // The out value from CheckForUpdate is discarded, and only the returned
                       // level decides whether to install.
                       var info = container.Resolve<IServiceConfig>().CheckForUpdate(out _);
                       if (info.Level == UpdateLevel.Mandatory)
                       {
                          container.Resolve<IServiceConfig>().UpdateSoftware(SoftwareInstallMethod.Auto);
                       }
                   };
                if (processor != null)
                {
                    _logger.Info("Enqueue job '{0}' for update", key.Name);
                    // The processor holds this kind back until no other job is queued.
                    processor.Enqueue(new SequentialJob(JobKind.CheckForUpdate, key, context.ScheduledFireTimeUtc, action));
                }
                else
                    action();
            }
            catch (Exception e)
            {
                // Catches failures in reading the map, in enqueuing and in the inline run. Errors
                // from a queued action are caught by SequentialJob instead.
                _logger.Error(e, "Exception when execute updater job");
            }
        }
    }
}
