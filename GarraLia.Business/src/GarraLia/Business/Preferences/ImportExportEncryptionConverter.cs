/*
 * Json.NET converter that moves passwords between their locally stored form and a form encrypted
 * with a user-supplied export key. WriteJson clones each custom application or impersonation
 * credential and swaps its password for the key-encrypted form, or for an empty string when no key
 * is set. It then writes the clone, leaving the live object unchanged. ReadJson reverses this: it
 * decrypts with the key and stores the result in the forms the running system keeps.
 * PasswordManager and the service platform factory are resolved from the container on each call.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.ServiceCommon;
using Unity;

namespace GarraLia.Business.Preferences
{
    public class ImportExportEncryptionConverter : JsonConverter
    {
        private readonly IUnityContainer _container;
        private readonly string _encryptionKey;

        public ImportExportEncryptionConverter(IUnityContainer container, string encryptionKey)
        {
            _container = container;
            _encryptionKey = encryptionKey;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is CustomApplication customApplication)
            {
                var customApp = (CustomApplication)customApplication.Clone();
                var pManager = _container.Resolve<PasswordManager>();
                // Only these two application types have their password rewritten. Applications of
                // any other type are written as cloned, unchanged.
                switch (customApplication.Type)
                {
                    case GroupApplicationType.OracleRman:
                    {
                        var oracle = customApp.GetParameters<RemoteSqlServerItem>();
                        // The Oracle password is key-encrypted as it is stored, while the
                        // hypervisor case below first undoes the local encryption with Decrypt.
                        oracle.Password = !String.IsNullOrEmpty(_encryptionKey) ?
                            pManager.EncryptWithKey(oracle.Password, _encryptionKey) : "";
                        customApp.SetParameters(oracle);
                        break;
                    }
                    case GroupApplicationType.Hypervisor:
                    {
                        var vmware = customApp.GetParameters<VMwareHypervisorItem>();
                        vmware.Password = !String.IsNullOrEmpty(_encryptionKey) ?
                            pManager.EncryptWithKey(pManager.Decrypt(vmware.Password), _encryptionKey) : "";
                        customApp.SetParameters(vmware);
                        break;
                    }
                }

                // Serializes with a fresh default serializer rather than the one passed in.
                // Settings such as the outer null handling and converter list therefore don't
                // apply inside this object.
                JObject.FromObject(customApp).WriteTo(writer);
            }
            else if (value is ImpersonationCredentials impersonation)
            {
                var impersonationCredentials = (ImpersonationCredentials)impersonation.Clone();
                var pManager = _container.Resolve<PasswordManager>();
                // The key-encrypted value is built from the original's plain Password and stored
                // in the clone's EncryptedPassword.
                impersonationCredentials.EncryptedPassword = !String.IsNullOrEmpty(_encryptionKey) ?
                    pManager.EncryptWithKey(impersonation.Password, _encryptionKey) : "";
                JObject.FromObject(impersonationCredentials).WriteTo(writer);
            }
        }

        /// <summary>
        /// Expects JSON written by WriteJson with the same key. Load only attaches this converter
        /// when a key is given, so _encryptionKey is non-null on this path.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject item = JObject.Load(reader);

            if (item.ToObject(objectType) is CustomApplication customApplication)
            {
                PasswordManager pManager = _container.Resolve<PasswordManager>();
                switch (customApplication.Type)
                {
                    case GroupApplicationType.OracleRman:
                    {
                        var oracle = customApplication.GetParameters<RemoteSqlServerItem>();
                        // After import the Oracle password is kept as plain text, the same form
                        // WriteJson encrypted from.
                        oracle.Password = pManager.DecryptWithKey(oracle.Password, _encryptionKey);
                        customApplication.SetParameters(oracle);
                        break;
                    }
                    case GroupApplicationType.Hypervisor:
                    {
                        var vmware = customApplication.GetParameters<VMwareHypervisorItem>();
                        // The hypervisor password is re-encrypted with the local Encrypt, so it
                        // ends in the same form WriteJson decrypted from.
                        vmware.Password = pManager.Encrypt(pManager.DecryptWithKey(vmware.Password, _encryptionKey));
                        customApplication.SetParameters(vmware);
                        break;
                    }
                }
                return customApplication;
            }

            if (item.ToObject(objectType) is ImpersonationCredentials credential)
            {
                // Both fields are set: Password holds the plain text, and EncryptedPassword holds
                // a server-side encryption of it.
                var plainTextPassword = _container.Resolve<PasswordManager>().DecryptWithKey(credential.EncryptedPassword, _encryptionKey);
                credential.Password = plainTextPassword;
                credential.EncryptedPassword = _container.Resolve<IServicePlatformFactory>().Crypto.ServerEncrypt(plainTextPassword);
                return credential;
            }

            // Reached only when CanConvert accepted the type but the object deserializes to
            // neither class.
            return null;
        }


        /// <summary>
        /// Subclasses of either type are handled too, because the check uses IsAssignableFrom.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(CustomApplication).IsAssignableFrom(objectType) || typeof(ImpersonationCredentials).IsAssignableFrom(objectType);
        }
    }
}
