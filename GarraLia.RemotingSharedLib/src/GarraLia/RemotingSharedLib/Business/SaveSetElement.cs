/*
 * Describes a save set in JSON: its identity, dates, status, storage type, size and file count,
 * its BackupConfig nested under saveSetConfigDTO, and its type and version. The Name setter cuts
 * off everything from the first '#' onward, so the stored name never holds a '#'. Enums travel as
 * member names through StringEnumConverter.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class SaveSetElement
    {
        #region JSON read-only properties

        private string _name;

        [JsonProperty("name")]
        public String Name
        {
            get => _name;
            set
            {
                // "Docs#3" becomes "Docs", "#x" becomes an empty string, and a name without '#' is
                // kept whole; a null value throws here.
                int separatorInstance = value.IndexOf('#');
                _name = separatorInstance != -1 ? value.Substring(0, separatorInstance) : value;
            }
        }

        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonProperty("closeDate")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SaveSetStatus Status { get; set; }

        [JsonProperty("storageType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SaveSetStorageType StorageType { get; set; }

        [JsonProperty("sizeUncompressed")]
        public Int64 TotalSize { get; set; }

        [JsonProperty("fileCount")]
        public Int64 FileCount { get; set; }

        [JsonProperty("saveSetConfigDTO")]
        public BackupConfig Config { get; set; }

        [JsonProperty("savesetType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SaveSetType SaveSetType { get; set; }

        [JsonProperty("savesetVersion")]
        public String SaveSetVersion { get; set; }

        #endregion

        public override string ToString() => string.Format("Name: {0}, Id: {1}", Name, Id);
    }
}
