/*
 * Describes an offline demand as JSON: the demand's id and the ids of its savesets.
 */
using System.Runtime.Serialization;
using News = Newtonsoft.Json;

namespace GarroTia.Communication.Protocols
{
    /// <summary>
    /// When a class is marked DataContract, Json.NET serializes only members that are marked
    /// explicitly, so each property needs its JsonProperty attribute to be written or read.
    /// </summary>
    [DataContract]
    internal class OfflineDemand
    {
        [News.JsonProperty(PropertyName = "demandId")]
        public long DemandId { get; set; }

        [News.JsonProperty(PropertyName = "savesetIds")]
        public System.Collections.Generic.List<long> SaveSetIds { get; set; }
    }
}
