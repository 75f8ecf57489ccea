/*
 * Maps the snapshotId and saveSetSizeUncompressed JSON keys to a snapshot id and the save set's
 * uncompressed size.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business
{
    public class SnapshotCreationInfo
    {
        #region JSON read-only properties

        [JsonProperty("snapshotId")]
        public Int64 Id { get; set; }

        [JsonProperty("saveSetSizeUncompressed")]
        public Int64 SaveSetUncompressedSize { get; set; }
        #endregion
    }
}
