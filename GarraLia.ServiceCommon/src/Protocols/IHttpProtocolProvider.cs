/*
 * Declares what the client does against a remote service. It registers computers, manages save
 * sets, sends reports, logs and alerts, and moves blocks, sequences and snapshot databases, most
 * of it keyed by a long save set id. Results come back as typed elements such as ComputerElement
 * and SaveSetElement, while bulk data moves through caller-supplied Streams, often with a
 * ProgressHandler for transfer progress. The three Create*Provider factories build the backup,
 * restore and synchronisation providers. Each of them takes a further IHttpProtocolProvider as
 * proxyProvider, along with a Unity container.
 */
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Information;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using Unity;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface IHttpProtocolProvider
    {
        /// <summary>
        /// Settable id of the current computer; calls such as AttachSaveSetToComputer take no
        /// computer id of their own.
        /// </summary>
        string ComputerId { get; set; }

        /// <summary>
        /// Returns the new ComputerElement; UpdateComputer and DeleteComputer then address a
        /// computer by its string id, not by name.
        /// </summary>
        ComputerElement CreateComputer(string computerName, string computerAddress);

        void UpdateComputer(string computerId, string computerName, string computerAddress);

        void DeleteComputer(string computerId);

        IList<ComputerElement> GetListComputers();

        ComputerElement CheckComputerSerial(string serial);

        /// <summary>
        /// Returns the SaveSetElement for the new save set; the save set calls that follow address
        /// it by its numeric long id.
        /// </summary>
        SaveSetElement CreateSaveSet(string saveSetName, string version, SaveSetStorageType storagetype, SaveSetType saveSetType);

        /// <summary>
        /// Along with the id and name, the caller must also supply the storage type and a local
        /// path.
        /// </summary>
        void DeleteSaveSet(long saveSetId, string saveSetName, SaveSetStorageType storagetype, string localpath);

        void ActivateSaveSet(long saveSetId, string saveSetName);

        void RenameSaveSet(long saveSetId, string newName);

        UpdateInfo CheckForUpdates();

        /// <summary>
        /// Returns the update as a Stream and reports download progress through the handler; no
        /// argument names which update to fetch.
        /// </summary>
        Stream GetUpdate(ProgressHandler progressHandler);

        IUserInfo GetUserInfo();

        void SetUserInfoEncryption(Encryption encryption);

        void SetUserInfoReport(ReportAlert report);

        /// <summary>
        /// A second provider of the same contract, exposed separately from the Proxy setting below.
        /// </summary>
        IHttpProtocolProvider NonProxyInstance { get; }

        IWebProxy Proxy { get; set; }

        void ResetPassword();

        /// <summary>
        /// Tests the proxy passed in rather than the Proxy property, and uses the built-in default
        /// URL when no url is given.
        /// </summary>
        void CheckConnection(IWebProxy proxy, string url = "http://www.google.com");

        void AttachSaveSetToComputer(long saveSetId);

        /// <summary>
        /// True asks only for active save sets, false for all of them.
        /// </summary>
        List<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets);

        void PingServer(bool isBackup);

        /// <summary>
        /// Start and end are nullable, so either end of the time window may be left unset.
        /// </summary>
        void SetLimitSpeed(long transferSpeed, TimeSpan? start, TimeSpan? end);

        /// <summary>
        /// Each Handle*StopDemand method has the (object, EventArgs) shape of EventHandler, so it
        /// can be subscribed directly to a stop event for backup, restore or synchronisation.
        /// </summary>
        void HandleBackupStopDemand(object sender, EventArgs e);

        void HandleRestoreStopDemand(object sender, EventArgs e);

        void HandleSyncStopDemand(object sender, EventArgs e);

        IEnumerable<IReportInfo> GetReports(long saveSetId);

        /// <summary>
        /// The report's JSON is passed as a StreamReader for text, while the report content travels
        /// as a raw Stream.
        /// </summary>
        void SendBackupErrorReport(long saveSetId, Guid taskId, string uuid, StreamReader jsonStream, Stream reportStream);

        void SendErrorReport(long saveSetId, ReportType reportType, StreamReader jsonStream);

        void SendSystemInfo(SystemInfo systemInfo);

        void SendSoftwareInstallInfos(SoftwareInstallInfo info);

        void SendUserLog(Stream logStream);

        void SendUserCommandsLog(Stream commandsStream);

        void ResetConnection();

        void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup, bool authorizeRestore);

        bool CheckUserProfilePassword(UserProfile profile, string email, string password);

        void ResetUserProfilePassword(UserProfile profile);

        /// <summary>
        /// The version is sent as an int, but GetAccountConfigurationVersion returns it as a
        /// string.
        /// </summary>
        void SendAccountConfiguration(StreamReader jsonStream, int configVersion);

        Stream GetAccountConfiguration();

        string GetAccountConfigurationVersion();

        void SendLog(long saveSetId, Stream logStream, string time = "");

        void SendAlerts(long savesetId, string reportUID, AlertInfo alertInfo);

        event EventHandler onStopWrite;

        IBackupCommProvider CreateBackupProvider(IHttpProtocolProvider proxyProvider, ISaveSet saveSet, IUnityContainer container, ScheduleInfo schedule);

        IRestoreCommProvider CreateRestoreProvider(IHttpProtocolProvider proxyProvider,
                                                   IUnityContainer container,
                                                   SaveSetElement saveSet,
                                                   string localStoragePath,
                                                   bool isRestoreOffline,
                                                   bool isDisconnected,
                                                   string disconnectedStoragePath);

        ISyncCommProvider CreateSynchronisationProvider(IHttpProtocolProvider proxyProvider,
                                                        ISaveSet saveSet,
                                                        IUnityContainer container,
                                                        ScheduleInfo schedule);

        /// <summary>
        /// Blocks and sequences follow one pattern: Send* uploads a header stream and a content
        /// stream under an IProcessControl, Get*ByHash fetches items named by byte[] hashes into
        /// the caller's stream, and Get*Referential writes the save set's referential into
        /// refStream.
        /// </summary>
        ReferentialHashes GetReferentialHashes(long saveSetId);

        void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, long savesetId, ProgressHandler progressHandler);

        /// <summary>
        /// Unlike GetSequencesByHash, this call also takes a target and reports progress.
        /// </summary>
        void GetBlocksByHash(IProcessControl processControl, long target, IEnumerable<byte[]> blocks, long savesetId, string jobId, Stream blockStream, ProgressHandler progressHandler);

        void GetBlockReferential(long savesetId, Stream refStream);

        void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, long savesetId, ProgressHandler progressHandler = null);

        void GetSequencesByHash(IProcessControl processControl, IEnumerable<byte[]> sequences, long savesetId, string jobId, Stream sequenceStream);

        void GetSequenceReferential(long savesetId, Stream refStream);

        void SendRestorationReport(long saveSetId, string jobId, StreamReader dtoStream, Stream dbStream, ProgressHandler progressHandler);

        /// <summary>
        /// Sends the schedule and report DTOs along with the snapshot and report databases, and
        /// returns a SnapshotCreationInfo.
        /// </summary>
        SnapshotCreationInfo SendSnapshot(long saveSetId, Guid taskId, string uuid, StreamReader dtoScheduleStream, StreamReader dtoStream, Stream snapshotStream, Stream reportStream, ProgressHandler progressHandler);

        List<SnapshotElement> GetSnapshotsList(long saveSetId);

        DateTime GetLastAnalysisDate(long saveSetId);

        /// <summary>
        /// Writes the snapshot to the file path dbPathTemp instead of returning a Stream;
        /// GetLastTaskSnapshot does the same for a task's latest snapshot.
        /// </summary>
        void GetSnapshot(long saveSetId, long snapshotId, string dbPathTemp);

        void GetLastTaskSnapshot(long saveSetId, Guid taskId, string dbPathTemp);

        /// <summary>
        /// The offline calls are keyed by a long demand id; GetBackupOfflineDemandeId provides one,
        /// and AttachSaveSetToBackupOfflineDemand links a save set to it.
        /// </summary>
        void EndOfflineRestore(long demandId);

        List<long> GetRestoreOfflineSaveSets(long demandId);

        long GetBackupOfflineDemandeId();

        void AttachSaveSetToBackupOfflineDemand(long demandId, long saveSetId);

        String ProductName { get; set; }

        /// <summary>
        /// Returns the hash as a string, whereas UpdateSnapshot takes a snapshot hash as a byte
        /// array.
        /// </summary>
        string GetLastTaskSnapshotHash(long saveSetId, Guid taskId);

        BackupConfig GetSaveSetConfig(long saveSetId);

        List<SaveSetElement> GetSaveSetsForComputer(string computerId);

        SoftwareConfig GetSoftwareConfiguration();

        void MigrateUserInfoEncryption();

        /// <summary>
        /// Replaces a stored snapshot's database with dbStream, giving its database version and
        /// hash.
        /// </summary>
        void UpdateSnapshot(long saveSetId, long snapshotId, long snapshotDbVersion, Stream dbStream, byte[] snapshotHash);

        void SendUsnAlert(string uuid);

        void SendBeginBackupReport(long saveSetId, Guid taskId, string uuid, StreamReader jsonStream);

        void SendBeginRestoreReport(long saveSetId, string jobId, StreamReader jsonStream);

        /// <summary>
        /// The Sync* calls mirror the backup and restore transfers, but each one is keyed by a
        /// syncUid string as well as the save set id.
        /// </summary>
        void SyncBegin(long savesetId, string syncUid, StreamReader dtoStream);

        void SyncEnd(long savesetId, string syncUid, StreamReader dtoStream);

        void SyncErrorReport(long savesetId, Guid taskId, string syncUid, StreamReader beginReport, StreamReader errorReport, Stream reportDetail);

        SnapshotCreationInfo SyncSnapshot(long savesetId, Guid taskId, string syncUid, StreamReader dtoSchedule,
                                 StreamReader beginReport, StreamReader endReport, Stream dbSnapshot, Stream dbReport, ProgressHandler progressHandler);

        void SyncRestorationReport(long savesetId, string syncUid, StreamReader beginReport, StreamReader dtoStream, Stream dbStream, ProgressHandler progressHandler);

        void SyncSequences(long savesetId, string syncUid, Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler);

        void SyncBlocks(long savesetId, string syncUid, Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler);

        void SyncLog(long savesetId, string syncUid, Stream stream, string logTime, ProgressHandler onSendFile);

        /// <summary>
        /// Both deletions return a StorageInfo; DeleteScheduledTask takes a list of task ids in one
        /// call.
        /// </summary>
        StorageInfo DeleteSnapshot(long saveSetId, long snapshotId, Guid taskId);

        StorageInfo DeleteScheduledTask(long saveSetId, List<Guid> taskIds);

        /// <summary>
        /// A yes/no check that goes with GetNextControlStationAction; UpdateControlStationAction
        /// reports a state string back by the action's id.
        /// </summary>
        bool HasNextControlStationAction();

        ControlStationAction GetNextControlStationAction();

        void UpdateControlStationAction(long actionId, string state);

        /// <summary>
        /// Read-only here; nothing in this contract sets it.
        /// </summary>
        bool IsDisconnected { get; }

        void DownloadConfigurationReport(string filename);

        /// <summary>
        /// Counterpart of GetLastAnalysisDate for the same save set.
        /// </summary>
        void SetLastAnalysisDate(long saveSetId, DateTime lastAutomaticAnalysisDate);
    }
}
