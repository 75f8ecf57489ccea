/*
 * Holds a browser's name and version, serialized by Newtonsoft.Json under the keys "name" and
 * "version".
 */
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.Information
{
    public class BrowserInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
