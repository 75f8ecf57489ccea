/*
 * Packages the working snapshot and a generated report and sends them through the backup's
 * communication transport, either as a finished snapshot or as an error report. Unity injects its
 * dependencies as properties. Both send paths go through CreateReport. It may clean the items
 * database, then compacts it, checks its integrity and closes the session before creating a report
 * from the working snapshot. Files are zipped into the temp folder before sending, and snapshot
 * upload progress is throttled and passed to ProgressEvent.
 */
using System;
using NLog;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public class DatabaseChecker
    {
        #region events

        /// <summary>
        /// Private event wired to SendDbProgress only while SendSnapshot runs, and passed to the
        /// transport as its progress callback.
        /// </summary>
        event ProgressHandler OnSendFile;

        #endregion

        #region dependency properties
        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public ISaveSetRepository SaveSetRepository { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }
        
        [Dependency]
        public ICryptoService CryptoService { get; set; }

        [Dependency]
        public ReportInfo ReportsInfo { get; set; }
        #endregion dependency properties

        #region private properties
        private Localization.LocalizedStrings Strings => LocalizedStrings.Instance;
        #endregion

        #region methods

        private void SendDbProgress(ProgressEventArgs e)
        {
            // Throttle decides whether this update is raised, so not every chunk produces a
            // progress event.
            if (ProgressEvent.Throttle())
            {
                ProgressEvent.RaiseProgress(Strings.saveSet_sendFile, e.Processed, e.Target);
            }
        }

        /// <summary>
        /// Returns the transport's result and writes the hex of the snapshot file's hash to
        /// snapshotHash; any failure is logged and rethrown, and the report file is removed
        /// afterwards either way.
        /// </summary>
        public SnapshotCreationInfo SendSnapshot(BackupsInfo backupsInfo, byte[] blockHash, byte[] sequenceHash, ref string snapshotHash)
        {
            OnSendFile += SendDbProgress;
            var reportFile = "";
            try
            {
                Log.Info("Start sending Snapshot");

                SnapshotCreationInfo retValue;
                var snapshotFile = SaveSetRepository.WorkingSnapshotFilename;
                var snapshotUuid = ItemsRepository.GetDbUserVersion();
                
                // The report is built first, so the vacuum and session close it performs happen
                // before the snapshot file is opened and hashed below.
                reportFile = CreateReport(backupsInfo, false);
                using (var reportFileStream = FileSystem.File.OpenRead(false, reportFile))
                {
                    reportFileStream.Position = 0;
                    using (var reportFileStreamToSend = FileSystem.CreateZipStream(reportFileStream, reportFile, BackupParameters.TempFolder, FileSystem.File.GetLastWriteTimeUtc(reportFile)))
                    using (var snapshotFileStream = FileSystem.File.OpenRead(false, snapshotFile))
                    {
                        // Hashing reads the stream, so its position is reset to zero before the
                        // zip stream reads it again.
                        var snapshotFileHash = CryptoService.Hash(snapshotFileStream);
                        snapshotFileStream.Position = 0;
                        using (var snapshotFileStreamToSend = FileSystem.CreateZipStream(snapshotFileStream, snapshotFile, BackupParameters.TempFolder, FileSystem.File.GetLastWriteTimeUtc(snapshotFile)))
                        {
                            retValue = BackupParameters.CommunicationTransport.SendSnapshot(snapshotUuid, snapshotFileStreamToSend, snapshotFileHash, 
                                blockHash, sequenceHash, backupsInfo, reportFileStreamToSend, OnSendFile);
                            Log.Info("Snapshot sent to server : bytes transfered {0}, snapshot size {1}, file count {2}, bytes removed {3}",
                                backupsInfo.BytesTransferred,
                                backupsInfo.SnapshotFilesSize,
                                backupsInfo.SnapshotFilesCount,
                                backupsInfo.TotalBytesRemoved);
                            // Set only after a successful send; on failure the ref argument keeps
                            // its incoming value.
                            snapshotHash = snapshotFileHash.ToHex();
                            Log.Info("Snapshot hash : {0}", snapshotHash);
                            Log.Info("Blocks   hash : {0}", blockHash.ToHex());
                            Log.Info("Sequence hash : {0}", sequenceHash.ToHex());
                        }
                    }
                }

                return retValue;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "ERROR sending Snapshot");
                throw;
            }
            finally
            {
                // Deletion errors are ignored so they cannot replace the returned result or the
                // exception being rethrown.
                try
                {
                    if (FileSystem.File.Exists(false, reportFile))
                    {
                        FileSystem.File.Delete(reportFile);
                    }

                }
                catch (Exception)
                {
                    // Explorer or antivirus prevent file suppression
                }
                // Unsubscribing in finally keeps repeated calls from stacking handlers on the
                // event.
                OnSendFile -= SendDbProgress;
            }
        }

        public void SendErrorReport(BackupsInfo backupsInfo)
        {
            ProgressEvent.RaiseNewStep(ProgressSteps.Sending);
            Log.Info("Sending error report");
            // Without a working snapshot no report can be built, so the transport gets a null
            // stream instead.
            if (!string.IsNullOrEmpty(SaveSetRepository.WorkingSnapshotFilename))
            {
                var reportFile = CreateReport(backupsInfo, true);
                using (var reportStream = FileSystem.File.OpenRead(false, reportFile))
                {
                    reportStream.Position = 0;
                    using (var zipStream = FileSystem.CreateZipStream(reportStream, reportFile, BackupParameters.TempFolder, FileSystem.File.GetLastWriteTimeUtc(reportFile)))
                    {
                        BackupParameters.CommunicationTransport.SendErrorReport(ReportsInfo, zipStream);
                    }
                }
            }
            else
            {
                BackupParameters.CommunicationTransport.SendErrorReport(ReportsInfo, null);
                Log.Info("No report send");
            }
        }
        
        private string CreateReport(BackupsInfo backupsInfo, bool hasError)
        {
            // Only the first scheduled backup purges removed items and empty folders, groups, disk
            // packs and disks, committing both in one transaction.
            if (BackupParameters.IsFirstScheduleBackup)
            {
                using (var transaction = ItemsRepository.CreateDbTransaction())
                {
                    // Remove all REMOVED items before vacuum
                    ItemsRepository.CleanRemovedItems(transaction.Transaction);
                    ItemsRepository.RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(false, transaction.Transaction);
                    transaction.Commit();
                }
            }
            // Compact database (must be executed outside of a transaction)
            ItemsRepository.VacuumDatabase();

            // Check database integrity
            if (ItemsRepository.CheckIntegrity())
            {
                // Close session before sending database
                ItemsRepository.CloseSession();
                
                // Reached only when the integrity check passes; otherwise
                // InvalidOperationException is thrown and no report is created.
                return SaveSetRepository.CreateReportFromWorkingSnapshot(backupsInfo.UUID, hasError);
            }

            throw new InvalidOperationException("Database corrupted");
        }

        #endregion methods
    }
}
