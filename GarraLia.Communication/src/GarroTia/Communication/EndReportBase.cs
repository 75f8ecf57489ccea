/*
 * Maps a finished report's id, action list, client finish time and integer result type to the JSON
 * keys named in each JsonProperty attribute.
 */
using System;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarroTia.Communication
{
    public class EndReportBase
    {
        [JsonProperty("reportUid")]
        public string UID { get; set; }

        [JsonProperty("reportActions")]
        public ReportActionType[] actions { get; set; }

        [JsonProperty("clientFinishDate")]
        public DateTime clientFinishDate { get; set; }

        [JsonProperty("reportResultType")]
        public int result { get; set; }
    }
}
