/*
 * Records one software install operation with its result, method, version change and edition,
 * shaped for JSON output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarraLia.RemotingSharedLib.Business;
using System;

namespace GarraLia.ServiceCommon.Information
{
    [Serializable]
    public class SoftwareInstallInfo
    {
        /// <summary>
        /// Kept on the object but never written to JSON.
        /// </summary>
        [JsonIgnore]
        public int ComputerId { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum member's name instead of its number, as it also does
        /// for Result and Method.
        /// </summary>
        [JsonProperty("operation")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SoftwareInstallOperation Operation { get; set; }

        [JsonProperty("result")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SoftwareInstallState Result { get; set; }

        [JsonProperty("method")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SoftwareInstallMethod Method { get; set; }

        [JsonProperty("versionFrom")]
        public string VersionFrom { get; set; }

        [JsonProperty("versionTo")]
        public string VersionTo { get; set; }

        /// <summary>
        /// The edition is written under the key "code", not under its property name.
        /// </summary>
        [JsonProperty("code")]
        public string SoftwareEdition { get; set; }
    }
}
