/*
 * Describes a report for Json.NET, mapping each property to a fixed camelCase wire name. Method,
 * Type and ScheduleFrequency are written as enum names. ReportResultType has no converter
 * attribute of its own, so Json.NET's default writes it as a number. A null FinishDateUtc is
 * written as null unless the serializer settings say otherwise.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// Under DataContract, Json.NET serializes only members that carry an explicit attribute, so a
    /// property added without JsonProperty would be left out of the JSON.
    /// </summary>
    [DataContract]
    class JsonReport
    {
        [JsonProperty(PropertyName = "reportClientStartDate")]
        public DateTime StartDateUtc { get; set; }

        [JsonProperty(PropertyName = "reportClientFinishDate")]
        public DateTime? FinishDateUtc { get; set; }

        [JsonProperty(PropertyName = "reportUid")]
        public string ReportId { get; set; }
        /// <summary>
        /// This attribute applies to Method below; the blank line does not detach it.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]

        [JsonProperty(PropertyName = "reportMethod")]
        public ReportMethod Method { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]

        [JsonProperty(PropertyName = "reportType")]
        public ReportType Type { get; set; }

        [JsonProperty(PropertyName = "version")]
        public string Version { get; set; }

        [JsonProperty(PropertyName = "softwareCode")]
        public string SoftwareCode { get; set; }

        [JsonProperty(PropertyName = "reportActions")]
        public List<ReportActionType> ReportActions { get; set; }

        [JsonProperty(PropertyName = "reportResultType")]
        public ReportResult ReportResultType { get; set; }

        [JsonProperty(PropertyName = "scheduleUid")]
        public string ScheduleId { get; set; }

        [JsonProperty(PropertyName = "scheduleCron")]
        public string ScheduleCron { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]

        [JsonProperty(PropertyName = "scheduleFrequency")]
        public TaskFrequency ScheduleFrequency { get; set; }
    }
}
