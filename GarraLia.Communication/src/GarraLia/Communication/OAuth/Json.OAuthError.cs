/*
 * Deserializes an OAuth error body: the "error" field maps onto the OAuthError enum by name, and
 * ToString returns only the description text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarraLia.Communication.OAuth
{
	public class OAuthErrorResponse
	{
		[JsonProperty("error")]
		[JsonConverter(typeof(StringEnumConverter))]
		public OAuthError Error { get; set; }

		[JsonProperty("error_description")]
		public string Description { get; set; }

		public override string ToString()
		{
			return Description;
		}
	}
}
