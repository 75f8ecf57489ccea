/*
 * Registry helpers used with the preferences layer. GetExpandedValue reads a value, and for
 * expandable strings it resolves %...% placeholders through EnvironmentVariableHelper with the
 * preferences instead of this process's environment. OpenRegistryUser gives a user's HKEY_USERS
 * key, loading the user's hive from disk when it is not mounted. GetQuickAccessFolders uses
 * OpenRegistryUser to read the last user's shell folder paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using NLog;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Utils;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.IOSystem.RegistryUtil
{
    public static class RegistryExtensions
    {
        public static object GetExpandedValue(this RegistryKey key, string value, IPreferencesManager prefs, ILogger logger)
        {
            try
            {
                // The LINQ Contains uses the default case-sensitive string comparison, so a name
                // that differs only in case from the stored one yields null.
                if (!key.GetValueNames().Contains(value))
                    return null;

                if (key.GetValueKind(value) == RegistryValueKind.ExpandString)
                {
                    // Reading without expansion keeps the %...% placeholders, so they are expanded
                    // with the preferences rather than by the registry API.
                    string rawData = key.GetValue(value, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
                    if (rawData != null)
                    {
                        return EnvironmentVariableHelper.ExpandPlaceHolderVariables(rawData, prefs, new[] { '%' });
                    }
                }
            }
            catch (Exception e)
            {
                // Registry exception, skip
                logger?.Error(e, "Unable to fully expand registry key: '{0}'", key.Name);
                return null;
            }

            // Non-expandable kinds, and expandable values that did not read as a string, come back
            // exactly as the registry API returns them.
            return key.GetValue(value);
        }

        /// <summary>
        /// Dispose the returned object only after userKey is no longer needed, since it unloads the
        /// hive when one was loaded. userKey is null when, for example, the SID has neither a
        /// mounted hive nor a profile entry.
        /// </summary>
        public static IDisposable OpenRegistryUser(string userSid, bool writable, out RegistryKey userKey)
        {
            return new UserRegistryLoader(userSid, writable, out userKey);
        }

        /// <summary>
        /// The quick access folders (desktop, documents...) of the last user, read from the user's
        /// shell folders. Pro versions skip the videos, pictures and music folders. Any registry
        /// error leaves the folders found so far.
        /// </summary>
        public static Dictionary<QuickAccessFolders, string> GetQuickAccessFolders(this IPreferencesManager pref, bool isProVersion)
        {
            var quickAccessFolders = new Dictionary<QuickAccessFolders, string>();
            try
            {
                const string shellFoldersKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";
                RegistryKey userKey;
                using (OpenRegistryUser(pref.LocalPref.LastUserSID, false, out userKey))
                using (var subKey = userKey?.OpenSubKey(shellFoldersKey))
                {
                    foreach (QuickAccessFolders accessFolder in Enum.GetValues(typeof(QuickAccessFolders)))
                    {
                        if (!isProVersion || !accessFolder.In(QuickAccessFolders.MyVideos, QuickAccessFolders.MyPictures, QuickAccessFolders.MyMusic))
                        {
                            // Each folder's value name comes from the enum member's description.
                            // GetValue expands environment variables with this process's
                            // environment, which is why the profile path is swapped next.
                            var folderPath = subKey?.GetValue(accessFolder.ToEnumDescription()) as string;
                            // Paths under this process's profile are rewritten to the user's profile.
                            folderPath = folderPath?.Replace(
                                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                                pref.GetFolderPath(Environment.SpecialFolder.UserProfile));
                            if (!string.IsNullOrEmpty(folderPath))
                                quickAccessFolders.Add(accessFolder, folderPath.NormalizePath());
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return quickAccessFolders;
        }
    }
}
