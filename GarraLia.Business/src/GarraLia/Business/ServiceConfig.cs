using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using NLog;

using Unity;

using GarraLia.Localization;
using GarraLia.Logger;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.Utils.Extensions.Core;

using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using GarraLia.Business.Logs;


namespace GarraLia.Business
{
    public class ServiceConfig : IServiceConfig
    {
        private readonly IServiceSaveSetManager _saveSetManager;
        private readonly IService _service;

        private IPreferencesManager PreferencesManager
        {
            get { return _container.Resolve<IPreferencesManager>(); }
        }

        private IRemotingLocalApplicationPref LocalPrefs
        {
            get { return PreferencesManager.LocalPref; }
        }

        private IRemotingServerApplicationPref ServerPrefs
        {
            get { return PreferencesManager.ServerPref; }
        }

        private CacheConfig _cacheConfig;

        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly IUnityContainer _container;

        private IHttpProtocolProvider HttpProtocolProvider
        {
            get { return _container.Resolve<IHttpProtocolProvider>(); }
        }

        public string ProductName { get; set; }

        private IMessage Message
        {
            get { return _container.Resolve<IMessage>(); }
        }

        private IServicePlatformFactory PlatformFactory
        {
            get { return _container.Resolve<IServicePlatformFactory>(); }
        }


        public ServiceConfig(IUnityContainer container, IService service)
        {

            _container = container;
            _service = service;

            PreferencesManager.TestAndCreateTempFolder();

            _saveSetManager = _container.Resolve<IServiceSaveSetManager>();
            _container.RegisterInstance<IServiceConfig>(this);
        }

        internal IJobScheduler JobScheduler
        {
            get { return _container.Resolve<IJobScheduler>(); }
        }

        public SoftwareConfig GetSoftwareConfiguration()
        {
            return _container.Resolve<SoftwareConfig>();
        }

        /// <summary>
        /// Load user info only once. This is an remoting call to store server
        /// </summary>
        private void LoadServerConfig()
        {
            if (_cacheConfig != null)
            {
                return;
            }

            if (LocalPrefs == null)
            {
                throw new InvalidOperationException("Should load preferences first before loading user info.");
            }

            CacheConfig cache = _container.Resolve<CacheConfig>();
            cache.Load(HttpProtocolProvider, GetMotherBoardSerial(), LocalPrefs.IsConfigured, GetSoftwareConfiguration().IsProVersion);

            if (cache.UserInfo == null)
            {
                throw new Exception("User info could not be loaded.");
            }

            _cacheConfig = cache;

            // Save in preference user name user
            PreferencesManager.SetLocalPrefUserName(_cacheConfig.UserInfo.UserDetail.Login);

            if (_cacheConfig.UserInfo.Encryption == null)
            {
                _cacheConfig.UserInfo.Encryption = new Encryption() {  };
            }

            if (_cacheConfig.UserInfo.Encryption.EncryptionMode == EncryptionMode.None)
            {
                // Force for back compatibility with previous clients
                _cacheConfig.UserInfo.Encryption.CipherKey = "";
                _cacheConfig.UserInfo.Encryption.CipherKeySignature = "";
                PreferencesManager.SetLocalPrefEncryptionCipherKey(PlatformFactory.Crypto.LocalEncrypt(_cacheConfig.UserInfo.Encryption.CipherKey));
            }
            else if (_cacheConfig.UserInfo.Encryption.EncryptionMode == EncryptionMode.Generated)
            {
                PreferencesManager.SetLocalPrefEncryptionCipherKey(PlatformFactory.Crypto.LocalEncrypt(_cacheConfig.UserInfo.Encryption.CipherKey));
            }

            PreferencesManager.SetConfPrefEncryptionMode(_cacheConfig.UserInfo.Encryption.EncryptionMode);

            if (_cacheConfig.UserInfo.ReportAlert != null)
            {
                if (ServerPrefs.Email != _cacheConfig.UserInfo.ReportAlert.MailAddress &&
                    !string.IsNullOrEmpty(_cacheConfig.UserInfo.ReportAlert.MailAddress) &&
                    _cacheConfig.UserInfo.ReportAlert.MailAddress.Trim() != "")
                {
                    PreferencesManager.SetConfPrefEmail(_cacheConfig.UserInfo.ReportAlert.MailAddress);
                }

                CheckCurrentReportFrequency(_cacheConfig.UserInfo);
            }

            PreferencesManager.SaveLocalApplicationPreferences();
        }

        public void SaveToCache()
        {
            _cacheConfig.SaveToCache();
        }

        public void CancelAuthentication()
        {
            PreferencesManager.SetLocalPrefAccessToken("");
            PreferencesManager.SetLocalPrefRefreshToken("");
            PreferencesManager.SetLocalPrefUserName("");
            PreferencesManager.SetLocalPrefEncryptionCipherKey("");

            PreferencesManager.SetConfPrefEncryptionMode(EncryptionMode.None);
            PreferencesManager.SetConfPrefEmail("");
            PreferencesManager.SetConfPrefDontSendReport(false);  // default value
            PreferencesManager.SetConfPrefSendReportAfterEachBackup(true);  // Default value
            PreferencesManager.SetConfPrefSendReportOnlyWhenErrorOnBackup(false); // Default value

            PreferencesManager.SaveLocalApplicationPreferences();

            // Purge all cache
            PlatformFactory.Configuration.ResetCache();

            _cacheConfig = null;
        }

        /// <summary>
        /// Check if given passphrase is compatible with os signature
        /// </summary>
        /// <param name="passPhrase">pass phrase</param>
        /// <returns>true if it's ok</returns>
        public bool CheckPassPhraseSignature(string passPhrase)
        {
            if (string.IsNullOrEmpty(passPhrase) || string.IsNullOrEmpty(_cacheConfig.UserInfo?.Encryption?.CipherKeySignature))
            {
                return false;
            }

            var passPhraseHash = HashString(passPhrase, Encoding.UTF8);
            return string.Compare(_cacheConfig.UserInfo.Encryption.CipherKeySignature, passPhraseHash, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Set user encryption info in server preference, and optionnaly pass phrase from user from local 
        /// </summary>
        /// <param name="encryptionMode">encryption mode</param>
        /// <param name="passPhrase">if null generate a pass phrase, otherwise use it</param>
        public string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase)
        {
            string cipherKey;
            switch (encryptionMode)
            {
                case EncryptionMode.Generated:
                    cipherKey = GetRandomKey();

                    // Including Encryption Pass phrase
                    _cacheConfig.UserInfo.Encryption.CipherKey = cipherKey;
                    PreferencesManager.SetLocalPrefEncryptionCipherKey(PlatformFactory.Crypto.LocalEncrypt(cipherKey));


                    break;
                case EncryptionMode.UserPassPhrase:
                    cipherKey = passPhrase;
                    _cacheConfig.UserInfo.Encryption.CipherKey = "";
                    PreferencesManager.SetLocalPrefEncryptionCipherKey(PlatformFactory.Crypto.LocalEncrypt(cipherKey));
                    break;
                default:
                    throw new InvalidOperationException("You cannot save the User Encryption Mode as NONE");
            }
            _cacheConfig.UserInfo.Encryption.EncryptionMode = encryptionMode;
            PreferencesManager.SetConfPrefEncryptionMode(encryptionMode);

            var passPhraseHash = HashString(cipherKey, Encoding.UTF8);
            _cacheConfig.UserInfo.Encryption.CipherKeySignature = passPhraseHash;

            // Update in Main Server
            SetUserEncryptionInfo();

            PreferencesManager.SaveLocalApplicationPreferences();

            return cipherKey;
        }

        private void CheckCurrentReportFrequency(IUserInfo userInfo)
        {
            if (userInfo.ReportAlert != null)
            {
                switch (userInfo.ReportAlert.SendReportType)
                {
                    case SendReportType.OnlyWhenErrorsOccured:
                        PreferencesManager.SetConfPrefDontSendReport(false);
                        PreferencesManager.SetConfPrefSendReportAfterEachBackup(false);
                        PreferencesManager.SetConfPrefSendReportOnlyWhenErrorOnBackup(true);
                        break;

                    case SendReportType.AfterEachBackup:
                        PreferencesManager.SetConfPrefDontSendReport(false);
                        PreferencesManager.SetConfPrefSendReportAfterEachBackup(true);
                        PreferencesManager.SetConfPrefSendReportOnlyWhenErrorOnBackup(false);
                        break;

                    case SendReportType.NoReport:
                        PreferencesManager.SetConfPrefDontSendReport(true);
                        PreferencesManager.SetConfPrefSendReportAfterEachBackup(false);
                        PreferencesManager.SetConfPrefSendReportOnlyWhenErrorOnBackup(false);
                        break;
                }
            }
            else
            {
                _logger.Error("UserInfo request return empty ReportFrequency");
            }
        }

        /// <summary>
        /// Generate a Random Key
        /// </summary>
        /// <returns>key generated</returns>
        private static string GetRandomKey()
        {
            var rngCsp = RandomNumberGenerator.Create();
            const int keySize = 32;

            StringBuilder result = new StringBuilder();
            const string allowedChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] chars = allowedChars.ToCharArray();

            for (int i = 0; i < keySize; i++)
            {
                byte[] uintBuffer = new byte[4];
                rngCsp.GetBytes(uintBuffer);
                uint num = BitConverter.ToUInt32(uintBuffer, 0);
                int pos = (int)Math.Round(num / (double)uint.MaxValue * (allowedChars.Length - 1));
                result.Append(chars[pos]);
            }

            return result.ToString();
        }

        /// <summary>
        /// Encode string to hash
        /// </summary>
        /// <param name="str">string to encode</param>
        /// <param name="enc">encoding</param>
        /// <returns>hashed string</returns>
        private static string HashString(string str, Encoding enc)
        {

            using (var sha1 = SHA1.Create())
            {
                var bytes = enc.GetBytes(str);
                var arrayResult = sha1.ComputeHash(bytes);
                return arrayResult.ToHex();
            }
        }

        /// <summary>
        /// Save user encryption mode for an user
        /// </summary>
        private void SetUserEncryptionInfo()
        {
            if (_cacheConfig.UserInfo == null)
            {
                throw new InvalidOperationException("User info should be first loaded before saving it.");
            }

            HttpProtocolProvider.SetUserInfoEncryption(_cacheConfig.UserInfo.Encryption);
        }

        public void SetUserReportInfo(ReportAlert userReportConfig)
        {
            if (_cacheConfig.UserInfo == null)
            {
                throw new InvalidOperationException("User info should be first loaded before saving it.");
            }

            _cacheConfig.UserInfo.ReportAlert = userReportConfig;

            HttpProtocolProvider.SetUserInfoReport(_cacheConfig.UserInfo.ReportAlert);
        }

        /// <summary>
        /// Authenticate user
        /// </summary>
        /// <returns>True if connection is made with success</returns>
        public bool Authenticate()
        {
            try
            {
                LoadServerConfig();
                return true;
            }
            catch (AuthenticationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Authenticate user without user web interaction
        /// </summary>
        /// <returns>True if connection is made with success</returns>
        public bool AuthenticateSilently()
        {

            if (string.IsNullOrEmpty(LocalPrefs.AccessToken) &&
                string.IsNullOrEmpty(LocalPrefs.RefreshToken) &&
                string.IsNullOrWhiteSpace(LocalPrefs.UserPassword))
            {
                return false;
            }

            try
            {
                // If local cache is available, needs to check that user is on the correct computer
                // If not ==> force CreateComputer to be made
                if (_cacheConfig != null)
                {
                    HttpProtocolProvider.CheckComputerSerial(PlatformFactory.OSHelper.SerialNumberV6);
                }
                return Authenticate();
            }
            catch (CommunicationLostException)
            {
                // If local cache is available, user will able to continue working without control station
                return Authenticate();
            }
            catch (AuthenticationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Try to reset proxy. Throw an exception with explanation if it fails.
        /// Take a test URL not using proxy as web site.
        /// </summary>
        /// <returns>True if settings is updated</returns>
        public bool ChangeProxySettings(bool useProxy, string proxyHostName, int proxyTcpPort,
                                        string proxyUserName, string proxyPassword, string proxyDomain)
        {
            try
            {
                WebProxy proxy = null;
                if (useProxy)
                {
                    proxy = new WebProxy(proxyHostName, proxyTcpPort);
                    if (!string.IsNullOrEmpty(proxyUserName) && !string.IsNullOrEmpty(proxyPassword))
                    {
                        proxy.UseDefaultCredentials = false;
                        proxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                    }
                }

                // Before accepting the change, check connection with new settings
                HttpProtocolProvider.CheckConnection(proxy, "http://www.google.com");
                HttpProtocolProvider.Proxy = proxy;
            }
            catch
            {
                return false;
            }

            PreferencesManager.SetLocalPrefProxy(useProxy, proxyHostName, proxyTcpPort, proxyUserName, PlatformFactory.Crypto.LocalEncrypt(proxyPassword), proxyDomain);
            PreferencesManager.SaveLocalApplicationPreferences();
            return true;
        }

        private string GetMotherBoardSerial()
        {
            IServicePlatformFactory factory = _container.Resolve<IServicePlatformFactory>();
            return factory.OSHelper.SerialNumberV6;
        }

        #region Computer methods

        public IList<ComputerElement> GetListComputers()
        {
            return _cacheConfig.Computers;
        }

        /// <summary>
        /// Update a computer
        /// </summary>
        /// <param name="computerId">computer Id</param>
        /// <param name="computerName">computer name</param>
        /// <param name="computerAddress">Mac Address</param>
        /// <param name="local">true if call from backup</param>
        public void UpdateComputer(string computerId, string computerName, string computerAddress, bool local)
        {
            if (!local)
            {
                HttpProtocolProvider.UpdateComputer(computerId, computerName, computerAddress);
            }
            _cacheConfig.RefreshComputers(HttpProtocolProvider);
        }

        /// <summary>
        /// Create a computer
        /// </summary>
        /// <param name="computerName">computer display name</param>
        /// <param name="computerAddress">computer motherboard</param>
        /// <returns>Element in database</returns>
        public ComputerElement CreateComputer(string computerName, string computerAddress)
        {
            // Force update remapcompute on server
            ComputerElement result = HttpProtocolProvider.CreateComputer(computerName, computerAddress);
            _cacheConfig.RefreshComputers(HttpProtocolProvider);

            return result;
        }

        /// <summary>
        /// Get current computer
        /// </summary>
        /// <returns>computer element</returns>
        public ComputerElement GetComputer()
        {
            string address = GetMotherBoardSerial();

            return GetComputer(address);
        }

        /// <summary>
        /// Get current computer
        /// </summary>
        /// <returns>computer element</returns>
        public ComputerElement GetComputer(string address)
        {
            return _cacheConfig.CurrentComputer;
        }

        #region SaveSet methods

        /// <summary>
        /// Create a saveset
        /// </summary>
        /// <param name="saveSetName">Name of the save set</param>
        /// <param name="isBackupOffline">true for Backup Offline saveset</param>
        /// <param name="storagetype">Local, server or both</param>
        /// <param name="storagepath">the local storage root</param>
        public void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType)
        {
            CreateNewSaveSet(saveSetName, isBackupOffline, storagetype, storagepath, saveSetType);
        }

        /// <summary>
        /// Create a new saveset
        /// </summary>
        /// <param name="storagetype">type of the storage</param>
        /// <returns>Created save set</returns>
        private ServiceSaveSet CreateNewSaveSet(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType)
        {
            try
            {
                SaveSetElement saveSetElement = HttpProtocolProvider.CreateSaveSet(saveSetName, SoftwareInfo.Version.ToString(3), storagetype, saveSetType);
                try
                {
                    var all = _saveSetManager.GetSaveSetList();
                    var maxBackupOrder = (all.Count == 0) ? 1 : all.Max(s => s.BackupOrder);

                    IServiceSaveSet saveset = _saveSetManager.CreateSaveSet(saveSetElement, HttpProtocolProvider.ComputerId, isBackupOffline, maxBackupOrder + 1, storagepath, saveSetType);
                    if (!SaveConfiguration())
                    {
                        throw new InvalidOperationException("Cannot send configuration to server");
                    }
                    
                    HttpProtocolProvider.ActivateSaveSet(saveSetElement.Id, saveSetName);
                    // Important : Update status in ServiceSaveSet, now a copy is not sufficient
                    saveset.SaveSetElement.Status = SaveSetStatus.Enabled;
                    _cacheConfig.AddSaveset(saveset.SaveSetElement);
                    // pre-update last analysis date to have the possibility to select the last snapshot once the first filetree will be ready
                    HttpProtocolProvider.SetLastAnalysisDate(saveSetElement.Id, DateTime.Now);

                    return (ServiceSaveSet)saveset;
                }
                catch
                {
                    HttpProtocolProvider.DeleteSaveSet(saveSetElement.Id, saveSetName, storagetype, storagepath);
                    PreferencesManager.DeleteSaveSet(saveSetElement.Id);
                    throw;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot create saveset '" + saveSetName + "' : " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Delete a saveset
        /// </summary>
        /// <param name="saveSetid">Saveset ID</param>
        /// <param name="saveSetName">Saveset name</param>
        public void DeleteSaveSet(long saveSetid, string saveSetName)
        {
            try
            {
                RefreshSaveSetStatus();

                //Getting the selected SaveSet along with each status 
                IServiceSaveSet saveset = _saveSetManager.GetSaveSet(saveSetid);

                //Checking the SaveSet status before its getting deleted
                if(saveset.Status == SaveSetStatus.Enabled)
                {
                    // Building SaveSetRootfolder path
                    string sserconfcachepath = _container.Resolve<SaveSetPathHelper>().GetDatabaseFolderPath(saveSetid);


                    HttpProtocolProvider.DeleteSaveSet(saveSetid, saveSetName, saveset.StorageType, saveset.LocalStoragePath);

                    // saveset's filepath can't be changed, so it stays for local services after a saveset has been deleted
                    // => therefore the user conf cache has to be notified of pref deletion, not only the user configuration cache
                    PreferencesManager.DeleteSaveSet(saveSetid);

                    // remove registered jobs
                    JobScheduler?.RemoveSaveSetJobs(saveset.SaveSet.SaveSetID.ToString());

                    _saveSetManager.DeleteSaveSet(saveset);

                    _cacheConfig.RemoveSaveset(saveset.SaveSetID);

                    // saveset path may be changed from configuration file, so SaveSetRootFolder value needs to be tested
                    // before using sserconfcachepath in DeleteSavesetDir
                    DeleteSavesetDir(sserconfcachepath);

                    if (!string.IsNullOrEmpty(saveset.LocalStoragePath) && saveset.StorageType == SaveSetStorageType.Both)
                    {
                        DeleteSavesetDir(Path.Combine(saveset.LocalStoragePath, "local", string.Format("{0}", saveSetid)));
                    }

                    // delete backuponly storage if needed
                    var mediaFolder = _container.Resolve<BackupOfflineHelper>();
                    if (mediaFolder.IsBackupOfflineDriveConnected)
                    {
                        DeleteSavesetDir(mediaFolder.GetBackupOfflineDirectory(saveSetid));
                    }

                    // delete backup offline storage if needed
                    if (saveset.IsDisconnectable)
                    {
                        DeleteSavesetDir(saveset.DisconnectedStoragePath);
                    }
                    saveset.Dispose();
                }
                else
                {
                    InitBackupStatusTimer();
                    throw new SuspendedSaveSetException(LocalizedStrings.Instance.msg_deletesaveset_Error);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot delete saveset '" + saveSetName + "' : " + ex.Message);
                throw;
            }
        }

        private void DeleteSavesetDir(string folderPath)
        {
            IFileSystem finder = _container.Resolve<IFileSystem>();
            try
            {
                if (!string.IsNullOrEmpty(folderPath) && finder.Directory.Exists(false, folderPath))
                {
                    finder.Directory.Delete(folderPath, true, true);
                    _logger.Info("Folder '" + folderPath + "' has been deleted");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot delete saveset folder " + folderPath + ", " + e.Message);
            }
        }

        /// <summary>
        /// Check if current computer is known by server
        /// </summary>
        /// <param name="serial">Motherboard</param>
        public ComputerElement CheckComputer(string serial)
        {
            try
            {
                return HttpProtocolProvider.CheckComputerSerial(serial);
            }
            catch (CommunicationLostException)
            {
                _logger.Warn("Cannot check computer serial on server");
            }
            return null;
        }

        #endregion

        #endregion

        /// <summary>
        /// Test connection to server
        /// </summary>
        public void TestConnection()
        {
            HttpProtocolProvider.PingServer(true);
        }

        /// <summary>
        /// Get list of savesets
        /// </summary>
        public IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets)
        {
            if (!onlyActiveSaveSets)
            {
                var saveSetsList = HttpProtocolProvider.GetSaveSets(true);
                return saveSetsList;
            }

            return _cacheConfig.GetSaveSets();
        }

        /// <summary>
        /// Get user info with server preferences and license. Preferences must be loaded first.
        /// </summary>
        public IUserInfo UserInfo
        {
            get
            {
                LoadServerConfig();
                return _cacheConfig.UserInfo;
            }
        }

        /// <summary>
        /// List known identities.
        /// </summary>
        public IEnumerable<ImpersonationCredentials> GetKnownIdentities()
        {
            return PreferencesManager.ImpersonationConfig.Credentials.ToArray();
        }

        /// <summary>
        /// List identity paths
        /// </summary>
        [Obsolete]
        public IEnumerable<PathCredentials> GetPathIdentities()
        {
            return PreferencesManager.ImpersonationConfig.Paths.ToArray();
        }

        /// <summary>
        /// Adds or updates the identity.
        /// If <paramref name="cred"/> data are not filled (ex: password), old known saved
        /// value will be used to acquire the correct connection.
        /// </summary>
        /// <param name="cred">The cred.</param>
        public void AddOrUpdateKnownIdentity(ImpersonationCredentials cred)
        {
            PreferencesManager.ImpersonationConfig.SetCredentials(cred);
        }

        /// <summary>
        /// Removes the known identity.
        /// </summary>
        /// <param name="cred">The cred.</param>
        public void RemoveKnownIdentity(ImpersonationCredentials cred)
        {
            PreferencesManager.ImpersonationConfig.RemoveCredentials(cred);
        }

        /// <summary>
        /// Adds or updates the path identity.
        /// </summary>
        /// <param name="pathCredentials">The path credentials.</param>
        public void AddOrUpdatePathIdentity(PathCredentials pathCredentials)
        {
            PreferencesManager.ImpersonationConfig.SetCredentialsForPath(pathCredentials);
        }

        /// <summary>
        /// Removes the path identity.
        /// </summary>
        /// <param name="pathCredentials">The path credentials.</param>
        public void RemovePathIdentity(PathCredentials pathCredentials)
        {
            PreferencesManager.ImpersonationConfig.RemoveCredentialsForPath(pathCredentials);
        }

        /// <summary>
        /// Gets the file groups for MMF.
        /// </summary>
        /// <returns>The array of FileGroup</returns>
        public IEnumerable<FileGroup> GetFileGroups()
        {
            return PreferencesManager.FileGroups.ToArray();
        }

        /// <summary>
        /// Initializes the limit speed on http protocol.
        /// </summary>
        private void InitLimitSpeed()
        {
            if (ServerPrefs.IsCustomBandwidthUsage)
            {
                long dataPerHour = Convert.ToInt64(ServerPrefs.TransferSpeed);
                if (dataPerHour == 0)
                {
                    dataPerHour = 500;
                }
                TimeSpan? startDate = null;
                TimeSpan? endDate = null;
                

                if (!ServerPrefs.UseAlwaysOptionalTransferSpeed)
                {
                    // Set a particular scheduled time
                    startDate = ServerPrefs.OptionalTransferSpeedStartTime;
                    endDate = ServerPrefs.OptionalTransferSpeedEndTime;
                }
                
                HttpProtocolProvider.SetLimitSpeed(dataPerHour, startDate, endDate);
            }
            else
            {
                HttpProtocolProvider.SetLimitSpeed(-1, null, null);
            }
        }


        /// <summary>
        /// Do CS Polling
        /// </summary>

        public void DoCSPolling()
        {
            IControlStationManager csManager = _container.Resolve<IControlStationManager>();
            csManager.DoPolling();
        }

        /// <summary>
        /// Gets the history of events since given date
        /// </summary>
        /// <param name="fromDate">From given date time</param>
        /// <returns>The list of events</returns>
        public IList<ApplicationEvent> GetEvents(DateTime fromDate)
        {
            return _service.GetEvents(fromDate, null);
        }

        /// <summary>
        /// Add an application event
        /// </summary>
        /// <param name="appEvent">The event to add</param>
        /// <param name="notify">Notify the event to server</param>
        public void AddEvent(ApplicationEvent appEvent, bool notify = true)
        {
            _service?.AddEvent(appEvent, notify);
        }

        /// <summary>
        /// Reset encryption password
        /// Get all savesets and reset their encryption setting in order to have it updated
        /// at next backup
        /// </summary>
        public void ResetEncryptionPassword()
        {
            // Reset pass phrase in server data
            foreach (SaveSetElement status in GetSaveSets(true))
            {
                IServiceSaveSet saveSet = _saveSetManager.GetSaveSet(status.Id);
                string localpath = saveSet?.LocalStoragePath ?? "";
                HttpProtocolProvider.DeleteSaveSet(status.Id, status.Name, status.StorageType, localpath);
            }
            _cacheConfig.RefreshSaveSets(HttpProtocolProvider);

            // Remove key in local and server preference
            UserInfo.Encryption.EncryptionMode = EncryptionMode.None;
            UserInfo.Encryption.CipherKey = "";
            UserInfo.Encryption.CipherKeySignature = "";
            SetUserEncryptionInfo();

            // Send user log
            _container.Resolve<UserActionLogHelper>().SendUserActionsLog();
        }

        /// <summary>
        /// Get storage information on specific path
        /// </summary>
        /// <param name="storageType">Storage type</param>
        /// <returns>Storage information</returns>
        public StorageInfo GetStorageInfo(SaveSetStorageType storageType)
        {
            return _saveSetManager.GetLocalStorageInfo(storageType);
        }

        /// <summary>
        /// Set configuration from an import file with it's encryption
        /// </summary>
        /// <param name="selected">The saveset list to set</param>
        /// <param name="setConfig">saveconfig or not</param>
        /// <param name="scheduleNow">schedule all first backup for the selected sets</param>
        /// <param name="encryptionKey">the encryption key to use</param>
        public void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false, string encryptionKey = null)
        {
            if (setConfig)
            {
                PreferencesManager.SetImportedConfiguration();
            }

            var sertviceSaveSets = _saveSetManager.GetSaveSets();


            foreach (SaveSetElement saveset in selected)
            {
                // This save set should be existing (update case)
                var importSet = PreferencesManager.GetSaveSetInfo(saveset.Id, true);
                var exists = sertviceSaveSets.Any(p => p.Value.SaveSetName.Equals(importSet.SaveSetName, StringComparison.CurrentCulture));
                IServiceSaveSet serviceSaveSet = null;
                try
                {
                    if (exists)
                    {
                        serviceSaveSet = sertviceSaveSets.FirstOrDefault(p => p.Value.SaveSetName.Equals(importSet.SaveSetName, StringComparison.CurrentCulture)).Value;
                    }
                    else
                    {
                        serviceSaveSet = CreateNewSaveSet(importSet.SaveSetName, importSet.IsBackupOffline, importSet.StorageType, importSet.LocalStoragePath, importSet.SaveSetType);
                    }

                    serviceSaveSet.SaveSetPreferences = PreferencesManager.LoadSaveSetPreferences(importSet.SaveSetID, true);
                    // In BO case, no more disconnectable savesets
                    if (string.IsNullOrEmpty(ServerPrefs.DisconnectedStorageRoot))
                    {
                        serviceSaveSet.SaveSetPreferences.IsDisconnectable = false;
                    }

                    serviceSaveSet.SavePreferences();

                    PreferencesManager.GetBackupSelectionItems(importSet.SaveSetID, true);
                    serviceSaveSet.SetBackupSelection(PreferencesManager.GetBackupSelectionItems(importSet.SaveSetID, true).ToList());
                    serviceSaveSet.SetBackupFilters(PreferencesManager.GetBackupFilters(importSet.SaveSetID, true).ToList());
                    serviceSaveSet.SetScheduleTasks(PreferencesManager.GetScheduleTasks(importSet.SaveSetID, true).ToList());

                    InitNtfsUsnInfos(serviceSaveSet.SaveSetID);

                    // Planning first backup now if needed for imported savesets
                    if (scheduleNow)
                    {
                        try
                        {
                            var tasks = serviceSaveSet.GetScheduleTasks();
                            var taskFirstBackup = tasks.FirstOrDefault();
                            if (taskFirstBackup == null)
                            {
                                taskFirstBackup = new ScheduleTask() { Id = SharedConstants.ManualTaskId, Order = 1 };
                            }
                            JobScheduler.RescheduleTaskAt(serviceSaveSet.SaveSet, taskFirstBackup, ServerPrefs.IsStandByTime,
                                ServerPrefs.StandByStartTime, ServerPrefs.StandByFinishTime, true);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "Error scheduling first backup for saveset : " + saveset.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error importing saveset : " + saveset.Name);
                    if (!exists && serviceSaveSet != null)
                    {
                        DeleteSaveSet(serviceSaveSet.SaveSetID, serviceSaveSet.SaveSetName);
                    }
                    throw;
                }
            }

            // Now update configuration
            PreferencesManager.SaveConfiguration(true);
            _cacheConfig.SaveToCache();
        }


        /// <summary>
        /// Saves the last snapshot hash.
        /// </summary>
        /// <param name="saveSetId">The save set identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="snapshotHash">The snapshot hash.</param>
        public void SaveLastSnapshotHash(long saveSetId, Guid taskId, string snapshotHash)
        {
            _cacheConfig.SaveLastSnapshotHash(saveSetId, taskId, snapshotHash);
        }

        /// <summary>
        /// Registers the Tasks Id of in the database for each of the active saveSet in the <paramref name="tasksId"/> list. 
        /// This function should be called the first time the service is run.
        /// </summary>
        /// <param name="saveSetId">The save set identifier.</param>
        /// <param name="tasksId">The task identifier.</param>
        public void SaveScheduleTasks(long saveSetId, List<Guid> tasksId)
        {
            _cacheConfig.SaveScheduleTasks(saveSetId, tasksId);
        }

        /// <summary>
        /// Gets the Snapshot hash of the last backup
        /// </summary>
        /// <param name="saveSetId">The save set identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>the task of the last backup</returns>
        public string GetLastSnapshotHash(long saveSetId, Guid taskId)
        {
            return _cacheConfig.GetLastSnapshotHash(saveSetId, taskId);
        }

        /// <summary>
        /// Saves the NTFS Usn informations.
        /// </summary>
        /// <param name="saveSetId">The save set identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="ntfsUsnInfos">The NTFS usn infos.</param>
        public void SaveNtfsUsnInfos(long saveSetId, Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos)
        {
            _cacheConfig.SaveNtfsUsnInfos(saveSetId, taskId, ntfsUsnInfos);
        }

        /// <summary>
        /// Gets the NTFS usn informations.
        /// </summary>
        /// <param name="saveSetId">The save set identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <returns>List of <see cref="NtfsUsnInfo"/></returns>
        public List<NtfsUsnInfo> GetNtfsUsnInfos(long saveSetId, Guid taskId)
        {
            return _cacheConfig.GetNtfsUsnInfos(saveSetId, taskId);
        }

        
        /// <summary>
        /// Sets the source synchronization state.
        /// </summary>
        /// <param name="saveSetId">The save set identifier</param>
        /// <param name="value">The value.</param>
        public void SetSynchronizationState(long saveSetId, SynchronizationState value)
        {
            _cacheConfig.SetSynchronizationState(saveSetId, value);
        }

        /// <summary>
        /// Gets the source synchronization state.
        /// </summary>
        /// <param name="saveSetId">The save set identifier.</param>
        /// <returns>The source synchronization state</returns>
        public SynchronizationState GetSynchronizationState(long saveSetId)
        {
            return _cacheConfig.GetSynchronizationState(saveSetId);
        }

        public void SetPreferencesOAuthToken(OAuthTokenCredentials credentials)
        {
            PreferencesManager.SetLocalPrefAccessToken(credentials != null ? PlatformFactory.Crypto.LocalEncrypt(credentials.AccessToken) : null);
            PreferencesManager.SetLocalPrefRefreshToken(credentials != null ? PlatformFactory.Crypto.LocalEncrypt(credentials.RefreshToken) : null);

            PreferencesManager.SaveLocalApplicationPreferences();
        }
        
        public void GetOAuthLoginUrl(out Uri startUri, out string state)
        {
            IOAuthProvider oAuthProvider = _container.Resolve<IOAuthProvider>();
            oAuthProvider.GetLoginUrl(out startUri, out state);
        }

        public OAuthTokenCredentials GetOAuthTokenFromRedirect(Uri redirectUri, string state)
        {
            IOAuthProvider oAuthProvider = _container.Resolve<IOAuthProvider>();
            return oAuthProvider.GetTokenFromRedirect(redirectUri, state);
        }

        public void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore)
        {

            HttpProtocolProvider.SetUserProfileAccess(isRestricted, email, password, authorizeBackup, authorizeRestore);
            this._cacheConfig.UserInfo.UserProfile.IsRestrictedAccess = isRestricted;
            this._cacheConfig.UserInfo.UserProfile.AdministratorEmail = email;
            this._cacheConfig.UserInfo.UserProfile.Password = password.IsNullOrEmpty() ? password : password.ToSha1();
            this._cacheConfig.UserInfo.UserProfile.AuthorizeBackup = authorizeBackup;
            this._cacheConfig.UserInfo.UserProfile.AuthorizeRestore = authorizeRestore;
            this._cacheConfig.SaveToCache();
        }

        public bool SaveConfiguration()
        {
            return PreferencesManager.SaveConfiguration(true);
        }

        /// <summary>
        /// Check software update
        /// </summary>
        /// <param name="updateMessage">Update message to display</param>
        /// <returns>True if there is an update</returns>
        public UpdateInfo CheckForUpdate(out string updateMessage)
        {
            LocalizedStrings ls = LocalizedStrings.Instance;

            UpdateInfo updateInfo = HttpProtocolProvider.CheckForUpdates();
            updateMessage = ls.checkUpdate_no;

            if (updateInfo.NeedReboot)
            {
                updateMessage = ls.update_reboot_needed;
            }
            else
            {
                var level = updateInfo.Level;
                switch ((int)level) //enum conversion because of the -1 for Error update condition
                {
                    case -1:
                        updateMessage = ls.checkUpdate_error;
                        break;
                    case 0:
                        updateMessage = ls.checkUpdate_no;
                        break;
                    case 1:
                        updateMessage = ls.checkUpdate_maj;
                        break;
                    case 2:
                        updateMessage = ls.checkUpdate_majCritical;
                        break;
                }
            }
            return updateInfo;
        }

        #region UPDATE

        private bool CriticalUpdateLaunched { get; set; }

        /// <summary>
        /// Launch critical update
        /// </summary>
        /// <param name="method">update method to use</param>
        /// <returns>true if update was successful</returns>
        public bool InstallUpdate(SoftwareInstallMethod method)
        {
            if (CriticalUpdateLaunched)
            {
                _logger.Warn("Critical update already launched");
                return false;
            }
            CriticalUpdateLaunched = true;
            using (var container = new UnityContainer())
            {
                try
                {
                    ProgressHandler handler = null;
                    handler = Message.RaiseUpdateProgress;
                    IProgressEvent progress = new ProgressEventHelper(Message, OperationType.None, handler);
                    container.AddNewExtension<BuildTracking>()
                             .AddNewExtension<LogCreation<NLog.ILogger, NLogFactory>>();
                    container.RegisterInstance(_logger)
                        .RegisterInstance(PreferencesManager)
                        .RegisterInstance(HttpProtocolProvider)
                        .RegisterInstance(PlatformFactory)
                        .RegisterInstance(progress);
                    CriticalUpdateLaunched = container.Resolve<UpdateManager>().DoInstall(Message, OoConstants.UpdateTimeout, method, null);

                    return CriticalUpdateLaunched;
                }
                catch (Exception exce)
                {
                    _logger.Error(exce, "Critical update Error");
                    CriticalUpdateLaunched = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Launch update for GarraLia software
        /// </summary>
        /// <param name="method">update method to use</param>
        /// <returns>A boolean to know if the software is updated (to decide if a reboot is needed).
        /// If false may be:
        /// 1. no update found
        /// 2. an error while executing update
        /// </returns>
        public bool UpdateSoftware(SoftwareInstallMethod method)
        {
            return InstallUpdate(method);
        }

        #endregion UPDATE

        #region Offline Restore
        /// <summary>
        /// Ends the offline restore.
        /// </summary>
        /// <param name="offlineRestoSaveSetList">The offline resto save set list.</param>
        /// <param name="driveLetter">The restore offline drive letter.</param>
        public void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter)
        {
            try
            {
                HttpProtocolProvider.EndOfflineRestore(_container.Resolve<BackupOfflineHelper>().GetRestoreDemandId(driveLetter));
                _cacheConfig.EndOfflineRestore(offlineRestoSaveSetList);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Cannot activate saveset");
            }
        }

        public IList<long> GetRestoreOfflineSaveSets(string driveLetter)
        {
            var savesets = GetSaveSets(true);
            var directories = Directory.GetDirectories(_container.Resolve<BackupOfflineHelper>().GetRestoreOfflineDirectory(driveLetter)).Select(Path.GetFileName);
            long test = 0;
            var saveSetIds = directories.Where(dir => long.TryParse(dir, out test)).Select(dir => test).ToList();
            return savesets.Where(saveSetElement => saveSetIds.Contains(saveSetElement.Id)).Select(saveSetElement => saveSetElement.Id).ToList();
        }

        /// <summary>
        /// Get Offline drive restore path
        /// </summary>
        public string GetRestoreOfflineDirectory(string driveLetter)
        {
            return _container.Resolve<BackupOfflineHelper>().GetRestoreOfflineDirectory(driveLetter);
        }

        /// <summary>
        /// Get if the offline restore drive is connected
        /// </summary>
        public bool IsBackupOfflineDriveConnected
        {
            get
            {
                var helper = _container.Resolve<BackupOfflineHelper>();
                return helper.IsBackupOfflineDriveConnected;
            }
        }
        #endregion Offline Restore


        /// <summary>
        /// Starts/stops the backup status timer.
        /// </summary>
        /// <param name="value">true: starts backup status timer, false: stops backup status timer</param>
        public void InitBackupStatusTimer(bool value = true)
        {
            _saveSetManager.InitBackupStatusTimer(value);
        }

        /// <summary>
        /// Refreshes the save sets
        /// </summary>
        public void RefreshSaveSets()
        {
            _cacheConfig.RefreshSaveSets(HttpProtocolProvider);
        }

        /// <summary>
        /// Refreshes the save sets
        /// </summary>
        public bool RefreshSaveSetStatus()
        {
            var result = false; // Assume no saveset is updated
            var localSaveSets = _saveSetManager.GetSaveSets();
            var savesetElementss = HttpProtocolProvider.GetSaveSets(true);
            foreach (SaveSetElement savesetElement in savesetElementss)
            {
                result |= _cacheConfig.SetSaveSetStatus(savesetElement.Id, savesetElement.Status);
                if (localSaveSets.ContainsKey(savesetElement.Id))
                {
                    localSaveSets[savesetElement.Id].Status = savesetElement.Status;
                }
            }

            return result;
        }

        public void UpdateSaveSetStatus(long saveSetId, SaveSetStatus saveSetStatus)
        {
            var localSaveSets = _saveSetManager.GetSaveSets();
            _cacheConfig.SetSaveSetStatus(saveSetId, saveSetStatus);
            if (localSaveSets.ContainsKey(saveSetId))
            {
                localSaveSets[saveSetId].Status = saveSetStatus;
            }
        }

        public void InitNtfsUsnInfos(long saveSetId)
        {
            _cacheConfig.InitNtfsUsnInfos(saveSetId);
        }

        public void AddSaveset(SaveSetElement savesetElement)
        {
            _cacheConfig.AddSaveset(savesetElement);
        }

        public void ResetNtfsUsnInfo(long saveSetId, SnapshotElement snapshot)
        {
            _cacheConfig.ResetNtfsUsnInfo(saveSetId, snapshot);
        }

        /// <summary>Save the vmware vm device info.</summary>
        public void SaveVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef,
                            List<VMwareDiskInfo> vMwareDiskInfos)
        {
            _cacheConfig.SaveVMwareCbtInfos(saveSetId, taskId, machineMoRef, vMwareDiskInfos);
        }

        /// <summary>Gets the VMware machine disk info.</summary>
        public List<VMwareDiskInfo> GetVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef)
        {
            return _cacheConfig.GetVMwareCbtInfos(saveSetId, taskId, machineMoRef);
        }

    }        
}
