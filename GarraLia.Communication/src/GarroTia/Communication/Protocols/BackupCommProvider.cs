/*
 * Wraps an HTTP protocol provider for one saveset and one schedule, and passes each backup
 * operation on with the saveset id, the UUID value and, where needed, the schedule's task id.
 * Report-bearing calls build a report object from timing and result data first. These are begin,
 * snapshot end, error, and sync begin and end. Each report is turned into a JSON reader by
 * GetStreamReaderFromJson, and that reader is disposed once the provider call returns. Block,
 * sequence, log and alert transfers go straight through with the stored ids. The schedule captured
 * at construction supplies the task id, frequency and cron schedule, and is itself serialized when
 * a snapshot is sent.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using GarroTia.Business;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using log4net;
using Microsoft.Practices.Unity;

namespace GarroTia.Communication.Protocols
{
    /// <summary>
    /// The backup protocol class.
    /// </summary>
    public class BackupCommProvider : CommProviderBase, IBackupCommProvider
    {
        #region Attributes

        /// <summary>
        /// The saveset.
        /// </summary>
        protected readonly ISaveSetExt SaveSet;

        /// <summary>
        /// The scheduler info
        /// </summary>
        private readonly ScheduleInfo _schedule;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of SessionProtocolProvider.
        /// </summary>
        /// <param name="protocolProvider">The protocol provider.</param>
        /// <param name="saveSet">The saveset.</param>
        /// <param name="container">Dependency injection container</param>
        /// <param name="scheduleInfo">The schedule</param>
        public BackupCommProvider(IHttpProtocolProvider protocolProvider, ISaveSetExt saveSet, IUnityContainer container, ScheduleInfo scheduleInfo)
            : base(saveSet.SaveSetName, saveSet.SaveSetID, protocolProvider, container, true)
        {
            // The logger is named for this class; SyncCommProvider assigns Logger again after this
            // constructor runs, so its instances log under their own name.
            Logger = LogManager.GetLogger("BackupCommProvider");
            // Protected so derived providers can read saveset settings, such as SyncCommProvider
            // reading the disconnect flag and storage path.
            SaveSet = saveSet;
            // The schedule is stored without a null check, yet SendSnapshot, SendInitialReport,
            // SendErrorReport, SyncBegin, GetLastSnapshot and GetLastSnapshotHash all read its
            // members, so callers must pass a non-null schedule.
            _schedule = scheduleInfo;
        }

        #endregion

        
        #region Methods

        /// <summary>
        /// Send the snapshot of the session.
        /// </summary>
        /// <param name="snapshotDbVersion"></param>
        /// <param name="snapshotStream">Snapshot databse stream.</param>
        /// <param name="snapshotHash"></param>
        /// <param name="blockHashRef"></param>
        /// <param name="sequenceHashRef"></param>
        /// <exception cref="ConnectionLostException">Connectioin with server lost.</exception>
        /// <returns>Information on the snapshot create.</returns>
        public virtual SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream snapshotStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, Stream reportStream, ProgressHandler progressHandler)
        {
            // EndTime is given to the DateTime constructor as ticks, so it must be in .NET tick
            // units (100 ns since 0001-01-01), not a Unix timestamp. Result is sent as the enum's
            // integer value. Actions are copied into an array so the logged list and the
            // serialized list are the same.
            EndBackupReport endReport = new EndBackupReport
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
            // Actions are logged before the upload, so they are recorded even if the send throws.
            LogReportAction("Backup report action", endReport.Actions);

            // Both readers must stay open until ProtocolProvider.SendSnapshot returns because it
            // reads them; the using blocks dispose them afterwards, also when the call throws.
            using (StreamReader endReportStreamReader = GetStreamReaderFromJson(endReport))
            using (StreamReader scheduleDtoStreamReader = GetStreamReaderFromJson(_schedule))
            {
                // The schedule JSON and end report travel with the snapshot and report streams,
                // which belong to the caller and are not disposed here; the provider's
                // SnapshotCreationInfo is returned unchanged.
                return ProtocolProvider.SendSnapshot(SavesetId, _schedule.TaskId, UUID, scheduleDtoStreamReader, endReportStreamReader, snapshotStream, reportStream, progressHandler);
            }
        }

        /// <summary>
        /// Send the backup.
        /// </summary>
        /// <param name="headerStream">Header stream.</param>
        /// <param name="contentStream">Content stream.</param>
        /// <param name="processControl">Process control to know if backup is interrupted.</param>
        /// <exception cref="ConnectionLostException">Connectioin with server lost.</exception>
        public virtual void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            // Only the stored saveset id is added; header and content streams stay owned by the
            // caller, and processControl is handed through as is.
            ProtocolProvider.SendBlocks(processControl, headerStream, contentStream, SavesetId, progressHandler);
        }

        /// <summary>
        /// Send the backup.
        /// </summary>
        /// <param name="headerStream">Header stream.</param>
        /// <param name="contentStream">Content stream.</param>
        /// <param name="processControl">Process control to know if backup is interrupted.</param>
        /// <exception cref="ConnectionLostException">Connectioin with server lost.</exception>
        public virtual void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            // Same pattern as SendBlocks, but routed to the provider's sequence upload.
            ProtocolProvider.SendSequences(processControl, headerStream, contentStream, SavesetId, progressHandler);
        }

        /// <summary>
        /// Senduser actions logguservice.
        /// </summary>
        /// <exception cref="ConnectionLostException">Connectioin with server lost.</exception>
        public virtual void SendUserActionsLog()
        {
            // Delegates to a static helper given only the protocol provider, so no saveset id or
            // UUID goes with this call.
            UserActionLogHelper.SendUserActionsLog(ProtocolProvider);
        }

        /// <summary>
        /// Send user commands.
        /// </summary>
        public virtual void SendUserCommands()
        {
            // Like SendUserActionsLog, no saveset or schedule data is attached here.
            UserCommandLogger.SendUserCommands(ProtocolProvider);
        }

        /// <summary>
        /// Sends system info.
        /// </summary>
        /// <param name="xmlSystemInfo">The system info document.</param>
        /// <exception cref="ConnectionLostException">Connectioin with server lost.</exception>
        public virtual void SendSystemInfo(XmlDocument xmlSystemInfo)
        {
            // The document is forwarded unchanged and without saveset or UUID.
            ProtocolProvider.SendSystemInfo(xmlSystemInfo);
        }

        /// <summary>
        /// Sends the demand for the last state backup configuration.
        /// </summary>
        public virtual void SaveLastGoodConfiguration()
        {
            // No saveset, schedule or UUID argument is passed.
            ProtocolProvider.SaveLastGoodConfiguration();
        }

        /// <summary>
        /// Atache a saveset to offline demand.
        /// </summary>
        /// <param name="demandId">The demand.</param>
        public virtual void AttachSaveSetToBackupOfflineDemand(long demandId)
        {
            // Pairs the caller's demand id with this provider's saveset id.
            ProtocolProvider.AttachSaveSetToBackupOfflineDemand(demandId, SavesetId);
        }

        /// <summary>
        /// Send alerts.
        /// </summary>
        /// <param name="alertInfo">The alert.</param>
        public virtual void SendAlerts(AlertInfo alertInfo)
        {
            // The alert is tagged with both the saveset id and the UUID.
            ProtocolProvider.SendAlerts(SavesetId, UUID, alertInfo);
        }

        /// <summary>
        /// Update a snapshot
        /// </summary>
        public virtual void UpdateSnapshot(long id, long snapshotDbVersion, Stream dbStream, byte[] hash)
        {
            // The snapshot id comes from the caller; unlike SendSnapshot, no report or schedule
            // data is sent.
            ProtocolProvider.UpdateSnapshot(SavesetId, id, snapshotDbVersion, dbStream, hash);
        }

        public string BaseSnapshot
        {
            get { return ""; }
            set { }
        }

        #endregion

        /// <summary>
        /// begintime is read as DateTime ticks; the report is sent under the schedule's task id and
        /// also carries its frequency and cron schedule.
        /// </summary>
        public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            // The reader is disposed only after SendBeginBackupReport has returned.
            using (StreamReader beginReportStreamReader = GetStreamReaderFromJson(new BeginReport { UID = UUID, Method = reportMethod, Type = reportType, ClientDate = new DateTime(begintime), ScheduleFrequency = this._schedule.Frequency, CronSchedule = this._schedule.CronSchedule }))
            {
                ProtocolProvider.SendBeginBackupReport(SavesetId, _schedule.TaskId, UUID, beginReportStreamReader);
            }
        }

        public override void SendErrorReport(ReportInfo reportInfo, Stream reportStream)
        {
            // A plain EndReport is used rather than EndBackupReport, so the error report carries
            // only UID, actions, date and result, with no sizes, hashes or snapshot version.
            EndReport endReport = new EndReport
            {
                UID = UUID,
                Actions = reportInfo.GetEndReportActions().ToArray(),
                ClientDate = new DateTime(reportInfo.EndTime),
                Result = (int)reportInfo.Result,
            };

            // The JSON report and the caller's reportStream are sent together; only the reader is
            // disposed here.
            using (StreamReader endReportStreamReader = GetStreamReaderFromJson(endReport))
            {
                ProtocolProvider.SendBackupErrorReport(SavesetId, _schedule.TaskId, UUID, endReportStreamReader, reportStream);
            }
        }

        public void SyncLog(Stream stream, string logTime, ProgressHandler onSendFile)
        {
            // logTime is passed through as a string with no parsing or formatting here.
            ProtocolProvider.SyncLog(SavesetId, UUID, stream, logTime, onSendFile);
        }

        public virtual void SyncBlocks(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            // Unlike SendBlocks, the sync variant also sends the UUID.
            ProtocolProvider.SyncBlocks(SavesetId, UUID, header, content, processControl, progressHandler);
        }

        public virtual void SyncSequences(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            // Mirrors SyncBlocks for sequence data.
            ProtocolProvider.SyncSequences(SavesetId, UUID, header, content, processControl, progressHandler);
        }

        public void SyncRestorationReport(StreamReader beginReport, StreamReader endReport, Stream dbReport, ProgressHandler progressHandler)
        {
            // Both reports arrive already serialized as readers from the caller and are passed on
            // unchanged; they are not disposed here.
            ProtocolProvider.SyncRestorationReport(SavesetId, UUID, beginReport, endReport, dbReport, progressHandler);
        }

        public virtual SnapshotCreationInfo SyncSnapshot(Guid taskId, StreamReader scheduleDto, StreamReader beginReport, StreamReader endReport, Stream dbSnapshot, Stream dbReport, ProgressHandler progressHandler)
        {
            // The task id comes from the caller, not from _schedule.TaskId, and the schedule JSON
            // is supplied by the caller as well.
            return ProtocolProvider.SyncSnapshot(SavesetId, taskId, UUID, scheduleDto, beginReport, endReport, dbSnapshot, dbReport, progressHandler);
        }

        public void SyncErrorReport(Guid taskId, StreamReader beginReport, StreamReader errorReport, Stream reportDetail)
        {
            // As in SyncSnapshot, the task id is the caller's rather than the stored schedule's.
            ProtocolProvider.SyncErrorReport(SavesetId, taskId, UUID, beginReport, errorReport, reportDetail);
        }

        public void SyncBegin(ReportMethod reportMethod)
        {
            // Unlike SendInitialReport, the date is the current local time and the type is fixed
            // to SyncFilesReport.
            using (StreamReader beginReportStreamReader = GetStreamReaderFromJson(new BeginReport { UID = UUID, Method = reportMethod, Type = ReportType.SyncFilesReport, ClientDate = DateTime.Now, ScheduleFrequency = this._schedule.Frequency, CronSchedule = this._schedule.CronSchedule }))
            {
                ProtocolProvider.SyncBegin(SavesetId, UUID, beginReportStreamReader);
            }
        }

        public void SyncEnd(ReportResult synchroResult)
        {
            // The minimal end report holds only UID, result and the current local time, with no
            // actions or transfer sizes.
            EndBackupReport endReport = new EndBackupReport { UID = UUID, Result = (int)synchroResult, ClientDate = DateTime.Now };
            using (StreamReader endReportStreamReader = GetStreamReaderFromJson(endReport))
            {
                ProtocolProvider.SyncEnd(SavesetId, UUID, endReportStreamReader);
            }
        }

        /// <summary>
        /// Gets the schedule snapshot from the server
        /// </summary>
        /// <param name="dbPathTemp">The path where to save the snapshot</param>
        public virtual void GetLastSnapshot(string dbPathTemp)
        {
            // The lookup is keyed by the stored schedule's task id; the target path is handed to
            // the provider and nothing is returned.
            ProtocolProvider.GetLastTaskSnapshot(SavesetId, _schedule.TaskId, dbPathTemp);
        }

        /// <summary>
        /// Gets the schedule snapshot hash
        /// </summary>
        public virtual string GetLastSnapshotHash()
        {
            // Returns the provider's string as is, keyed by the stored schedule's task id.
            return ProtocolProvider.GetLastTaskSnapshotHash(SavesetId, _schedule.TaskId);
        }

        public void SendUsnAlert()
        {
            // Only the UUID is sent; no saveset id goes with this alert.
            ProtocolProvider.SendUsnAlert(UUID);
        }
    }
}
