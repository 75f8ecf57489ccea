/*
 * Attribute base carrying the broker event name given to its constructor.
 */
using System;

namespace GarroTia.RemotingSharedLib.Unity
{
	public abstract class PublishSubscribeAttribute : Attribute
	{
		protected PublishSubscribeAttribute(string eventName) {
			EventName = eventName;
		}

		public string EventName { get; set; }
	}
}
