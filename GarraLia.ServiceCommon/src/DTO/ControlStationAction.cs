using Newtonsoft.Json;
using System;

namespace GarraLia.ServiceCommon.DTO
{
    /// <summary>
    /// Action du control station.
    /// </summary>
    [Serializable]
    public class ControlStationAction
    {
        /// <summary>
        /// Id de l'action.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        /// <summary>
        /// Date de création de l'action au format timestamp.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Date de la derniere modification de l'action par le client au format timestamp.
        /// </summary>
        [JsonProperty("lastModificationDate")]
        public DateTime? ModificationDate { get; set; }

        /// <summary>
        /// Id du compte ayant émis l'action.
        /// </summary>
        [JsonProperty("accountId")]
        public long AccountId { get; set; }

        /// <summary>
        /// Type de l'action demandee par le client.
        /// </summary>
        [JsonProperty("type")]
        public string Action { get; set; }

        /// <summary>
        /// État courant de l'action.
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }

        /// <summary>
        /// Version de l'adb.
        /// </summary>
        [JsonProperty("adbVersion")]
        public string Version { get; set; }

        /// <summary>
        /// Les paramètres de l'action.
        /// </summary>
        [JsonProperty("jsonParam")]
        public string JsonParams { get; set; }
    }
}
