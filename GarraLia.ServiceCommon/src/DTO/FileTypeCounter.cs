/*
 * Pairs an integer file type with a long count, serialized by Newtonsoft.Json as fileType and
 * fileCount.
 */
using Newtonsoft.Json;

namespace GarraLia.ServiceCommon.DTO
{
    public struct FileTypeCounter
    {
        [JsonProperty(PropertyName = "fileType")]
        public int FileType;
        [JsonProperty(PropertyName = "fileCount")]
        public long FileCount;
    }
}
