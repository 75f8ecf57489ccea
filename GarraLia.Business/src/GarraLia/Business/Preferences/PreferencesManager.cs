/*
 * Keeps two sets of settings in step with disk, a server and export files: a Configuration of
 * shared preferences and per-saveset entries keyed by id, saved as locally encrypted JSON in
 * Configuration.bin, and a LocalApplicationPref written key by key to the platform configuration
 * store. The constructor reads the store first, since its IsConfigured flag decides between
 * loading the file and starting fresh. SaveConfiguration writes the file and, for uploads, raises
 * the C version. SynchronizeConfiguration may download a newer S version that replaces
 * Configuration. Imports are staged in _importedConfiguration until SetImportedConfiguration
 * merges them, and most setters change memory only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;
using NLog;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.Business.Preferences
{
    /// <summary>
    ///  preferences manager.
    /// </summary>
    public class PreferencesManager : IPreferencesManager
    {
        #region Constantes

        /// <summary>
        /// Schema number of the configuration layout this code writes. InitConfiguration stamps it
        /// on new configurations, UpdateConfigurationVersion lifts lower values to it, each upload
        /// sends it along with the JSON, and every export carries it in its ConfigurationVersion.
        /// </summary>
        private  const int CurrentConfigVersion = 18;

        /// <summary>
        /// Logger
        /// </summary>
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion Constantes

        #region Attributes

        /// <summary>
        /// Container from which the file system, HTTP provider, platform factory, migrator,
        /// SoftwareConfig and ImportExportConfiguration are resolved on demand. It must be assigned
        /// before anything else in the constructor, because the FileSystem property used right
        /// after reads it.
        /// </summary>
        private readonly IUnityContainer _container;

        /// <summary>
        /// default path for application configuration path
        /// </summary>
        private readonly string _applicationData;
        /// <summary>
        /// Full path of the encrypted Configuration.bin inside _applicationData. LoadConfiguration
        /// reads it, SaveConfiguration overwrites it, and ConfigExists tests it.
        /// </summary>
        private readonly string _configPath;

        /// <summary>
        /// préférences de l'utilisateur
        /// </summary>
        private LocalApplicationPref _localApplicationPref;

        /// <summary>
        /// Last import read by ImportConfiguration. It stays null until then and is not cleared
        /// after SetImportedConfiguration, so the imported: true lookups keep reading it. Every
        /// reader tests it and its Configurations for null first.
        /// </summary>
        private ImportExportConfiguration _importedConfiguration;

        /// <summary>
        /// Current shared configuration. LoadConfiguration and GetConfigurationFromServer assign a
        /// new object here, so callers must not hold on to an old instance or its lists; the
        /// pass-through properties further down re-read it on each access.
        /// </summary>
        internal Configuration Configuration { get; set; }

        /// <summary>
        /// Resolved from the container on each access rather than cached; FileSystem and
        /// PlateformFactory below work the same way.
        /// </summary>
        private IHttpProtocolProvider HttpProtocolProvider => _container.Resolve<IHttpProtocolProvider>();

        private IFileSystem FileSystem => _container.Resolve<IFileSystem>();

        private IServicePlatformFactory PlateformFactory => _container.Resolve<IServicePlatformFactory>();

        #endregion Attributes

        #region Public methods

        /// <summary>
        /// forceLoadConfig loads an existing Configuration.bin even when the local store does not
        /// mark the user as configured. Without the file, or with neither flag set, a fresh
        /// configuration is started instead.
        /// </summary>
        public PreferencesManager(IUnityContainer container, string applicationData, bool forceLoadConfig = false)
        {
            _container = container;
            _applicationData = applicationData;
            var directory = _applicationData;
            // Built with the injected file-system path helper, while ConfigExists tests the same
            // path through System.IO.File directly.
            _configPath = FileSystem.Path.Combine(directory, "Configuration.bin");

            Configuration = new Configuration();
            _localApplicationPref = new LocalApplicationPref();
            // Must run before the branch below: the IsConfigured value it reads from the platform
            // store decides between loading the file and starting fresh.
            LoadLocalApplicationPreferences();

            // Load configuration if exists and user already configured

            if (ConfigExists && (forceLoadConfig || _localApplicationPref.IsConfigured))
            {
                // Any read, decrypt or parse failure inside LoadConfiguration is logged and falls
                // back to InitConfiguration, so construction goes on with a fresh configuration
                // rather than throwing.
                LoadConfiguration();
            }
            else
            {
                // Fresh start: pulls in any pending impersonation file and stamps the current
                // schema number, leaving the rest of Configuration at its constructor defaults.
                InitConfiguration();
            }

            // Runs after either branch so that a temp folder that is blank, under the Windows
            // directory or not creatable is replaced before use.
            TestAndCreateTempFolder();

            // Runs last, so the alert switches it turns off are not overwritten by the loaded file
            // later in this constructor.
            LimitPersoConfiguration();
        }

        /// <summary>
        ///  Si l'application n'est pas branchée l'utilisation des répertoires ApplicationData et LocalApplicationData du local user peut entrainer des plantages car des processus externes (Ex : Anti-Virus) effectuent des saves de ces répertoires
        ///  --- Entrainant une corruption du processus de save ---
        ///  Pour palier a ce problème de permission, lecture simultanée de fichier, etc ... l'ensemble des répertoire de l'utilisateur sont récupérés dynamiquement selon ce qui est envoyé par l'admin
        /// </summary>
        public string GetFolderPath(Environment.SpecialFolder folder)
        {
            // Answers only four folders, and from the local preferences, never from Environment. A
            // folder whose preference was never stored returns whatever LocalApplicationPref
            // holds, possibly null. Any other SpecialFolder throws ArgumentException.
            switch (folder)
            {
                case Environment.SpecialFolder.LocalApplicationData:
                    return _localApplicationPref.LocalAppData;

                case Environment.SpecialFolder.Favorites:
                    return _localApplicationPref.Favorites;

                case Environment.SpecialFolder.ApplicationData:
                    return _localApplicationPref.AppData;

                case Environment.SpecialFolder.UserProfile:
                    return _localApplicationPref.UserProfile;

                default:
                    throw new ArgumentException("folder");
            }
        }

        /// <summary>
        /// When SoftwareConfig reports IsPersoVersion, six alert switches are forced off in memory
        /// only; nothing is saved here. Only the constructor calls it, so the alert setters further
        /// down can switch them on again afterwards.
        /// </summary>
        private void LimitPersoConfiguration()
        {
            var softwareConfig = _container.Resolve<SoftwareConfig>();
            if (softwareConfig.IsPersoVersion)
            {
                Configuration.CommunApplicationPref.IsRetentionAlert = false;
                Configuration.CommunApplicationPref.IsEmptySelectionAlert = false;
                Configuration.CommunApplicationPref.IsStorageGainAlert = false;
                Configuration.CommunApplicationPref.IsAutomaticAnalysisAlert = false;
                Configuration.CommunApplicationPref.IsCorruptedDiskAlert = false;
                Configuration.CommunApplicationPref.IsRansomwareAlert = false;
            }
        }

        /// <summary>
        /// Shared by the constructor and the LoadConfiguration failure path. It writes into the
        /// current Configuration object rather than creating a new one.
        /// </summary>
        private void InitConfiguration()
        {
            LoadImpersonationConfig();
            Configuration.ConfigurationVersion = CurrentConfigVersion;
        }

        /// <summary>
        /// Must be called after XML configuration is loaded
        /// </summary>
        public void MigrateConfiguration()
        {
            // MigrateConfiguration returns true when it changed the configuration. Only then is
            // the result saved and uploaded, which raises Configuration.Version by one as
            // SaveConfiguration(true) always does.
            var migrator = _container.Resolve<PreferenceManagerMigrator>();
            if (migrator.MigrateConfiguration(Configuration))
                SaveConfiguration(true);
        }

        /// <summary>
        /// Gives &lt;_applicationData&gt;\Temp, and every read tries to create the folder when it
        /// is missing. A failed creation is only logged and the path is still returned, so callers
        /// may get a folder that does not exist.
        /// </summary>
        private string DefaultTempPath
        {
            get
            {
                var path = Path.Combine(_applicationData, "Temp");
                if (!FileSystem.Directory.Exists(false, path))
                {
                    try
                    {
                        FileSystem.Directory.CreateDirectory(path);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Cannot create temp folder '{0}' : {1}", path, e.Message);
                    }
                }
                return path;
            }
        }


        /// <summary>
        /// Alias for the shared temp folder setting: assigning it changes
        /// Configuration.CommunApplicationPref.TempFolder directly.
        /// </summary>
        private string TempFolder
        {
            get { return Configuration.CommunApplicationPref.TempFolder; }
            set { Configuration.CommunApplicationPref.TempFolder = value; }
        }

        /// <summary>
        /// Teste la configuration pour le répertoire temporaire.
        /// 
        /// Il faut vérifier si le répertoire temporaire est correcte 
        /// car il est succeptible d'avoir été positionné à une valeur intenable 
        /// par l'application (par exemple \windows). 
        /// C'est le cas si l'utilisateur n'a pas fait la procédure d'installation.
        /// 
        /// Vérifie aussi que le répertoire temporaire soit existant.
        /// </summary>
        public void TestAndCreateTempFolder()
        {
            try
            {
                // A blank folder, or one under the Windows directory, counts as invalid. windir is
                // read from the environment, with c:\windows used when the variable is not set.
                // Example: with windir C:\Windows, a TempFolder of C:\Windows\Temp is replaced by
                // <_applicationData>\Temp whenever PathStartsWith reports the prefix.
                if (string.IsNullOrEmpty(TempFolder) || TempFolder.PathStartsWith(Environment.GetEnvironmentVariable("windir") ?? "c:\\windows"))
                {
                    // tempfolder invalid : If no temp folder is defined, create it
                    TempFolder = DefaultTempPath;
                }
                else
                {
                    #region Check that temp folder is empty BUT NOT EMPTY FOLDER BECAUSE FILES COULD BE LOCKED
                    // temp folder should always exist
                    // if it's not the case, we create it
                    if (!FileSystem.Directory.Exists(false, TempFolder))
                    {
                        // A valid but missing folder is created. If creation throws, the default
                        // temp path is used instead, and a failure to create that one is only
                        // logged.
                        try
                        {
                            _logger.Info("try to create temp folder '{0}' : ", TempFolder);

                            FileSystem.Directory.CreateDirectory(TempFolder);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn("Cannot create temp folder '{0}' : {1}", TempFolder, ex.Message);

                            TempFolder = DefaultTempPath;
                        }
                    }

                    _logger.Info("The temp folder is : '{0}' : ", TempFolder);

                    #endregion Check that temp folder is empty BUT NOT EMPTY FOLDER BECAUSE FILES COULD BE LOCKED
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the constructor and
                // GetConfigurationFromServer carry on even when the temp folder could not be
                // checked.
                _logger.Warn("Cannot test temp folder '{0}' : {1}", TempFolder, ex.Message);
            }
        }

        /// <summary>
        ///  s'assure que l'application soit configurée (fichier de configuration présent)
        /// </summary>
        /// <returns> True si les fichiers de configuration existent sinon False</returns>
        public bool ConfigExists
        {
            // Plain existence test on the disk. A file that exists but cannot be decrypted still
            // counts here and is dealt with by the LoadConfiguration fallback.
            get { return File.Exists(_configPath); }
        }

        /// <summary>
        /// Synchronise la configuration globale avec le serveur
        /// </summary>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        public bool SynchronizeConfiguration()
        {
            // true means the local configuration stays in use; it turns false only when the server
            // copy has replaced it.
            bool useLocalConfig = true;

            try
            {
                // A null answer means the server holds no configuration for the account, and the
                // local one is uploaded instead.
                var serverVersion = HttpProtocolProvider.GetAccountConfigurationVersion();

                // A download happens only when the local copy was uploaded before, the server
                // version starts with S, the local one starts with S or C, and the number after
                // the letter is lower locally. Example: local C5 against server S7 gives 5 < 7, so
                // the server wins. Local C9 against S7, or any server version starting with C,
                // keeps the local copy and sends nothing.
                if (serverVersion != null)
                {
                    // if config has already been sent to server
                    if (_localApplicationPref.IsConfigSentToServer
                        && ((serverVersion.StartsWith("S") && LocalVersion.StartsWith("S")
                            && GetVersionNumber(LocalVersion) < GetVersionNumber(serverVersion))
                            ||
                            (serverVersion.StartsWith("S") && LocalVersion.StartsWith("C")
                            && GetVersionNumber(LocalVersion) < GetVersionNumber(serverVersion))))
                    {
                        //Le serveur a une version qui écrase la version Local
                        GetConfigurationFromServer();
                        // GetConfigurationFromServer throws on failure, so this line is reached
                        // only after the server copy was loaded, or after a null stream left
                        // Configuration unchanged.
                        useLocalConfig = false;
                    }
                }
                else
                {
                    SendConfigurationToServer();
                }
            }
            catch (Exception e)
            {
                // Failures in either direction, including a version string GetVersionNumber cannot
                // parse, are logged and handed to the caller.
                _logger.Error(e, "Error while synchronizing configuration : ");
                throw;
            }

            return useLocalConfig;
        }

        /// <summary>
        /// Sauvegarde la configuration globale
        /// </summary>
        /// <param name="sendToServer"> Envoie la configuration au serveur</param>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        public bool SaveConfiguration(bool sendToServer)
        {
            try
            {
                // An upload always gets a new version: C followed by one more than
                // Configuration.VersionNumber, so 4 becomes C5. A local-only save keeps the
                // version as it was.
                if (sendToServer)
                {
                    // patch ID
                    Configuration.Version = string.Format("C{0}", Configuration.VersionNumber + 1);
                }

                // Passwords go through ConfigPasswordConverter before the whole JSON is
                // encrypted with the local machine key. LoadConfiguration must use the same
                // converter and key to read it back. Both run before FileMode.Create truncates
                // the existing file, so a failure there leaves the file saved before intact.
                var json = JsonConvert.SerializeObject(Configuration, new ConfigPasswordConverter(PlateformFactory));
                var encrypted = PlateformFactory.Crypto.LocalEncrypt(Encoding.UTF8.GetBytes(json));
                using (var fileStream = FileSystem.File.Open(_configPath, FileMode.Create, FileAccess.Write))
                {
                    fileStream.Write(encrypted, 0, encrypted.Length);
                }

                _logger.Info("Configuration " + Configuration.Version + " saved locally.");

                // The file is written before the upload. A failed upload therefore leaves the new
                // version saved locally, while the method returns false.
                if (sendToServer)
                {
                    SendConfigurationToServer();
                }
                else
                {
                    // Both branches end with the local preferences written to the platform store,
                    // since SendConfigurationToServer begins by doing the same.
                    SetLocalApplicationPreferences();
                }

                return true;

            }
            catch (MaintenanceException)
            {
                // MaintenanceException is the one error passed through. Everything else, including
                // upload failures and platform mismatches, is logged and turned into a false
                // result.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while saving configuration : ");
                return false;
            }
        }

        /// <summary>
        /// Sauvegarde la configuration globale
        /// </summary>
        public void SendConfigurationToServer()
        {
            // Local preferences are stored first, so they are persisted even when the upload is
            // then skipped or fails.
            SetLocalApplicationPreferences();
            // Accounts flagged as backup policy members never upload: IsConfigSentToServer is left
            // as it was, and the method returns without an error.
            if (Configuration.CommunApplicationPref.IsBackupPolicyMember)
            {
                _logger.Warn(
                    "Configuration cannot be sent to server for account associated with a policy");
                return;
            }

            // A configuration with no platform is claimed for this machine's platform before
            // sending. One made on another platform throws PlatformNotSupportedException through
            // RaiseUnsupported. That happens outside the try below, so IsConfigSentToServer is not
            // reset in that case.
            if (Configuration.CommunApplicationPref.OperationSystemPlatform == OperationSystemPlatform.NotDefined)
            {
                Configuration.CommunApplicationPref.OperationSystemPlatform = PlateformFactory.OSHelper.OperationSystemPlatform;
            }
            else if (Configuration.CommunApplicationPref.OperationSystemPlatform != PlateformFactory.OSHelper.OperationSystemPlatform)
            {
                RaiseUnsupported();
            }

            try
            {
                // This copy goes through ConfigPasswordConverter, like the local file, since
                // GetConfigurationFromServer reads it back with that converter.
                var xml = JsonConvert.SerializeObject(Configuration, new ConfigPasswordConverter(PlateformFactory));
                using (var textReader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(xml))))
                {
                    // The provider receives a reader over a UTF-8 copy of the JSON text, together
                    // with CurrentConfigVersion.
                    HttpProtocolProvider.SendAccountConfiguration(textReader, CurrentConfigVersion);
                }

                // The sent flag is stored at once, since SynchronizeConfiguration only lets a
                // newer server version win while this flag is set.
                _localApplicationPref.IsConfigSentToServer = true;
                SetLocalApplicationPreferences();
                _logger.Info("Configuration " + Configuration.Version + " sent to server.");

                //We send system Informations to the NC Server
                try
                {
                    // System information is a second, optional upload. Its failure is logged here
                    // and undoes neither the configuration upload nor its flag.
                    var platformFactory = _container.Resolve<IServicePlatformFactory>();
                    var info = platformFactory.GetSystemInfo(Configuration.CommunApplicationPref.TempFolder);
                    HttpProtocolProvider.SendSystemInfo(info);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Cannot update system info configuration");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while sending configuration to server : ");
                // On failure the flag is stored as false before rethrowing. Until a later upload
                // succeeds, SynchronizeConfiguration will therefore not download a newer server
                // copy over this unsent configuration.
                _localApplicationPref.IsConfigSentToServer = false;
                SetLocalApplicationPreferences();
                throw;
            }
        }

        public void GetConfigurationFromServer()
        {
            try
            {
                // A null stream means there is nothing to load, and Configuration is kept
                // unchanged.
                using (Stream stream = HttpProtocolProvider.GetAccountConfiguration())
                {
                    if (stream != null)
                    {
                        // Assigns a new Configuration object, dropping every unsaved change and
                        // every per-saveset entry of the local copy. Passwords are read back
                        // through the same converter the uploads use.
                        Configuration = JsonConvert.DeserializeObject<Configuration>(new StreamReader(stream).ReadToEnd(), new ConfigPasswordConverter(PlateformFactory));

                        // A configuration marked for another platform throws
                        // PlatformNotSupportedException, while NotDefined is accepted on any
                        // platform.
                        if (Configuration.CommunApplicationPref.OperationSystemPlatform != PlateformFactory.OSHelper.OperationSystemPlatform
                            && Configuration.CommunApplicationPref.OperationSystemPlatform != OperationSystemPlatform.NotDefined)
                        {
                            RaiseUnsupported();
                        }

                        // Update TempFolder if null or invalid
                        TestAndCreateTempFolder();
                        // Set in memory only. It reaches the platform store the next time the
                        // local preferences are written, for example inside SaveConfiguration.
                        _localApplicationPref.IsConfigSentToServer = true;

                        var migrator = _container.Resolve<PreferenceManagerMigrator>();
                        // If the migrator upgraded the downloaded copy, it is saved and uploaded
                        // at once, which moves its version to C plus one.
                        if (migrator.MigrateConfiguration(Configuration))
                            SaveConfiguration(true);

                        _logger.Info($"Configuration {Configuration.Version} downloaded from server (platform {Configuration.CommunApplicationPref.OperationSystemPlatform})");
                    }
                }

            }
            catch (Exception e)
            {
                // Logged with the message appended, then rethrown; CheckSaveSetConfig wraps it and
                // SynchronizeConfiguration passes it on.
                _logger.Error(e, "Error while getting configuration from server : " + e.Message);
                throw;
            }
        }

        private void RaiseUnsupported()
        {
            // Always throws and never returns; the message names the configuration's platform and
            // this machine's platform.
            throw new PlatformNotSupportedException($"Configuration for {Configuration.CommunApplicationPref.OperationSystemPlatform} cannot be used on a {PlateformFactory.OSHelper.OperationSystemPlatform} operating system");
        }

        public void CheckSaveSetConfig(IEnumerable<SaveSetElement> existingSavesets)
        {
            // Reconciles configurations with the savesets that exist. Configurations whose saveset
            // is gone are removed, and savesets without a configuration trigger a download.
            // Example: existing ids 1, 2, 3 and configurations 2, 4 give new savesets 1 and 3, and
            // configuration 4 is removed.
            var saveSetConfig = Configuration.SaveSetConfigurationList.Values.ToArray();

            var newSavesets = existingSavesets.Where(s => saveSetConfig.All(c => c.SaveSetId != s.Id)).ToArray();
            var deletedConfigs =
                saveSetConfig.Where(c => existingSavesets.All(e => e.Id != c.SaveSetId)).ToArray();
            foreach (var config in deletedConfigs)
            {
                _logger.Warn("Remove obsolete configuration {0}{1} ", config.SaveSetName, config.SaveSetId);
                Configuration.SaveSetConfigurationList.Remove(config.SaveSetId);
            }

            // Only a missing configuration leads to the server. The download replaces
            // Configuration, and the gap is then recomputed against the new object.
            if (newSavesets.Length > 0)
            {
                try
                {
                    GetConfigurationFromServer();
                    saveSetConfig = Configuration.SaveSetConfigurationList.Values.ToArray();
                    newSavesets = existingSavesets.Where(s => saveSetConfig.All(c => c.SaveSetId != s.Id)).ToArray();
                    if (newSavesets.Length > 0)
                    {
                        // Aggregate joins the names with commas, for example Docs, Photos. The
                        // array is non-empty here, so Aggregate never meets an empty sequence.
                        var savesetNames = newSavesets.Select(s => s.Name).Aggregate((a, b) => a + ", " + b);
                        _logger.Warn("Configuration not found for savesets {0}", savesetNames);
                        throw new ConfigurationException(
                            string.Format(Strings.error_missingConfig, savesetNames));
                    }
                }
                catch (ConfigurationException)
                {
                    // Already the right type, so it is passed through. Any other failure, such as
                    // a download error, is wrapped into a ConfigurationException carrying its
                    // message.
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, Strings.error_missingConfig);
                    throw new ConfigurationException(
                        string.Format(Strings.error_missingConfig, ex.Message));
                }
            }
            // Runs for every remaining configuration, not only the new ones, clearing schedules
            // that hold a zero span.
            foreach (var config in Configuration.SaveSetConfigurationList.Values)
            {
                CheckScheduleTasks(config.SaveSetId);
            }
        }

        public void LoadApplicationPreferences()
        {
            // Rereads the platform store into a new LocalApplicationPref. The migrator then adapts
            // it to the schema number of the current Configuration.
            LoadLocalApplicationPreferences();
            var migrator = _container.Resolve<PreferenceManagerMigrator>();
            migrator.MigrateLocalApplicationPreferences(Configuration.ConfigurationVersion, _localApplicationPref);
        }

        public void SaveLocalApplicationPreferences()
        {
            // Public entry to the same store write that SaveConfiguration performs; errors are
            // logged, not thrown.
            SetLocalApplicationPreferences();
        }

        private void SetLocalApplicationPreferences()
        {
            try
            {
                _logger.Info("Saving Local Preferences.....");
                // Only properties declared on ILocalApplicationPref are stored, one key per
                // property name.
                foreach (var propertyInfo in typeof(ILocalApplicationPref).GetProperties())
                {
                    // A property without a DefaultValueAttribute is skipped while it still holds
                    // its type's default: null for reference types, a zero-filled value for value
                    // types. Example: such an int property holding 0 is not written, while 3 is
                    // written as "3". Properties that carry the attribute are always written.
                    var value = propertyInfo.GetValue(_localApplicationPref, null);

                    // Don't keep default values in registry
                    if (propertyInfo
                        .GetCustomAttributes(typeof(DefaultValueAttribute), true)
                        .Cast<DefaultValueAttribute>()
                        .FirstOrDefault() == null)
                    {
                        object defaultValue = null;
                        if (propertyInfo.PropertyType.IsValueType)
                        {
                            defaultValue = Activator.CreateInstance(propertyInfo.PropertyType);
                        }

                        if (Equals(value, defaultValue))
                        {
                            continue;
                        }
                    }

                    // bool are saved in int
                    if (propertyInfo.PropertyType.FullName == "System.Boolean")
                    {
                        // Booleans are stored as 1 or 0. Everything else is stored as text, with
                        // null stored as an empty string.
                        PlateformFactory.Configuration.SetKeyValue(propertyInfo.Name, (((bool)value) ? 1 : 0));
                    }
                    else
                    {
                        PlateformFactory.Configuration.SetKeyValue(propertyInfo.Name, (value ?? string.Empty).ToString());
                    }
                }

                // One Flush after all keys are set. An exception before it skips the flush and is
                // only logged.
                PlateformFactory.Configuration.Flush();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while setting locale application preferences : ");
            }
        }

        /// <summary>
        ///  Lecture dans la base de registre, les préférences d'un utilisateur avec valeurs par defaut
        /// </summary>
        private void LoadLocalApplicationPreferences()
        {
            _logger.Info("Loading Local Preferences.....");
            // A new object each time, so the previous instance and any unsaved changes in it are
            // discarded.
            _localApplicationPref = new LocalApplicationPref();

            // A null result returns at once. Every property is then left at its
            // LocalApplicationPref constructor value, and no DefaultValueAttribute value is
            // applied.
            var localConf = PlateformFactory.Configuration.GetAllValues();
            // FileBasedConfiguration
            if (localConf == null)
            {
                return;
            }

            // Lecture propriétées du fichier de configuration et affectation des propriétées du fichier
            // par defaut ou celle du fichier de configuration
            foreach (var propertyInfo in typeof(ILocalApplicationPref).GetProperties())
            {
                // A stored key wins over the default, and ReflectionHelper assigns the stored
                // value to the property.
                if (localConf.ContainsKey(propertyInfo.Name))
                {
                    ReflectionHelper.SetPropertyValue(_localApplicationPref, propertyInfo, localConf[propertyInfo.Name]);

                    continue;
                }

                var attribute = propertyInfo
                    .GetCustomAttributes(typeof(DefaultValueAttribute), true)
                    .Cast<DefaultValueAttribute>()
                    .FirstOrDefault();
                // A missing key with a DefaultValueAttribute is filled from the attribute, and the
                // default is also written back to the store, booleans as 1 or 0. A property with
                // neither a key nor an attribute keeps its constructor value, and nothing is
                // stored for it.
                if (attribute != null)
                {
                    if (propertyInfo.PropertyType.FullName == "System.Boolean")
                    {
                        PlateformFactory.Configuration.SetKeyValue(propertyInfo.Name, ((bool)attribute.Value ? 1 : 0));
                    }
                    else
                    {
                        PlateformFactory.Configuration.SetKeyValue(propertyInfo.Name, attribute.Value.ToString());
                    }
                    ReflectionHelper.SetPropertyValue(_localApplicationPref, propertyInfo, attribute.Value);
                }
            }
        }

        /// <summary>
        /// Récupère le preferences d'un saveset
        /// </summary>
        /// <param name="saveSetId">The saveset ID.</param>
        /// <returns>
        /// Preferences d'un saveset
        /// </returns>
        public ISaveSetPreferences LoadSaveSetPreferences(long saveSetId, bool imported = false)
        {
            // With imported set, only the staged import is searched; otherwise only the current
            // configuration is. An id found in neither gives a new default preference object,
            // never null, so a caller cannot tell a missing entry from a default one.
            if (imported)
            {
                if (_importedConfiguration?.Configurations != null &&
                    _importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId]
                            .GetSaveSetPreferences();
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
        /// Enregistre les préférences d'un saveset
        /// </summary>
        /// <param name="pref"> The pref.</param>
        /// <param name="saveSetId">The saveset ID.</param>
        /// <exception cref="System.ArgumentException">Saveset identifier cannot be 0</exception>
        /// <exception cref="System.Security.SecurityException">
        /// The caller does not have the required permission.
        /// </exception>
        public void SetSaveSetPreferences(ISaveSetPreferences pref, long saveSetId)
        {
            // Id 0 is refused. The pref is cast with as, so an ISaveSetPreferences that is not a
            // SaveSetPreferences reaches the configuration as null. Nothing is saved here;
            // SaveConfiguration must follow to persist the change.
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
                // An unknown id gets a new configuration holding only these preferences, with no
                // SaveSetInfo set here.
                var saveSetConfig = new SaveSetConfiguration();
                saveSetConfig.SetSaveSetPreferences(pref as SaveSetPreferences);
                Configuration.SaveSetConfigurationList.Add(saveSetId, saveSetConfig);
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the static builder below, so both routes give
        /// the same result.
        /// </summary>
        ISaveSetPreferences IPreferencesManager.GetDefaultSaveSetPreferences()
        {
            return GetDefaultSaveSetPreferences();
        }

        /// <summary>
        /// Static, needing no instance state. Each call builds a new SaveSetPreferences and fills
        /// every ISaveSetPreferences property that declares a DefaultValueAttribute. Properties
        /// without one keep their constructor values.
        /// </summary>
        public static ISaveSetPreferences GetDefaultSaveSetPreferences()
        {
            var result = new SaveSetPreferences();

            foreach (var propertyInfo in typeof(ISaveSetPreferences).GetProperties())
            {
                if (propertyInfo
                        .GetCustomAttributes(typeof(DefaultValueAttribute), false)
                        .Cast<DefaultValueAttribute>()
                        .FirstOrDefault() is DefaultValueAttribute attribute)
                {
                    ReflectionHelper.SetPropertyValue(result, propertyInfo, attribute.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the preference lookup, a missing id returns null here, so callers must check the
        /// result.
        /// </summary>
        public SaveSetInfo GetSaveSetInfo(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null &&
                    _importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].GetSaveSetInfo();
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        Configuration.SaveSetConfigurationList[saveSetId].GetSaveSetInfo();
                }
            }

            return null;
        }

        public void SetSaveSetInfo(SaveSetInfo saveSetInfo)
        {
            // Id 0 is refused, and the id must already have a configuration, because the
            // dictionary lookup on the next line throws otherwise. The change is then saved
            // locally only, with no version bump and no upload.
            if (saveSetInfo.SaveSetID == 0)
            {
                throw new ArgumentException("Saveset identifier cannot be 0");
            }

            Configuration.SaveSetConfigurationList[saveSetInfo.SaveSetID].SetSaveSetInfo(saveSetInfo);

            SaveConfiguration(false);
        }

        public void SetSaveSetInfo(
            long saveSetId, 
            string saveSetName, 
            string computerId, 
            string version, 
            bool isBackupOffline, 
            int backupOrder, 
            SaveSetStorageType storagetype,
            string storagepath,
            SaveSetType saveSetType)
        {
            if (saveSetId == 0)
            {
                throw new ArgumentException("Saveset identifier cannot be 0");
            }

            // LocalStoragePath is kept only for Local storage; for any other storage type the
            // given path is replaced by an empty string.
            var saveSetInfo = new SaveSetInfo
                {
                    SaveSetID = saveSetId, 
                    SaveSetName = saveSetName, 
                    ComputerID = computerId, 
                    Version = version, 
                    IsBackupOffline = isBackupOffline, 
                    BackupOrder = backupOrder, 
                    StorageType = storagetype,
                    LocalStoragePath = storagetype == SaveSetStorageType.Local ? storagepath : string.Empty,
                    SaveSetType = saveSetType
                };

            // An existing entry keeps its preferences and only swaps its info. A new entry is
            // seeded with default preferences, since LoadSaveSetPreferences finds no entry for the
            // id yet. Nothing is saved here.
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SetSaveSetInfo(saveSetInfo);
            }
            else
            {
                var saveSetPreferences = LoadSaveSetPreferences(saveSetInfo.SaveSetID) as SaveSetPreferences;
                var config = new SaveSetConfiguration();
                config.SetSaveSetInfo(saveSetInfo);
                config.SetSaveSetPreferences(saveSetPreferences);
                Configuration.SaveSetConfigurationList.Add(saveSetInfo.SaveSetID, config);
            }
        }

        /// <summary>
        /// Unknown ids are ignored. A change to a known one is saved and uploaded at once, which
        /// raises the version.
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
        /// Only an existing entry is removed, then saved and uploaded. An unknown id does nothing
        /// and sends nothing.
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
        /// A single task with ScheduleSpan "0" clears the whole task list for the saveset, not just
        /// that task. Errors, such as an id missing from the list, are logged and not thrown, so
        /// CheckSaveSetConfig carries on.
        /// </summary>
        private void CheckScheduleTasks(long saveSetId)
        {
            try
            {
                var schedTasks = Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks;
                if (schedTasks != null)
                {
                    if (schedTasks.Any(scheduleTask => scheduleTask.ScheduleSpan == "0"))
                    {
                        _logger.Warn("Schedule Task with ScheduleSpan = 0 ==> deleted and return to manual mode");
                        Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks = new List<ScheduleTask>();
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, Strings.error_missingConfig);
            }
        }

        /// <summary>
        /// Each call returns a new list built from the stored tasks, with null treated as empty, so
        /// editing the result does not change the configuration; SetScheduleTasks stores changes. A
        /// missing entry also gives an empty list.
        /// </summary>
        public IList<IScheduleTask> GetScheduleTasks(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null &&
                    _importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].ScheduleTasks
                            .EmptyIfNull()
                            .Cast<IScheduleTask>()
                            .ToList();
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks.EmptyIfNull()
                            .Cast<IScheduleTask>()
                            .ToList();
                }
            }

            return new List<IScheduleTask>();
        }

        /// <summary>
        /// Stores the tasks only for an existing entry. Every item must be a ScheduleTask, since
        /// Cast throws InvalidCastException during ToList otherwise. Nothing is saved here.
        /// </summary>
        public void SetScheduleTasks(long saveSetId, IList<IScheduleTask> tasksList)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].ScheduleTasks =
                    tasksList.Cast<ScheduleTask>().ToList();
            }
        }

        public void SaveBackupSelection(long saveSetId, IList<ISelectionItem> selectionFiles)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                // Only selected and excluded items are stored (the states the selection is set with
                // and the scanner reads); deselected items are left out.
                Configuration.SaveSetConfigurationList[saveSetId].SetSelectionItemConfigurations(selectionFiles.Where(s => s.State.In(SelectionItemState.Selected, SelectionItemState.Excluded)));
            }
        }

        /// <summary>
        /// Like the other imported lookups, it falls back to an empty sequence when the import or
        /// the entry is missing. The manager itself is passed to the saveset configuration along
        /// with true.
        /// </summary>
        public IEnumerable<ISelectionItem> GetBackupSelectionItems(long saveSetId, bool imported = false)
        {
            var result = Enumerable.Empty<ISelectionItem>();

            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null &&
                    _importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].GetBackupSelectionItems(this, true);
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return Configuration.SaveSetConfigurationList[saveSetId].GetBackupSelectionItems(this, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Indexes directly, so an unknown id throws. DeleteBackupSelectionItems, further down,
        /// checks the id first and calls ClearBackupSelectionItems instead.
        /// </summary>
        public void DeleteAllSelectionItems(long saveSetId)
        {
            Configuration.SaveSetConfigurationList[saveSetId].ClearSelectionItems();
        }

        /// <summary>
        /// Ignored for unknown ids; the entry decides how the filters are stored. Nothing is saved
        /// here.
        /// </summary>
        public void SaveBackupFilters(long saveSetId, IList<ISelectionFilter> selectionFilters)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SetSelectionFilters(selectionFilters);
            }
        }

        /// <summary>
        /// Returns the entry's SelectionFilters as stored, or an empty sequence when the entry or
        /// the import is missing.
        /// </summary>
        public IEnumerable<ISelectionFilter> GetBackupFilters(long saveSetId, bool imported = false)
        {
            if (imported)
            {
                if (_importedConfiguration != null && _importedConfiguration.Configurations != null &&
                    _importedConfiguration.Configurations.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        _importedConfiguration.Configurations.SaveSetConfigurationList[saveSetId].SelectionFilters;
                }
            }
            else
            {
                if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
                {
                    return
                        Configuration.SaveSetConfigurationList[saveSetId].SelectionFilters;
                }
            }

            return Enumerable.Empty<ISelectionFilter>();
        }

        /// <summary>
        /// For a known id, clears and refills the existing filter list in place, so other holders
        /// of that list see the new contents.
        /// </summary>
        public void SetSelectionFilters(long saveSetId, IEnumerable<SelectionFilter> selectionFilters)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].SelectionFilters.Clear();
                Configuration.SaveSetConfigurationList[saveSetId].SelectionFilters.AddRange(selectionFilters);
            }
        }

        // Load impersonation infos
        private void LoadImpersonationConfig()
        {
            // The file sits in _applicationData next to Configuration.bin. A missing or empty file
            // is skipped, leaving ImpersonationConfig as it was.
            var filename = FileSystem.Path.Combine(_applicationData, "impersonation.config.xml");
            var impersonationConfigFileInfo = new FileInfo(filename);
            if (impersonationConfigFileInfo.Exists && impersonationConfigFileInfo.Length > 0)
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(ImpersonationConfig));

                    using (var streamreader = impersonationConfigFileInfo.OpenText())
                    {
                        // Assigned through the ImpersonationConfig property, which stores it in
                        // the current Configuration.
                        ImpersonationConfig = (ImpersonationConfig)serializer.Deserialize(streamreader);
                    }

                    // delete file if loading succeeded
                    try
                    {
                        // The file is consumed: once read it is deleted, so a later fresh start
                        // does not load it again. A failed delete is only logged.
                        FileSystem.File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn($"Can't delete config file : {filename}  {e.Message}");
                    }
                }
                catch (InvalidOperationException)
                {
                    // XmlSerializer reports malformed content as InvalidOperationException. The
                    // file is then renamed with a .bad suffix, so it is not read again, and a
                    // failed rename is silently ignored. Other exceptions, such as read errors,
                    // leave this method.
                    try
                    {
                        FileSystem.File.Move(impersonationConfigFileInfo.FullName, impersonationConfigFileInfo.FullName + ".bad");
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            // Guarantees a non-null object, so UpdateConfiguration and SetImportedConfiguration
            // can reach Credentials and Paths without a null check on ImpersonationConfig itself.
            if (ImpersonationConfig == null)
            {
                ImpersonationConfig = new ImpersonationConfig();
            }

        }



        /// <summary>
        /// Pass-through to the current Configuration, re-read on each access, so it follows a
        /// configuration replaced by loading or downloading.
        /// </summary>
        public List<FileGroup> FileGroups
        {
            get { return Configuration.FileGroups; }
            set { Configuration.FileGroups = value; }
        }

        public ImpersonationConfig ImpersonationConfig
        {
            get { return Configuration.ImpersonationConfig; }
            set
            {
                Configuration.ImpersonationConfig = value;
            }
        }

        /// <summary>
        /// Raw version string such as C5 or S7; SynchronizeConfiguration compares its leading
        /// letter.
        /// </summary>
        public string LocalVersion => Configuration.Version;
        
        public long LocalVersionNumber => Configuration.VersionNumber;

        /// <summary>
        /// Drops the first character and parses the rest, so C12 gives 12. A null or empty string,
        /// or non-digits after the letter, throw.
        /// </summary>
        public long GetVersionNumber(string version)
        {
            return long.Parse(version.Substring(1));
        }

        #region LoadConfiguration/SaveConfiguration
        #region Properties

        /// <summary>
        /// Localized message table used for the missing-configuration errors.
        /// </summary>
        private LocalizedStrings Strings => LocalizedStrings.Instance;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads the whole file, decrypts it with the local machine key and parses the JSON with
        /// the password converter, reversing the steps of SaveConfiguration.
        /// </summary>
        private void LoadConfiguration()
        {
            // With binary file
            try
            {
                using (var fileStream = FileSystem.File.Open(_configPath, FileMode.Open, FileAccess.Read))
                {
                    var data = new byte[fileStream.Length];
                    // The stream length is cast to int for the buffer, which bounds the file size
                    // this method can read.
                    fileStream.Read(data, 0, (int)fileStream.Length);
                    var text = Encoding.UTF8.GetString(PlateformFactory.Crypto.LocalDecrypt(data));
                    Configuration = JsonConvert.DeserializeObject<Configuration>(text, new ConfigPasswordConverter(PlateformFactory));
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error while loading configuration : ");

                // On any failure the configuration in memory is kept and only initialised, so a
                // file that fails to load is neither deleted nor rewritten here.
                InitConfiguration();
            }
        }

        /// <summary>
        /// Only raises the stored schema number, for example from 17 to 18, then saves and uploads.
        /// A configuration already at 18 or above is left alone, and nothing is sent.
        /// </summary>
        public void UpdateConfigurationVersion()
        {
            if (Configuration.ConfigurationVersion < CurrentConfigVersion)
            {
                Configuration.ConfigurationVersion = CurrentConfigVersion;
                SaveConfiguration(true);
            }
        }

        /// <summary>
        /// Does nothing for unknown ids. It clears the entry's backup selection items, a different
        /// call from the ClearSelectionItems used by DeleteAllSelectionItems.
        /// </summary>
        public void DeleteBackupSelectionItems(long saveSetId)
        {
            if (Configuration.SaveSetConfigurationList.ContainsKey(saveSetId))
            {
                Configuration.SaveSetConfigurationList[saveSetId].ClearBackupSelectionItems();
            }
        }

        #endregion Methods

        #endregion LoadConfiguration/SaveConfiguration

        #region Import/Export methods

        /// <summary>
        /// Merges a configuration received from elsewhere into the current one, without saving it.
        /// &amp;&amp; binds tighter than ||, so member is true when the current configuration is a
        /// policy member, or when the incoming one has preferences marking it a member.
        /// </summary>
        public void UpdateConfiguration(IConfiguration conf)
        {
            // apply policy if policy member
            var member = Configuration.CommunApplicationPref.IsBackupPolicyMember || conf.CommunApplicationPref != null && conf.CommunApplicationPref.IsBackupPolicyMember;

            // Incoming impersonation data replaces the current credentials and paths wholesale,
            // inside the existing ImpersonationConfig object.
            if (conf.ImpersonationConfig != null)
            {
                Configuration.ImpersonationConfig.Credentials.Clear();
                Configuration.ImpersonationConfig.Credentials.AddRange(conf.ImpersonationConfig.Credentials);

                Configuration.ImpersonationConfig.Paths.Clear();
                Configuration.ImpersonationConfig.Paths.AddRange(conf.ImpersonationConfig.Paths);
            }

            // Temp folder before the merge, kept so it can be restored when the incoming one is
            // blank or cannot be created.
            var tempFolder = Configuration.CommunApplicationPref.TempFolder;
            if (conf.CommunApplicationPref != null)
            {
                // Every IServerApplicationPref property is copied when the incoming value is
                // non-null. A null falls back to the property's DefaultValueAttribute, and a
                // property with neither keeps its current value. Boxed value types are never null,
                // so they are always copied.
                foreach (var propertyInfo in typeof(IServerApplicationPref).GetProperties())
                {
                    var attribute = propertyInfo
                        .GetCustomAttributes(typeof(DefaultValueAttribute), true)
                        .Cast<DefaultValueAttribute>()
                        .FirstOrDefault();

                    var val = propertyInfo.GetValue(conf.CommunApplicationPref, null);
                    if (val != null)
                    {
                        ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, propertyInfo, val);
                    }
                    else if (attribute != null)
                    {
                        ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, propertyInfo, attribute.Value);
                    }
                }

                // ShowSplashScreen lives in both sets: the merged server value is mirrored into
                // the local preferences, which are then written to the platform store.
                SetLocalPrefShowSplashScreen(Configuration.CommunApplicationPref.ShowSplashScreen);
                SaveLocalApplicationPreferences();

                // A blank incoming temp folder is replaced by the previous one, or by the default
                // path when that was blank too. A folder that cannot be created reverts to the
                // previous value.
                if (Configuration.CommunApplicationPref.TempFolder.IsNullOrEmpty())
                        Configuration.CommunApplicationPref.TempFolder = tempFolder.IsNullOrEmpty() ? DefaultTempPath : tempFolder;

                if (!FileSystem.Directory.Exists(false, Configuration.CommunApplicationPref.TempFolder))
                {
                    try
                    {
                        FileSystem.Directory.CreateDirectory(Configuration.CommunApplicationPref.TempFolder);
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Cannot create temp folder '{0}' : {1}", Configuration.CommunApplicationPref.TempFolder, e.Message);
                        Configuration.CommunApplicationPref.TempFolder = tempFolder;
                    }
                }
            }

            // Policy members take the incoming custom applications as the full list. Others keep
            // their own and only replace those sharing an Id with an incoming one. Example:
            // current ids A, B and incoming B, C give A, the incoming B, and C.
            if (conf.CustomApplications != null)
            {
                // if policy member remove all custom applications, otherwise remove only those to be synchronized
                if (member)
                {
                    Configuration.CustomApplications.Clear();
                }
                else
                {
                    Configuration.CustomApplications.RemoveAll(p => conf.CustomApplications.Any(g => g.Id == p.Id));
                }

                Configuration.CustomApplications.AddRange(conf.CustomApplications);
            }

            // System extensions are replaced wholesale whenever the incoming configuration carries
            // them.
            if (conf.SystematicExtensions != null)
            {
                Configuration.SystematicExtensions.Clear();
                Configuration.SystematicExtensions.AddRange(conf.SystematicExtensions);
            }

            // File groups follow the custom application rule, but an empty incoming list counts as
            // absent and leaves the current groups untouched.
            if (!conf.FileGroups.IsNullOrEmpty())
            {
                // if policy member remove all file groups, otherwise remove only files to be synchronized
                if (member)
                {
                    Configuration.FileGroups.Clear();
                }
                else
                {
                    Configuration.FileGroups.RemoveAll(p => conf.FileGroups.Any(g => g.Id == p.Id));
                }

                Configuration.FileGroups.AddRange(conf.FileGroups);
            }

            // A policy member always takes C plus one over the incoming VersionNumber. Otherwise
            // that happens only when the local number is lower than the incoming one. Example:
            // local C3 against incoming S5 with VersionNumber 5 gives C6, while local C8 stays C8.
            if (member)
            {
                Configuration.Version = string.Format("C{0}", conf.VersionNumber + 1);
            }
            else
            {
                if (GetVersionNumber(LocalVersion) < GetVersionNumber(conf.Version))
                {
                    Configuration.Version = string.Format("C{0}", conf.VersionNumber + 1);
                }
            }
        }

        /// <summary>
        /// Reads an export file into _importedConfiguration and reports what it holds, without
        /// changing the current configuration. Config tells whether the file carries general
        /// settings, and the two lists name the custom applications and savesets it contains.
        /// </summary>
        public IImportConfigResult ImportConfiguration(Stream stream, string encryptionKey)
        {
            var result = new ImportConfigResult
                {
                    Config = false,
                    CustomApplications = new List<ImportCustomApplication>(),
                    SaveSets = new List<SaveSetElement>()
                };
            try
            {
                _importedConfiguration = _container.Resolve<ImportExportConfiguration>();
                // Load returns the object to keep, possibly null. The instance resolved on the
                // line above is replaced by it, and a null leaves the result empty.
                _importedConfiguration = _importedConfiguration.Load(stream, encryptionKey);

                if (_importedConfiguration != null)
                {
                    result.Config = _importedConfiguration.ImportConfig;
                    var migrator = _container.Resolve<PreferenceManagerMigrator>();
                    if (_importedConfiguration.ImportConfig && _importedConfiguration.LocalApplicationPreferences != null && _importedConfiguration.Configurations != null)
                    {
                        // Local preferences are migrated only when the file carries settings,
                        // local preferences and a configuration; that configuration's
                        // ConfigurationVersion is handed to the migrator.
                        migrator.MigrateLocalApplicationPreferences(_importedConfiguration.Configurations.ConfigurationVersion, _importedConfiguration.LocalApplicationPreferences);
                    }

                    if (_importedConfiguration.Configurations != null)
                    {
                        var conf = _importedConfiguration.Configurations;
                        // The imported configuration is migrated in place. Its result is not
                        // checked and nothing is saved, since the import is only staged here.
                        migrator.MigrateConfiguration(conf);

                        // Fill imported configurations with available data
                        if (conf.CustomApplications != null)
                        {
                            foreach (var customApplication in conf.CustomApplications)
                            {
                                result.CustomApplications.Add(new ImportCustomApplication { Id = customApplication.Id, Name = customApplication.Name });
                            }
                        }
                        if (conf.SaveSetConfigurationList != null)
                        {
                            result.SaveSets.AddRange(conf.SaveSetConfigurationList.Select(saveset => new SaveSetElement { StorageType = saveset.Value.StorageType, Name = saveset.Value.SaveSetName, Id = saveset.Value.SaveSetId, SaveSetType = saveset.Value.SaveSetType }));
                            foreach (var saveset in conf.SaveSetConfigurationList)
                            {
                                // Each custom-application selection item whose path starts with
                                // Custom Applications adds the saveset id to the matching
                                // application entry. The ?. call skips an id that has no entry in
                                // the result.
                                foreach (var sel in saveset.Value.SelectionItems)
                                {
                                    // add saveset to associated custom appilication
                                    if (sel.Type == FileAttributeType.CustomApplication && sel.FullName.StartsWith("Custom Applications"))
                                    {
                                        result.CustomApplications.FirstOrDefault(app => app.Id == CustomApplicationPathHelper.GetCustomApplicationId(sel.FullName))?.SaveSets.Add(saveset.Key);
                                    }
                                }
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // Any failure is logged and rethrown; by then _importedConfiguration may already
                // have been replaced.
                _logger.Error(e, "Error while importing configuration : ");
                throw;
            }
        }

        public string GetEncryptionKeySignatureForImportConfig(Stream stream)
        {
            // Resolves a separate ImportExportConfiguration, so reading the signature leaves the
            // staged import untouched.
            return _container.Resolve<ImportExportConfiguration>().GetEncryptionSignature(stream);
        }

        public void SetImportedConfiguration()
        {
            try
            {
                if (_importedConfiguration != null)
                {
                    // config
                    if (_importedConfiguration.ImportConfig && _importedConfiguration.LocalApplicationPreferences != null)
                    {
                        // Properties whose ExportableAttribute has Exportable false are skipped.
                        // Others take the imported value, or their DefaultValueAttribute when that
                        // value is null. They land in the in-memory object and reach the platform
                        // store through the SaveConfiguration call at the end.
                        foreach (PropertyInfo propertyInfo in
                            typeof(ILocalApplicationPref).GetProperties())
                        {
                            var attribute = propertyInfo
                                .GetCustomAttributes(typeof(DefaultValueAttribute), true)
                                .Cast<DefaultValueAttribute>()
                                .FirstOrDefault();
                            var exportableAttribute = propertyInfo
                                .GetCustomAttributes(typeof(ExportableAttribute), true)
                                .Cast<ExportableAttribute>()
                                .FirstOrDefault();

                            if (exportableAttribute == null || exportableAttribute.Exportable)
                            {
                                var val = propertyInfo.GetValue(_importedConfiguration.LocalApplicationPreferences, null);
                                if (val == null)
                                {
                                    if (attribute != null)
                                        ReflectionHelper.SetPropertyValue(
                                            _localApplicationPref,
                                            propertyInfo, attribute.Value);
                                }
                                else
                                {
                                    ReflectionHelper.SetPropertyValue(_localApplicationPref, propertyInfo, val);
                                }
                            }
                        }
                    }
                    if (_importedConfiguration.Configurations != null)
                    {
                        var conf = _importedConfiguration.Configurations;
                        // Server preferences follow the same exportable and default rules. The
                        // temp folder is then created if needed, falling back to the default path
                        // when creation fails.
                        if (_importedConfiguration.ImportConfig && conf.CommunApplicationPref != null)
                        {
                            foreach (var propertyInfo in typeof(IServerApplicationPref).GetProperties())
                            {
                                var attribute = propertyInfo
                                    .GetCustomAttributes(typeof(DefaultValueAttribute), true)
                                    .Cast<DefaultValueAttribute>()
                                    .FirstOrDefault();
                                var exportableAttribute = propertyInfo
                                    .GetCustomAttributes(typeof(ExportableAttribute), true)
                                    .Cast<ExportableAttribute>()
                                    .FirstOrDefault();

                                if (exportableAttribute == null || exportableAttribute.Exportable)
                                {
                                    var val = propertyInfo.GetValue(conf.CommunApplicationPref, null);
                                    if (val == null)
                                    {
                                        if (attribute != null)
                                            ReflectionHelper.SetPropertyValue(
                                                Configuration.CommunApplicationPref,
                                                propertyInfo, attribute.Value);
                                    }
                                    else
                                    {
                                        ReflectionHelper.SetPropertyValue(Configuration.CommunApplicationPref, propertyInfo, val);
                                    }
                                }
                            }

                            if (!FileSystem.Directory.Exists(false, Configuration.CommunApplicationPref.TempFolder))
                            {
                                try
                                {
                                    FileSystem.Directory.CreateDirectory(Configuration.CommunApplicationPref.TempFolder);
                                }
                                catch (Exception e)
                                {
                                    _logger.Warn("Cannot create temp folder '{0}' : {1}", Configuration.CommunApplicationPref.TempFolder, e.Message);
                                    Configuration.CommunApplicationPref.TempFolder = DefaultTempPath;
                                }
                            }
                        }
                        // File groups and custom applications merge by Id, so imported entries
                        // replace matching ones and the rest stay. System extensions are replaced
                        // wholesale.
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

                        // Credentials merge by Id and paths by PathEquals, so an imported path
                        // replaces the current entry for the same folder.
                        if (_importedConfiguration.ImportConfig && conf.ImpersonationConfig != null)
                        {
                            Configuration.ImpersonationConfig.Credentials.RemoveAll(c => conf.ImpersonationConfig.Credentials.Any(o => o.Id == c.Id));
                            Configuration.ImpersonationConfig.Credentials.AddRange(conf.ImpersonationConfig.Credentials);

                            Configuration.ImpersonationConfig.Paths.RemoveAll(p => conf.ImpersonationConfig.Paths.Any(o => o.Path.PathEquals(p.Path)));
                            Configuration.ImpersonationConfig.Paths.AddRange(conf.ImpersonationConfig.Paths);
                        }
                    }
                }
                // Runs even when nothing was staged, which saves and uploads with a new version.
                // Saveset configurations in the import are not copied here; they stay readable
                // through the imported: true lookups.
                SaveConfiguration(true);
            }
            catch (Exception ex)
            {
                // Logged as a warning and rethrown to the caller.
                _logger.Warn("Cannot set the imported config : {0}", ex.Message);

                throw;
            }
        }

        /// <summary>
        /// Writes the chosen savesets, and the general settings when config is true, to filePath
        /// through ImportExportConfiguration.Save with the given key. With config false and no
        /// savesets, nothing is written.
        /// </summary>
        public void ExportConfiguration(string filePath, IList<SaveSetElement> saveSetElements, bool config, string encryptionKey)
        {
            // nothing to export
            if (!config && saveSetElements.Count == 0)
            {
                return;
            }

            var conf = _container.Resolve<ImportExportConfiguration>();
            conf.ImportConfig = config;
            if (config)
            {
                // The export shares the live lists and preference objects rather than copying
                // them. The filtering below therefore assigns a new dictionary instead of editing
                // the shared one.
                conf.Configurations = new Configuration
                    {
                        ConfigurationVersion = CurrentConfigVersion,
                        SaveSetConfigurationList = Configuration.SaveSetConfigurationList,
                        CommunApplicationPref = Configuration.CommunApplicationPref,
                        FileGroups = Configuration.FileGroups,
                        ImpersonationConfig = Configuration.ImpersonationConfig,
                        CustomApplications = Configuration.CustomApplications,
                        SystematicExtensions = Configuration.SystematicExtensions
                    };
                conf.LocalApplicationPreferences = _localApplicationPref;
            }
            else
            {
                // Savesets only: every general section is null and ImportConfig is false, so
                // importing this file reports Config false and merges no settings.
                conf.Configurations = new Configuration
                    {
                        ConfigurationVersion = CurrentConfigVersion,
                        SaveSetConfigurationList = Configuration.SaveSetConfigurationList,
                        CommunApplicationPref = null,
                        FileGroups = null,
                        ImpersonationConfig = null,
                        CustomApplications = null,
                        SystematicExtensions = null
                    };
                conf.LocalApplicationPreferences = null;
            }

            if (saveSetElements.Count == 0)
            {
                // With no saveset chosen, only the export object drops its list; the live
                // dictionary it pointed to is untouched.
                conf.Configurations.SaveSetConfigurationList = null;
            }
            else
            {
                // Add only checked saveset
                if (Configuration.SaveSetConfigurationList.Count != saveSetElements.Count)
                {
                    // When the counts differ, only the chosen ids are copied into a new
                    // dictionary; configurations 1, 2, 3 with 1 and 3 chosen export those two.
                    // Equal counts export the whole dictionary as it is.
                    var ids = saveSetElements.Select(p => p.Id).ToList();
                    conf.Configurations.SaveSetConfigurationList = new Dictionary<long, SaveSetConfiguration>();
                    conf.Configurations.SaveSetConfigurationList.AddRange(
                        Configuration.SaveSetConfigurationList.Where(p => ids.Contains(p.Key)));
                }
            }

            conf.Save(filePath, encryptionKey);

        }
        #endregion

        #region Custom applications

        /// <summary>
        /// Returns the live list, so changes made by the caller alter the configuration without
        /// saving it.
        /// </summary>
        public IEnumerable<CustomApplication> GetCustomApplications()
        {
            return Configuration.CustomApplications;
        }

        public void SetCustomApplications(IEnumerable<CustomApplication> customApplications)
        {
            // Copies the input into a new list, then saves and uploads at once.
            Configuration.CustomApplications = customApplications.ToList();
            SaveConfiguration(true);
        }

        public CustomApplication GetCustomApplication(string path)
        {
            // Returns the first application whose Id PathContains reports inside path, or null
            // when none matches. The list order decides between several matches.
            return Configuration.CustomApplications.FirstOrDefault(app => path.PathContains(app.Id));
        }
        #endregion

        #region Local preferences
        /// <summary>
        /// Sets the user workspace.
        /// </summary>
        public void SetLocalPrefUserWorkspace(string workspace)
        {
            // Local-preference setters such as this one change memory only. Their values reach the
            // platform store when SetLocalApplicationPreferences runs, through
            // SaveLocalApplicationPreferences or either kind of SaveConfiguration.
            _localApplicationPref.UserWorkspace = workspace;
        }

        public void SetLocalPrefMaxConnectionRetry(int maxConnectionRetry)
        {
            _localApplicationPref.MaxConnectionRetry = maxConnectionRetry;
        }

        public void SetLocalPrefIsConfigSentToServer(bool isConfigSentToServer)
        {
            _localApplicationPref.IsConfigSentToServer = isConfigSentToServer;
        }
        #endregion

        #region Config preferences
        public void SetConfPrefRemoteBrowsingAllowed(bool remoteBrowsingAllowed)
        {
            // Shared-preference setters such as this one change Configuration in memory only;
            // SaveConfiguration must follow before the file or the server sees the change.
            Configuration.CommunApplicationPref.RemoteBrowsingAllowed = remoteBrowsingAllowed;
        }

        public void SetConfPrefAlertPreferences(
            string emailAddress,
            bool dontSendReport,
            bool sendReportAfterEachBackup,
            bool sendReportOnlyWhenErrorOnBackup,
            bool isRetentionAlert,
            double retentionAlertPercentage,
            bool isEmptySelectionAlert,
            bool isStorageGainAlert,
            double storageGainAlertPercentage,
            bool isAutomaticAnalysisAlert,
            long automaticAnalysisInterval,
            bool isCorruptedDiskAlert,
            bool isRansomwareAlert)
        {
            // Can switch on alerts that LimitPersoConfiguration turned off, since that limit is
            // applied only in the constructor.
            Configuration.CommunApplicationPref.Email = emailAddress;

            Configuration.CommunApplicationPref.DontSendReport = dontSendReport;
            Configuration.CommunApplicationPref.SendReportAfterEachBackup = sendReportAfterEachBackup;
            Configuration.CommunApplicationPref.SendReportOnlyWhenErrorOnBackup = sendReportOnlyWhenErrorOnBackup;

            Configuration.CommunApplicationPref.IsRetentionAlert = isRetentionAlert;
            Configuration.CommunApplicationPref.RetentionAlertPercentage = retentionAlertPercentage;
            Configuration.CommunApplicationPref.IsEmptySelectionAlert = isEmptySelectionAlert;
            Configuration.CommunApplicationPref.IsStorageGainAlert = isStorageGainAlert;
            Configuration.CommunApplicationPref.StorageGainAlertPercentage = storageGainAlertPercentage;

            Configuration.CommunApplicationPref.IsAutomaticAnalysisAlert = isAutomaticAnalysisAlert;
            Configuration.CommunApplicationPref.AutomaticAnalysisIntervall = automaticAnalysisInterval;
            Configuration.CommunApplicationPref.IsCorruptedDiskAlert = isCorruptedDiskAlert;
            Configuration.CommunApplicationPref.IsRansomwareAlert = isRansomwareAlert; 
        }

        public void SetLocalPrefIsConfigured(bool isConfigured)
        {
            _localApplicationPref.IsConfigured = isConfigured;
        }


        public void SetLocalPrefAccessToken(string token)
        {
            _localApplicationPref.AccessToken = token;
        }

        public void SetLocalPrefIsDiagnosticFirstRun(bool isDiagnosticFirstRun)
        {
            _localApplicationPref.IsDiagnosticFirstRun = isDiagnosticFirstRun;
        }

        public void SetLocalPrefRefreshToken(string token)
        {
            _localApplicationPref.RefreshToken = token;
        }

        public void SetConfPrefDisconnectedConfiguration(string disconnectedStorageRoot, bool autoSynchronise, int disconnectedQuota)
        {
            Configuration.CommunApplicationPref.DisconnectedStorageRoot = disconnectedStorageRoot;
            Configuration.CommunApplicationPref.AutoSynchronise = autoSynchronise;
            Configuration.CommunApplicationPref.DisconnectedQuota = disconnectedQuota;
        }

        public void SetConfPrefPerformanceConfiguration(bool isCustomBandwidthUsage, double transferSpeed, bool useAlwaysOptionalTransferSpeed, TimeSpan optionalTransferSpeedStartTime, TimeSpan optionalTransferSpeedEndTime)
        {
            Configuration.CommunApplicationPref.IsCustomBandwidthUsage = isCustomBandwidthUsage;
            Configuration.CommunApplicationPref.TransferSpeed = transferSpeed;
            Configuration.CommunApplicationPref.UseAlwaysOptionalTransferSpeed = useAlwaysOptionalTransferSpeed;
            Configuration.CommunApplicationPref.OptionalTransferSpeedStartTime = optionalTransferSpeedStartTime;
            Configuration.CommunApplicationPref.OptionalTransferSpeedEndTime = optionalTransferSpeedEndTime;
        }

        public void SetConfPrefDontDisplayBackupMessage(bool dontDisplayBackupMessage)
        {
            Configuration.CommunApplicationPref.DontDisplayBackupMessage = dontDisplayBackupMessage;
        }

        public void SetConfPrefDontDisplayNetworkConnectedMessage(bool dontDisplayNetworkConnectedMessage)
        {
            Configuration.CommunApplicationPref.DontDisplayNetworkConnectedMessage = dontDisplayNetworkConnectedMessage;
        }

        public void SetConfPrefDontDisplayRestoreMessage(bool dontDisplayRestoreMessage)
        {
            Configuration.CommunApplicationPref.DontDisplayRestoreMessage = dontDisplayRestoreMessage;
        }

        public void SetLocalPrefDontDisplayRestrictedAccessMessage(bool dontDisplayRestrictedAccessMessage)
        {
            _localApplicationPref.DontDisplayRestrictedAccessMessage = dontDisplayRestrictedAccessMessage;
        }

        public void SetConfPrefExecutionOptions(bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool canStartBackupWhileOnBattery, bool shutdownComputerPostTasks, TimeSpan startTime, bool startMinimized, bool executeBackupInForeground, string tempFolder, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup, bool showSplashScreen)
        {
            Configuration.CommunApplicationPref.IsStandByTime = isStandByTime;
            Configuration.CommunApplicationPref.StandByStartTime = standByStartTime;
            Configuration.CommunApplicationPref.StandByFinishTime = standByFinishTime;
            Configuration.CommunApplicationPref.CanStartBackupWhileOnBattery = canStartBackupWhileOnBattery;
            Configuration.CommunApplicationPref.ShutdownComputerPostTasks = shutdownComputerPostTasks;
            Configuration.CommunApplicationPref.StartTime = startTime;
            Configuration.CommunApplicationPref.MinimizeOnLaunch = startMinimized;
            Configuration.CommunApplicationPref.ExecuteBackupInForeground = executeBackupInForeground;
            // The temp folder is taken as given, without the checks TestAndCreateTempFolder makes.
            Configuration.CommunApplicationPref.TempFolder = tempFolder;
            Configuration.CommunApplicationPref.SendReportAfterEachBackup = sendReportAfterEachBackup;
            Configuration.CommunApplicationPref.SendReportOnlyWhenErrorOnBackup = sendReportOnlyWhenErrorOnBackup;
            Configuration.CommunApplicationPref.ShowSplashScreen = showSplashScreen;
        }

        public void SetConfPrefIsStandByTime(bool isStandByTime)
        {
            Configuration.CommunApplicationPref.IsStandByTime = isStandByTime;
        }

        public void SetConfPrefStandByStartTime(TimeSpan standByStartTime)
        {
            Configuration.CommunApplicationPref.StandByStartTime = standByStartTime;
        }

        public void SetConfPrefStandByFinishTime(TimeSpan standByFinishTime)
        {
            Configuration.CommunApplicationPref.StandByFinishTime = standByFinishTime;
        }

        public void SetConfPrefCanStartBackupWhileOnBattery(bool canStartBackupWhileOnBattery)
        {
            Configuration.CommunApplicationPref.CanStartBackupWhileOnBattery = canStartBackupWhileOnBattery;
        }

        public void SetLocalPrefShowSplashScreen(bool showSplashScreen)
        {
            _localApplicationPref.ShowSplashScreen = showSplashScreen;
        }

        public void SetConfPrefTempFolder(string tempFolder)
        {
            Configuration.CommunApplicationPref.TempFolder = tempFolder;
        }

        public void SetConfPrefSendReportAfterEachBackup(bool sendReportAfterEachBackup)
        {
            Configuration.CommunApplicationPref.SendReportAfterEachBackup = sendReportAfterEachBackup;
        }

        public void SetConfPrefSendReportOnlyWhenErrorOnBackup(bool sendReportOnlyWhenErrorOnBackup)
        {
            Configuration.CommunApplicationPref.SendReportOnlyWhenErrorOnBackup = sendReportOnlyWhenErrorOnBackup;
        }

        public void SetLocalPrefLastUpdateCheckDate(long lastUpdateDate)
        {
            _localApplicationPref.LastUpdateCheckDate = lastUpdateDate;
        }

        public void SetLocalPrefUserURI(string currentServer)
        {
            _localApplicationPref.UserURI = currentServer;
        }

        public void SetLocalPrefProxy(bool useProxy, string proxyHostName, int proxyTCPPort, string proxyUserName, string proxyPassword, string proxyDomain)
        {
            _localApplicationPref.UseProxy = useProxy;
            _localApplicationPref.ProxyHostName = proxyHostName;
            _localApplicationPref.ProxyTCPPort = proxyTCPPort;
            _localApplicationPref.ProxyUserName = proxyUserName;
            _localApplicationPref.ProxyPassword = proxyPassword;
            _localApplicationPref.ProxyDomain = proxyDomain;
        }

        public void SetLocalPrefUserName(string name)
        {
            _localApplicationPref.UserName = name;
        }

        public void SetLocalPrefLastUserSID(string userSID)
        {
            _localApplicationPref.LastUserSID = userSID;
        }

        public void SetLocalPrefEncryptionCipherKey(string cipherKey)
        {
            _localApplicationPref.EncryptionCipherKey = cipherKey;
        }

        public void SetLocalPrefAppData(string appData)
        {
            // AppData, LocalAppData, Favorites and UserProfile set here are what GetFolderPath
            // returns for the matching SpecialFolder.
            _localApplicationPref.AppData = appData;
        }

        public void SetLocalPrefLocalAppData(string localAppData)
        {
            _localApplicationPref.LocalAppData = localAppData;
        }

        public void SetLocalPrefFavorites(string favorite)
        {
            _localApplicationPref.Favorites = favorite;
        }

        public void SetLocalPrefUserProfile(string userProfile)
        {
            _localApplicationPref.UserProfile = userProfile;
        }

        public void SetLocalPrefLocalUserName(string localUserName)
        {
            _localApplicationPref.LocalUserName = localUserName;
        }

        public void SetLocalPrefUserPassword(string password)
        {
            _localApplicationPref.UserPassword = password;
        }

        public void SetConfPrefEncryptionMode(EncryptionMode mode)
        {
            Configuration.CommunApplicationPref.EncryptionMode = mode;
        }

        public void SetConfPrefEmail(string email)
        {
            Configuration.CommunApplicationPref.Email = email;
        }

        public void SetConfPrefDontSendReport(bool report)
        {
            Configuration.CommunApplicationPref.DontSendReport = report;
        }

        public void SetLocalPrefLastUpdateDate(long ticks)
        {
            _localApplicationPref.LastUpdateDate = ticks;
        }

        public void SetLocalPrefLanguage(string keyboardId)
        {
            _localApplicationPref.Language = keyboardId;
        }

        public List<string> SystematicExtensions
        {
            get { return Configuration.SystematicExtensions; }
            // Unlike most setters, assigning this list saves and uploads at once.
            set
            {
                Configuration.SystematicExtensions = value;
                SaveConfiguration(true);
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Expression-bodied, so each access returns the current object, following any replacement
        /// of Configuration or of the local preferences.
        /// </summary>
        public IRemotingServerApplicationPref ServerPref => Configuration.CommunApplicationPref;

        public IRemotingLocalApplicationPref LocalPref => _localApplicationPref;
    }
}
