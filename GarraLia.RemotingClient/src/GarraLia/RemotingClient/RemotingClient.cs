/*
 * Connects a client process to a local server over a .NET Remoting IPC channel. It forwards most
 * calls to three remote objects: the server proxy, the configuration object and the save-set
 * manager. The channel and server proxy are static and created lazily by ChannelRegAndServerConn,
 * so the static PoolServer and every instance share them. Connect must run first: it publishes
 * this object so the server can call back into it, then fetches the configuration and save-set
 * manager that most members use. The server drives the UI by calling the Raise methods back across
 * the channel, and each of those fires the matching local event.
 */
using System;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using System.Security.Principal;
using System.Runtime.Serialization.Formatters.Binary;
using GarraLia.RemotingSharedLib;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Remoting;
using System.Net.NetworkInformation;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using System.Runtime.Remoting.Channels.Http;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using System.Threading.Tasks;
using GarraLia.RemotingSharedLib.Exceptions;

#region Remoting Client

namespace GarraLia.RemotingClient
{
    /// <summary>
    /// Acts both as a local front for the remote objects and as a MarshalByRefObject callback
    /// target. The events below are fired only when the server calls the Raise or RemotingClient_
    /// methods through the reference passed in Connect, Search and LoadExistingSaveSets.
    /// </summary>
    public class RemotingClient : MarshalByRefObject, IRemotingClient, IMessage, IRemotingProxy
    {
        /// <summary>
        /// Static, so the proxy created once by ChannelRegAndServerConn is shared by PoolServer and
        /// all instances. It stays set even when Connect fails and unregisters the channels.
        /// </summary>
        static IRemotingServer _server;
        /// <summary>
        /// Assigned at the end of Connect. Until then every member that forwards to it throws
        /// NullReferenceException, including the ProductName setter and AuthenticateSilently.
        /// </summary>
        IRemotingConfig _serverConfig;
        /// <summary>
        /// Kept so ConnectToServer can pass its ObjectType to Activator.GetObject.
        /// </summary>
        static WellKnownClientTypeEntry _remoteEntry;
        static bool _chanReg = false;  //Do not Register channel more than once
        /// <summary>
        /// Once true it is never reset here, so ConnectToServer runs at most once per process.
        /// UnregisterChannels clears only _chanReg, so a later connection attempt registers a new
        /// channel but reuses the existing proxy.
        /// </summary>
        static bool _serverConn = false;
        /// <summary>
        /// Local copy returned by the ProductName getter; the setter also pushes it to the remote
        /// configuration.
        /// </summary>
        string _productName;

        /// <summary>
        /// Every event is fired with a null-conditional invoke, so a Raise call with no subscribers
        /// does nothing.
        /// </summary>
        public event ProgressTransferHandler onUISyncProgress;
        public event ProgressHandler onUIUpdateProgress;
        public event MessageEventHandler onUIMessageEvent;
        public event ProgressScanHandler onUISelectionFilesSizeScanProgress;
        public event ProgressTransferHandler onUIRestoreProgress;
        public event ProgressTransferHandler onUIBackupProgress;
        public event EventHandler onRestartNeeded;
        public event EventHandler onAuthenticationException;
        public event ProgressTransferHandler onUIBackupEnded;
        public event ProgressTransferHandler onUIRestoreEnded;
        public event ProgressTransferHandler onUISyncEnded;
        public event EventHandler<NetworkShareCredentialsNeededEventArgs> onNetworkShareCredentialsNeeded;

        public event EventHandler<SearchResultEventArgs> onSearchResult;
        public event EventHandler<SearchCompleteEventArgs> onSearchComplete;
        public event EventHandler<SimpleProgressEventArgs> onReportDownload;
        public event EventHandler<EventArgs> OnEventAdded;
        public event EventHandler<EventArgs> OnDevicesChanged;
        public event EventHandler<FileChangedEventArgs> onFileChanged;
        public event EventHandler<UserValidationNeededEventArgs> onUserValidationNeeded;
        public event EventHandler<SelectionAnalysisCompleteEventArgs> onSelectionAnalysisComplete;
        public event EventHandler<SynchronisationEventArgs> onSynchronisation;
        public event EventHandler<CSUpdatedEventArgs> onCSUpdated;
        public event EventHandler<CSSynchroConnectedArgs> onCSSynchroConnected;

        public event EventHandler onDisconnected;


        public void RaiseMessageEvent(MessageEventArgs e)
        {
            RemotingClient_onMessageEvent(e);
        }

        /// <summary>
        /// Taking the argument by ref lets remoting copy the handlers' changes back to the remote
        /// caller, so subscribers can fill in the requested credentials.
        /// </summary>
        public void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs args)
        {
            onNetworkShareCredentialsNeeded?.Invoke(this, args);
        }

        /// <summary>
        /// A null lease means the remoting lifetime service never expires this object, so the
        /// server's callback reference stays valid for as long as the process runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void RaiseOnFileChanged(FileChangedEventArgs e)
        {
            onFileChanged?.Invoke(this, e);
        }

        public void RaiseDisconnected()
        {
            onDisconnected?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The argument must be a ProgressTransferArgs, otherwise the cast throws
        /// InvalidCastException. When the state is ENDED, subscribers get the progress event first
        /// and the ended event second, both with the same object.
        /// </summary>
        public void RaiseBackupProgress(ProgressEventArgs e)
        {
            onUIBackupProgress?.Invoke((ProgressTransferArgs)e);
            if (e.EventProgressState == ProgressState.ENDED)
                onUIBackupEnded?.Invoke((ProgressTransferArgs)e);
        }

        public void RaiseUpdateProgress(ProgressEventArgs e)
        {
            onUIUpdateProgress?.Invoke(e);
        }

        /// <summary>
        /// Same cast and ordering rules as RaiseBackupProgress, applied to the restore events.
        /// </summary>
        public void RaiseRestoreProgress(ProgressEventArgs e)
        {
            onUIRestoreProgress?.Invoke((ProgressTransferArgs)e);
            if (e.EventProgressState == ProgressState.ENDED)
                onUIRestoreEnded?.Invoke((ProgressTransferArgs)e);
        }

        public void RaiseSearchResult(SearchResultEventArgs e)
        {
            onSearchResult?.Invoke(this, e);
        }

        public void RaiseSearchComplete(SearchCompleteEventArgs e)
        {
            onSearchComplete?.Invoke(this, e);
        }

        public void RaiseReportDownload(SimpleProgressEventArgs e)
        {
            onReportDownload?.Invoke(this, e);
        }

        /// <summary>
        /// The argument must be a ProgressDirectoryScanArgs for the cast to succeed.
        /// </summary>
        public void RaiseCountBackupSelectionProgress(ProgressEventArgs e)
        {
            onUISelectionFilesSizeScanProgress?.Invoke((ProgressDirectoryScanArgs)e);
        }

        /// <summary>
        /// Same cast and ordering rules as RaiseBackupProgress, applied to the synchronisation
        /// events.
        /// </summary>
        public void RaiseSynchroProgress(ProgressEventArgs e)
        {
            onUISyncProgress?.Invoke((ProgressTransferArgs)e);
            if (e.EventProgressState == ProgressState.ENDED)
                onUISyncEnded?.Invoke((ProgressTransferArgs)e);
        }

        public void RemotingClient_onRestartNeeded(object sender, EventArgs e)
        {
            onRestartNeeded?.Invoke(sender, e);
        }

        /// <summary>
        /// Handlers receive this client as sender and a null EventArgs, so they must not
        /// dereference e.
        /// </summary>
        public void RaiseOnRestartNeeded()
        {
            RemotingClient_onRestartNeeded(this, null);
        }

        public void RemotingClient_onAuthenticationException(object sender, EventArgs e)
        {
            onAuthenticationException?.Invoke(sender, e);
        }

        /// <summary>
        /// As with RaiseOnRestartNeeded, handlers get a null EventArgs.
        /// </summary>
        public void RaiseOnAuthenticationException()
        {
            RemotingClient_onAuthenticationException(this, null);
        }

        public void RemotingClient_onMessageEvent(MessageEventArgs e)
        {
            onUIMessageEvent?.Invoke(e);
        }

        /// <summary>
        /// Needs the proxy from ChannelRegAndServerConn; it throws NullReferenceException if no
        /// proxy has been created.
        /// </summary>
        public bool CheckActiveOrPendingTransfer()
        {
            return _server.CheckActiveOrPendingTransfer();
        }

        /// <summary>
        /// Set only by Connect from the server's save-set manager; the save-set members below
        /// depend on it.
        /// </summary>
        public IRemotingSaveSetManager SaveSetServerManager { get; private set; }

        public IRemotingSaveSet GetRemotingSaveSet(long saveSetID)
        {
            return SaveSetServerManager.GetRemotingSaveSet(saveSetID);
        }

        public IRemotingSaveSet FindSaveSet(string saveSetName)
        {
            return SaveSetServerManager.FindSaveSet(saveSetName);
        }

        public IRemotingSaveSet CreateDummyRemotingSaveSet()
        {
            return SaveSetServerManager.CreateDummyRemotingSaveSet();
        }

        public void RenameSaveSet(long saveSetId, string newName)
        {
            SaveSetServerManager.RenameSaveSet(saveSetId, newName);
        }

        public IUserInfo UserInfo
        {
            get { return _serverConfig.UserInfo; }
        }

        public void SetUserReportInfo(ReportAlert userReportConfig)
        {
            _serverConfig.SetUserReportInfo(userReportConfig);
        }

        public bool CheckPassPhraseSignature(string passPhrase)
        {
            return _serverConfig.CheckPassPhraseSignature(passPhrase);
        }

        public string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase)
        {
            return _serverConfig.SetUserEncryptionInfo(encryptionMode, passPhrase);
        }

        public bool Authenticate(string UserName, string Password, string language)
        {
            return _serverConfig.Authenticate(UserName, Password, language);

        }

        /// <summary>
        /// Succeeds only if the remote silent login succeeds and the local encryption state fits
        /// the user's encryption mode. With NONE it returns true. With CONFIG_AND_FILE it returns
        /// true only if a local cipher key is stored.
        /// </summary>
        public bool AuthenticateSilently()
        {
            if (this._serverConfig.AuthenticateSilently())
            {
                switch (UserInfo.Encryption.EncryptionMode)
                {
                    case EncryptionMode.NONE:
                        return true;
                    case EncryptionMode.CONFIG_AND_FILE:
                        return !string.IsNullOrEmpty(_serverConfig.Local.EncryptionCipherKey);
                    // Any other mode is checked against the locally stored EncryptionMode setting
                    // and the software edition.
                    default:
                        {
                            var encryptionMode = EncryptionMode.NONE;
                            // The default value "" never parses. When parsing fails, TryParse sets
                            // encryptionMode to the enum's default value rather than leaving the
                            // NONE assigned above. Case is ignored, so "config_and_file" parses as
                            // CONFIG_AND_FILE.
                            Enum.TryParse(GetLocalConfigurationKeyValue("EncryptionMode", ""), true, out encryptionMode);
                            // Example: a non-perso build whose local setting parses to
                            // CONFIG_AND_FILE returns false and keeps the user's mode. A perso
                            // build, or any other local value, switches the user to no encryption
                            // with an empty pass phrase and returns true.
                            if (GetSoftwareConfiguration().IsPersoVersion || encryptionMode != EncryptionMode.CONFIG_AND_FILE)
                            {
                                SetUserEncryptionInfo(EncryptionMode.NONE, "");
                                return true;

                            }
                            return false;
                        }
                }
            }
            return false;
        }

        public void CancelAuthentication()
        {
            _serverConfig.CancelAuthentication();
        }

        public void ResetPassword()
        {
            _serverConfig.ResetPassword();
        }

        public bool ChangeProxySettings(bool UseProxy, string ProxyHostName,
            int ProxyTCPPort, string ProxyUserName, string ProxyPassword, string ProxyDomain)
        {
            return _serverConfig.ChangeProxySettings(UseProxy, ProxyHostName, ProxyTCPPort, ProxyUserName, ProxyPassword, ProxyDomain);
        }

        public IList<ComputerElement> GetListComputers()
        {
            return _serverConfig.GetListComputers();
        }

        public void UpdateComputer(string computerId, string computerName, string computerAddress, bool local)
        {
            _serverConfig.UpdateComputer(computerId, computerName, computerAddress, local);
        }

        public void DeleteComputer(string computerId)
        {
            _serverConfig.DeleteComputer(computerId);
        }

        public ComputerElement CreateComputer(string computerName, string computerAddress)
        {
            return _serverConfig.CreateComputer(computerName, computerAddress);
        }

        public IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets)
        {
            return _serverConfig.GetSaveSets(onlyActiveSaveSets);
        }

        public IList<SaveSetElement> GetSaveSetsForComputer(string computerId)
        {
            return _serverConfig.GetSaveSetsForComputer(computerId);
        }

        public SoftwareConfig GetSoftwareConfiguration()
        {
            return _serverConfig.GetSoftwareConfiguration();
        }

        public void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, String storagepath, SaveSetType saveSetType)
        {
            _serverConfig.CreateSaveSetForComputer(saveSetName, isBackupOffline, storagetype, storagepath, saveSetType);
        }

        public void TestConnection()
        {
            _serverConfig.TestConnection();
        }

        public void DeleteSaveSet(long savesetId, String saveSetName)
        {
            _serverConfig.DeleteSaveSet(savesetId, saveSetName);
        }

        public string GetMotherBoardSerial()
        {
            return _serverConfig.GetMotherBoardSerial();
        }

        /// <summary>
        /// Each read asks the manager for a new list, so iterating SaveSets costs a remote call.
        /// </summary>
        public IList<IRemotingSaveSet> SaveSets
        {
            get { return SaveSetServerManager.GetSaveSetList(); }
        }

        public ISaveSetPreferences DefaultSaveSetPreferences
        {
            get { return SaveSetServerManager.DefaultSaveSetPreferences; }
        }

        /// <summary>
        /// Stored only in this client; nothing here sends it to the server.
        /// </summary>
        public bool StartupLaunch
        {
            get;
            set;
        }


        /// <summary>
        /// Runs the blocking remote call on a thread-pool task so the caller can await it instead
        /// of waiting on the channel.
        /// </summary>
        public async Task<DiskUsageInfo> GetDiskUsageAsync(string path)
        {
            return await Task<DiskUsageInfo>.Factory.StartNew(() => _server.GetDiskUsage(path));
        }

        public bool IsServerPaused
        {
            get
            {
                // Reports false rather than throwing when no proxy exists yet.
                return _server != null && _server.IsServerPaused;
            }
        }

        public bool IsNotRemoteConfigurationMode
        {
            get
            {
                // Reports true when no proxy exists yet, the opposite default to IsServerPaused.
                return _server == null ? true : _server.IsNotRemoteConfigurationMode;
            }
        }

        public void PauseServer()
        {
            _server.PauseServer();
        }

        public void ContinueServer()
        {
            _server.ContinueServer();
        }

        public void StandByScheduler()
        {
            _server.StandByScheduler();
        }

        public void StartScheduler()
        {
            _server.StartScheduler();
        }

        public void PauseAll()
        {
            _server.PauseAll();
        }

        public void ResumeAll()
        {
            _server.ResumeAll();
        }

        /// <summary>
        /// The ref parameter lets remoting return the handlers' changes to the server, as in
        /// RaiseOnNetworkShareCredentialsNeeded.
        /// </summary>
        public void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e)
        {
            onUserValidationNeeded?.Invoke(this, e);
        }

        public void ShutdownNow()
        {
            _server.ShutdownNow();
        }

        public void RebootNow()
        {
            _server.RebootNow();
        }

        public void ShutdownAbort()
        {
            _server.ShutdownAbort();
        }

        /// <summary>
        /// Called without an argument it passes true to the configuration object.
        /// </summary>
        public void InitBackupStatusTimer(bool value = true)
        {
            _serverConfig.InitBackupStatusTimer(value);
        }

        public void RefreshSaveSets()
        {
            _serverConfig.RefreshSaveSets();
        }

        public bool RefreshSaveSetStatus()
        {
            return _serverConfig.RefreshSaveSetStatus();
        }

        public void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter)
        {
            _serverConfig.EndOfflineRestore(offlineRestoSaveSetList, driveLetter);
        }

        public IList<long> GetRestoreOfflineSaveSets(string driveLetter)
        {
            return _serverConfig.GetRestoreOfflineSaveSets(driveLetter);
        }

        public string GetRestoreOfflineDirectory(string driveLetter)
        {
            return _serverConfig.GetRestoreOfflineDirectory(driveLetter);
        }

        public bool IsBackupOfflineDriveConnected
        {
            get { return _serverConfig.IsBackupOfflineDriveConnected; }
        }

        public long GetBackupOfflineDemandeId()
        {
            return _serverConfig.GetBackupOfflineDemandeId();
        }

        public void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore)
        {
            _serverConfig.SetUserProfileAccess(isRestricted, email, password, authorizeBackup, authorizeRestore);
        }

        public bool CheckUserProfilePassword(UserProfile profile, string email, string password)
        {
            return _serverConfig.CheckUserProfilePassword(profile, email, password);
        }

        public void ResetUserProfilePassword(UserProfile profile)
        {
            _serverConfig.ResetUserProfilePassword(profile);
        }

        public string EncryptPasswordByPassPhrase(string text)
        {
            return _serverConfig.EncryptPasswordByPassPhrase(text);
        }

        public string DecryptPasswordByPassPhrase(string text)
        {
            return _serverConfig.DecryptPasswordByPassPhrase(text);
        }

        public void DownloadConfigurationReport(string htmlfile)
        {
            _serverConfig.DownloadConfigurationReport(htmlfile);
        }

        public void SetPreferencesAlert(string emailAddress, bool dontSendReport, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup, bool isRetentionAlert, double retentionAlertPercentage, bool isEmptySelectionAlert, bool isStorageGainAlert, double storageGainAlertPercentage, bool isAutomaticAnalysisAlert, long automaticAnalysisInterval, bool isCorruptedDiskAlert, bool isRansomwareAlert)
        {
            _serverConfig.SetPreferencesAlert(emailAddress, dontSendReport, sendReportAfterEachBackup, sendReportOnlyWhenErrorOnBackup, isRetentionAlert, retentionAlertPercentage, isEmptySelectionAlert, isStorageGainAlert, storageGainAlertPercentage, isAutomaticAnalysisAlert, automaticAnalysisInterval, isCorruptedDiskAlert, isRansomwareAlert);
        }

        public void SetPreferencesExecutionOptions(bool isStandByTime, TimeSpan standByStartTime, TimeSpan standByFinishTime, bool canStartBackupWhileOnBattery, bool shutdownComputerPostTasks, TimeSpan startTime, bool showSplashScreen, bool startMinimized, bool executeBackupInForeground, string tempFolder, bool sendReportAfterEachBackup, bool sendReportOnlyWhenErrorOnBackup)
        {
            _serverConfig.SetPreferencesExecutionOptions(isStandByTime, standByStartTime, standByFinishTime, canStartBackupWhileOnBattery, shutdownComputerPostTasks, startTime, showSplashScreen, startMinimized, executeBackupInForeground, tempFolder, sendReportAfterEachBackup, sendReportOnlyWhenErrorOnBackup);
        }


        public void SetPreferencesDiagnosticFirstRun(bool isDiagnosticFirstRun)
        {
            _serverConfig.SetPreferencesDiagnosticFirstRun(isDiagnosticFirstRun);
        }

        public void SetPreferencesDisconnectedConfiguration(String disconnectedStorageRoot, bool autoSynchronise, Int32 disconnectedQuota)
        {
            _serverConfig.SetPreferencesDisconnectedConfiguration(disconnectedStorageRoot, autoSynchronise, disconnectedQuota);
        }

        public void SetPreferencesAgent(Int32 maxConnectionRetry, bool remoteBrowsingAllowed)
        {
            _serverConfig.SetPreferencesAgent(maxConnectionRetry, remoteBrowsingAllowed);
        }

        public void SetPreferencesProxy(Boolean useProxy, String proxyHostName, Int32 proxyTCPPort, String proxyUserName, String proxyPassword, String proxyDomain)
        {
            _serverConfig.SetPreferencesProxy(useProxy, proxyHostName, proxyTCPPort, proxyUserName, proxyPassword, proxyDomain);
        }

        public void SetPreferencesPerformanceConfiguration(bool isCustomBandwidthUsage, double transferSpeed, bool useAlwaysOptionalTransferSpeed, TimeSpan optionalTransferSpeedStartTime, TimeSpan optionalTransferSpeedEndTime)
        {
            _serverConfig.SetPreferencesPerformanceConfiguration(isCustomBandwidthUsage, transferSpeed, useAlwaysOptionalTransferSpeed, optionalTransferSpeedStartTime, optionalTransferSpeedEndTime);
        }

        public void SetPreferencesUserName(string name)
        {
            _serverConfig.SetPreferencesUserName(name);
        }

        public void SetPreferencesConfigured(bool isConfigured)
        {
            _serverConfig.SetPreferencesConfigured(isConfigured);
        }

        public void SetPreferencesDontDisplayRestrictedAccessMessage(bool dontDisplayRestrictedAccessMessage)
        {
            _serverConfig.SetPreferencesDontDisplayRestrictedAccessMessage(dontDisplayRestrictedAccessMessage);
        }

        public void SetPreferencesDontDisplayRestoreMessage(bool dontDisplayRestoreMessage)
        {
            _serverConfig.SetPreferencesDontDisplayRestoreMessage(dontDisplayRestoreMessage);
        }

        public void SetPreferencesDontDisplayBackupMessage(bool dontDisplayBackupMessage)
        {
            _serverConfig.SetPreferencesDontDisplayBackupMessage(dontDisplayBackupMessage);
        }

        public void SetPreferencesLastUpdateDate(long lastUpdateDate)
        {
            _serverConfig.SetPreferencesLastUpdateDate(lastUpdateDate);
        }

        public void SetPreferencesDontDisplayNetworkConnectedMessage(bool dontDisplayNetworkConnectedMessage)
        {
            _serverConfig.SetPreferencesDontDisplayNetworkConnectedMessage(dontDisplayNetworkConnectedMessage);
        }

        // Drive Watcher.

        public  void SetDriveWatchers()
        {
            _server.SetDriveWatchers();
        }

        public DirectoryItem GetFolderInfo(string path)
        {
            return _server.GetFolderInfo(path);
        }

        public bool IsFolderWritable(string path)
        {
            return _server.IsFolderWritable(path);
        }

        public IList<string> VssRestorableGroups
        {
            get { return _server.VssRestorableGroups; }
        }

        #region Custom Applications

        public void ResetAutoImport()
        {
            _serverConfig.ResetAutoImport();
        }
        public List<CustomApplication> GetCustomApplications()
        {
            return _serverConfig.GetCustomApplications();
        }

        public CustomApplication GetCustomApplication(string path)
        {
            return _serverConfig.GetCustomApplication(path);
        }

        public void SetCustomApplications(List<CustomApplication> customApplications)
        {
            _serverConfig.SetCustomApplications(customApplications);
        }

        public void TestCustomApplication(CustomApplication customApplication)
        {
            _serverConfig.TestCustomApplication(customApplication);
        }

        #endregion

        public void Search(string searchText)
        {
            // Passes this client as the callback target, so results come back through
            // RaiseSearchResult and RaiseSearchComplete on this instance.
            _server.Search(searchText, this);
        }

        public void Search(string searchText, int savesetId)
        {
            _server.Search(searchText, savesetId, this);

        }

        public void CancelSearch()
        {
            _server.CancelSearch();
        }

        public IList<ApplicationEvent> GetEvents(DateTime fromDate)
        {
            return _serverConfig.GetEvents(fromDate);
        }

        public void AddEvent(ApplicationEvent appEvent)
        {
            _serverConfig.AddEvent(appEvent);
        }

        public void AddUserAction(string userAction)
        {
            _serverConfig.AddUserAction(userAction);
        }

        public void AddUserCommand(UserCommand command)
        {
            _serverConfig.AddUserCommand(command);
        }

        public void SendUserLog()
        {
            _serverConfig.SendUserLog();
        }

        public IEnumerable<ImpersonationCredentials> GetKnownIdentities()
        {
            return _serverConfig.GetKnownIdentities();
        }

        public IEnumerable<PathCredentials> GetPathIdentities()
        {
            return _serverConfig.GetPathIdentities();
        }

        public void AddOrUpdateKnownIdentity(ImpersonationCredentials cred)
        {
            _serverConfig.AddOrUpdateKnownIdentity(cred);
        }

        public void RemoveKnownIdentity(ImpersonationCredentials cred)
        {
            _serverConfig.RemoveKnownIdentity(cred);
        }

        public void AddOrUpdatePathIdentity(PathCredentials pathCredentials)
        {
            _serverConfig.AddOrUpdatePathIdentity(pathCredentials);
        }

        public void RemovePathIdentity(PathCredentials pathCredentials)
        {
            _serverConfig.RemovePathIdentity(pathCredentials);
        }

        public IEnumerable<FileGroup> GetFileGroups()
        {
            return _serverConfig.GetFileGroups();
        }

        public void AddOrUpdateFileGroup(FileGroup group)
        {
            _serverConfig.AddOrUpdateFileGroup(group);
        }

        public void RemoveFileGroup(FileGroup group)
        {
            _serverConfig.RemoveFileGroup(group);
        }

        public void ResetEncryptionPassword()
        {
            _serverConfig.ResetEncryptionPassword();
        }

        public bool? CheckCredentials(string path, ImpersonationCredentials credentials)
        {
            return _serverConfig.CheckCredentials(path, credentials);
        }

        public bool CheckCredentials(ImpersonationCredentials credentials)
        {
            return _serverConfig.CheckCredentials(credentials);
        }

        public void RaiseSelectionAnalysisComplete(SelectionAnalysisCompleteEventArgs e)
        {
            onSelectionAnalysisComplete?.Invoke(this, e);
        }

        public void RaiseSynchronisation(SynchronisationEventArgs e)
        {
            onSynchronisation?.Invoke(this, e);
        }

        public void RaiseCSUpdated(CSUpdatedEventArgs e)
        {
            onCSUpdated?.Invoke(this, e);
        }

        public void RaiseCSSynchroConnected(CSSynchroConnectedArgs e)
        {
            onCSSynchroConnected?.Invoke(this, e);
        }

        public void ExportConfiguration(string filePath, IList<SaveSetElement> saveSets, bool exportConfig, string encryptionKey)
        {
            _serverConfig.ExportConfiguration(filePath, saveSets, exportConfig, encryptionKey);
        }

        /// <summary>
        /// The stream is read later on a worker thread, so the caller must keep it open until the
        /// returned task completes.
        /// </summary>
        public async Task<IImportConfigResult> ImportConfigurationAsync(Stream stream, string encryptionKey)
        {
            return await Task<IImportConfigResult>.Factory.StartNew(() => _serverConfig.ImportConfiguration(stream, encryptionKey));
        }

        /// <summary>
        /// Same threading rule as ImportConfigurationAsync: keep the stream open until the task
        /// finishes.
        /// </summary>
        public async Task<string> GetEncryptionKeySignatureForImportConfigAsync(Stream stream)
        {
            return await Task<string>.Factory.StartNew(() => _serverConfig.GetEncryptionKeySignatureForImportConfig(stream));
        }

        public SynchronizationState GetSynchronizationState(long saveSetId)
        {
            return _serverConfig.GetSynchronizationState(saveSetId);
        }

        public  void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false, string encryptionKey = null)
        {
            _serverConfig.SetImportedConfiguration(selected, setConfig, scheduleNow, encryptionKey);
        }

        public void SetPreferencesOAuthToken(OAuthTokenCredentials cedentials)
        {
            _serverConfig.SetPreferencesOAuthToken(cedentials);
        }

        /// <summary>
        /// The last-update date is recorded only after the check returns, whatever its result. If
        /// the check throws, no date is stored.
        /// </summary>
        public UpdateInfo CheckForUpdate(out string updateMessage)
        {
            var result = _serverConfig.CheckForUpdate(out updateMessage);
            SetPreferencesLastUpdateDate(DateTime.Now.Ticks);
            return result;
        }

        /// <summary>
        /// The date is recorded before the update runs, so it is set even if the update fails. The
        /// scheduler is restarted only if UpdateSoftware returns; an exception skips
        /// StartScheduler.
        /// </summary>
        public bool UpdateSoftware(SoftwareInstallMethod method)
        {
            SetPreferencesLastUpdateDate(DateTime.Now.Ticks);
            var success = _serverConfig.UpdateSoftware(method);
            StartScheduler();
            return success;
        }

        public IEnumerable<VolumeInformations> GetDisksAndVolumes()
        {
            return _server.GetDisksAndVolumes();
        }

        public int GetPreferredMtu()
        {
            return _server.GetPreferredMtu();
        }

        public int GetConnectedAdapterMtu()
        {
            return _server.GetConnectedAdapterMtu();
        }

        public void SetConnectedAdapterMtu(int mtu)
        {
            _server.SetConnectedAdapterMtu(mtu);
        }

        public void InitNtfsUsnInfos(long saveSetId)
        {
            _serverConfig.InitNtfsUsnInfos(saveSetId);
        }

        public List<string> GetSystematicExtensions()
        {
            return _serverConfig.GetSystematicExtensions();
        }

        public void SetSystematicExtensions(List<string> systematicExtensions)
        {
            _serverConfig.SetSystematicExtensions(systematicExtensions);
        }

        public void ForceCSPolling()
        {
            _serverConfig.ForceCSPolling();
        }

        /// <summary>
        /// Generic pass-through. AuthenticateSilently uses it with a string default to read the
        /// locally stored encryption mode.
        /// </summary>
        public T GetLocalConfigurationKeyValue<T>(string keyName, T defaultValue)
        {
            return _serverConfig.GetLocalConfigurationKeyValue(keyName, defaultValue);
        }

        public string CryptoLocalDecrypt(string cipherText)
        {
            return _serverConfig.CryptoLocalDecrypt(cipherText);
        }

        /// <summary>
        /// Cet appel doit etre le plus simple possible
        /// cest lui qui permet de savoir si le serveur est demarré.
        /// </summary>
        public static bool? PoolServer()
        {
            // Activator.GetObject only builds a proxy without contacting the server, so Poll is
            // the first call that actually reaches it. A null proxy or a RemotingException is
            // reported as null, meaning the server is unreachable.
            ChannelRegAndServerConn();
            if (_server == null)
                return null;
            try
            {
                return _server.Poll();
            }
            catch (RemotingException)
            {
                return null;
            }
        }

        /// <summary>
        /// Starts with the current process's SID, folders and user name. If the helper can load a
        /// logged-in user's environment, those values replace them, so a client running as a
        /// different account still reports that user's paths.
        /// </summary>
        public void SetUserPaths()
        {
            var sid = GetSID();
            string sPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string localPath = Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var profilePath = Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            var serverUserName = Environment.UserName;
            string loggedSid;
            string loggedUser;
            string loggedAppData;
            string loggedLocalAppData;
            string loggedProfilePath;
            string loggedDocumentPath;
            // The document path always comes from the helper's out value, even when it returns
            // false, because no local default is computed for it.
            if (LoggedUserInfoHelper.LoadLoggedUserEnvironmentVariables(
                out loggedSid, 
                out loggedUser, 
                out loggedProfilePath, 
                out loggedAppData, 
                out loggedLocalAppData, 
                out loggedDocumentPath))
            {
                sid = loggedSid;
                sPath = loggedAppData;
                localPath = loggedLocalAppData;
                profilePath = loggedProfilePath;
                serverUserName = loggedUser;
            }
            // Requires the proxy created in ChannelRegAndServerConn, so Connect calls this only
            // after channel registration and server connection.
            _server.SetUserPaths(sid, sPath, localPath, loggedDocumentPath, profilePath, serverUserName);
        }

        /// <summary>
        /// Removes every channel registered in the application domain, not only the one this class
        /// created. RegisteredChannels returns an array copy, so unregistering inside the loop does
        /// not disturb the iteration.
        /// </summary>
        static void UnregisterChannels()
        {
            foreach (var channel in ChannelServices.RegisteredChannels)
            {
                try
                {
                    ChannelServices.UnregisterChannel(channel);
                }
                catch (Exception)
                {
                    //Don't care, we just want to make sure that we don't have channels remaining.
                }
            }
            // Clearing the flag makes the next ChannelRegAndServerConn register a channel again.
            // _serverConn is left as it is.
            _chanReg = false;
        }

        /// <summary>
        /// Two paths both grant the channel to the Everyone group. The group is resolved from the
        /// WorldSid well-known SID, so the localized account name is used on non-English systems.
        /// </summary>
        static void RegisterChannel()
        {
            string stringUseCfgRemoting = ConfigurationManager.AppSettings["useCfgRemoting"];
            var sdf = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Only the exact, case-sensitive value "true" selects the configuration-file path; a
            // missing key or any other value builds the channel in code.
            if (stringUseCfgRemoting != null && stringUseCfgRemoting == "true")
            {
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string fichierCFG = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;

                var doc = new XmlDocument();
                doc.Load(fichierCFG);
                // Only the first channel element in the configuration file is considered.
                var node = doc.SelectSingleNode("//channel");
                var utilisateurs = sdf.Translate(typeof(NTAccount)) as NTAccount;
                // The file is rewritten only when the stored group name differs from the localized
                // Everyone name, so unchanged configurations are not saved again.
                if (node.Attributes["authorizedGroup"].Value != utilisateurs.Value)
                {
                    node.Attributes["authorizedGroup"].Value = utilisateurs.Value;
                    doc.Save(fichierCFG);
                }
                ConfigureClient(null);                
            }
            else
            {
                var param = new Hashtable();
                // A new GUID is used as the local pipe name each time, so several clients on one
                // machine, or a re-registration after UnregisterChannels, never reuse a pipe name.
                param["portName"] = Guid.NewGuid().ToString();
                var utilisateurs = sdf.Translate(typeof(NTAccount)) as NTAccount;
                param["authorizedGroup"] = utilisateurs.Value;
                // The server-side formatter is the one that receives the server's calls into this
                // client, and Low is its type filter level for that incoming traffic.
                var serverProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
                var clientProvider = new BinaryClientFormatterSinkProvider();
                // The false argument registers the channel without remoting's built-in security.
                // Access is set only by the authorizedGroup entry.
                ChannelServices.RegisterChannel(new IpcChannel(param, clientProvider, serverProvider), false);
                _chanReg = true;
            }
        }

        /// <summary>
        /// Loads channels and any client settings from the application's configuration file and
        /// marks the channel as registered. The state argument is not read.
        /// </summary>
        static void ConfigureClient(object state)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string fichierCFG = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            RemotingConfiguration.Configure(fichierCFG, false);

            _chanReg = true;
        }

        /// <summary>
        /// Both the server interface and the save-set interface are mapped to the same URL.
        /// Remoting rejects registering a type that is already registered, which is why _serverConn
        /// keeps this to a single call.
        /// </summary>
        static IRemotingServer ConnectToServer(string url)
        {
            _remoteEntry = new WellKnownClientTypeEntry(typeof(IRemotingServer), url);
            RemotingConfiguration.RegisterWellKnownClientType(_remoteEntry);
            RemotingConfiguration.RegisterWellKnownClientType(new WellKnownClientTypeEntry(typeof(IRemotingSaveSet), url));
            _serverConn = true;

            // The as cast gives null if the proxy is not an IRemotingServer; PoolServer handles
            // that case by returning null.
            return Activator.GetObject(_remoteEntry.ObjectType, url) as IRemotingServer;

        }

        /// <summary>
        /// Returns the current Windows account's SID string, or an empty string when no identity or
        /// SID is available.
        /// </summary>
        string GetSID()
        {
            var user = WindowsIdentity.GetCurrent();
            try
            {
                if (user != null && user.User != null)
                {
                    return user.User.Value;
                }
            }
            catch (NotImplementedException)
            {
                // Mono has no SID for WindowsIdentity.User; the user paths are sent without one.
            }

            return string.Empty;
        }

        /// <summary>
        /// The steps run in order. First create the channel and proxy. Then publish this object so
        /// the server can call it. Then register it with the server, send the user paths, and
        /// finally fetch the save-set manager and configuration object. The later steps need the
        /// proxy and registration from the earlier ones.
        /// </summary>
        public void Connect()
        {
            try
            {
                ChannelRegAndServerConn();
                // Marshalling this object makes it reachable from the server; the null lease from
                // InitializeLifetimeService keeps it alive.
                RemotingServices.Marshal(this);
                _server.Connect(this);

                SetUserPaths();
                SaveSetServerManager = _server.GetRemotingSaveSetManager();
                _serverConfig = _server.GetRemotingConfig();
            }
            catch (Exception ex)
            {
                // Log never throws, so recording the failure cannot hide the original exception.
                Log(ex.Message);
                Log(ex.StackTrace);
                // Dropping all channels lets a retry register a fresh channel. The bare throw then
                // rethrows the original exception with its stack trace intact.
                UnregisterChannels();
                throw;
            }
        }

        /// <summary>
        /// Builds the server URL and creates the channel and proxy only when their flags are clear,
        /// so repeated calls from PoolServer and Connect are cheap after the first.
        /// </summary>
        private static void ChannelRegAndServerConn()
        {
            // In an IPC URL the first segment is the pipe name and the rest is the object URI.
            // Here the pipe is GarroTiaInstance.RemotingPort and the object URI is
            // "GarroTia/GarroTiaServer".
            string url = string.Format("ipc://{0}/{1}/{2}", GarroTiaInstance.RemotingPort, "GarroTia", "GarroTiaServer");
            if (!_chanReg)
                RegisterChannel();
            if (!_serverConn)
                _server = ConnectToServer(url);
        }

        /// <summary>
        /// Renumbers the save sets from 1 without gaps, keeping their current relative order. For
        /// example, orders 3, 7, 7, 12 become 1, 2, 3, 4. OrderBy is stable, so the two sevens keep
        /// their list order.
        /// </summary>
        private void ReorderSaveSets()
        {
            IOrderedEnumerable<IRemotingSaveSet> saveSets = SaveSetServerManager.GetSaveSetList().OrderBy(r => r.BackupOrder);
            var destIndex = 1;

            foreach (var saveSet in saveSets)
            {
                var conf = saveSet.GetSaveSetInfo();
                // A save set with no info is skipped and uses no number, so it keeps its old order
                // value and may collide with a new one.
                if (conf != null)
                {
                    conf.BackupOrder = destIndex;
                    // The order is written both to the save-set proxy and to its info object, and
                    // SetSaveSetInfo then stores the info.
                    saveSet.BackupOrder = destIndex;
                    saveSet.SetSaveSetInfo(conf);
                    destIndex++;
                }
            }

        }

        public void RaiseEventAdded(EventArgs e)
        {
            OnEventAdded?.Invoke(this, e);
        }

        /// <summary>
        /// Checking the computer and reordering run only when no transfer is active or pending.
        /// Aborted backups are resumed at the end only if the method gets there without returning
        /// early or throwing.
        /// </summary>
        public void InitRemotingClient()
        {
            if (!_server.CheckActiveOrPendingTransfer())
            {
                var motherBoardSerial = GetMotherBoardSerial();
                try
                {
                    ComputerElement computer = _serverConfig.CheckComputer(motherBoardSerial);

                    // An unknown computer returns at once, which also skips ReorderSaveSets and
                    // ResumeAbortedBackups.
                    if (computer == null)
                    {
                        return;
                    }

                    foreach (var saveSet in this.SaveSets)
                    {
                        var ss = GetRemotingSaveSet(saveSet.SaveSetID);
                        var savesetComputerId = ss.GetComputerId();
                        // A mismatch counts only when both the save set's computer id and the
                        // local serial are non-empty. An empty serial therefore skips the check
                        // for every save set.
                        if (!string.IsNullOrEmpty(savesetComputerId) && (!string.IsNullOrEmpty(motherBoardSerial)) && (savesetComputerId != computer.Id))
                        {
                            // This exception is not caught here. It leaves the method before the
                            // reorder and the resume, and reaches the caller.
                            throw new ComputerVerificationException();
                        }
                    }
                }
                catch (MaintenanceException)
                {
                }

                ReorderSaveSets();
            }

            // This call is reached whenever a transfer is active or pending, so in that case
            // aborted backups are resumed without any computer check.
            _server.ResumeAbortedBackups(false);
        }

        public void LoadExistingSaveSets()
        {
            // Passes this client so the manager can report back through the callback methods while
            // the save sets load.
            SaveSetServerManager.LoadSaveSetsAsync(this);
        }

        public bool SynchronizeConfiguration()
        {
            return _serverConfig.SynchronizeConfiguration();
        }

        public bool SaveConfiguration()
        {
            return _serverConfig.SaveConfiguration();
        }

        public void Disconnect()
        {
            _server.Disconnect(this);
        }

        /// <summary>
        /// Appends one line to a text file in the local application data folder. Any exception is
        /// swallowed, so logging never interrupts the caller even when the file cannot be opened.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                var writer = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarraLia_logClient.txt"), true);
                writer.WriteLine(message);
                writer.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The setter forwards to the remote configuration, so it requires Connect to have run. The
        /// getter returns only the value last set through this client.
        /// </summary>
        public string ProductName
        {
            set
            {
                _productName = value;
                _serverConfig.ProductName = value;
            }
            get
            {
                return _productName;
            }
        }

        public IRemotingLocalApplicationPref LocalApplicationPref
        {
            // Returns the configuration object's local preferences, the same object whose cipher
            // key AuthenticateSilently checks.
            get { return _serverConfig.Local; }
        }

        public IRemotingServerApplicationPref ServerApplicationPref
        {
            get { return _serverConfig.Server; }
        }

        public void GetOAuthLoginUrl(out Uri startUri, out string state)
        {
            // Both values are filled by the remote configuration. The state it returns must be
            // passed back to GetOAuthTokenFromRedirect with the redirect URI.
            _serverConfig.GetOAuthLoginUrl(out startUri, out state);
        }

        public OAuthTokenCredentials GetOAuthTokenFromRedirect(Uri redirectUri, string state)
        {
            return _serverConfig.GetOAuthTokenFromRedirect(redirectUri, state);
        }
    }
}

#endregion
