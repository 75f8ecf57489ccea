using System;
using System.IO;
using CommonServiceLocator;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ServiceCommon.Business;
using GarraLia.IOSystem.Impersonation;
using Unity;
using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// The service started in the test's own process, in an application domain of its own with the
    /// service's configuration file (remoting, WCF API), as mono-service starts it (OnStart). The test
    /// stands in for the ransomware bait check in the container the backups resolve their tasks from;
    /// every other task, the subscription check among them, stays the service's own.
    /// </summary>
    public static class InProcessService
    {
        private class Service : GarroTiaService
        {
            public void Start() => OnStart(new string[0]);
            public void End() => OnStop();
        }

        /// <summary>The bait check as on a machine where Honeypot.pdf is the expected one.</summary>
        public class BaitCheckPassed : CheckRansomware, IProcessTask
        {
            void IProcessTask.Start() { }
        }

        /// <summary>Builds the stand-in wherever a CheckRansomware is resolved, child containers included.</summary>
        private class BaitCheckStandIn : UnityContainerExtension
        {
            protected override void Initialize() => Context.Strategies.Add(new Strategy(), UnityBuildStage.PreCreation);

            private class Strategy : BuilderStrategy
            {
                public override void PreBuildUp(ref BuilderContext context)
                {
                    if (context.Type == typeof(CheckRansomware))
                    {
                        context.Existing = new BaitCheckPassed();
                        context.BuildComplete = true;
                    }
                }
            }
        }

        private static Service _service;

        /// <summary>Starts the service as OnStart does; run in the service's domain (AppDomain.DoCallBack).</summary>
        public static void Start()
        {
            _service = new Service();
            _service.Start();
            var log = Path.Combine(SpecialFolder.CommonApplicationData, "GarraLia.RemotingService.log");
            Assert.True(ServiceFixture.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Remoting service is started"), 120), "the service did not start");
            ServiceLocator.Current.GetInstance<IUnityContainer>().AddExtension(new BaitCheckStandIn());
        }

        /// <summary>
        /// Stops the service, and its job scheduler, which mono-service ends with the process; run in
        /// the service's domain (AppDomain.DoCallBack).
        /// </summary>
        public static void Stop()
        {
            _service.End();
            ServiceLocator.Current.GetInstance<IJobScheduler>().Stop();
        }

        /// <summary>Starts the service in a new domain of this process, over the registry emulation of the run folder.</summary>
        public static AppDomain StartIn(string run, string serviceBin)
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(run, "registry"));
            var domain = AppDomain.CreateDomain("service", null, new AppDomainSetup
            {
                ApplicationBase = ServiceFixture.Bin,
                ConfigurationFile = Path.Combine(serviceBin, "GarraLia.RemotingService.exe.config")
            });
            domain.DoCallBack(Start);
            return domain;
        }
    }
}
