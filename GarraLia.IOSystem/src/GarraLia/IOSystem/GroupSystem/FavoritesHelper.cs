/*
 * Builds browser favourites and profile groups for the save-set browser from the browsers
 * registered under HKLM\SOFTWARE\Clients\StartMenuInternet. Each registered browser subkey name is
 * matched against a table of per-browser factories. The matching factory checks that the browser's
 * data folder exists under a folder resolved through the preferences manager. If it does, the
 * factory returns a GroupItem that selects that folder and takes its icon from the browser key's
 * DefaultIcon value. GetGroupItemsForFavorites yields one item per recognised browser, while
 * HasGroupItems only reports whether any factory produces one, and every factory returns null
 * instead of throwing when data is absent or a step fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using NLog;
using GarraLia.IOSystem.RegistryUtil;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.Utils.Configuration;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.IOSystem.GroupSystem
{
    public static class FavoritesHelper
    {
        #region Private fields

        /// <summary>
        /// Maps a browser registry subkey name, or a prefix of it, to the factory that builds its
        /// group. Keys are compared through GenericCompare&lt;string&gt;. GetGroupItemsForFavorites
        /// matches them by case-insensitive prefix, while HasGroupItems looks up the whole subkey
        /// name with TryGetValue.
        /// </summary>
        private static readonly Dictionary<string, Func<IPreferencesManager, ILogger, RegistryKey, string, IEnumerable<string>, GroupItem>>
            _favoritesFactories = new Dictionary<string, Func<IPreferencesManager, ILogger, RegistryKey, string, IEnumerable<string>, GroupItem>>(new GenericCompare<string>())
        {
            {"IEXPLORE.EXE", GetGroupItemForInternetExplorer},
            {"FIREFOX",  GetGroupItemForFirefox},
            {"Google Chrome",  GetGroupItemForChrome},
            {"Opera.exe",  GetGroupItemForOpera},
            {"OperaStable",  GetGroupItemForOperaStable}
        };

        #endregion

        #region Public methods

        /// <summary>
        /// Lazily yields one group per recognised browser, so nothing is read from the registry
        /// until enumeration starts. path is the virtual parent to which each factory appends its
        /// browser's name. paths loses its first element before it is passed on, and every factory
        /// returns null for a non-empty sequence, so items come back only when paths has at most
        /// one element.
        /// </summary>
        public static IEnumerable<GroupItem> GetGroupItemsForFavorites(IPreferencesManager pref, ILogger logger, string path, IList<string> paths)
        {
            var browserpath = path;

            var browsersKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");

            // With no StartMenuInternet key, the sequence ends empty.
            if (browsersKey == null)
                yield break;

            foreach (var browser in browsersKey.GetSubKeyNames())
            {
                // Takes the first table entry whose key starts the subkey name, ignoring case, so
                // a subkey such as FIREFOX followed by further text still reaches the Firefox
                // factory. When nothing matches, FirstOrDefault returns the default pair, whose
                // Key is null.
                var factoryKeyPair = _favoritesFactories.FirstOrDefault(f => browser.StartsWith(f.Key, StringComparison.OrdinalIgnoreCase));

                if (factoryKeyPair.Key == null)
                    continue;

                var browserKey = browsersKey.OpenSubKey(browser);

                if (browserKey == null)
                    continue;

                // A null result means that browser's data folder was missing or reading it failed,
                // and the browser is skipped.
                var res = factoryKeyPair.Value(pref, logger, browserKey, browserpath, paths.Skip(1));

                if (res != null)
                    yield return res;
            }
        }

        /// <summary>
        /// Selects the user's Favorites folder as resolved by the preferences manager, marked as a
        /// hidden read-only directory. Returns null when that folder is empty, missing or any step
        /// throws.
        /// </summary>
        private static GroupItem GetGroupItemForInternetExplorer(IPreferencesManager pref, ILogger logger, RegistryKey browserKey, string browsepath, IEnumerable<string> paths)
        {
            if (paths.Any())
                return null;

            // With path "Favorites", the group's virtual path becomes "Favorites\Internet
            // Explorer".
            browsepath = Path.Combine(browsepath, @"Internet Explorer");

            try
            {
                var iePath = pref.GetFolderPath(Environment.SpecialFolder.Favorites);

                if (string.IsNullOrEmpty(iePath) || !Directory.Exists(iePath))
                    return null;

                return new GroupItem("Internet Explorer", browsepath, SelectionItemState.Both)
                {
                    Selection = new List<ISelectionItem>
                    {
                        new SelectionItem(iePath.NormalizePath(), FileAttributeType.ReadOnly | FileAttributeType.Hidden | FileAttributeType.Directory)
                    },
                    IconPath = GetDefaultIconValue(browserKey, pref, logger)
                };
            }

            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Selects Firefox's profiles.ini plus every listed profile directory that exists on disk,
        /// each marked ReadOnly in the selection. Returns null when profiles.ini is absent or
        /// anything throws, including while reading the ini.
        /// </summary>
        private static GroupItem GetGroupItemForFirefox(IPreferencesManager pref, ILogger logger, RegistryKey browserKey, string browsepath, IEnumerable<string> paths)
        {
            if (paths.Any())
                return null;

            browsepath = Path.Combine(browsepath, @"Firefox");

            try
            {
                var firefoxRoot = Path.Combine(pref.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox");

                var profileIni = Path.Combine(firefoxRoot, "profiles.ini");

                if (File.Exists(profileIni))
                {
                    List<ISelectionItem> items = new List<ISelectionItem>
                    {
                        new SelectionItem(profileIni, FileAttributeType.Hidden | FileAttributeType.ReadOnly | FileAttributeType.Archive) {State = SelectionItemState.ReadOnly }
                    };

                    var cfgFile = new IniFile(profileIni, false);

                    // Only sections whose name starts with Profile, such as Profile0 or Profile1,
                    // describe profiles; all other sections are ignored.
                    foreach (var group in cfgFile.Sections)
                    {
                        if (group.Key.StartsWith("Profile"))
                        {
                            // A relative Path is resolved against the Firefox root, with '/'
                            // turned into the platform separator. For example,
                            // Path=Profiles/abc.default with IsRelative=1 gives
                            // <AppData>\Mozilla\Firefox\Profiles\abc.default; otherwise Path is
                            // used as written.
                            var profilePath = group.Value["IsRelative"] == "1"
                                ? Path.Combine(firefoxRoot, group.Value["Path"].Replace('/', Path.DirectorySeparatorChar))
                                : group.Value["Path"];

                            // Profiles listed in the ini but missing on disk are left out rather
                            // than failing the whole group.
                            if (Directory.Exists(profilePath))
                            {
                                items.Add(new SelectionItem(profilePath.NormalizePath(), FileAttributeType.ReadOnly | FileAttributeType.Hidden | FileAttributeType.Directory)
                                { State = SelectionItemState.ReadOnly });
                            }
                        }
                    }

                    if (items.Any())
                    {
                        return new GroupItem("Firefox", browsepath, SelectionItemState.Both)
                        {
                            Selection = items,
                            IconPath = GetDefaultIconValue(browserKey, pref, logger)
                        };
                    }
                }

                return null;
            }

            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Selects only Chrome's Default profile folder under local application data, so other
        /// profiles are not included. Returns null when the folder is missing or anything throws.
        /// </summary>
        private static GroupItem GetGroupItemForChrome(IPreferencesManager pref, ILogger logger, RegistryKey browserKey, string browsepath, IEnumerable<string> paths)
        {
            if (paths.Any())
                return null;

            browsepath = Path.Combine(browsepath, @"Google Chrome");

            try
            {
                var chromePath = Path.Combine(pref.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\User Data\Default\");

                if (!Directory.Exists(chromePath))
                    return null;

                return new GroupItem("Google Chrome", browsepath, SelectionItemState.Both)
                {
                    Selection = new List<ISelectionItem>
                    {
                        new SelectionItem(chromePath, FileAttributeType.ReadOnly | FileAttributeType.Hidden | FileAttributeType.Directory)
                    },
                    IconPath = GetDefaultIconValue(browserKey, pref, logger)
                };

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the Opera subfolder of roaming application data.
        /// </summary>
        private static GroupItem GetGroupItemForOpera(IPreferencesManager pref, ILogger logger, RegistryKey browserKey, string path, IEnumerable<string> paths)
        {
            return CreateGroupItemOpera(pref, logger, browserKey, @"Opera\Opera\", path, paths);
        }

        /// <summary>
        /// Uses the Opera Stable subfolder; the resulting group is still named Opera.
        /// </summary>
        private static GroupItem GetGroupItemForOperaStable(IPreferencesManager pref, ILogger logger, RegistryKey browserKey, string path, IEnumerable<string> paths)
        {
            return CreateGroupItemOpera(pref, logger, browserKey, @"Opera Software\Opera Stable\", path, paths);
        }

        /// <summary>
        /// Shared by both Opera entries. appDataPath is relative to roaming application data, and
        /// the group is always named Opera with virtual path browsepath\Opera, whichever entry
        /// called it.
        /// </summary>
        private static GroupItem CreateGroupItemOpera(IPreferencesManager pref, ILogger logger, RegistryKey browserKey, string appDataPath, string browsepath, IEnumerable<string> paths)
        {
            if (paths.Any())
                return null;

            browsepath = Path.Combine(browsepath, @"Opera");

            try
            {

                var operaPath = Path.Combine(pref.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    appDataPath).NormalizePath();

                if (!Directory.Exists(operaPath))
                    return null;

                return new GroupItem("Opera", browsepath, SelectionItemState.Both)
                {
                    Selection = new List<ISelectionItem>
                    {
                        new SelectionItem(operaPath, FileAttributeType.ReadOnly | FileAttributeType.Hidden | FileAttributeType.Directory)
                    },
                    IconPath = GetDefaultIconValue(browserKey, pref, logger)
                };
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Reads the unnamed default value of the browser's DefaultIcon subkey, expanded through
        /// GetExpandedValue with the given preferences and logger. Returns null when that subkey is
        /// absent.
        /// </summary>
        private static string GetDefaultIconValue(RegistryKey browserKey, IPreferencesManager pref, ILogger logger)
        {
            var iconKey = browserKey.OpenSubKey("DefaultIcon");

            if (iconKey == null)
                return null;

            return Convert.ToString(iconKey.GetExpandedValue("", pref, logger));
        }

        /// <summary>
        /// Runs each recognised browser's factory with an empty virtual path and no further path
        /// segments, and returns true at the first non-null group. Unlike
        /// GetGroupItemsForFavorites, the subkey name must equal a table key under the dictionary's
        /// comparer; a prefix match is not enough.
        /// </summary>
        public static bool HasGroupItems(IPreferencesManager pref, ILogger logger)
        {
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");

            if (key == null)
                return false;

            foreach (var keyName in key.GetSubKeyNames())
            {

                Func<IPreferencesManager, ILogger, RegistryKey, string, IEnumerable<string>, GroupItem> factory;

                if (_favoritesFactories.TryGetValue(keyName, out factory))
                {
                    var browseKey = key.OpenSubKey(keyName);

                    if (browseKey == null)
                        continue;

                    var res = factory(pref, logger, browseKey, "", Enumerable.Empty<string>());

                    if (res != null)
                        return true;
                }
            }

            return false;
        }

        #endregion
    }
}
