/*
 * Unity container extension that registers one EventBroker instance, which the container will not
 * dispose, and adds EventBrokerReflectionStrategy at the PreCreation stage and
 * EventBrokerWireupStrategy at Initialization.
 */
using Unity;
using Unity.Builder;
using Unity.Extension;
using Unity.Lifetime;
using Unity.Strategy;

namespace GarraLia.RemotingSharedLib.Unity
{
    public class SimpleEventBrokerExtension : UnityContainerExtension, ISimpleEventBrokerConfiguration
    {
        private readonly EventBroker broker = new EventBroker();

        public EventBroker Broker
        {
            get { return broker; }
        }

        protected override void Initialize()
        {
            Context.Container.RegisterInstance(broker, new ExternallyControlledLifetimeManager());

            Context.Strategies.AddNew<EventBrokerReflectionStrategy>(UnityBuildStage.PreCreation);
            Context.Strategies.AddNew<EventBrokerWireupStrategy>(UnityBuildStage.Initialization);
        }
    }
}
