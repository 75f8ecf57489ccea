/*
 * Reflects over the type being built once per build key. It stores an EventBrokerInfoPolicy in the
 * container's policies that records which public events carry PublishesAttribute and which public
 * methods carry SubscribesToAttribute. PreBuildUp looks for an existing policy first, so later
 * builds of the same key reuse the recorded metadata. EventBrokerWireupStrategy reads that policy
 * back to register the built object with the broker.
 */
using System;
using System.Reflection;
using global::Unity.Builder;
using global::Unity.Builder.Strategy;
using global::Unity.Exceptions;
using global::Unity.Policy;

namespace GarraLia.RemotingSharedLib.Unity
{
    public class EventBrokerReflectionStrategy : BuilderStrategy
    {
        public override void PreBuildUp(IBuilderContext context)
        {
            // The null check makes the reflection run only on the first build of a given type and
            // name.
            if(context.Policies.Get<IEventBrokerInfoPolicy>(context.BuildKey) == null)
            {
                var policy = new EventBrokerInfoPolicy();

                // The policy is stored before it is filled, and the object is shared, so the
                // entries added below are visible through the stored policy.
                context.Policies.Set<IEventBrokerInfoPolicy>(policy, context.BuildKey);

                AddPublicationsToPolicy(context.BuildKey, policy);
                AddSubscriptionsToPolicy(context.BuildKey, policy);
            }
        }

        private void AddPublicationsToPolicy(NamedTypeBuildKey buildKey, EventBrokerInfoPolicy policy)
        {
            foreach (var eventInfo in buildKey.Type.GetEvents())
            {
                var onAttributes = (PublishesAttribute[])eventInfo.GetCustomAttributes(
                    typeof(PublishesAttribute), true);

                // Only the first attribute is used. Attributes on base declarations count because
                // GetCustomAttributes is called with inherit set to true.
                if (onAttributes.Length > 0)
                {
                    policy.AddPublication(onAttributes[0].EventName, eventInfo.Name);
                }
            }
        }

        private void AddSubscriptionsToPolicy(NamedTypeBuildKey buildKey, EventBrokerInfoPolicy policy)
        {
            // GetMethods without binding flags returns public instance and static methods,
            // inherited ones included, so non-public methods are never scanned.
            foreach (var methodInfo in buildKey.Type.GetMethods())
            {
                var onAttributes = (SubscribesToAttribute[])methodInfo.GetCustomAttributes(
                    typeof(SubscribesToAttribute), true);

                if (onAttributes.Length > 0)
                {
                    policy.AddSubscription(onAttributes[0].EventName, methodInfo);
                }
            }
        }
    }

    public struct SubscriptionInfo
    {
        public string PublishedEventName;
        public MethodInfo Subscriber;

        public SubscriptionInfo(string publishedEventName, MethodInfo subscriber)
        {
            PublishedEventName = publishedEventName;
            Subscriber = subscriber;
        }
    }
}
