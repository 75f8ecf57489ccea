/*
 * Serializable cipher key, its signature, an encryption mode and a version number, written under
 * the same names as XML attributes and as JSON properties.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GarroTia.RemotingSharedLib.Business.UserContent
{
    [Serializable]
    public class Encryption
    {
        #region Serialized properties

        [JsonProperty("cipherKey")]
        [XmlAttribute(AttributeName = "cipherKey")]
        public string CipherKey { get; set; }

        [XmlAttribute(AttributeName = "cipherKeySignature")]
        [JsonProperty("cipherKeySignature")]
        public string CipherKeySignature { get; set; }

        /// <summary>
        /// JSON writes the mode as the enum member name rather than its number.
        /// </summary>
        [JsonProperty("encryptionMode")]
        [JsonConverter(typeof (StringEnumConverter))]
        [XmlAttribute(AttributeName = "encryptionMode")]
        public EncryptionMode EncryptionMode { get; set; }

        #endregion

        [JsonProperty("encryptionVersion")]
        [XmlAttribute(AttributeName = "encryptionVersion")]
        public int EncryptionVersion { get; set; }
    }
}
