using Unity.Extension;

namespace GarraLia.RemotingSharedLib.Unity
{
    /// <summary>
    /// Representation of the configurator interface to enable external code to
    /// add event informations to an event broker extension.
    /// </summary>
    public interface ISimpleEventBrokerConfiguration : IUnityContainerExtensionConfigurator
    {
        /// <summary>
        /// The event broker instance being extended.
        /// </summary>
        EventBroker Broker { get; }
    }
}
