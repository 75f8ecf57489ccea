/*
 * Records, for one built type, the event metadata found by reflection: publications pair a
 * broker-wide event name with the name of the CLR event that raises it, and subscriptions pair a
 * broker-wide event name with the method to call. Entries are appended in the order they are
 * added. Duplicates are kept. Both lists are exposed only as IEnumerable.
 */
using System.Collections.Generic;
using System.Reflection;
using global::Unity.Policy;

namespace GarraLia.RemotingSharedLib.Unity
{
    public class EventBrokerInfoPolicy : IEventBrokerInfoPolicy, IBuilderPolicy
    {
        private readonly List<PublicationInfo> publications = new List<PublicationInfo>();
        private readonly List<SubscriptionInfo> subscriptions = new List<SubscriptionInfo>();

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
            this.publications.Add(new PublicationInfo(publishedEventName, eventName));
        }

        public void AddSubscription(string publishedEventName, MethodInfo subscriber)
        {
            subscriptions.Add(new SubscriptionInfo(publishedEventName, subscriber));
        }
    }


    /// <summary>
    /// The field order differs from the constructor, which takes the published broker name first
    /// and the CLR event name second.
    /// </summary>
    public struct PublicationInfo
    {
        public string EventName;
        public string PublishedEventName;

        public PublicationInfo(string publishedEventName, string eventName)
        {
            PublishedEventName = publishedEventName;
            EventName = eventName;
        }
    }

}
