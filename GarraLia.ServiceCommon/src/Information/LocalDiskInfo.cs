/*
 * Describes one disk as a JSON object: its name, its free and total byte counts, its drive type,
 * and its volume label and name.
 */
using System.IO;
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.Information
{
    public class LocalDiskInfo
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "availablesize")]
        public long AvailableSize { get; set; }

        [JsonProperty(PropertyName = "totalsize")]
        public long TotalSize { get; set; }

        /// <summary>
        /// Newtonsoft.Json writes this System.IO enum as its number unless a string enum converter
        /// is configured.
        /// </summary>
        [JsonProperty(PropertyName = "drivetype")]
        public DriveType DriveType { get; set; }

        [JsonProperty(PropertyName = "volumeLabel")]
        public string VolumeLabel { get; set; }

        [JsonProperty(PropertyName = "volumeName")]
        public string VolumeName { get; set; }
    }
}
