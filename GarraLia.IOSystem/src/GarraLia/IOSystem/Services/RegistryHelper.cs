/*
 * Stores local configuration as values of one HKEY_LOCAL_MACHINE key at
 * GarroTiaInstance.RegistryKeyPath. Each method opens its own handle through GetProfileKey and
 * disposes it at the end. Readers open read-only and fall back to null or the default when the key
 * cannot be opened. Setters open writable and create the key if missing, while deletes open
 * writable without creating. Cached objects are kept as BSON bytes in binary values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Microsoft.Win32;
using GarraLia.ServiceCommon.Services;


namespace GarraLia.IOSystem.Services
{
    public class RegistryHelper : ILocalConfig
    {
        public Dictionary<string, object> GetAllValues()
        {
            using (RegistryKey rk = GetProfileKey())
            {
                    if (rk == null)
                        return null;
                    return rk.GetValueNames().ToDictionary(k => k, v => rk.GetValue(v));
                }
            }
        
        public T GetKeyValue<T>(string keyName, T defaultValue)
        {
            using (RegistryKey rk = GetProfileKey())
            {
                if (rk == null)
                    return defaultValue;
                
                // The cast unboxes the stored object, so T must match the stored kind exactly. For
                // example, a DWORD comes back as int, and GetKeyValue<long> on it throws
                // InvalidCastException.
                return (T)rk.GetValue(keyName, defaultValue);
            }
        }

        public void SetKeyValue<T>(string keyName, T value)
        {
            using (RegistryKey rk = GetProfileKey(true, true))
            {
                if (rk == null)
                    return;
                                
                // The value kind follows the runtime type, e.g. int is written as a DWORD, string
                // as a string value and byte[] as binary.
                rk.SetValue(keyName, value);
            }
        }

        public void DeleteValue(string keyName)
        {
            using (RegistryKey rk = GetProfileKey(true, false))
            {
                if (rk == null)
                    return;

                // The false argument turns a missing value into a no-op instead of an exception.
                rk.DeleteValue(keyName, false);
            }            
        }

        public void Flush()
        {
            using (RegistryKey rk = GetProfileKey(true, true))
            {
                rk?.Flush();
            }
        }


        public bool IsBMRRestoreFlag()
        {
            using (RegistryKey rk = this.GetProfileKey())
            {
                // A missing key reads as unset, and the cast
                // expects a DWORD value.
                return rk != null && ((int)(rk.GetValue("BMRRestoreFlag", 0))) != 0;
            }
        }

        public void ResetBMRRestoreFlag()
        {
            using (RegistryKey rk = GetProfileKey(true, false))
            {
                if (rk != null)
                {
                    // This is checked first because DeleteValue without the flag argument throws
                    // when the value is absent.
                    if (rk.GetValue("BMRRestoreFlag") != null)
                    {
                        rk.DeleteValue("BMRRestoreFlag");
                    }
                }
            }
        }
        
        public T GetSavedCache<T>(string keyName)
        {
            using (RegistryKey rk = GetProfileKey())
            {
                var bytes = rk?.GetValue(keyName) as byte[];
                if (bytes != null)
                {
                    var serializer = new JsonSerializer();
                    using (MemoryStream ms = new MemoryStream(bytes))
                    using (var reader = new BsonDataReader(ms))
                        return serializer.Deserialize<T>(reader);
                }
            }

            // Reached when the key cannot be opened, the value is missing, or the value is not
            // binary; a malformed BSON payload fails inside Deserialize instead.
            throw new Exception($"Cached value of {typeof(T)} is invalid");
        }

        public void SaveToCache<T>(string keyName, T value)
        {
            var serializer = new JsonSerializer();
            using (MemoryStream ms = new MemoryStream())
            using (var writer = new BsonDataWriter(ms))
            {
                serializer.Serialize(writer, value);
                var bytes = ms.ToArray();
                using (RegistryKey rk = GetProfileKey(true, true))
                {
                    // Opens with create, so a first save on a fresh machine still lands.
                    rk?.SetValue(keyName, bytes);
                }
            }
        }

        public void ResetCache()
        {
            using (RegistryKey rk = GetProfileKey(true, false))
            {
                // Only the ConfigurationCache value is removed, so entries saved by SaveToCache
                // under other names stay.
                rk?.DeleteValue("ConfigurationCache", false);
            }
        }
        
        private  RegistryKey GetProfileKey()
        {
            return GetProfileKey(false, false);
        }

        /// <summary>
        /// Any exception while opening or creating, such as denied access, yields null, so readers
        /// see defaults and writers skip silently. CreateSubKey returns a writable key whatever the
        /// writable argument is.
        /// </summary>
        private  RegistryKey GetProfileKey(bool writable, bool create)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(RemotingSharedLib.Utils.GarroTiaInstance.RegistryKeyPath, writable);
                if (key == null && create)
                {
                    key = Registry.LocalMachine.CreateSubKey(RemotingSharedLib.Utils.GarroTiaInstance.RegistryKeyPath);
                }

                return key;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
