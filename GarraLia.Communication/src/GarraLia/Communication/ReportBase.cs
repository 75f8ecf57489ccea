using System;
using Newtonsoft.Json;

namespace GarraLia.Communication
{
    public class ReportBase
    {
        [JsonProperty("reportUid")]
        public string UID { get; set; }

        [JsonProperty("clientDate")]
        public DateTime ClientDate { get; set; }
    }
}
