/*
 * Holds VMware hypervisor connection settings and round-trips them through Json.NET: ToString
 * writes the JSON and Create reads it back, with keys equal to the property names.
 */
using Newtonsoft.Json;
using System;

namespace GarraLia.RemotingSharedLib.Business.CustomApplications
{
    [Serializable]
    public class VMwareHypervisorItem
    {
        [JsonProperty(PropertyName = "User")]
        public string User { get; set; }
        [JsonProperty(PropertyName = "Password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "Server")]
        public string Server { get; set; }
        [JsonProperty(PropertyName = "Port")]
        public Int32 Port { get; set; }
        [JsonProperty(PropertyName = "NfcHostPort")]
        public Int32 NfcHostPort { get; set; }

        public override string ToString()
        {
            var output = JsonConvert.SerializeObject(this);
            return output;
        }        

        /// <summary>
        /// Keys missing from the JSON leave defaults, so an absent Port or NfcHostPort comes back
        /// as 0 and absent strings come back as null.
        /// </summary>
        public static VMwareHypervisorItem Create(string json)
        {
            var output = JsonConvert.DeserializeObject<VMwareHypervisorItem>(json);            
            return output;
        }
    }
}
