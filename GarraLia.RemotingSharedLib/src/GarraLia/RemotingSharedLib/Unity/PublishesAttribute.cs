/*
 * Marks an event as publishing under a given event name; one per event, inherited by subclasses.
 */
using System;

namespace GarraLia.RemotingSharedLib.Unity
{
    [AttributeUsage(AttributeTargets.Event, Inherited = true)]
    public class PublishesAttribute : PublishSubscribeAttribute
    {
        public PublishesAttribute(string publishedEventName) : base(publishedEventName)
        {
        }
    }
}
