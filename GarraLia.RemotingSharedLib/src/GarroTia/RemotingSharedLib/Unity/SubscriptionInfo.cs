using System.Reflection;

namespace GarroTia.RemotingSharedLib.Unity
{
	/// <summary>
	/// Pairs a broker event name with the method to invoke when it is raised.
	/// </summary>
	public struct SubscriptionInfo
	{
		public string PublishedEventName;
		public MethodInfo Subscriber;

		public SubscriptionInfo(string publishedEventName, MethodInfo subscriber) {
			PublishedEventName = publishedEventName;
			Subscriber = subscriber;
		}
	}
}
