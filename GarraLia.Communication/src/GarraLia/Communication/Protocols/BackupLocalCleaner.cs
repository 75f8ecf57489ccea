/*
 * Cleans a local backup store whose sequence and block data live as numbered header/content file
 * pairs, checking it against the snapshots that reference it. CleanupReferential drives the whole
 * run. It collects every sequence hash the snapshots need and verifies every pair in the sequence
 * and block folders, building hash sets in temporary hash repositories. It then rewrites or
 * removes pairs holding sequences or blocks that are no longer wanted, merges small pairs, and
 * marks unusable items as Error in each task's last snapshot. The provider's state is saved, and
 * temporary and unknown files are removed, even when the run fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using NLog;

using GarraLia.Communication.BackupLocal;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Unity;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;

using Unity;


namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// Works on the folders exposed by the given BackupLocalCommProvider (SequencePath and
    /// BlockPath) and writes its cleanup results back into that provider. Dispose only removes the
    /// temporary repository directories; the repositories themselves are disposed inside
    /// CleanupReferential.
    /// </summary>
    public class BackupLocalCleaner : IDisposable
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps fixed key names to directories under the file system's temp folder, one per
        /// temporary hash repository. It is filled once by SetupTemporaryRepositoryPaths, and
        /// CleanupReferential indexes it by the same literal keys, so a key renamed in only one
        /// place throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, string> _repoPaths = new Dictionary<string, string>();
        private readonly BackupLocalCommProvider _backupLocalCommProvider;
        private readonly IUnityContainer _container;
        private readonly IFileSystem _fileSystem;
        private readonly IPreferencesManager _appPreferences;
        private readonly ISaveSet _saveset;
        private readonly ICryptoService _cryptoService;
        /// <summary>
        /// Byte width of one hash from the crypto service. It is the key width when reading headers
        /// and the slice width when splitting sequence content into block hashes. It also sizes the
        /// header limit for merging: MaxSequenceFiles * _hashLength.
        /// </summary>
        private readonly int _hashLength;
        /// <summary>
        /// May be null; every use goes through ?., so a null value just skips the CheckStopEvents
        /// calls made between files.
        /// </summary>
        private readonly IProcessControl _processControl;

        /// <summary>
        /// The resolves must run before SetupTemporaryRepositoryPaths, which builds paths through
        /// _fileSystem; the provider is only stored and is not used during construction.
        /// </summary>
        public BackupLocalCleaner(IProcessControl processControl, IUnityContainer container, ISaveSet saveset, BackupLocalCommProvider backupLocalCommProvider)
        {
            _processControl = processControl;
            _saveset = saveset;
            _container = container;
            

            _fileSystem = _container.Resolve<IFileSystem>();
            _cryptoService = _container.Resolve<ICryptoService>();
            _appPreferences = _container.Resolve<IPreferencesManager>();


            // Read once here and reused for every header, content and size calculation in this
            // instance.
            _hashLength = _cryptoService.HashLength;
            SetupTemporaryRepositoryPaths();
            _backupLocalCommProvider = backupLocalCommProvider;
        }

        /// <summary>
        /// The order matters. Snapshot hashes and on-disk hashes must be complete before the sets
        /// are compared. Sequences must be cleaned before blocks, because cleaning sequences fills
        /// the validated-block set that decides which blocks may go. Snapshots are updated only
        /// after the inner repositories are closed.
        /// </summary>
        public void CleanupReferential()
        {
            // Removes any leftovers of an earlier run, then creates empty directories so every
            // repository starts empty. This call is outside the try, so a failure here skips the
            // finally and SaveData.
            CreateTemporaryRepositoryDirectories();

            // Removes stray files first, so only header_N/content_N pairs are scanned below.
            CleanupUnknownFiles();

            try
            {
                // Opened in the outer using because it is still read after the inner repositories
                // are disposed, by the Any check and UpdateLastSnapshot.
                using (IHashRepository repoSequencesToInvalidate = OpenRepository(_repoPaths["repoSequencesToInvalidatePath"], _cryptoService))
                {
                    using (IHashRepository repoSnapshotSequences = OpenRepository(_repoPaths["repoSnapshotSequencesPath"], _cryptoService))
                    using (IHashRepository repoSequencesExisting = OpenRepository(_repoPaths["repoSequencesExistingPath"], _cryptoService))
                    using (IHashRepository repoSequencesToDelete = OpenRepository(_repoPaths["repoSequencesToDeletePath"], _cryptoService))
                    using (IHashRepository repoBlocksExisting = OpenRepository(_repoPaths["repoBlocksExistingPath"], _cryptoService))
                    using (IHashRepository repoBlocksToDelete = OpenRepository(_repoPaths["repoBlocksToDeletePath"], _cryptoService))
                    using (IHashRepository repoBlocksValidated = OpenRepository(_repoPaths["repoBlockPath"], _cryptoService))
                    { 

                        // Collects the restorable file and folder hashes of every snapshot; this
                        // is the set of sequences the snapshots still need.
                        GetSnapshotSequenceHashes(repoSnapshotSequences);

                        var invalidSequenceFiles = new List<string>();
                        // VerifyContent receives repoSequencesExisting as the valid set and
                        // repoSequencesToInvalidate as the invalid set. Header files it reports as
                        // erroneous, or that throw, are listed in invalidSequenceFiles for
                        // CleanSeaquenceData to move aside.
                        GetHashes(_backupLocalCommProvider.SequencePath, repoSequencesToInvalidate, repoSequencesExisting, invalidSequenceFiles);

                        var invalidBlockFiles = new List<string>();
                        // Same pass over block files, with repoBlocksToDelete as the invalid set
                        // and repoBlocksExisting as the valid set.
                        GetHashes(_backupLocalCommProvider.BlockPath, repoBlocksToDelete, repoBlocksExisting, invalidBlockFiles);

                        // Set differences, for example snapshots {A,B} and existing {B,C}. A is
                        // needed but absent, so it is invalidated. C exists but no snapshot uses
                        // it, so it is deleted.
                        repoSequencesToInvalidate.AddRange(repoSnapshotSequences.Where(p => !repoSequencesExisting.Exists(p.Key)).Select(p => p.Key));
                        repoSequencesToDelete.AddRange(repoSequencesExisting.Where(p => !repoSnapshotSequences.Exists(p.Key)).Select(p => p.Key));

                        // Sequence pairs use header version 1, while block pairs use the
                        // provider's CipherVersion. Besides rewriting files, this call fills
                        // repoBlocksValidated and may add sequences with missing blocks to
                        // repoSequencesToInvalidate.
                        var invalidSequenceExists = CleanSeaquenceData(_backupLocalCommProvider.SequencePath, 1, invalidSequenceFiles, repoSequencesToInvalidate, repoSequencesToDelete, repoBlocksValidated, repoBlocksExisting);

                        if (invalidSequenceExists)
                        {
                            // A sequence pair was moved, rewritten or deleted, so the provider is
                            // marked not clean and the remaining small pairs are merged. Headers
                            // are capped at MaxSequenceFiles hashes and content at ContentSize.
                            _backupLocalCommProvider.SequenceHashRef = EvmeLio.HashRefCleaned;
                            _backupLocalCommProvider.IsClean = false;
                            ConcatFiles(_backupLocalCommProvider.SequencePath, 1, _saveset.SaveSetElement.Config.MaxSequenceFiles * _hashLength, _saveset.SaveSetElement.Config.ContentSize);
                        }

                        // Unvalidated blocks are queued for deletion only when no sequence is
                        // invalidated or the provider is still clean. IsClean may already have
                        // been set false just above. Otherwise only the blocks GetHashes placed in
                        // repoBlocksToDelete are removed. Blocks referenced only by moved or
                        // unreadable sequence pairs never reach repoBlocksValidated.
                        if (!repoSequencesToInvalidate.Any() || _backupLocalCommProvider.IsClean)
                        {
                            repoBlocksToDelete.AddRange(repoBlocksExisting.Where(p => !repoBlocksValidated.Exists(p.Key)).Select(p => p.Key));
                        }

                        // Drops every block whose hash is in repoBlocksToDelete from the block
                        // pairs, and moves pairs flagged by GetHashes to Corrupted.
                        var invalidBlockExists = CleanBlockData(_backupLocalCommProvider.BlockPath, _backupLocalCommProvider.CipherVersion, invalidBlockFiles, repoBlocksToDelete);

                        if (invalidBlockExists)
                        {
                            // Same bookkeeping as for sequences, using the block path, the cipher
                            // version and the same size limits.
                            _backupLocalCommProvider.BlockHashRef = EvmeLio.HashRefCleaned;
                            _backupLocalCommProvider.IsClean = false;
                            ConcatFiles(_backupLocalCommProvider.BlockPath, _backupLocalCommProvider.CipherVersion, _saveset.SaveSetElement.Config.MaxSequenceFiles * _hashLength, _saveset.SaveSetElement.Config.ContentSize);
                        }
                    }

                    // Runs after the inner repositories are disposed; any invalid sequence,
                    // including those added for missing blocks, leads to an update of the last
                    // snapshots.
                    if (repoSequencesToInvalidate.Any())
                    {
                        UpdateLastSnapshot(repoSequencesToInvalidate);
                    }
                }
            }
            finally
            {
                // Runs even when cleanup throws, including from CheckStopEvents, so the provider's
                // changed state (hash refs, IsClean) is saved in every case.
                _backupLocalCommProvider.SaveData();

                DeleteTemporaryRepositories();

                // The second pass removes leftovers such as header_N.tmp or header_N.bak, whose
                // names no longer end in header_ plus digits.
                CleanupUnknownFiles();
            }
        }

        /// <summary>
        /// Each delete failure is only logged, so one locked file does not stop the remaining
        /// deletions or the cleanup.
        /// </summary>
        private void CleanupUnknownFiles()
        {
            foreach (string filename in UnknownFiles(_backupLocalCommProvider.SequencePath))
            {
                try
                {
                    _fileSystem.File.Delete(filename);
                    _logger.Info("Deleted unknown file " + filename);

                }
                catch
                {
                    _logger.Warn("Unable to delete unknown file " + filename);
                }
            }
            // Same handling for the block folder.
            foreach (string filename in UnknownFiles(_backupLocalCommProvider.BlockPath))
            {
                try
                {
                    _fileSystem.File.Delete(filename);
                    _logger.Info("Deleted unknown file " + filename);

                }
                catch
                {
                    _logger.Warn("Unable to delete unknown file " + filename);
                }
            }

        }

        /// <summary>
        /// For each scheduled task, plus the manual task, it takes the task's last snapshot and
        /// copies its database to Copy.db in the temp folder. It marks every invalid sequence hash
        /// as Error there, then vacuums the copy, checks its integrity, hashes it, zips it and
        /// sends it through the provider. Any failure is rethrown, which stops the remaining tasks.
        /// </summary>
        private void UpdateLastSnapshot(IHashRepository sequencesToInvalidate)
        {
            _logger.Info("Updating last snapshot with invalid sequences");

            var savesetRepo = _container.Resolve<ISaveSetRepository>();
            var scheduleTasksIds = _saveset.GetScheduleTasks().Select(t => t.Id).ToList();
            // The manual task id is appended so snapshots taken outside any schedule are also
            // updated.
            scheduleTasksIds.Add(GarraLia.RemotingSharedLib.SharedConstants.ManualTaskId);
            foreach (var tasksId in scheduleTasksIds)
            {
                var snapshot = _saveset.GetLastSnapshot(tasksId);
                // Tasks without a last snapshot are skipped.
                if (snapshot != null)
                {

                    // The same path is reused for every task; the finally below deletes it so the
                    // next copy starts from nothing.
                    string dbPath = _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "Copy.db");
                    IServiceItemsRepository lastSnapshotRepo = savesetRepo.CreateCopyLastSnapshot(snapshot.Hash.HashToString(), dbPath, _backupLocalCommProvider, _cryptoService);

                    using (var transaction = lastSnapshotRepo.CreateDbTransaction())
                    {
                        foreach (var p in sequencesToInvalidate)
                        {
                            _logger.Error("Invalid Sequences " + p.Key.HashToString());
                            // Both file and folder rows are updated, matching the restorable file
                            // and folder hashes gathered in GetSnapshotSequenceHashes.
                            lastSnapshotRepo.UpdateFileStateByHashRestorable(p.Key, FileState.Error, transaction.Transaction);
                            lastSnapshotRepo.UpdateFolderStateByHashRestorable(p.Key, FileState.Error, transaction.Transaction);

                        }
                        // Committed before vacuum and integrity check so both see the updated
                        // rows.
                        transaction.Commit();
                    }

                    try
                    {
                        lastSnapshotRepo.VacuumDatabase();
                        if (lastSnapshotRepo.CheckIntegrity())
                        {
                            var lastDbVersion = lastSnapshotRepo.GetDbUserVersion();
                            // The session is closed before the file is opened for reading and
                            // hashing.
                            lastSnapshotRepo.CloseSession();
                            using (var stream = _fileSystem.File.OpenRead(false, dbPath))
                            {
                                byte[] newHash = _cryptoService.Hash(stream);

                                // Hash reading leaves the stream at its end; rewinding lets the
                                // zip stream read the database from the start.
                                stream.Position = 0;
                                using (var zipStream = _fileSystem.CreateZipStream(stream, dbPath, _appPreferences.ServerPref.TempFolder, _fileSystem.File.GetLastWriteTimeUtc(dbPath)))
                                {
                                    _backupLocalCommProvider.UpdateSnapshot(snapshot.Id, lastDbVersion, zipStream, newHash);
                                    _logger.Info("Snapshot hash : " + newHash.HashToString());
                                }
                            }
                        }
                        else
                        {
                            // Thrown into the catch below, which logs it and rethrows.
                            throw new InvalidOperationException("Snapshot Database corrupted");
                        }

                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "ERROR sending updated Snapshot");
                        throw;
                    }
                    finally
                    {
                        // Also runs after the CloseSession call in the success path; the ?. covers
                        // a null repository.
                        lastSnapshotRepo?.CloseSession();
                        if (_fileSystem.File.Exists(false, dbPath))
                        {
                            _fileSystem.File.Delete(dbPath);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Verifies each header/content pair in dataPath with the configured FrameFormatVersion.
        /// VerifyContent sorts hashes into the valid and invalid repositories. A pair with errors
        /// is recorded in invalidFiles. A FileLoadException is rethrown and ends the whole cleanup,
        /// while any other exception only marks the header as invalid. Callers here leave fullcheck
        /// false.
        /// </summary>
        private void GetHashes(string dataPath, IHashRepository invalidHashes, IHashRepository validHashes, List<string> invalidFiles, bool fullcheck = false)
        {
            foreach (string headerfile in HeaderFiles(dataPath))
            {
                // Checked once per header file, so a stop request is noticed between files.
                _processControl?.CheckStopEvents(0);
                try
                {
                    using (
                        var hcReader = new HeaderContentReader(_saveset.SaveSetElement.Config.FrameFormatVersion, _fileSystem)
                        )
                    {
                        hcReader.Open(headerfile, headerfile.GetContentFileName());

                        bool bErrors = hcReader.VerifyContent(_hashLength, validHashes, invalidHashes, fullcheck);

                        if (bErrors)
                        {
                            invalidFiles.Add(headerfile);
                            _logger.Error("Header Content integrity errors in " + headerfile);
                        }
                    }
                }
                catch (FileLoadException e)
                {
                    _logger.Error("Cannot Open Header or Content file " + headerfile, e);
                    throw;
                }
                catch(Exception e)
                {
                    _logger.Error(e, "Error Header missing Content file " + headerfile);
                    invalidFiles.Add(headerfile);
                }
            }
        }
        
        /// <summary>
        /// The "header_*" pattern is a pre-filter. The end-anchored, case-insensitive regex then
        /// keeps header_12 and drops header_12.tmp or header_12.bak.
        /// </summary>
        private string[] HeaderFiles(string dataPath)
        {
            return _fileSystem.Directory.GetFiles(dataPath, "header_*").Where(p => Regex.IsMatch(p, @"header_[0-9]+$", RegexOptions.IgnoreCase)).ToArray();
        }
        
        /// <summary>
        /// Keeps every file whose path ends neither in header_ plus digits nor in content_ plus
        /// digits. For example, header_3.tmp is unknown, while content_3 is not.
        /// </summary>
        private string[] UnknownFiles(string dataPath)
        {
            return _fileSystem.Directory.GetFiles(dataPath, "*").Where(p => !Regex.IsMatch(p, @"header_[0-9]+$", RegexOptions.IgnoreCase) && !Regex.IsMatch(p, @"content_[0-9]+$", RegexOptions.IgnoreCase)).ToArray();
        }

        /// <summary>
        /// Loads and opens every snapshot in the saveset's list and adds its restorable file and
        /// folder hashes. A snapshot whose repository opens as null adds nothing.
        /// </summary>
        private void GetSnapshotSequenceHashes(IHashRepository sequenceHashes)
        {
            var savesetRepo = _container.Resolve<ISaveSetRepository>();
            IEnumerable<SnapshotElement> snapshots = _saveset.GetSnapshotList(null);
            foreach (SnapshotElement snapshot in snapshots)
            {
                _processControl?.CheckStopEvents(0);
                IClientItemsRepository snapshotRepo = null;
                _saveset.LoadSnapshot(null, snapshot.Id, snapshot.Hash);
                using (snapshotRepo = savesetRepo.OpenSnapshot(snapshot.Hash, snapshot.Id, false, null))
                {
                    if (snapshotRepo != null)
                    {
                        sequenceHashes.AddRange(snapshotRepo.GetRestorableFileHashes());
                        sequenceHashes.AddRange(snapshotRepo.GetRestorableFolderHashes());
                        snapshotRepo.CloseSession();
                    }
                }
            }
        }

        /// <summary>
        /// Merges small pairs. Headers whose content is below maxContentSize are queued smallest
        /// first. The first in the queue becomes the target, and the following pairs are appended
        /// while the target is under both limits and each append stays within 1.25 times them.
        /// Example, with maxContentSize 100 and content sizes 40, 60 and 90: 40+60=100 fits, so the
        /// 60 pair is appended; the target then reaches 100 and stops; the 90 pair is left alone.
        /// </summary>
        private void ConcatFiles(string path, byte headerVersion, long maxHeaderSize, long maxContentSize)
        {
            Queue<string> headerFilenameQueue = new Queue<string>(HeaderFiles(path).Select(p => new { header = p, info = _fileSystem.GetFileInfo(false, p.GetContentFileName())}).Where(p => p.info.Size < maxContentSize).OrderBy(p => p.info.Size).Select(p => p.header));
            // A single remaining pair has nothing to merge with, so the loop ends when one or none
            // is left.
            while (headerFilenameQueue.Count > 1)
            {
                _processControl?.CheckStopEvents(0);
                string headerfile1 = headerFilenameQueue.Dequeue();
                {
                    using (var stream1 = _fileSystem.File.Open(headerfile1, FileMode.Open, FileAccess.Write))
                    using (var stream2 = _fileSystem.File.Open(headerfile1.GetContentFileName(), FileMode.Open, FileAccess.Write))
                    {
                        // Both target files are positioned at their end so the appended data
                        // follows the existing data.
                        stream1.Seek(0, SeekOrigin.End);
                        stream2.Seek(0, SeekOrigin.End);
                        while (headerFilenameQueue.Any() && stream1.Length < maxHeaderSize && stream2.Length < maxContentSize)
                        {
                            bool similarLength = false;
                            string headerfile2 = headerFilenameQueue.Peek();
                            using (var stream3 = _fileSystem.File.OpenRead(false, headerfile2))
                            using (var stream4 = _fileSystem.File.OpenRead(false, headerfile2.GetContentFileName()))
                            {
                                // The check uses the 1.25 factor, so a target may go up to a
                                // quarter past the limits, while the loop condition above only
                                // accepts targets still under them.
                                if (stream1.Length + stream3.Length <= maxHeaderSize * 1.25 && stream2.Length + stream4.Length <= maxContentSize * 1.25)
                                {
                                    // The appended header is copied from offset 1, skipping its
                                    // first byte; the content file is copied whole.
                                    stream3.Seek(1, SeekOrigin.Begin);
                                    stream3.CopyTo(stream1);
                                    stream1.Flush();

                                    stream4.CopyTo(stream2);
                                    stream2.Flush();

                                    similarLength = true;
                                }
                            }
                            // The appended pair leaves the queue and is deleted; a delete failure
                            // is only logged.
                            if (similarLength)
                            {
                                _logger.Info("Concatenated Header and Content files of " + headerfile2 + " with file " + headerfile1);
                                headerFilenameQueue.Dequeue();
                                try
                                {
                                    _fileSystem.File.Delete(headerfile2);
                                    _fileSystem.File.Delete(headerfile2.GetContentFileName());
                                    _logger.Info("Deleted Header and Content files " + headerfile2);
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e, "Unable to delete Header and Content files " + headerfile2);
                                }
                                _processControl?.CheckStopEvents(0);
                            }
                            else
                            {
                                // The pair that did not fit stays queued and becomes the target of
                                // the next outer round.
                                break;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// For each header file: pairs flagged by GetHashes go to Corrupted. Otherwise entries
        /// whose sequence is in the delete or invalidate sets are dropped by writing the remaining
        /// entries to a .tmp pair. Each kept sequence's content is sliced into block hashes; the
        /// existing ones are added to blocksValidated. Returns true when any pair was moved,
        /// replaced or deleted.
        /// </summary>
        private bool CleanSeaquenceData(string dataPath, byte headerVersion, List<string> invalidFiles, IHashRepository sequencesToInvalidate, IHashRepository sequencesToDelete, IHashRepository blocksValidated, IHashRepository blocksExisting)
        {
            bool bError = false;
            _logger.Info("Cleaning Sequence Data");

            foreach (string headerfile in HeaderFiles(dataPath))
            {
                // PathEquals matches this header against the headers GetHashes found invalid.
                bool bErrors = invalidFiles.Any(p => headerfile.PathEquals(p));
                string contentfile = headerfile.GetContentFileName();
                string tempheaderfile = headerfile + ".tmp";
                string tempcontentfile = tempheaderfile.GetContentFileName();
                bool bSequencesToDelete = false;
                bool bSequencesMissing = false;

                if (bErrors)
                {
                    //Corrupted File
                    MoveCorruptedData(dataPath, headerfile, contentfile, false);
                    bError = true;
                }
                else
                {
                    _processControl?.CheckStopEvents(0);
                    //HEADER
                    try
                    {

                        using (var hcReader = new HeaderContentReader(headerVersion, _fileSystem)
                            )
                        {
                            hcReader.Open(headerfile, contentfile);

                            using (var hcWriter = new HeaderContentWriter(headerVersion, _fileSystem))
                            {

                                //ReadHeader
                                var readValues = hcReader.ReadHeaderValues(0, _hashLength).ToLookup(p => sequencesToDelete.Exists(p.Key) || sequencesToInvalidate.Exists(p.Key));


                                if (readValues[true].Any())
                                {

                                    bSequencesToDelete = true;
                                    // A temp pair is written only when something must be dropped;
                                    // an untouched file is left as it is.
                                    hcWriter.Open(tempheaderfile, tempcontentfile);

                                    var invalidBlocks = new List<byte[]>();
                                    //Copy valid sequences
                                    foreach (var headerValue in readValues[false])
                                    {
                                        byte[] contentValue = hcReader.ReadContent(headerValue.Value);

                                        // write only the valid sequences
                                        hcWriter.Write(headerValue.Key, contentValue);

                                        // Blocks found in blocksExisting are validated; any
                                        // missing block makes the sequence unusable.
                                        var missingBlocks = contentValue.Slice(_hashLength).ToLookup(blocksExisting.Exists);
                                        blocksValidated.AddRange(missingBlocks[true]);

                                        if (missingBlocks[false].Any())
                                        {
                                            _logger.Warn("Blocks missing for sequence {0}", headerValue.Key.HashToString());
                                            invalidBlocks.Add(headerValue.Key);
                                        }

                                        // Set whenever at least one kept entry was written, so
                                        // Close receives true exactly when the temp pair holds no
                                        // entry.
                                        bSequencesMissing = true;
                                    }
                                    hcWriter.Close(!bSequencesMissing);

                                    if (invalidBlocks.Any())
                                    {
                                        // The sequence stays in this file, but joining the
                                        // invalidate set makes it Error in the last snapshots. It
                                        // also makes that set non-empty for the block-deletion
                                        // check in CleanupReferential.
                                        sequencesToInvalidate.AddRange(invalidBlocks); // delete backup references to sequence if block is missing
                                    }

                                }
                                else
                                {
                                    //sequences are ok
                                    // add blocks to validated
                                    var invalidBlocks = new List<byte[]>();
                                    foreach (var headerValue in readValues[false])
                                    {

                                        // Nothing is dropped here, yet the blocks are still
                                        // validated so that CleanupReferential keeps them.
                                        var missingBlocks = hcReader.ReadContent(headerValue.Value).Slice(_hashLength).ToLookup(blocksExisting.Exists);
                                        blocksValidated.AddRange(missingBlocks[true]);

                                        if (missingBlocks[false].Any())
                                        {
                                            _logger.Warn("Blocks missing for sequence {0}", headerValue.Key.HashToString());
                                            invalidBlocks.Add(headerValue.Key);
                                        }

                                    }

                                    if (invalidBlocks.Any())
                                    {
                                        sequencesToInvalidate.AddRange(invalidBlocks); // delete backup references to sequence if block is missing
                                    }

                                }
                            }
                        }
                    }
                    catch (FileLoadException e)
                    {
                        _logger.Error("Cannot Open Sequence Header or Content " + headerfile, e);
                        throw;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Sequence Header or Content files corrupted for " + headerfile);
                        bErrors = true;
                    }



                    // bErrors is also set by the catch above, so unreadable pairs end up in
                    // Corrupted too.
                    if (bErrors)// or hc reader throws error
                    {
                        //Corrupted File
                        MoveCorruptedData(dataPath, headerfile, contentfile, false);
                        bError = true;
                    }
                    else if (bSequencesToDelete)
                    {
                        // Kept entries exist, so the temp pair replaces the original; with no kept
                        // entries the whole pair is deleted.
                        if (bSequencesMissing)
                        {
                            //Replace with Valid Sequences
                            ReplaceHeaderContent(headerfile, tempheaderfile, tempcontentfile, contentfile);
                        }
                        else
                        {
                            //Delete File
                            DeleteHeaderContent(headerfile, contentfile);
                        }
                        bError = true;
                    }
                }
            }
            return bError;
        }
        /// <summary>
        /// Same flow as CleanSeaquenceData for block pairs: flagged pairs go to Corrupted, and
        /// entries whose hash is in blocksMissingToDelete are dropped by rewriting or deleting the
        /// pair. No hashes are validated here.
        /// </summary>
        private bool CleanBlockData(string dataPath, byte headerVersion, List<string> invalidFiles, IHashRepository blocksMissingToDelete)
        {
            bool bError = false;
            _logger.Info("Cleaning Block Data");

            foreach (string headerfile in HeaderFiles(dataPath))
            {
                bool bErrors = invalidFiles.Any(p => headerfile.PathEquals(p));
                string contentfile = headerfile.GetContentFileName();
                string tempheaderfile = headerfile + ".tmp";
                string tempcontentfile = tempheaderfile.GetContentFileName();
                bool bBlocksDeleted = false;
                bool bBlockMissing = false;
                if (bErrors)
                {
                    //Corrupted File
                    MoveCorruptedData(dataPath, headerfile, contentfile, false);
                    bError = true;
                }
                else
                {
                    _processControl?.CheckStopEvents(0);
                    //HEADER
                    try
                    {

                        using (var hcReader = new HeaderContentReader(headerVersion, _fileSystem)
                            )
                        {
                            hcReader.Open(headerfile, contentfile);

                            using (var hcWriter = new HeaderContentWriter(headerVersion, _fileSystem))
                            {

                                //ReadHeader
                                var readValues = hcReader.ReadHeaderValues(0, _hashLength).ToLookup(p => blocksMissingToDelete.Exists(p.Key));

                                if (readValues[true].Any())
                                {

                                    bBlocksDeleted = true;
                                    hcWriter.Open(tempheaderfile, tempcontentfile);

                                    //Copy valid blocks
                                    foreach (var headerValue in readValues[false])
                                    {
                                        byte[] contentValue = hcReader.ReadContent(headerValue.Value);

                                        // write only the valid blocks
                                        hcWriter.Write(headerValue.Key, contentValue);

                                        bBlockMissing = true;
                                    }

                                    // As with sequences, Close receives true exactly when no block
                                    // entry was written.
                                    hcWriter.Close(!bBlockMissing);

                                }

                            }
                        }
                    }
                    catch (FileLoadException e)
                    {
                        _logger.Error("Cannot Open Block Header or Content file " + headerfile, e);
                        throw;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Block Header or Content files corrupted for " + headerfile);
                        bErrors = true;
                    }

                    if (bErrors)// or hc reader throws error
                    {
                        //Corrupted File
                        MoveCorruptedData(dataPath, headerfile, contentfile, false);
                        bError = true;
                    }
                    else if (bBlocksDeleted)
                    {
                        if (bBlockMissing)
                        {
                            //Replace with Valid Blocks
                            ReplaceHeaderContent(headerfile, tempheaderfile, tempcontentfile, contentfile);
                        }
                        else
                        {
                            //Delete File
                            DeleteHeaderContent(headerfile, contentfile);
                        }
                        bError = true;
                    }
                }
            }
            return bError;
        }

        /// <summary>
        /// Swaps in the temp pair using .bak copies. Header goes to .bak, temp header to header,
        /// content to .bak, temp content to content. If the content swap fails, the content is
        /// restored. The outer handler then deletes the new header and restores the header backup.
        /// Every level logs and rethrows. The finally removes the temp and .bak files.
        /// </summary>
        private void ReplaceHeaderContent(string headerfile, string tempheaderfile, string tempcontentfile, string contentfile)
        {
            string headerbak = headerfile + ".bak";
            string contentbak = headerbak.GetContentFileName();
            _logger.Info("Replacing Header and Content file " + headerfile);
            try
            {
                _fileSystem.File.Move(headerfile, headerbak);
                try
                {
                    _fileSystem.File.Move(tempheaderfile, headerfile);
                    _fileSystem.File.Move(contentfile, contentbak);
                    try
                    {
                        _fileSystem.File.Move(tempcontentfile, contentfile);
                        _logger.Info("Replaced content file " + headerfile + " with " + tempheaderfile);
                        _logger.Info("Replaced content file " + contentfile + " with " + tempcontentfile);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "could not replace content file " + contentfile);
                        // Restores the original content before rethrowing into the header handler
                        // below.
                        _fileSystem.File.Move(contentbak, contentfile);

                        throw;
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "could not replace header file " + headerfile);
                    // The new header may already be in place, so it is removed before the backup
                    // is moved back.
                    if (_fileSystem.File.Exists(false, headerfile))
                    {
                        _fileSystem.File.Delete(headerfile);
                    }
                    _fileSystem.File.Move(headerbak, headerfile);
                    throw;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "could not backup header file " + headerfile);
                throw;
            }
            finally
            {
                if (_fileSystem.File.Exists(false, tempheaderfile))
                {
                    _fileSystem.File.Delete(tempheaderfile);
                }
                if (_fileSystem.File.Exists(false, tempcontentfile))
                {
                    _fileSystem.File.Delete(tempcontentfile);
                }
                if (_fileSystem.File.Exists(false, headerbak))
                {
                    _fileSystem.File.Delete(headerbak);
                }
                if (_fileSystem.File.Exists(false, contentbak))
                {
                    _fileSystem.File.Delete(contentbak);
                }
            }
        }
        /// <summary>
        /// Each file is deleted only if present, so a pair missing one half is still removed
        /// without error.
        /// </summary>
        private void DeleteHeaderContent(string headerfile, string contentfile)
        {
            _logger.Info("Deleting Header and Content files " + headerfile);
            if (_fileSystem.File.Exists(false, headerfile))
            {
                _logger.Warn("Removing Header File {0}", headerfile);
                _fileSystem.File.Delete(headerfile);
            }

            if (_fileSystem.File.Exists(false, contentfile))
            {
                _logger.Warn("Removing Content File {0}", contentfile);
                _fileSystem.File.Delete(contentfile);
            }
        }
        /// <summary>
        /// Files go to a Corrupted subfolder of dataPath, created on demand. With bcopy false, as
        /// at every call here, the files are moved; with true they are copied without overwrite. A
        /// missing header or content file is skipped.
        /// </summary>
        private void MoveCorruptedData(string dataPath, string headerfile, string contentfile, bool bcopy)
        {
            _logger.Warn("Moving corrupted header and content files " + headerfile);
            string corruptedDir = _fileSystem.Path.Combine(dataPath, "Corrupted");
            if (!_fileSystem.Directory.Exists(false, corruptedDir))
            {
                _fileSystem.Directory.CreateDirectory(corruptedDir);
            }
            if (_fileSystem.File.Exists(false, headerfile))
            {
                _logger.Warn("Moving Corrupted Header File {0}", headerfile);
                string finalHeaderfile = _fileSystem.Path.Combine(corruptedDir, _fileSystem.Path.GetFileName(headerfile));
                if (bcopy)
                {
                    _fileSystem.File.Copy(headerfile, finalHeaderfile, false);
                }
                else
                {
                    _fileSystem.File.Move(headerfile, finalHeaderfile);
                }
            }

            if (_fileSystem.File.Exists(false, contentfile))
            {
                _logger.Warn("Moving Corrupted Content File {0}", contentfile);
                string finalContentfile = _fileSystem.Path.Combine(corruptedDir, _fileSystem.Path.GetFileName(contentfile));
                if (bcopy)
                {
                    _fileSystem.File.Copy(contentfile, finalContentfile, false);
                }
                else
                {
                    _fileSystem.File.Move(contentfile, finalContentfile);
                }
            }
        }


        /// <summary>
        /// Removes the temporary repository directories if cleanup was not run or did not finish
        /// its own removal.
        /// </summary>
        public void Dispose()
        {
            DeleteTemporaryRepositories();
        }
        /// <summary>
        /// Seven fixed directory names under the temp folder. The same names are used on every run,
        /// which is why CreateTemporaryRepositoryDirectories wipes them first.
        /// </summary>
        private void SetupTemporaryRepositoryPaths()
        {
            _repoPaths.Clear();
            _repoPaths.Add("repoSnapshotSequencesPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSnapshotSequencesPath"));
            _repoPaths.Add("repoSequencesToInvalidatePath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSequencesToInvalidatePath"));
            _repoPaths.Add("repoSequencesExistingPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSequencesExistingPath"));
            _repoPaths.Add("repoBlockPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoBlockPath"));
            _repoPaths.Add("repoBlocksToDeletePath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoBlocksToDeletePath"));
            _repoPaths.Add("repoBlocksExistingPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoBlocksExistingPath"));
            _repoPaths.Add("repoSequencesToDeletePath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSequencesToDeletePath"));
        }
        /// <summary>
        /// Deletes, then recreates, each directory; a creation failure is logged and rethrown,
        /// ending the cleanup before its try block.
        /// </summary>
        private void CreateTemporaryRepositoryDirectories()
        {
            DeleteTemporaryRepositories();
            foreach (var path in _repoPaths.Values)
            {
                try
                {
                    _fileSystem.Directory.CreateDirectory(System.IO.Path.GetFullPath(path));
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Unable to create the temporary directory " + path);
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes each existing directory recursively. A failure is rethrown, so from
        /// CleanupReferential's finally it skips the final CleanupUnknownFiles.
        /// </summary>
        private void DeleteTemporaryRepositories()
        {
            foreach (var path in _repoPaths.Values)
            {
                try
                {
                    if (_fileSystem.Directory.Exists(false, System.IO.Path.GetFullPath(path)))
                    {
                        _fileSystem.Directory.Delete(System.IO.Path.GetFullPath(path), true, true);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Unable to delete the temporary directory " + path);
                    throw;
                }
            }
        }

        /// <summary>
        /// Resolves a hash repository from the container, passing the path and crypto service in
        /// that order as constructor arguments.
        /// </summary>
        private IHashRepository OpenRepository(string path, ICryptoService cryptoService)
        {
            return _container.Resolve<IHashRepository>(new OrderedParametersOverride(new object[] { path, cryptoService }));
        }
    }
}
