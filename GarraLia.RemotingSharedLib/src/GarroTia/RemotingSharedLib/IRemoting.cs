/*
 * Declares the remoting contracts a client uses to reach the server. IRemotingServer is the entry
 * object: GetRemotingConfig and GetRemotingSaveSetManager hand out the configuration object and
 * the save-set manager. A client registers with Connect(caller), unregisters with
 * Disconnect(caller), and can call Poll to check that the server is still reachable. Members
 * marked OneWay return at once with no result and pass back no server exception, so their output
 * can only reach the caller through the IRemotingClient argument. IRemotingConfig also stores
 * incremental-backup state such as snapshot hashes, NTFS USN data and VMware CBT data, keyed by
 * save-set id and task id.
 */
using System;
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Securities;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.RemotingProxyClasses;

using GarroTia.RemotingSharedLib.Utils;
using System.IO;
using Task = GarroTia.RemotingSharedLib.Business.SaveSetContent.IScheduleTask;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using System.Linq;
using System.Xml.Serialization;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using System.Runtime.Remoting.Messaging;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarraLia.Localization;
using GarraLia.Localization.BusinessException;
using GarraLia.Utils.Helpers;
using ApplicationException = GarraLia.Localization.BusinessException.ApplicationException;
using static GarroTia.RemotingSharedLib.Constants.ConstantsBusiness;

namespace GarroTia.RemotingSharedLib
{
	/// <summary>
	/// Configuration and account operations on the server. Several members form get/save pairs over
	/// the same stored values, so a value written by a Save method is read back by the matching Get
	/// method with the same keys.
	/// </summary>
	public interface IRemotingConfig
    {
        bool Authenticate(string userName, string password, string language);
        bool AuthenticateSilently();
        bool ChangePassword(string newPassword);
        void SetPassword(string password);
        IUserInfo UserInfo { get; }
        IApplicationPreferences ApplicationPreferences { get; set; }
        bool CheckPassPhraseSignature(string passPhrase);
        /// <summary>
        /// This overload takes an explicit mode and pass phrase and returns a string. The
        /// parameterless overload below takes no input, so it can only work from state the server
        /// already holds.
        /// </summary>
        string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase);
        void SetUserEncryptionInfo();
        void SetUserReportInfo();
        string GetMotherBoardSerial();
        IList<ComputerElement> GetListComputers();
        void UpdateComputer(string computerId, string computerName, string computerAddress, bool local);
        void DeleteComputer(string computerId);
        ComputerElement CreateComputer(string computerName, string computerAddress);
        ComputerElement GetComputer();
        /// <summary>
        /// Returns nothing, so a caller that needs the new save set's id has to look it up
        /// afterwards, for example through GetSaveSets.
        /// </summary>
        void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType);
        void DeleteSaveSet(long saveSetId, string saveSetName);
        ComputerElement CheckComputer(string serial);
        void TestConnection();
        IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets);
        string ProductName { get; set; }
        IEnumerable<ImpersonationCredentials> GetKnownIdentities();
        IEnumerable<PathCredentials> GetPathIdentities();
        void AddOrUpdateKnownIdentity(ImpersonationCredentials cred);
        void RemoveKnownIdentity(ImpersonationCredentials cred);
        void AddOrUpdatePathIdentity(PathCredentials pathCredentials);
        void RemovePathIdentity(PathCredentials pathCredentials);
        IEnumerable<FileGroup> GetFileGroups();
        FileGroup GetDefaultFileGroup(string groupId);
        void AddOrUpdateFileGroup(FileGroup group);
        void RemoveFileGroup(FileGroup group);
        /// <summary>
        /// All six proxy values travel together, so a caller changing one setting has to resend the
        /// others as they are.
        /// </summary>
        bool ChangeProxySettings(bool useProxy, string proxyHostName, int proxyTcpPort, string proxyUserName, string proxyPassword, string proxyDomain);
        IList<ApplicationEvent> GetEvents(DateTime fromDate);
        void AddEvent(ApplicationEvent appEvent);
        void ResetEncryptionPassword();
        void SendUserLog();
        /// <summary>
        /// The path overload returns bool?, so a caller must handle three outcomes (true, false and
        /// null), unlike the overload below, which returns plain bool.
        /// </summary>
        bool? CheckCredentials(string path, ImpersonationCredentials credentials);
        bool CheckCredentials(ImpersonationCredentials credentials);
        bool CheckServiceCredentials(string domain, string userName, string password);
        /// <summary>
        /// IRemotingServer declares the same AddUserAction and AddUserCommand pair, so user actions
        /// can be sent through either object.
        /// </summary>
        void AddUserAction(string xmlAction);
        void AddUserCommand(UserCommand command);
        StorageInfo GetStorageInfo(SaveSetStorageType storageType);
        void ExportConfiguration(string filePath, IList<SaveSetElement> saveSets, bool setConfig);
        void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false);
        void SetUserProfileAccess(bool isRestricted, string email, string password);
        bool CheckUserProfilePassword(UserProfile profile, string email, string password);
        void ResetUserProfilePassword(UserProfile profile);
        bool SynchronizeConfiguration();
        bool SaveConfiguration();
        void ReloadApplicationPreferences();
        bool UpdateSoftware(IMessage client, SoftwareInstallMethod method);
        /// <summary>
        /// Returns the update info and also gives a message through the out parameter, which every
        /// return path must assign.
        /// </summary>
        GarroTia.RemotingSharedLib.Business.Communication.UpdateInfo CheckForUpdate(out String updateMessage);
        bool UpdateSoftware(SoftwareInstallMethod method);
        bool RefreshSaveSetStatus();
        void UpdateSaveSetStatus(long saveSetId, SaveSetStatus saveSetStatus);
        /// <summary>
        /// Both offline-restore members take a drive letter as a string. The list of save-set ids
        /// returned by GetRestoreOfflineSaveSets has the same type as the list passed in here.
        /// </summary>
        void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter);
        IList<long> GetRestoreOfflineSaveSets(string driveLetter);
        long GetBackupOfflineDemandeId();
        void InitBackupStatusTimer(bool value = true);
        void RefreshSaveSets();
        IList<SaveSetElement> GetSaveSetsForComputer(string computerId);
        SoftwareConfig GetSoftwareConfiguration();
        void InitNtfsUsnInfos(long saveSetId);
        IImportConfigResult ImportConfiguration(Stream stream);
        /// <summary>
        /// The snapshot hash is kept per save set and per schedule task id. GetAllLastSnapshotHash
        /// returns every hash stored for one save set, across its tasks.
        /// </summary>
        void SaveLastSnapshotHash(long saveSetId, Guid taskId, string snapshotHash);
        string GetLastSnapshotHash(long saveSetId, Guid taskId);
        List<string> GetAllLastSnapshotHash(long saveSetId);
        /// <summary>
        /// Stores USN records for one save set and task; GetNtfsUsnInfos reads them back with the
        /// same two keys.
        /// </summary>
        void SaveNtfsUsnInfos(long saveSetId, Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos);
        List<NtfsUsnInfo> GetNtfsUsnInfos(long saveSetId, Guid taskId);
        void SetSynchronizationState(long saveSetId, SynchronizationState value);
        SynchronizationState GetSynchronizationState(long saveSetId);
        void SaveScheduleTasks(long saveSetId, List<Guid> tasksId);
        void ResetAutoImport();
        List<CustomApplication> GetCustomApplications();
        CustomApplication GetCustomApplication(string path);
        void SetCustomApplications(List<CustomApplication> customApplications);
        void TestCustomApplication(CustomApplication customApplication);
        List<string> GetSystematicExtensions();
        void SetSystematicExtensions(List<string> customApplications);
        /// <summary>
        /// This reset is keyed by save set and snapshot rather than by task id.
        /// </summary>
        void ResetNtfsUsnInfo(long saveSetId, SnapshotElement snapshot);
        /// <summary>
        /// VMware CBT data adds a third key, the machine's managed-object reference, so one task
        /// can hold data for several machines.
        /// </summary>
        void SaveVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef, List<VMwareDiskInfo> vMwareDiskInfos);
        List<VMwareDiskInfo> GetVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef);

        /// <summary>
        /// Encrypt a string with the pass phrase
        /// </summary>
        string EncryptPasswordByPassPhrase(string text);
        string DecryptPasswordByPassPhrase(string text);
        void DoBreadPolling();
    }

    /// <summary>
    /// Represents a remoting connection to the remote server
    /// </summary>
    /// <remarks>
    /// This interface doesn't derive from IRemotingServer because it provides
    /// special manner of connecting and disconnecting
    /// </remarks>
    public interface IRemotingProxy
    {
        /// <summary>
        /// Subscribes the client to the remote server
        /// </summary>
        void Connect();

        /// <summary>
        /// Unsubscribes the client from alert to the remote server
        /// </summary>
        void Disconnect();
    }

    /// <summary>
    /// Represents a remoting connection to the server's save set manager
    /// </summary>
    public interface IRemotingSaveSetManager : IProcessControl
    {
        ISaveSetPreferences DefaultSaveSetPreferences { get; }

        bool TransferInProgress { get; }

        IRemotingSaveSet CreateDummyRemotingSaveSet();
        /// <summary>
        /// Creates the save set from an existing SaveSetElement; backupOrder is a plain int placed
        /// among the other settings.
        /// </summary>
        IRemotingSaveSet CreateRemotingSaveSet(SaveSetElement element, string computerId, bool isBackupOffline, int backupOrder, string storagepath, SaveSetType saveSetType);

        IRemotingSaveSet GetRemotingSaveSet(long saveSetId);

        IList<IRemotingSaveSet> GetSaveSetList();

        Dictionary<long, IRemotingSaveSet> GetRemotingSaveSets();

        IList<long> GetSaveSetListNames();
        /// <summary>
        /// Loads the list of all save sets in thread mode
        /// </summary>
        [OneWay]
        void LoadSaveSetsAsync(IRemotingClient client);

        /// <summary>
        /// Finds a save set by name, whereas GetRemotingSaveSet looks one up by numeric id.
        /// </summary>
        IRemotingSaveSet FindSaveSet(string saveSetName);
        /// <summary>
        /// Renames by id from the manager. IRemotingSaveSet also has a RenameSaveSet that takes
        /// only the new name.
        /// </summary>
        void RenameSaveSet(long saveSetId, string newName);
    }

    /// <summary>
    /// Represents a remoting connection to the server
    /// </summary>
    public interface IRemotingServer : IApplicationEventLogger
    {
        /// <summary>
        /// A client may periodically call Poll() in order to
        /// look-up for server availability
        /// </summary>
        bool Poll();

        /// <summary>
        /// Takes the client object itself, unlike IRemotingProxy.Connect, which takes no argument.
        /// </summary>
        void Connect(IRemotingClient caller);

        void Disconnect(IRemotingClient caller);

        // Returns the remote SaveSetsManager instance
        IRemotingSaveSetManager GetRemotingSaveSetManager();

        IRemotingConfig GetRemotingConfig();

        /// <summary>
        /// Returns before the search finishes, so any matches can only come back through the client
        /// argument.
        /// </summary>
        [OneWay]
        void Search(string searchText, IRemotingClient client);

        [OneWay]
        void Search(string searchText, int savesetId, IRemotingClient client);

        /// <summary>
        /// Also one-way, so the caller is not told whether a search was running when it was
        /// cancelled.
        /// </summary>
        [OneWay]
        void CancelSearch();

        [OneWay]
        void ResumeAbortedBackups(bool forceResume);

        bool CheckActiveOrPendingTransfer();
        void StandByScheduler();
        void StartScheduler();
        void PauseAll();
        void ResumeAll();
        void SaveDiagnosticTestReport(String report);
        void CheckSoftwareInstallInfos();
        void AddUserAction(string xmlAction);
        void AddUserCommand(UserCommand command);
        DiskUsageInfo GetDiskUsage(string path);
        /// <summary>
        /// Read-only pause flag; PauseServer and ContinueServer are the members that change it.
        /// </summary>
        bool IsServerPaused { get; }
        void PauseServer();
        void ContinueServer();
        void ShutdownNow();
        void ShutdownAbort();
        IPreferencesManager PreferencesManager { get; set; }
        /// <summary>
        /// One MTU getter returns a preferred value; the other getter and the setter below handle
        /// the connected adapter's value as plain ints.
        /// </summary>
        int GetPreferredMtu();
        int GetConnectedAdapterMtu();
        void SetConnectedAdapterMtu(int mtu);
        GarroTia.RemotingSharedLib.Business.Communication.ReportStatusInfo GetReportStatusInfo();
        /// <summary>
        /// Passes one user's folder locations in a single call, keyed by the user's SID string.
        /// </summary>
        void SetUserPaths(string userSID, string appData, string localAppData, string favorite, string userProfile);
        IEnumerable<VolumeInformations> GetDisksAndVolumes();
        IEnumerable<VssSelectedComponent> GetVssComponents(IList<Guid> writers);
        DirectoryItem GetFolderInfo(string path);
        void SetDriveWatchers();
        bool IsFolderWritable(string path);
        IList<string> VssRestorableGroups { get; }
        void RaiseBreadUpdated();
    }
}
