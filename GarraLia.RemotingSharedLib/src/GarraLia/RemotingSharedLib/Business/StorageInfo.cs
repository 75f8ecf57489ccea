/*
 * Maps the lower-case storageused and filecount JSON keys to the storage used and the backup file
 * count.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class StorageInfo
    {
        #region JSON read-only properties

        [JsonProperty("storageused")]
        public Int64 StorageUsed { get;  set; }

        [JsonProperty("filecount")]
        public Int64 BackupFileCount { get;  set; }
        #endregion
    }
}
