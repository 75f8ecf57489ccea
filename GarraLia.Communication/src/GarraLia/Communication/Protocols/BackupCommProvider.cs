using System;
using System.IO;
using System.Linq;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.Utils;
using Unity;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// The client implement backup communication provider interface.
    /// It will call the web client function to icomunicate to the server.
    /// </summary>
    public class BackupCommProvider : CommProviderBase, IBackupCommProvider
    {
        protected readonly ISaveSet SaveSet;
        /// <summary>
        /// This supplies the task id, frequency and cron expression for every report and snapshot
        /// call tied to the current task.
        /// </summary>
        protected readonly ScheduleInfo Schedule;

        /// <summary>
        /// Generate a BackupCommProvider object
        /// </summary>
        /// <param name="protocolProvider"> Http protocol provider.
        /// <param name="saveSet"> SaveSet object.
        /// <returns> BackupCommProvider object.</returns>
        public BackupCommProvider(IHttpProtocolProvider protocolProvider, ISaveSet saveSet, IUnityContainer container, ScheduleInfo scheduleInfo)
            : base(saveSet.SaveSetName, saveSet.SaveSetID, protocolProvider, container, true)
        {
            // A null saveSet throws in the base constructor call before this body runs. A null
            // scheduleInfo is accepted here but fails later on the first Schedule access.
            SaveSet = saveSet;
            Schedule = scheduleInfo;
            // SyncCommProvider assigns this field again in its own constructor, so the last
            // assignment decides the logger name.
            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Send a database and a zip file to the storage server.
        /// </summary>
        /// <param name = "snapshotDbVersion">DB version of the zip file to be sent.</param>
        /// <param name = "snapshotStream">Stream of the zip file to be sent. This file is the new snapshot to be saved.</param>
        /// <param name = "blockHashRef">Reference to the block hash of saveset.</param>
        /// <param name = "backupsInfo">Data related to the backup.</param>
        /// <param name="reportStream">Stream containing all the report of actions</param>
        /// <param name = "progressHandler">Event handler of the form progressHandler(long progress)</param>
        /// <returns>Snapsot data created or updated</returns>
        public virtual SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream snapshotStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef,
            BackupsInfo backupsInfo, Stream reportStream, ProgressHandler progressHandler)
        {
            // EndTime is read as ticks (100 ns units since 0001-01-01). For example, 0 gives
            // DateTime.MinValue, and a negative value throws ArgumentOutOfRangeException before
            // anything is sent.
            var report = new EndBackupReport
            {
                UID = UUID,
                Actions = backupsInfo.GetEndReportActions().ToArray(),
                ClientDate = new DateTime(backupsInfo.EndTime),
                Result = (int)backupsInfo.Result,
                DeleteFilesSize = backupsInfo.TotalBytesRemoved,
                SnapshotFilesSendSize = backupsInfo.BytesTransferred,
                SnapshotFilesSize = backupsInfo.SnapshotFilesSize,
                SnapshotFilesCount = backupsInfo.SnapshotFilesCount,
                SnapshotDbVersion = snapshotDbVersion,
                SnapshotHashRaw = snapshotHash,
                BlockHashRef = blockHashRef,
                SequenceHashRef = sequenceHashRef
            };
            // This is logged before the upload, so the actions are recorded even if the send
            // fails. Actions were materialised with ToArray, so the logged set matches the
            // serialised set.
            LogReportAction("Backup report action", report.Actions);

            // Both readers are disposed when the call returns or throws, so the provider must
            // consume them before returning. snapshotStream and reportStream are not disposed
            // here; the caller keeps ownership of them.
            using (var stream = GetStreamReaderFromJson(report))
            using (var scheduleStream = GetStreamReaderFromJson(Schedule))
                return ProtocolProvider.SendSnapshot(SavesetId, Schedule.TaskId, UUID, scheduleStream, stream, snapshotStream, reportStream, progressHandler);
        }

        /// <summary>
        /// The saveset id is added here. Both streams stay owned and disposed by the caller.
        /// </summary>
        public virtual void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            ProtocolProvider.SendBlocks(processControl, headerStream, contentStream, SavesetId, progressHandler);
        }

        /// <summary>
        /// The same ownership rule applies as in SendBlocks: the caller disposes both streams.
        /// </summary>
        public virtual void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            ProtocolProvider.SendSequences(processControl, headerStream, contentStream, SavesetId, progressHandler);
        }


        /// <summary>
        /// Send the system information, using the protocol.
        /// </summary>
        /// <param name="systemInfo">The system information to send.</param>
        public virtual void SendSystemInfo(SystemInfo systemInfo)
        {
            ProtocolProvider.SendSystemInfo(systemInfo);
        }

        /// <summary>
        /// Send a request to attach the saveset to the specified on-demand backup.
        /// </summary>
        /// <param name="demandId">The identifier of the demand to attach the saveset to.</param>
        public virtual void AttachSaveSetToBackupOfflineDemand(long demandId)
        {
            ProtocolProvider.AttachSaveSetToBackupOfflineDemand(demandId, SavesetId);
        }

        /// <summary>
        /// Send alerts 
        /// </summary>
        /// <param name="alertInfo">Information about the alerts</param>
        public virtual void SendAlerts(AlertInfo alertInfo)
        {
            ProtocolProvider.SendAlerts(SavesetId, UUID, alertInfo);
        }

        /// <summary>
        /// Updates a snapshot
        /// </summary>
        /// <param name="id">Snapshot identifier</param>
        /// <param name="snapshotDbVersion">Adding / Removing tasks</param>
        /// <param name="dbStream">Database content</param>
        public virtual void UpdateSnapshot(long id, long snapshotDbVersion, Stream dbStream, byte[] hash)
        {
            ProtocolProvider.UpdateSnapshot(SavesetId, id, snapshotDbVersion, dbStream, hash);
        }

        /// <summary>
        /// Get/set the basesnapshot of a backup/sync.
        /// </summary>
        public string BaseSnapshot
        {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// Send begin backup report to server.
        /// </summary>
        /// <param name="reportMethod">Method flag of report</param>
        /// <param name="reportType">Type of process to report</param>
        /// <param name="begintime">Begin time for the action to report</param>
        public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            // Like SendSnapshot, begintime is read as ticks, and an out-of-range value throws
            // before the request.
            var beginReport = new BeginReport
            {
                UID = UUID,
                Method = reportMethod,
                Type = reportType,
                ClientDate = new DateTime(begintime),
                ScheduleFrequency = Schedule.Frequency,
                CronSchedule = Schedule.CronSchedule
            };

            // The reader is disposed after the request returns, or if it throws.
            using (var reportStream = GetStreamReaderFromJson(beginReport))
                ProtocolProvider.SendBeginBackupReport(SavesetId, Schedule.TaskId, UUID, reportStream);
        }

        /// <summary>
        /// Send error report to server.
        /// </summary>
        /// <param name="reportInfo">Report info want to send to server.</param>
        /// <param name="reportStream">Stream of report which was generated by backup</param>
        public override void SendErrorReport(ReportInfo reportInfo, Stream reportStream)
        {
            // This is a plain EndReport with no snapshot sizes, version or hashes, because no
            // snapshot results from a failed run.
            var report = new EndReport();
            report.UID = UUID;
            report.Actions = reportInfo.GetEndReportActions().ToArray();
            report.ClientDate = new DateTime(reportInfo.EndTime);
            report.Result = (int)reportInfo.Result;

            using (var stream = GetStreamReaderFromJson(report))
            {
                ProtocolProvider.SendBackupErrorReport(SavesetId, Schedule.TaskId, UUID, stream, reportStream);
            }
        }

        /// <summary>
        /// Nothing is held open between calls, so finalisation has no work to do.
        /// </summary>
        public override void FinalizeOperation(IProcessControl processControl = null)
        {
        }

        public void SyncLog(Stream stream, string logTime, ProgressHandler onSendFile)
        {
            ProtocolProvider.SyncLog(SavesetId, UUID, stream, logTime, onSendFile);
        }

        public virtual void SyncBlocks(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            ProtocolProvider.SyncBlocks(SavesetId, UUID, header, content, processControl, progressHandler);
        }

        public virtual void SyncSequences(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            ProtocolProvider.SyncSequences(SavesetId, UUID, header, content, processControl, progressHandler);
        }


        /// <summary>
        /// Server: Send restoration report
        /// </summary>
        /// <param name="beginReport">Report of begin time</param>
        /// <param name="endReport">Report of end time</param>
        public void SyncRestorationReport(StreamReader beginReport, StreamReader endReport, Stream dbReport, ProgressHandler progressHandler)
        {
            ProtocolProvider.SyncRestorationReport(SavesetId, UUID, beginReport, endReport, dbReport, progressHandler);
        }

        /// <summary>
        /// The task id comes from the caller, not from Schedule, so one provider can replay
        /// snapshots recorded for other tasks.
        /// </summary>
        public virtual SnapshotCreationInfo SyncSnapshot(Guid taskId, StreamReader scheduleDto, StreamReader beginReport, StreamReader endReport, Stream dbSnapshot, Stream dbReport, ProgressHandler progressHandler)
        {
            return ProtocolProvider.SyncSnapshot(SavesetId, taskId, UUID, scheduleDto, beginReport, endReport, dbSnapshot, dbReport, progressHandler);
        }

        /// <summary>
        /// As with SyncSnapshot, the task id is supplied by the caller instead of Schedule.
        /// </summary>
        public void SyncErrorReport(Guid taskId, StreamReader beginReport, StreamReader errorReport, Stream reportDetail)
        {
            ProtocolProvider.SyncErrorReport(SavesetId, taskId, UUID, beginReport, errorReport, reportDetail);
        }

        /// <summary>
        /// Unlike SendInitialReport, the client date here is the local DateTime.Now at call time
        /// rather than a caller-supplied tick value. The type is always Synchronize.
        /// </summary>
        public void SyncBegin(ReportMethod reportMethod)
        {
            var beginReport = new BeginReport
            {
                UID = UUID,
                Method = reportMethod,
                Type = ReportType.Synchro,
                ClientDate = DateTime.Now,
                ScheduleFrequency = Schedule.Frequency,
                CronSchedule = Schedule.CronSchedule
            };

            using (var reportStream = GetStreamReaderFromJson(beginReport))
                ProtocolProvider.SyncBegin(SavesetId, UUID, reportStream);
        }

        public void SyncEnd(ReportResult synchroResult)
        {
            // Only UID, Result and ClientDate are set. Actions, sizes, versions and hashes keep
            // their defaults in the serialised report.
            var report = new EndBackupReport
            {
                UID = UUID,
                Result = (int)synchroResult,
                ClientDate = DateTime.Now,
            };

            using (var stream = GetStreamReaderFromJson(report))
                ProtocolProvider.SyncEnd(SavesetId, UUID, stream);
        }

        /// <summary>
        /// Download the snapshot of the last backup done for this task.
        /// </summary>
        public virtual void GetLastSnapshot(string dbPathTemp)
        {
            // The task is always Schedule.TaskId. The snapshot is written to dbPathTemp rather
            // than returned.
            ProtocolProvider.GetLastTaskSnapshot(SavesetId, Schedule.TaskId, dbPathTemp);
        }

        /// <summary>
        /// This is tied to Schedule.TaskId. SyncCommProvider adds an overload that takes an
        /// explicit task id.
        /// </summary>
        public virtual string GetLastSnapshotHash()
        {
            return ProtocolProvider.GetLastTaskSnapshotHash(SavesetId, Schedule.TaskId);
        }

        /// <summary>
        /// Only the UUID is sent; no saveset or task id accompanies this alert.
        /// </summary>
        public void SendUsnAlert()
        {
            ProtocolProvider.SendUsnAlert(UUID);
        }

        /// <summary>
        /// Checks if there is already a correct snapshot available on the server.
        /// </summary>
        /// <param name="taskId">The identifier of the synchronization task.</param>
        /// <returns><c>true</c> if the snapshot is up to date.</returns>
        public virtual bool CheckSynchronizedSnapshot(Guid taskId)
        {
            return true;
        }
        public virtual void Initialise(IProcessControl processControl, IProgressEvent progressHelper) { }
    }
}
