using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarraLia.Communication
{
    public class BeginReport : ReportBase
    {
        /// <summary>
        /// StringEnumConverter writes enum names, not numbers; renaming an enum member changes the
        /// JSON.
        /// </summary>
        [JsonProperty("reportMethod")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RemotingSharedLib.Business.ReportMethod Method { get; set; }

        [JsonProperty("reportType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RemotingSharedLib.Business.Communication.ReportType Type { get; set; }


        [JsonProperty("scheduleFrequency")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RemotingSharedLib.Business.TaskFrequency? ScheduleFrequency { get; set; }

        [JsonProperty("cronSchedule")]
        public string CronSchedule { get; set; }

    }
}
