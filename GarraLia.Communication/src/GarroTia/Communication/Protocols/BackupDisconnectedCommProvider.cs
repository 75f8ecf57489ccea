using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.Utils.Extensions.Core;
using GarroTia.Utils.IO;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace GarroTia.Communication.Protocols
{
  /// <summary>
  /// Saves a backup offline under the BlockPath, SequencePath, ReportPath and SnapshotPath folders,
  /// and keeps its index in BackupData, which SaveData persists after every change.
  /// </summary>
  public class BackupDisconnectedCommProvider : DisconnectedCommProvider, GarraLia.ServiceCommon.Protocols.IBackupCommProvider
    {
        /// <summary>
        /// Set only by SendInitialReport and used as the snapshot's CreationDate, so without that
        /// call the snapshot gets default(DateTime).
        /// </summary>
        private DateTime _beginReport;
        private readonly ScheduleInfo _schedule;

        public BackupDisconnectedCommProvider(SaveSetElement savesetElement, Microsoft.Practices.Unity.IUnityContainer container, string path, ScheduleInfo schedule, bool createLocalFolder)
            : base(savesetElement, container, path, createLocalFolder)
        {
            _schedule = schedule;

			Logger = LogManager.GetLogger("BackupDisconnectedCommProvider");
		}

		public void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            try
            {
                // File names carry the current BlockIndex, e.g. index 3 gives "header_3" and
                // "content_3" under BlockPath; the same index always gives the same pair of paths.
                var headerPath = string.Format("{0}\\{1}{2}", BlockPath, "header_", BackupData.BlockIndex);
                var contentPath = string.Format("{0}\\{1}{2}", BlockPath, "content_", BackupData.BlockIndex);
                byte[] headerHash, contentHash;
                WriteData(headerStream, contentStream, headerPath, contentPath , out headerHash, out contentHash);
                // Reached only when both files were written; on failure WriteData has already
                // deleted them and no hashes are recorded.
                BackupData.AddBlockHashes(headerHash, contentHash);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Cannot save Blocks for saveset id {0}", SavesetElement.Id), e);
                throw;
            }
            finally
            {
                // Runs on success and failure alike: any new block makes the stored reference
                // stale until SendSnapshot stores a real one.
                BackupData.BlockReferentialHash = EvmeLio.HashRefOutOfDate;
                SaveData();
            }
        }

        public void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
        {
            try
            {
                // Same naming as blocks, keyed by SequenceIndex under SequencePath.
                var headerPath = string.Format("{0}\\{1}{2}", SequencePath, "header_", BackupData.SequenceIndex);
                var contentPath = string.Format("{0}\\{1}{2}", SequencePath, "content_", BackupData.SequenceIndex);
                byte[] headerHash, contentHash;
                WriteData(headerStream, contentStream, headerPath, contentPath, out headerHash, out contentHash);
                BackupData.AddSequenceHashes(headerHash, contentHash);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Cannot save Sequences for saveset id {0}", SavesetElement.Id), e);
                throw;
            }
            finally
            {
                // Marked stale after every sequence write, as for blocks.
                BackupData.SequenceReferentialHash = EvmeLio.HashRefOutOfDate;
                SaveData();
            }
        }

        public SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream snapshotStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, Stream reportStream, ProgressHandler progressHandler)
        {
            // The tick count also names the snapshot file, so two snapshots taken within the same
            // tick would share a path.
            var savesnapshot = new SnapshotCreationInfo {Id = DateTime.UtcNow.Ticks, SaveSetUncompressedSize = backupsInfo.SnapshotFilesSize};
            try
            {
                // Files are written in a fixed order: end report, schedule, report, snapshot. A
                // failure stops the rest, and files from earlier steps stay on disk.
                var endreportPath = string.Format("{0}\\{1}_Backup_EndReport", ReportPath, UUID);

                var endReport = new EndBackupReport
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

                try
                {
                    var json = JsonConvert.SerializeObject(endReport);
                    using (var stream = Filesystem.File.Create(endreportPath))
                    using (var sw = new StreamWriter(stream))
                    {
                        sw.Write(json);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Cannot Save EndReport {0} for Saveset Id {1}", endreportPath, SavesetElement.Id), e);
                    throw;
                }

                var scheduleDtoPath = string.Format("{0}\\{1}_Backup_schedule", ReportPath, UUID);

                try
                {
                    var json = JsonConvert.SerializeObject(_schedule);
                    using (var stream = Filesystem.File.Create(scheduleDtoPath))
                    using (var sw = new StreamWriter(stream))
                    {
                        sw.Write(json);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Cannot Save scheduleDto {0} for Saveset Id {1}", scheduleDtoPath, SavesetElement.Id), e);
                    throw;
                }

                var reportPath = string.Format("{0}\\{1}_Backup_Report", ReportPath, UUID);

                try
                {
                    using (var stream = Filesystem.File.Create(reportPath))
                    {
                        // Rewinds in case the caller already read the stream; a stream that cannot
                        // seek fails here and ends up in the catch below.
                        reportStream.Seek(0, SeekOrigin.Begin);
                        reportStream.CopyTo(stream, 32768);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Cannot Save Report {0} for Saveset Id {1}", reportPath, SavesetElement.Id), e);
                    // Removes a partial report so no truncated file is left behind.
                    if (Filesystem.File.Exists(false, reportPath))
                        Filesystem.File.Delete(reportPath);
                    throw;
                }

                var snaphotPath = string.Format("{0}\\{1}", SnapshotPath, savesnapshot.Id);

                try
                {
                    using (var stream = Filesystem.File.Create(snaphotPath))
                    {
                        snapshotStream.Seek(0, SeekOrigin.Begin);
                        snapshotStream.CopyTo(stream, 32768);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("Cannot Save snapshot {0} for Saveset Id {1}", snaphotPath, SavesetElement.Id), e);
                    if (Filesystem.File.Exists(false, snaphotPath))
                        Filesystem.File.Delete(snaphotPath);
                    throw;
                }

                // References are stored only after all four files exist; the outer catch resets
                // them to HashRefOutOfDate.
                BackupData.BlockReferentialHash = blockHashRef;
                BackupData.SequenceReferentialHash = sequenceHashRef;
                BackupData.SnapShots.Add(new SnapshotElement
                {
                    Id = savesnapshot.Id,
                    UUID = UUID,
                    Hash = snapshotHash,
                    TaskId = _schedule.TaskId,
                    CreationDate = _beginReport,
                    IsDisconnected = true,
                    FileCount = backupsInfo.FilesTransferred,
                    Size = backupsInfo.BytesToTransfer
                });

                // Requires SendInitialReport to have registered this UUID first; otherwise the
                // lookup throws and the references are reset.
                BackupData.UUIDs[UUID].HasSnapshot = true;
            }
            catch (Exception e)
            {
              Logger.Error(string.Format("Cannot Save snapshot data for Saveset Id {0}", SavesetElement.Id), e);
              BackupData.BlockReferentialHash = EvmeLio.HashRefOutOfDate;
              BackupData.SequenceReferentialHash = EvmeLio.HashRefOutOfDate;
              throw;
            }
            finally
            {
                // Persists the index whether the snapshot succeeded or not.
                SaveData();
            }


            return savesnapshot;
        }

        public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
        {
            // begintime is in ticks.
            _beginReport = new DateTime(begintime);
            var uui = new UuidData {Uuid = UUID, BeginTime = _beginReport, ReportType = reportType, TaskId = _schedule.TaskId};
            // Registered before the base report and SaveData; if Add throws, neither of them runs.
            BackupData.UUIDs.Add(UUID, uui);

            base.SendInitialReport(reportMethod, reportType, begintime);
            SaveData();
        }

        /// <summary>
        /// Looks up, in order: the last snapshot saved locally for this task (by list order, not
        /// date), the base snapshot stored for the task, the remoting config, and finally an empty
        /// string.
        /// </summary>
        public string GetLastSnapshotHash()
        {
            var last = BackupData.SnapShots.LastOrDefault(p => p.TaskId == _schedule.TaskId);

            if (last != null)
                return last.Hash.ToHex();

            if (BackupData.BaseSnapshots.ContainsKey(_schedule.TaskId))
                return BackupData.BaseSnapshots[_schedule.TaskId];

            return MainContainer.Resolve<IRemotingConfig>()?.GetLastSnapshotHash(SavesetElement.Id, _schedule.TaskId) ?? string.Empty;
        }

        public void SendUsnAlert()
        {
            
        }

        public void SaveLastGoodConfiguration()
        {
        }

        public void SendSystemInfo(XmlDocument xmlSystemInfo)
        {
            // NO IMPLEMENTATION
        }

        public void SendUserActionsLog()
        {
            // NO IMPLEMENTATION
        }

        public void SendUserCommands()
        {
            // NO IMPLEMENTATION
        }

        public void AttachSaveSetToBackupOfflineDemand(long demandId)
        {
            // NO IMPLEMENTATION
        }

        public void SendAlerts(AlertInfo alertInfo)
        {
        }

        /// <summary>
        /// The hash is computed while copying, so each file and its hash come from the same pass
        /// over the stream. Both streams are rewound first and must be seekable.
        /// </summary>
        private void WriteData(Stream headerStream, Stream contentStream, string header, string content, out byte[] headerHash, out byte[] contentHash)
        {
            try
            {
                var cryptoContainer = MainContainer.Resolve<ICryptoService>();
                headerStream.Seek(0, SeekOrigin.Begin);

                using (var hashStream = new HashStream(headerStream, cryptoContainer.GetHashAlgorithm()))
                {

                    using (Stream boltstream = Filesystem.File.Create(header))
                    {
                        hashStream.CopyTo(boltstream, 32768);
                        headerHash = hashStream.Hash;
                    }
                }
                    

                contentStream.Seek(0, SeekOrigin.Begin);
                using (var hashStream = new HashStream(contentStream, cryptoContainer.GetHashAlgorithm()))
                {
                    using (Stream boltstream = Filesystem.File.Create(content))
                    {
                        hashStream.CopyTo(boltstream, 32768);
                        contentHash = hashStream.Hash;
                    }
                }
                
                
            }
            catch
            {
                // Any failure deletes both files, including a header that was completely written
                // before the content failed.
                if (Filesystem.File.Exists(false, header))
                    Filesystem.File.Delete(header);

                if (Filesystem.File.Exists(false, content))
                    Filesystem.File.Delete(content);

                throw;
            }
        }

        /// <summary>
        /// Returns an empty string when the task has no base snapshot. The setter adds or replaces
        /// the entry and persists at once.
        /// </summary>
        public string BaseSnapshot
        {
            get
            {
                if (!BackupData.BaseSnapshots.ContainsKey(_schedule.TaskId))
                    return "";
                else
                    return BackupData.BaseSnapshots[_schedule.TaskId];
            }
            set
            {
                if (!BackupData.BaseSnapshots.ContainsKey(_schedule.TaskId))
                    BackupData.BaseSnapshots.Add(_schedule.TaskId, value);
                else
                    BackupData.BaseSnapshots[_schedule.TaskId] = value;

                SaveData();
            }
        }

        /// <summary>
        /// Throws DataBaseException when no local snapshot exists for this schedule's task.
        /// </summary>
        public void GetLastSnapshot(string dbPathTemp)
        {
            var lastSnapshot = BackupData.SnapShots.LastOrDefault(p => p.TaskId == _schedule.TaskId);

            if (lastSnapshot != null)
                GetSnapshot(lastSnapshot.Id, dbPathTemp);
            else
                throw new DataBaseException(string.Format("No snapshots exist for Saveset Id {0}", SavesetElement.Id));
        }
    }
}
