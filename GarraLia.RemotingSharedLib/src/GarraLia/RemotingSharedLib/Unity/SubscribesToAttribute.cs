/*
 * Marks a method as handling a named event; several allowed per method, not inherited by
 * overrides.
 */
using System;

namespace GarraLia.RemotingSharedLib.Unity
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = false)]
    public class SubscribesToAttribute : PublishSubscribeAttribute
    {
        public SubscribesToAttribute(string eventName)
            : base(eventName)
        {
        }
    }
}
