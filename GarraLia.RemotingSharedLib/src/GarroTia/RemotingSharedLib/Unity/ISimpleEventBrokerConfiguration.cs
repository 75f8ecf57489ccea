/*
 * A Unity extension configurator, reached through container.Configure, that exposes an
 * EventBroker.
 */
using Microsoft.Practices.Unity;

namespace GarroTia.RemotingSharedLib.Unity
{
    public interface ISimpleEventBrokerConfiguration : IUnityContainerExtensionConfigurator
    {
        EventBroker Broker { get; }
    }
}
