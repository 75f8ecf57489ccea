/*
 * Resolves the profile key path from GarroTiaInstance.Name on every call, so it follows the
 * current instance. GetProfileKey is the single entry point: the other helpers open through it,
 * dispose the key after use and treat a null key as absent. Besides plain values, the helpers keep
 * a restore flag, store cache objects as BSON blobs through Json.NET, and read a user's shell
 * folder paths from that user's registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace GarroTia.RemotingSharedLib.Utils
{
    /// <summary>
    /// Reads and writes values under the profile key
    /// HKLM\SOFTWARE\Raltezo\&lt;instance&gt;\profile.
    /// </summary>
    public static class RegistryHelper
    {
        public static string GarroTiaRegistryKeyPath
        {
            get { return string.Format("SOFTWARE\\Raltezo\\{0}\\profile", GarroTiaInstance.Name); }
        }

        public static RegistryKey GetProfileKey()
        {
            return GetProfileKey(false, false);
        }

        /// <summary>
        /// Opens with the requested access and creates the key only when it is missing and create
        /// is true; any exception, such as denied access, yields null rather than propagating.
        /// </summary>
        public static RegistryKey GetProfileKey(bool writable, bool create)
        {
            try
            {
                var profile = Registry.LocalMachine.OpenSubKey(GarroTiaRegistryKeyPath, writable);

                if (profile == null && create)
                    profile = Registry.LocalMachine.CreateSubKey(GarroTiaRegistryKeyPath);

                return profile;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static T GetKeyValue<T>(string keyName, T defaultValue)
        {
            using (var pref = GetProfileKey())
            {
                // The stored object is cast straight to T, so the types must match; a DWORD comes
                // back as int, and reading it as long throws InvalidCastException.
                return pref == null ? defaultValue : (T) pref.GetValue(keyName, defaultValue);
            }
        }

        public static void DeleteKeyValue(string keyName)
        {
            using (var key = GetProfileKey(true, false))
            {
                if (key == null) return;
                // DeleteValue throws if the name is absent, unlike ResetBMRRestoreFlag, which
                // checks first.
                key.DeleteValue(keyName);
            }
        }

        public static bool IsBMRRestoreFlag()
        {
            using (var key = GetProfileKey())
            {
                // Throws when the stored value is not a DWORD.
                return key != null && ((int) key.GetValue(BMRRestoreFlag, 0)) != 0;
            }
        }

        public static void ResetBMRRestoreFlag()
        {
            using (var key = GetProfileKey(true, false))
            {
                // Deletes only when present, so an absent flag or a missing profile key is a
                // no-op.
                if (key?.GetValue(BMRRestoreFlag) != null)
                {
                    key.DeleteValue(BMRRestoreFlag);
                }
            }
        }

        public static IDisposable OpenRegistryUser(string userSid, bool writable, out RegistryKey userKey)
        {
            // userKey is set by the loader's constructor; keep the returned object undisposed
            // while userKey is in use, as GetQuickAccessFolders does.
            return new UserRegistryLoader(userSid, writable, out userKey);
        }

        public static Dictionary<QuickAccessFolders, string> GetQuickAccessFolders(IApplicationPreferences pref)
        {
            var quickAccessFolders = new Dictionary<QuickAccessFolders, string>();
            try
            {
                const string shellFoldersKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
                RegistryKey userKey;
                using (OpenRegistryUser(pref.Local.LastUserSID, false, out userKey))
                {
                    using (var subKey = userKey.OpenSubKey(shellFoldersKey))
                    {
                        foreach (QuickAccessFolders accessFolder in Enum.GetValues(typeof (QuickAccessFolders)))
                        {
                            // In the Pro version MyVideos, MyPictures and MyMusic are left out;
                            // otherwise every member is looked up.
                            if (!SoftwareInfo.IsProVersion || !accessFolder.In(QuickAccessFolders.MyVideos, QuickAccessFolders.MyPictures, QuickAccessFolders.MyMusic))
                            {
                                string entryName = accessFolder.ToEnumDescription();
                                if (subKey != null)
                                {
                                    var folderPath = subKey.GetValue(entryName) as string;
                                    // Every occurrence of this process's own user-profile path is
                                    // replaced by the profile path that pref reports; a missing
                                    // value stays null and is skipped below.
                                    folderPath = folderPath?.Replace(
                                        Environment.GetFolderPath(
                                            Environment.SpecialFolder.UserProfile),
                                            pref.GetFolderPath(Environment.SpecialFolder.UserProfile));
                                    if (!String.IsNullOrEmpty(folderPath))
                                    {
                                        quickAccessFolders.Add(accessFolder, folderPath.NormalizePath());
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Any failure ends the scan silently, returning whatever entries were collected before
            // it.
            return quickAccessFolders;
        }

        public static T GetSavedCache<T>(string keyName)
        {
            using (var profile = GetProfileKey())
            {
                // A missing profile key, a missing value or a non-binary value all fall through to
                // the exception below.
                var jsonStoreCache = profile?.GetValue(keyName, null) as byte[];
                if (jsonStoreCache != null)
                {
                    var serializer = new JsonSerializer();
                    using (var cacheMs = new MemoryStream(jsonStoreCache))
                    using (var cacheRdr = new BsonReader(cacheMs))
                        return serializer.Deserialize<T>(cacheRdr);
                }
            }
            throw new Exception(string.Format("Cached value of {0} is invalid", typeof(T)));
        }

        public static void SaveToCache<T>(T value, string keyName)
        {
            var serializer = new JsonSerializer();
            using (var cacheMs = new MemoryStream())
            using (var cacheWriter = new BsonWriter(cacheMs))
            {
                serializer.Serialize(cacheWriter, value);
                var serializedCache = cacheMs.ToArray();

                using (var profile = GetProfileKey(true, true))
                {
                    // A byte array is written as a binary registry value; if the profile key
                    // cannot be opened or created, nothing is saved and no error is raised.
                    profile?.SetValue(keyName, serializedCache);
                }
            }
        }

        /// <summary>
        /// Value names under the profile key for the two caches and the BMR restore flag.
        /// </summary>
        public const string CacheConfigurationKey = "ConfigurationCache";
        public const string CacheSoftwareKey = "SoftwareCache";
        public const string BMRRestoreFlag = "BMRRestoreFlag";

    }
}
