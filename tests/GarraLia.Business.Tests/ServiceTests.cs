using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.Business.Logs;
using GarraLia.Communication.OAuth;
using GarraLia.ControlStation;
using GarraLia.IOSystem.Services;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.Environment;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace GarraLia.Business.Tests
{
    [Collection("Quartz")]
    public class ServiceTests
    {
        /// <summary>
        /// The service start on a client not yet configured: the engine is registered and the
        /// scheduler runs; an event added through the service reaches the connected clients and
        /// is listed again, while an event of a save set the service does not hold is not.
        /// </summary>
        [Fact]
        public void The_started_service_logs_events_and_tells_the_connected_clients()
        {
            var localConfig = new MemoryLocalConfig();
            localConfig.Values["UserURI"] = "http://127.0.0.1:9";
            var container = Wiring.Container(localConfig);
            container.RegisterInstance<IEnvironment>(new EnvironmentService());
            container.RegisterType<IOAuthProvider, OAuthServiceProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IControlStationManager, ControlStationManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceSaveSetManager, ServiceSaveSetManager>(new ContainerControlledLifetimeManager());
            container.RegisterType<IServiceConfig, ServiceConfig>(new ContainerControlledLifetimeManager());
            container.RegisterType<UserCommandLogger>(new ContainerControlledLifetimeManager());

            var service = new Service(container);
            try
            {
                Assert.True(service.Poll());
                Assert.False(container.Resolve<IJobScheduler>().CheckActiveOrPendingTransfer());

                var notified = 0;
                container.Resolve<MessageService>().RegisterClient(Fake.Of<IMessage>(new Dictionary<string, Func<object[], object>>
                {
                    ["RaiseEventAdded"] = a => notified++
                }));

                var start = DateTime.Now.AddMinutes(-1);
                service.AddEvent(new ApplicationEvent { EventType = ApplicationEventType.Update, Timestamp = DateTime.Now, Message = "updated", SaveSetName = "" });
                service.AddEvent(new ApplicationEvent { EventType = ApplicationEventType.Backup, Timestamp = DateTime.Now, Message = "other set", SaveSetId = 99, SaveSetName = "Gone" }, false);

                var messages = container.Resolve<IServiceConfig>().GetEvents(start).Select(e => e.Message).ToList();
                Assert.Contains("updated", messages);
                Assert.DoesNotContain("other set", messages);
                Assert.Equal(1, notified);
            }
            finally
            {
                container.Resolve<IJobScheduler>().Stop();
            }
        }
    }
}
