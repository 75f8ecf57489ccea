/*
 * Carries per-file-type counters under "filesTypeCounter"; a new instance starts with an empty
 * list, not null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.DTO
{
    public class AnalyzeInfo
    {
        [JsonProperty(PropertyName = "filesTypeCounter")]
        public List<FileTypeCounter> FilesTypeCounter;

        public AnalyzeInfo()
        {
            FilesTypeCounter = new List<FileTypeCounter>();
        }
    }
}
