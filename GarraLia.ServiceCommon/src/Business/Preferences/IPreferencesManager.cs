/*
 * Defines the contract for reading and writing preferences: local application preferences, server
 * application preferences, per-save-set data keyed by a long save set id, and the overall
 * configuration. LocalPref and ServerPref have only getters, so changes go through the
 * SetLocalPref and SetConfPref methods. The configuration can also be exchanged with the server
 * and imported from a stream with an encryption key. It can further be exported to a file,
 * migrated, or replaced as a whole through UpdateConfiguration.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.Collections.Generic;
using System.IO;
using System;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Business.CustomApplications;

namespace GarraLia.ServiceCommon.Business.Preferences
{
    public interface IPreferencesManager
    {
        List<FileGroup> FileGroups { get; set; }
        ImpersonationConfig ImpersonationConfig { get; }
        IRemotingLocalApplicationPref LocalPref { get; }
        IRemotingServerApplicationPref ServerPref { get; }
        /// <summary>
        /// The parameter accepts any Environment.SpecialFolder value despite its name.
        /// </summary>
        string GetFolderPath(System.Environment.SpecialFolder localApplicationData);
        void LoadApplicationPreferences();
        /// <summary>
        /// imported defaults to false here and on GetSaveSetInfo, GetBackupSelectionItems,
        /// GetBackupFilters and GetScheduleTasks, so callers that omit it pass false.
        /// </summary>
        ISaveSetPreferences LoadSaveSetPreferences(long saveSetId, bool imported = false);
        ISaveSetPreferences GetDefaultSaveSetPreferences();
        SaveSetInfo GetSaveSetInfo(long saveSetId, bool imported = false);
        void GetConfigurationFromServer();
        IEnumerable<ISelectionItem> GetBackupSelectionItems(long saveSetId, bool imported = false);
        IEnumerable<ISelectionFilter> GetBackupFilters(long saveSetId, bool imported = false);
        IList<IScheduleTask> GetScheduleTasks(long saveSetId, bool imported = false);
        void DeleteSaveSet(long saveSetId);
        void DeleteAllSelectionItems(long saveSetId);
        void DeleteBackupSelectionItems(long saveSetId);
        bool SynchronizeConfiguration();
        void UpdateConfigurationVersion();
        /// <summary>
        /// Takes sendToServer per call and returns a bool that callers can check.
        /// </summary>
        bool SaveConfiguration(bool sendToServer);
        void SendConfigurationToServer();
        string LocalVersion { get; }
        long LocalVersionNumber { get; }
        /// <summary>
        /// Turns a version string into a long, mirroring the string and long pair exposed by
        /// LocalVersion and LocalVersionNumber.
        /// </summary>
        long GetVersionNumber(string version);
        void CheckSaveSetConfig(IEnumerable<SaveSetElement> existingSavesets);
        void SaveLocalApplicationPreferences();
        /// <summary>
        /// Two overloads: one takes a whole SaveSetInfo, the next takes each field separately,
        /// including the save set id.
        /// </summary>
        void SetSaveSetInfo(SaveSetInfo saveSetInfo);
        void SetSaveSetInfo(long saveSetId, string saveSetName, string computerId, string version, bool isBackupOffline, int backupOrder, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType);
        void SetSaveSetPreferences(ISaveSetPreferences preferences, long saveSetId);
        void SetIsBackupOffline(long saveSetId, bool value);
        void SetScheduleTasks(long saveSetId, IList<IScheduleTask> tasksList);
        void SaveBackupSelection(long saveSetId, IList<ISelectionItem> selectionFiles);
        void SetLocalPrefUserWorkspace(string workspace);
        void SaveBackupFilters(long saveSetId, IList<ISelectionFilter> selectionfilters);
        bool ConfigExists { get; }
        void TestAndCreateTempFolder();
        /// <summary>
        /// Both this and GetEncryptionKeySignatureForImportConfig read a Stream. Reading advances a
        /// stream's position, so a caller passing one stream to both may need to reset Position
        /// between the calls.
        /// </summary>
        IImportConfigResult ImportConfiguration(Stream stream, string encryptionKey);
        string GetEncryptionKeySignatureForImportConfig(Stream stream);
        void SetImportedConfiguration();
        void ExportConfiguration(string filePath, IList<SaveSetElement> saveSetElements, bool config, string encryptionKey);
        void MigrateConfiguration();
        IEnumerable<CustomApplication> GetCustomApplications();
        void SetCustomApplications(IEnumerable<CustomApplication> customApplications);
        CustomApplication GetCustomApplication(string path);
        List<string> SystematicExtensions { get; set; }
        /// <summary>
        /// Takes an IConfiguration whose FileGroups and SystematicExtensions have counterparts
        /// among this interface's own settable properties.
        /// </summary>
        void UpdateConfiguration(IConfiguration conf);
        void SetLocalPrefMaxConnectionRetry(int maxConnectionRetry);
        void SetLocalPrefIsConfigured(bool isConfigured);
        void SetLocalPrefAccessToken(string token);
        void SetLocalPrefIsDiagnosticFirstRun(bool isDiagnosticFirstRun);
        void SetLocalPrefRefreshToken(string token);
        void SetLocalPrefDontDisplayRestrictedAccessMessage(bool dontDisplayRestrictedAccessMessage);
        void SetLocalPrefUserName(string name);
        void SetLocalPrefLastUserSID(string userSID);
        void SetLocalPrefEncryptionCipherKey(string cipherKey);
        void SetLocalPrefAppData(string appData);
        void SetLocalPrefLocalAppData(string localAppData);
        void SetLocalPrefFavorites(string favorite);
        void SetLocalPrefUserProfile(string userProfile);
        void SetLocalPrefLocalUserName(string localUserName);
        void SetLocalPrefUserPassword(string password);
        /// <summary>
        /// Both last-update setters take a long; only this one names its unit as ticks.
        /// </summary>
        void SetLocalPrefLastUpdateDate(long ticks);
        void SetLocalPrefUserURI(string currentServer);
        void SetLocalPrefLastUpdateCheckDate(long lastUpdateDate);
        /// <summary>
        /// All proxy settings are set together in one call, with the TCP port as an int.
        /// </summary>
        void SetLocalPrefProxy(bool useProxy, string proxyHostName, int proxyTCPPort, string proxyUserName, string proxyPassword, string proxyDomain);
        void SetLocalPrefLanguage(string keyboardId);
        void SetLocalPrefIsConfigSentToServer(bool isConfigSentToServer);
        void SetConfPrefRemoteBrowsingAllowed(bool remoteBrowsingAllowed);
        /// <summary>
        /// Takes thirteen arguments, nine of them bools mixed with two double percentages and a
        /// long interval, so named arguments guard against swapping values of the same type.
        /// </summary>
        void SetConfPrefAlertPreferences(string emailAddress, bool dontSendReport, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup,
            bool isRetentionAlert,double retentionAlertPercentage,  bool isEmptySelectionAlert,  bool isStorageGainAlert,  double storageGainAlertPercentage,  bool isAutomaticAnalysisAlert,  long automaticAnalysisInterval, bool isCorruptedDiskAlert, bool isRansomwareAlert);
        void SetConfPrefDontDisplayBackupMessage(bool dontDisplayBackupMessage);
        void SetConfPrefDontDisplayNetworkConnectedMessage(bool dontDisplayNetworkConnectedMessage);
        void SetConfPrefDontDisplayRestoreMessage(bool dontDisplayRestoreMessage);
        /// <summary>
        /// The standby values set here one at a time can also be set together through
        /// SetConfPrefExecutionOptions.
        /// </summary>
        void SetConfPrefIsStandByTime(bool isStandByTime);
        void SetConfPrefStandByStartTime(TimeSpan standByStartTime);
        void SetConfPrefStandByFinishTime(TimeSpan standByFinishTime);
        void SetConfPrefCanStartBackupWhileOnBattery(bool canStartBackupWhileOnBattery);
        void SetLocalPrefShowSplashScreen(bool showSplashScreen);
        void SetConfPrefTempFolder(string tempFolder);
        void SetConfPrefSendReportAfterEachBackup(bool sendReportAfterEachBackup);
        void SetConfPrefSendReportOnlyWhenErrorOnBackup(bool sendReportOnlyWhenErrorOnBackup);
        void SetConfPrefEncryptionMode(EncryptionMode mode);
        void SetConfPrefEmail(string email);
        void SetConfPrefDontSendReport(bool report);
        void SetConfPrefDisconnectedConfiguration(string disconnectedStorageRoot, bool autoSynchronise, int disconnectedQuota);
        /// <summary>
        /// Covers values that also have single setters, such as isStandByTime, standByStartTime,
        /// tempFolder and showSplashScreen. Its twelve positional arguments of repeated types make
        /// argument order easy to get wrong.
        /// </summary>
        void SetConfPrefExecutionOptions(bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool canStartBackupWhileOnBattery, bool shutdownComputerPostTasks, TimeSpan startTime, bool startMinimized, bool executeBackupInForeground, string tempFolder, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup, bool showSplashScreen);
        /// <summary>
        /// transferSpeed is a double, and the optional speed window is bounded by two TimeSpan
        /// values.
        /// </summary>
        void SetConfPrefPerformanceConfiguration(bool isCustomBandwidthUsage, double transferSpeed, bool useAlwaysOptionalTransferSpeed, TimeSpan optionalTransferSpeedStartTime, TimeSpan optionalTransferSpeedEndTime);
    }
}
