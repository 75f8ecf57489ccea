/*
 * An ObjectBuilder2 builder policy, so Unity can hold it in its policy list. It exposes
 * publication and subscription records.
 */
using Microsoft.Practices.ObjectBuilder2;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Unity
{
    public interface IEventBrokerInfoPolicy : IBuilderPolicy
    {
        IEnumerable<PublicationInfo> Publications
        {
            get;
        }

        IEnumerable<SubscriptionInfo> Subscriptions
        {
            get;
        }
    }
}
