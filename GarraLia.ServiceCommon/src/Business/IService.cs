/*
 * Contracts for the service layer. ISaveSet covers one save set: its identity, storage,
 * preferences, selections, filters, schedule tasks and snapshots, plus backup, restore, sync and
 * selection analysis. IService is the polling and command entry point and also logs application
 * events. IServiceConfig holds persisted per-save-set state keyed by save set id and task id,
 * alongside account, computer, credential, proxy, event, update and OAuth operations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.OAuth;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ServiceCommon.Business
{
    /// <summary>
    /// Status and BackupOrder are the only settable properties. Everything else changes through
    /// methods such as SetPreferences, SetBackupSelection or SetScheduleTasks.
    /// </summary>
    public interface ISaveSet
    {                   
        IUserInfo UserInfo { get; }
        bool IsBackupOffline { get; }
        ISaveSetPreferences SaveSetPreferences { get; }
        IProcessControl CurrentProcess { get; }
        SynchronizationState SynchronizationState { get; }
        void SetPreferences(ISaveSetPreferences preferences);
        void DeleteAllSelectionItems();

        string SaveSetName { get; }
        long SaveSetID { get; }
        /// <summary>
        /// The task id selects which schedule task the backup belongs to. isScheduled separates
        /// scheduled runs from other triggers.
        /// </summary>
        void Backup(Guid taskId, bool isScheduled);
        void Restore(IMessage client, string restorePath, RestoreOptions restoreOptions);
        /// <summary>
        /// Waits at most timeout and returns whether the transfer ended.
        /// </summary>
        bool WaitTransferEnd(int timeout);
        void AddReports(IEnumerable<IReportInfo> reports);
        void CancelDownloadReport();
        bool IsDisconnectable { get; }
        string DisconnectedStoragePath { get; }
        void DisposeDiskAnalyzer();
        SaveSetStatus Status { get; set; }
        /// <summary>
        /// Two overloads. This one takes a remoting client and returns nothing. The next one takes
        /// separate selection and analysis filters and returns counts keyed by
        /// SelectionAnalysisCounterType.
        /// </summary>
        void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IList<FileFilter> fileFilters);
        IDictionary<SelectionAnalysisCounterType, long> AnalyzeSelection(IList<ISelectionItem> selections, IList<FileFilter> selectionFilters, IList<FileFilter> analysisFilters);
        void CancelSelectionAnalysis();
        /// <summary>
        /// The file and folder results both take filters plus a property name and direction used
        /// for sorting.
        /// </summary>
        IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, ListSortDirection sortDirection);
        void SetLocalStoragePath(string newPath);
        void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters);
        void Sync();
        string GetLastSnapshotHash(Guid taskId);
        SaveSetElement SaveSetElement { get; }
        IList<IScheduleTask> GetScheduleTasks();
        int BackupOrder { get; set; }
        SaveSetType SaveSetType { get; }
        SaveSetStorageType StorageType { get; }
        string LocalStoragePath { get; }
        /// <summary>
        /// letterDrive is optional and defaults to null.
        /// </summary>
        List<SnapshotElement> GetSnapshotList(string letterDrive = null);
        /// <summary>
        /// Two overloads: one without a task id and one restricted to a given task.
        /// </summary>
        SnapshotElement GetLastSnapshot();
        SnapshotElement GetLastSnapshot(Guid taskId);
        /// <summary>
        /// The snapshot is identified by both its numeric id and its hash bytes.
        /// </summary>
        void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash);
        bool CheckForBackup();
        bool CheckForRestore();
        bool CheckForSync();
        IList<IReportInfo> GetBackupsInfos();
        bool LoadLastSnapshot(IRemotingClient client, Guid taskId);
        IList<ISelectionItem> GetBackupSelections();
        IList<ISelectionItem> GetSelectionsWithFilters();
        void SetBackupSelection(IList<ISelectionItem> selectionItems);
        void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples);
        void SetScheduleTasks(IList<IScheduleTask> tasksList);

    }

    /// <summary>
    /// Extends IApplicationEventLogger, so implementations also log application events.
    /// </summary>
    public interface IService : IApplicationEventLogger
    {
        bool Poll();
        void ResumeAbortedBackups(bool forceResume);
        void CheckSoftwareInstallInfos();
        /// <summary>
        /// User actions arrive as an XML string. Commands arrive as UserCommand objects through
        /// AddUserCommand.
        /// </summary>
        void AddUserAction(string xmlAction);
        void AddUserCommand(UserCommand command);
        void ForceCSPolling();
    }

    public interface IServiceConfig
    {
        /// <summary>
        /// VMware CBT disk info is stored per save set, task and machine reference.
        /// </summary>
        List<VMwareDiskInfo> GetVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef);
        void SaveVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef, List<VMwareDiskInfo> vMwareDiskInfos);

        /// <summary>
        /// Clears USN info for a save set with respect to the given snapshot. Get and Save work per
        /// save set and task.
        /// </summary>
        void ResetNtfsUsnInfo(long saveSetId, SnapshotElement snapshot);
        List<NtfsUsnInfo> GetNtfsUsnInfos(long saveSetId, Guid taskId);
        void SaveNtfsUsnInfos(long saveSetId, Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos);

        /// <summary>
        /// Reads the last snapshot hash stored by SaveLastSnapshotHash for the same save set and
        /// task pair.
        /// </summary>
        string GetLastSnapshotHash(long saveSetId, Guid taskId);
        void SaveLastSnapshotHash(long saveSetId, Guid taskId, string snapshotHash);
        void DoCSPolling();

        void SaveScheduleTasks(long saveSetId,  List<Guid> tasksId);

        void UpdateSaveSetStatus(long saveSetId, SaveSetStatus saveSetStatus);
        StorageInfo GetStorageInfo(SaveSetStorageType storageType);
        ComputerElement GetComputer();
        void SetSynchronizationState(long saveSetId, SynchronizationState value);
        
        void SaveToCache();
        void AddSaveset(SaveSetElement savesetElement);

        bool InstallUpdate(SoftwareInstallMethod method);
        /// <summary>
        /// Authenticate and AuthenticateSilently both report success as a bool.
        /// CancelAuthentication stops an authentication in progress.
        /// </summary>
        bool Authenticate();
        bool AuthenticateSilently();
        void CancelAuthentication();
        IUserInfo UserInfo { get; }
        bool CheckPassPhraseSignature(string passPhrase);
        /// <summary>
        /// Returns a string built from the chosen encryption mode and pass phrase.
        /// </summary>
        string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase);
        void SetUserReportInfo(ReportAlert userReportConfig);
        IList<ComputerElement> GetListComputers();
        void UpdateComputer(string computerId, string computerName, string computerAddress, bool local);
        ComputerElement CreateComputer(string computerName, string computerAddress);
        void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType);
        void DeleteSaveSet(long saveSetId, string saveSetName);
        void TestConnection();
        /// <summary>
        /// When onlyActiveSaveSets is true, only active save sets are returned.
        /// </summary>
        IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets);
        string ProductName { get; set; }

        IEnumerable<ImpersonationCredentials> GetKnownIdentities();
        IEnumerable<PathCredentials> GetPathIdentities();
        void AddOrUpdateKnownIdentity(ImpersonationCredentials cred);
        void RemoveKnownIdentity(ImpersonationCredentials cred);
        void AddOrUpdatePathIdentity(PathCredentials pathCredentials);
        void RemovePathIdentity(PathCredentials pathCredentials);

        IEnumerable<FileGroup> GetFileGroups();

        bool ChangeProxySettings(bool useProxy, string proxyHostName, int proxyTcpPort, string proxyUserName, string proxyPassword, string proxyDomain);
        IList<ApplicationEvent> GetEvents(DateTime fromDate);
        /// <summary>
        /// notify defaults to true.
        /// </summary>
        void AddEvent(ApplicationEvent appEvent, bool notify = true);
        void ResetEncryptionPassword();
        /// <summary>
        /// scheduleNow defaults to false and encryptionKey to null.
        /// </summary>
        void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false, string encryptionKey = null);
        void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore);
        bool SaveConfiguration();
        /// <summary>
        /// The message comes back through the out parameter alongside the UpdateInfo result.
        /// </summary>
        UpdateInfo CheckForUpdate(out string updateMessage);
        bool UpdateSoftware(SoftwareInstallMethod method);
        bool RefreshSaveSetStatus();
        void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter);
        IList<long> GetRestoreOfflineSaveSets(string driveLetter);
        void InitBackupStatusTimer(bool value=true);
        void RefreshSaveSets();
        SoftwareConfig GetSoftwareConfiguration();
        void InitNtfsUsnInfos(long saveSetId);
        SynchronizationState GetSynchronizationState(long saveSetId);
        void SetPreferencesOAuthToken(OAuthTokenCredentials credentials);
        /// <summary>
        /// Produces a start URI and a state string. GetOAuthTokenFromRedirect takes a redirect URI
        /// together with a state string of the same kind.
        /// </summary>
        void GetOAuthLoginUrl(out Uri startUri, out string state);
        OAuthTokenCredentials GetOAuthTokenFromRedirect(Uri redirectUri, string state);
    }
}
