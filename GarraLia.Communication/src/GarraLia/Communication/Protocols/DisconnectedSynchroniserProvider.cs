/*
 * Replays operations recorded on a client while it was offline to the central server through the
 * injected sync protocol provider. Backup data, folder paths, the file system and the container
 * come from the DisconnectedCommProvider base class. Block, sequence and snapshot files are
 * checked against their stored hashes before they are sent. After a snapshot is sent, the new
 * snapshot hash becomes the task's base snapshot and is saved locally. Most members read
 * BackupData directly, so callers must check HasBackupData first or those calls will fail with a
 * null reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NLog;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using Unity;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Communication.Protocols
{
        //******************************************************************************
        /// <summary>
        ///    Provider for the Disconnected Synchroniser
        /// </summary>
        public class DisconnectedSynchroniserProvider : DisconnectedCommProvider, IDisconnectedSynchroniser
        {
                /// <summary>
                /// Carries out every remote call; this class only opens the local streams, checks
                /// hashes and keeps local state around those calls.
                /// </summary>
                private readonly ISyncCommProvider _protocolProvider;
                /// <summary>
                /// Holds the local snapshot databases: SyncSnapshot copies the updated database
                /// here and CleanupData deletes its "Disconnected" subfolder.
                /// </summary>
                private readonly string _databaseFolderPath;
                //******************************************************************************
                public DisconnectedSynchroniserProvider(ISyncCommProvider protocolProvider, SaveSetElement saveset, IUnityContainer container,
                        string path, string databaseFolderPath) : base(saveset, container, path, false, false)
                {
                        // Sets the logger field inherited from the base class to one named after
                        // this class, so log entries show where they came from.
                        _logger = LogManager.GetCurrentClassLogger();
                        _protocolProvider = protocolProvider;
                        _databaseFolderPath = databaseFolderPath;
                }

                /// <summary>
                ///     return true if there is backup data to synchronise
                /// </summary>
                public bool HasBackupData => BackupData != null;

                /// <summary>
                /// Entries are sorted by BeginTime so that recorded operations come back in the
                /// order they started. Only the UuidData values are returned, not the dictionary
                /// keys.
                /// </summary>
                public List<UuidData> GetUuids()
                {
                        return BackupData.UUIDs.OrderBy(p => p.Value.BeginTime).Select(p => p.Value).ToList();
                }

                /// <summary>
                ///     Get Backup Data block files
                /// </summary>
                public IEnumerable<IHeaderContentReader> GetBlockReaders()
                {
                        // The result is a lazy iterator, so a block file is hash-checked only when
                        // the caller reaches it in the enumeration.
                        return HeaderContentReaders(BlockPath, BackupData.BlocksHashes);
                }

                /// <summary>
                ///     Get Backup Data Sequence files
                /// </summary>
                public IEnumerable<IHeaderContentReader> GetSequenceReaders()
                {
                        // Works the same way as GetBlockReaders, but over the sequence folder and
                        // its recorded hashes.
                        return HeaderContentReaders(SequencePath, BackupData.SequencesHashes);
                }

                //******************************************************************************
                /// <summary>
                ///     Let the central server know that all the blocks and sequences need to be synchronised with the
                ///     sender of the request
                /// </summary>
                public void BeginSynchro(ReportMethod reportMethod)
                {
                        _protocolProvider.SyncBegin(reportMethod);
                }

                //******************************************************************************
                /// <summary>
                ///     Let the central server know that all the disconnected operations are done and that all dates are sync'ed
                /// </summary>
                public void EndSynchro(ReportResult synchroResult)
                {
                        _protocolProvider.SyncEnd(synchroResult);
                }

                //******************************************************************************
                /// <summary>
                ///     End a restore operation on the client
                /// </summary>
                public void SyncEndRestore(UuidData uuidData, ProgressHandler progressHandler)
                {
                        // Report files follow the pattern Uuid + "_Restore_" + kind. For example,
                        // uuid "abc" gives "abc_Restore_BeginReport", "abc_Restore_EndReport" and
                        // "abc_Restore_Report".
                        var beginReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Restore_BeginReport");
                        var endReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Restore_EndReport");
                        var statReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Restore_Report");
                        try
                        {
                                // All three report files must exist. If any file cannot be opened,
                                // the exception is wrapped by the catch below.
                                using (var beginReportStream = new StreamReader(Filesystem.File.OpenRead(false, beginReportPath)))
                                using (var endReportStream = new StreamReader(Filesystem.File.OpenRead(false, endReportPath)))
                                using (var statReportStream = Filesystem.File.OpenRead(false, statReportPath))
                                {
                                        // Registers the stat report and its byte length with the
                                        // counting service while the upload runs, and stops
                                        // tracking once the upload returns.
                                        MainContainer.Resolve<ICountingService>().StartProcessingFile(statReportPath, statReportStream.Length, false);

                                        // This report sync is exceptional in nature : we must notified BEFORE the end is synced
                                        _protocolProvider.SyncRestorationReport(beginReportStream, endReportStream, statReportStream, progressHandler);
                                        MainContainer.Resolve<ICountingService>().StopProcessingFile();
                                }
                                _logger.Info("Synced End Restoration report " + statReportPath);
                        }
                        catch (Exception ex)
                        {
                                // Every failure, including a missing report file, is rethrown as
                                // DisconnectedSyncException with the saveset id and uuid added.
                                // The original error is kept as the inner exception.
                                throw new DisconnectedSyncException($"Disconnected Synchronisation : SyncEndRestore, Saveset {SavesetElement.Id} UUID {uuidData.Uuid}", ex);
                        }
                }

                /// <summary>
                ///     Remove Uuid data after successful sync
                /// </summary>
                /// <param name="uuidData"></param>
                public void RemoveUuid(UuidData uuidData)
                {
                        // Removes the entry from BackupData by its uuid and saves right away, so
                        // the removal is stored even if a later step fails.
                        BackupData.UUIDs.Remove(uuidData.Uuid);
                        SaveData();
                }

                //******************************************************************************
                /// <summary>
                ///     Sync all the logs in the saveset Directory
                /// </summary>
                public void SyncLogs(ProgressHandler onSendFile)
                {
                        try
                        {
                                // Only .zip files in the log folder are sent. The file name
                                // without its extension is sent as the uuid, so "x1.zip" is sent
                                // as "x1".
                                foreach (var logFile in Filesystem.Directory.GetFiles(LogPath, "*.zip"))
                                {
                                        var uuid = Path.GetFileNameWithoutExtension(logFile);
                                        // Each log stream is closed as soon as its upload returns,
                                        // before the next file is opened.
                                        using (var logStream = Filesystem.File.OpenRead(false, logFile)) _protocolProvider.SyncLog(logStream, uuid, onSendFile);
                                        _logger.Info("Synced Log " + logFile);
                                }
                        }
                        catch (Exception e)
                        {
                                // The first error ends the loop, so any remaining logs are not
                                // sent. The error is only logged, never thrown, so a failed log
                                // upload never fails the caller.
                                _logger.Error(e, "Error Syncing Log");
                        }
                }

                //******************************************************************************

                /// <summary>
                ///     Cleanup all disconnected data. does not return until all data have been removed.
                /// </summary>
                public void CleanupData()
                {
                        try
                        {
                                // The saveset folder is deleted first. If that delete throws, the
                                // database folder is not attempted. Both errors are only logged.
                                Filesystem.Directory.Delete(SaveSetPath, true, true);
                                var databasePath = Filesystem.Path.Combine(_databaseFolderPath, "Disconnected");
                                Filesystem.Directory.Delete(databasePath, true, true);
                        }
                        catch (Exception e)
                        {
                                _logger.Error(e, "Unable to remove disconnected data");
                        }
                }

                //******************************************************************************

                /// <summary>
                ///     Sync the file rotator
                /// </summary>
                public void SyncBlocks(IProcessControl processControl, Stream header, Stream content, ProgressHandler progressHandler)
                {
                        // The header and content streams belong to the caller and are not disposed
                        // here.
                        _protocolProvider.SyncBlocks(header, content, processControl, progressHandler);
                        _logger.Info("Synced Blocks");
                }

                //******************************************************************************
                /// <summary>
                ///     Sync a file rotator
                /// </summary>
                public void SyncSequences(IProcessControl processControl, Stream header, Stream content, ProgressHandler progressHandler)
                {
                        // As with SyncBlocks, the caller keeps ownership of both streams.
                        _protocolProvider.SyncSequences(header, content, processControl, progressHandler);
                        _logger.Info("Synced Sequences");
                }

                //******************************************************************************
                public void SyncSnapshot(UuidData uuidData, ISaveSetRepository savesetRepo, IServiceConfig serviceConfig, byte[] blockHash, byte[] sequenceHash, ProgressHandler progressHandler)
                {
                        // Backup report files use the pattern Uuid + "_Backup_" + kind, for
                        // example "abc_Backup_Schedule".
                        var beginReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Backup_BeginReport");
                        var statReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Backup_Report");
                        var endReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Backup_EndReport");
                        var scheduleReportPath = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_Backup_Schedule");
                        // First throws InvalidOperationException when no snapshot has this uuid
                        // (compared case-insensitively). This happens before the try block, so
                        // that exception is not wrapped in DisconnectedSyncException.
                        var snapshot = BackupData.SnapShots.First(p => p.UUID.Equals(uuidData.Uuid, StringComparison.OrdinalIgnoreCase));

                        try
                        {
                                Stream compressedSnapshot;
                                StreamReader dtoStream;
                                string dbPathtemp;
                                // UpdateSnapshot unpacks and checks the stored snapshot database,
                                // updates it, hashes it and recompresses it. It returns the new
                                // hash as hex, plus the streams and the temporary database path.
                                var newHash = UpdateSnapshot(snapshot, endReportPath, savesetRepo, blockHash, sequenceHash,
                                        out compressedSnapshot, out dtoStream, out dbPathtemp);

                                // Sync Snapshot results
                                MainContainer.Resolve<ICountingService>().StartProcessingFile(statReportPath, compressedSnapshot.Length, false);
                                
                                // These using blocks take ownership of the streams returned by
                                // UpdateSnapshot. If opening a report file here throws, the
                                // streams opened before it are still disposed.
                                using (dtoStream)
                                using (compressedSnapshot)
                                using (var statReportStream = Filesystem.File.OpenRead(false, statReportPath))
                                using (var beginReportStream = new StreamReader(Filesystem.File.OpenRead(false, beginReportPath)))
                                using (var scheduleReportStream = new StreamReader(Filesystem.File.OpenRead(false, scheduleReportPath)))
                                {
                                    // The server returns the stored snapshot, and its uncompressed
                                    // size replaces the saveset's total size.
                                    var synchedSnapshot = _protocolProvider.SyncSnapshot(uuidData.TaskId, scheduleReportStream, beginReportStream,
                                            dtoStream, compressedSnapshot, statReportStream, progressHandler);
                                    SavesetElement.TotalSize = synchedSnapshot.SaveSetUncompressedSize;
                                    _logger.Info($"Synced snapshot {synchedSnapshot.Id} for {statReportPath}");
                                }

                                // Store this snapshot as the new base snapshot in the disconnected backup data
                                BackupData.BaseSnapshots[uuidData.TaskId] = newHash;
                                // Records the new hash as the task's base snapshot. The next
                                // ValidateBaseSnapshots run compares this value with the server's
                                // latest hash, so this save must follow a successful upload.
                                SaveData();

                                // Update snapshot in the central server Snapshot folder
                                serviceConfig.SaveLastSnapshotHash(SavesetElement.Id, uuidData.TaskId, newHash);
                                // The database copy is named by hash; for example, hash "ab12"
                                // gives "snapshot.ab12.db". An existing file with that name is
                                // overwritten.
                                var synchedDbPath = Path.Combine(_databaseFolderPath, "snapshot." + newHash + ".db");
                                Filesystem.File.Copy(dbPathtemp, synchedDbPath, true);
                                MainContainer.Resolve<ICountingService>().StopProcessingFile();
                        }
                        catch (Exception e)
                        {
                                // Wraps any failure after the snapshot lookup, adding the saveset
                                // id and uuid.
                                throw new DisconnectedSyncException($"Disconnected Synchronisation : SyncSnapshot, Saveset {SavesetElement.Id} UUID {uuidData.Uuid}", e);
                        }
                }

                //******************************************************************************
                public void SyncErrorReport(UuidData uuidData)
                {
                        // Any report type other than Backup is treated as "Restore".
                        var typeStr = uuidData.ReportType == ReportType.Backup ? "Backup" : "Restore";
                        // For a backup, uuid "abc" gives "abc_Backup_BeginReport",
                        // "abc_Backup_ErrorReport" and "abc_Backup_ErrorReportDetail".
                        var beginReportStat = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_" + typeStr + "_BeginReport");
                        var endBackupReportStat = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_" + typeStr + "_ErrorReport");
                        var endBackupReportDetail = Filesystem.Path.Combine(ReportPath, uuidData.Uuid + "_" + typeStr + "_ErrorReportDetail");
                        try
                        {
                                using (var beginReportStream = new StreamReader(Filesystem.File.OpenRead(false, beginReportStat)))
                                using (var endReportStat = new StreamReader(Filesystem.File.OpenRead(false, endBackupReportStat)))
                                using (var endReportDetailStream = Filesystem.File.OpenRead(false, endBackupReportDetail))
                                {
                                        // Unlike the restore report, no counting-service tracking
                                        // is done around this upload.
                                        _protocolProvider.SyncErrorReport(uuidData.TaskId, beginReportStream, endReportStat, endReportDetailStream);
                                }

                                _logger.Info("Synced error report " + endBackupReportStat);
                        }
                        catch (Exception e)
                        {
                                // Wraps any failure, including a missing report file, adding the
                                // saveset, task and uuid.
                                throw new DisconnectedSyncException($"Disconnected Synchronisation : SyncErrorReport, Saveset: {SavesetElement.Id} Task: {uuidData.TaskId} Uuid: {uuidData.Uuid}", e);
                        }
                }

                /// <summary>
                ///     From the saveset : validate that all base snapshots are valid and throws if a base snapshot
                ///     is not the last snapshot of its task on the server
                /// </summary>
                public void ValidateBaseSnapshots()
                {
                        // Each entry maps a task to the snapshot hash the offline backups were
                        // built on.
                        foreach (var kv in BackupData.BaseSnapshots)
                        {
                                try
                                {
                                        // Asks the server for the task's latest snapshot hash.
                                        var hash = _protocolProvider.GetLastTaskSnapshotHash(kv.Key);
                                        // A null or empty answer, or a hash that differs (compared
                                        // as hex, ignoring case), means the local base is out of
                                        // date, so sync cannot go on.
                                        if (string.IsNullOrEmpty(hash) || !hash.Equals(kv.Value, StringComparison.OrdinalIgnoreCase))
                                        {
                                                throw new DisconnectedSyncException($"Disconnected Synchronisation error, Saveset {SavesetElement.Id} Task {kv.Key}" +
                                                            $" base Snapshot Hash {kv.Value} not found on the server or is not the last snapshot for the task");
                                        }
                                }
                                catch (DisconnectedSyncException e)
                                {
                                        // A mismatch is logged and rethrown unchanged, so the
                                        // first bad task ends the whole check.
                                        _logger.Error($"Disconnected snapshot for task {kv.Key} has an invalid base snapshot hash {kv.Value} , cannot synchronise", e);
                                        throw;
                                }
                                catch (Exception e)
                                {
                                        // Other failures, such as a failed server call, are turned
                                        // into DisconnectedSyncException, so callers only have to
                                        // catch one exception type.
                                        _logger.Error(e, $"Disconnected Synchronisation error, Saveset {SavesetElement.Id} Task {kv.Key} last snapshot not found on the server");
                                        throw new DisconnectedSyncException($"Disconnected Synchronisation error, Saveset {SavesetElement.Id} Task {kv.Key} last snapshot not found on the server", e);
                                }
                        }
                }

                /// <summary>
                ///     Compute new Snapshot DB and return all stream required for sync
                /// </summary>
                private string UpdateSnapshot(SnapshotElement snapshotElement, string endReport,
                        ISaveSetRepository savesetRepo, byte[] blockHash, byte[] sequenceHash, out Stream compressedSnapshot, out StreamReader dtoStream, out string dbPathTemp)
                {
                        // The database is unpacked into a temporary file, so the stored snapshot
                        // zip is never changed.
                        dbPathTemp = Filesystem.Path.GetTempFilename();
                        string newSnapshotVersion;

                        // The snapshot zip is named after the snapshot element's Id.
                        var snapshot = Filesystem.Path.Combine(SnapshotPath, snapshotElement.Id.ToString());
                        // Checks first, so a missing snapshot gives a clear error instead of a
                        // file-open failure.
                        if (!Filesystem.File.Exists(false, snapshot)) throw new DisconnectedSyncException("Snapshot file '" + snapshot + "' not found");

                        using (var zi = new ZipArchive(Filesystem.File.OpenRead(false, snapshot), ZipArchiveMode.Read))
                        using (var tempFile = Filesystem.File.Open(dbPathTemp, FileMode.Create, FileAccess.ReadWrite))
                        {
                                // Every zip entry is copied in turn into the same temporary file
                                // using a 2048-byte buffer. With a single entry, this simply
                                // unpacks the database.
                                foreach (var b in zi.Entries.Select(entry => entry.Open())) using (b) b.CopyTo(tempFile, 2048);
                        }

                        // The unpacked database must match the recorded snapshot hash. The error
                        // message names the zip file, not the temporary path.
                        CheckHashes(dbPathTemp, snapshotElement.Hash, snapshot);

                        // Update & Get version of the updated database
                        long snapshotDbVersion = 0;
                        // The repository is opened on the temporary copy, so the update below only
                        // changes that copy.
                        using (var savesetRepository = savesetRepo.GetServiceItemsRepository(dbPathTemp))
                        {
                                using (var tr = savesetRepository.CreateDbTransaction())
                                {
                                        // Update History state of any Added files
                                        savesetRepository.ChangeFileWithStateToState(FileState.Added, FileState.Active, tr.Transaction);
                                        // Committing makes the Added-to-Active state change part
                                        // of the file before its version is read and its bytes are
                                        // hashed.
                                        tr.Commit();
                                }

                                // The database version is read after the update and sent to the
                                // server in the end report.
                                snapshotDbVersion = savesetRepository.GetDbUserVersion();
                        }

                        var cryptoService = MainContainer.Resolve<ICryptoService>();

                        //Get Data Transfer Object to sync.
                        using (var snapshotEndReport = new StreamReader(Filesystem.File.OpenRead(false, endReport)))
                        {
                                // The stored end report is read from its JSON and filled in with
                                // the block and sequence hash references and the database version.
                                var endReportStat = Newtonsoft.Json.JsonConvert.DeserializeObject<EndBackupReport>(snapshotEndReport.ReadToEnd());
                                endReportStat.BlockHashRef = blockHash;
                                endReportStat.SequenceHashRef = sequenceHash;
                                endReportStat.SnapshotDbVersion = snapshotDbVersion;
                                using (var dbStream = Filesystem.File.OpenRead(false, dbPathTemp))
                                {
                                        // The hash covers the updated database, so it can differ
                                        // from the snapshot element's hash. It becomes the new
                                        // snapshot version and base hash.
                                        endReportStat.SnapshotHashRaw = cryptoService.Hash(dbStream);
                                        newSnapshotVersion = endReportStat.SnapshotHashRaw.ToHex();

                                        // Hashing read the stream to its end, so it is moved back
                                        // to the start before being compressed.
                                        dbStream.Position = 0;
                                        // The compressed stream names its entry after the new hash
                                        // and keeps the database's last write time.
                                        compressedSnapshot = Filesystem.CreateZipStream(dbStream, newSnapshotVersion, Filesystem.Path.TempFolder, Filesystem.File.GetLastWriteTimeUtc(dbPathTemp));
                                }
                                // The completed report is turned back into JSON and sent as the
                                // sync data object.
                                dtoStream = CommProviderBase.GetStreamReaderFromJson(endReportStat);
                        }

                        // Returned as hex so the caller can use it as the base snapshot value and
                        // in the database file name.
                        return newSnapshotVersion;
                }

                /// <summary>
                /// Runs lazily. Index 0 maps to "header_1", so headers are numbered from 1, with
                /// one per FrameHashes entry, in list order.
                /// </summary>
                private IEnumerable<IHeaderContentReader> HeaderContentReaders(string path,
                        List<FrameHashes> frameHashes)
                {
                        for (var index = 0; index < frameHashes.Count; index++)
                        {
                                var headerPath = Filesystem.Path.Combine(path, $"header_{index + 1}");

                                // Each reader uses the saveset's frame format version, so files
                                // are read in the format they were written in.
                                var reader = new BackupLocal.HeaderContentReader(SavesetElement.Config.FrameFormatVersion, Filesystem);
                                var contentPath = BackupLocal.BackupLocalHelper.GetContentFileName(headerPath);
                                // Both the header and its content file are checked before the
                                // reader opens them. A mismatch throws during enumeration, after
                                // earlier readers were already handed out.
                                CheckHashes(headerPath, frameHashes[index].Header);
                                CheckHashes(contentPath, frameHashes[index].Content);
                                reader.Open(headerPath, contentPath);
                                // The reader is handed to the caller without being disposed here.
                                yield return reader;
                        }
                }

                /// <summary>
                /// originalFile only changes the name shown in the error message, for example the
                /// zip a temporary file came from.
                /// </summary>
                private void CheckHashes(string file, byte[] expectedHash, string originalFile = null)
                {
                        using (var fileStream = Filesystem.File.OpenRead(false, file))
                        {
                                var fileHash = MainContainer.Resolve<ICryptoService>().Hash(fileStream);
                                // The hashes are compared byte by byte. Any difference throws, and
                                // the message shows both hashes as hex.
                                if (!expectedHash.SequenceEqual(fileHash))
                                {
                                        throw new DisconnectedSyncException($"File '{originalFile ?? file}' has an invalid hash (found {fileHash?.ToHex()}, expected {expectedHash.ToHex()})");
                                }
                        }
                }
        }
}
