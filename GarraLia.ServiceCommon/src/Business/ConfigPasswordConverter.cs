using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarraLia.RemotingSharedLib.Impersonation;
using System;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.Business
{
    /// <summary>
    /// Json converter for impersonations credentials.
    /// </summary>
    public class ConfigPasswordConverter : JsonConverter
    {
        /// <summary>
        /// The platform factory.
        /// </summary>
        private readonly IServicePlatformFactory _platformFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigPasswordConverter"/> class.
        /// </summary>
        /// <param name="platformFactory">the platform factory.</param>
        public ConfigPasswordConverter(IServicePlatformFactory platformFactory)
        {
            // Both directions use the server crypto from this factory, so reading and writing must
            // share the same keys.
            _platformFactory = platformFactory;
        }

        /// <summary>
        /// Encrypts impersonation credentials password.
        /// </summary>
        /// <param name="writer">The json writer.</param>
        /// <param name="value">The value to encode.</param>
        /// <param name="serializer">The json serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // WriteJson writes a JSON array, matching the StartArray token that ReadJson expects.
            writer.WriteStartArray();
            foreach (ImpersonationCredentials ic in (List<ImpersonationCredentials>)value)
            {
                // Filling EncryptedPassword changes the caller's credential objects as a side
                // effect. The plaintext Password is set on the object before it is serialized.
                ic.EncryptedPassword = _platformFactory.Crypto.ServerEncrypt(ic.Password);
                serializer.Serialize(writer, ic);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Decrypt impersonation credentials password.
        /// </summary>
        /// <param name="reader">The json reader.</param>
        /// <param name="objectType">The target type.</param>
        /// <param name="existingValue">The initial value.</param>
        /// <param name="serializer">The json serializer.</param>
        /// <returns>Deserialized list of impersonation credentials with plaintext password property.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.StartArray)
            {
                // The list is first deserialized as stored, then each password is decrypted from
                // EncryptedPassword.
                var listCreds = JArray.Load(reader).ToObject<IList<ImpersonationCredentials>>();
                var finalList = new List<ImpersonationCredentials>();
                foreach (var creds in listCreds)
                {
                    creds.Password = _platformFactory.Crypto.ServerDecrypt(creds.EncryptedPassword);
                    finalList.Add(creds);
                }

                return finalList;
            }
            else
            {
                // Any token other than an array, including null, leaves the value that is already
                // there.
                return existingValue;
            }
        }

        /// <summary>
        /// With this custom converter only support <see cref="ImpersonationCredentials"/> lists.
        /// </summary>
        /// <param name="objectType">The object type.</param>
        /// <returns>true if object type is <see cref="List{ImpersonationCredentials}"/>.</returns>
        public override bool CanConvert(Type objectType)
        {
            // IsAssignableFrom matches List<ImpersonationCredentials> and its subclasses, but not
            // the IList interface.
            return typeof(List<ImpersonationCredentials>).IsAssignableFrom(objectType);
        }
    }
}
