/*
 * Collects one batch of file, directory, group and volume items and sends the files' sequence data
 * to the server. Each file item carries a hash and a temporary file listing its block hashes.
 * Items with a new hash are kept by hash and counted in ContentSize, while the rest are kept as
 * duplicates. SendFiles checks every file's blocks against the block repository, sends sequences
 * for the new files that passed, and pushes files, groups and volumes to the data updater sink
 * with their final states. It then empties the store and deletes the temporary files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ProcessToolbox.Modules {
    class FileStore {
        private readonly ILogger _log;
        private readonly ICountingService _countingService;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Byte arrays as keys compare by reference unless a comparer is given, so keys go through
        /// ByteArrayComparer.
        /// </summary>
        private readonly Dictionary<byte[], ABlockItemBase> _files;
        private readonly List<ABlockItemBase> _duplicateFiles;
        private readonly IProcessControl _processControl;
        private readonly IItemSink<IWorkItem> _dataUpdaterSink;
        /// <summary>
        /// This is the sum of hash-file sizes for unique files only; duplicates add nothing because
        /// their sequences are not sent.
        /// </summary>
        private int _sequenceSize;
        private readonly List<GroupWorkItem> _groups;
        private readonly List<VolumeWorkItem> _volumes;

        public FileStore(IProcessControl processControl, ILogger log, ICountingService countingService, IFileSystem fileSystem, IItemSink<IWorkItem> itemSink) {
            _processControl = processControl;
            _log = log;
            _countingService = countingService;
            _fileSystem = fileSystem;
            _dataUpdaterSink = itemSink;
            _files = new Dictionary<byte[], ABlockItemBase>(new ByteArrayComparer());
            _duplicateFiles = new List<ABlockItemBase>();
            _groups = new List<GroupWorkItem>();
            _volumes = new List<VolumeWorkItem>();
        }

        public long ContentSize {
            get { return _sequenceSize; }
        }

        public long FilesPending {
            get { return _files.Count + _duplicateFiles.Count; }
        }

        public void AddItem(ABlockItemBase item, IHashRepository sequenceDatabase) {
            // A hash already pending here or already in the sequence repository marks a duplicate.
            // A duplicate is still saved and has its temporary file deleted, but its sequence is
            // not sent.
            if (_files.ContainsKey(item.Hash) || sequenceDatabase.Exists(item.Hash)) {
                _duplicateFiles.Add(item);
                return;
            }
            var fileInfo = _fileSystem.GetFileInfo(false, item.HashFilePath);
            _files.Add(item.Hash, item);
            _sequenceSize += (int) fileInfo.Size;
        }

        public void AddItem(GroupWorkItem item) {
            _groups.Add(item);
        }

        public void AddItem(VolumeWorkItem item) {
            _volumes.Add(item);
        }

        public void SendFiles(IBackupCommProvider backupCommProvider, IHashRepository blockDatabase, IHashRepository sequenceDatabase, int hashLength) {
            var allfiles = _files.Values.Concat(_duplicateFiles).ToList();
            try {
                // Files has been blocked because one or more blocks is missing
                var fileInError = allfiles.Where(f => !blockDatabase.AllExist(GetBlocks(f, hashLength))).ToList();
                var oks = allfiles.Except(fileInError).ToList();
                // Only unique files that passed the check are sent; duplicates among oks still get
                // their state updated below.
                var souldBeSendFiles = _files.Values.Except(fileInError).ToList();
                foreach (var f in fileInError) {
                    f.State = FileState.InError;
                    f.ErrorMessage = "Missing blocks in file " + f.FullName;
                    _log.Error("Missing blocks in file {0}", f.FullName);
                    _countingService.IncrementFileCounter(f.State);
                }
                try {
                    // Send file sequence
                    if (souldBeSendFiles.Any()) SendSequences(souldBeSendFiles, sequenceDatabase, backupCommProvider);
                    // Files move to SavedToCatalog only after the sequence send returned, while
                    // files in error are saved with InError.
                    foreach (var f in oks.Where(f => f.State == FileState.Processed)) f.State = FileState.SavedToCatalog;
                    SaveFilesToDatabase(allfiles);
                }
                catch (Exception ex) {
                    _log.Error(ex, "Cannot send sequences to server, {0} files in error", oks.Count);
                    // The exception's definition sets the state of every file that passed the
                    // block check. The batch is still saved, and the exception is rethrown only
                    // when fatal.
                    var exDef = ExceptionDefinition.Create(ex, true);
                    oks.ForEach(f => {
                        f.State = exDef.FileState;
                        f.ErrorMessage = ex.Message;
                    });
                    SaveFilesToDatabase(allfiles);
                    if (exDef.Fatal) throw;
                }
            }
            finally {
                // This runs whether the send succeeded or not, so the store ends empty with
                // ContentSize at zero.
                _files.Clear();
                _groups.Clear();
                _volumes.Clear();
                _duplicateFiles.Clear();
                _sequenceSize = 0;
                // Clean temporary files
                foreach (var f in allfiles) {
                    // A file that cannot be deleted is logged and skipped, so the remaining
                    // temporary files are still removed.
                    try {
                        _fileSystem.File.Delete(f.HashFilePath);
                    }
                    catch (Exception ex) {
                        _log.Error(ex, "Unable to delete file " + f.HashFilePath);
                    }
                }
            }
        }

        private void SendSequences(IEnumerable<ABlockItemBase> fileSequences, IHashRepository sequenceDatabase, IBackupCommProvider backupCommProvider) {
            _processControl.CheckStopEvents();
            using (var writer = new HeaderContentWriter((byte) ContentType.SEQUENCE, _fileSystem)) {
                // Header and content go to two separate temporary files.
                writer.Open(_fileSystem.Path.GetTempFilename(), _fileSystem.Path.GetTempFilename());
                try {
                    var hashSequence = new List<byte[]>();
                    // Hashes are checked against the sequence repository again at send time,
                    // leaving out any recorded since AddItem.
                    foreach (var file in fileSequences.Where(s => !sequenceDatabase.Exists(s.Hash))) {
                        using (var fs2 = _fileSystem.File.OpenRead(false, file.HashFilePath)) {
                            writer.Write(file.Hash, fs2);
                            hashSequence.Add(file.Hash);
                        }
                    }
                    Stream headerStream;
                    Stream contentStream;
                    writer.GetStreams(out headerStream, out contentStream);
                    var totalSize = contentStream.Length;
                    // Hashes are recorded only after this call returns, so a failed send leaves
                    // them unrecorded for a later batch.
                    backupCommProvider.SendSequences(_processControl, headerStream, contentStream, null);
                    // Update sequence repository
                    sequenceDatabase.AddRange(hashSequence);
                    _log.Info("Sequence frame sent (size {0})", totalSize);
                }
                finally {
                    writer.Close();
                }
            }
        }

        private void SaveFilesToDatabase(IEnumerable<ABlockItemBase> files) {
            foreach (var file in files) _dataUpdaterSink.Process(file);
            // Groups and volumes still in Processed are promoted here, also on the error path of
            // SendFiles.
            foreach (var item in _groups) {
                if(item.State == FileState.Processed)
                    item.State = FileState.SavedToCatalog;
                _dataUpdaterSink.Process(item);
            }
            foreach (var item in _volumes) {
                if (item.State == FileState.Processed)
                    item.State = FileState.SavedToCatalog;
                _dataUpdaterSink.Process(item);
            }
        }

        private IEnumerable<byte[]> GetBlocks(ABlockItemBase item, int hashLength) {
            using (var reader = new BinaryReader(_fileSystem.File.OpenRead(false, item.HashFilePath))) {
                byte[] result;
                // Hashes are read lazily in hashLength chunks, and a short trailing chunk ends the
                // loop and is ignored. For example, with hashLength 32, a 100-byte file yields
                // three hashes and drops the last 4 bytes.
                while ((result = reader.ReadBytes(hashLength)).Length == hashLength) {
                    yield return result;
                }
            }
        }
    }
}
