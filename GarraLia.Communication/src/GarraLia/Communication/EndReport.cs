using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using Newtonsoft.Json;

namespace GarraLia.Communication
{
    public class EndReport : ReportBase
    {
        [JsonProperty("reportActions")]
        public ReportActionType[] Actions { get; set; }

        /// <summary>
        /// Plain int; SendSnapshot casts the result enum to it.
        /// </summary>
        [JsonProperty("reportResultType")]
        public int Result { get; set; }
    }

    public class EndBackupReport : EndReport
    {
        /// <summary>
        /// Newtonsoft writes byte arrays as base64 strings.
        /// </summary>
        [JsonProperty("snapshotHashRaw")]
        public byte[] SnapshotHashRaw { get; set; }

        [JsonProperty("blockHashRef")]
        public byte[] BlockHashRef { get; set; }

        [JsonProperty("sequenceHashRef")]
        public byte[] SequenceHashRef { get; set; }

        [JsonProperty("snapshotFilesSize")]
        public long SnapshotFilesSize { get; set; }

        [JsonProperty("snapshotFilesCount")]
        public long SnapshotFilesCount { get; set; }

        [JsonProperty("snapshotFilesSendSize")]
        public long SnapshotFilesSendSize { get; set; }

        [JsonProperty("snapshotDbVersion")]
        public long SnapshotDbVersion { get; set; }

        [JsonProperty("deleteFilesSize")]
        public long DeleteFilesSize { get; set; }


    }
}
