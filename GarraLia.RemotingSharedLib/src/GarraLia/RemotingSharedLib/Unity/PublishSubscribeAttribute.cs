/*
 * Base attribute holding the event name shared by PublishesAttribute and SubscribesToAttribute.
 */
using System;

namespace GarraLia.RemotingSharedLib.Unity
{
    public abstract class PublishSubscribeAttribute : Attribute
    {
        protected PublishSubscribeAttribute(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; set; }
    }
}
