/*
 * Per-type record of the events a built type publishes and the methods that subscribe, filled by
 * EventBrokerReflectionStrategy. Both lists keep insertion order and duplicates, and the
 * properties return the lists themselves rather than copies.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Practices.ObjectBuilder2;

namespace GarroTia.RemotingSharedLib.Unity
{
    public class EventBrokerInfoPolicy : IEventBrokerInfoPolicy
    {
        readonly List<PublicationInfo> publications = new List<PublicationInfo>();

        readonly List<SubscriptionInfo> subscriptions = new List<SubscriptionInfo>();

        #region IEventBrokerInfoPolicy Members

        public IEnumerable<PublicationInfo> Publications
        {
            get { return publications; }
        }

        public IEnumerable<SubscriptionInfo> Subscriptions
        {
            get { return subscriptions; }
        }

        public void AddPublication(string publishedEventName, string eventName)
        {
            publications.Add(new PublicationInfo(publishedEventName, eventName));
        }

        public void AddSubscription(string publishedEventName, MethodInfo subscriber)
        {
            subscriptions.Add(new SubscriptionInfo(publishedEventName, subscriber));
        }

        #endregion
    }
}
