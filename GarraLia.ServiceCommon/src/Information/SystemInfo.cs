/*
 * Combines the collected system details into one object serialized with lowercase JSON keys: OS
 * info, the GarroTiaInfo block, antivirus products, browsers, local disks and network info.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.Information
{
	public class SystemInfo
	{
		[JsonProperty(PropertyName = "operatingsystem")]
		public OSInfo OsInfo { get; set; }

        [JsonProperty(PropertyName = "garrotiainfo")]
        public GarroTiaInfo GarroTiaInfo { get; set; }

        /// <summary>
        /// XmlArrayItem names each list element when XmlSerializer is used; Newtonsoft ignores it
        /// and uses the JsonProperty name.
        /// </summary>
        [JsonProperty(PropertyName = "antivirus")]
		[XmlArrayItem(ElementName = "antivirusinfo")]
		public List<AntivirusInfo> Antivirus { get; set; }

		[JsonProperty(PropertyName = "browsers")]
		[XmlArrayItem(ElementName = "browser")]
		public List<BrowserInfo> Browsers { get; set; }

		[JsonProperty(PropertyName = "localdisks")]
		[XmlArrayItem(ElementName = "localdiskinfo")]
		public List<LocalDiskInfo> LocalDisks { get; set; }

		[JsonProperty(PropertyName = "networkinfo")]
		public NetworkInfo NetworkInfo { get; set; }
	}
}
