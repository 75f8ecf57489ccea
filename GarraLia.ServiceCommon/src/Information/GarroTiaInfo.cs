/*
 * Holds directory paths, a login, proxy settings and a computer id as one flat JSON object, with
 * Newtonsoft.Json mapping each property to the lowercase key in its attribute.
 */
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.Information
{
    public class GarroTiaInfo
    {
        [JsonProperty(PropertyName = "installdir")]
        public string InstallDir { get; set; }

        [JsonProperty(PropertyName = "workspace")]
        public string Workspace { get; set; }

        [JsonProperty(PropertyName = "login")]
        public string Login { get; set; }

        [JsonProperty(PropertyName = "tempfolder")]
        public string TempFolder { get; set; }

        [JsonProperty(PropertyName = "proxydomain")]
        public string ProxyDomain { get; set; }

        [JsonProperty(PropertyName = "proxyhostname")]
        public string ProxyHostname { get; set; }

        /// <summary>
        /// The port is carried as text, so nothing here checks that it is numeric.
        /// </summary>
        [JsonProperty(PropertyName = "proxytcpport")]
        public string ProxyTCPPort { get; set; }

        /// <summary>
        /// A JSON object without this key leaves it false.
        /// </summary>
        [JsonProperty(PropertyName = "useproxy")]
        public bool UseProxy { get; set; }

        [JsonProperty(PropertyName = "computerid")]
        public string ComputerId { get; set; }
    }
}
