using System;
using System.Linq;
using Microsoft.Win32;
using NLog;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Utils;

namespace GarraLia.IOSystem.RegistryUtil
{
    public static class RegistryExtensions
    {
        /// <summary>
        /// Returns null when the value does not exist or reading fails. Expand-string values are
        /// expanded with the preference placeholders instead of the environment.
        /// </summary>
        public static object GetExpandedValue(this RegistryKey key, string value, IPreferencesManager prefs, ILogger logger)
        {
            try
            {
                if (!key.GetValueNames().Contains(value))
                    return null;

                if (key.GetValueKind(value) == RegistryValueKind.ExpandString)
                {
                    // DoNotExpandEnvironmentNames keeps the raw %name% text so the placeholder
                    // helper sees it.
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

            // Non-expandable kinds, and expand strings that read back as non-string, are returned
            // as stored.
            return key.GetValue(value);
        }

        /// <summary>
        /// Dispose the result after use: it unloads the hive when one had to be loaded.
        /// </summary>
        public static IDisposable OpenRegistryUser(string userSid, bool writable, out RegistryKey userKey)
        {
            return new UserRegistryLoader(userSid, writable, out userKey);
        }
    }
}
