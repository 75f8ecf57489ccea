/*
 * Extends the offline provider so that a local backup keeps one database file per snapshot id in
 * the snapshot folder and removes files that the save set no longer lists. After the base class
 * has stored the new snapshot file, SendSnapshot deletes orphaned snapshot files. If any were
 * removed and the backup succeeded, it also drops the save set's content folder under local
 * storage. Initialise loads state through the base class. When the schedule asks to optimise
 * storage, it then runs a referential cleanup whose outcome is kept in IsClean and written by
 * SaveData. CheckSynchronizedSnapshot compares the newest server snapshot for a task with the
 * files on disk.
 */
using System;
using System.Linq;
using NLog;
using Unity;
using GarraLia.Communication.BackupLocal;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.Communication.Protocols
{
    public class BackupLocalCommProvider : BackupOfflineCommProvider
    {
        /// <summary>
        /// Set by each SendSnapshot call: true when RollOverSnapshots deleted at least one local
        /// snapshot file.
        /// </summary>
        private bool _hasRollOver;

        public BackupLocalCommProvider(IHttpProtocolProvider proxyProvider,
            ISaveSet saveSet,
            IUnityContainer container,
            string path,
            ScheduleInfo schedule)
            : base(proxyProvider, saveSet, container, path, schedule)
        {
            _logger = LogManager.GetCurrentClassLogger();
        }

        public override SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, System.IO.Stream dbStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, System.IO.Stream reportStream, ProgressHandler progressHandler)
        {
            // The base call has already copied the database to snapshot/<id> and saved data.bin,
            // so pruning below runs only after the new file exists on disk.
            var snapshot = base.SendSnapshot(snapshotDbVersion, dbStream, snapshotHash, blockHashRef, sequenceHashRef, backupsInfo, reportStream, progressHandler);

            // Rollover failures are only logged, and the snapshot from the base call is still
            // returned.
            try
            {
                _hasRollOver = RollOverSnapshots();

                if (_hasRollOver && backupsInfo.Succeeded)
                {
                    // Built as <LocalStoragePath>/content/<SaveSetID>. For example, a
                    // LocalStoragePath of D:\store and an id of 42 give D:\store\content\42 on
                    // Windows. This is not the BlockPath derived from the provider path.
                    var contentPath = SaveSet.LocalStoragePath + System.IO.Path.DirectorySeparatorChar + "content" + System.IO.Path.DirectorySeparatorChar + SaveSet.SaveSetID;
                    if (Filesystem.Directory.Exists(false, contentPath))
                    {
                        _logger.Info("Old Backup contents delete for : " + contentPath);
                        Filesystem.Directory.Delete(contentPath, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Rollover error");
            }

            return snapshot;
        }

        /// <summary>
        /// Overwrites the stored database file for an existing snapshot id, then hands the same
        /// stream to the base update.
        /// </summary>
        public override void UpdateSnapshot(long id, long snapshotDbVersion, System.IO.Stream dbStream, byte[] hash)
        {
            var snapshotFile = System.IO.Path.Combine(SnapshotPath, id.ToString());

            try
            {
                // keep olds
                using (var writer = Filesystem.File.Create(snapshotFile))
                {
                    // Both seeks are needed: the copy leaves the stream at its end, and the base
                    // update reads it again from the start.
                    dbStream.Seek(0, System.IO.SeekOrigin.Begin);
                    dbStream.CopyTo(writer, 32768);
                }
                dbStream.Seek(0, System.IO.SeekOrigin.Begin);
                base.UpdateSnapshot(id, snapshotDbVersion, dbStream, hash);
            }
            catch (Exception ex)
            {
                // On failure the per-id file is removed, and the exception goes through
                // CheckGetException, which may turn it into LocalStorageCorruptedException.
                if (Filesystem.File.Exists(false, snapshotFile)) { Filesystem.File.Delete(snapshotFile); }
                throw CheckGetException(ex);
            }
        }

        public override void Initialise(IProcessControl processControl, IProgressEvent progressHelper)
        {
            base.Initialise(processControl, progressHelper);
            // Cleanup only runs when the schedule sets OptimiseStorageSpace; otherwise IsClean
            // keeps the value that LoadData read.
            if (Schedule.OptimiseStorageSpace)
            {
                try
                {
                    progressHelper.RaiseNewStep(ProgressSteps.EndBackup);

                    if (processControl != null)
                    {
                        // Checks for stop requests before the cleanup starts; a cancellation is
                        // rethrown unchanged, with IsClean set to false.
                        processControl.CheckStopEvents(0);
                    }

                    var sw = System.Diagnostics.Stopwatch.StartNew();
                    // The cleaner gets this provider together with the process control, the
                    // container and the save set, and it is disposed before IsClean is set.
                    using (var cleaner = new BackupLocalCleaner(processControl, MainContainer, SaveSet, this))
                    {
                        cleaner.CleanupReferential();
                    }
                    IsClean = true;
                    _logger.Info("Local saveset cleanup done in {0}", sw.Elapsed);
                }
                catch (OperationCanceledException)
                {
                    IsClean = false;
                    throw;
                }
                catch (Exception ex)
                {
                    var lex = CheckGetException(ex);
                    _logger.Error(lex, "Local backup clean has failed");
                    IsClean = false;
                    // Corruption errors keep their type; any other failure is wrapped in
                    // LocalStorageOptimisationException.
                    throw lex is LocalStorageCorruptedException ? lex : new LocalStorageOptimisationException(lex);
                }
                finally
                {
                    // Runs on success, cancellation and failure alike, so the IsClean outcome
                    // reaches data.bin even while an exception propagates.
                    SaveData();
                    _logger.Info("Local backup data saved :");
                    _logger.Info($"    - Block index        : {BlockIndex}");
                    _logger.Info($"    - Sequence index     : {SequenceIndex}");
                    _logger.Info($"    - Block ref. hash    : {BlockHashRef.ToHex()}");
                    _logger.Info($"    - Sequence ref. hash : {SequenceHashRef.ToHex()}");
                    _logger.Info($"    - Is clean           : {IsClean}");
                }
            }
        }

        /// <summary>
        /// Returns false when the task's newest server snapshot has no matching file in the
        /// snapshot folder, after deleting that server record. Any exception also gives false.
        /// </summary>
        public override bool CheckSynchronizedSnapshot(Guid taskId)
        {
            try
            {
                var lastSnapshot = ProtocolProvider.GetSnapshotsList(SavesetId).
                    Where(s => s.TaskId == taskId).OrderByDescending(p => p.CreationDate).FirstOrDefault();
                var snapshotsInSynchro = Filesystem.Directory.GetFiles(SnapshotPath).ToList();

                // Files are matched by their name parsed as an int, so snapshot/17 matches Id 17
                // and temp matches nothing. When the server has no snapshot for the task, the
                // check passes.
                if (lastSnapshot != null
                    && !snapshotsInSynchro.Any(p => int.TryParse(System.IO.Path.GetFileName(p), out var snapshotId) && lastSnapshot.Id == snapshotId))
                {
                    ProtocolProvider.DeleteSnapshot(SavesetId, lastSnapshot.Id, taskId);
                    _logger.Error($"Error in check synchronized local snapshots. This snapshot Id {lastSnapshot.Id} doesn't exist locally.");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error in Check local Snapshots");
                return false;
            }
        }

        /// <summary>
        /// Deletes each file in the snapshot folder that is not a numeric name found in the save
        /// set's snapshot list. For example, with files 3, 5 and temp and listed ids {5}, RemoveAll
        /// keeps only 5 out of the delete list, so 3 and temp are deleted and the result is true.
        /// </summary>
        private bool RollOverSnapshots()
        {
            var snapshots = SaveSet.GetSnapshotList(null);
            var localSnapshots = Filesystem.Directory.GetFiles(SnapshotPath).ToList();
            localSnapshots.RemoveAll(p => int.TryParse(System.IO.Path.GetFileName(p), out var snapid) && snapshots.Any(v => v.Id == snapid));
            if (localSnapshots.Any())
            {
                localSnapshots.ForEach(p => Filesystem.File.Delete(p));
                return true;
            }

            return false;
        }
    }
}
