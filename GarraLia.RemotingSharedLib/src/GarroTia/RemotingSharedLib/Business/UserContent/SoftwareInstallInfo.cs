/*
 * Describes one install or update of the software for JSON transfer: operation, result and method
 * as enum names, the versions moved from and to, and the edition.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public class SoftwareInstallInfo
    {
        /// <summary>
        /// Excluded from JSON, so it is only set and read locally.
        /// </summary>
        [JsonIgnore]
        public int ComputerId { get; set; }

        [JsonProperty("operation")]
        [JsonConverter(typeof (StringEnumConverter))]
        public SoftwareInstallOperation Operation { get; set; }

        [JsonProperty("result")]
        [JsonConverter(typeof (StringEnumConverter))]
        public SoftwareInstallState Result { get; set; }

        [JsonProperty("method")]
        [JsonConverter(typeof (StringEnumConverter))]
        public SoftwareInstallMethod Method { get; set; }

        [JsonProperty("versionFrom")]
        public string VersionFrom { get; set; }

        [JsonProperty("versionTo")]
        public string VersionTo { get; set; }

        /// <summary>
        /// Written as "code" in JSON.
        /// </summary>
        [JsonProperty("code")]
        public string SoftwareEdition { get; set; }
    }
}
