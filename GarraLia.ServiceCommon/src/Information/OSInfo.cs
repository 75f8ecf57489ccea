/*
 * Gathers operating-system, .NET and processor details into one object serialized to JSON under
 * fixed lowercase keys.
 */
using System.Security.Principal;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;

namespace GarraLia.ServiceCommon.Information
{
    public class OSInfo
    {
        /// <summary>
        /// The OperatingSystem object is excluded from JSON; only the named string, enum and count
        /// members below are written.
        /// </summary>
        [JsonIgnore]
        public OperatingSystem OperatingSystem { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "osVersion")]
        public string OSVersion { get; set; }
        [JsonProperty(PropertyName = "dotnetVersion")]
        public string DotnetVersion { get; set; }
        [JsonProperty(PropertyName = "edition")]
        public string Edition { get; set; }
        [JsonProperty(PropertyName = "servicepack")]
        public string ServicePack { get; set; }
        [JsonProperty(PropertyName = "processorbits")]
        public ProcessorArchitecture ProcessorBits { get; set; }
        [JsonProperty(PropertyName = "programbits")]
        public SoftwareArchitecture ProgramBits { get; set; }
        [JsonProperty(PropertyName = "processorcount")]
        public int ProcessorCount { get; set; }
    }
}
