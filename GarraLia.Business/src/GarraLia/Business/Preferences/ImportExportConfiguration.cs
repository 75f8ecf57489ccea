/*
 * Writes the export object to a file through an encrypting stream and reads it back. Save resolves
 * the file system from Container. It then writes a signature, a version, a key-hash field and the
 * JSON, in that order. GetEncryptionSignature and Load read the same layout back through the same
 * cipher. An ImportExportEncryptionConverter built with the caller's key rewrites password fields
 * on the way out and on the way back in. Load also accepts decrypted content with no signature and
 * treats all of it as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.Business.Preferences
{
    [Serializable]
    public class ImportExportConfiguration
    {
        /// <summary>
        /// Fixed width of the key-hash field. Both readers take exactly this many bytes after the
        /// version, and Save writes this many zero bytes when no key is given.
        /// </summary>
        private const int KeyHashLength = 47;

        // Use unity container here instead of passing an IState, so that the object can be easily wired up from de-serialization
        [JsonIgnore]
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// One static cipher is shared by every instance, so a file written by any instance
        /// decrypts with any other. It wraps the output in Save and the input in both readers.
        /// </summary>
        private static readonly EncryptionManager CryptoManager = new EncryptionManager(
            "CRYPTO_PASS_PLACEHOLDER",
            "CRYPTO_SALT_PLACEHOLDER",
            false);

        [JsonProperty(PropertyName = "Configurations")]
        public Configuration Configurations { get; set; }

        [JsonProperty(PropertyName = "LocalApplicationPreferences")]
        public LocalApplicationPref LocalApplicationPreferences { get; set; }

        public bool ImportConfig { get; set; }

        /// <summary>
        /// An existing file is deleted and then recreated. Container must already be set, or the
        /// first Resolve throws on a null reference.
        /// </summary>
        public void Save(string filePath, string encryptionKey = null)
        {
            var fileSystem = Container.Resolve<IFileSystem>();

            if (fileSystem.File.Exists(false, filePath))
            {
                fileSystem.File.Delete(filePath);
            }

            using (var stream = fileSystem.File.Create(filePath))
            using (var encryptedStream = CryptoManager.GetCipherStream(stream, true, true))
            {
                // With a key, the field holds the UTF-8 text of the key's ToSha1 result. Without
                // one it is all zeros, which GetEncryptionSignature reads as "no key".
                byte[] byteHash = encryptionKey != null ? Encoding.UTF8.GetBytes(encryptionKey.ToSha1()) : new byte[KeyHashLength];
                // The converter is attached even when the key is null, so the passwords it handles
                // are replaced by empty strings when no key is given.
                var converters = new List<JsonConverter> { new ImportExportEncryptionConverter(Container, encryptionKey) };
                var jsonString = JsonConvert.SerializeObject(this, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = converters
                });
                // The order of these four writes is the file layout, and both readers depend on
                // it.
                encryptedStream.Write(OoConstants.ConfigurationSignature, 0, OoConstants.ConfigurationSignature.Length);
                encryptedStream.Write(OoConstants.ConfigurationVersion, 0, OoConstants.ConfigurationVersion.Length);
                encryptedStream.Write(byteHash, 0, byteHash.Length);
                byte[] byteArray = Encoding.UTF8.GetBytes(jsonString);
                encryptedStream.Write(byteArray, 0, byteArray.Length);
            }
        }

        /// <summary>
        /// Reads only the header. Returns null when the leading bytes don't match the signature, or
        /// when the hash field is all zeros because the file was saved without a key. Otherwise it
        /// returns the stored hash text, which can be matched against a candidate key's ToSha1
        /// result.
        /// </summary>
        public string GetEncryptionSignature(Stream stream)
        {
            using (var aesStream = CryptoManager.GetCipherStream(stream, false, false))
            {
                var signature = new byte[OoConstants.ConfigurationSignature.Length];
                aesStream.Read(signature, 0, OoConstants.ConfigurationSignature.Length);
                if (!signature.SequenceEqual(OoConstants.ConfigurationSignature)) return null;

                var version = new byte[OoConstants.ConfigurationVersion.Length];
                // Read only to move past the version bytes; the value isn't checked.
                aesStream.Read(version, 0, OoConstants.ConfigurationVersion.Length);

                var keyHash = new byte[KeyHashLength];
                aesStream.Read(keyHash, 0, keyHash.Length);

                return keyHash.Any(b => b != 0) ? Encoding.UTF8.GetString(keyHash) : null;
            }
        }

        /// <summary>
        /// Returns a new object rather than filling this one. This instance only supplies Container
        /// for the converter.
        /// </summary>
        public ImportExportConfiguration Load(Stream stream, string encryptionKey = null)
        {
            using (var aesStream = CryptoManager.GetCipherStream(stream, false, false))
            {
                // The whole decrypted content is read in a single call, so aesStream must report a
                // Length.
                var buffer = new byte[aesStream.Length];
                aesStream.Read(buffer, 0, buffer.Length);
                // Without a key no converter is used, so password fields are deserialized exactly
                // as stored in the file.
                var converters = encryptionKey != null ? new List<JsonConverter> { new ImportExportEncryptionConverter(Container, encryptionKey) } : null;

                string jsonString;
                var signature = buffer.Take(OoConstants.ConfigurationSignature.Length).ToArray();
                if (signature.SequenceEqual(OoConstants.ConfigurationSignature))
                {
                    var version = buffer.Skip(OoConstants.ConfigurationSignature.Length).Take(OoConstants.ConfigurationVersion.Length).ToArray();
                    // Skips the signature, the version and the fixed-width hash field; everything
                    // after them is the JSON text.
                    jsonString = Encoding.UTF8.GetString(
                        buffer.Skip(signature.Length + version.Length + KeyHashLength).ToArray());
                }
                else
                {
                    // No signature was found, so the decrypted bytes are taken as bare JSON with
                    // no header.
                    jsonString = Encoding.UTF8.GetString(buffer);
                }

                return JsonConvert.DeserializeObject<ImportExportConfiguration>(jsonString, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    Converters = converters
                });
            }
        }
    }
}
