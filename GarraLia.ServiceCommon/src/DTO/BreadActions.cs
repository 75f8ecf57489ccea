/*
 * Data carriers serialized with Newtonsoft.Json. BreadAction describes one action record for an
 * account, with its type, state and parameters. RunBackupAction names the saveset to back up and
 * the task that runs it.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace GarraLia.ServiceCommon.DTO
{
    [Serializable]
    public class BreadAction
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Nullable, so a missing or null lastModificationDate stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("lastModificationDate")]
        public DateTime? ModificationDate { get; set; }

        [JsonProperty("accountId")]
        public long AccountId { get; set; }

        /// <summary>
        /// StringEnumConverter writes the member name instead of its number, so renaming a
        /// BreadActionType member changes the JSON.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BreadActionType Action { get; set; }

        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BreadActionState State { get; set; }

        [JsonProperty("adbVersion")]
        public string Version { get; set; }

        /// <summary>
        /// Raw JSON text kept as a plain string and not parsed here.
        /// </summary>
        [JsonProperty("jsonParam")]
        public string JsonParams { get; set; }
    }

    [Serializable]
    public class RunBackupAction
    {
        [JsonProperty("savesetId")]
        public long Id { get; set; }

        /// <summary>
        /// Newtonsoft.Json runs this initializer before it sets properties, so JSON without taskId
        /// keeps SharedConstants.ManualTaskId.
        /// </summary>
        [JsonProperty("taskId")]
        public Guid TaskId { get; set; } = SharedConstants.ManualTaskId;
    }
}
