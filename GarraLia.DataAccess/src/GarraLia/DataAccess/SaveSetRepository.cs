/*
 * Keeps one save set's SQLite files in one directory: snapshots named by hash, working copies and
 * reports named by random GUIDs, and the block and sequence stores. A working snapshot is created,
 * edited through the returned repository, then either moved to its hash name or deleted. Reports
 * are built the same way from a working snapshot or a stored one. WorkingSnapshotFilename and
 * WorkingReportFilename carry the current working paths between these calls, so each create must
 * come before its commit or discard. Item repositories are resolved from the Unity container
 * around a SqliteBaseRepository. Offline snapshots are read from a drive-specific directory
 * instead, and are unzipped there when needed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using GarraLia.DataAccess.LevelDB;
using GarraLia.DataAccess.Repositories;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Unity;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using GarraLia.Utils.Extensions.Core;
using Unity;

using NLog;

namespace GarraLia.DataAccess {
    public class SaveSetRepository : ISaveSetRepository {
        internal const string SaveSetMigrationNamespace = "GarraLia.DataAccess.Migrations.SaveSets";
        internal const string ReportsMigrationNamespace = "GarraLia.DataAccess.Migrations.Reports";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Root for every file this class names, except offline snapshots, which live under the
        /// directory given by BackupOfflineHelper.
        /// </summary>
        private readonly string _dirPath;
        private readonly long _saveSetId;
        private readonly IFileSystem _filesystem;
        private readonly IUnityContainer _container;

        /// <summary>
        /// The directory is created here, so later Copy, Move and Create calls into it have a
        /// parent that exists.
        /// </summary>
        public SaveSetRepository(IUnityContainer container, string dirPath, long saveSetId)
        {
            _container = container;
            _filesystem = container.Resolve<IFileSystem>();
            _saveSetId = saveSetId;
            _dirPath = dirPath;
            if (!_filesystem.Directory.Exists(false, _dirPath))
            {
                _filesystem.Directory.CreateDirectory(_dirPath);
            }
        }

        #region WorkingReport
        /// <summary>
        /// Set by CreateWorkingSnapshot and reset to empty by CommitWorkingSnapshot or
        /// DiscardWorkingSnapshot. CreateReportFromWorkingSnapshot copies from it, so it must be
        /// called in between.
        /// </summary>
        public string WorkingSnapshotFilename { get; private set; }

        /// <summary>
        /// Set by CreateReportFromSnapshot and reset to empty by CommitWorkingReport.
        /// </summary>
        public string WorkingReportFilename { get; private set; }

        /// <summary>
        /// Builds report.&lt;guid&gt;.db as a pruned copy of the current working snapshot and
        /// returns its path. The database and item repository are disposed before returning, so the
        /// caller gets a closed file.
        /// </summary>
        public string CreateReportFromWorkingSnapshot(string reportGuid, bool hasError)
        {
            string reportFilename = GetReportFilename(reportGuid);

            // An existing report is removed first, because the copy below is made with overwrite
            // set to false.
            if (_filesystem.File.Exists(false, reportFilename))
            {
                _filesystem.File.Delete(reportFilename);
            }

            _filesystem.File.Copy(WorkingSnapshotFilename, reportFilename, false);

            using (var database = new SqliteBaseRepository(reportFilename, SaveSetMigrationNamespace, false))
            {
                using (var itemsRepository = GetItemRepository<ServiceReportItemsRepository>(database))
                {
                    using (var transac = itemsRepository.CreateDbTransaction())
                    {
                        // With hasError, rows in any restorable state or in Processing are
                        // deleted. Without it, only rows in New are deleted.
                        itemsRepository.DeleteFilesWithState(transac.Transaction, hasError
                            ? FileStateHelper.RestorableStates().Concat(new[] {FileState.Processing}).ToArray()
                            : new[] {FileState.New});


                        // Runs in the same transaction as the deletions, so the single Commit
                        // applies both or neither.
                        itemsRepository.RemoveAllEmptyStatelessFolders(transac.Transaction);

                        transac.Commit();
                    }
                }

                // Placed after the commit because SQLite cannot VACUUM inside an open transaction.
                database.VacuumDatabase();
                database.CloseCurrentSession();
                database.ClosePendingSessions();
            }

            return reportFilename;
        }

        /// <summary>
        /// Copies a stored snapshot to a fresh workingReport.&lt;guid&gt;.db and returns a prepared
        /// report repository that keeps it open. That repository is what CommitWorkingReport
        /// expects later.
        /// </summary>
        public IServiceReportItemsRepository CreateReportFromSnapshot(byte[] snapshotHash, long snapshotId, bool isDisconnected, string letterDrive = null)
        {
            //Copy snapshot locally (if available)
            string hash = BlockData.HashToString(snapshotHash);

            WorkingReportFilename = _filesystem.Path.Combine(_dirPath, $"workingReport.{Guid.NewGuid()}.db");

            string snapshotFilename = GetSnapshotFilename(hash, isDisconnected);
            // A non-empty letterDrive replaces the hash-based source with the offline snapshot for
            // snapshotId. The hash is then used only in the log line.
            if(!string.IsNullOrEmpty(letterDrive))
                snapshotFilename = GetSnapshotFilename(snapshotId, letterDrive);
            _filesystem.File.Copy(snapshotFilename, WorkingReportFilename, false);

            var sqliteDatabase = new SqliteBaseRepository(WorkingReportFilename, SaveSetMigrationNamespace, false);
            var itemsRepository = GetItemRepository<ServiceReportItemsRepository>(sqliteDatabase);

            itemsRepository.PrepareReport();

            _logger.Info($"Working report created for saveset {_saveSetId} from snapshot {hash}");
            return itemsRepository;
        }

        /// <summary>
        /// Closes the repository's sessions before the file is checked and deleted. Any failure is
        /// logged, not rethrown, and the finally block always clears WorkingReportFilename.
        /// </summary>
        public void CommitWorkingReport(IServiceReportItemsRepository repository, string reportGuid)
        {
            try {
                repository?.ClosePendingSessions();

                if (!_filesystem.File.Exists(false, WorkingReportFilename))
                {
                    throw new InvalidOperationException("Working report not found");
                }
                _filesystem.File.Delete(WorkingReportFilename);

                _logger.Info($"Working report commited to {reportGuid} for saveset {_saveSetId}");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot commit working report");
            }
            finally
            {
                WorkingReportFilename = string.Empty;
            }
        }

        /// <summary>
        /// For example, reportGuid "abc" gives &lt;dir&gt;/report.abc.db.
        /// </summary>
        public string GetReportFilename(string reportGuid)
            => _filesystem.Path.Combine(_dirPath, $"report.{reportGuid}.db");

        /// <summary>
        /// Every call opens the single shared report.db with the Reports migrations, unlike the
        /// per-GUID report files.
        /// </summary>
        public IReportInfoRepository GetReportInfoRepository()
            => GetItemRepository<ReportInfoRepository>(CreateReportRepository());

        private SqliteBaseRepository CreateReportRepository()
            => new SqliteBaseRepository(_filesystem.Path.Combine(_dirPath, "report.db"), ReportsMigrationNamespace, false);
        #endregion
        #region Blocks

        /// <summary>
        /// Blocks and Sequences are bare names with no extension, combined directly under the save
        /// set directory.
        /// </summary>
        public string GetBlockRepositoryPath()
            => GetDatabaseFilename("Blocks");

        public string GetSequenceRepositoryPath()
            => GetDatabaseFilename("Sequences");

        /// <summary>
        /// The path is used as given and is not combined with the save set directory.
        /// </summary>
        public IHashRepository OpenHashRepository(string path, ICryptoService cryptoService)
            => new HashRepository(path, cryptoService);

        private string GetDatabaseFilename(string name)
            => _filesystem.Path.Combine(_dirPath, name);

        #endregion
        #region Snapshot
        /// <summary>
        /// Opens a snapshot in place, without copying it. A non-empty letterDrive selects the
        /// offline file by snapshotId; otherwise the hash-named file is used, under Disconnected
        /// when isDisconnected is set.
        /// </summary>
        public IClientItemsRepository OpenSnapshot(byte[] snapshotHash, long snapshotId, bool isDisconnected, string letterDrive = null)
        {
            if (!string.IsNullOrEmpty(letterDrive))
            {
                var sqliteBaseRepository = new SqliteBaseRepository(GetSnapshotFilename(snapshotId, letterDrive),
                    SaveSetMigrationNamespace, true);
                return GetItemRepository<ClientItemsRepository>(sqliteBaseRepository);
            }
            
            string hash = BlockData.HashToString(snapshotHash);

            var database = new SqliteBaseRepository(GetSnapshotFilename(hash, isDisconnected), SaveSetMigrationNamespace, true);
            return GetItemRepository<ClientItemsRepository>(database);
        }

        /// <summary>
        /// Hashes the whole file and compares the hex digest with expectedHash, ignoring case.
        /// FileShare.ReadWrite lets the check run while another handle has the file open.
        /// </summary>
        public bool CheckSnapshot(string snapshotFilename, ICryptoService cryptoService, string expectedHash)
        {
            using (Stream stream = _filesystem.File.Open(snapshotFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return cryptoService.Hash(stream).ToHex().ToLower().Equals(expectedHash.ToLower());
            }
        }

        /// <summary>
        /// Each call picks a new GUID name, so earlier working files are never reused. With an
        /// empty hash, nothing is copied and the repository is opened on the new, empty path.
        /// </summary>
        public IServiceItemsRepository CreateWorkingSnapshot(string snapshotHash, IBackupCommProvider backupCommProvider, ICryptoService cryptoService)
        {
            //Copy snapshot locally (if available)
            WorkingSnapshotFilename = _filesystem.Path.Combine(_dirPath, $"working.{Guid.NewGuid()}.db");

            if (string.IsNullOrEmpty(snapshotHash))
            {
                _logger.Warn("No snapshot found.");
            }
            else
            {
                string snapshotFilename = GetSnapshotFilename(snapshotHash, false);
                // The && keeps CheckSnapshot from opening a missing file. A missing local copy and
                // a corrupt one both fall through to the download.
                if (_filesystem.File.Exists(false, snapshotFilename) && CheckSnapshot(snapshotFilename, cryptoService, snapshotHash))
                {
                    _filesystem.File.Copy(snapshotFilename, WorkingSnapshotFilename, false);
                }
                else
                {
                    _logger.Warn("Local snapshot {1} has invalid hash, start downloading from server (for saveset id {0})", _saveSetId, snapshotHash);

                    // The download is written straight to the working path, so a bad download
                    // fails verification below and the DataBaseException is thrown before any
                    // repository is created.
                    backupCommProvider.GetLastSnapshot(WorkingSnapshotFilename);

                    if (!CheckSnapshot(WorkingSnapshotFilename, cryptoService, snapshotHash))
                    {
                        throw new DataBaseException("Snapshot database hash is invalid");
                    }
                }
            }

            var sqliteDatabase = new SqliteBaseRepository(WorkingSnapshotFilename, SaveSetMigrationNamespace, false);
            var itemsRepository = GetItemRepository<ServiceItemsRepository>(sqliteDatabase);

            // PrepareSnapshot is run only here; the copies made by CreateCopyLastSnapshot are
            // returned without it.
            itemsRepository.PrepareSnapshot();
            
            _logger.Info("Working snapshot created for saveset {0} from snapshot {1}", _saveSetId, snapshotHash);
            return itemsRepository;
        }

        /// <summary>
        /// Returns null for a missing file; otherwise it edits that file in place, with no copy and
        /// no hash check.
        /// </summary>
        public IServiceItemsRepository GetServiceItemsRepository(string snapshotFilename)
        {
            if (!_filesystem.File.Exists(false, snapshotFilename))
            {
                return null;
            }

            _logger.Info("Editing snapshot {1} for saveset {0}", _saveSetId, snapshotFilename);

            return GetItemRepository<ServiceItemsRepository>(new SqliteBaseRepository(snapshotFilename, SaveSetMigrationNamespace, false));
        }

        /// <summary>
        /// Same verify-or-download flow as CreateWorkingSnapshot, but the target is the caller's
        /// path and no working-file property is touched.
        /// </summary>
        public IServiceItemsRepository CreateCopyLastSnapshot(string snapshotHash, string copySnapshotFilename, IBackupCommProvider backupCommProvider, ICryptoService cryptoService)
        {
            //Copy snapshot locally (if available)
            if (string.IsNullOrEmpty(snapshotHash))
            {
                _logger.Warn("No snapshot found.");
            }
            else
            {
                string snapshotFilename = GetSnapshotFilename(snapshotHash, false);
                // This delete happens only when a hash is given. With an empty hash, an existing
                // file at copySnapshotFilename is opened as it is.
                if (_filesystem.File.Exists(false, copySnapshotFilename))
                {
                    _filesystem.File.Delete(copySnapshotFilename);
                }

                if (_filesystem.File.Exists(false, snapshotFilename) && CheckSnapshot(snapshotFilename, cryptoService, snapshotHash))
                {
                    _filesystem.File.Copy(snapshotFilename, copySnapshotFilename, false);
                }
                else
                {
                    _logger.Warn("Local snapshot {1} has invalid hash, start downloading from server (for saveset id {0})", _saveSetId, snapshotHash);

                    backupCommProvider.GetLastSnapshot(copySnapshotFilename);

                    if (!CheckSnapshot(copySnapshotFilename, cryptoService, snapshotHash))
                    {
                        throw new DataBaseException("Snapshot database hash is invalid");
                    }
                }
            }

           var itemsRepository = GetItemRepository<ServiceItemsRepository>(new SqliteBaseRepository(copySnapshotFilename, SaveSetMigrationNamespace, false));

            _logger.Info("Copy of snapshot created for saveset {0} from snapshot {1}", _saveSetId, snapshotHash);
            return itemsRepository;
        }

        /// <summary>
        /// Renames the working file to snapshot.&lt;hash&gt;.db, the path later found by
        /// GetSnapshotFilename(hash, false). Failures are logged, not rethrown, and
        /// WorkingSnapshotFilename is cleared in every case.
        /// </summary>
        public void CommitWorkingSnapshot(IServiceItemsRepository repository, string snapshotHash)
        {
            try {
                repository?.ClosePendingSessions();

                if (!_filesystem.File.Exists(false, WorkingSnapshotFilename))
                {
                    throw new InvalidOperationException("Working snapshot not found");
                }

                //Rename working snapshot
                _filesystem.File.Move(WorkingSnapshotFilename, GetSnapshotFilename(snapshotHash, false));

                _logger.Info("Snapshot with identifier {0} sent to server", snapshotHash);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot commit working snapshot");
            }
            finally
            {
                WorkingSnapshotFilename = string.Empty;
            }
        }

        /// <summary>
        /// Unlike the commit methods, this has no catch, so failures propagate; the finally block
        /// still clears WorkingSnapshotFilename.
        /// </summary>
        public void DiscardWorkingSnapshot(IServiceItemsRepository repository)
        {
            try {
                repository?.ClosePendingSessions();

                if (_filesystem.File.Exists(false, WorkingSnapshotFilename))
                {
                    _filesystem.File.Delete(WorkingSnapshotFilename);
                }
            } finally {
                WorkingSnapshotFilename = string.Empty;
            }
        }

        /// <summary>
        /// For example, hash "ab12" with isDisconnected gives
        /// &lt;dir&gt;/Disconnected/snapshot.ab12.db, and without it gives
        /// &lt;dir&gt;/snapshot.ab12.db.
        /// </summary>
        public string GetSnapshotFilename(string snapshotHash, bool isDisconnected) =>
            isDisconnected ?
            _filesystem.Path.Combine(_dirPath, "Disconnected", $"snapshot.{snapshotHash}.db") :
            _filesystem.Path.Combine(_dirPath, $"snapshot.{snapshotHash}.db");

        /// <summary>
        /// Looks for &lt;offline dir&gt;/snapshot/snapshot_&lt;id&gt;.db and, if it is absent,
        /// extracts snapshot_&lt;id&gt;.zip from the same folder. The .db path is returned even
        /// when extraction did not produce it.
        /// </summary>
        public string GetSnapshotFilename(long snapshotId, string letterDrive = null)
        {
            var backupOfflineHelper = _container.Resolve<BackupOfflineHelper>();
            string snapshotFile = _filesystem.Path.Combine(backupOfflineHelper.GetRestoreOfflineSaveSetDirectory(letterDrive, _saveSetId), _filesystem.Path.Combine("snapshot", $"snapshot_{snapshotId}.db"));
            if (!_filesystem.File.Exists(false, snapshotFile))
            {
                var snapshotZipFile = _filesystem.Path.Combine(backupOfflineHelper.GetRestoreOfflineSaveSetDirectory(letterDrive, _saveSetId), _filesystem.Path.Combine("snapshot", $"snapshot_{snapshotId}.zip"));
                ExtractSnapshotFile(snapshotZipFile, snapshotFile);
            }

            return snapshotFile;
        }

        /// <summary>
        /// A missing zip is skipped without logging. Any exception during extraction is logged, and
        /// a partly written target is deleted so it is not mistaken later for a complete snapshot.
        /// </summary>
        private void ExtractSnapshotFile(string snapshotZipFile, string snapshotFile)
        {
            try
            {
                if (_filesystem.File.Exists(false, snapshotZipFile))
                {
                    using (ZipArchive archive = new ZipArchive(_filesystem.File.OpenRead(false, snapshotZipFile), ZipArchiveMode.Read))
                    {
                        // Every entry is written to the same target, each Create replacing the
                        // previous one, so with several entries the last one remains.
                        foreach (var zipArchiveEntry in archive.Entries)
                        {
                            using (Stream inStream = zipArchiveEntry.Open())
                            {
                                using (Stream outStream = _filesystem.File.Create(snapshotFile))
                                {
                                    // Copies in 4096-byte chunks.
                                    inStream.CopyTo(outStream, 4096);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Can't extract Snapshot file : " + snapshotZipFile);
                try
                {
                    if (_filesystem.File.Exists(false, snapshotFile))
                    {
                        _filesystem.File.Delete(snapshotFile);
                    }
                }
                catch (Exception deleteException)
                {
                    _logger.Error(deleteException, "Can't delete partial Snapshot file : " + snapshotFile);
                }
            }
        }
        #endregion

        /// <summary>
        /// Resolves T from the container and passes the SqliteBaseRepository as a constructor
        /// argument through OrderedParametersOverride. The resolved repository then works on that
        /// database, so disposing one is tied to the other's lifetime.
        /// </summary>
        private T GetItemRepository<T>(SqliteBaseRepository repository)
            => _container.Resolve<T>(new OrderedParametersOverride(repository));
        
    }
}
