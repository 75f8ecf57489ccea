/*
 * Holds an antivirus product's name, vendor and version, which Newtonsoft.Json writes and reads
 * under the lowercase keys set on each property.
 */
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.Information
{
    public class AntivirusInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "companyname")]
        public string CompanyName { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
    }
}
