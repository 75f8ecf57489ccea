/*
 * Keeps the program's settings in two stores and keeps them in step: a Configuration object that
 * is serialized to JSON, passed through CryptoManager.LocalEncrypt and written to
 * Configuration.bin under the common application data folder, and a set of local preferences
 * copied through reflection to and from a registry profile key, one property at a time. The
 * constructor reads the local preferences first, because their IsConfigured flag decides whether
 * the file is loaded or defaults are built. Saving with sendToServer bumps the "C"-prefixed
 * version string and pushes the JSON through the HTTP provider, which SetHttpProtocolProvider must
 * supply beforehand. Per-saveset preferences, schedules, selections and filters live in
 * Configuration.SaveSetConfigurationList, keyed by saveset id. A configuration read by
 * ImportConfiguration is held apart until SetImportedConfiguration merges it.
 */
using GarroTia.IOSystem.Impersonation;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Collections;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Newtonsoft.Json;
using GarraLia.ServiceCommon.Protocols;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using GarroTia.Business.Preferences;
using GarroTia.RemotingSharedLib.Exceptions;
using FileGroup = GarroTia.RemotingSharedLib.Business.Preferences.FileGroup;

namespace GarroTia.Business
{
    /// <summary>
    /// Besides the main configuration, the Get methods that take imported = true read from the
    /// configuration last loaded by ImportConfiguration and never from the live one.
    /// </summary>
    public class PreferencesManager : IPreferencesManager
    {
        private static readonly ILog Logger = LogManager.GetLogger("PreferencesManager");
        /// <summary>
        /// Full path of the settings file, fixed at construction; ConfigExists, LoadConfiguration
        /// and SaveConfiguration all use it.
        /// </summary>
        private readonly string _configPath;
        /// <summary>
        /// Replaced by a new instance on every GetLocalApplicationPreferences call, so a reference
        /// taken before that call no longer tracks this field.
        /// </summary>
        private LocalApplicationPref _localApplicationPref;
        /// <summary>
        /// Stays null until SetHttpProtocolProvider runs. SynchronizeConfiguration and
        /// GetConfigurationFromServer catch the resulting failure and log it, while
        /// SendConfigurationToServer rethrows it.
        /// </summary>
        private IHttpProtocolProvider _httpProtocolProvider;
        /// <summary>
        /// Set by ImportConfiguration and read by SetImportedConfiguration, ExportConfiguration is
        /// unrelated; it stays null until an import succeeds.
        /// </summary>
        private ImportExportConfiguration _importedConfiguration;

        /// <summary>
        /// Replaced as a whole by LoadConfiguration and GetConfigurationFromServer, so callers
        /// should read it again rather than keep the old instance.
        /// </summary>
        internal Configuration Configuration { get; set; }

        /// <summary>
        /// Order matters here: local preferences come first because IsConfigured picks between
        /// loading and defaults, and the temp folder check and the edition limits only run once
        /// Configuration exists, since both read it. The impersonation proxy is given this instance
        /// last, together with the last user SID from the local preferences. With forceLoadConfig
        /// the file is loaded even if the registry says the program is not configured; a missing or
        /// unreadable file then still falls back to InitConfiguration inside LoadConfiguration.
        /// </summary>
        public PreferencesManager(bool forceLoadConfig = false)
        {
            var parentPath = SpecialFolder.CommonApplicationData;
            _configPath = Path.Combine(parentPath, "Configuration.bin");

            Configuration = new Configuration();
            _localApplicationPref = new LocalApplicationPref();
            GetLocalApplicationPreferences();
            if (forceLoadConfig || (ConfigExists && _localApplicationPref.IsConfigured))
            {
                LoadConfiguration();
            }
            else
            {
                InitConfiguration();
            }

            TestAndCreateTempFolder();
            LimitPersoConfiguration();
            ImpersonationProxy.SetPreferencesManager(this, _localApplicationPref.LastUserSID);
        }

        /// <summary>
        /// Forces six alert flags off in memory when the edition is not Pro. It does not save, so
        /// the stored values change only if a later SaveConfiguration writes them. Because the
        /// constructor calls it after loading, any value read from the file is overridden.
        /// </summary>
        private void LimitPersoConfiguration()
        {
            if (!SoftwareInfo.IsProVersion)
            {
                //Pro function
                Configuration.CommunApplicationPref.IsRetentionAlert = false;
                Configuration.CommunApplicationPref.IsEmptySelectionAlert = false;
                Configuration.CommunApplicationPref.IsStorageGainAlert = false;
                Configuration.CommunApplicationPref.IsAutomaticAnalysisAlert = false;
                Configuration.CommunApplicationPref.IsCorruptedDiskAlert = false;
                Configuration.CommunApplicationPref.IsRansomwareAlert = false;
            }
        }

        /// <summary>
        /// Builds a fresh configuration: default file groups from the embedded JSON resource,
        /// impersonation settings taken once from an optional XML file, and ConfigurationVersion
        /// 12, the same number UpdateConfigurationVersion and ExportConfiguration use.
        /// LoadConfiguration also falls back here when reading the file fails.
        /// </summary>
        private void InitConfiguration()
        {
            Configuration.FileGroups = GetDefaultFileGroups();
            LoadImpersonationConfig();
            Configuration.ConfigurationVersion = 12;
        }

        /// <summary>
        /// Writes to disk and sends to the server only when the migrator reports that it changed
        /// something, so calling this on an already migrated configuration does no I/O.
        /// </summary>
        public void MigrateConfiguration()
        {
            if (PreferenceManagerMigrator.MigrateConfiguration(Configuration))
            {
                SaveConfiguration(true);
            }
        }

        /// <summary>
        /// Replaces an empty temp folder, or one inside the Windows directory, with the default
        /// path. The test is a case-insensitive prefix match against %windir%, or "c:\windows" when
        /// the variable is unset, so "C:\WINDOWS\Temp" is replaced and so is any sibling folder
        /// whose name begins the same way. Any other folder is created if missing, and the default
        /// is used when creation fails. The new value is only changed in memory and is not saved
        /// here.
        /// </summary>
        public void TestAndCreateTempFolder()
        {
            try
            {
                if (string.IsNullOrEmpty(TempFolder) ||
                    TempFolder.StartsWith(Environment.GetEnvironmentVariable("windir") ?? "c:\\windows", StringComparison.OrdinalIgnoreCase))
                {
                    TempFolder = DefaultTempPath;
                }
                else
                {
                    if (!Directory.Exists(TempFolder))
                    {
                        try
                        {
                            Logger.InfoFormat("try to create temp folder '{0}' : ", TempFolder);
                            Directory.CreateDirectory(TempFolder);
                        }
                        catch (Exception e)
                        {
                            Logger.WarnFormat("Cannot create temp folder '{0}' : {1}", TempFolder, e.Message);
                            TempFolder = DefaultTempPath;
                        }
                    }

                    Logger.InfoFormat("The temp folder is : '{0}' : ", TempFolder);
                }
            }
            catch (Exception e)
            {
                Logger.WarnFormat("Cannot test temp folder '{0}' : {1}", TempFolder, e.Message);
            }
        }

        /// <summary>
        /// Checks only that the file exists; it says nothing about whether the file can be
        /// decrypted or parsed.
        /// </summary>
        public bool ConfigExists 
        { 
            get { return File.Exists(_configPath); } 
        }

        public void SetHttpProtocolProvider(IHttpProtocolProvider httpProtocolProvider)
        {
            _httpProtocolProvider = httpProtocolProvider;
        }

        /// <summary>
        /// Version strings are a letter followed by a number: the server's version is read and
        /// compared with LocalVersion by GetVersionNumber. The server copy is pulled only when the
        /// server version starts with "S" and its number is higher than the local one. For example,
        /// server "S12" and local "C9" pull, but server "C12" never does. A null server version
        /// means the server has none, so the local configuration is pushed. Nothing happens when
        /// the local flag says no copy was ever sent. Returns false only after a pull; errors are
        /// logged and still return true.
        /// </summary>
        public bool SynchronizeConfiguration()
        {
            try
            {
                var configVersion = _httpProtocolProvider.GetAccountConfigurationVersion();
                if (configVersion != null)
                {
                    if (_localApplicationPref.IsConfigSentToServer)
                    {
                        // Both halves of this test ask the same thing of the server version
                        // (starts with "S", higher number) and differ only in whether the local
                        // version starts with "S" or "C"; any other local prefix never triggers a
                        // pull.
                        if ((configVersion.StartsWith("S") && LocalVersion.StartsWith("S")
                             && GetVersionNumber(LocalVersion) < GetVersionNumber(configVersion))
                            || (configVersion.StartsWith("S") && LocalVersion.StartsWith("C")
                                && GetVersionNumber(LocalVersion) < GetVersionNumber(configVersion)))
                        {
                            GetConfigurationFromServer();
                            return false;
                        }
                    }
                }
                else
                {
                    SendConfigurationToServer();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while synchronizing configuration : ", e);
            }

            return true;
        }

        /// <summary>
        /// With sendToServer the version becomes "C" plus one more than
        /// Configuration.VersionNumber, for example VersionNumber 4 gives "C5", and it is set
        /// before serializing so both the file and the server copy carry it. A MaintenanceException
        /// is rethrown, while any other failure is logged and returns false. That includes a failed
        /// send after the file was already written, so false does not mean the disk copy is
        /// unchanged.
        /// </summary>
        public bool SaveConfiguration(bool sendToServer)
        {
            try
            {
                if (sendToServer)
                {
                    LocalVersion = $"C{Configuration.VersionNumber + 1}";
                }
                // The configuration is serialized and encrypted before FileMode.Create truncates
                // the existing file, so a failure there leaves the file saved before intact; a
                // failure while writing can still leave it empty or partial.
                var json = JsonConvert.SerializeObject(Configuration);
                var byteArray = CryptoManager.LocalEncrypt(Encoding.UTF8.GetBytes(json));
                using (Stream file = File.Open(_configPath, FileMode.Create))
                {
                    file.Write(byteArray, 0, byteArray.Length);
                }

                if (sendToServer)
                {
                    SendConfigurationToServer();
                }

                return true;
            }
            catch (MaintenanceException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error("Error while saving configuration : ", e);
            }

            return false;
        }

        /// <summary>
        /// Sends the full configuration as UTF-8 JSON tagged with format 12. The
        /// IsConfigSentToServer flag is written to the registry on both success and failure, so
        /// SynchronizeConfiguration only compares versions after a send has succeeded. The
        /// exception is rethrown after the flag is cleared, so callers such as SaveConfiguration
        /// see the failure.
        /// </summary>
        public void SendConfigurationToServer()
        {
            try
            {
                var jsonString = JsonConvert.SerializeObject(Configuration);
                using (var cfgStreamReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(jsonString))))
                {
                    _httpProtocolProvider.SendAccountConfiguration(cfgStreamReader, 12);
                }

                _localApplicationPref.IsConfigSentToServer = true;
                SetLocalApplicationPreferences(false);
            }
            catch (Exception e)
            {
                Logger.Error("Error while sending configuration to server : ", e);
                _localApplicationPref.IsConfigSentToServer = false;
                SetLocalApplicationPreferences(false);
                throw;
            }
        }

        /// <summary>
        /// Replaces the whole Configuration with the server copy, so settings held only in memory
        /// are lost. Then it checks the temp folder again, because the server's value may not suit
        /// this machine, and migrates, saving and sending back only if the migrator changed
        /// something. A null stream leaves everything as it was. If deserialization throws, the
        /// assignment never happens and the old configuration stays; the error is only logged.
        /// </summary>
        public void GetConfigurationFromServer()
        {
            try
            {
                var stream = _httpProtocolProvider.GetAccountConfiguration();
                if (stream != null)
                {
                    using (stream)
                    {
                        Configuration = JsonConvert.DeserializeObject<Configuration>(new StreamReader(stream).ReadToEnd());
                        TestAndCreateTempFolder();
                        if (PreferenceManagerMigrator.MigrateConfiguration(Configuration))
                        {
                            SaveConfiguration(true);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while getting configuration from server : ", e);
            }
        }

        /// <summary>
        /// Brings the saveset configurations in line with the savesets that really exist. Entries
        /// whose id matches no existing saveset are removed. Savesets with no entry trigger one
        /// pull from the server and a second check, and if some are still missing a
        /// ConfigurationException is thrown. Finally each remaining entry has its schedule checked.
        /// For example, existing {1, 2} and configured {2, 3}: entry 3 is removed, then saveset 1
        /// causes a server pull.
        /// </summary>
        public void CheckSaveSetConfig(IEnumerable<SaveSetElement> existingSavesets)
        {
            var saveSetConfig = Configuration.SaveSetConfigurationList.Values;
            // ToArray collects the obsolete entries before any Remove runs, so the dictionary is
            // not changed while it is being enumerated.
            foreach (var missing in saveSetConfig.Where(c => existingSavesets.All(e => e.Id != c.SaveSetId))
                                                 .Select(c => new { Id = c.SaveSetId, Name = c.SaveSetName })
                                                 .ToArray())
            {
                Logger.WarnFormat("Remove obsolete configuration {0}{1} ", missing.Name, missing.Id);
                Configuration.SaveSetConfigurationList.Remove(missing.Id);
            }

            var existingNames = existingSavesets.Where(s => saveSetConfig.All(c => c.SaveSetId != s.Id)).Select(s => s.Name).ToArray();
            if (existingNames.Length != 0)
            {
                try
                {
                    // GetConfigurationFromServer may replace Configuration with a new object, so
                    // the Values view taken earlier would still point at the old dictionary; it is
                    // read again here before the names are recomputed.
                    GetConfigurationFromServer();
                    saveSetConfig = Configuration.SaveSetConfigurationList.Values;
                    existingNames = existingSavesets.Where(s => saveSetConfig.All(c => c.SaveSetId != s.Id)).Select(s => s.Name).ToArray();

                    if (existingNames.Length != 0)
                    {
                        var saveSetsMissingConfig = existingNames.Aggregate((a, b) => a + ", " + b);
                        Logger.WarnFormat("Configuration not found for savesets {0}", saveSetsMissingConfig);
                        throw new ConfigurationException(string.Format(Strings.error_missingConfig, saveSetsMissingConfig));
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(Strings.error_missingConfig, e);
                    throw new ConfigurationException(Strings.error_missingConfig);
                }
            }

            foreach (var saveSetConfiguration in Configuration.SaveSetConfigurationList.Values)
            {
                CheckScheduleTasks(saveSetConfiguration.SaveSetId);
            }
        }

        /// <summary>
        /// Reads the registry again and migrates the local preferences according to
        /// ConfigurationVersion before pairing them with the server-side preferences held in
        /// Configuration.
        /// </summary>
        public IApplicationPreferences LoadApplicationPreferences()
        {
            GetLocalApplicationPreferences();
            PreferenceManagerMigrator.MigrateLocalApplicationPreferences(
                Configuration.ConfigurationVersion,
                _localApplicationPref);
            
            return new ApplicationPreferences
                {
                    Local = _localApplicationPref,
                    Server = Configuration.CommunApplicationPref
                };
        }

        /// <summary>
        /// The local half is cast to LocalApplicationPref, so any other implementation of the
        /// interface throws InvalidCastException. Only the local half is persisted here (to the
        /// registry); the server half stays in memory until a SaveConfiguration call.
        /// </summary>
        public void SetApplicationPreferences(IApplicationPreferences preferences)
        {
            Configuration.CommunApplicationPref = preferences.Server;
            _localApplicationPref = (LocalApplicationPref)preferences.Local;
            SetLocalApplicationPreferences(false);
        }

        /// <summary>
        /// Writes each ILocalApplicationPref property to the registry key. Booleans are stored as 1
        /// or 0 and other types as strings, with null stored as an empty string. A property without
        /// a DefaultValue attribute is skipped while it holds its type's default (false, 0 or
        /// null), so such values are never written; a property that has the attribute is always
        /// written. A null key, meaning the profile key could not be opened, makes the method
        /// return quietly, and errors are logged without being rethrown.
        /// </summary>
        private void SetLocalApplicationPreferences(bool create)
        {
            try
            {
                using (var key = RegistryHelper.GetProfileKey(true, create))
                {
                    if (key == null) return;
                    foreach (var prop in typeof(ILocalApplicationPref).GetProperties())
                    {
                        var val = prop.GetValue(_localApplicationPref, null);
                        if (prop.GetCustomAttributes(typeof(DefaultValueAttribute), true).Cast<DefaultValueAttribute>().FirstOrDefault()
                            == null)
                        {
                            // For reference types the default stays null; Activator.CreateInstance
                            // gives the zero value of a value type, such as false or 0, for the
                            // comparison below.
                            object defaultVal = null;
                            if (prop.PropertyType.IsValueType)
                            {
                                defaultVal = Activator.CreateInstance(prop.PropertyType);
                            }
                            if (Equals(val, defaultVal))
                            {
                                continue;
                            }
                        }
                        if (prop.PropertyType.FullName == "System.Boolean")
                        {
                            key.SetValue(prop.Name, (bool)val ? 1 : 0);
                        }
                        else
                        {
                            key.SetValue(prop.Name, val == null ? string.Empty : val.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while setting locale application preferences : ", e);
            }
        }

        /// <summary>
        /// Rebuilds the local preferences from the registry. A value whose name matches a property
        /// is applied through ReflectionHelper. A property with no stored value but with a
        /// DefaultValue attribute gets that default, and the default is also written back so the
        /// key holds it next time. A property with neither keeps the value of a new
        /// LocalApplicationPref. A missing key leaves a fresh instance. Unlike
        /// SetLocalApplicationPreferences, registry errors here are not caught.
        /// </summary>
        public void GetLocalApplicationPreferences()
        {
            using (var key = RegistryHelper.GetProfileKey(true, false))
            {
                _localApplicationPref = new LocalApplicationPref();
                if (key == null) return;
                // All values are read into a dictionary first, so each property lookup afterwards
                // is a plain key test.
                var keyvalues = key.GetValueNames().ToDictionary(k => k, key.GetValue);
                foreach (var prop in typeof(ILocalApplicationPref).GetProperties())
                {
                    if (keyvalues.ContainsKey(prop.Name))
                    {
                        ReflectionHelper.SetPropertyValue(_localApplicationPref, prop, keyvalues[prop.Name]);
                    }
                    else
                    {
                        var defaultAttribute = prop.GetCustomAttributes(typeof(DefaultValueAttribute), true).Cast<DefaultValueAttribute>().FirstOrDefault();
                        if (defaultAttribute != null)
                        {
                            if (prop.PropertyType.FullName == "System.Boolean")
                            {
                                key.SetValue(prop.Name, (bool)defaultAttribute.Value ? 1 : 0);
                            }
                            else
                            {
                                key.SetValue(prop.Name, defaultAttribute.Value.ToString());
                            }
                            ReflectionHelper.SetPropertyValue(_localApplicationPref, prop, defaultAttribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An unknown id returns a new set of defaults rather than null. With imported true,
        /// _importedConfiguration and its Configurations must already be set by
        /// ImportConfiguration, because unlike the other imported readers this one does not check
        /// for null.
        /// </summary>
        public ISaveSetPreferences LoadSaveSetPreferences(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].GetSaveSetPreferences();
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return Configuration.SaveSetConfigurationList[saveSetId].GetSaveSetPreferences();
                }
            }

            return GetDefaultSaveSetPreferences();
        }

        /// <summary>
        /// Id 0 is refused. An existing entry is updated, and otherwise a new SaveSetConfiguration
        /// is added that holds only these preferences. The pref is passed on with an "as" cast, so
        /// an object that is not a SaveSetPreferences arrives as null. Nothing is saved to disk
        /// here.
        /// </summary>
        public void SetSaveSetPreferences(ISaveSetPreferences pref, long saveSetId)
        {
            if (saveSetId == 0)
            {
                throw new ArgumentException("Saveset identifier cannot be 0");
            }

            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SetSaveSetPreferences(pref as SaveSetPreferences);
            }
            else
            {
                var saveSetConfig = new SaveSetConfiguration();
                saveSetConfig.SetSaveSetPreferences(pref as SaveSetPreferences);
                Configuration.SaveSetConfigurationList.Add(saveSetId, saveSetConfig);
            }
        }

        ISaveSetPreferences IPreferencesManager.GetDefaultSaveSetPreferences()
        {
            return GetDefaultSaveSetPreferences();
        }

        /// <summary>
        /// Starts from a new SaveSetPreferences and applies the DefaultValue attribute found on
        /// each ISaveSetPreferences property. Properties without the attribute keep whatever the
        /// new instance holds.
        /// </summary>
        public static ISaveSetPreferences GetDefaultSaveSetPreferences()
        {
            var pref = new SaveSetPreferences();

            foreach (var prop in typeof(ISaveSetPreferences).GetProperties())
            {
                var defaultAttribute = prop.GetCustomAttributes(typeof(DefaultValueAttribute), false).Cast<DefaultValueAttribute>().FirstOrDefault();
                if (defaultAttribute != null)
                {
                    ReflectionHelper.SetPropertyValue(pref, prop, defaultAttribute.Value);
                }
            }

            return pref;
        }

        /// <summary>
        /// Returns null, not a default object, when the id is unknown or no configuration has been
        /// imported, so callers must check the result.
        /// </summary>
        public SaveSetInfo GetSaveSetInfo(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null)
                {
                    if (_importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                    {
                        return _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].GetSaveSetInfo();
                    }
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return Configuration.SaveSetConfigurationList[saveSetId].GetSaveSetInfo();
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the indexer without a ContainsKey check, so the saveset must already have an entry;
        /// unlike the overload below, this one never creates one. The change is saved to disk but
        /// not sent to the server.
        /// </summary>
        public void SetSaveSetInfo(SaveSetInfo saveSetInfo)
        {
            if (saveSetInfo.SaveSetID == 0)
            {
                throw new ArgumentException("Saveset identifier cannot be 0");
            }

            Configuration.SaveSetConfigurationList[saveSetInfo.SaveSetID].SetSaveSetInfo(saveSetInfo);
            SaveConfiguration(false);
        }

        /// <summary>
        /// The storage path is kept only for Local storage and is emptied otherwise. If the saveset
        /// has no entry yet, LoadSaveSetPreferences finds none and returns defaults, so the new
        /// entry starts with default preferences. The change stays in memory until a later save.
        /// </summary>
        public void SetSaveSetInfo(long saveSetId, string saveSetName, string computerId, string version,
                                   bool isBackupOffline, int backupOrder, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType)
        {
            if (saveSetId == 0)
            {
                throw new ArgumentException("Saveset identifier cannot be 0");
            }

            var saveset = new SaveSetInfo
            {
                SaveSetID = saveSetId,
                SaveSetName = saveSetName,
                ComputerID = computerId,
                Version = version,
                IsBackupOffline = isBackupOffline,
                BackupOrder = backupOrder,
                StorageType = storagetype,
                LocalStoragePath = (storagetype == SaveSetStorageType.Local) ? storagepath : string.Empty,
                SaveSetType = saveSetType
            };

            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SetSaveSetInfo(saveset);
            }
            else
            {
                var ssp = LoadSaveSetPreferences(saveset.SaveSetID) as SaveSetPreferences;
                var ss = new SaveSetConfiguration();
                ss.SetSaveSetInfo(saveset);
                ss.SetSaveSetPreferences(ssp);
                Configuration.SaveSetConfigurationList.Add(saveset.SaveSetID, ss);
            }
        }

        /// <summary>
        /// Unknown ids are ignored without any save. A known id is saved and sent, so the version
        /// string is bumped.
        /// </summary>
        public void SetIsBackupOffline(long saveSetId, bool value)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].IsBackupOffline = value;
                SaveConfiguration(true);
            }
        }

        /// <summary>
        /// Removes the entry and then saves and sends. An unknown id leaves everything untouched
        /// and does no I/O.
        /// </summary>
        public void DeleteSaveSet(long saveSetId)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList.Remove(saveSetId);
                SaveConfiguration(true);
            }
        }

        /// <summary>
        /// If any schedule task of the saveset has ScheduleSpan "0", the whole task list is
        /// replaced by an empty one, which puts the saveset back to manual mode. Other valid tasks
        /// are dropped too. The change is not saved here. Any failure, such as an unknown id, is
        /// logged under the missing-configuration message and swallowed.
        /// </summary>
        private void CheckScheduleTasks(long saveSetId)
        {
            try
            {
                var listScheduleTasks = Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks;
                if (listScheduleTasks != null)
                {
                    if (listScheduleTasks.Any(scheduleTask => scheduleTask.ScheduleSpan == "0"))
                    {
                        Logger.Warn("Schedule Task with ScheduleSpan = 0 ==> deleted and return to manual mode");
                        Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks = new List<ScheduleTask>();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(Strings.error_missingConfig, e);
            }
        }

        /// <summary>
        /// Always returns a new list, so callers can change it freely. A null stored list gives an
        /// empty result through EmptyIfNull, as do an unknown id and a missing import.
        /// </summary>
        public IList<IScheduleTask> GetScheduleTasks(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null)
                {
                    if (_importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                    {
                        return _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].ScheduleTasks.EmptyIfNull().Cast<IScheduleTask>().ToList();
                    }
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks.EmptyIfNull().Cast<IScheduleTask>().ToList();
                }
            }

            return new List<IScheduleTask>();
        }

        /// <summary>
        /// Each item is cast to ScheduleTask, so passing another IScheduleTask implementation
        /// throws InvalidCastException when ToList runs. An unknown id is ignored.
        /// </summary>
        public void SetScheduleTasks(long saveSetId, IList<IScheduleTask> tasksList)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks = tasksList.Cast<ScheduleTask>().ToList();
            }
        }

        /// <summary>
        /// Only items whose state is Unspecified or Included are stored, so items in any other
        /// state are not kept in the saved selection. Unknown ids are ignored.
        /// </summary>
        public void SaveBackupSelection(long saveSetId, IList<ISelectionItem> selectionFiles)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId]
                    .SetSelectionItemConfigurations(
                        selectionFiles.Where(s => s.State.In(SelectionItemState.Unspecified, SelectionItemState.Included)));
            }
        }

        public IEnumerable<ISelectionItem> GetBackupSelectionItems(long saveSetId, bool imported = false)
        {
            var selectionItems = Enumerable.Empty<ISelectionItem>();
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null)
                {
                    if (_importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                    {
                        return _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].GetBackupSelectionItems();
                    }
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return Configuration.SaveSetConfigurationList[saveSetId].GetBackupSelectionItems();
                }
            }
            return selectionItems;
        }

        /// <summary>
        /// Has no ContainsKey check, so an unknown id makes the indexer throw;
        /// DeleteBackupSelectionItems below guards against that and calls a different clear method.
        /// </summary>
        public void DeleteAllSelectionItems(long saveSetId)
        {
            Configuration.SaveSetConfigurationList[saveSetId].ClearSelectionItems();
        }

        public void SaveBackupFilters(long saveSetId, IList<ISelectionFilter> selectionFilters)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SetSelectionFilters(selectionFilters);
            }
        }

        /// <summary>
        /// Returns the stored filter collection itself, not a copy, so changes made through the
        /// result change the configuration.
        /// </summary>
        public IEnumerable<ISelectionFilter> GetBackupFilters(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null)
                {
                    if (_importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                    {
                        return _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].SelectionFilters;
                    }
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return Configuration.SaveSetConfigurationList[saveSetId].SelectionFilters;
                }
            }

            return Enumerable.Empty<ISelectionFilter>();
        }

        /// <summary>
        /// Clears and refills the existing collection in place instead of replacing it, so
        /// references obtained earlier from GetBackupFilters see the new filters.
        /// </summary>
        public void SetSelectionFilters(long saveSetId, IEnumerable<SelectionFilter> selectionFilters)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SelectionFilters.Clear();
                Configuration.SaveSetConfigurationList[saveSetId].SelectionFilters.AddRange(selectionFilters);
            }
        }

        /// <summary>
        /// Reads the default file groups from a JSON resource embedded in this assembly. If the
        /// resource is missing, the stream is null and the StreamReader constructor throws.
        /// </summary>
        public List<FileGroup> GetDefaultFileGroups()
        {
            var defaultGroups = new List<FileGroup>();
            using (var stream =
                    typeof(PreferencesManager).Assembly.GetManifestResourceStream(
                        "GarroTia.Business.Resources.filegroups.json"))
            using (var reader = new StreamReader(stream))
            {
                defaultGroups = JsonConvert.DeserializeObject<List<FileGroup>>(reader.ReadToEnd());
            }

            return defaultGroups;
        }

        /// <summary>
        /// Imports impersonation settings from an XML file next to the configuration, and only when
        /// the file exists and is not empty. After a successful read the file is deleted so it is
        /// not applied again; a failed delete is only logged. XmlSerializer reports malformed
        /// content as InvalidOperationException, and in that case the file is renamed with a ".bad"
        /// suffix, ignoring I/O errors during the move. Whatever happens, a non-null
        /// ImpersonationConfig is left in place.
        /// </summary>
        private void LoadImpersonationConfig()
        {
            var configPath = Path.Combine(SpecialFolder.CommonApplicationData, "impersonation.config.xml");
            var configFile = new FileInfo(configPath);
            if (configFile.Exists && configFile.Length > 0)
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(ImpersonationConfig));
                    using (var reader = configFile.OpenText())
                    {
                        ImpersonationConfig = (ImpersonationConfig)serializer.Deserialize(reader);
                    }

                    try
                    {
                        File.Delete(configPath);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn($"Can't delete config file : {configPath}  {e.Message}");
                    }
                }
                catch (InvalidOperationException)
                {
                    try
                    {
                        File.Move(configFile.FullName, configFile.FullName + ".bad");
                    }
                    catch (IOException) { }
                }
            }

            if (ImpersonationConfig == null)
            {
                ImpersonationConfig = new ImpersonationConfig();
            }
        }

        #region Pass through properties

        /// <summary>
        /// These properties read and write Configuration directly, so they follow whichever object
        /// Configuration currently holds.
        /// </summary>
        public List<FileGroup> FileGroups
        {
            get { return Configuration.FileGroups; }
            set { Configuration.FileGroups = value; }
        }

        public ImpersonationConfig ImpersonationConfig
        {
            get { return Configuration.ImpersonationConfig; }
            set { Configuration.ImpersonationConfig = value; }
        }

        /// <summary>
        /// A letter followed by a number, such as "C5"; SaveConfiguration and
        /// UpdateConfigurationBread set it, and SynchronizeConfiguration compares it with the
        /// server's copy.
        /// </summary>
        public string LocalVersion
        {
            get { return Configuration.Version; }
            set { Configuration.Version = value; }
        }

        public long LocalVersionNumber
        {
            get { return Configuration.VersionNumber; }
        }
        #endregion
        /// <summary>
        /// Drops the first character and parses the rest, so "S12" gives 12 and "C5" gives 5. It
        /// throws on null, on an empty string, and on input such as "C" or "Cx" whose remainder is
        /// not a number.
        /// </summary>
        public long GetVersionNumber(string version)
        {
            return long.Parse(version.Substring(1));
        }

        private LocalizedStrings Strings => LocalizedStrings.Instance;

        /// <summary>
        /// Reads the whole file, decrypts it and deserializes the UTF-8 JSON. Any failure, whether
        /// the file is missing, cannot be decrypted or cannot be parsed, is logged and replaced by
        /// a fresh default configuration, which is not written to disk here.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                using (Stream file = File.OpenRead(_configPath))
                {
                    var byteArray = new byte[file.Length];
                    file.Read(byteArray, 0, (int)file.Length);

                    var res = Encoding.UTF8.GetString(CryptoManager.LocalDecrypt(byteArray));
                    Configuration = JsonConvert.DeserializeObject<Configuration>(res);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while loading configuration : ", e);
                InitConfiguration();
            }
        }

        /// <summary>
        /// Tries to create the folder on each read and returns the path even when creation fails,
        /// so the caller may get a folder that does not exist.
        /// </summary>
        private string DefaultTempPath
        {
            get
            {
                var path = Path.Combine(SpecialFolder.CommonApplicationData, "Temp");
                if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception e)
                    {
                        Logger.WarnFormat("Cannot create temp folder '{0}' : {1}", path, e.Message);
                    }
                }
                return path;
            }
        }

        /// <summary>
        /// Stored inside the server-side preferences, so it travels with the configuration to the
        /// server and to exports.
        /// </summary>
        private string TempFolder
        {
            get { return Configuration.CommunApplicationPref.TempFolder; }
            set { Configuration.CommunApplicationPref.TempFolder = value; }
        }

        #region REBUS Support
        /// <summary>
        /// Raises ConfigurationVersion to 12 and saves and sends only when it is lower; a
        /// configuration already at 12 or above causes no I/O.
        /// </summary>
        public void UpdateConfigurationVersion()
        {
            if (Configuration.ConfigurationVersion < 12)
            {
                Configuration.ConfigurationVersion = 12;
                SaveConfiguration(true);
            }
        }

        public void DeleteBackupSelectionItems(long saveSetId)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].ClearBackupSelectionItems();
            }
        }

        /// <summary>
        /// Merges an incoming configuration into the live one without saving. Impersonation
        /// credentials and paths are replaced in place. Server preferences are copied one property
        /// at a time, with a null value falling back to the DefaultValue attribute; a null without
        /// an attribute keeps the current value. Custom applications and file groups are merged by
        /// Id, while systematic extensions are replaced as a whole.
        /// </summary>
        public void UpdateConfigurationBread(IConfiguration conf, ConfigureChange changes)
        {
            if (conf.ImpersonationConfig != null)
            {
                Configuration.ImpersonationConfig.Credentials.Clear();
                Configuration.ImpersonationConfig.Credentials.AddRange(conf.ImpersonationConfig.Credentials);

                Configuration.ImpersonationConfig.Paths.Clear();
                Configuration.ImpersonationConfig.Paths.AddRange(conf.ImpersonationConfig.Paths);
            }

            // Captured before the copy below, so that a temp folder that cannot be created reverts
            // to the folder used before the merge instead of the default path.
            var defaultTempFolder = Configuration.CommunApplicationPref.TempFolder;
            if (conf.CommunApplicationPref != null)
            {
                foreach (var prop in typeof(IServerApplicationPref).GetProperties())
                {
                    var defaultAttribute = prop.GetCustomAttributes(typeof(DefaultValueAttribute), true)
                        .Cast<DefaultValueAttribute>().FirstOrDefault();
                    var value = prop.GetValue(conf.CommunApplicationPref, null);
                    if (value != null)
                    {
                        ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, prop, value);
                    }
                    else if (defaultAttribute != null)
                    {
                        ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, prop, defaultAttribute.Value);
                    }
                }

                if (!Directory.Exists(Configuration.CommunApplicationPref.TempFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(Configuration.CommunApplicationPref.TempFolder);
                    }
                    catch (Exception e)
                    {
                        Logger.WarnFormat("Cannot create temp folder '{0}' : {1}", Configuration.CommunApplicationPref.TempFolder, e.Message);
                        Configuration.CommunApplicationPref.TempFolder = defaultTempFolder;
                    }
                }
            }

            if (conf.CustomApplications != null)
            {
                // Entries whose Id also appears in the incoming list are removed and the incoming
                // ones appended, so a replaced entry moves to the end. For example, existing [A,
                // B, C] merged with incoming [B'] gives [A, C, B'].
                Configuration.CustomApplications.RemoveAll(p => conf.CustomApplications.Any(g => g.Id == p.Id));
                Configuration.CustomApplications.AddRange(conf.CustomApplications);
            }

            if (conf.SystematicExtensions != null)
            {
                Configuration.SystematicExtensions.Clear();
                Configuration.SystematicExtensions.AddRange(conf.SystematicExtensions);
            }

            if (conf.FileGroups != null)
            {
                Configuration.FileGroups.RemoveAll(p => conf.FileGroups.Any(g => g.Id == p.Id));
                Configuration.FileGroups.AddRange(conf.FileGroups);
            }

            // If the incoming version number is higher, the local version jumps past it, for
            // example local "C5" with an incoming conf.VersionNumber of 8 becomes "C9".
            // conf.Version must parse under GetVersionNumber or this throws.
            if (GetVersionNumber(LocalVersion) < GetVersionNumber(conf.Version))
            {
                LocalVersion = $"C{conf.VersionNumber + 1}";
            }
        }

        /// <summary>
        /// Loads an exported configuration from the stream and keeps it in _importedConfiguration
        /// for the imported readers and for SetImportedConfiguration. Local preferences are
        /// migrated only when the export carries general settings and both parts are present. The
        /// configuration part is always migrated, and its result is ignored since nothing is saved
        /// here. The result lists each saveset found, and Config mirrors ImportConfig. Errors are
        /// logged and rethrown.
        /// </summary>
        public IImportConfigResult ImportConfiguration(Stream stream)
        {
            var result = new ImportConfigResult
                {
                    Config = false,
                    SaveSets = new List<SaveSetElement>()
                };
            try
            {
                _importedConfiguration = ImportExportConfiguration.Load(stream);
                // A null load leaves _importedConfiguration null, so the result reports no
                // settings and an empty saveset list.
                if (_importedConfiguration != null)
                {
                    result.Config = _importedConfiguration.ImportConfig;
                    if (_importedConfiguration.ImportConfig)
                    {
                        if (_importedConfiguration.LocalApplicationPreferences != null && _importedConfiguration.Configurations != null)
                        {
                            PreferenceManagerMigrator.MigrateLocalApplicationPreferences(
                                _importedConfiguration.Configurations.ConfigurationVersion,
                                _importedConfiguration.LocalApplicationPreferences);
                        }
                    }

                    var conf = _importedConfiguration.Configurations;
                    if (conf != null)
                    {
                        PreferenceManagerMigrator.MigrateConfiguration(conf);

                        if (conf.SaveSetConfigurationList != null)
                        {
                            result.SaveSets.AddRange(conf.SaveSetConfigurationList.Select(saveset => new SaveSetElement
                            {
                                StorageType = saveset.Value.StorageType,
                                Name = saveset.Value.SaveSetName,
                                Id = saveset.Value.SaveSetId,
                                SaveSetType = saveset.Value.SaveSetType
                            }));
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                Logger.Error("Error while importing configuration : ", e);
                throw;
            }
        }

        /// <summary>
        /// Applies the general settings of the last import. Local and server preferences are copied
        /// property by property, skipping any marked not exportable; a null value falls back to its
        /// DefaultValue. File groups and custom applications are merged by Id, and extensions are
        /// replaced. Saveset configurations are not copied here. The merged configuration is saved
        /// and sent even when nothing was imported. The local preferences change only in memory; a
        /// later SetLocalApplicationPreferences call writes them to the registry.
        /// </summary>
        public void SetImportedConfiguration()
        {
            try
            {
                if (_importedConfiguration != null)
                {
                    if (_importedConfiguration.ImportConfig)
                    {
                        if (_importedConfiguration.LocalApplicationPreferences != null)
                        {
                            foreach (var prop in typeof(ILocalApplicationPref).GetProperties())
                            {
                                var defaultAttribute = prop.GetCustomAttributes(typeof(DefaultValueAttribute), true)
                                    .Cast<DefaultValueAttribute>().FirstOrDefault();
                                var exportableAttribute = prop.GetCustomAttributes(typeof(ExportableAttribute), true)
                                    .Cast<ExportableAttribute>().FirstOrDefault();
                                // A property with no Exportable attribute counts as exportable, so
                                // only properties marked with Exportable false are left as they
                                // are.
                                if (exportableAttribute == null || exportableAttribute.Exportable)
                                {
                                    var value = prop.GetValue(_importedConfiguration.LocalApplicationPreferences, null);
                                    if (value == null)
                                    {
                                        if (defaultAttribute != null)
                                        {
                                            ReflectionHelper.SetPropertyValue(_localApplicationPref, prop, defaultAttribute.Value);
                                        }
                                    }
                                    else
                                    {
                                        ReflectionHelper.SetPropertyValue(_localApplicationPref, prop, value);
                                    }
                                }
                            }
                        }
                    }

                    if (_importedConfiguration.Configurations != null)
                    {
                        var conf = _importedConfiguration.Configurations;
                        if (_importedConfiguration.ImportConfig && conf.CommunApplicationPref != null)
                        {
                            foreach (var prop in typeof(IServerApplicationPref).GetProperties())
                            {
                                var defaultAttribute = prop.GetCustomAttributes(typeof(DefaultValueAttribute), true)
                                    .Cast<DefaultValueAttribute>().FirstOrDefault();
                                var exportableAttribute = prop.GetCustomAttributes(typeof(ExportableAttribute), true)
                                    .Cast<ExportableAttribute>().FirstOrDefault();
                                if (exportableAttribute == null || exportableAttribute.Exportable)
                                {
                                    var value = prop.GetValue(conf.CommunApplicationPref, null);
                                    if (value == null)
                                    {
                                        if (defaultAttribute != null)
                                        {
                                            ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, prop, defaultAttribute.Value);
                                        }
                                    }
                                    else
                                    {
                                        ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, prop, value);
                                    }
                                }
                            }

                            // An imported temp folder that cannot be created falls back to the
                            // default path, unlike UpdateConfigurationBread, which restores the
                            // previous folder.
                            if (!Directory.Exists(Configuration.CommunApplicationPref.TempFolder))
                            {
                                try
                                {
                                    Directory.CreateDirectory(Configuration.CommunApplicationPref.TempFolder);
                                }
                                catch (Exception e)
                                {
                                    Logger.WarnFormat("Cannot create temp folder '{0}' : {1}", Configuration.CommunApplicationPref.TempFolder, e.Message);
                                    Configuration.CommunApplicationPref.TempFolder = DefaultTempPath;
                                }
                            }
                        }

                        if (_importedConfiguration.ImportConfig && conf.FileGroups != null)
                        {
                            Configuration.FileGroups.RemoveAll(p => conf.FileGroups.Any(g => g.Id == p.Id));
                            Configuration.FileGroups.AddRange(conf.FileGroups);
                        }

                        if (_importedConfiguration.ImportConfig && conf.CustomApplications != null)
                        {
                            Configuration.CustomApplications.RemoveAll(p => conf.CustomApplications.Any(g => g.Id == p.Id));
                            Configuration.CustomApplications.AddRange(conf.CustomApplications);
                        }

                        if (_importedConfiguration.ImportConfig && conf.SystematicExtensions != null)
                        {
                            Configuration.SystematicExtensions.Clear();
                            Configuration.SystematicExtensions.AddRange(conf.SystematicExtensions);
                        }
                    }
                }
                SaveConfiguration(true);
            }
            catch (Exception e)
            {
                Logger.WarnFormat("Cannot set the imported config : {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes an ImportExportConfiguration to the file, doing nothing when neither general
        /// settings nor any saveset is asked for. With config true the export shares the live lists
        /// and preferences; without it only the saveset list is kept. Impersonation settings are
        /// never exported.
        /// </summary>
        public void ExportConfiguration(string filePath, IList<SaveSetElement> saveSetElements, bool config)
        {
            if (!config && saveSetElements.Count == 0) return;
            var exportedConf = new ImportExportConfiguration
                {
                    ImportConfig = config
                };

            if (config)
            {
                exportedConf.Configurations = new Configuration()
                    {
                        ConfigurationVersion = 12,
                        SaveSetConfigurationList = Configuration.SaveSetConfigurationList,
                        CommunApplicationPref = Configuration.CommunApplicationPref,
                        FileGroups = Configuration.FileGroups,
                        ImpersonationConfig = null,
                        CustomApplications = Configuration.CustomApplications,
                        SystematicExtensions = Configuration.SystematicExtensions
                    };
                exportedConf.LocalApplicationPreferences = _localApplicationPref;
            }
            else
            {
                exportedConf.Configurations = new Configuration()
                    {
                        ConfigurationVersion = 12,
                        SaveSetConfigurationList = Configuration.SaveSetConfigurationList,
                        CommunApplicationPref = null,
                        FileGroups = null,
                        ImpersonationConfig = null,
                        CustomApplications = null,
                        SystematicExtensions = null
                    };
                exportedConf.LocalApplicationPreferences = null;
            }

            // An empty selection exports no savesets. A count that differs from the configured
            // count exports only the matching ids, for example 2 of 3 configured. Equal counts
            // export the whole stored list as it is. The list is set only on the export object, so
            // the live configuration keeps its own.
            if (saveSetElements.Count == 0)
            {
                exportedConf.Configurations.SaveSetConfigurationList = null;
            }
            else if (Configuration.SaveSetConfigurationList.Count != saveSetElements.Count)
            {
                var ids = saveSetElements.Select(p => p.Id).ToList();
                exportedConf.Configurations.SaveSetConfigurationList = new SerializableDictionary<long, SaveSetConfiguration>();
                exportedConf.Configurations.SaveSetConfigurationList.AddRange(
                    Configuration.SaveSetConfigurationList.Where(p => ids.Contains(p.Key)));
            }

            exportedConf.Save(filePath);
        }
        #endregion

        #region Custom Applications

        /// <summary>
        /// Returns the stored list itself, so changes made through it change the configuration
        /// without being saved.
        /// </summary>
        public IEnumerable<CustomApplication> GetCustomApplications()
        {
            return Configuration.CustomApplications;
        }

        /// <summary>
        /// Copies the input into a new list, then saves and sends, which bumps the version string.
        /// </summary>
        public void SetCustomApplications(IEnumerable<CustomApplication> customApplications)
        {
            Configuration.CustomApplications = customApplications.ToList();
            SaveConfiguration(true);
        }

        /// <summary>
        /// Returns the first application whose Id appears anywhere inside the path, ignoring case.
        /// For example, an Id "Foo" matches "C:\Tools\FOO\run.exe". When no Id matches, the result
        /// is null.
        /// </summary>
        public CustomApplication GetCustomApplication(string path)
        {
            return Configuration.CustomApplications
                .FirstOrDefault(app => path.Contains(app.Id, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Systematic Extensions

        /// <summary>
        /// The getter returns the live list, so changes made through it are not saved. Only
        /// assigning a new list saves and sends at once.
        /// </summary>
        public List<string> SystematicExtensions
        {
            get { return Configuration.SystematicExtensions; }
            set { Configuration.SystematicExtensions = value; SaveConfiguration(true); }
        }

        #endregion
    }

}
