/*
 * Garbage-collects a local backup store in which sequence data and block data are each kept as
 * numbered header and content file pairs. CleanupReferential first fills disk-backed hash sets
 * under the temp folder with the sequences referenced by snapshots, the sequences and blocks on
 * disk, and the hashes to delete or invalidate. It then rewrites each pair without its deleted
 * entries, moves unreadable pairs into a "Corrupted" subfolder, and merges undersized pairs back
 * together. Sequences whose blocks are missing are marked deleted in each task's last snapshot,
 * which is re-uploaded. Temp repositories are rebuilt at the start and removed in a finally block
 * and on Dispose, and files not named header_N or content_N are purged before and after.
 */
using GarroTia.Communication.Protocols;
using GarroTia.DataAccess.Blocks;
using GarroTia.IOSystem;
using GarroTia.IOSystem.FileSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Collections;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GarroTia.Communication.Protocols
{
    /// <summary>
    /// Works for one save set at a time, reading its config and snapshots and writing the cleaned
    /// state back through the given comm provider.
    /// </summary>
    public class BackupLocalCleaner : IDisposable
    {
        private readonly ILog _logger = LogManager.GetLogger("BackupLocalCleaner");
        private readonly BackupLocalCommProvider _backupLocalCommProvider;
        private readonly IUnityContainer _container;
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationPreferences _appPreferences;
        private readonly ISaveSet _saveset;
        private readonly ICryptoService _cryptoService;
        /// <summary>
        /// Byte width of one hash; header keys are read at this width, and content is sliced into
        /// block hashes of this size.
        /// </summary>
        private readonly int _hashLength;

        /// <summary>
        /// Key names map to fixed folders under the file system temp folder, one per
        /// HashRepository; the keys read in CleanupReferential must match those added in
        /// SetupTemporaryRepositoryPaths, or the dictionary lookup throws.
        /// </summary>
        private Dictionary<string, string> RepoPaths = new Dictionary<string, string>();

        /// <summary>
        /// Paths are computed here rather than in CleanupReferential, so Dispose can remove the
        /// temp folders even when no cleanup ran.
        /// </summary>
        public BackupLocalCleaner(IUnityContainer container, ISaveSet saveset, BackupLocalCommProvider backupLocalCommProvider)
        {
            _saveset = saveset;
            _container = container;
            _fileSystem = container.Resolve<IFileSystem>();
            _cryptoService = container.Resolve<ICryptoService>();
            _appPreferences = container.Resolve<IApplicationPreferences>();
            _hashLength = _cryptoService.HashLength;

            // Must run after _fileSystem is resolved, because it builds the paths from the file
            // system's temp folder.
            SetupTemporaryRepositoryPaths();

            _backupLocalCommProvider = backupLocalCommProvider;
        }

        /// <summary>
        /// The order matters: the existing-hash sets must be complete before the delete and
        /// invalidate sets are derived, and the sequences must be cleaned before the blocks, since
        /// only sequence cleaning fills blocksValidated.
        /// </summary>
        public void CleanupReferential()
        {
            // Leaves every repository folder empty, so hashes from an earlier run cannot leak into
            // this one.
            CreateTemporaryRepositoryDirectories();
            // Removes leftovers such as ".tmp" and ".bak" files from an interrupted rewrite before
            // any pair is read.
            CleanupUnknownFiles();

            try {
                // Opened outside the inner using block because UpdateLastSnapshot still needs it
                // after the other repositories are disposed.
                using (var sequencesToInvalidate = new HashRepository(RepoPaths["repoSequencesToInvalidatePath"], _cryptoService))
                {
                    using (var snapshotSequences = new HashRepository(RepoPaths["repoSnapshotSequencesPath"], _cryptoService))
                    using (var sequencesExisting = new HashRepository(RepoPaths["repoSequencesExistingPath"], _cryptoService))
                    using (var sequencesToDelete = new HashRepository(RepoPaths["repoSequencesToDeletePath"], _cryptoService))
                    using (var blocksExisting = new HashRepository(RepoPaths["repoBlocksExistingPath"], _cryptoService))
                    using (var blocksToDelete = new HashRepository(RepoPaths["repoBlocksToDeletePath"], _cryptoService))
                    using (var blocksValidated = new HashRepository(RepoPaths["repoBlockPath"], _cryptoService))
                    {
                        // Collects the restorable file hashes of every snapshot, which are the
                        // sequences that must be kept.
                        GetSnapshotSequenceHashes(snapshotSequences);
                        var invalidSequenceFiles = new List<string>();
                        // Valid header entries go into sequencesExisting and failing entries into
                        // sequencesToInvalidate; a pair that cannot be opened or fails
                        // verification is listed in invalidSequenceFiles. For blocks below,
                        // failing entries go straight into blocksToDelete.
                        GetHashes(_backupLocalCommProvider.SequencePath, sequencesToInvalidate, sequencesExisting, invalidSequenceFiles, false);
                        var invalidBlockFiles = new List<string>();
                        GetHashes(_backupLocalCommProvider.BlockPath, blocksToDelete, blocksExisting, invalidBlockFiles, false);

                        // completing list of invalid sequences with sequences of snapshots that are not existing
                        sequencesToInvalidate.AddRange(snapshotSequences.Select(p => p.Key).Where(p => !sequencesExisting.Exists(p)));
                        // adding sequences to delete that are neither part of snapshots nor in invalid list
                        sequencesToDelete.AddRange(sequencesExisting.Select(p => p.Key).Where(p => !snapshotSequences.Exists(p)));

                        // Returns true when any pair was moved, rewritten or deleted. As a side
                        // effect it fills blocksValidated with the blocks used by the sequences it
                        // keeps, and it adds sequences with missing blocks to
                        // sequencesToInvalidate.
                        if (CleanSeaquenceData(_backupLocalCommProvider.SequencePath,
                            1, invalidSequenceFiles,
                            sequencesToInvalidate, sequencesToDelete,
                            blocksValidated, blocksExisting)) {
                            // Merging only happens after a change. The header limit is
                            // MaxSequenceFiles entries of one hash each; with MaxSequenceFiles
                            // 1000 and a 32-byte hash, that is 32000 bytes.
                            ConcatFiles(_backupLocalCommProvider.SequencePath,
                                1, _saveset.SaveSetElement.Config.MaxSequenceFiles * _hashLength,
                                _saveset.SaveSetElement.Config.ContentSize);
                            // Sets the sequence hash reference to the cleaned marker once the
                            // sequence files have changed.
                            _backupLocalCommProvider.SequenceHashRef = OoConstants.HashRefCleaned;
                            // Cleared whenever files changed, which also makes the block-deletion
                            // check below depend only on whether any sequence is invalid.
                            _backupLocalCommProvider.IsClean = false;
                        }

                        // do not delete blocks if sequences are known to be corupted
                        if (!sequencesToInvalidate.Any() || _backupLocalCommProvider.IsClean)
                        {
                            // Any block on disk that no kept sequence referenced is scheduled for
                            // deletion; for example, a block left only by a deleted sequence ends
                            // up here.
                            blocksToDelete.AddRange(blocksExisting.Select(p => p.Key).Where(p => !blocksValidated.Exists(p)));
                        }
                        // Block files are read and written with the provider's cipher version as
                        // the header version, while sequence files use 1.
                        if (CleanBlockData(_backupLocalCommProvider.BlockPath,
                            (byte)_backupLocalCommProvider.CipherVersion,
                            invalidBlockFiles,
                            blocksToDelete)) {
                            // Block headers are merged up to 10000 hash-length entries,
                            // independent of the save set config.
                            ConcatFiles(_backupLocalCommProvider.BlockPath,
                                (byte)_backupLocalCommProvider.CipherVersion,
                                10000 * _hashLength,
                                _saveset.SaveSetElement.Config.ContentSize);
                            _backupLocalCommProvider.BlockHashRef = OoConstants.HashRefCleaned;
                            _backupLocalCommProvider.IsClean = false;
                        }
                    }

                    // Runs after the inner repositories are disposed, only when at least one
                    // sequence is still invalid after cleaning.
                    if (sequencesToInvalidate.Any())
                    {
                        UpdateLastSnapshot(sequencesToInvalidate);
                    }
                }
            }
            catch (Exception ex){

                // Clears the clean flag on any failure before rethrowing, so the provider state
                // saved in finally does not report a clean store.
                _backupLocalCommProvider.IsClean = false;
                _logger.Error("Error occured in LocalBackup Clean",ex );
                throw;
            }
            finally {
                // Provider state is saved on both success and failure; then the temp folders and
                // any stray temp or backup files are removed.
                _backupLocalCommProvider.SaveData();
                DeleteTemporaryRepositories();
                CleanupUnknownFiles();
            }
        }
        /// <summary>
        /// Deletes every top-level file in the sequence and block folders that is not a header or
        /// content file; a failure is only logged, so one locked file does not stop the rest.
        /// </summary>
        private void CleanupUnknownFiles()
        {
            var unknownfiles = UnknownFiles(_backupLocalCommProvider.SequencePath);
            foreach (var file in unknownfiles)
            {
                try {
                    _fileSystem.File.Delete(file);
                    _logger.Info(string.Format("Deleted unknown file {0}", file));
                }
                catch  {
                    _logger.Warn(string.Format("Unable to delete unknown file {0}", file));
                }
            }
            unknownfiles = UnknownFiles(_backupLocalCommProvider.BlockPath);
            foreach (var file in unknownfiles)
            {
                try {
                    _fileSystem.File.Delete(file);
                    _logger.Info(string.Format("Deleted unknown file {0}", file));
                }
                catch  {
                    _logger.Warn(string.Format("Unable to delete unknown file {0}", file));
                }
            }
        }
        /// <summary>
        /// For each scheduled task plus the manual task, copies the last snapshot database to a
        /// temp file, marks each invalid sequence hash as deleted, checks the copy, and uploads it
        /// zipped together with its hash.
        /// </summary>
        private void UpdateLastSnapshot(HashRepository sequencesToInvalidate)
        {
            _logger.Info("Updating last snapshot with invalid sequences");

            var repo = _container.Resolve<ISaveSetRepository>();
            var tasks = _saveset.GetScheduleTasks().Select(t => t.Id).ToList();
            // Adds the manual task id, so the manual task's last snapshot is patched along with
            // the scheduled ones.
            tasks.Add(SharedConstants.ManualTaskId);
            foreach (var taskId in tasks)
            {
                var snapshot = _saveset.GetLastSnapshot(taskId);
                // A task that has no snapshot yet has nothing to patch.
                if (snapshot == null) {
                    continue;
                }

                // Each task reuses the same path; the finally block deletes the file so the next
                // copy starts fresh.
                var snapshotPath = _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "Copy.db");

                var snapshotrepo = repo.CreateCopyLastSnapshot(
                    BlockData.HashToString(snapshot.Hash),
                    snapshotPath, _backupLocalCommProvider, _cryptoService);

                using (var transaction = snapshotrepo.CreateDbTransaction())
                {
                    foreach (var idKeyValue in sequencesToInvalidate)
                    {
                        _logger.Error(string.Format("Invalid Sequences {0}", BlockData.HashToString(idKeyValue.Key)));
                        // All updates for one snapshot share one transaction, so the copy gets
                        // either all of the invalid sequences or none of them.
                        snapshotrepo.UpdateFileStateByHashRestorable(idKeyValue.Key, FileState.Deleted, transaction.Transaction);
                    }

                    // Committed before VacuumDatabase and CheckIntegrity, so both operate on the
                    // updated rows.
                    transaction.Commit();
                }
                try
                {
                    snapshotrepo.VacuumDatabase();
                    if (!snapshotrepo.CheckIntegrity()) {
                        throw new InvalidOperationException("Snapshot Database corrupted");
                    }
                    // The version is read while the session is still open; the session is then
                    // closed so the file can be opened for reading.
                    var version = snapshotrepo.GetDbUserVersion();
                    snapshotrepo.CloseSession();
                    using (Stream zipcontent = _fileSystem.File.OpenRead(false, snapshotPath))
                    {
                        // The hash covers the raw database bytes; the stream is rewound so the zip
                        // stream reads the file from its start.
                        var hash = _cryptoService.Hash(zipcontent);
                        zipcontent.Position = 0;
                        using (Stream zipfilestream = _fileSystem.CreateZipStream(zipcontent, snapshotPath, _appPreferences.Server.TempFolder,
                            _fileSystem.File.GetLastWriteTimeUtc(snapshotPath))) {
                            _backupLocalCommProvider.UpdateSnapshot(snapshot.Id, version, zipfilestream, hash);
                            _logger.Info(string.Format("Snapshot hash : {0}", BlockData.HashToString(hash)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("ERROR sending updated Snapshot", ex);
                    throw;
                }
                finally
                {
                    // Also closes the session when a failure happens before the explicit
                    // CloseSession above.
                    if (snapshotrepo != null)
                    {
                        snapshotrepo.CloseSession();
                    }
                    if (_fileSystem.File.Exists(false, snapshotPath))
                    {
                        _fileSystem.File.Delete(snapshotPath);
                    }
                }
            }
        }
        /// <summary>
        /// Each header is opened with its content file using the configured frame format version;
        /// VerifyContent sorts entries into the valid and invalid repositories, and a true result
        /// marks the whole file invalid. Any exception, such as a missing content file, also lists
        /// the file as invalid. Both callers pass fullcheck as false.
        /// </summary>
        private void GetHashes(string dataPath, IHashRepository invalidHashes, IHashRepository validHashes, List<string> invalidFiles, bool fullcheck = false)
        {
            var headerfiles = HeaderFiles(dataPath);
            foreach (var file in headerfiles)
            {
                try {
                    using (var headerreader = new HeaderContentReader(_saveset.SaveSetElement.Config.FrameFormatVersion, _fileSystem)) {
                        headerreader.Open(file, BackupLocalHelper.GetContentFileName(file));
                        if (headerreader.VerifyContent(_hashLength, validHashes, invalidHashes, fullcheck)) {
                            invalidFiles.Add(file);
                            _logger.Error(string.Format("Header Content integrity errors in {0}", file));
                        }
                    }
                }
                catch (Exception ex) {
                    _logger.Error(string.Format("Error Header missing Content file {0}", file), ex);
                    invalidFiles.Add(file);
                }
            }
        }
        /// <summary>
        /// The "header_*" pattern pre-filters the names, and the regex then requires the path to
        /// end in header_ followed by digits, ignoring case: "header_12" is kept, while
        /// "header_12.tmp" and "header_12.bak" are dropped.
        /// </summary>
        private string[] HeaderFiles(string dataPath)
        {
            return _fileSystem.Directory.GetFiles(dataPath, "header_*").Where(p => Regex.IsMatch(p, "header_[0-9]+$", RegexOptions.IgnoreCase)).ToArray();
        }
        /// <summary>
        /// Exact complement of the header and content names, so "header_3.tmp", a leftover ".bak"
        /// file or any foreign file counts as unknown.
        /// </summary>
        private string[] UnknownFiles(string dataPath)
        {
            return _fileSystem.Directory.GetFiles(dataPath, "*").Where(p => !Regex.IsMatch(p, "header_[0-9]+$", RegexOptions.IgnoreCase) && !Regex.IsMatch(p, "content_[0-9]+$", RegexOptions.IgnoreCase)).ToArray();
        }
        /// <summary>
        /// Loads every snapshot of the save set and adds its restorable file hashes; a snapshot
        /// whose repository opens as null adds nothing.
        /// </summary>
        private void GetSnapshotSequenceHashes(HashRepository sequenceHashes)
        {
            var hasheRepository = _container.Resolve<ISaveSetRepository>();
            var snapshotList = _saveset.GetSnapshotList(null);
            foreach (var item in snapshotList)
            {
                IClientItemsRepository hashHtmlRepository = null;
                _saveset.LoadSnapshot(null, item.Id, item.Hash);
                using (hashHtmlRepository = hasheRepository.OpenSnapshot(item.Hash, item.Id, false))
                {
                    if (hashHtmlRepository != null)
                    {
                        sequenceHashes.AddRange(hashHtmlRepository.GetRestorableFileHashes());
                        hashHtmlRepository.CloseSession();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the header files in numeric order, using each one in turn as the target and
        /// appending the following pairs to it until it reaches the size limits; each merged source
        /// pair is then deleted.
        /// </summary>
        private void ConcatFiles(string path, byte headerVersion, long maxHeaderSize, long maxContentSize)
        {
            var headerfiles = HeaderFiles(path);
            // Sorting shorter names first and then comparing text gives numeric order for names in
            // the same folder: "header_9" comes before "header_10", whereas a plain string sort
            // would put it after.
            Array.Sort(headerfiles, delegate (string a, string b) { return a.Length == b.Length ? string.Compare(a, b, StringComparison.OrdinalIgnoreCase) : a.Length < b.Length ? -1 : 1; });
            var headerqueue = new Queue<string>(headerfiles);
            // Stops at one remaining file, since the last file has nothing left to absorb.
            while (headerqueue.Count > 1)
            {
                var headerfile = headerqueue.Dequeue();
                using (var headerstream1 = _fileSystem.File.Open(headerfile, FileMode.Open, FileAccess.Write))
                using (var contentstream1 = _fileSystem.File.Open(BackupLocalHelper.GetContentFileName(headerfile), FileMode.Open, FileAccess.Write)) {
                    // Appends at the end of the target's existing header and content data.
                    headerstream1.Seek(0, SeekOrigin.End);
                    contentstream1.Seek(0, SeekOrigin.End);
                    // Appending stops once either target stream reaches its limit or the queue is
                    // empty.
                    while (headerqueue.Any() && headerstream1.Length < maxHeaderSize && contentstream1.Length < maxContentSize) {
                        bool success = false;
                        var nextheaderfile = headerqueue.Peek();
                        using (var headerstream2 = _fileSystem.File.Open(nextheaderfile, FileMode.Open, FileAccess.Read))
                        using (var contentstream2 = _fileSystem.File.Open(BackupLocalHelper.GetContentFileName(nextheaderfile), FileMode.Open, FileAccess.Read)) {

                            // merge files only if not exceeding max file size of 125%
                            if (headerstream1.Length + headerstream2.Length <= maxHeaderSize * 1.25
                                && contentstream1.Length + contentstream2.Length <= maxContentSize * 1.25) {

                                // Skips the first byte of the source header, so the merged header
                                // keeps only the target's leading byte.
                                headerstream2.Seek(1, SeekOrigin.Begin);
                                headerstream2.CopyTo(headerstream1);
                                headerstream1.Flush();
                                contentstream2.CopyTo(contentstream1);
                                contentstream1.Flush();
                                success = true;
                            }
                        }
                        if (!success) {
                            // A refused file stays at the front of the queue and becomes the next
                            // target of the outer loop.
                            break;
                        }
                        _logger.Info(string.Format("Concatenated Header and Content files of {0} with file {1}", nextheaderfile, headerfile));
                        // The source is dequeued and deleted only after its data has been appended
                        // and flushed.
                        headerqueue.Dequeue();
                        _fileSystem.File.Delete(nextheaderfile);
                        _fileSystem.File.Delete(BackupLocalHelper.GetContentFileName(nextheaderfile));
                        _logger.Info(string.Format("Deleted Header and Content files {0}", nextheaderfile));
                    }
                }
            }
        }

        /// <summary>
        /// Processes each sequence pair. bFiledeleted means some entry has to go and a temp rewrite
        /// was started, and bRewrite means at least one entry was kept. Returns true if any pair
        /// was moved, rewritten or deleted.
        /// </summary>
        private bool CleanSeaquenceData(string dataPath, byte headerVersion,
            List<string> invalidFiles,
            HashRepository sequencesToInvalidate, HashRepository sequencesToDelete,
            HashRepository blocksValidated, HashRepository blocksExisting)
        {
            bool success = false;
            _logger.Info("Cleaning Sequence Data");
            
            var headerfiles = HeaderFiles(dataPath);
            for (int i = 0; i < headerfiles.Length; i++)
            {

                var headerfile = headerfiles[i];
                // Files already found invalid by GetHashes are moved aside without being read.
                var isinvalid = invalidFiles.Any(p => headerfile.Equals(p, StringComparison.OrdinalIgnoreCase));
                var contentfile = BackupLocalHelper.GetContentFileName(headerfile);
                var tempheaderfile = headerfile + ".tmp";
                var tempcontentfile = BackupLocalHelper.GetContentFileName(tempheaderfile);
                var bFiledeleted = false;
                var bRewrite = false;
                if (isinvalid) {
                    MoveCorruptedData(dataPath, headerfile, contentfile, false);
                    success = true;
                }
                else {
                    try {
                        using (var headerreader = new HeaderContentReader(headerVersion, _fileSystem)) {
                            headerreader.Open(headerfile, contentfile);
                            using (var headerwriter = new HeaderContentWriter(headerVersion, _fileSystem)) {

                                // first only lookup headerdata which comply to one of the sequences to be deleted or invalidated
                                var lookupHeader = headerreader.ReadHeaderValues(0, _hashLength).ToLookup(p => sequencesToDelete.Exists(p.Key) || sequencesToInvalidate.Exists(p.Key));
                                if (lookupHeader[true].Any()) {

                                    // recreate header and content files
                                    bFiledeleted = true;
                                    // The temp pair is named after the header with ".tmp" appended
                                    // and is swapped in by ReplaceHeaderContent.
                                    headerwriter.Open(tempheaderfile, tempcontentfile, false);
                                    var invalidFile = new List<byte[]>();
                                    foreach (var item in lookupHeader[false]) {

                                        // writing merged header and content file without deleted data
                                        var datablock = headerreader.ReadContent(item.Value);
                                        headerwriter.Write(item.Key, datablock);

                                        // completing used content data
                                        var blocklookup = datablock.Slice(_hashLength).ToLookup(blocksExisting.Exists);
                                        blocksValidated.AddRange(blocklookup[true]);
                                        if (blocklookup[false].Any()) {
                                            _logger.WarnFormat("Blocks missing for sequence {0}", BlockData.HashToString(item.Key));
                                            invalidFile.Add(item.Key);
                                        }
                                        // Set for each kept entry, so it stays false only when
                                        // every entry in the file was removed.
                                        bRewrite = true;
                                    }

                                    // close(!bRewrite delets temp files)
                                    headerwriter.Close(!bRewrite);

                                    // completing invalidated sequences
                                    if (invalidFile.Any()) {
                                        // Sequences with missing blocks stay in the rewritten file
                                        // but are added to the invalid list, which blocks the
                                        // deletion of unreferenced blocks and drives the snapshot
                                        // update.
                                        sequencesToInvalidate.AddRange(invalidFile);
                                    }
                                }
                                else {

                                    // if not matching any sequences make sure that blocks are available
                                    var invalidFile = new List<byte[]>();
                                    // Even when no entry is removed, every entry is read so that
                                    // blocksValidated includes the blocks used by unchanged files;
                                    // otherwise those blocks would be scheduled for deletion.
                                    foreach (var entry in lookupHeader[false]) {
                                        var blocklookup = headerreader.ReadContent(entry.Value).Slice(_hashLength).ToLookup(blocksExisting.Exists);
                                        blocksValidated.AddRange(blocklookup[true]);
                                        if (blocklookup[false].Any()) {
                                            _logger.WarnFormat("Blocks missing for sequence {0}", BlockData.HashToString(entry.Key));
                                            invalidFile.Add(entry.Key);
                                        }
                                    }
                                    if (invalidFile.Any()) {
                                        sequencesToInvalidate.AddRange(invalidFile);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        _logger.Error(string.Format("Sequence Header or Content files corrupted for {0}", headerfile), ex);
                        // A read or write failure treats the pair as corrupted; a temp file left
                        // behind is purged by CleanupUnknownFiles at the end of the run.
                        isinvalid = true;
                    }
                    if (isinvalid) {
                        MoveCorruptedData(dataPath, headerfile, contentfile, false);
                        success = true;
                    }
                    else if (bFiledeleted) {
                        // Swaps in the rewritten pair if anything was kept; otherwise the original
                        // pair is deleted, because every entry was removed.
                        if (bRewrite) {
                            ReplaceHeaderContent(headerfile, tempheaderfile, tempcontentfile, contentfile);
                        }
                        else {
                            DeleteHeaderContent(headerfile, contentfile);
                        }
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Follows the same rewrite, delete and move-aside scheme as CleanSeaquenceData, but the
        /// keys are block hashes and the content is copied without being inspected.
        /// </summary>
        private bool CleanBlockData(string dataPath, byte headerVersion,
            List<string> invalidFiles, HashRepository blocksMissingToDelete)
        {
            bool success = false;
            _logger.Info("Cleaning Block Data");
            
            var headerfiles = HeaderFiles(dataPath);
            for (int i = 0; i < headerfiles.Length; i++)
            {

                var headerfile = headerfiles[i];
                var isinvalid = invalidFiles.Any(p => headerfile.Equals(p, StringComparison.OrdinalIgnoreCase));
                var contentfile = BackupLocalHelper.GetContentFileName(headerfile);
                var tempheaderfile = headerfile + ".tmp";
                var tempcontentfile = BackupLocalHelper.GetContentFileName(tempheaderfile);
                var bFiledeleted = false;
                var bRewrite = false;
                if (isinvalid) {
                    MoveCorruptedData(dataPath, headerfile, contentfile, false);
                    success = true;
                }
                else {
                    try {
                        using (var headerreader = new HeaderContentReader(headerVersion, _fileSystem)) {
                            headerreader.Open(headerfile, contentfile);
                            using (var headerwriter = new HeaderContentWriter(headerVersion, _fileSystem)) {
                                var lookupHeader = headerreader.ReadHeaderValues(0, _hashLength).ToLookup(p => blocksMissingToDelete.Exists(p.Key));
                                if (lookupHeader[true].Any()) {
                                    bFiledeleted = true;
                                    headerwriter.Open(tempheaderfile, tempcontentfile, false);
                                    foreach (var item in lookupHeader[false]) {
                                        headerwriter.Write(item.Key, headerreader.ReadContent(item.Value));
                                        bRewrite = true;
                                    }
                                    // Passes true when nothing was written, so empty temp files
                                    // are discarded and the pair is deleted below.
                                    headerwriter.Close(!bRewrite);
                                }
                            }
                        }
                    }
                    catch (Exception ex) {
                        _logger.Error(string.Format("Block Header or Content files corrupted for {0}", headerfile), ex);
                        isinvalid = true;
                    }
                    if (isinvalid) {
                        MoveCorruptedData(dataPath, headerfile, contentfile, false);
                        success = true;
                    }
                    else if (bFiledeleted) {
                        if (bRewrite) {
                            ReplaceHeaderContent(headerfile, tempheaderfile, tempcontentfile, contentfile);
                        }
                        else {
                            DeleteHeaderContent(headerfile, contentfile);
                        }
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Replace(source, destination, backup) puts the temp file in place and keeps the old one
        /// as ".bak". If the content swap fails, the old header is restored from its backup so that
        /// header and content still match, and the error is rethrown. The finally block removes
        /// whichever temp and backup files remain.
        /// </summary>
        private void ReplaceHeaderContent(string headerfile,
            string tempheaderfile, string tempcontentfile,
            string contentfile)
        {
            var bakheaderfile = headerfile + ".bak";
            var bakcontentfile = BackupLocalHelper.GetContentFileName(bakheaderfile);
            _logger.Info(string.Format("Replacing Header and Content file {0}", headerfile));
            try {
                _fileSystem.File.Replace(tempheaderfile, headerfile, bakheaderfile);
                _logger.Info(string.Format("Replaced header file {0} with {1}", headerfile, tempheaderfile));
                try {
                    _fileSystem.File.Replace(tempcontentfile, contentfile, bakcontentfile);
                    _logger.Info(string.Format("Replaced content file {0} with {1}", contentfile, tempcontentfile));
                }
                catch (Exception ex) {
                    _logger.Error(string.Format("could not replace content file {0}", contentfile), ex);
                    // The old header comes back from the backup, and the new header is pushed into
                    // the temp path, which the finally block then deletes.
                    _fileSystem.File.Replace(bakheaderfile, headerfile, tempheaderfile);
                    throw;
                }
            }
            finally {
                if (_fileSystem.File.Exists(false, tempheaderfile)) {
                    _fileSystem.File.Delete(tempheaderfile);
                }
                if (_fileSystem.File.Exists(false, tempcontentfile)) {
                    _fileSystem.File.Delete(tempcontentfile);
                }
                if (_fileSystem.File.Exists(false, bakheaderfile)) {
                    _fileSystem.File.Delete(bakheaderfile);
                }
                if (_fileSystem.File.Exists(false, bakcontentfile)) {
                    _fileSystem.File.Delete(bakcontentfile);
                }
            }
        }
        /// <summary>
        /// Used when every entry of a pair was removed; a file that is already gone is skipped.
        /// </summary>
        private void DeleteHeaderContent(string headerfile, string contentfile)
        {
            _logger.Info(string.Format("Deleting Header and Content files {0}", headerfile));
            if (_fileSystem.File.Exists(false, headerfile)) {
                _logger.WarnFormat("Removing Header File {0}", headerfile);
                _fileSystem.File.Delete(headerfile);
            }
            if (_fileSystem.File.Exists(false, contentfile)) {
                _logger.WarnFormat("Removing Content File {0}", contentfile);
                _fileSystem.File.Delete(contentfile);
            }
        }
        /// <summary>
        /// Moves the pair into a "Corrupted" subfolder of the data path under the same file names,
        /// which takes it out of HeaderFiles and UnknownFiles; every caller here passes bcopy as
        /// false, so the files are moved rather than copied.
        /// </summary>
        private void MoveCorruptedData(string dataPath, string headerfile, string contentfile, bool bcopy)
        {
            _logger.Warn(string.Format("Moving corrupted header and content files {0}", headerfile));
            var corruptedfolder = _fileSystem.Path.Combine(dataPath, "Corrupted");
            if (!_fileSystem.Directory.Exists(false, corruptedfolder)) {
                _fileSystem.Directory.CreateDirectory(corruptedfolder);
            }
            if (_fileSystem.File.Exists(false, headerfile)) {
                _logger.WarnFormat("Moving Corrupted Header File {0}", headerfile);
                var newheaderfile = _fileSystem.Path.Combine(corruptedfolder, _fileSystem.Path.GetFileName(headerfile));
                if (bcopy) {
                    _fileSystem.File.Copy(headerfile, newheaderfile, false);
                }
                else {
                    _fileSystem.File.Move(headerfile, newheaderfile);
                }
            }
            if (_fileSystem.File.Exists(false, contentfile)) {
                _logger.WarnFormat("Moving Corrupted Content File {0}", contentfile);
                var newcontentfile = _fileSystem.Path.Combine(corruptedfolder, _fileSystem.Path.GetFileName(contentfile));
                if (bcopy) {
                    _fileSystem.File.Copy(contentfile, newcontentfile, false);
                }
                else {
                    _fileSystem.File.Move(contentfile, newcontentfile);
                }
            }
        }

        /// <summary>
        /// Removes the temp repository folders; folders that are already gone are skipped.
        /// </summary>
        public void Dispose()
        {
            DeleteTemporaryRepositories();
        }

        /// <summary>
        /// Clears the map before adding the seven keys, so repeated setup does not throw on
        /// duplicate keys.
        /// </summary>
        private void SetupTemporaryRepositoryPaths()
        {
            RepoPaths.Clear();

            // Add repositories for sequences
            RepoPaths.Add("repoSnapshotSequencesPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSnapshotSequencesPath"));
            RepoPaths.Add("repoSequencesToInvalidatePath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSequencesToInvalidatePath"));
            RepoPaths.Add("repoSequencesExistingPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSequencesExistingPath"));

            // Add repositories for blocks
            RepoPaths.Add("repoBlockPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoBlockPath"));
            RepoPaths.Add("repoBlocksToDeletePath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoBlocksToDeletePath"));
            RepoPaths.Add("repoBlocksExistingPath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoBlocksExistingPath"));
            RepoPaths.Add("repoSequencesToDeletePath", _fileSystem.Path.Combine(_fileSystem.Path.TempFolder, "repoSequencesToDeletePath"));
        }

        private void CreateTemporaryRepositoryDirectories()
        {
            // In case of a crash before clean up, the directories might still exist => first, delete everything that might still exists
            DeleteTemporaryRepositories();

            // Create all repository directories
            foreach (var path in RepoPaths.Values)
            {
                try
                {
                    // A failure is logged and rethrown, which aborts the cleanup before any backup
                    // data is touched.
                    _fileSystem.Directory.CreateDirectory(System.IO.Path.GetFullPath(path));
                }
                catch (Exception ex)
                {
                    _logger.Error(String.Format("Unable to create the temporary directory {0}", path), ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes each repository folder recursively after resolving its full path; a missing
        /// folder is skipped, and any other failure is logged and rethrown.
        /// </summary>
        private void DeleteTemporaryRepositories()
        {
            foreach (var path in RepoPaths.Values)
            {
                try
                {
                    if (_fileSystem.Directory.Exists(false, System.IO.Path.GetFullPath(path)))
                    {
                        _fileSystem.Directory.Delete(System.IO.Path.GetFullPath(path), true, true);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(String.Format("Unable to delete the temporary directory {0}", path), ex);
                    throw;
                }
            }
        }
    }
}
