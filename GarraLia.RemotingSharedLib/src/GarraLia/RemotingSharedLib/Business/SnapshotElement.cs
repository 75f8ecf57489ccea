/*
 * Describes one snapshot in JSON: its id, date, hash, scheduled task id, UUID, disconnected flag,
 * size and file count. Time is derived from CreationDate and is kept out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class SnapshotElement
    {
        #region JSON read-only properties

        [JsonProperty("snapshotId")]
        public Int64 Id { get; set; }

        [JsonProperty("snapshotDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("hash")]
        public Byte[] Hash { get; set; }

        [JsonProperty("scheduledBackupUID")]
        public Guid TaskId { get; set; }

        [JsonProperty("UUID")]
        public String UUID { get; set; }

        [JsonProperty("IsDisconnected")]
        public Boolean IsDisconnected { get; set; }

        [JsonProperty("snapshotSize")]
        public Int64 Size { get; set; }

        [JsonProperty("snapshotFilesCount")]
        public Int64 FileCount { get; set; }
        #endregion

        #region Fields

        /// <summary>
        /// Only the time-of-day part of CreationDate, so a snapshot taken at 14:30 gives 14:30:00;
        /// JsonIgnore stops it from being written because it holds no data of its own.
        /// </summary>
        [JsonIgnore]
        public TimeSpan Time => CreationDate.TimeOfDay;

        #endregion
    }
}
