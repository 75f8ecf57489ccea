/*
 * Declares the facade a client uses to drive the remoting service: authentication and OAuth login,
 * computers and save sets, stored credentials, file groups, custom applications, configuration
 * import, export and synchronization, offline restore, events and preference updates. Preferences
 * are read through the Server and Local views. The SetPreferences* methods take new values as
 * arguments whose names match those views' properties.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.OAuth;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarraLia.RemotingSharedLib.Remoting
{
    public interface IRemotingConfig
    {
        IUserInfo UserInfo { get; }

        string ProductName { get; set; }

        /// <summary>
        /// Apart from PollingInterval, this view has no setters; the SetPreferences* methods below
        /// take the matching values as parameters.
        /// </summary>
        IRemotingServerApplicationPref Server { get; }

        IRemotingLocalApplicationPref Local { get; }

        /// <summary>
        /// ImportConfiguration and GetEncryptionKeySignatureForImportConfig both read a
        /// configuration Stream; only the import takes an encryption key.
        /// </summary>
        IImportConfigResult ImportConfiguration(Stream stream, string encryptionKey);

        string GetEncryptionKeySignatureForImportConfig(Stream stream);

        ComputerElement CheckComputer(string serial);

        bool UpdateSoftware(SoftwareInstallMethod method);

        /// <summary>
        /// Authenticate takes explicit credentials and a language, while AuthenticateSilently takes
        /// none; both report success as a bool.
        /// </summary>
        bool Authenticate(string userName, string password, string language);

        bool AuthenticateSilently();

        void CancelAuthentication();

        void ResetPassword();

        bool CheckPassPhraseSignature(string passPhrase);

        string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase);

        void SetUserReportInfo(ReportAlert userReportConfig);

        string GetMotherBoardSerial();

        /// <summary>
        /// GetListComputers, CheckComputer and CreateComputer return ComputerElement values, while
        /// UpdateComputer and DeleteComputer take a computerId string instead.
        /// </summary>
        IList<ComputerElement> GetListComputers();

        void UpdateComputer(string computerId, string computerName, string computerAddress, bool local);

        void DeleteComputer(string computerId);

        ComputerElement CreateComputer(string computerName, string computerAddress);

        void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType);

        void DeleteSaveSet(long saveSetId, string saveSetName);

        void TestConnection();

        IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets);

        IEnumerable<ImpersonationCredentials> GetKnownIdentities();

        IEnumerable<PathCredentials> GetPathIdentities();

        void AddOrUpdateKnownIdentity(ImpersonationCredentials cred);

        void RemoveKnownIdentity(ImpersonationCredentials cred);

        void AddOrUpdatePathIdentity(PathCredentials pathCredentials);

        void RemovePathIdentity(PathCredentials pathCredentials);

        IEnumerable<FileGroup> GetFileGroups();

        void AddOrUpdateFileGroup(FileGroup group);

        void RemoveFileGroup(FileGroup group);

        /// <summary>
        /// Takes the same six proxy parameters as SetPreferencesProxy, but this method returns a
        /// bool.
        /// </summary>
        bool ChangeProxySettings(bool useProxy, string proxyHostName, int proxyTcpPort, string proxyUserName, string proxyPassword, string proxyDomain);

        IList<ApplicationEvent> GetEvents(DateTime fromDate);

        void AddEvent(ApplicationEvent appEvent);

        void ResetEncryptionPassword();

        void SendUserLog();

        /// <summary>
        /// The path variant returns a nullable bool, so callers must handle a third, null outcome;
        /// the credentials-only variant returns a plain bool.
        /// </summary>
        bool? CheckCredentials(string path, ImpersonationCredentials credentials);

        bool CheckCredentials(ImpersonationCredentials credentials);

        void AddUserAction(string xmlAction);

        void AddUserCommand(UserCommand command);

        void ExportConfiguration(string filePath, IList<SaveSetElement> saveSets, bool setConfig, string encryptionKey);

        /// <summary>
        /// scheduleNow defaults to false and encryptionKey to null, so a two-argument call passes
        /// false and null.
        /// </summary>
        void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false, string encryptionKey = null);

        void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore);

        bool CheckUserProfilePassword(UserProfile profile, string email, string password);

        void ResetUserProfilePassword(UserProfile profile);

        bool SynchronizeConfiguration();

        bool SaveConfiguration();

        /// <summary>
        /// Returns UpdateInfo and hands back a message through the out parameter.
        /// </summary>
        UpdateInfo CheckForUpdate(out string updateMessage);

        bool RefreshSaveSetStatus();

        /// <summary>
        /// Takes save set ids in the same IList&lt;long&gt; form that GetRestoreOfflineSaveSets
        /// returns for a drive letter.
        /// </summary>
        void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter);

        IList<long> GetRestoreOfflineSaveSets(string driveLetter);

        string GetRestoreOfflineDirectory(string driveLetter);

        bool IsBackupOfflineDriveConnected { get; }

        long GetBackupOfflineDemandeId();

        /// <summary>
        /// When called with no argument, value is true.
        /// </summary>
        void InitBackupStatusTimer(bool value = true);

        void RefreshSaveSets();

        IList<SaveSetElement> GetSaveSetsForComputer(string computerId);

        SoftwareConfig GetSoftwareConfiguration();

        void InitNtfsUsnInfos(long saveSetId);

        SynchronizationState GetSynchronizationState(long saveSetId);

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
        /// The parameters mirror the report and alert properties of the server preferences.
        /// sendReportAfterEachBackup and sendReportOnlyWhenErrorOnBackup also appear in
        /// SetPreferencesExecutionOptions, so both methods accept those two flags.
        /// </summary>
        void SetPreferencesAlert(string emailAddress, bool dontSendReport, bool sendReportAfterEachBackup,
            bool sendReportOnlyWhenErrorOnBackup, bool isRetentionAlert, double retentionAlertPercentage,
            bool isEmptySelectionAlert, bool isStorageGainAlert, double storageGainAlertPercentage,
            bool isAutomaticAnalysisAlert, long automaticAnalysisInterval, bool isCorruptedDiskAlert, bool isRansomwareAlert);

        /// <summary>
        /// startMinimized corresponds to MinimizeOnLaunch, and executeBackupInForeground to the
        /// property serialized as ExecuteBackupInBackground.
        /// </summary>
        void SetPreferencesExecutionOptions(bool isStandByTime, TimeSpan standByStartTime,
            TimeSpan standByFinishTime,
            bool canStartBackupWhileOnBattery,
            bool shutdownComputerPostTasks, TimeSpan startTime,
            bool showSplashScreen, bool startMinimized, bool executeBackupInForeground, string tempFolder,
            bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup);

        void SetPreferencesDiagnosticFirstRun(bool isDiagnosticFirstRun);

        void SetPreferencesDisconnectedConfiguration(string disconnectedStorageRoot, bool autoSynchronise,
            int disconnectedQuota);

        /// <summary>
        /// remoteBrowsingAllowed matches RemoteBrowsingAllowed; maxConnectionRetry has no
        /// counterpart in IRemotingServerApplicationPref.
        /// </summary>
        void SetPreferencesAgent(int maxConnectionRetry, bool remoteBrowsingAllowed);

        void SetPreferencesProxy(bool useProxy, string proxyHostName, int proxyTCPPort, string proxyUserName,
            string proxyPassword, string proxyDomain);

        /// <summary>
        /// Mirrors the five bandwidth properties; MaxTransferSpeed, which exists only on
        /// IServerApplicationPref, is not among the parameters.
        /// </summary>
        void SetPreferencesPerformanceConfiguration(bool isCustomBandwidthUsage, double transferSpeed,
           bool useAlwaysOptionalTransferSpeed, TimeSpan optionalTransferSpeedStartTime,
            TimeSpan optionalTransferSpeedEndTime);

        void SetPreferencesUserName(string name);

        void SetPreferencesConfigured(bool isConfigured);

        void SetPreferencesDontDisplayRestrictedAccessMessage(bool dontDisplayRestrictedAccessMessage);

        void SetPreferencesDontDisplayRestoreMessage(bool dontDisplayRestoreMessage);

        void SetPreferencesDontDisplayBackupMessage(bool dontDisplayBackupMessage);

        void SetPreferencesLastUpdateDate(long lastUpdateDate);

        void SetPreferencesDontDisplayNetworkConnectedMessage(bool dontDisplayNetworkConnectedMessage);

        /// <summary>
        /// The caller supplies defaultValue, and its type fixes T.
        /// </summary>
        T GetLocalConfigurationKeyValue<T>(string keyName, T defaultValue);

        string CryptoLocalDecrypt(string cipherText);

        /// <summary>
        /// Same shape as IOAuthProvider.GetLoginUrl; the state returned here goes with the redirect
        /// Uri to GetOAuthTokenFromRedirect.
        /// </summary>
        void GetOAuthLoginUrl(out Uri startUri, out string state);

        OAuthTokenCredentials GetOAuthTokenFromRedirect(Uri redirectUri, string state);

        /// <summary>
        /// Takes the OAuthTokenCredentials type that GetOAuthTokenFromRedirect returns.
        /// </summary>
        void SetPreferencesOAuthToken(OAuthTokenCredentials credentials);
    }
}
