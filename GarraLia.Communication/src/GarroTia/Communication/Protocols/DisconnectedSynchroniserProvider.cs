/*
 * Uploads the data that a disconnected backup left on local disk to the server, once the server
 * can be reached again. All sending goes through the injected ISyncCommProvider. Callers wrap the
 * work in BeginSynchro and EndSynchro. In between they use GetUuids to list the recorded
 * operations, block and sequence readers that are hash-checked frame by frame, and per-operation
 * calls that read report files named "<uuid>_<Backup|Restore>_<kind>" under ReportPath.
 * BackupData, the inherited local state, is changed by RemoveUuid and SyncSnapshot and written
 * back with SaveData, and ValidateBaseSnapshots compares its recorded base snapshot hashes with
 * the server's latest ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.Business;
using GarroTia.IOSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.Utils;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using System.IO;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using SaveSetContent = GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.Communication.Protocols
{
    public class DisconnectedSynchroniserProvider : DisconnectedCommProvider, IDisconnectedSynchroniser
    {
        /// <summary>
        /// Performs every server transfer; this class only prepares files and local state around
        /// these calls.
        /// </summary>
        private readonly ISyncCommProvider _protocolProvider;

        public DisconnectedSynchroniserProvider(ISyncCommProvider protocolProvider,
                                                SaveSetElement saveset,
                                                IUnityContainer container,
                                                string path)
            : base(saveset,
                container,
                path,
                false)
        {
            Logger = LogManager.GetLogger("DisconnectedSynchroniserProvider");
            _protocolProvider = protocolProvider;
        }

        public List<UuidData> GetUuids()
        {
            // Ordered by BeginTime ascending so callers receive the operations oldest first; only
            // the values are returned and the keys are dropped.
            return BackupData.UUIDs.OrderBy(p => p.Value.BeginTime).Select(p => p.Value).ToList();
        }

        public IEnumerable<IHeaderContentReader> GetBlockReaders()
        {
            // This is a lazy sequence: each frame's files are hash-checked and opened only when
            // the caller enumerates to that frame.
            return HeaderContentReaders(BlockPath, BackupData.BlocksHashes);
        }

        public IEnumerable<IHeaderContentReader> GetSequenceReaders()
        {
            return HeaderContentReaders(SequencePath, BackupData.SequencesHashes);
        }

        public void BeginSynchro(ReportMethod reportMethod)
        {
            _protocolProvider.SyncBegin(reportMethod);
        }

        public void EndSynchro(ReportResult synchroResult)
        {
            _protocolProvider.SyncEnd(synchroResult);
        }

        public void SyncEndRestore(UuidData uuidData, ProgressHandler progressHandler)
        {
            // For a uuid "u1" these resolve to "u1_Restore_BeginReport", "u1_Restore_EndReport"
            // and "u1_Restore_Report" inside ReportPath.
            string beginReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Restore_BeginReport");
            string endReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Restore_EndReport");
            string reportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Restore_Report");

            try
            {
                using (var beginReport = new StreamReader(Filesystem.File.OpenRead(false, beginReportPath)))
                using (var endReport = new StreamReader(Filesystem.File.OpenRead(false, endReportPath)))
                using (var restorationReport = Filesystem.File.OpenRead(false, reportPath))
                {
                    // The counting service is given the raw report file's byte length before the
                    // upload and is stopped after it.
                    MainContainer.Resolve<ICountingService>().StartProcessingFile(reportPath, restorationReport.Length, false);
                    _protocolProvider.SyncRestorationReport(beginReport, endReport, restorationReport, progressHandler);
                    MainContainer.Resolve<ICountingService>().StopProcessingFile();
                }
                Logger.Info($"Synced End Restoration report {reportPath}");
            }
            catch (Exception ex)
            {
                // Any failure, including a missing report file, is wrapped so callers see one
                // exception type that carries the saveset id and the UUID.
                throw new DisconnectedSyncException($"Disconnected Synchronisation : SyncEndRestore, Saveset {SavesetElement.Id} UUID {uuidData.Uuid}", ex);
            }
        }

        public void RemoveUuid(UuidData uuidData)
        {
            BackupData.UUIDs.Remove(uuidData.Uuid);
            // The removal is written back at once with SaveData rather than left for a later save.
            SaveData();
        }

        public void SyncLogs(ProgressHandler onSendFile)
        {
            try
            {
                // Only .zip files directly in LogPath are sent, each under its name without the
                // extension, so "agent.zip" is sent as "agent".
                foreach (var zipFile in Filesystem.Directory.GetFiles(LogPath, "*.zip"))
                {
                    var logFileName = Path.GetFileNameWithoutExtension(zipFile);

                    using (var logStream = Filesystem.File.OpenRead(false, zipFile))
                    {
                        _protocolProvider.SyncLog(logStream, logFileName, onSendFile);
                    }
                    Logger.Info($"Synced Log {zipFile}");
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so a log upload never fails the
                // synchronisation, but the first failing file ends the loop and any later zips are
                // not sent.
                Logger.Error("Error Syncing Log", ex);
            }
        }

        public void CleanupData()
        {
            try
            {
                // Deletes the saveset's local folder and then the "Disconnected" folder under its
                // database folder. If the first delete throws, the second is not attempted and the
                // error is only logged.
                Filesystem.Directory.Delete(SaveSetPath, true, true);

                var disconnectedSavesetPath = Filesystem.Path.Combine(SaveSet.GetDatabaseFolderPath(SavesetElement.Id), "Disconnected");
                Filesystem.Directory.Delete(disconnectedSavesetPath, true, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to remove disconnected data", ex);
            }
        }

        public void SyncBlocks(IProcessControl processControl, Stream header, Stream content, ProgressHandler progressHandler)
        {
            // The streams are only forwarded; this method does not dispose them.
            _protocolProvider.SyncBlocks(header, content, processControl, progressHandler);
            Logger.Info("Synced Blocks");
        }

        public void SyncSequences(IProcessControl processControl, Stream header, Stream content, ProgressHandler progressHandler)
        {
            _protocolProvider.SyncSequences(header, content, processControl, progressHandler);
            Logger.Info("Synced Sequences");
        }

        public void SyncSnapshot(UuidData uuidData, ISaveSetRepository savesetRepo, IRemotingConfig remotingConfig, byte[] blockHash, byte[] sequenceHash, ProgressHandler progressHandler)
        {
            var beginReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Backup_BeginReport");
            var endReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Backup_EndReport");
            var reportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Backup_Report");
            var schedulePath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_Backup_Schedule");

            // Finds the snapshot by a case-insensitive UUID match. This line sits outside the try,
            // so a missing entry raises First's InvalidOperationException without the
            // DisconnectedSyncException wrapper.
            var snapshotElement = BackupData.SnapShots.First(p => p.UUID.Equals(uuidData.Uuid, StringComparison.OrdinalIgnoreCase));

            try
            {
                Stream compressedSnapShot;
                StreamReader dtoStream;
                string dbPathTemp;

                // UpdateSnapshot extracts and checks the local snapshot database and rewrites the
                // end report with the given block and sequence hashes. It hands back the new
                // snapshot hash, the compressed database, the rewritten report and the temp
                // database path, all of which this method then owns.
                string hash = UpdateSnapshot(snapshotElement, endReportPath, savesetRepo, blockHash, sequenceHash, out compressedSnapShot, out dtoStream, out dbPathTemp);

                MainContainer.Resolve<ICountingService>().StartProcessingFile(reportPath, compressedSnapShot.Length, false);

                // The out streams from UpdateSnapshot are disposed here, together with the files
                // opened for the upload.
                using (dtoStream)
                using (compressedSnapShot)
                using (var report = Filesystem.File.OpenRead(false, reportPath))
                using (var beginReport = new StreamReader(Filesystem.File.OpenRead(false, beginReportPath)))
                using (var schedule = new StreamReader(Filesystem.File.OpenRead(false, schedulePath)))
                {
                    var createInfo = _protocolProvider.SyncSnapshot(uuidData.TaskId, schedule, beginReport, dtoStream, compressedSnapShot, report, progressHandler);

                    // The server's reported uncompressed size becomes the saveset's total size.
                    SavesetElement.TotalSize = createInfo.SaveSetUncompressedSize;
                    Logger.Info($"Synced snapshot {createInfo.Id} for {reportPath}");
                }

                // The new hash is recorded as the task's base snapshot, which
                // ValidateBaseSnapshots later compares with the server's last snapshot for that
                // task. It is saved locally and in the remoting config only after the upload has
                // returned.
                BackupData.BaseSnapshots[uuidData.TaskId] = hash;
                SaveData();
                remotingConfig.SaveLastSnapshotHash(SavesetElement.Id, uuidData.TaskId, hash);

                // For example, a hash "ab12" gives "snapshot.ab12.db" in the saveset database
                // folder, and the copy overwrites any existing file of that name.
                var dbPath = Path.Combine(SaveSet.GetDatabaseFolderPath(SavesetElement.Id), string.Format("{0}.{1}.db", "snapshot", hash));

                Filesystem.File.Copy(dbPathTemp, dbPath, true);

                MainContainer.Resolve<ICountingService>().StopProcessingFile();
            }
            catch (Exception ex)
            {
                throw new DisconnectedSyncException($"Disconnected Synchronisation : SyncSnapshot, Saveset {SavesetElement.Id} UUID {uuidData.Uuid}", ex);
            }
        }

        public void SyncErrorReport(UuidData uuidData)
        {
            // Any report type other than Backup maps to "Restore". For a backup with uuid "u1" the
            // files are "u1_Backup_BeginReport", "u1_Backup_ErrorReport" and
            // "u1_Backup_ErrorReportDetail".
            var type = uuidData.ReportType == ReportType.Backup ? "Backup" : "Restore";

            var beginReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_{type}_BeginReport");
            var errorReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_{type}_ErrorReport");
            var errorDetailReportPath = Filesystem.Path.Combine(ReportPath, $"{uuidData.Uuid}_{type}_ErrorReportDetail");
            try
            {
                using (var beginReport = new StreamReader(Filesystem.File.OpenRead(false, beginReportPath)))
                using (var errorReport = new StreamReader(Filesystem.File.OpenRead(false, errorReportPath)))
                using (var errorDetailReport = Filesystem.File.OpenRead(false, errorDetailReportPath))
                {
                    _protocolProvider.SyncErrorReport(uuidData.TaskId, beginReport, errorReport, errorDetailReport);
                }
                Logger.Info($"Synced error report {errorReportPath}");
            }
            catch (Exception ex)
            {
                throw new DisconnectedSyncException($"Disconnected Synchronisation : SyncErrorReport, Saveset: {SavesetElement.Id} Task: {uuidData.TaskId} Uuid: {uuidData.Uuid}", ex);
            }
        }

        public void ValidateBaseSnapshots()
        {
            // Every recorded task is checked in turn, and the first failure ends the loop by
            // throwing.
            foreach (var baseSnapshot in BackupData.BaseSnapshots)
            {
                try
                {
                    var lastSnapshot = _protocolProvider.GetLastTaskSnapshotHash(baseSnapshot.Key);
                    // A null or empty server answer counts as a mismatch. Hashes compare
                    // case-insensitively, so "AB12" matches "ab12".
                    if (string.IsNullOrEmpty(lastSnapshot) || !lastSnapshot.Equals(baseSnapshot.Value, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new DisconnectedSyncException($"Disconnected Synchronisation error, Saveset {SavesetElement.Id} Task {baseSnapshot.Key} base Snapshot Hash {baseSnapshot.Value} not found on the server or is not the last snapshot for the task");
                    }
                }
                catch (DisconnectedSyncException ex)
                {
                    // The mismatch thrown just above is logged and rethrown unchanged, while any
                    // other error from the server call is wrapped below, so callers only see
                    // DisconnectedSyncException.
                    Logger.Error($"Disconnected snapshot for task {baseSnapshot.Key} has an invalid base snapshot hash {baseSnapshot.Value} , cannot synchronise", ex);
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Disconnected Synchronisation error, Saveset {SavesetElement.Id} Task {baseSnapshot.Key} last snapshot not found on the server", ex);
                    throw new DisconnectedSyncException($"Disconnected Synchronisation error, Saveset {SavesetElement.Id} Task {baseSnapshot.Key} last snapshot not found on the server", ex);
                }
            }
        }

        private string UpdateSnapshot(SnapshotElement snapshotElement,
                                      string endReport,
                                      ISaveSetRepository savesetRepo,
                                      byte[] blockHash,
                                      byte[] sequenceHash,
                                      out Stream compressedSnapshot,
                                      out StreamReader dtoStream,
                                      out string dbPathTemp)
        {
            // This temp file receives the extracted database, and SyncSnapshot later copies it
            // into the database folder.
            dbPathTemp = Filesystem.Path.GetTempFilename();
            string hash;
            var snapshotPath = Filesystem.Path.Combine(SnapshotPath, snapshotElement.Id.ToString());

            // A missing snapshot file is reported before anything is extracted.
            if (!Filesystem.File.Exists(false, snapshotPath))
            {
                throw new DisconnectedSyncException($"Snapshot file '{snapshotPath}' not found");
            }

            using (var zipFile = new System.IO.Compression.ZipArchive(Filesystem.File.OpenRead(false, snapshotPath), System.IO.Compression.ZipArchiveMode.Read))
            using (var extractedDbFile = Filesystem.File.Open(dbPathTemp, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                foreach (var zipArchiveEntry in zipFile.Entries)
                {
                    // Every entry is appended in turn to the same open temp file, so an archive
                    // with several entries yields their bytes concatenated.
                    using (var entryStream = zipArchiveEntry.Open())
                    {
                        entryStream.CopyTo(extractedDbFile, 2048);
                    }
                }

            // The extracted bytes must match the hash recorded for the snapshot; the error message
            // names the zip rather than the temp file.
            CheckHashes(dbPathTemp, snapshotElement.Hash, snapshotPath);

            // Update LocalArchive in database
            long dbVersion = 0;
            // The file-state change is committed in its own transaction before the user version is
            // read and the file is hashed, so the uploaded hash covers the changed database.
            using (var repository = savesetRepo.GetServiceItemsRepository(dbPathTemp))
            {
                using (var transac = repository.CreateDbTransaction())
                {
                    repository.ChangeFileWithStateToState(SaveSetContent.FileState.PostSnapshotCreation, SaveSetContent.FileState.PreSnapshotCreation, transac.Transaction);
                    transac.Commit();
                }

                dbVersion = repository.GetDbUserVersion();
            }

            var cryptoService = MainContainer.Resolve<ICryptoService>();

            // Update Hash in endReport
            using (var endReporter = new StreamReader(Filesystem.File.OpenRead(false, endReport)))
            {
                // The stored end report is read, given the reference hashes and the database
                // version, and re-serialised into dtoStream; the file on disk is left as it was.
                var json = JsonConvert.DeserializeObject<EndBackupReport>(endReporter.ReadToEnd());
                json.BlockHashRef = blockHash;
                json.SequenceHashRef = sequenceHash;
                json.SnapshotDbVersion = dbVersion;
                using (var snapshotDbFile = Filesystem.File.OpenRead(false, dbPathTemp))
                {
                    json.SnapshotHashRaw = cryptoService.Hash(snapshotDbFile);
                    // The hex form of this hash names the snapshot both in the database folder and
                    // in BaseSnapshots.
                    hash = json.SnapshotHashRaw.ToHex();

                    // Hashing read the file to its end; without this rewind the zip stream would
                    // be built from no data.
                    snapshotDbFile.Position = 0;
                    compressedSnapshot = Filesystem.CreateZipStream(snapshotDbFile, hash, Filesystem.Path.TempFolder, Filesystem.File.GetLastWriteTimeUtc(dbPathTemp));
                }

                dtoStream = GetStreamReaderFromJson(json);
            }

            return hash;
        }

        private IEnumerable<IHeaderContentReader> HeaderContentReaders(string path, List<FrameHashes> frameHashes)
        {
            for (int frameIndex = 0; frameIndex < frameHashes.Count; frameIndex++)
            {
                // For two frame hash entries the files are "header_1" and "header_2" under path,
                // numbered from 1 while the list index starts at 0. Each content file name is
                // derived from its header name.
                var headerFile = Filesystem.Path.Combine(path, "header_" + (frameIndex + 1));

                var headerReader = new GarroTia.IOSystem.FileSystem.HeaderContentReader(SavesetElement.Config.FrameFormatVersion, Filesystem);
                var contentFile = BackupLocalHelper.GetContentFileName(headerFile);

                // Both files are checked before the reader opens them, so a corrupt frame throws
                // during enumeration after the earlier readers have already been yielded.
                CheckHashes(headerFile, frameHashes[frameIndex].Header);
                CheckHashes(contentFile, frameHashes[frameIndex].Content);

                headerReader.Open(headerFile, contentFile);
                // The opened reader is handed to the caller, which is left to close it.
                yield return headerReader;
            }
        }

        /// <summary>
        /// Hashes the whole file with the container's crypto service and throws
        /// DisconnectedSyncException on any byte difference; originalFile only changes the name
        /// shown in the message.
        /// </summary>
        private void CheckHashes(string file, byte[] expectedHash, string originalFile = null)
        {
            using (var dbFile = Filesystem.File.OpenRead(false, file))
            {
                var fileHash = MainContainer.Resolve<ICryptoService>().Hash(dbFile);

                if (!expectedHash.SequenceEqual(fileHash))
                {
                    throw new DisconnectedSyncException(
                        $"File '{originalFile ?? file}' has an invalid hash (found {fileHash.ToHex()}, expected {expectedHash.ToHex()})");
                }
            }
        }

    }
}
