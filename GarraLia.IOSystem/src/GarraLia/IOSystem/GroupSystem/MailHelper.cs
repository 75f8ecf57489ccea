namespace GarraLia.IOSystem.GroupSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Text;
    using System.Text.RegularExpressions;

    using Microsoft.Win32;

    using GarraLia.IOSystem.RegistryUtil;
    using GarraLia.RemotingSharedLib.Business;
    using GarraLia.RemotingSharedLib.Business.Filesystem;
    using GarraLia.RemotingSharedLib.Business.SaveSetContent;
    using GarraLia.RemotingSharedLib.Utils;
    using GarraLia.ServiceCommon.Business.Preferences;
    using GarraLia.ServiceCommon.SystemIO;
    using GarraLia.Utils.Configuration;
    using GarraLia.Utils.Extensions.Core;

    using NLogger = NLog.ILogger;

    public static class MailHelper
    {
        static MailHelper()
        {
            // Maps the client subkey names under HKLM\SOFTWARE\Clients\Mail to the functions that
            // collect that client's stores.
            _knownStoresGetters = new Dictionary<string, Func<IPreferencesManager, IFileSystem, NLogger, RegistryKey, string, IEnumerable<string>, GroupItem>>(new GenericCompare<string>())
                      {
                          { "Microsoft Outlook", EnumerateOutlookStores },
                          { "Outlook Express", EnumerateOutlookExpressStores },
                          { "Windows Mail", EnumerateWindowsMailStores },
                          { "Windows Live Mail", EnumerateWindowsLiveMailStores },
                          { "Mozilla Thunderbird", EnumerateThunderbirdStores },
                          { "Lotus Notes", EnumerateLotusNotesStores }
                      };
        }

        /// <summary>
        /// Yields one group for each registered mail client that has a getter and at least one
        /// existing store. Clients appear in registry subkey order. Nothing is yielded when
        /// SOFTWARE\Clients\Mail is absent.
        /// </summary>
        public static IEnumerable<GroupItem> GetGroupItemsForMail(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger, string path, IEnumerable<string> paths)
        {
            string mailpath = path;
            RegistryKey mailClientsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Mail");
            if (mailClientsKey == null)
            {
                yield break;
            }

            string[] subKeys;
            subKeys = mailClientsKey.GetSubKeyNames();

            RegistryKey userReg;
            // The user hive is opened for the last user SID. It stays open while the getters run,
            // because they read it through userReg.
            using (RegistryExtensions.OpenRegistryUser(pref.LocalPref.LastUserSID, false, out userReg))
                foreach (string subkeyName in subKeys)
                {
                    GroupItem groupItem = null;
                    // A failure in one mail program's lookup is swallowed, so the other programs
                    // are still listed.
                    try
                    {
                        RegistryKey subKey = mailClientsKey.OpenSubKey(subkeyName);
                        Func<IPreferencesManager, IFileSystem, NLogger, RegistryKey, string, IEnumerable<string>, GroupItem> knownStoreGetter;
                        // Only subkeys named as in the dictionary are handled. Matching uses
                        // GenericCompare, not ordinal equality.
                        if (_knownStoresGetters.TryGetValue(subkeyName, out knownStoreGetter))
                        {
                            // The first path element is dropped before the getter sees the list.
                            // Every getter returns null when any elements remain.
                            groupItem = knownStoreGetter(pref, fileSystem, logger, userReg, mailpath, paths.Skip(1));
                            if (groupItem != null)
                            {
                                // The icon comes from the client's HKLM registration. It is null
                                // when the client has no mailto DefaultIcon.
                                groupItem.IconPath = GetDefaultIconValue(subKey);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The yield sits outside the try because C# forbids yield return inside a try
                    // that has a catch clause.
                    if (groupItem != null)
                        yield return groupItem;
                }
        }

        #region mail programs

        private static GroupItem EnumerateOutlookStores(
            IPreferencesManager pref,
            IFileSystem fileSystem,
            NLogger logger,
            RegistryKey userKey,
            string emailpath,
            IEnumerable<string> paths)
        {
            // Outlook profiles live only in the user hive. Without it there is nothing to read.
            if (userKey == null)
                return null;

            if (paths.Any())
                return null;

            emailpath = Path.Combine(emailpath, "Microsoft Outlook");
            // The Windows Messaging Subsystem key and the Office 15.0 and 16.0 keys are all
            // walked. Profiles found in several of them merge into one item list.
            string[] versions = new[] { @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles", @"Software\Microsoft\Office\15.0\Outlook\Profiles", @"Software\Microsoft\Office\16.0\Outlook\Profiles" };

            List<ISelectionItem> items = new List<ISelectionItem>();

            foreach (string version in versions)
                using (RegistryKey versionRoot = userKey.OpenSubKey(version))
                {
                    if (versionRoot == null)
                        continue;
                    foreach (string profileName in versionRoot.GetSubKeyNames())
                    {
                        using (RegistryKey profile = versionRoot.OpenSubKey(profileName))
                        {
                            if (profile == null)
                                continue;
                            // Only services listed under this fixed subkey of each profile are
                            // examined. A profile without it contributes nothing.
                            using (RegistryKey root = profile.OpenSubKey("9375CFF0413111d3B88A00104B2A6676"))
                            {
                                if (root == null)
                                    continue;
                                foreach (string serviceName in root.GetSubKeyNames())
                                {
                                    string serviceKeyName;
                                    using (RegistryKey service = root.OpenSubKey(serviceName))
                                    {
                                        if (service == null)
                                            continue;
                                        byte[] serviceUid = service.GetExpandedValue("Service UID", pref, logger) as byte[];
                                        if (serviceUid == null)
                                            continue;
                                        // The Service UID hex names the service's own subkey under
                                        // the profile. It is cut to 32 hex characters, the first
                                        // 16 bytes, so a longer value still maps to one key name.
                                        serviceKeyName = ToHex(serviceUid).Truncate(32);

                                        object userName = service.GetValue("Account Name");
                                        // A service without an Account Name of byte[] or string
                                        // type is skipped before its store ids are read.
                                        if (userName == null || !(userName is byte[] || userName is string))
                                            continue;
                                    }
                                    using (RegistryKey serviceKey = profile.OpenSubKey(serviceKeyName))
                                    {
                                        if (serviceKey == null)
                                            continue;
                                        // Each property value is a run of 16-byte ids. In hex that
                                        // is 32 characters per id, so it is split every 32
                                        // characters. For example, a 48-byte value gives 96 hex
                                        // characters and yields three profile subkey names.
                                        string[] foundStoreGuids =
                                            _storePropertyIds.Select((pid) => new { pid, bytes = serviceKey.GetExpandedValue(pid, pref, logger) as byte[] })
                                                             .Where((a) => a.bytes != null)
                                                             .Select(a => new { a.pid, hex = ToHex(a.bytes) })
                                                             .SelectMany(a => a.hex.SplitEvery(32), (a, uid) => uid)
                                                             .ToArray();

                                        foreach (string storeGuid in foundStoreGuids)
                                            using (RegistryKey storeKey = profile.OpenSubKey(storeGuid))
                                            {
                                                if (storeKey == null)
                                                    continue;

                                                // check if pst or ost guid: pid: 001f6700, 001f6610
                                                string[] foundStorePaths =
                                                    _pathPropertyIds.Select((pid) => new { pid, bytes = storeKey.GetExpandedValue(pid, pref, logger) as byte[] })
                                                                    .Where((a) => a.bytes != null)
                                                                    .Select(a => new { a.pid, path = ExtractUnicodeString(a.bytes) })
                                                                    .Select(a => a.path)
                                                                    .ToArray();

                                                foreach (string path in foundStorePaths)
                                                    if (path != null)
                                                    {
                                                        if (fileSystem.File.Exists(false, path))
                                                        {
                                                            // .ost files are never offered, only other existing
                                                            // files. Paths are compared case-insensitively, so a
                                                            // store listed by several profiles or profile roots
                                                            // is added once.
                                                            if (string.Compare(Path.GetExtension(path), ".ost", StringComparison.OrdinalIgnoreCase) != 0 && items.All((sel) => string.Compare(sel.ItemPath, path, StringComparison.OrdinalIgnoreCase) != 0))
                                                                items.Add(new SelectionItem(path, FileAttributeType.Directory | FileAttributeType.Hidden | FileAttributeType.System) { State = SelectionItemState.Normal });
                                                        }

                                                        else if (fileSystem.Directory.Exists(false, path) && items.All((sel) => string.Compare(sel.ItemPath, path, StringComparison.OrdinalIgnoreCase) != 0))
                                                            items.Add(new SelectionItem(path, FileAttributeType.Folder | FileAttributeType.Hidden | FileAttributeType.System) { State = SelectionItemState.Normal });
                                                    }
                                            }
                                    }
                                }
                            }
                        }
                    }
                }

            if (items.Any())
                return new GroupItem("Microsoft Outlook", emailpath, SelectionItemState.Select) { Selection = items };

            return null;
        }

        private static GroupItem EnumerateOutlookExpressStores(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger, RegistryKey userKey, string emailpath, IEnumerable<string> paths)
        {
            if (userKey == null)
                return null;

            if (paths.Any())
                return null;

            emailpath = Path.Combine(emailpath, "Outlook Express");

            // WMI HACK
            object[] oArgsStdRegProv = { HIVE.HKEY_CURRENT_USER, "Identities", null };
            ManagementScope oRegistryManagementScope;
            oRegistryManagementScope = new ManagementScope();
            oRegistryManagementScope.Path.Server = Environment.MachineName;
            oRegistryManagementScope.Path.NamespacePath = @"root\default";
            oRegistryManagementScope.Options.EnablePrivileges = true;
            oRegistryManagementScope.Options.Impersonation = ImpersonationLevel.Impersonate;
            // Connect can throw. The caller's catch then drops the whole Outlook Express group.
            oRegistryManagementScope.Connect();

            var oManagementClassStdRegProv = new ManagementClass("stdRegProv") { Scope = oRegistryManagementScope };

            // StdRegProv.EnumKey fills the out array of names into slot 2 of the argument array.
            // Null or a non-string[] result means there are no identities.
            oManagementClassStdRegProv.InvokeMethod("EnumKey", oArgsStdRegProv);
            if (oArgsStdRegProv[2] == null)
                return null;

            var subKeys = oArgsStdRegProv[2] as string[];

            if (subKeys == null)
                return null;

            // ENDHACK

            List<ISelectionItem> items = new List<ISelectionItem>();

            foreach (string subKeyName in subKeys)
            {
                using (RegistryKey subKey = userKey.OpenSubKey(@"Identities\" + subKeyName))
                {
                    if (subKey == null)
                        continue;
                    // This cast throws if Username is not a string. It would end this group
                    // through the caller's catch.
                    string userName = (string)subKey.GetExpandedValue("Username", pref, logger);
                    using (RegistryKey subKey1 = subKey.OpenSubKey(@"Software\Microsoft\Outlook Express\"))
                    {
                        if (subKey1 != null)
                        {
                            foreach (string subKey1Name in subKey1.GetSubKeyNames())
                            {
                                using (RegistryKey subKey2 = subKey1.OpenSubKey(subKey1Name))
                                {
                                    if (subKey2 == null)
                                        continue;
                                    string emailPath = subKey2.GetExpandedValue("Store Root", pref, logger) as string;
                                    if (!string.IsNullOrEmpty(emailPath))
                                        if (Directory.Exists(emailPath))
                                            items.Add(
                                                new SelectionItem(
                                                    emailPath.NormalizePath(),
                                                    FileAttributeType.Folder | FileAttributeType.Hidden | FileAttributeType.System)
                                                    {
                                                        State = SelectionItemState.Normal
                                                    });
                                }
                            }
                        }
                    }
                }
            }

            if (items.Any()) return new GroupItem("Outlook Express", emailpath, SelectionItemState.Select) { Selection = items };

            return null;
        }

        private static GroupItem EnumerateWindowsMailStores(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger, RegistryKey userKey, string emailpath, IEnumerable<string> paths)
        {
            if (userKey == null)
                return null;

            if (paths.Any())
                return null;

            emailpath = Path.Combine(emailpath, "Windows Mail");

            using (RegistryKey subKey = userKey.OpenSubKey(@"Software\Microsoft\Windows Mail\"))
            {
                if (subKey != null)
                {
                    var items = new List<ISelectionItem>();
                    string emailPath = (string)subKey.GetExpandedValue("Store Root", pref, logger);
                    if (emailPath != null && Directory.Exists(emailPath))
                        items.Add(
                            new SelectionItem(
                                emailPath.NormalizePath(),
                                FileAttributeType.Folder | FileAttributeType.Hidden | FileAttributeType.System)
                                {
                                    State = SelectionItemState.Normal
                                });
                    if (items.Any()) return new GroupItem("Windows Mail", emailpath, SelectionItemState.Select) { Selection = items };
                }
            }

            return null;
        }

        private static GroupItem EnumerateWindowsLiveMailStores(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger, RegistryKey userKey, string emailpath, IEnumerable<string> paths)
        {
            if (userKey == null)
                return null;

            if (paths.Any())
                return null;

            emailpath = Path.Combine(emailpath, "Windows Live Mail");

            using (RegistryKey subKey = userKey.OpenSubKey(@"Software\Microsoft\Windows Live Mail\"))
            {
                if (subKey != null)
                {
                    var items = new List<ISelectionItem>();
                    string emailPath = (string)subKey.GetExpandedValue("Store Root", pref, logger);
                    if (emailPath != null && Directory.Exists(emailPath))
                        items.Add(
                            new SelectionItem(
                                emailPath.NormalizePath(),
                                FileAttributeType.Folder | FileAttributeType.Hidden | FileAttributeType.System)
                                {
                                    State = SelectionItemState.Normal
                                });
                    if (items.Any()) return new GroupItem("Windows Live Mail", emailpath, SelectionItemState.Select) { Selection = items };
                }
            }

            return null;
        }

        private static GroupItem EnumerateThunderbirdStores(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger, RegistryKey userReg, string emailpath, IEnumerable<string> paths)
        {
            if (paths.Any())
                return null;

            emailpath = Path.Combine(emailpath, "Mozilla Thunderbird");

            // Thunderbird is looked up from the preferences' ApplicationData folder, not the
            // registry, so it does not need userReg.
            string thunderbirdDataPath = pref.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Thunderbird\";
            if (!Directory.Exists(thunderbirdDataPath)) return null;

            string profilesIni = Path.Combine(thunderbirdDataPath, @"profiles.ini");
            if (!File.Exists(profilesIni)) return null;

            List<ISelectionItem> items = new List<ISelectionItem>();
            // profiles.ini itself is always included. So once it exists, the group is returned
            // even when no profile yields a mail directory.
            items.Add(new SelectionItem(profilesIni, FileAttributeType.Directory | FileAttributeType.Hidden | FileAttributeType.System) { State = SelectionItemState.Normal });

            IniFile profilesIniFile = new IniFile(profilesIni, false);
            foreach (KeyValuePair<string, IDictionary<string, string>> section in profilesIniFile.Sections)
            {
                if (!section.Key.StartsWith("Profile"))
                    continue;
                string profilePath;
                // IsRelative=1 paths are relative to the Thunderbird folder and use forward
                // slashes, so the slashes are turned into backslashes before combining. Any other
                // value uses Path as written. The indexer use assumes both keys are present in
                // every Profile section.
                profilePath = section.Value["IsRelative"] == "1" ? Path.Combine(thunderbirdDataPath, section.Value["Path"].Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar)) : section.Value["Path"];
                if (!Directory.Exists(profilePath))
                    continue;
                string prefsJs = Directory.GetFiles(profilePath, "prefs.js").FirstOrDefault();
                if (prefsJs != null)
                {
                    // The pattern captures the raw right-hand side of directory and name prefs per
                    // serverN. The value still holds its JSON quotes and doubled backslashes.
                    Regex re = new Regex(@"user_pref\(""mail\.server\.(?<server>server\d+)\.(?<key>(directory|name))"", *(?<value>.+)\)");
                    string content = File.ReadAllText(prefsJs);
                    // Matches are grouped by server. Only a server with both a name and a
                    // directory is kept, and the first of each wins. Quotes are removed and "\\"
                    // is collapsed, so "C:\\Mail" becomes C:\Mail.
                    var pathsToAdd = (from m in re.Matches(content).Cast<Match>().Select(m => new { m, server = m.Groups["server"].Value }).GroupBy(a => a.server, a => a.m)
                                      let server = new { g = m, name = m.Where((x) => x.Groups["key"].Value == "name").Select((x) => x.Groups["value"].Value).FirstOrDefault() }
                                      let directory = server.g.Where((x) => x.Groups["key"].Value == "directory").Select((x) => x.Groups["value"].Value).FirstOrDefault()
                                      where server.name != null && directory != null
                                      select new SelectionItem(directory.Replace(@"\\", @"\").Replace("\"", "").NormalizePath(), FileAttributeType.Directory | FileAttributeType.Hidden | FileAttributeType.System));
                    items.AddRange(pathsToAdd);
                }
            }

            if (items.Any()) return new GroupItem("Mozilla Thunderbird", emailpath, SelectionItemState.Select) { Selection = items };

            return null;
        }

        private static GroupItem EnumerateLotusNotesStores(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger, RegistryKey userReg, string emailpath, IEnumerable<string> paths)
        {
            if (paths.Any())
                return null;

            emailpath = Path.Combine(emailpath, "Lotus Notes");

            // Notes settings are machine-wide under HKLM. Because of that, a missing user hive
            // does not stop this lookup.
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"Software\Lotus\Notes\"))
            {
                if (subKey == null) return null;
                string lotusDataPath = (string)subKey.GetExpandedValue("DataPath", pref, logger);
                // If DataPath is empty, the Notes program folder is used instead. Its notes.ini
                // [Notes] Directory entry then supplies the data path.
                if (lotusDataPath.IsNullOrEmpty())
                {
                    string lotusPath = (string)subKey.GetExpandedValue("Path", pref, logger);
                    if (lotusPath.IsNullOrEmpty()) return null;
                    if (!Directory.Exists(lotusPath)) return null;
                    string notesIni = Path.Combine(lotusPath, "notes.ini");
                    if (!File.Exists(notesIni)) return null;
                    IniFile notesIniFile = new IniFile(notesIni, false);
                    lotusDataPath = notesIniFile["Notes", "Directory"];
                    if (lotusDataPath.IsNullOrEmpty()) return null;
                }

                // Both registry and ini sources meet here. The data folder must exist before it is
                // offered.
                if (lotusDataPath.IsNullOrEmpty() || !Directory.Exists(lotusDataPath)) return null;

                var items = new List<ISelectionItem>();
                items.Add(new SelectionItem(lotusDataPath.NormalizePath(), FileAttributeType.Folder | FileAttributeType.Hidden | FileAttributeType.System) { State = SelectionItemState.Normal });

                if (items.Any()) return new GroupItem("Lotus Notes", emailpath, SelectionItemState.Select) { Selection = items };
            }

            return null;
        }

        #endregion

        private static string ToHex(IEnumerable<byte> bytes)
        {
            // Writes two uppercase hex digits per byte. For example, bytes 0x0A and 0xFF become
            // "0AFF".
            return bytes.Aggregate(new StringBuilder(), (sb, b) => sb.AppendFormat("{0:X2}", b)).ToString();
        }

        private static string ExtractUnicodeString(byte[] bytes)
        {
            return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
        }

        private static string GetDefaultIconValue(RegistryKey mailClientKey)
        {
            RegistryKey subKey = mailClientKey.OpenSubKey(@"Protocols\mailto\DefaultIcon");
            if (subKey == null) return null;
            // Reads the unnamed default value of the key. A missing value becomes an empty string.
            return Convert.ToString(subKey.GetValue(""));
        }

        /// <summary>
        /// Runs the same getters with an empty target path and no extra path elements. It stops at
        /// the first client that yields a group.
        /// </summary>
        public static bool HasGroupItems(IPreferencesManager pref, IFileSystem fileSystem, NLogger logger)
        {
            RegistryKey mailClientsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Mail");
            if (mailClientsKey == null)
            {
                return false;
            }

            string[] subKeys;
            subKeys = mailClientsKey.GetSubKeyNames();

            RegistryKey userReg;
            using (RegistryExtensions.OpenRegistryUser(pref.LocalPref.LastUserSID, false, out userReg))
                foreach (string subkeyName in subKeys)
                {
                    GroupItem groupItem = null;
                    try
                    {
                        RegistryKey subKey = mailClientsKey.OpenSubKey(subkeyName);
                        Func<IPreferencesManager, IFileSystem, NLogger, RegistryKey, string, IEnumerable<string>, GroupItem> knownStoreGetter;
                        if (_knownStoresGetters.TryGetValue(subkeyName, out knownStoreGetter))
                        {
                            // An empty emailpath is enough here, because only whether a group
                            // exists is tested.
                            groupItem = knownStoreGetter(pref, fileSystem, logger, userReg, "", Enumerable.Empty<string>());
                        }
                    }
                    catch (Exception)
                    {
                    }
                    if (groupItem != null)
                        return true;
                }

            return false;
        }

        private static readonly Dictionary<string, Func<IPreferencesManager, IFileSystem, NLogger, RegistryKey, string, IEnumerable<string>, GroupItem>> _knownStoresGetters;
        private const string StoreProvidersPropertyId = "01023d00";
        private const string ExtraUidsPropertyId = "01023d0d";
        private static readonly string[] _storePropertyIds = { StoreProvidersPropertyId, ExtraUidsPropertyId };
        private const string PstPathPropertyId = "001f6700";
        private const string OstPathPropertyId = "001f6610";
        private static readonly string[] _pathPropertyIds = { PstPathPropertyId, OstPathPropertyId };
    }
}
