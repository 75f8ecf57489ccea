/*
 * Batches block and file work items into two stores and ships them to the server on a background
 * task. Each item calls back into the ProcessItem or AbortItem overload for its type. Blocks are
 * compressed and encrypted into a DataFrameStore, and file, directory, group and volume items
 * collect in a FileStore. After every item, CheckAndSendData decides whether to hand the current
 * stores to SendData, which first waits for the previous send, so only one send runs at a time.
 * End forces a last send, waits for it, then ends the downstream sink.
 */
using System;
using System.Threading.Tasks;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.ProcessToolbox.Modules {
    public class FileBlockSender : IItemWorker, IItemSink<IWorkItem>, IItemSink {
        private readonly IItemSink<IWorkItem> _dataUpdaterSink;
        /// <summary>
        /// These are the current batches. Each is created lazily by the first item that needs it
        /// and set to null once handed to SendData, so the next item starts a fresh batch.
        /// </summary>
        private DataFrameStore _dataFrameStore;
        private FileStore _fileStore;

        [Dependency]
        public ILogger Log { get; set; }
        [Dependency]
        public ISaveSetRepository Database { get; set; }
        [Dependency]
        public IFileSystem FileSystem { get; set; }
        [Dependency]
        public ICryptoService CryptoService { get; set; }
        [Dependency]
        public BackupParameters BackupParameters { get; set; }
        [Dependency("SequenceRepository Instance")]
        public IHashRepository SequenceDatabase { get; set; }
        [Dependency("BlockRepository Instance")]
        public IHashRepository BlockDatabase { get; set; }
        [Dependency]
        public IProcessControl ProcessControl { get; set; }
        [Dependency]
        public ICountingService CountingService { get; set; }
        [Dependency]
        public BackupConfig BackupConfig { get; set; }
        /// <summary>
        /// This is the send in progress, if any. A fault in it surfaces as an AggregateException
        /// when WaitTask joins it.
        /// </summary>
        private Task _task;
        public FileBlockSender(IItemSink<IWorkItem> dataUpdaterSink) {
            _dataUpdaterSink = dataUpdaterSink;
        }

        /// <summary>
        /// Dropping the block data lets the raw buffer go without it ever reaching a frame.
        /// </summary>
        public void AbortItem(BlockWorkItem item) {
            item.Data = null;
        }

        public void ProcessItem(BlockWorkItem item) {
            if (_dataFrameStore == null) _dataFrameStore = new DataFrameStore(ProcessControl, Log, FileSystem, BackupConfig.FrameFormatVersion, CountingService);
            // A block is skipped when its hash is already in this frame or recorded in
            // BlockDatabase, so each distinct block is added at most once.
            if (!_dataFrameStore.ContainsHash(item.Data.Hash) && !BlockDatabase.Exists(item.Data.Hash))
                _dataFrameStore.AddItem(item.Data.Hash, CryptoService.CompressAndEncrypt(item.Data.RawBlock, 0, item.Data.RawBlock.Length, item.Data.Hash), item.Data.OriginalSize);
            // The raw block is released whether or not it was added; only the compressed copy
            // stays in the frame.
            item.Data = null;
            CheckAndSendData();
        }

        public void ProcessItem(FileWorkItem item) {
            if (_fileStore == null) _fileStore = new FileStore(ProcessControl, Log, CountingService, FileSystem, _dataUpdaterSink);
            _fileStore.AddItem(item, SequenceDatabase);
            CheckAndSendData();
        }

        public void AbortItem(FileWorkItem item) {}

        public void ProcessItem(GroupWorkItem item) {
            if (_fileStore == null) _fileStore = new FileStore(ProcessControl, Log, CountingService, FileSystem, _dataUpdaterSink);
            _fileStore.AddItem(item);
            CheckAndSendData();
        }

        public void ProcessItem(VolumeWorkItem item) {
            if (_fileStore == null) _fileStore = new FileStore(ProcessControl, Log, CountingService, FileSystem, _dataUpdaterSink);
            _fileStore.AddItem(item);
            CheckAndSendData();
        }

        public void AbortItem(GroupWorkItem item) {
            item.Files.Clear();
        }

        public void AbortItem(VolumeWorkItem item) {
            item.Files.Clear();
        }

        public void ProcessItem(DirectoryWorkItem item) {
            if (_fileStore == null) _fileStore = new FileStore(ProcessControl, Log, CountingService, FileSystem, _dataUpdaterSink);
            _fileStore.AddItem(item, SequenceDatabase);
            CheckAndSendData();
        }

        public void AbortItem(DirectoryWorkItem item) {}

        public void Init() {}

        /// <summary>
        /// The item calls back into the overload for its own type, and Abort does the same for
        /// AbortItem.
        /// </summary>
        public void Process(IWorkItem item) {
            item.Process(this);
        }

        public void Abort(IWorkItem item) {
            item.Abort(this);
        }

        public void End() {
            Log.Info("FileBlockSender is stopping, {0} pending files", _fileStore == null ? 0 : _fileStore.FilesPending);
            // The stop check runs before the final flush, and the finally block ends the
            // downstream sink even when either of them throws.
            try {
                ProcessControl.CheckStopEvents();
                CheckAndSendData(true);
            }
            finally {
                _dataUpdaterSink.End();
                Log.Info("FileBlockSender has stopped");
            }
        }

        private bool TooManyWaitingFiles {
            // Unique and duplicate files count together. For example, with MaxSequenceFiles at
            // 1000, the 1001st pending file forces a send.
            get { return (_fileStore == null ? 0 : _fileStore.FilesPending) > BackupConfig.MaxSequenceFiles; }
        }

        private void CheckAndSendData(bool end = false) {
            // A full flush sends files together with the pending blocks. When only the frame is
            // over the size limit, blocks go alone and files keep accumulating. With end set, this
            // branch runs even when both stores are null, which only waits for the running send.
            if (end || TooManyWaitingFiles || _fileStore != null && _fileStore.ContentSize > BackupConfig.ContentSize) {
                SendData(_dataFrameStore, _fileStore, end);
                _dataFrameStore = null;
                _fileStore = null;
            }
            else if (_dataFrameStore != null && _dataFrameStore.ContentSize > BackupConfig.ContentSize) {
                SendData(_dataFrameStore, null);
                _dataFrameStore = null;
            }
        }

        private void SendData(DataFrameStore dataFrameStore, FileStore fileStore, bool end = false) {
            try {
                WaitTask();
                if (dataFrameStore != null || fileStore != null) {
                    // The lambda captures the parameters, not the fields, so resetting the fields
                    // afterwards does not touch the running send. Blocks are sent before files,
                    // ahead of the SendFiles check that looks up each file's block hashes in
                    // BlockDatabase.
                    _task = Task.Factory.StartNew(() => {
                        if (dataFrameStore != null) dataFrameStore.SendDataFrame(BlockDatabase, BackupParameters.CommunicationTransport.SendBlocks, true);
                        // GetBlocks cuts each sequence file into entries of one block hash length.
                        if (fileStore != null) fileStore.SendFiles(BackupParameters.CommunicationTransport, BlockDatabase, SequenceDatabase, CryptoService.HashLength);
                    });
                    // At the end the send is joined here, so its failure is reported by End.
                    if (end) WaitTask();
                }
            }
            catch (AggregateException exception) {
                Log.Warn("SendDataFrame has stopped with AggregateException");
                // The first inner exception classed as fatal is rethrown on its own; otherwise the
                // AggregateException itself propagates.
                foreach (var ex in exception.InnerExceptions) {
                    if (ExceptionDefinition.Create(ex, true).Fatal) throw ex;
                }
                throw;
            }
        }

        private void WaitTask() {
            if (_task != null) {
                try {
                    _task.Wait();
                } finally {
                    // The task is cleared even if Wait throws, so a failed send is reported once.
                    _task = null;
                }
            }
        }
    }
}
