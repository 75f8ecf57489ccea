using System;
using System.Collections.Generic;
using System.Text;
using GarraLia.ServiceCommon.Business.Preferences;

namespace GarraLia.ServiceCommon.Utils
{
    /// <summary>
    /// Expands placeholder variables such as %APPDATA% in stored paths. The service runs under
    /// its own account, so the user folders come from the preferences (GetFolderPath) and every
    /// other name from the service's environment.
    /// </summary>
    public static class EnvironmentVariableHelper
    {
        /// <summary>
        /// Variable names served by IPreferencesManager.GetFolderPath.
        /// </summary>
        private static readonly Dictionary<string, System.Environment.SpecialFolder> UserFolders =
            new Dictionary<string, System.Environment.SpecialFolder>(StringComparer.OrdinalIgnoreCase)
            {
                { "APPDATA", System.Environment.SpecialFolder.ApplicationData },
                { "LOCALAPPDATA", System.Environment.SpecialFolder.LocalApplicationData },
                { "USERPROFILE", System.Environment.SpecialFolder.UserProfile },
                { "FAVORITES", System.Environment.SpecialFolder.Favorites }
            };

        /// <summary>
        /// Replaces each name enclosed by two of the delimiters, for example "%APPDATA%\Mail" with
        /// '%', or "{APPDATA}\Mail" with '{' and '}'. Names are case-insensitive; a name with no
        /// value is left as written.
        /// </summary>
        public static string ExpandPlaceHolderVariables(string text, IPreferencesManager preferences, char[] delimiters)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            var result = new StringBuilder();
            int index = 0;
            while (index < text.Length)
            {
                int start = text.IndexOfAny(delimiters, index);
                if (start < 0)
                {
                    break;
                }

                int end = text.IndexOfAny(delimiters, start + 1);
                if (end < 0)
                {
                    break;
                }

                string value = GetValue(text.Substring(start + 1, end - start - 1), preferences);
                if (value == null)
                {
                    // The closing delimiter may open the next placeholder, so the search goes on
                    // from there.
                    result.Append(text, index, end - index);
                    index = end;
                }
                else
                {
                    result.Append(text, index, start - index).Append(value);
                    index = end + 1;
                }
            }

            result.Append(text, index, text.Length - index);
            return result.ToString();
        }

        /// <summary>
        /// A user folder left empty in the preferences falls back to the environment.
        /// </summary>
        private static string GetValue(string name, IPreferencesManager preferences)
        {
            if (name.Length == 0)
            {
                return null;
            }

            if (preferences != null && UserFolders.TryGetValue(name, out var folder))
            {
                string path = preferences.GetFolderPath(folder);
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }

            return System.Environment.GetEnvironmentVariable(name);
        }
    }
}
