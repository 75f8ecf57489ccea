/*
 * Publication record pairing a broker event name with the CLR event publishing it.
 */
namespace GarroTia.RemotingSharedLib.Unity
{
	public struct PublicationInfo {
		public string EventName;
		public string PublishedEventName;

		public PublicationInfo(string publishedEventName, string eventName) {
			PublishedEventName = publishedEventName;
			EventName = eventName;
		}
	}
}
