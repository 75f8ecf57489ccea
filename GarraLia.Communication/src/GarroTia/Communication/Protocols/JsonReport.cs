/*
 * Defines the JSON shape of a report record for Newtonsoft.Json, mapping each property to a
 * camel-case wire name. The DataContract attribute makes serialization opt-in, and every property
 * here is still included because each one carries JsonProperty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SaveSetContent = GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;

namespace GarroTia.Communication.Protocols
{
    [DataContract]
    class JsonReport
    {
        [JsonProperty(PropertyName = "reportClientStartDate")]
        public DateTime StartDateUtc { get; set; }
        /// <summary>
        /// This is nullable, so a report can be serialized with no finish date.
        /// </summary>
        [JsonProperty(PropertyName = "reportClientFinishDate")]
        public DateTime? FinishDateUtc { get; set; }
        [JsonProperty(PropertyName = "reportUid")]
        public string ReportId { get; set; }
        /// <summary>
        /// Written as the enum member name rather than its number, as are reportType and
        /// scheduleFrequency.
        /// </summary>
        [JsonProperty(PropertyName = "reportMethod"), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReportMethod Method { get; set; }
        [JsonProperty(PropertyName = "reportType"), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ReportType Type { get; set; }
        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }
        [JsonProperty(PropertyName = "softwareCode")]
        public string SoftwareCode { get; set; }
        [JsonProperty(PropertyName = "reportActions")]
        public List<SaveSetContent.ReportActionType> ReportActions { get; set; }
        /// <summary>
        /// No converter is set here, unlike the three enum properties that are written as names.
        /// </summary>
        [JsonProperty(PropertyName = "reportResultType")]
        public ReportResult ReportResultType { get; set; }
        [JsonProperty(PropertyName = "scheduleUid")]
        public string ScheduleId { get; set; }
        [JsonProperty(PropertyName = "scheduleCron")]
        public string ScheduleCron { get; set; }
        [JsonProperty(PropertyName = "scheduleFrequency"), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TaskFrequency ScheduleFrequency { get; set; }
    }
}
