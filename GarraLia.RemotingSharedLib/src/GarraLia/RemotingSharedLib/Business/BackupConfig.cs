/*
 * Holds a save set's backup settings in JSON: hashing, compression, block algorithm and length
 * bounds, cipher choices and the frame format version. Each property maps to the key in its
 * JsonProperty attribute, so renaming a C# property leaves the wire format unchanged, while
 * changing a key string breaks matching with the other side.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarraLia.RemotingSharedLib.Business
{
    [Serializable]
    public class BackupConfig
    {
        #region JSON Read-only properties

        [JsonProperty("saveSetId")]
        public Int64 SaveSetId { get; set; }

        [JsonProperty("hashType")]
        public String HashType { get; set; }

        [JsonProperty("compressionAlgo")]
        public String CompressionAlgo { get; set; }

        /// <summary>
        /// StringEnumConverter makes the enum travel as its member name rather than its number, so
        /// renaming a BlockAlgorithm member changes the JSON.
        /// </summary>
        [JsonProperty("blockAlgorithm")]
        [JsonConverter(typeof(StringEnumConverter))]
        public BlockAlgorithm BlockAlgorithm { get; set; }

        [JsonProperty("contentSize")]
        public Int64 ContentSize { get; set; }

        [JsonProperty("maxSequenceFiles")]
        public Int64 MaxSequenceFiles { get; set; }

        [JsonProperty("blockLength")]
        public Int64 BlockLength { get; set; }

        [JsonProperty("blockMin")]
        public Int64 BlockMin { get; set; }

        [JsonProperty("blockMax")]
        public Int64 BlockMax { get; set; }

        [JsonProperty("cipherAlgo")]
        public String CipherAlgo { get; set; }

        [JsonProperty("cipherMode")]
        public String CipherMode { get; set; }

        [JsonProperty("cipherPadding")]
        public String CipherPadding { get; set; }

        [JsonProperty("cipherKeySize")]
        public Int32 CipherKeySize { get; set; }

        [JsonProperty("frameFormatVersion")]
        public Byte FrameFormatVersion { get; set; }

        #endregion
    }
}
