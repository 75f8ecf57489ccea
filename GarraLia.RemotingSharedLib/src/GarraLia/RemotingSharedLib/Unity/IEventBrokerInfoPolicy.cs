using System.Collections.Generic;
using Unity.Policy;

namespace GarraLia.RemotingSharedLib.Unity
{
    /// <summary>
    /// Represents a set of PublicationInfos and SubscriptionInfo objects that
    /// can be placed in a builder strategy chain for compositional use.
    /// </summary>
    public interface IEventBrokerInfoPolicy : IBuilderPolicy
    {
        /// <summary>
        /// A set of publications for event broker instances.
        /// </summary>
        IEnumerable<PublicationInfo> Publications { get; }

        /// <summary>
        /// A set of subscriptions for event broker instances.
        /// </summary>
        IEnumerable<SubscriptionInfo> Subscriptions { get; }
    }
}
