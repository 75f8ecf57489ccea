/*
 * Lets a remote caller configure and drive the service: an object marshaled by reference whose
 * members mostly forward, one call each, to collaborators that Unity injects into the [Dependency]
 * properties or that are resolved from Container at call time. The injected properties must be set
 * before any member runs; only AddEvent, AddUserAction and AddUserCommand check Service for null,
 * and the rest dereference their collaborator directly. The SetPreferences methods first write
 * values through PreferencesManager setters and then call one of its save methods, so the save
 * sees every value just set. Edits to the file-group list go through a private lock, and list
 * getters return arrays or lists built at the moment of the call.
 */
namespace GarraLia.RemotingServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;

    using NLog;

    using GarraLia.RemotingSharedLib.Business;
    using GarraLia.RemotingSharedLib.Business.CustomApplications;
    using GarraLia.RemotingSharedLib.Business.Preferences;
    using GarraLia.RemotingSharedLib.Business.UserContent;
    using GarraLia.RemotingSharedLib.Exceptions;
    using GarraLia.RemotingSharedLib.Impersonation;
    using GarraLia.RemotingSharedLib.Remoting;

    using Unity;
    using GarraLia.ServiceCommon;
    using GarraLia.ServiceCommon.Business;
    using GarraLia.ServiceCommon.Business.Preferences;
    using GarraLia.ServiceCommon.Protocols;
    using GarraLia.ServiceCommon.Services;
    using GarraLia.RemotingSharedLib;
    using GarraLia.Business;
    using GarraLia.Business.Logs;
    using GarraLia.ServiceCommon.SystemIO;
    using GarraLia.ServiceCommon.Utils;
    using GarraLia.Utils.Extensions.Core;    

    /// <summary>
    /// Implements IRemotingConfig by delegation. As a MarshalByRefObject it stays in the server
    /// process and remote clients work through a proxy, so every property read and method call
    /// below is a round trip into this process.
    /// </summary>
    public class RemotingConfig : MarshalByRefObject, IRemotingConfig
    {
        /// <summary>
        /// Logger for the class, written to only by CheckComputer and GetBackupOfflineDemandeId
        /// when they swallow an exception.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used both as an injected dependency and as a service locator: several members resolve
        /// helpers from it on each call rather than holding them in fields.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IService Service { get; set; }

        [Dependency]
        public IServiceConfig ServiceConfig { get; set; }

        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }

        [Dependency]
        public IHttpProtocolProvider HttpProtocolProvider { get; set; }

        [Dependency]
        public IServicePlatformFactory PlatformFactory { get; set; }

        /// <summary>
        /// Guards the read-modify-write pairs on PreferencesManager.FileGroups in
        /// AddOrUpdateFileGroup and RemoveFileGroup, so two remote calls cannot interleave their
        /// remove and add steps; GetFileGroups does not take it.
        /// </summary>
        private readonly object _fileGroupLock = new object();

        /// <summary>
        /// Returning null gives the object an infinite remoting lease, so the server never
        /// disconnects it for being idle and a client proxy stays valid for the life of the
        /// process.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Implementation of IRemotingConfig
        /// <summary>
        /// Resolved from the container on every read; whether callers see the same RemotingUserInfo
        /// each time depends on how that type is registered.
        /// </summary>
        public GarraLia.RemotingSharedLib.Business.UserContent.IUserInfo UserInfo
        {
            get
            { return Container.Resolve<RemotingUserInfo>(); }
        }

        public string ProductName
        {
            get { return ServiceConfig.ProductName; }
            set { ServiceConfig.ProductName = value; }
        }

        public RemotingSharedLib.Business.Preferences.IRemotingServerApplicationPref Server
        {
            get { return PreferencesManager.ServerPref; }
        }

        public RemotingSharedLib.Business.Preferences.IRemotingLocalApplicationPref Local
        {
            get { return PreferencesManager.LocalPref; }
        }

        /// <summary>
        /// With Service unset the null-conditional drops the event without error; the second
        /// argument is always true from this entry point.
        /// </summary>
        public void AddEvent(ApplicationEvent appEvent)
        {
            Service?.AddEvent(appEvent, true);
        }

        /// <summary>
        /// Replace-by-Id: every group with a matching Id is removed, then the new one is appended.
        /// Example: Ids [1, 2, 1] plus a group with Id 1 gives [2, new], so exactly one entry has
        /// that Id afterwards and it moves to the end of the list.
        /// </summary>
        public void AddOrUpdateFileGroup(RemotingSharedLib.Business.Preferences.FileGroup group)
        {
            lock (_fileGroupLock)
            {
                PreferencesManager.FileGroups.RemoveAll(g => g.Id == group.Id);
                PreferencesManager.FileGroups.Add(group);
            }
        }

        /// <summary>
        /// Matches on Id only, so a different instance carrying the same Id still removes the
        /// stored group; an Id not in the list leaves it unchanged.
        /// </summary>
        public void RemoveFileGroup(RemotingSharedLib.Business.Preferences.FileGroup group)
        {
            lock (_fileGroupLock)
            {
                PreferencesManager.FileGroups.RemoveAll(g => g.Id == group.Id);
            }
        }

        /// <summary>
        /// Adding and updating share one call because SetCredentials is handed the whole
        /// credential; these impersonation edits do not take the file-group lock.
        /// </summary>
        public void AddOrUpdateKnownIdentity(ImpersonationCredentials cred)
        {
            PreferencesManager.ImpersonationConfig.SetCredentials(cred);
        }

        public void AddOrUpdatePathIdentity(PathCredentials pathCredentials)
        {
            PreferencesManager.ImpersonationConfig.SetCredentialsForPath(pathCredentials);
        }

        public void AddUserAction(string xmlAction)
        {
            Service?.AddUserAction(xmlAction);
        }

        public void AddUserCommand(UserCommand command)
        {
            Service?.AddUserCommand(command);
        }

        /// <summary>
        /// Returns whatever ServiceConfig.Authenticate yields; none of the three parameters is
        /// passed on.
        /// </summary>
        public bool Authenticate(string userName, string password, string language)
        {
            return ServiceConfig.Authenticate();
        }

        public bool AuthenticateSilently()
        {
            return ServiceConfig.AuthenticateSilently();
        }

        public void CancelAuthentication()
        {
            ServiceConfig.CancelAuthentication();
        }

        public void ResetPassword()
        {
            HttpProtocolProvider.ResetPassword();
        }

        /// <summary>
        /// Hands the proxy password to ServiceConfig as received, whereas SetPreferencesProxy
        /// encrypts it before storing.
        /// </summary>
        public bool ChangeProxySettings(bool useProxy, string proxyHostName, int proxyTcpPort, string proxyUserName, string proxyPassword, string proxyDomain)
        {
            return ServiceConfig.ChangeProxySettings(useProxy, proxyHostName, proxyTcpPort, proxyUserName, proxyPassword, proxyDomain);
        }

        /// <summary>
        /// Only CommunicationLostException is caught, logged as a warning and turned into a null
        /// result; any other exception from the provider reaches the remote caller.
        /// </summary>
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

        /// <summary>
        /// Path-specific overload whose result is nullable, unlike the credentials-only overload
        /// below; both resolve IImpersonation afresh on each call.
        /// </summary>
        public bool? CheckCredentials(string path, ImpersonationCredentials credentials)
        {
            return Container.Resolve<IImpersonation>().CheckCredentials(path, credentials);
        }

        public bool CheckCredentials(ImpersonationCredentials credentials)
        {
            return Container.Resolve<IImpersonation>().CheckCredentials(credentials);
        }
        
        public RemotingSharedLib.Business.Communication.UpdateInfo CheckForUpdate(out string updateMessage)
        {
            return ServiceConfig.CheckForUpdate(out updateMessage);
        }

        public bool CheckPassPhraseSignature(string passPhrase)
        {
            return ServiceConfig.CheckPassPhraseSignature(passPhrase);
        }

        public bool CheckUserProfilePassword(RemotingSharedLib.Business.UserProfile profile, string email, string password)
        {
            return HttpProtocolProvider.CheckUserProfilePassword(profile, email, password);
        }

        public ComputerElement CreateComputer(string computerName, string computerAddress)
        {
            return ServiceConfig.CreateComputer(computerName, computerAddress);
        }

        public void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType)
        {
            ServiceConfig.CreateSaveSetForComputer(saveSetName, isBackupOffline, storagetype, storagepath, saveSetType);
        }

        /// <summary>
        /// Encrypt and Decrypt both resolve PasswordManager per call, so they use whatever pass
        /// phrase state that type holds when resolved.
        /// </summary>
        public string DecryptPasswordByPassPhrase(string text)
        {
            return Container.Resolve<PasswordManager>().Decrypt(text);
        }

        public void DeleteComputer(string computerId)
        {
            HttpProtocolProvider.DeleteComputer(computerId);
        }

        public void DeleteSaveSet(long saveSetId, string saveSetName)
        {
            ServiceConfig.DeleteSaveSet(saveSetId, saveSetName);
        }

        public void DownloadConfigurationReport(string htmlfile)
        {
            HttpProtocolProvider.DownloadConfigurationReport(htmlfile);
        }

        public string EncryptPasswordByPassPhrase(string text)
        {
            return Container.Resolve<PasswordManager>().Encrypt(text);
        }

        public void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter)
        {
            ServiceConfig.EndOfflineRestore(offlineRestoSaveSetList, driveLetter);
        }

        public void ExportConfiguration(string filePath, IList<SaveSetElement> saveSets, bool setConfig, string encryptionKey)
        {
            PreferencesManager.ExportConfiguration(filePath, saveSets, setConfig, encryptionKey);
        }

        public void ForceCSPolling()
        {
            Service.ForceCSPolling();
        }

        /// <summary>
        /// A positive Id is stored in BackupOfflineHelper and returned; zero or a negative value is
        /// neither stored nor returned, and any exception is logged. Example: the server answers
        /// -5, so the helper is untouched and the method returns 0, the same result as a failure.
        /// </summary>
        public long GetBackupOfflineDemandeId()
        {
            try
            {
                long demandeId = HttpProtocolProvider.GetBackupOfflineDemandeId();

                if (demandeId > 0) {
                    Container.Resolve<BackupOfflineHelper>().SetBackupDemandId(demandeId);
                    return demandeId;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot get backup offline demand Id");
            }

            return 0;
        }

        public CustomApplication GetCustomApplication(string path)
        {
            return PreferencesManager.GetCustomApplication(path);
        }

        /// <summary>
        /// ToList builds a new list, so the caller's changes do not reach the preferences;
        /// SetCustomApplications is the way to write them back.
        /// </summary>
        public List<CustomApplication> GetCustomApplications()
        {
            return PreferencesManager.GetCustomApplications().ToList();
        }

        public IList<ApplicationEvent> GetEvents(DateTime fromDate)
        {
            // Passes null as the second filter argument, so only fromDate narrows the events.
            return Service.GetEvents(fromDate, null);
        }

        /// <summary>
        /// ToArray copies the list at call time, so the caller gets a snapshot that later
        /// AddOrUpdateFileGroup or RemoveFileGroup calls do not change.
        /// </summary>
        public IEnumerable<RemotingSharedLib.Business.Preferences.FileGroup> GetFileGroups()
        {
            return PreferencesManager.FileGroups.ToArray();
        }

        public IEnumerable<ImpersonationCredentials> GetKnownIdentities()
        {
            return PreferencesManager.ImpersonationConfig.Credentials.ToArray();
        }

        public IList<ComputerElement> GetListComputers()
        {
            return ServiceConfig.GetListComputers();
        }

        /// <summary>
        /// Resolves IServicePlatformFactory from the container instead of using the injected
        /// PlatformFactory property.
        /// </summary>
        public string GetMotherBoardSerial()
        {
            return Container.Resolve<IServicePlatformFactory>().OSHelper.SerialNumberV6;
        }

        public IEnumerable<PathCredentials> GetPathIdentities()
        {
            return PreferencesManager.ImpersonationConfig.Paths.ToArray();
        }

        public IList<long> GetRestoreOfflineSaveSets(string driveLetter)
        {
            return ServiceConfig.GetRestoreOfflineSaveSets(driveLetter);
        }

        public string GetRestoreOfflineDirectory(string driveLetter)
        {
            return Container.Resolve<BackupOfflineHelper>().GetRestoreOfflineDirectory(driveLetter);
        }

        /// <summary>
        /// Read through the helper on every access rather than cached, so each read reflects the
        /// drive state at that moment.
        /// </summary>
        public bool IsBackupOfflineDriveConnected
        {
            get
            {
                return Container.Resolve<BackupOfflineHelper>().IsBackupOfflineDriveConnected;
            }
        }

        public IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets)
        {
            return ServiceConfig.GetSaveSets(onlyActiveSaveSets);
        }

        public IList<SaveSetElement> GetSaveSetsForComputer(string computerId)
        {
            return HttpProtocolProvider.GetSaveSetsForComputer(computerId);
        }

        public RemotingSharedLib.SoftwareConfig GetSoftwareConfiguration()
        {
            return Container.Resolve<RemotingSharedLib.SoftwareConfig>();
        }

        public RemotingSharedLib.Business.SynchronizationState GetSynchronizationState(long saveSetId)
        {
            return ServiceConfig.GetSynchronizationState(saveSetId);
        }

        /// <summary>
        /// No ToArray or ToList is applied here, unlike GetFileGroups; the caller gets the object
        /// the PreferencesManager property returns.
        /// </summary>
        public List<string> GetSystematicExtensions()
        {
            return PreferencesManager.SystematicExtensions;
        }

        /// <summary>
        /// The using block disposes the caller's stream once the import returns or throws, so the
        /// stream cannot be read again after this call.
        /// </summary>
        public IImportConfigResult ImportConfiguration(Stream stream, string encryptionKey)
        {
            using (stream)
            {
                return PreferencesManager.ImportConfiguration(stream, encryptionKey);
            }
        }

        /// <summary>
        /// Also disposes the stream, so a caller that needs the signature and then the import must
        /// supply a fresh stream to ImportConfiguration.
        /// </summary>
        public string GetEncryptionKeySignatureForImportConfig(Stream stream)
        {
            using (stream)
            {
                return PreferencesManager.GetEncryptionKeySignatureForImportConfig(stream);
            }
        }

        /// <summary>
        /// Called with no argument this passes true to the save-set manager.
        /// </summary>
        public void InitBackupStatusTimer(bool value = true)
        {
            Container.Resolve<IServiceSaveSetManager>().InitBackupStatusTimer(value);
        }

        public void InitNtfsUsnInfos(long saveSetId)
        {
            ServiceConfig.InitNtfsUsnInfos(saveSetId);
        }

        public void RefreshSaveSets()
        {
            ServiceConfig.RefreshSaveSets();
        }

        public bool RefreshSaveSetStatus()
        {
            return ServiceConfig.RefreshSaveSetStatus();
        }

        public void RemoveKnownIdentity(ImpersonationCredentials cred)
        {
            PreferencesManager.ImpersonationConfig.RemoveCredentials(cred);
        }

        public void RemovePathIdentity(PathCredentials pathCredentials)
        {
            PreferencesManager.ImpersonationConfig.RemoveCredentialsForPath(pathCredentials);
        }

        /// <summary>
        /// Deleting the ConfigurationPath value from the platform configuration store is the whole
        /// reset; no preference is saved here.
        /// </summary>
        public void ResetAutoImport()
        {
            PlatformFactory.Configuration.DeleteValue("ConfigurationPath");
        }

        public void ResetEncryptionPassword()
        {
            ServiceConfig.ResetEncryptionPassword();
        }

        public void ResetUserProfilePassword(RemotingSharedLib.Business.UserProfile profile)
        {
            HttpProtocolProvider.ResetUserProfilePassword(profile);
        }

        /// <summary>
        /// Same save call, with the same true argument, that the agent, alert, disconnected,
        /// execution and performance setters below end with.
        /// </summary>
        public bool SaveConfiguration()
        {
            return PreferencesManager.SaveConfiguration(true);
        }

        public void SendUserLog()
        {
            Container.Resolve<UserActionLogHelper>().SendUserActionsLog();
        }

        public void SetCustomApplications(List<CustomApplication> customApplications)
        {
            PreferencesManager.SetCustomApplications(customApplications);
        }

        public void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false, string encryptionKey = null)
        {
            ServiceConfig.SetImportedConfiguration(selected, setConfig, scheduleNow, encryptionKey);
        }

        /// <summary>
        /// Both values are set before the single save, so they are persisted together.
        /// </summary>
        public void SetPreferencesAgent(int maxConnectionRetry, bool remoteBrowsingAllowed)
        {
            PreferencesManager.SetLocalPrefMaxConnectionRetry(maxConnectionRetry);
            PreferencesManager.SetConfPrefRemoteBrowsingAllowed(remoteBrowsingAllowed);
            PreferencesManager.SaveConfiguration(true);
        }

        public void SetPreferencesAlert(string emailAddress, bool dontSendReport, bool sendReportAfterEachBackup,
            bool sendReportOnlyWhenErrorOnBackup, bool isRetentionAlert, double retentionAlertPercentage,
            bool isEmptySelectionAlert, bool isStorageGainAlert, double storageGainAlertPercentage,
            bool isAutomaticAnalysisAlert, long automaticAnalysisInterval, bool isCorruptedDiskAlert, bool isRansomwareAlert)
        {
            PreferencesManager.SetConfPrefAlertPreferences(emailAddress, dontSendReport, sendReportAfterEachBackup,
                sendReportOnlyWhenErrorOnBackup, isRetentionAlert, retentionAlertPercentage,
                isEmptySelectionAlert, isStorageGainAlert, storageGainAlertPercentage,
                isAutomaticAnalysisAlert, automaticAnalysisInterval, isCorruptedDiskAlert, isRansomwareAlert);

            PreferencesManager.SaveConfiguration(true);
        }

        /// <summary>
        /// Local-preference setters such as this one are followed by
        /// SaveLocalApplicationPreferences instead of SaveConfiguration.
        /// </summary>
        public void SetPreferencesConfigured(bool isConfigured)
        {
            PreferencesManager.SetLocalPrefIsConfigured(isConfigured);
            PreferencesManager.SaveLocalApplicationPreferences();
        }

        /// <summary>
        /// Writes a local preference but, unlike the other local setters, ends with
        /// SaveConfiguration(false).
        /// </summary>
        public void SetPreferencesDiagnosticFirstRun(bool isDiagnosticFirstRun)
        {
            PreferencesManager.SetLocalPrefIsDiagnosticFirstRun(isDiagnosticFirstRun);
            PreferencesManager.SaveConfiguration(false);
        }

        public void SetPreferencesDisconnectedConfiguration(string disconnectedStorageRoot, bool autoSynchronise, int disconnectedQuota)
        {
            PreferencesManager.SetConfPrefDisconnectedConfiguration(disconnectedStorageRoot, autoSynchronise, disconnectedQuota);
            PreferencesManager.SaveConfiguration(true);
        }

        /// <summary>
        /// The display-message flags held in the configuration preferences are each followed by
        /// SaveConfiguration(false) rather than true.
        /// </summary>
        public void SetPreferencesDontDisplayBackupMessage(bool dontDisplayBackupMessage)
        {
            PreferencesManager.SetConfPrefDontDisplayBackupMessage(dontDisplayBackupMessage);
            PreferencesManager.SaveConfiguration(false);
        }

        public void SetPreferencesDontDisplayNetworkConnectedMessage(bool dontDisplayNetworkConnectedMessage)
        {
            PreferencesManager.SetConfPrefDontDisplayNetworkConnectedMessage(dontDisplayNetworkConnectedMessage);
            PreferencesManager.SaveConfiguration(false);
        }

        public void SetPreferencesDontDisplayRestoreMessage(bool dontDisplayRestoreMessage)
        {
            PreferencesManager.SetConfPrefDontDisplayRestoreMessage(dontDisplayRestoreMessage);
            PreferencesManager.SaveConfiguration(false);
        }

        /// <summary>
        /// This display flag is a local preference, so it is saved with
        /// SaveLocalApplicationPreferences, unlike the other Dont-Display setters.
        /// </summary>
        public void SetPreferencesDontDisplayRestrictedAccessMessage(bool dontDisplayRestrictedAccessMessage)
        {
            PreferencesManager.SetLocalPrefDontDisplayRestrictedAccessMessage(dontDisplayRestrictedAccessMessage);
            PreferencesManager.SaveLocalApplicationPreferences();
        }

        /// <summary>
        /// showSplashScreen goes to two places: it is written to the local preferences and saved
        /// first, then passed again as the last argument of the configuration setter before
        /// SaveConfiguration(true). Note that it sits at the end of that argument list, not in its
        /// position here.
        /// </summary>
        public void SetPreferencesExecutionOptions(bool isStandByTime, TimeSpan standByStartTime,
            TimeSpan standByFinishTime, bool canStartBackupWhileOnBattery, bool shutdownComputerPostTasks,
            TimeSpan startTime, bool showSplashScreen,
            bool startMinimized, bool executeBackupInForeground, string tempFolder,
            bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup)
        {
            PreferencesManager.SetLocalPrefShowSplashScreen(showSplashScreen);
            PreferencesManager.SaveLocalApplicationPreferences();
            PreferencesManager.SetConfPrefExecutionOptions(isStandByTime, standByStartTime, standByFinishTime,
                canStartBackupWhileOnBattery, shutdownComputerPostTasks, startTime,
                startMinimized, executeBackupInForeground, tempFolder,
                sendReportAfterEachBackup, sendReportOnlyWhenErrorOnBackup, showSplashScreen);

            PreferencesManager.SaveConfiguration(true);
        }

        public void SetPreferencesLastUpdateDate(long lastUpdateDate)
        {
            PreferencesManager.SetLocalPrefLastUpdateCheckDate(lastUpdateDate);
            PreferencesManager.SaveLocalApplicationPreferences();
        }

        public void SetPreferencesPerformanceConfiguration(bool isCustomBandwidthUsage, double transferSpeed, bool useAlwaysOptionalTransferSpeed, TimeSpan optionalTransferSpeedStartTime, TimeSpan optionalTransferSpeedEndTime)
        {
            PreferencesManager.SetConfPrefPerformanceConfiguration(isCustomBandwidthUsage, transferSpeed, useAlwaysOptionalTransferSpeed, optionalTransferSpeedStartTime, optionalTransferSpeedEndTime);
            PreferencesManager.SaveConfiguration(true);
        }

        /// <summary>
        /// When IsNullOrEmpty reports the password as null or empty it is stored as given; any
        /// other value is stored only after PlatformFactory.Crypto.LocalEncrypt, and
        /// CryptoLocalDecrypt reverses that step. This method itself calls no save method.
        /// </summary>
        public void SetPreferencesProxy(bool useProxy, string proxyHostName, int proxyTCPPort,
            string proxyUserName, string proxyPassword, string proxyDomain)
        {
            PreferencesManager.SetLocalPrefProxy(useProxy, proxyHostName, proxyTCPPort, proxyUserName,
                proxyPassword.IsNullOrEmpty() ? proxyPassword : PlatformFactory.Crypto.LocalEncrypt(proxyPassword), proxyDomain);
        }

        public void SetPreferencesUserName(string name)
        {
            PreferencesManager.SetLocalPrefUserName(name);
            PreferencesManager.SaveLocalApplicationPreferences();
        }

        /// <summary>
        /// Assigns the caller's list to the preferences property without a copy or a save call
        /// here.
        /// </summary>
        public void SetSystematicExtensions(List<string> systematicExtensions)
        {
            PreferencesManager.SystematicExtensions = systematicExtensions;
        }

        public string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase)
        {
            return ServiceConfig.SetUserEncryptionInfo(encryptionMode, passPhrase);
        }

        public void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore)
        {
            ServiceConfig.SetUserProfileAccess(isRestricted, email, password, authorizeBackup, authorizeRestore);
        }

        public void SetUserReportInfo(RemotingSharedLib.Business.UserContent.ReportAlert userReportConfig)
        {
            ServiceConfig.SetUserReportInfo(userReportConfig);
        }

        public bool SynchronizeConfiguration()
        {
            return PreferencesManager.SynchronizeConfiguration();
        }

        /// <summary>
        /// Calls PingServer with true and returns nothing, so a failed ping reaches the caller only
        /// as an exception.
        /// </summary>
        public void TestConnection()
        {
            HttpProtocolProvider.PingServer(true);
        }

        public void TestCustomApplication(CustomApplication customApplication)
        {
            Container.Resolve<ICustomApplications>().TestCustomApplication(customApplication);
        }

        public void UpdateComputer(string computerId, string computerName, string computerAddress, bool local)
        {
            ServiceConfig.UpdateComputer(computerId, computerName, computerAddress, local);
        }

        public bool UpdateSoftware(SoftwareInstallMethod method)
        {
            return ServiceConfig.UpdateSoftware(method);
        }

        public void SetPreferencesOAuthToken(RemotingSharedLib.OAuth.OAuthTokenCredentials credentials)
        {
            ServiceConfig.SetPreferencesOAuthToken(credentials);
        }

        /// <summary>
        /// Generic pass-through to the platform configuration store; defaultValue comes back
        /// according to that store's rules when the key is absent.
        /// </summary>
        public T GetLocalConfigurationKeyValue<T>(string keyName, T defaultValue)
        {
            return PlatformFactory.Configuration.GetKeyValue<T>(keyName, defaultValue);
        }

        public string CryptoLocalDecrypt(string cipherText)
        {
            return PlatformFactory.Crypto.LocalDecrypt(cipherText);
        }

        /// <summary>
        /// Both out values come straight from ServiceConfig; the state string is the same kind of
        /// value GetOAuthTokenFromRedirect takes together with the redirect URI.
        /// </summary>
        public void GetOAuthLoginUrl(out Uri startUri, out string state)
        {
            ServiceConfig.GetOAuthLoginUrl(out startUri, out state);
        }

        public RemotingSharedLib.OAuth.OAuthTokenCredentials GetOAuthTokenFromRedirect(Uri redirectUri, string state)
        {
            return ServiceConfig.GetOAuthTokenFromRedirect(redirectUri, state);
        }

        #endregion
    }
}
