/*
 * Wires an existing object into the shared EventBroker when its build key has an event-broker
 * policy. It registers the object as the publisher of each recorded event and as a subscriber
 * through each recorded method. A thread-static flag turns this wiring off while the broker itself
 * is being built, so resolving the broker cannot recurse into another broker lookup.
 */
using System;
using global::Unity.Builder;
using global::Unity.Builder.Strategy;
using global::Unity.Exceptions;
using global::Unity.Policy;

namespace GarraLia.RemotingSharedLib.Unity
{
    public class EventBrokerWireupStrategy : BuilderStrategy
    {
        /// <summary>
        /// The flag is kept per thread so that concurrent builds on other threads are not skipped.
        /// Any object built up on this thread while the flag is set is left unwired.
        /// </summary>
        [ThreadStatic]
        private static bool _innerCall;

        public override void PreBuildUp(IBuilderContext context)
        {
            if (context.Existing != null)
            {
                var info = context.Policies.Get<IEventBrokerInfoPolicy>(context.BuildKey);

                if (info != null)
                {
                    if (_innerCall == false)
                    {
                        _innerCall = true;

                        EventBroker broker;
                        try
                        {
                            broker = GetBroker(context);
                        }
                        finally
                        {
                            // The flag is cleared in finally, so a failed broker build does not
                            // leave wiring switched off for later builds on this thread.
                            _innerCall = false;
                        }

                        foreach (var publication in info.Publications)
                        {
                            broker.RegisterPublisher(publication.PublishedEventName, context.Existing, publication.EventName);
                        }

                        foreach (var subscription in info.Subscriptions)
                        {
                            // CreateDelegate binds the method to the built object and throws
                            // ArgumentException if the method's signature does not match
                            // EventHandler.
                            broker.RegisterSubscriber(subscription.PublishedEventName,
                                (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), context.Existing,
                                    subscription.Subscriber));
                        }
                    }
                }
            }
        }

        private EventBroker GetBroker(IBuilderContext context)
        {
            var broker = context.NewBuildUp<EventBroker>();

            if (broker == null)
            {
                throw new InvalidOperationException("No event broker available");
            }

            return broker;
        }
    }
}
