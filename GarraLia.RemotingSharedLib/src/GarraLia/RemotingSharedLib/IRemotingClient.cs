/*
 * Defines what a user interface calls on the backup client: savesets, preferences, authentication,
 * scheduling, search, computers, identities, custom applications, updates, offline backup and
 * OAuth. It inherits IMessage's Raise methods and IRemotingProxy's Connect and Disconnect, and it
 * adds events for callers to subscribe to, so one object both raises and exposes notifications.
 * Most members are plain synchronous calls; three return Tasks that can be awaited.
 */
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using System.IO;
using System.Threading.Tasks;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.RemotingSharedLib
{
    public interface IRemotingClient : IMessage, IRemotingProxy
    {
        IRemotingSaveSetManager SaveSetServerManager { get; }
        /// <summary>
        /// Looks a saveset up by numeric ID; FindSaveSet looks one up by name.
        /// </summary>
        IRemotingSaveSet GetRemotingSaveSet(long saveSetID);

        /// <summary>
        /// List all saveset but not the console saveset
        /// </summary>
        IList<IRemotingSaveSet> SaveSets { get; }

        ISaveSetPreferences DefaultSaveSetPreferences { get; }
        IRemotingLocalApplicationPref LocalApplicationPref { get; }
        IRemotingServerApplicationPref ServerApplicationPref { get; }
        /// <summary>
        /// StartupLaunch is read-write, unlike the get-only preference properties above it.
        /// </summary>
        bool StartupLaunch { get; set; }

        void RaiseOnRestartNeeded();
        void RaiseOnAuthenticationException();
        void LoadExistingSaveSets();
        void InitRemotingClient();

        void CancelAuthentication();

        /// <summary>
        /// These first events use delegates that take only the args and no sender, unlike the
        /// EventHandler events from onRestartNeeded onward.
        /// </summary>
        event ProgressScanHandler onUISelectionFilesSizeScanProgress;
        event ProgressTransferHandler onUIBackupProgress;
        event ProgressTransferHandler onUIRestoreProgress;
        event ProgressTransferHandler onUISyncProgress;
        event ProgressHandler onUIUpdateProgress;
        event MessageEventHandler onUIMessageEvent;
        /// <summary>
        /// The end events reuse ProgressTransferHandler, so an end handler receives the same
        /// ProgressTransferArgs type as a progress handler.
        /// </summary>
        event ProgressTransferHandler onUIBackupEnded;
        event ProgressTransferHandler onUIRestoreEnded;
        event ProgressTransferHandler onUISyncEnded;
        event EventHandler onRestartNeeded;
        event EventHandler onAuthenticationException;
        event EventHandler<NetworkShareCredentialsNeededEventArgs> onNetworkShareCredentialsNeeded;
        event EventHandler<SearchResultEventArgs> onSearchResult;
        event EventHandler<SearchCompleteEventArgs> onSearchComplete;
        event EventHandler<FileChangedEventArgs> onFileChanged;
        event EventHandler<UserValidationNeededEventArgs> onUserValidationNeeded;
        event EventHandler<SimpleProgressEventArgs> onReportDownload;
        event EventHandler<EventArgs> OnEventAdded;
        event EventHandler<SelectionAnalysisCompleteEventArgs> onSelectionAnalysisComplete;
        event EventHandler<SynchronisationEventArgs> onSynchronisation;
        event EventHandler<CSUpdatedEventArgs> onCSUpdated;
        event EventHandler<CSSynchroConnectedArgs> onCSSynchroConnected;
        event EventHandler onDisconnected;

        /// <summary>
        /// Search returns nothing itself; the contract's search events carry SearchResultEventArgs
        /// and SearchCompleteEventArgs, and the second overload adds a saveset ID.
        /// </summary>
        void Search(string searchText);
        void Search(string searchText, int savesetId);
        void CancelSearch();
        void RaiseSearchResult(SearchResultEventArgs e);
        void RaiseSearchComplete(SearchCompleteEventArgs e);
        void RaiseReportDownload(SimpleProgressEventArgs e);
        bool CheckActiveOrPendingTransfer();
        void StandByScheduler();
        void StartScheduler();
        void PauseAll();
        void ResumeAll();
        void RaiseSelectionAnalysisComplete(SelectionAnalysisCompleteEventArgs e);
        void RaiseSynchronisation(SynchronisationEventArgs e);

        Task<DiskUsageInfo> GetDiskUsageAsync(string path);
        /// <summary>
        /// The import needs both the stream and a key, while the signature call reads only the
        /// stream.
        /// </summary>
        Task<IImportConfigResult> ImportConfigurationAsync(Stream stream, string encryptionKey);
        Task<string> GetEncryptionKeySignatureForImportConfigAsync(Stream stream);

        IRemotingSaveSet FindSaveSet(string saveSetName);
        IRemotingSaveSet CreateDummyRemotingSaveSet();
        void RenameSaveSet(long saveSetId, string newName);

        /// <summary>
        /// IsServerPaused has only a getter; pausing and continuing go through PauseServer and
        /// ContinueServer.
        /// </summary>
        bool IsServerPaused { get; }
        void PauseServer();
        void ContinueServer();
        void ShutdownNow();
        void RebootNow();
        void ShutdownAbort();
        /// <summary>
        /// Two MTU values are read separately, the preferred one and the connected adapter's, and
        /// only the connected adapter's value has a setter.
        /// </summary>
        int GetPreferredMtu();
        int GetConnectedAdapterMtu();
        void SetConnectedAdapterMtu(int mtu);
        /// <summary>
        /// VolumeInformations is written out in full because Business.IOSystem is not among this
        /// file's using directives.
        /// </summary>
        IEnumerable<GarraLia.RemotingSharedLib.Business.IOSystem.VolumeInformations> GetDisksAndVolumes();
        void SetDriveWatchers();
        DirectoryItem GetFolderInfo(string path);
        bool IsFolderWritable(string path);

        IList<string> VssRestorableGroups { get; }

        bool IsNotRemoteConfigurationMode { get; }
        /// <summary>
        /// Returns success as a bool; AuthenticateSilently takes no credentials at all.
        /// </summary>
        bool Authenticate(string userName, string password, string language);
        bool AuthenticateSilently();
        void ResetPassword();
        IUserInfo UserInfo { get; }
        bool CheckPassPhraseSignature(string passPhrase);
        string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase);
        void SetUserReportInfo(ReportAlert userReportConfig);
        string GetMotherBoardSerial();
        IList<ComputerElement> GetListComputers();
        /// <summary>
        /// local is a separate flag from computerAddress; CreateComputer takes only a name and an
        /// address and returns the new ComputerElement.
        /// </summary>
        void UpdateComputer(string computerId, string computerName, string computerAddress, bool local);
        void DeleteComputer(string computerId);
        ComputerElement CreateComputer(string computerName, string computerAddress);
        /// <summary>
        /// Takes no computer ID, only the saveset's name, offline flag, storage type and path, and
        /// SaveSetType.
        /// </summary>
        void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType);
        /// <summary>
        /// Needs both the ID and the name of the saveset.
        /// </summary>
        void DeleteSaveSet(long saveSetId, string saveSetName);
        void TestConnection();
        /// <summary>
        /// Passing true restricts the list to active savesets.
        /// </summary>
        IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets);
        string ProductName { get; set; }
        IEnumerable<ImpersonationCredentials> GetKnownIdentities();
        IEnumerable<PathCredentials> GetPathIdentities();
        /// <summary>
        /// AddOrUpdate lets one call insert or replace; removal takes the same credential or path
        /// object.
        /// </summary>
        void AddOrUpdateKnownIdentity(ImpersonationCredentials cred);
        void RemoveKnownIdentity(ImpersonationCredentials cred);
        void AddOrUpdatePathIdentity(PathCredentials pathCredentials);
        void RemovePathIdentity(PathCredentials pathCredentials);
        IEnumerable<FileGroup> GetFileGroups();
        void AddOrUpdateFileGroup(FileGroup group);
        void RemoveFileGroup(FileGroup group);
        /// <summary>
        /// Takes the same six parameters as SetPreferencesProxy, but this one returns a bool.
        /// </summary>
        bool ChangeProxySettings(bool useProxy, string proxyHostName, int proxyTcpPort, string proxyUserName, string proxyPassword, string proxyDomain);
        IList<ApplicationEvent> GetEvents(DateTime fromDate);
        void AddEvent(ApplicationEvent appEvent);
        void ResetEncryptionPassword();
        void SendUserLog();
        /// <summary>
        /// The path overload returns bool?, so null is a third answer beside true and false; the
        /// overload without a path always returns a plain bool.
        /// </summary>
        bool? CheckCredentials(string path, ImpersonationCredentials credentials);
        bool CheckCredentials(ImpersonationCredentials credentials);
        void AddUserAction(string xmlAction);
        void AddUserCommand(UserCommand command);
        void ExportConfiguration(string filePath, IList<SaveSetElement> saveSets, bool setConfig, string encryptionKey);
        /// <summary>
        /// Export and import both take the saveset list, setConfig and an encryptionKey; the import
        /// side defaults scheduleNow to false and the key to null.
        /// </summary>
        void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false, string encryptionKey = null);
        void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore);
        bool CheckUserProfilePassword(UserProfile profile, string email, string password);
        void ResetUserProfilePassword(UserProfile profile);
        bool SynchronizeConfiguration();
        bool SaveConfiguration();
        /// <summary>
        /// The returned object ranks itself through UpdateInfo.Level, e.g. Error false, a non-empty
        /// Version and Critical null give Normal, while an empty Version gives None whatever
        /// Critical says; updateMessage comes back separately.
        /// </summary>
        Business.Communication.UpdateInfo CheckForUpdate(out string updateMessage);
        bool UpdateSoftware(SoftwareInstallMethod method);
        bool RefreshSaveSetStatus();
        /// <summary>
        /// Offline restore members take a drive letter, here and in GetRestoreOfflineSaveSets and
        /// GetRestoreOfflineDirectory.
        /// </summary>
        void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter);
        IList<long> GetRestoreOfflineSaveSets(string driveLetter);
        long GetBackupOfflineDemandeId();
        void InitBackupStatusTimer(bool value = true);
        void RefreshSaveSets();
        IList<SaveSetElement> GetSaveSetsForComputer(string computerId);
        SoftwareConfig GetSoftwareConfiguration();
        void InitNtfsUsnInfos(long saveSetId);
        Business.SynchronizationState GetSynchronizationState(long saveSetId);
        void ResetAutoImport();
        List<CustomApplication> GetCustomApplications();
        CustomApplication GetCustomApplication(string path);
        void SetCustomApplications(List<CustomApplication> customApplications);
        void TestCustomApplication(CustomApplication customApplication);
        List<string> GetSystematicExtensions();
        void SetSystematicExtensions(List<string> customApplications);
        string EncryptPasswordByPassPhrase(string text);
        string DecryptPasswordByPassPhrase(string text);
        void DownloadConfigurationReport(string htmlfile);
        void ForceCSPolling();
        /// <summary>
        /// Parameters are positional and mostly bool, so swapping two adjacent flags still
        /// compiles; named arguments at call sites guard against that. retentionAlertPercentage and
        /// storageGainAlertPercentage are double, and automaticAnalysisInterval is long.
        /// </summary>
        void SetPreferencesAlert(string emailAddress, bool dontSendReport, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup, 
            bool isRetentionAlert, double retentionAlertPercentage, bool isEmptySelectionAlert, bool isStorageGainAlert, 
            double storageGainAlertPercentage, bool isAutomaticAnalysisAlert, long automaticAnalysisInterval, bool isCorruptedDiskAlert, bool isRansomwareAlert);
        /// <summary>
        /// sendReportAfterEachBackup and sendReportOnlyWhenErrorOnBackup also appear in
        /// SetPreferencesAlert, so both setters take them.
        /// </summary>
        void SetPreferencesExecutionOptions(bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime,
            bool canStartBackupWhileOnBattery, bool shutdownComputerPostTasks, TimeSpan startTime, bool showSplashScreen, bool startMinimized,
            bool executeBackupInForeground, string tempFolder, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup);
        void SetPreferencesDiagnosticFirstRun(bool isDiagnosticFirstRun);
        void SetPreferencesDisconnectedConfiguration(string disconnectedStorageRoot, bool autoSynchronise, int disconnectedQuota);
        void SetPreferencesAgent(int maxConnectionRetry, bool remoteBrowsingAllowed);
        void SetPreferencesProxy(bool useProxy, string proxyHostName, int proxyTCPPort, string proxyUserName, string proxyPassword, string proxyDomain);
        /// <summary>
        /// The optional transfer speed window is given as two TimeSpans, a start and an end.
        /// </summary>
        void SetPreferencesPerformanceConfiguration(bool isCustomBandwidthUsage, double transferSpeed, bool useAlwaysOptionalTransferSpeed,
            TimeSpan optionalTransferSpeedStartTime, TimeSpan optionalTransferSpeedEndTime);
        void SetPreferencesUserName(string name);
        void SetPreferencesConfigured(bool isConfigured);
        void SetPreferencesDontDisplayRestrictedAccessMessage(bool dontDisplayRestrictedAccessMessage);
        void SetPreferencesDontDisplayRestoreMessage(bool dontDisplayRestoreMessage);
        void SetPreferencesDontDisplayBackupMessage(bool dontDisplayBackupMessage);
        void SetPreferencesLastUpdateDate(long lastUpdateDate);
        void SetPreferencesDontDisplayNetworkConnectedMessage(bool dontDisplayNetworkConnectedMessage);
        /// <summary>
        /// T is inferred from defaultValue, e.g. passing 0 makes T int and passing false makes T
        /// bool, so the literal's type picks the type returned.
        /// </summary>
        T GetLocalConfigurationKeyValue<T>(string keyName, T defaultValue);
        string CryptoLocalDecrypt(string cipherText);

        string GetRestoreOfflineDirectory(string driveLetter);

        /// <summary>
        /// Indicates whether the connection to the backup offline peripheral has been verified
        /// </summary>
        bool IsBackupOfflineDriveConnected { get; }

        /// <summary>
        /// The out state must be kept and passed as the state argument of
        /// GetOAuthTokenFromRedirect; OAuth uses it to match a redirect to its request.
        /// </summary>
        void GetOAuthLoginUrl(out Uri startUri, out string state);
        RemotingSharedLib.OAuth.OAuthTokenCredentials GetOAuthTokenFromRedirect(Uri redirectUri, string state);
        /// <summary>
        /// Takes the same credentials type that GetOAuthTokenFromRedirect returns.
        /// </summary>
        void SetPreferencesOAuthToken(OAuth.OAuthTokenCredentials credentials);
    }
}
