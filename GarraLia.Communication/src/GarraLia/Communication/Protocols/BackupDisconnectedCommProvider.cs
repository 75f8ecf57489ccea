/*
 * Backup output is stored as files on the local filesystem, and BackupData is persisted alongside
 * them. Block and sequence uploads become numbered header and content file pairs, and their hashes
 * are added to BackupData. A snapshot call writes an end report, a schedule file, the report and
 * the snapshot itself, then records a SnapshotElement. SendInitialReport is expected to run first
 * for the current UUID, because SendSnapshot looks that UUID entry up and takes its creation date
 * from _beginReport. The methods that change BackupData call SaveData in a finally block or at
 * their end, so state is persisted after failures too.
 */
using System;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib;
using System.IO;
using GarraLia.RemotingSharedLib.Business;
using Unity;
using NLog;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Reports;
using Newtonsoft.Json;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;
using GarraLia.Utils.Extensions.Core;
using GarraLia.Utils.IO;
using GarraLia.ServiceCommon.Business;

namespace GarraLia.Communication.Protocols
{
	public class BackupDisconnectedCommProvider : DisconnectedCommProvider, IBackupCommProvider
	{
		/// <summary>
		/// Set from the begin ticks in SendInitialReport. Until that call it holds
		/// DateTime.MinValue, and that value would become a snapshot's CreationDate.
		/// </summary>
		private DateTime _beginReport;

		/// <summary>
		/// Its TaskId keys base snapshots, snapshot lookups and the new UuidData and
		/// SnapshotElement entries.
		/// </summary>
		private readonly ScheduleInfo _schedule;

		public BackupDisconnectedCommProvider(SaveSetElement savesetElement, IUnityContainer container, string path, ScheduleInfo schedule, bool createLocalFolder)
			: base(savesetElement, container, path, createLocalFolder, true)
		{
			_schedule = schedule;
			// This class's logger, used by every catch block below.
			_logger = LogManager.GetCurrentClassLogger();

		}



		public void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
		{
			try
			{
				// Names come from the current BlockIndex: index 3 gives header_3 and content_3
				// under BlockPath.
				string header = Filesystem.Path.Combine(BlockPath, string.Format("{0}{1}", "header_", BackupData.BlockIndex));
				string content = Filesystem.Path.Combine(BlockPath, string.Format("{0}{1}", "content_", BackupData.BlockIndex));
				byte[] headerHash, contentHash;
				WriteData(headerStream, contentStream, header, content, out headerHash, out contentHash);
				// Hashes are recorded only after both files were fully written. WriteData throws
				// before this line on any failure.
				BackupData.AddBlockHashes(headerHash, contentHash);

			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"Cannot save Blocks for saveset id {SavesetElement.Id}");
				throw CheckGetException(ex);
			}
			finally
			{
				//backup blockhash being modified so the reference is erroneous
				BackupData.BlockReferentialHash = OoConstants.HashRefOutOfDate;
				// Runs on success and failure alike, so the out-of-date marker set just above is
				// always persisted.
				SaveData();
			}
		}



		public void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler)
		{
			try
			{
				string header = Filesystem.Path.Combine(SequencePath, string.Format("{0}{1}", "header_", BackupData.SequenceIndex));
				string content = Filesystem.Path.Combine(SequencePath, string.Format("{0}{1}", "content_", BackupData.SequenceIndex));
				byte[] headerHash, contentHash;
				WriteData(headerStream, contentStream, header, content, out headerHash, out contentHash);
				// Hashes are recorded only once both sequence files are written.
				BackupData.AddSequenceHashes(headerHash, contentHash);

			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"Cannot save Sequences for saveset id {SavesetElement.Id}");
				throw CheckGetException(ex);
			}
			finally
			{
				//backup sequencehash being modified so the reference is erroneous
				BackupData.SequenceReferentialHash = OoConstants.HashRefOutOfDate;
				SaveData();
			}
		}

		public SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream snapshotStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, Stream reportStream, ProgressHandler progressHandler)
		{
			// Current UTC ticks serve as both the snapshot id and the snapshot file name.
			var snapshot = new SnapshotCreationInfo { Id = DateTime.UtcNow.Ticks, SaveSetUncompressedSize = backupsInfo.SnapshotFilesSize };

			// Steps run in order: end report, schedule, report copy, snapshot copy, then the
			// BackupData update. A failure at any step skips the rest and reaches the outer catch.
			try
			{

				// create report file
				var backupRepPath = Filesystem.Path.Combine(ReportPath, UUID + "_Backup_EndReport");
				// ClientDate is rebuilt from the EndTime tick count.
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
				try
				{
					var reportData = JsonConvert.SerializeObject(report);
					using (Stream reportFile = Filesystem.File.Create(backupRepPath))
					{
						using (var streamWriter = new StreamWriter(reportFile))
						{
							streamWriter.Write(reportData);
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex, $"Cannot Save EndReport {backupRepPath} for Saveset Id {SavesetElement.Id}");
					throw CheckGetException(ex);
				}
				// create schedule file
				var schedulePath = Filesystem.Path.Combine(ReportPath, UUID + "_Backup_schedule");
				try
				{
					var scheduleInfo = JsonConvert.SerializeObject(_schedule);
					using (Stream scheduleFile = Filesystem.File.Create(schedulePath))
					{
						using (var streamWriter = new StreamWriter(scheduleFile))
						{
							streamWriter.Write(scheduleInfo);
						}
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex, $"Cannot Save scheduleDto {schedulePath} for Saveset Id {SavesetElement.Id}");
					throw CheckGetException(ex);
				}

				// write report
				var reportPath = Filesystem.Path.Combine(ReportPath, UUID + "_Backup_Report");
				try
				{
					using (Stream outputStream = Filesystem.File.Create(reportPath))
					{
						// The stream is rewound so the whole report is copied whatever position
						// the caller left it at. This needs a seekable stream. The copy uses a 32
						// KB buffer.
						reportStream.Seek(0, SeekOrigin.Begin);
						reportStream.CopyTo(outputStream, 32768);
					}
				}
				catch (Exception ex)
				{

					_logger.Error(ex, $"Cannot Save Report {reportPath} for Saveset Id {SavesetElement.Id}");
					// A partly copied report is removed on failure. The end report and schedule
					// files written earlier are left in place.
					if (Filesystem.File.Exists(false, reportPath)) Filesystem.File.Delete(reportPath);
					throw CheckGetException(ex);
				}

				// write snapshot
				var snapshotPath = Filesystem.Path.Combine(SnapshotPath, $"{snapshot.Id}");
				try
				{
					using (Stream outputStream = Filesystem.File.Create(snapshotPath))
					{
						// Rewound for the same reason as the report stream.
						snapshotStream.Seek(0, SeekOrigin.Begin);
						snapshotStream.CopyTo(outputStream, 32768);
					}
				}
				catch (Exception ex)
				{
					_logger.Error(ex, $"Cannot Save snapshot {snapshotPath} for Saveset Id {SavesetElement.Id}");
					// Removes a partial snapshot file so no file named after the id outlives a
					// failed write.
					if (Filesystem.File.Exists(false, snapshotPath)) Filesystem.File.Delete(snapshotPath);
					throw CheckGetException(ex);
				}

				// The reference hashes are replaced only after all four files exist. If any step
				// fails, the catch below marks both as out of date instead.
				BackupData.BlockReferentialHash = blockHashRef;
				BackupData.SequenceReferentialHash = sequenceHashRef;
				BackupData.SnapShots.Add(new SnapshotElement
				{
					Id = snapshot.Id,
					UUID = UUID,
					Hash = snapshotHash,
					TaskId = _schedule.TaskId,
					CreationDate = _beginReport,
					IsDisconnected = true,
					FileCount = backupsInfo.FilesTransferred,
					Size = backupsInfo.BytesToTransfer
				});


				// Indexes the entry that SendInitialReport added for this UUID.
				BackupData.UUIDs[UUID].HasSnapshot = true;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"Cannot Save snapshot data for Saveset Id {SavesetElement.Id}");
				// Failed snapshots leave both references marked out of date, as in SendBlocks and
				// SendSequences.
				BackupData.BlockReferentialHash = OoConstants.HashRefOutOfDate;
				BackupData.SequenceReferentialHash = OoConstants.HashRefOutOfDate;
				throw CheckGetException(ex);
			}
			finally
			{
				SaveData();
			}

			return snapshot;
		}

		public override void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime)
		{
			// Kept so that SendSnapshot can stamp the snapshot's CreationDate.
			_beginReport = new DateTime(begintime);
			var uD = new UuidData()
			{
				Uuid = UUID,
				BeginTime = _beginReport,
				ReportType = reportType,
				TaskId = _schedule.TaskId,
			};
			// The UUID entry is added before the base report call, so SendSnapshot can later set
			// HasSnapshot on it.
			BackupData.UUIDs.Add(UUID, uD);

			base.SendInitialReport(reportMethod, reportType, begintime);

			SaveData();
		}

		/// <summary>
		/// Tries three sources in turn. First the newest local snapshot for this task, as its hash
		/// in hex. Then the stored base snapshot string. Then the service configuration. It returns
		/// an empty string when none yields a value.
		/// </summary>
		public string GetLastSnapshotHash()
		{
			// The newest snapshot is the last matching one in SnapShots order, since SendSnapshot
			// appends entries.
			var snap = BackupData.SnapShots.LastOrDefault(p => p.TaskId == _schedule.TaskId);
			if (snap != null)
				return snap.Hash.ToHex();

			if (BackupData.BaseSnapshots.ContainsKey(_schedule.TaskId))
				return BackupData.BaseSnapshots[_schedule.TaskId];

			var config = MainContainer.Resolve<IServiceConfig>();
			// The null-conditional call covers a configuration that resolves to null.
			var hash = config?.GetLastSnapshotHash(SavesetElement.Id, _schedule.TaskId);

			return hash ?? string.Empty;
		}


		public void SendUsnAlert()
		{
		}

		public void UpdateSnapshot(long id, long snapshotDbVersion, Stream dbStream, byte[] hash)
		{
		}

		public void SendSystemInfo(SystemInfo systemInfo)
		{
		}

		public void SendUserActionsLog()
		{
		}

		public void SendUserCommands()
		{
		}


		public void AttachSaveSetToBackupOfflineDemand(long demandId)
		{
		}


		public void SendAlerts(AlertInfo alertInfo)
		{
		}

		public bool CheckSynchronizedSnapshot(Guid taskId)
		{
			return true;

		}

		private void WriteData(Stream headerStream, Stream contentStream, string header, string content, out byte[] headerHash, out byte[] contentHash)
		{
			try
			{
				// The crypto service supplies the hash algorithm, resolved fresh for each write.
				var cSvc = MainContainer.Resolve<ICryptoService>();

				headerStream.Seek(0, SeekOrigin.Begin);
				// HashStream hashes the bytes while they are copied, so each stream is read only
				// once. The hash is read inside the using block, after the copy finishes.
				using (var hashStream = new HashStream(headerStream, cSvc.GetHashAlgorithm(), true))
				{
					using (Stream  hs = Filesystem.File.Create(header))
					{
						hashStream.CopyTo(hs, 32768);
						headerHash = hashStream.Hash;
					}
				}
				// Each input stream is rewound separately, so positions left by the caller do not
				// shorten the output.
				contentStream.Seek(0, SeekOrigin.Begin);
				using (var hashStream = new HashStream(contentStream, cSvc.GetHashAlgorithm(), true))
				{
					using (Stream  cs = Filesystem.File.Create(content))
					{
						hashStream.CopyTo(cs, 32768);
						contentHash = hashStream.Hash;
					}
				}
			}
			catch (Exception ex)
			{
				// Both target paths are deleted on failure, even if only the content write failed.
				// This keeps a finished header from standing without its content.
				if (Filesystem.File.Exists(false, header)) Filesystem.File.Delete(header);
				if (Filesystem.File.Exists(false, content)) Filesystem.File.Delete(content);
				throw CheckGetException(ex);
			}
		}

		/// <summary>
		/// Base snapshot string for this schedule's task. The getter returns "" when the task has
		/// no entry.
		/// </summary>
		public string BaseSnapshot
		{
			get
			{
				if (!BackupData.BaseSnapshots.ContainsKey(_schedule.TaskId)) return "";
				return BackupData.BaseSnapshots[_schedule.TaskId];
			}
			set
			{
				// The setter either adds or replaces the task's entry, then persists BackupData
				// immediately.
				if (!BackupData.BaseSnapshots.ContainsKey(_schedule.TaskId)) BackupData.BaseSnapshots.Add(_schedule.TaskId, value);
				else
				{
					BackupData.BaseSnapshots[_schedule.TaskId] = value;
				}
				SaveData();
			}
		}

		public void GetLastSnapshot(string dbPathTemp)
		{
			// Uses the same newest-by-order rule as GetLastSnapshotHash. It throws
			// DataBaseException when the task has no local snapshot, without falling back to base
			// snapshots.
			var snap = BackupData.SnapShots.LastOrDefault(p => p.TaskId == _schedule.TaskId);
			if(snap !=null) GetSnapshot(snap.Id, dbPathTemp);
			else throw new DataBaseException($"No snapshots exist for Saveset Id {SavesetElement.Id}");
		}

		public virtual void Initialise(IProcessControl processControl, IProgressEvent progressHelper)
		{

		}
	}
}
