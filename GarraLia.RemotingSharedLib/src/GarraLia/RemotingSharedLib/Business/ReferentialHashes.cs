/*
 * Pairs a block hash and a sequence hash as byte arrays for JSON; Json.NET writes each byte array
 * as a base64 string.
 */
using System;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class ReferentialHashes
    {
        #region JSON read-only properties

        [JsonProperty("blockHash")]
        public Byte[] BlockHash { get; set; }

        [JsonProperty("sequenceHash")]
        public Byte[] SequenceHash { get; set; }

        #endregion
    }
}
