/*
 * Finds the mail clients registered on the machine and the folders where each one keeps its mail
 * data. GetMailClients reads each registered client's open command and reports its product name
 * and version. GetGroupItemsForMail pairs each registered client with store folders from
 * GetMailStores, which uses the client name to pick one of the private Enumerate*Stores iterators
 * from the _knownStoresGetters table built in the static constructor. Those iterators read the
 * registry, WMI, or ini and prefs files, and most yield a MailStore only after checking that its
 * folder exists; every MailStore gets a fresh GUID as StoreId. Because the enumerators are lazy
 * iterators, their reads and any exceptions happen only when a result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Configuration;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.IO;
using GarroTia.RemotingSharedLib.Utils;
using Microsoft.Win32;

namespace GarroTia.Common.Utils.MailAndFavorites
{
    public static class MailHelper
    {
        /// <summary>
        /// Hex value names read from Outlook profile registry keys. The first two hold store UIDs
        /// and the last two hold file paths.
        /// </summary>
        const string StoreProvidersPropertyId = "01023d00";
        const string ExtraUidsPropertyId = "01023d0d";
        const string PstPathPropertyId = "001f6700";
        const string OstPathPropertyId = "001f6610";

        /// <summary>
        /// Maps a subkey name under SOFTWARE\Clients\Mail to its store enumerator. Lookups go
        /// through GenericCompare&lt;string&gt;, so name matching follows that comparer.
        /// </summary>
        static readonly Dictionary<string, Func<IEnumerable<MailStore>>> _knownStoresGetters;

        /// <summary>
        /// Both value names are read, in this order, on each service key, and the UIDs found in
        /// both are concatenated.
        /// </summary>
        static readonly string[] _storePropertyIds;
        /// <summary>
        /// Both value names are read on each store key, so one store can give two candidate
        /// directories; duplicates are filtered out later per service.
        /// </summary>
        static readonly string[] _pathPropertyIds;

        static MailHelper()
        {
            _storePropertyIds = new[] { StoreProvidersPropertyId, ExtraUidsPropertyId };
            _pathPropertyIds = new[] { PstPathPropertyId, OstPathPropertyId };

            // A client missing from this table gets an empty store list from GetMailStores, so
            // GetGroupItemsForMail skips it.
            _knownStoresGetters = new Dictionary<string, Func<IEnumerable<MailStore>>>(new GenericCompare<string>())
                {
                    {"Microsoft Outlook", EnumerateOutlookStores},
                    {"Outlook Express", EnumerateOutlookExpressStores},
                    {"Windows Mail", EnumerateWindowsMailStores},
                    {"Windows Live Mail", EnumerateWindowsLiveMailStores},
                    {"Mozilla Thunderbird", EnumerateThunderbirdStores},
                    {"Lotus Notes", EnumerateLotusNotesStores},
                };
        }

        /// <summary>
        /// Lazily yields one GroupItem for each client subkey that has at least one store. The
        /// registry key stays open until enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<GroupItem> GetGroupItemsForMail()
        {
            using (var mailClientsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Mail"))
            {
                if (mailClientsKey == null)
                {
                    // A machine with no client registrations yields an empty sequence instead of
                    // throwing.
                    yield break;
                }

                var subKeyNames = mailClientsKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    // The item is built inside the try and yielded after it, because C# forbids
                    // yield return inside a try block that has a catch.
                    GroupItem item = null;
                    try
                    {
                        var mailClientKey = mailClientsKey.OpenSubKey(subKeyName);
                        // ToList forces the lazy enumerator to run here, inside the try. Any
                        // failure, such as a WMI connect error, a bad registry cast or an IO
                        // error, then skips only this client.
                        var stores = GetMailStores(subKeyName).ToList();
                        if (stores.IsNullOrEmpty()) continue;
                        // StoreIds are fresh GUIDs, so ToDictionary cannot hit a duplicate key;
                        // Paths maps each id to its folder.
                        var paths = stores.ToDictionary(store => store.StoreId, store => store.Path, GenericCompare<string>.Instance);
                        // Null when the client has no DefaultIcon key, and an empty string when
                        // that key has no default value.
                        var icon = GetDefaultIconValue(mailClientKey);
                        item = new GroupItem {Key = subKeyName, Caption = subKeyName, Icon = icon, Paths = paths};                      
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    yield return item;
                }
            }
        }

        /// <summary>
        /// Returns the enumerator's lazy sequence without running it. Each enumeration reads the
        /// sources again and assigns new GUIDs, so callers that need stable ids must materialize
        /// the result once.
        /// </summary>
        public static IEnumerable<MailStore> GetMailStores(string mailClientName)
        {
            Func<IEnumerable<MailStore>> getter;
            if (_knownStoresGetters.TryGetValue(mailClientName, out getter))
            {
                return getter();
            }
            else return new MailStore[0];
        }

        /// <summary>
        /// Unlike GetGroupItemsForMail, this method builds its list eagerly. It adds one entry for
        /// each client subkey whose open command resolves to a file with readable version info.
        /// </summary>
        public static IEnumerable<MailClient> GetMailClients()
        {
            var result = new List<MailClient>();
            using (var mailClientsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\Mail"))
            {
                if (mailClientsKey == null)
                {
                    return new MailClient[0];
                }
                // The default value of the Clients\Mail key names the default client.
                // Convert.ToString turns a missing value into an empty string instead of null.
                string defaultMailClient = Convert.ToString(mailClientsKey.GetValue(""));
                var subKeyNames = mailClientsKey.GetSubKeyNames();
                foreach (var subKeyName in subKeyNames)
                {
                    var mailClientKey = mailClientsKey.OpenSubKey(subKeyName + @"\shell\open\command");
                    if (mailClientKey != null)
                    {
                        object commandValueObject = mailClientKey.GetValue("");
                        if (commandValueObject != null)
                        {
                            string commandValue = commandValueObject.ToString();
                            // For a quoted command, only the text between the first pair of quotes
                            // is kept. For example, "C:\Apps\client.exe" /mailurl:%1 becomes
                            // C:\Apps\client.exe.
                            if (commandValue.Any(p => p == '"'))
                            {
                                commandValue =
                                    new string(commandValue.SkipWhile(p => p != '"').Skip(1).TakeWhile(p => p != '"').ToArray());
                            }
                            try
                            {
                                // An unquoted command that includes arguments also fails here, and
                                // the catch below drops that client.
                                FileVersionInfo mailClientInfo = FileVersionInfo.GetVersionInfo(commandValue);
                                var mailClient = new MailClient {
                                    Default = subKeyName == defaultMailClient, Name = mailClientInfo.ProductName, Version = mailClientInfo.ProductVersion
                                };
                                result.Add(mailClient);
                            }
                            catch
                            {
                                //sometimes command can be just string and FileVersionInfo.GetVersionInfo throws secureity exception
                            }
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Walks Outlook profiles in three registry steps. A service ordinal gives a Service UID,
        /// the UID names a service key whose property values list store UIDs, and each store UID
        /// names a store key whose values hold file paths. The parent directory of each file is
        /// yielded as a store.
        /// </summary>
        private static IEnumerable<MailStore> EnumerateOutlookStores()
        {
            const string regProfilesKeyx86 = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
            const string regProfilesKeyx64 = @"Software\Microsoft\Office\15.0\Outlook\Profiles";

            // Both profile roots are scanned under the current user. Nothing removes duplicates
            // across the two roots, so a profile found under both can yield its stores twice.
            foreach (var regProfilesKey in new[] { regProfilesKeyx86, regProfilesKeyx64 })
            {
                using (var regProfilesRoot = Registry.CurrentUser.OpenSubKey(regProfilesKey))
                {
                    if (regProfilesRoot == null) continue;
                    foreach (string profileId in regProfilesRoot.GetSubKeyNames())
                    {
                        using (var regProfile = regProfilesRoot.OpenSubKey(profileId))
                        {
                            if (regProfile == null) continue;
                            using (var regProfileRootKey = regProfile.OpenSubKey("9375CFF0413111d3B88A00104B2A6676"))
                            {
                                if (regProfileRootKey == null) continue;
                                foreach (string serviceOrdinalId in regProfileRootKey.GetSubKeyNames())
                                {
                                    // A new set is made for each service ordinal. It drops
                                    // repeated directories within one service, compared with
                                    // PathComparer, but not across services.
                                    var storeIds = new HashSet<string>(PathComparer.Instance);

                                    string serviceId;
                                    string profileName;
                                    using (var ordinalRootKey = regProfileRootKey.OpenSubKey(serviceOrdinalId))
                                    {
                                        if (ordinalRootKey == null) continue;
                                        var uidBytes = ordinalRootKey.GetValue("Service UID") as byte[];
                                        if (uidBytes == null) continue;
                                        // The UID bytes become uppercase hex, and Truncate(32) is
                                        // applied to give the name of the sibling service key
                                        // under the same profile.
                                        serviceId = ToHex(uidBytes).Truncate(32);
                                        var nameBytes = ordinalRootKey.GetValue("Account Name") as byte[];
                                        if (nameBytes == null) continue;
                                        // Account Name is UTF-16 text, and it becomes the Name of
                                        // every store found for this service.
                                        profileName = ExtractUnicodeString(nameBytes);
                                    }

                                    using (var serviceKey = regProfile.OpenSubKey(serviceId))
                                    {
                                        if (serviceKey == null) continue;
                                        // Each property value is a run of 16-byte UIDs. ToHex
                                        // turns every 16 bytes into 32 characters, so splitting
                                        // the hex every 32 characters gives one store key name per
                                        // UID.
                                        var storeIds1 = _storePropertyIds
                                            .Select(pid => new {pid, bytes = serviceKey.GetValue(pid) as byte[]})
                                            .Where(b => b.bytes != null)
                                            .Select(b => new {PropId = b, hex = ToHex(b.bytes)})
                                            .SelectMany(b => b.hex.SplitEvery(32), (b, uid) => uid);

                                        foreach (string storeId in storeIds1)
                                        {
                                            using (var storeKey = regProfile.OpenSubKey(storeId))
                                            {
                                                if (storeKey == null) continue;
                                                // Each path value is a UTF-16 file path, and only
                                                // its directory part is kept as the store location.
                                                var paths = _pathPropertyIds
                                                    .Select(pid => new { pid, bytes = storeKey.GetValue(pid) as byte[] })
                                                    .Where(b => b.bytes != null)
                                                    .Select(b => new { PropId = b, path = ExtractUnicodeString(b.bytes) })
                                                    .Select(b => Path.GetDirectoryName(b.path));
                                                
                                                foreach (var filePath in paths)
                                                {
                                                    // GetDirectoryName returns null for a path with no
                                                    // directory part, such as a root.
                                                    if (filePath == null) continue;
                                                    // Add returns false for a directory this service
                                                    // already yielded. The set is updated before the
                                                    // existence check, so a missing directory is also
                                                    // remembered.
                                                    if (!storeIds.Add(filePath)) continue;
                                                    if (!Directory.Exists(filePath)) continue;
                                                    // Profile holds the registry profile subkey name,
                                                    // and Name holds the account name read above.
                                                    yield return new MailStore {
                                                        StoreId = Guid.NewGuid().ToString(),
                                                        Profile = profileId,
                                                        Path = filePath,
                                                        Name = profileName
                                                    };
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists identity subkeys through the WMI registry provider on the local machine, then
        /// reads each identity's store root directly from the current user's registry.
        /// </summary>
        private static IEnumerable<MailStore> EnumerateOutlookExpressStores()
        {
            const string regOutlookExpressIdentitiesKey = @"Software\Microsoft\Outlook Express\";
            const string regStoreKeyName = "Store Root";
            const string regUsernameKeyName = "Username";

            // EnumKey takes the hive and subkey name. InvokeMethod writes the out parameter back
            // into inParams[2].
            object[] inParams = new object[3];
            inParams[0] = unchecked((uint)0x80000001); // HKEY_CURRENT_USER
            inParams[1] = @"Identities";

            var scope = new ManagementScope();
            scope.Path.Server = Environment.MachineName;
            scope.Path.NamespacePath = "root\\default";
            scope.Options.EnablePrivileges = true;
            scope.Options.Impersonation = ImpersonationLevel.Impersonate;
            // Connect throws when WMI is unavailable. Because this is an iterator, the exception
            // appears only on enumeration, where GetGroupItemsForMail catches it.
            scope.Connect();

            var clsManager = new ManagementClass("stdRegProv");
            clsManager.Scope = scope;
            clsManager.InvokeMethod("EnumKey", inParams);

            // inParams[2] stays null when EnumKey reports no names, and then nothing is yielded.
            if (inParams[2] != null)
            {
                var localProfileIds = inParams[2] as string[];
                if (localProfileIds != null)
                {
                    foreach (var profileId in localProfileIds)
                    {
                        using (RegistryKey profileKey = Registry.CurrentUser.OpenSubKey(@"Identities\" + profileId))
                        {
                            if (profileKey == null) continue;
                            // Username may be missing, which leaves the store's Name null.
                            var profileName = (string)profileKey.GetValue(regUsernameKeyName);

                            using (RegistryKey rootIdentityKey = profileKey.OpenSubKey(regOutlookExpressIdentitiesKey))
                            {
                                if (rootIdentityKey == null) continue;

                                var storeLocationsSubKeys = rootIdentityKey.GetSubKeyNames();
                                foreach (var subKeyName in storeLocationsSubKeys)
                                {
                                    using (var storeKey = rootIdentityKey.OpenSubKey(subKeyName))
                                    {
                                        if (storeKey == null) continue;
                                        // Every subkey under the identity's settings key is
                                        // checked for a Store Root string. Only a root that names
                                        // an existing directory becomes a store.
                                        var paths = storeKey.GetValue(regStoreKeyName) as string;
                                        if (string.IsNullOrEmpty(paths)) continue;
                                        if (!Directory.Exists(paths)) continue;
                                        yield return new MailStore
                                        {
                                            StoreId = Guid.NewGuid().ToString(),
                                            Name = profileName,
                                            Path = paths,
                                            Profile = profileId,
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Yields at most one store, taken from the Store Root value under the current user. Name
        /// and Profile are fixed labels.
        /// </summary>
        private static IEnumerable<MailStore> EnumerateWindowsMailStores()
        {
            const string regStoreListKey = @"Software\Microsoft\Windows Mail\";
            const string regStoreKeyName = "Store Root";
            using (RegistryKey rootStoreKey = Registry.CurrentUser.OpenSubKey(regStoreListKey))
            {
                if (rootStoreKey != null)
                {
                    var path = (string)rootStoreKey.GetValue(regStoreKeyName);
                    if (path != null)
                    {
                        if (!Directory.Exists(path))
                        {
                            // A configured root that does not exist ends the sequence with no
                            // store.
                            yield break;
                        }
                        yield return new MailStore
                        {
                            StoreId = Guid.NewGuid().ToString(),
                            Path = path,
                            Name = "Windows Mail",
                            Profile = "Windows Mail"
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same single-store pattern as EnumerateWindowsMailStores, with a different
        /// key and labels.
        /// </summary>
        private static IEnumerable<MailStore> EnumerateWindowsLiveMailStores()
        {
            const string regStoreListKey = @"Software\Microsoft\Windows Live Mail\";
            const string regStoreKeyName = "Store Root";
            using (RegistryKey rootStoreKey = Registry.CurrentUser.OpenSubKey(regStoreListKey))
            {
                if (rootStoreKey != null)
                {
                    var path = (string) rootStoreKey.GetValue(regStoreKeyName);
                    if (path != null)
                    {
                        if (!Directory.Exists(path))
                        {
                            yield break;
                        }
                        yield return new MailStore
                        {
                            StoreId = Guid.NewGuid().ToString(),
                            Path = path,
                            Name = "Windows Live Mail",
                            Profile = "Windows Live Mail"
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Reads profiles.ini under the roaming application data folder. For each profile section
        /// it parses prefs.js and yields one store for each mail server entry that has both a name
        /// and a directory.
        /// </summary>
        private static IEnumerable<MailStore> EnumerateThunderbirdStores()
        {
            var configurationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Thunderbird\";
            if (!Directory.Exists(configurationPath))
            {
                yield break;
            }
            var profilesIniPath = Path.Combine(configurationPath, "profiles.ini");
            if (!File.Exists(profilesIniPath))
            {
                yield break;
            }
            var profiles = new IniFile(profilesIniPath, false);
            foreach (var section in profiles.Sections)
            {
                // Only sections whose names start with Profile are used. For example, [Profile0]
                // is read and [General] is skipped.
                if (!section.Key.StartsWith("Profile"))
                {
                    continue;
                }
                // A relative path is joined to the configuration folder, with forward slashes
                // turned into the platform separator. For example, Profiles/abc.default becomes
                // <AppData>\Thunderbird\Profiles\abc.default.
                var profilePath = section.Value["IsRelative"] == "1"
                                        ? Path.Combine(configurationPath, section.Value["Path"].Replace('/', Path.DirectorySeparatorChar))
                                        : section.Value["Path"];
                if (!Directory.Exists(profilePath))
                {
                    continue;
                }
                // GetFiles with an exact file name as the pattern finds prefs.js directly in the
                // profile folder.
                var prefsJsFilePath = Directory.GetFiles(profilePath, "prefs.js").FirstOrDefault();
                if (prefsJsFilePath == null) continue;                
                // Matches lines such as user_pref("mail.server.server2.directory", "..."). The key
                // must be followed immediately by a quote, so longer keys like directory-rel are
                // not matched. The value is greedy up to the last ')' on the same line, and it
                // keeps its surrounding quotes.
                var regex = new Regex("user_pref\\(\"mail\\.server\\.(?<server>server\\d+)\\.(?<key>(directory|name))\", *(?<value>.+)\\)");
                var text = File.ReadAllText(prefsJsFilePath);
                // Groups the matches by serverN and takes the first name and the first directory
                // of each group. A server that lacks either one is dropped.
                var stores = from m in regex.Matches(text).Cast<Match>()
                             select new {server=m.Groups["server"].Value, m} into s
                             group s.m by s.server
                             into g
                             select new { g, name=g.Where(x=>x.Groups["key"].Value=="name").Select(x=>x.Groups["value"].Value).FirstOrDefault() } into x
                             select new {x, directory=x.g.Where(z => z.Groups["key"].Value == "directory").Select(z => z.Groups["value"].Value).FirstOrDefault() }
                             into b
                             where b.x.name != null && b.directory != null
                             select new MailStore
                             {
                                 // The query is deferred, so the GUID is made when the foreach
                                 // below evaluates it.
                                 StoreId = Guid.NewGuid().ToString(),
                                 Profile = section.Value["name"],
                                 Name = b.x.name,
                                 Path = b.directory.Replace(@"\\", @"\").Replace("\"", "")
                             };
                foreach (var store in stores)
                {
                    yield return store;
                }
            }
        }

        /// <summary>
        /// Yields at most one store from the machine-wide install. It uses the DataPath registry
        /// value, or if that is empty, the Directory entry in notes.ini under the install Path.
        /// </summary>
        private static IEnumerable<MailStore> EnumerateLotusNotesStores()
        {
            using (var rootStoreKey = Registry.LocalMachine.OpenSubKey(@"Software\Lotus\Notes\"))
            {
                if (rootStoreKey == null)
                {
                    yield break;
                }
                var dataPath = (string) rootStoreKey.GetValue("DataPath");
                // The fallback needs the install Path to exist and to contain notes.ini. Any
                // missing step ends the sequence with no store.
                if (dataPath.IsNullOrEmpty())
                {
                    var notesPath = (string) rootStoreKey.GetValue("Path");
                    if (notesPath.IsNullOrEmpty())
                    {
                        yield break;
                    }
                    if(!Directory.Exists(notesPath))
                    {
                        yield break;
                    }
                    var notesIni = Path.Combine(notesPath, "notes.ini");
                    if (!File.Exists(notesIni))
                    {
                        yield break;
                    }
                    var iniFile = new IniFile(notesIni, false);
                    // Reads the Directory key from the [Notes] section of the ini file.
                    dataPath = iniFile["Notes", "Directory"];
                    if(dataPath.IsNullOrEmpty())
                    {
                        yield break;
                    }
                }
                // Both sources of the data path must end at an existing directory before a store
                // is yielded.
                if (dataPath.IsNullOrEmpty() || !Directory.Exists(dataPath))
                {
                    yield break;
                }
                yield return new MailStore
                {
                    StoreId = Guid.NewGuid().ToString(),
                    Path = dataPath,
                    Name = "Lotus Notes",
                    Profile = "Lotus Notes"
                };
            }
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits. For example, bytes 0x0A, 0xFF give "0AFF",
        /// so 16 bytes give 32 characters.
        /// </summary>
        private static string ToHex(IEnumerable<byte> bytes)
        {
            return bytes.Aggregate(new StringBuilder(), (sb, b) => sb.AppendFormat("{0:X2}", b)).ToString();
        }

        /// <summary>
        /// Decodes UTF-16 little-endian text and trims trailing NULs. For example, bytes 41 00 42
        /// 00 00 00 give "AB".
        /// </summary>
        private static string ExtractUnicodeString(byte[] bytes)
        {
            return Encoding.Unicode.GetString(bytes).TrimEnd('\0');
        }

        /// <summary>
        /// Reads the default value of Protocols\mailto\DefaultIcon under the client key. It returns
        /// null when that key is missing, and Convert.ToString gives an empty string when the key
        /// has no default value.
        /// </summary>
        private static string GetDefaultIconValue(RegistryKey mailClientKey)
        {
            var protocolsKey = mailClientKey.OpenSubKey(@"Protocols\mailto\DefaultIcon");
            if(protocolsKey == null)
            {
                return null;
            }
            return Convert.ToString(protocolsKey.GetValue(""));
        }        
    }
}
