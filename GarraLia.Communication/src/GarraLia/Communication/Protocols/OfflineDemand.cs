using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;
#pragma warning disable 1591

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// Used from WS-Breads and should not be changed, even if it is inconsitent with the naming convention
    /// </summary>
    [DataContract]
    class OfflineDemand
    {
        /// <summary>
        /// The server reads these exact JSON names, "savesetIds" spelling included.
        /// </summary>
        [JsonProperty(PropertyName = "demandId")]
        public long DemandId { get; set; }
        [JsonProperty(PropertyName = "savesetIds")]
        public List<long> SaveSetIds { get; set; }
    }
}
