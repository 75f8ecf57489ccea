using GarroTia.RemotingSharedLib.Business.Preferences;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace GarroTia.Business.Preferences
{
    /// <summary>
    /// This class is used to import and export a configuration
    /// </summary>
    [SerializableAttribute]
    public class ImportExportConfiguration
    {
        /// <summary>
        /// Encoder / decoder for the file
        /// </summary>
        private static readonly EncryptionManager CryptoManager =  new EncryptionManager("<ENCRYPTION_KEY>", "<ENCRYPTION_IV>", false);

        /// <summary>
        /// Configurations
        /// </summary>
        [JsonProperty(PropertyName = "Configurations")]
        public Configuration Configurations
        {
            get;
            set;
        }

        /// <summary>
        /// Preferences
        /// </summary>
        [JsonProperty(PropertyName = "LocalApplicationPreferences")]
        public LocalApplicationPref LocalApplicationPreferences
        {
            get;
            set;
        }

        /// <summary>
        /// boolean indicating configurations must be imported
        /// </summary>
        public bool ImportConfig { get; set; }

        /// <summary>
        /// Save the configuration 
        /// </summary>
        /// <param name="filePath">path for the file where the configuration is saved</param>
        public void Save(string filePath)
        {
            // Configuration and local preferences are written as one JSON document through an
            // encrypting stream. File.Create overwrites any existing file.
            using (FileStream fileStream = File.Create(filePath))
            {
                // The cipher stream has to be disposed before the file stream so the final block
                // is written; the nested usings guarantee that order.
                using (var configStream = CryptoManager.GetCipherStream(fileStream, true, true))
                {
                    // Null members are left out, so loading the file leaves those members at their
                    // constructor defaults.
                    var json = JsonConvert.SerializeObject(this, 
                        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    byte[] jsonBytes = Encoding.UTF8.GetBytes(json);
                    configStream.Write(jsonBytes, 0, jsonBytes.Length);
                }
            }
        }

        /// <summary>
        /// Load the configuration from a stream
        /// </summary>
        /// <param name="stream">stream from which the configuration is loaded</param>
        /// <returns>the deserialized ImportExportConfiguration</returns>
        public static ImportExportConfiguration Load(Stream stream)
        {
            // Reads the whole decrypted stream in a single Read call. This depends on the cipher
            // stream reporting Length and filling the buffer in one call.
            using (Stream cipher = CryptoManager.GetCipherStream(stream, false, false))
            {
                var xmlBytes = new byte[cipher.Length];
                cipher.Read(xmlBytes, 0, (int)cipher.Length);
                // The text is JSON, though the buffer is named xmlBytes.
                return JsonConvert.DeserializeObject<ImportExportConfiguration>(Encoding.UTF8.GetString(xmlBytes));
            }
        }
    }
}
