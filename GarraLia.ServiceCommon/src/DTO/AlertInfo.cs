/*
 * Describes an alert payload for JSON output through Newtonsoft. The report id is always written,
 * while each alert kind is an optional member left out when null, so the output holds only the
 * alerts that were set. HasElements lets a caller tell an empty alert from one worth sending.
 */
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.DTO
{
    public class AlertItem
    {
        [JsonProperty(PropertyName = "pct")]
        public double Percentage;
    }

    public class EmptySelection
    {
        [JsonProperty(PropertyName = "directories")]
        public List<string> Directories;

        public EmptySelection()
        {
            // A new instance holds an empty list, not null.
            Directories = new List<string>();
        }
    }

    public class AlertInfo
    {
        [JsonProperty(PropertyName = "clientReportUniqueId")]
        public string ReportUniqueId;

        /// <summary>
        /// NullValueHandling.Ignore drops unset alert kinds from the JSON; ReportUniqueId has no
        /// such setting and is written even when null.
        /// </summary>
        [JsonProperty(PropertyName = "analyze", NullValueHandling = NullValueHandling.Ignore)]
        public AnalyzeInfo Analyze;

        [JsonProperty(PropertyName = "emptySelection", NullValueHandling = NullValueHandling.Ignore)]
        public EmptySelection EmptySelection;

        [JsonProperty(PropertyName = "retention", NullValueHandling = NullValueHandling.Ignore)]
        public AlertItem Retention;

        [JsonProperty(PropertyName = "storage", NullValueHandling = NullValueHandling.Ignore)]
        public AlertItem Storage;

        [JsonProperty(PropertyName = "hardDiskProblem", NullValueHandling = NullValueHandling.Ignore)]
        public object HardDiskProblem;

        [JsonProperty(PropertyName = "ransomware", NullValueHandling = NullValueHandling.Ignore)]
        public object RansomwareDetected { get; set; }
        
        /// <summary>
        /// Not serialized; true when any of the six alert members is set, e.g. only Storage with
        /// pct 85 gives true, all six null gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasElements => this.Analyze != null || EmptySelection != null || this.Retention != null || this.Storage != null || this.HardDiskProblem != null || RansomwareDetected != null;
    }
}
