/*
 * Manages the SQLite files of one save set inside one directory: hash-named snapshots, temporary
 * working snapshot and working report copies, per-GUID reports, a shared report database, and
 * offline snapshots extracted from zip archives. A working snapshot is copied from the local
 * snapshot when its hash verifies, otherwise downloaded from the server and verified.
 * CommitWorkingSnapshot then moves it to its hash name and DiscardWorkingSnapshot deletes it, and
 * both clear WorkingSnapshotFilename. CreateReportFromWorkingSnapshot therefore has to run after
 * CreateWorkingSnapshot and before either of those. File access goes through an IFileSystem taken
 * from the service locator.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GarroTia.DataAccess.Blocks;
using GarroTia.DataAccess.Repositories;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.ServiceLocation;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.DataAccess
{
    /// <summary>
    /// One instance tracks one working snapshot and one working report path at a time; starting a
    /// new one replaces the stored path without deleting the earlier file.
    /// </summary>
    public class SaveSetRepository : ISaveSetRepository
    {
        #region Members

        /// <summary>
        /// Directory holding every file this class builds a path for. Only the two-argument
        /// constructor sets it.
        /// </summary>
        private readonly string _dirPath;
        private readonly long _saveSetId;
        private readonly IFileSystem _filesystem;
        private static readonly ILog _logger = LogManager.GetLogger("SaveSetRepository");
        /// <summary>
        /// Migration set for snapshot-shaped databases: snapshots, working copies and per-GUID
        /// reports all use it.
        /// </summary>
        private const string SaveSetMigrationNamespace = "GarroTia.DataAccess.Migrations.SaveSets";
        /// <summary>
        /// Migration set for the single shared report.db built by CreateReportRepository.
        /// </summary>
        private const string ReportsMigrationNamespace = "GarroTia.DataAccess.Migrations.Reports";

        #endregion

        #region Constructor

        /// <summary>
        /// Used alone, this leaves _dirPath null and _saveSetId zero; only the file system is
        /// resolved.
        /// </summary>
        public SaveSetRepository()
        {
            _filesystem = ServiceLocator.Current.GetInstance<IFileSystem>();
        }

        public SaveSetRepository(string dirPath, long saveSetId)
            : this()
        {
            _saveSetId = saveSetId;
            _dirPath = dirPath;
            // The directory is created up front so later copies, moves and extractions into it
            // have a parent folder.
            if (!_filesystem.Directory.Exists(false, _dirPath))
            {
                _filesystem.Directory.CreateDirectory(_dirPath);
            }
        }

        /// <summary>
        /// Gets or sets the working snapshot filename.
        /// </summary>
        /// <value>The working snapshot filename.</value>
        public string WorkingSnapshotFilename { get; private set; }

        /// <summary>
        /// Gets or sets the working report filename.
        /// </summary>
        /// <value>The working report filename.</value>
        public string WorkingReportFilename { get; private set; }

        #endregion

        #region ISaveSetRepository Members

        /// <summary>
        /// Creates the report from working snapshot.
        /// </summary>
        /// <param name="reportGuid">The report GUID.</param>
        /// <returns>
        /// Report filename.
        /// </returns>
        public string CreateReportFromWorkingSnapshot(string reportGuid, bool hasError)
        {
            var reportFilename = GetReportFilename(reportGuid);
           
            // Any report already stored under the same GUID is removed first, so the copy below
            // starts from the current working snapshot.
            if (_filesystem.File.Exists(false, reportFilename))
            {
                _filesystem.File.Delete(reportFilename);
            }

            _filesystem.File.Copy(WorkingSnapshotFilename, reportFilename);

            using (var repository = new SqliteBaseRepository(reportFilename, SaveSetMigrationNamespace))
            {
                using (var reportRepository = new ServiceReportItemsRepository(repository))
                using (var transaction = reportRepository.CreateDbTransaction())
                {
                    // With hasError, entries in any restorable state or in FileFilteredCanceled
                    // are deleted; otherwise only FileRestored entries go. Folders left empty and
                    // without a state are removed next, and both steps commit together in one
                    // transaction.
                    reportRepository.DeleteFilesWithState(transaction.Transaction, hasError ? FileStateHelper.RestorableStates().Concat(new[] {FileState.FileFilteredCanceled}).ToArray() : new[] {FileState.FileRestored} );
                    reportRepository.RemoveAllEmptyStatelessFolders(transaction.Transaction);

                    transaction.Commit();
                }

                // Vacuuming after the deletions shrinks the report file, and closing both session
                // kinds releases it before its path is returned.
                repository.VacuumDatabase();
                repository.CloseCurrentSession();
                repository.ClosePendingSessions();
            }

            return reportFilename;
        }

        /// <summary>
        /// Creates the report from snapshot.
        /// </summary>
        /// <param name="snapshotHash">The snapshot hash.</param>
        /// <returns>The working report repository.</returns>
        public IServiceReportItemsRepository CreateReportFromSnapshot(byte[] snapshotHash, long snapshotId, bool isDisconnected, string letterDrive = null)
        {
            var hash = snapshotHash.HashToString();

            // A fresh GUID gives every call a new file name; a previous working report file is
            // left on disk, and only its stored path is replaced.
            WorkingReportFilename = _filesystem.Path.Combine(_dirPath, string.Format("workingReport.{0}.db", Guid.NewGuid()));

            var snapshotFilename = GetSnapshotFilename(hash, isDisconnected);
            // When a drive letter is given, the offline snapshot found by id replaces the
            // hash-based path; that lookup may extract it from a zip first.
            if (!String.IsNullOrEmpty(letterDrive))
            {
                snapshotFilename = GetSnapshotFilename(snapshotId, letterDrive);
            }
            _filesystem.File.Copy(snapshotFilename, WorkingReportFilename);

            // The caller owns the returned repository and is expected to pass it back to
            // CommitWorkingReport.
            var repository = new ServiceReportItemsRepository(new SqliteBaseRepository(WorkingReportFilename, SaveSetMigrationNamespace));
            
            repository.PrepareReport();

            _logger.InfoFormat("Working report created for saveset {0} from snapshot {1}", _saveSetId, hash );

            return repository;
        }

        /// <summary>
        /// Commits the working report.
        /// </summary>
        public void CommitWorkingReport(IServiceReportItemsRepository repository, string reportGuid)
        {
            try
            {
                // Pending sessions are closed before the file is deleted so no open connection
                // still holds it.
                if (repository != null)
                    repository.ClosePendingSessions();

                if (!_filesystem.File.Exists(false, WorkingReportFilename))
                {
                    throw new InvalidOperationException("Working report not found");
                }

                // Committing the working report deletes the file. reportGuid appears only in the
                // log message.
                _filesystem.File.Delete(WorkingReportFilename);

                _logger.InfoFormat("Working report commited to {0} for saveset {1}", reportGuid, _saveSetId);
            }
            catch (Exception ex)
            {
                _logger.Error("Cannot commit working report", ex);
            }
            finally
            {
                // Cleared whether or not the commit succeeded, so a later commit without a new
                // working report fails the existence check.
                WorkingReportFilename = String.Empty;
            }
        }

        public string GetReportFilename(string reportGuid)
        {
            // For example, GUID "abc" maps to "report.abc.db" inside the save set directory.
            return _filesystem.Path.Combine(_dirPath, String.Format("{0}.{1}.db", "report", reportGuid));
        }

        public IReportInfoRepository GetReportInfoRepository()
        {
            return new ReportInfoRepository(CreateReportRepository());
        }

        private SqliteBaseRepository CreateReportRepository()
        {
            // Unlike per-GUID reports, this is one fixed "report.db" per directory and uses the
            // reports migration set.
            return new SqliteBaseRepository(_filesystem.Path.Combine(_dirPath, "report" + ".db"), ReportsMigrationNamespace);
        }

        public string GetBlockRepositoryPath()
        {
            return GetDatabaseFilename("Blocks");
        }

        public string GetSequenceRepositoryPath()
        {
            return GetDatabaseFilename("Sequences");
        }
        public IHashRepository OpenHashRepository(string path, ICryptoService cryptoService)
        {
            // The path is used as passed; it is not combined with the save set directory.
            return new HashRepository(path, cryptoService);
        }
      
        /// <summary>
        /// Blocks and Sequences paths get no extension; the name is combined with the directory as
        /// given.
        /// </summary>
        private string GetDatabaseFilename(string name)
        {
            return _filesystem.Path.Combine(_dirPath, name);
        }

        public IClientItemsRepository OpenSnapshot(byte[] snapshotHash, long snapshotId, bool isDisconnected, string letterDrive = null)
        {
            // An offline snapshot chosen by drive letter takes precedence over the hash-named
            // file, which may sit in the Disconnected subfolder.
            if (!String.IsNullOrEmpty(letterDrive))
            {
                return new ClientItemsRepository(new SqliteBaseRepository(GetSnapshotFilename(snapshotId, letterDrive), SaveSetMigrationNamespace, true));
            }
            var hash = snapshotHash.HashToString();
            return new ClientItemsRepository(new SqliteBaseRepository(GetSnapshotFilename(hash, isDisconnected), SaveSetMigrationNamespace, true));
        }

        public bool CheckSnapshot(string snapshotFilename, ICryptoService cryptoService, string expectedHash)
        {
            // The snapshot is opened read-only with ReadWrite sharing, so it can be hashed while
            // another handle has it open for writing.
            using (var stream = _filesystem.File.Open(snapshotFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The whole file's hash is rendered as hex and compared in lower case, so "AB12"
                // and "ab12" match. expectedHash must not be null.
                return cryptoService.Hash(stream).ToHex().ToLower().Equals(expectedHash.ToLower());
            }
        }

        public IServiceItemsRepository CreateWorkingSnapshot(string snapshotHash, IBackupCommProvider backupCommProvider, ICryptoService cryptoService)
        {
            // Each call picks a new GUID-based name; the path stays recorded until commit or
            // discard clears it.
            WorkingSnapshotFilename = _filesystem.Path.Combine(_dirPath, string.Format("working.{0}.db", Guid.NewGuid()));
            if (string.IsNullOrEmpty(snapshotHash))
            {
                // With no hash, nothing is copied, so the repository below is built on a path
                // where no earlier file was placed.
                _logger.Warn("No snapshot found.");
            }
            else
            {
                var snapshotFilename = GetSnapshotFilename(snapshotHash,false);

                // The local copy is used only when it exists and its hash matches; a missing file
                // or a mismatch both lead to a download.
                if (_filesystem.File.Exists(false, snapshotFilename) && CheckSnapshot(snapshotFilename, cryptoService, snapshotHash))
                {
                    _filesystem.File.Copy(snapshotFilename, WorkingSnapshotFilename);
                }
                else
                {
                    _logger.WarnFormat("Local snapshot {1} has invalid hash, start downloading from server (for saveset id {0})", _saveSetId, snapshotHash);
                    // The server copy is written straight to the working path and verified; on a
                    // mismatch a DataBaseException is thrown and the downloaded file stays on
                    // disk.
                    backupCommProvider.GetLastSnapshot(WorkingSnapshotFilename);
                    if (!CheckSnapshot(WorkingSnapshotFilename, cryptoService, snapshotHash))
                    {
                        throw new DataBaseException("Snapshot database hash is invalid");
                    }
                }
            }
            var repository = new ServiceItemsRepository(new SqliteBaseRepository(WorkingSnapshotFilename, SaveSetMigrationNamespace));

            repository.PrepareSnapshot();

            _logger.InfoFormat("Working snapshot created for saveset {0} from snapshot {1}", _saveSetId, snapshotHash);

            return repository;
        }

        public IServiceItemsRepository GetServiceItemsRepository(string snapshotFilename)
        {
            // Returns null rather than throwing when the file is absent, so callers must test the
            // result.
            if (!_filesystem.File.Exists(false, snapshotFilename))
                return null;

            _logger.InfoFormat("Editing snapshot {1} for saveset {0}", _saveSetId, snapshotFilename);

            return new ServiceItemsRepository(new SqliteBaseRepository(snapshotFilename, SaveSetMigrationNamespace));
        }

        /// <summary>
        /// Same local-or-download logic as CreateWorkingSnapshot, but the destination comes from
        /// the caller, an old copy is deleted first, PrepareSnapshot is not called and
        /// WorkingSnapshotFilename is untouched.
        /// </summary>
        public IServiceItemsRepository CreateCopyLastSnapshot(string snapshotHash, string copySnapshotFilename, IBackupCommProvider backupCommProvider, ICryptoService cryptoService)
        {
            // With an empty hash, the deletion below is skipped, so any older file at
            // copySnapshotFilename is what the repository opens.
            if (string.IsNullOrEmpty(snapshotHash))
                _logger.Warn("No snapshot found.");
            else
            {
                var snapshotFilename = GetSnapshotFilename(snapshotHash, false);

                if (_filesystem.File.Exists(false, copySnapshotFilename))
                {
                    _filesystem.File.Delete(copySnapshotFilename);
                }

                if (_filesystem.File.Exists(false, snapshotFilename) && CheckSnapshot(snapshotFilename, cryptoService, snapshotHash))
                {
                    _filesystem.File.Copy(snapshotFilename, copySnapshotFilename);
                }
                else
                {
                    _logger.WarnFormat("Local snapshot {1} has invalid hash, start downloading from server (for saveset id {0})", _saveSetId, snapshotHash);
                    backupCommProvider.GetLastSnapshot(copySnapshotFilename);
                    if (!CheckSnapshot(copySnapshotFilename, cryptoService, snapshotHash))
                    {
                        throw new DataBaseException("Snapshot database hash is invalid");
                    }
                }
            }

            var repository = new ServiceItemsRepository(new SqliteBaseRepository(copySnapshotFilename, SaveSetMigrationNamespace));

            _logger.InfoFormat("Copy of snapshot created for saveset {0} from snapshot {1}", _saveSetId, snapshotHash);

            return repository;
        }

        /// <summary>
        /// Commits the working snapshot.
        /// </summary>
        public void CommitWorkingSnapshot(IServiceItemsRepository repository, string snapshotHash)
        {
            try
            {
                if (repository != null)
                    repository.ClosePendingSessions();

                if (!_filesystem.File.Exists(false, WorkingSnapshotFilename))
                {
                    throw new InvalidOperationException("Working snapshot not found");
                }

                // The working file becomes the snapshot named by the hash the caller passes, which
                // is the name later lookups by hash expect.
                _filesystem.File.Move(WorkingSnapshotFilename, GetSnapshotFilename(snapshotHash,false));

                _logger.InfoFormat("Snapshot with identifier {0} sent to server", snapshotHash);
            }
            catch(Exception ex)
            {
                _logger.Error("Cannot commit working snapshot", ex);
            }
            finally
            {
                WorkingSnapshotFilename = String.Empty;
            }
        }

        /// <summary>
        /// Unlike the commits, exceptions propagate here, but the finally block still clears the
        /// stored path; a missing working file is not an error.
        /// </summary>
        public void DiscardWorkingSnapshot(IServiceItemsRepository repository)
        {
            try
            {
                if (repository != null)
                    repository.ClosePendingSessions();

                if (_filesystem.File.Exists(false, WorkingSnapshotFilename))
                {
                    _filesystem.File.Delete(WorkingSnapshotFilename);
                }
            }
            finally
            {
                WorkingSnapshotFilename = String.Empty;
            }
        }

        #endregion

        public string GetSnapshotFilename(string snapshotHash, bool isDisconnected)
        {
            // For hash "ab12": connected gives "snapshot.ab12.db" in the directory; disconnected
            // gives "Disconnected\snapshot.ab12.db", the backslash coming from the format string
            // itself.
            if (!isDisconnected)
                return _filesystem.Path.Combine(_dirPath, string.Format("{0}.{1}.db", "snapshot", snapshotHash));
            else
                return _filesystem.Path.Combine(_dirPath, string.Format("{0}\\{1}.{2}.db", "Disconnected", "snapshot", snapshotHash));
        }

        public string GetSnapshotFilename(long snapshotId, string letterDrive = null)
        {
            // For id 42 the path is "snapshot\snapshot_42.db" under the offline save set directory
            // for the given drive.
            var snapshotFilename = _filesystem.Path.Combine(BackupOfflineHelper.GetRestoreOfflineSaveSetDirectory(letterDrive, _saveSetId),
                _filesystem.Path.Combine("snapshot", String.Format("{0}_{1}.db", "snapshot", snapshotId)));

            // When the database is absent, "snapshot_42.zip" in the same folder is extracted to
            // that path; the path is returned even if the zip is missing or extraction failed.
            if (!_filesystem.File.Exists(false, snapshotFilename))
            {
                var snapshotZipFilename = _filesystem.Path.Combine(BackupOfflineHelper.GetRestoreOfflineSaveSetDirectory(letterDrive, _saveSetId), _filesystem.Path.Combine("snapshot", String.Format("{0}_{1}.zip", "snapshot", snapshotId)));
                ExtractSnapshotFile(snapshotZipFilename, snapshotFilename);
            }

            return snapshotFilename;
        }

        private void ExtractSnapshotFile(string snapshotZipFile, string snapshotFile)
        {
            try
            {
                if (_filesystem.File.Exists(false, snapshotZipFile))
                {
                    using (var archive = new ZipArchive(_filesystem.File.OpenRead(false, snapshotZipFile), ZipArchiveMode.Read))
                    {
                        // Every entry is written to the same snapshotFile, recreated for each
                        // entry, so the file ends holding only the last entry's contents.
                        foreach (var entry in archive.Entries)
                        {
                            using (var entryDestination = entry.Open())
                            {
                                using (var destination = _filesystem.File.Create(snapshotFile))
                                {
                                    entryDestination.CopyTo(destination, 4096);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.ErrorFormat(String.Format("Can't extract Snapshot file : {0}", snapshotZipFile), e);
                try
                {
                    if (_filesystem.File.Exists(false, snapshotFile))
                    {
                        _filesystem.File.Delete(snapshotFile);
                    }
                }
                catch (Exception deleteException)
                {
                    // A failed cleanup is logged as well, leaving the partial file in place.
                    _logger.ErrorFormat(String.Format("Can't delete partial Snapshot file : {0}", snapshotFile), deleteException);
                }
            }
        }
    }
}
