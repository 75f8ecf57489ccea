/*
 * Marks an event as the publisher of the broker event named in the constructor.
 */
using System;

namespace GarroTia.RemotingSharedLib.Unity
{
	[AttributeUsage(AttributeTargets.Event, Inherited = true)]
	public class PublishesAttribute : PublishSubscribeAttribute
	{
		public PublishesAttribute(string publishedEventName) : base(publishedEventName) {}
	}
}
