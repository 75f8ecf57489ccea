using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarraLia.RemotingSharedLib.Business;
using System;

namespace GarraLia.ServiceCommon.DTO
{
    /// <summary>
    /// Schedule info for CS action.
    /// </summary>
    public class ScheduleInfo
    {
        /// <summary>
        /// Gets or sets the UID of the SaveSet.
        /// </summary>
        [JsonProperty("uid")]
        public Guid TaskId { get; set; }

        /// <summary>
        /// Gets or sets the frequency of the backup.
        /// </summary>
        [JsonProperty("frequency")]
        [JsonConverter(typeof(StringEnumConverter))]
        public TaskFrequency? Frequency { get; set; }

        /// <summary>
        /// Gets or sets the retention units.
        /// </summary>
        [JsonProperty("retentionUnit")]
        public int RetentionUnits { get; set; }

        /// <summary>
        /// Gets or sets the definition to CRON syntax specifying on what times this schedule will trigger.
        /// </summary> 
        [JsonProperty("cronSchedule")]
        public string CronSchedule { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the backup optimize storage space or not.
        /// </summary> 
        [JsonProperty("optimiseStorageSpace")]
        public bool OptimiseStorageSpace { get; set; }
    }
}
