/*
 * Before an object is built, scans its type once by reflection and caches an EventBrokerInfoPolicy
 * under its build key. Public events marked with PublishesAttribute become publications pairing
 * the broker event name with the CLR event name. Public methods marked with SubscribesToAttribute
 * become subscriptions. Later builds of the same key find the cached policy and skip the scan.
 */
using System;
using System.Reflection;
using Microsoft.Practices.ObjectBuilder2;

namespace GarroTia.RemotingSharedLib.Unity
{
    public class EventBrokerReflectionStrategy : BuilderStrategy
    {
        #region Overrides of BuilderStrategy

        public override void PreBuildUp(IBuilderContext context)
        {
            if (context.Policies.Get<IEventBrokerInfoPolicy>(context.BuildKey) == null)
            {
                var policy = new EventBrokerInfoPolicy();
                // The policy is stored before it is filled, but it is the same object that is then
                // filled in place, so the cached entry ends up complete.
                context.Policies.Set<IEventBrokerInfoPolicy>(policy, context.BuildKey);

                AddPublicationsToPolicy(context.BuildKey, policy);
                AddSubscriptionsToPolicy(context.BuildKey, policy);
            }
        }

        #endregion

        void AddPublicationsToPolicy(NamedTypeBuildKey buildKey, EventBrokerInfoPolicy policy)
        {
            foreach (EventInfo eventInfo in buildKey.Type.GetEvents())
            {
                PublishesAttribute[] attributes = (PublishesAttribute[]) eventInfo.GetCustomAttributes(typeof (PublishesAttribute), true);
                if (attributes.Length > 0)
                {
                    // When more than one attribute is returned, only the first one's event name is
                    // used.
                    policy.AddPublication(attributes[0].EventName, eventInfo.Name);
                }
            }
        }

        void AddSubscriptionsToPolicy(NamedTypeBuildKey buildKey, EventBrokerInfoPolicy policy)
        {
            foreach (MethodInfo methodInfo in buildKey.Type.GetMethods())
            {
                SubscribesToAttribute[] attributes = (SubscribesToAttribute[]) methodInfo.GetCustomAttributes(typeof (SubscribesToAttribute), true);
                if (attributes.Length > 0)
                {
                    policy.AddSubscription(attributes[0].EventName, methodInfo);
                }
            }
        }
    }
}
