/*
 * Holds details for one backup UUID, kept in the UUIDs dictionary of DisconnectedBackupData and
 * saved with it as locally encrypted JSON, so each JSON property name must stay unchanged for
 * earlier files to load.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarraLia.RemotingSharedLib.Business.Communication;
using System;

namespace GarraLia.ServiceCommon.DTO
{
    [Serializable]
    public class UuidData
    {
        [JsonProperty("BeginTime")]
        public DateTime BeginTime { get; set; }

        [JsonProperty("TaskId")]
        public Guid TaskId { get; set; }

        /// <summary>
        /// StringEnumConverter writes the enum member's name rather than its number, so renaming a
        /// ReportType member stops saved files from reading back.
        /// </summary>
        [JsonProperty("ReportType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReportType ReportType { get; set; }

        [JsonProperty("Uuid")]
        public string Uuid { get; set; }

        [JsonProperty("HasErrorReport")]
        public bool HasErrorReport { get; set; }

        [JsonProperty("HasRestoreReport")]
        public bool HasRestoreReport { get; set; }

        [JsonProperty("HasSnapshot")]
        public bool HasSnapshot { get; set; }
    }
}
