/*
 * Restores backed-up files, directories, groups and volumes by downloading content blocks
 * addressed by hash, and forwards every handled work item, successful or failed, to the
 * data-updater sink. Files are queued in _pendingFiles until the estimated size of their hash
 * sequences reaches ContentSize, their count reaches MaxSequenceFiles, or End forces a flush. A
 * flush fetches each file's block-hash sequence, then downloads blocks in batches of ContentSize /
 * BlockLength hashes and feeds them to the files in queue order. Directories with a hash go
 * through the same scheme one at a time, but only when permissions are restored. VMware groups
 * power off the target machine, restore its disk files, register the machine and rebuild its
 * disks, and only then queue the direct-write files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.Utils.Extensions.Core;
using Unity;
using Newtonsoft.Json;


namespace GarraLia.ProcessToolbox.Modules
{
    public class FileBlockDownloader : IItemWorker, IItemSink<IWorkItem>
    {
        /// <summary>
        /// Receives every item once it is finished, skipped or failed; End also ends it.
        /// </summary>
        private readonly IItemSink<IWorkItem> _dataUpdaterSink;
        /// <summary>
        /// Queue order matters: the sequences fetched for a flush and the downloaded blocks are
        /// matched to files by position in this list.
        /// </summary>
        private readonly List<IRestoreItem> _pendingFiles;
        /// <summary>
        /// Holds at most the one directory being restored, because ProcessItem(DirectoryWorkItem)
        /// clears it in its finally block.
        /// </summary>
        private readonly List<RestoreItemDirectory> _pendingDirectories;
        /// <summary>
        /// Estimated bytes of block-hash sequences for the queued files, built up by
        /// QueueRestoreItem and compared against ContentSize to decide when to flush.
        /// </summary>
        private long _pendingSequenceSize;
        /// <summary>
        /// Only makes the "Downloading sequences" message appear on the first flush.
        /// </summary>
        private bool _startedDownloading;

        [Dependency]
        public RestoreParameters Parameters { get; set; }
        [Dependency]
        public IClientItemsRepository ItemsRepository { get; set; }
        [Dependency]
        public ILogger Log { get; set; }
        [Dependency]
        public ICountingService Counting { get; set; }
        [Dependency]
        public ICryptoService CryptoService { get; set; }
        [Dependency]
        public IUnityContainer Container { get; set; }
        [Dependency]
        public BackupConfig BackupConfig { get; set; }
        [Dependency]
        public IFileSystem FileSystem { get; set; }
        [Dependency]
        public IProcessControl ProcessControl { get; set; }
        [Dependency]
        public RestoreHelper RestoreHelper { get; set; }
        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }


        public FileBlockDownloader(IItemSink<IWorkItem> dataUpdaterSink)
        {
            _dataUpdaterSink = dataUpdaterSink;
            _pendingFiles = new List<IRestoreItem>();
            _pendingDirectories = new List<RestoreItemDirectory>();
            _pendingSequenceSize = 0;
        }



        public void Init()
        {
        }

        public void End()
        {
            // Runs after the last item, so whatever is still queued is flushed here.
            Log.Info($"FileBlockDownloader is stopping, {_pendingFiles.Count} pending files, {_pendingDirectories.Count} pending directories");
            try
            {
                // Checks for a stop request before the final forced flush starts.
                ProcessControl.CheckStopEvents(0);
                CheckAndGetData(true);
            }
            finally
            {
                // The finally block ends the sink and closes the repository session even if the
                // final flush throws; the sink is ended before the session is closed.
                _dataUpdaterSink.End();
                Log.Info("FileBlockDownloader has stopped");
                ItemsRepository.CloseSession();
            }
        }

        public void Process(FileWorkItem item)
        {
            // Passes this worker to the item so the item can call back into the matching
            // ProcessItem overload.
            item.Process(this);
        }

        public void Abort(FileWorkItem item)
        {
            item.Abort(this);
        }

        /// <summary>
        /// Flushes when forced by end, when the estimated sequence bytes reach ContentSize, or when
        /// the queue reaches MaxSequenceFiles; with an empty queue nothing is done even when end is
        /// true.
        /// </summary>
        private void CheckAndGetData(bool end)
        {
            if (end ||
                _pendingSequenceSize >= BackupConfig.ContentSize ||
                _pendingFiles.Count >= BackupConfig.MaxSequenceFiles)
                if (_pendingFiles.Count > 0)
                {
                    DownloadPendingFiles();
                }
        }

        /// <summary>
        /// Walks forward from index over files that have received all their blocks, which is when
        /// BlockIndex has reached the length of their sequence. Only files still in Processing are
        /// completed and marked RestoreSuccess. Files already in an error state are stepped over
        /// without further action. Returns how many files were stepped over, successes and failures
        /// alike, and leaves index at the first file still waiting for blocks.
        /// </summary>
        private int FinishCompleteFiles(ref int index, List<List<byte[]>> sequences)
        {
            var count = 0;
            // sequences is parallel to _pendingFiles, so sequences[index] is the hash list of the
            // file at index. A file with an empty sequence satisfies this at once with BlockIndex
            // 0.
            while (index < _pendingFiles.Count && _pendingFiles[index].BlockIndex >= sequences[index].Count)
            {
                var restoreItem = _pendingFiles[index];
                try
                {
                    if (restoreItem.FileWorkItem.State == FileState.Processing)
                    {
                        restoreItem.Complete();
                        restoreItem.FileWorkItem.State = FileState.RestoreSuccess;
                        Counting.IncrementFileCounter(FileState.RestoreSuccess);
                    }
                }
                catch (Exception ex)
                {
                    // A failed Complete sets the file's state from the mapped exception and writes
                    // its index instead of stopping the walk.
                    var exDef = ExceptionDefinition.Create(ex, false);
                    Log.Error(ex, "Restore failed for file '{0}', {1} (error code {2})",
                        restoreItem.FileInfo.FullName, exDef.Message, exDef.ErrorCode);
                    restoreItem.FileWorkItem.State = exDef.FileState;
                    restoreItem.WriteIndex();
                }
                finally
                {
                    // Advancing in finally means a file whose completion threw is still passed, so
                    // the loop can never get stuck on it.
                    index++;
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Directory counterpart of FinishCompleteFiles. It logs the restored content hash and
        /// returns no count, because directories are not counted as transferred files.
        /// </summary>
        private void FinishCompleteDirectories(ref int index, List<List<byte[]>> sequences)
        {
            while (index < _pendingDirectories.Count && _pendingDirectories[index].BlockIndex >= sequences[index].Count)
            {
                var directoryItem = _pendingDirectories[index];
                try
                {
                    if (directoryItem.DirectoryWorkItem.State == FileState.Processing)
                    {
                        directoryItem.Complete();
                        directoryItem.DirectoryWorkItem.State = FileState.RestoreSuccess;
                        Log.Info("Directory '{0}' restored successfully (content hash is {1})",
                            directoryItem.DirectoryWorkItem.DirectoryInfo.FullName, directoryItem.GetContentHash().ToHex());
                    }
                }
                catch (Exception ex)
                {
                    var exDef = ExceptionDefinition.Create(ex, false);
                    Log.Error(ex, "Restore failed for directory '{0}', {1} (error code {2})",
                        directoryItem.DirectoryWorkItem.DirectoryInfo.FullName, exDef.Message, exDef.ErrorCode);
                    directoryItem.DirectoryWorkItem.State = exDef.FileState;
                    directoryItem.WriteIndex();
                }
                finally
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Downloads one batch of block hashes and hands each block to the file it belongs to,
        /// starting at the file at index. The pairing relies on the transport yielding one entry
        /// per requested hash in request order: blockIndex walks blockHashes while index walks the
        /// files. Non-fatal errors fail only the current file and the loop goes on with the next
        /// block. Fatal errors propagate after the transfer totals are updated.
        /// </summary>
        private void DownloadBlocks(ref int index, List<List<byte[]>> sequences, List<byte[]> blockHashes)
        {
            var finished = 0;
            long byteCount = 0;
            // The transfer target is the batch size; OnReceiveBlocks reports progress against it
            // while GetBlocksByHash runs.
            Counting.BeginTransferTarget(BackupConfig.ContentSize);
            IEnumerable<byte[]> blocks = Parameters.CommunicationTransport.GetBlocksByHash(ProcessControl,
                BackupConfig.ContentSize, blockHashes, OnReceiveBlocks);
            Counting.EndTransfer(false);
            try
            {
                var blockIndex = 0;
                using (IEnumerator<byte[]> enumerator = blocks.GetEnumerator())
                {
                    var b = true;
                    // MoveNext sits inside the try so that an error raised while fetching the next
                    // block is handled like any other per-block error, after which b may still be
                    // true and the loop tries again.
                    while (b)
                    {
                        try
                        {
                            b = enumerator.MoveNext();
                            if (b)
                            {
                                // Before each block, index is moved past files already full, so
                                // the block goes to the first file that still needs data.
                                finished += FinishCompleteFiles(ref index, sequences);
                                byte[] data = enumerator.Current;
                                if (data == null)
                                {
                                    // An empty block is added for the missing hash before the
                                    // throw, so the file still takes one entry for that hash and
                                    // the file/block pairing stays in step for the blocks that
                                    // follow.
                                    _pendingFiles[index].AddBlock(blockHashes[blockIndex], new byte[0]);
                                    throw new HashNotFoundException("File Block Hash Missing : " + blockHashes[blockIndex].ToHexString() + " in File " + _pendingFiles[index].FileInfo.FullName);
                                }
                                // AddBlock returns the length it processed, which feeds the byte
                                // total and global progress; data.Length is reported next to it as
                                // the transferred size.
                                long processedLength = _pendingFiles[index].AddBlock(blockHashes[blockIndex], data);
                                byteCount += processedLength;
                                ProcessControl.CheckStopEvents(0);
                                Counting.AddTransferedSize(processedLength, data.Length);
                                UpdateGlobalProcess(processedLength);
                            }
                        }
                        catch (Exception ex)
                        {
                            var exDef = ExceptionDefinition.Create(ex, false);
                            IRestoreItem restoreItem = _pendingFiles[index];
                            // A file already in an error state is not logged or re-marked again,
                            // so a file missing several blocks produces one error entry.
                            if (!FileStateHelper.IsError(restoreItem.FileWorkItem.State))
                            {
                                Log.Error(ex, $"Restore failed for file '{restoreItem.FileInfo.FullName}', {exDef.Message} (error code {exDef.ErrorCode})");
                                restoreItem.FileWorkItem.State = exDef.FileState;
                                restoreItem.WriteIndex();
                            }
                            if (exDef.Fatal)
                            {
                                throw;
                            }
                        }
                        // Incremented even after a handled error, so the next block is still
                        // paired with the next hash.
                        blockIndex++;
                    }
                }
            }
            finally
            {
                // Runs even when a fatal error escapes, so the files completed and bytes counted
                // so far still reach the global totals.
                Counting.UpdateGlobalTransfer(finished, byteCount);
            }
            // Completes the files whose last block was in this batch; their count is not added to
            // finished.
            FinishCompleteFiles(ref index, sequences);
        }

        /// <summary>
        /// Directory counterpart of DownloadBlocks, with the same pairing of blocks to hashes and
        /// directories and the same error handling, but with no transfer or progress counters.
        /// </summary>
        private void DownloadDirectoryBlocks(ref int index, List<List<byte[]>> sequences, List<byte[]> blockHashes)
        {
            IEnumerable<byte[]> blocks = Parameters.CommunicationTransport.GetBlocksByHash(ProcessControl,
                BackupConfig.ContentSize, blockHashes, OnReceiveBlocks);
            var blockIndex = 0;
            using (IEnumerator<byte[]> enumerator = blocks.GetEnumerator())
            {
                var b = true;
                while (b)
                {
                    try
                    {
                        b = enumerator.MoveNext();
                        if (b)
                        {
                            FinishCompleteDirectories(ref index, sequences);
                            byte[] data = enumerator.Current;
                            if (data == null)
                            {
                                _pendingDirectories[index].AddBlock(blockHashes[blockIndex], new byte[0]);
                                throw new HashNotFoundException("Directory Block Hash Missing : " + blockHashes[blockIndex].ToHexString() + " in Directory " + _pendingDirectories[index].DirectoryWorkItem.DirectoryInfo.FullName);
                            }
                            _pendingDirectories[index].AddBlock(blockHashes[blockIndex], data);
                            ProcessControl.CheckStopEvents(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        var exDef = ExceptionDefinition.Create(ex, false);
                        RestoreItemDirectory restoreItem = _pendingDirectories[index];
                        if (!FileStateHelper.IsError(restoreItem.DirectoryWorkItem.State))
                        {
                            Log.Error(ex, $"Restore failed for directory '{restoreItem.DirectoryWorkItem.DirectoryInfo.FullName}', {exDef.Message} (error code {exDef.ErrorCode})");
                            restoreItem.DirectoryWorkItem.State = exDef.FileState;
                            restoreItem.WriteIndex();
                        }
                        if (exDef.Fatal)
                        {
                            throw;
                        }
                    }
                    blockIndex++;
                }
            }
            FinishCompleteDirectories(ref index, sequences);
        }

        /// <summary>
        /// Forwarded as the progress callback of GetBlocksByHash during block downloads.
        /// </summary>
        private void OnReceiveBlocks(ProgressEventArgs e)
        {
            Counting.SetTransferProgress(e.Processed, e.Target);
        }

        /// <summary>
        /// Restores every queued file in one pass and always empties the queue afterwards. Files
        /// still in Processing when it ends become RestoreIncomplete. Each file is disposed and
        /// sent to the sink. Non-fatal errors are absorbed after marking the unfinished files, and
        /// fatal ones are rethrown.
        /// </summary>
        private void DownloadPendingFiles()
        {
            var index = 0;
            try
            {
                if (!_startedDownloading)
                {
                    Log.Info("Downloading sequences to retore");
                    _startedDownloading = true;
                }
                var hashList = _pendingFiles.Select(f => f.FileInfo.Hash).ToList();
                // Each returned sequence is the list of block hashes making up the file content
                // with the same position in hashList.
                var sequences = Parameters.CommunicationTransport.GetSequencesByHash(ProcessControl, hashList).ToList();
                if (hashList.Count != sequences.Count)
                    throw new RestoreException("Sequences count returned by server doesn't matche requested count");
                // Number of hashes per download batch; for example, a ContentSize of 4 MiB with a
                // BlockLength of 1 MiB gives 4.
                var blocksExpected = (int)(BackupConfig.ContentSize / BackupConfig.BlockLength);
                var blockList = new List<byte[]>();

                for (var i = 0; i < _pendingFiles.Count; i++)
                {
                    ProcessControl.CheckStopEvents(0);

                    var stop = false;
                    // Skips the blocks the file has already received in earlier batches and takes
                    // only what still fits in the current batch.
                    blockList.AddRange(sequences[i].Skip(_pendingFiles[i].BlockIndex).Take(blocksExpected - blockList.Count));
                    if (blockList.Count >= blocksExpected)
                    {
                        DownloadBlocks(ref index, sequences, blockList);
                        blockList.Clear();
                        // If the file at i still has blocks left after the batch, index stays at
                        // i, so i is stepped back and the file is visited again for its next
                        // slice. Example: with 4 per batch, file A has 6 blocks and file B has 1.
                        // The first visit takes A's blocks 0 to 3 and downloads them. A is
                        // revisited and adds blocks 4 and 5, then B adds its single block. That
                        // leaves 3 hashes for the final call.
                        stop = index == i;
                    }
                    if (stop)
                        i--;
                }
                ProcessControl.CheckStopEvents(0);
                // Downloads the last partial batch. It runs even when blockList is empty so that
                // the trailing FinishCompleteFiles still completes the remaining files, including
                // files with no blocks.
                DownloadBlocks(ref index, sequences, blockList);
            }
            catch (Exception ex)
            {
                var exDef = ExceptionDefinition.Create(ex, false);
                Log.Error(ex, "", exDef.Message, exDef.ErrorCode);
                // Every queued file not yet restored takes the batch error's state, even a file
                // that had already failed with its own error.
                foreach (IRestoreItem p in _pendingFiles.Where(p => p.FileWorkItem.State != FileState.RestoreSuccess))
                {
                    p.FileWorkItem.State = exDef.FileState;
                }
                if (exDef.Fatal)
                {
                    throw;
                }
            }
            finally
            {
                // Runs for every queued file on every outcome, so each file is disposed and
                // reported exactly once per flush.
                foreach (IRestoreItem p in _pendingFiles)
                {
                    if (p.FileWorkItem.State == FileState.Processing)
                    {
                        p.FileWorkItem.State = FileState.RestoreIncomplete;
                    }
                    p.Dispose();
                    _dataUpdaterSink.Process(p.FileWorkItem);
                }
                _pendingFiles.Clear();
                // Resetting the estimate together with the queue keeps the next flush threshold
                // based only on newly queued files.
                _pendingSequenceSize = 0;
            }
        }

        /// <summary>
        /// Loads the file's snapshot record and builds its restore item. It returns null when the
        /// record is missing, has no hash or has no parent id. In that case, a failed copy of the
        /// work item carrying the mapped state, message and error code has already been sent to the
        /// sink.
        /// </summary>
        private IRestoreItem CreateRestoreItem(FileWorkItem item)
        {
            try
            {
                item.FileInfo = ItemsRepository.GetFileById(item.ItemId);
                if (item.FileInfo == null)
                {
                    throw new RestoreException($"Cannot find file with id {item.ItemId} in snapshot");
                }
                if (item.FileInfo.Hash == null)
                {
                    throw new RestoreException($"File {item.FileInfo.FullName} with id {item.ItemId} has no hash in snapshot");
                }
                if (item.FileInfo.ParentId == null)
                {
                    throw new RestoreException($"File {item.FileInfo.FullName} with id {item.ItemId} has no parent id");
                }
                var restoreFile = Container.Resolve<IRestoreItem>();
                restoreFile.Initialise(item);
                return restoreFile;
            }
            catch (Exception ex)
            {
                var exDef = ExceptionDefinition.Create(ex, false);
                var failedItem = new FileWorkItem(item);
                failedItem.State = exDef.FileState;
                failedItem.ErrorMessage = exDef.Message;
                failedItem.ErrorCode = exDef.ErrorCode;
                _dataUpdaterSink.Process(failedItem);
                Log.Error(ex, "Cannot restore file with identifier {0}", item.ItemId);
                return null;
            }
        }

        private void QueueRestoreItem(IRestoreItem restoreItem)
        {
            _pendingFiles.Add(restoreItem);
            // Adds one hash per started block to the estimate. For example, a size of 10000 with a
            // BlockLength of 4096 gives 10000 / 4096 + 1 = 3 hashes, or 96 bytes with a HashLength
            // of 32. An exact multiple such as 8192 also gives 3.
            _pendingSequenceSize += (restoreItem.FileInfo.Size / BackupConfig.BlockLength + 1) * CryptoService.HashLength;
        }

        /// <summary>
        /// Adds processed bytes to the overall progress; when a filename is given, it also becomes
        /// the file shown as current.
        /// </summary>
        private void UpdateGlobalProcess(long processed, string filename = null)
        {
            Counting.AddGlobalProcessed(processed);
            if (filename != null)
            {
                Counting.CurrentProcessedFile = filename;
            }
        }

        public void ProcessItem(BlockWorkItem item)
        {
        }

        public void ProcessItem(FileWorkItem item)
        {
            // A null result means the failure was already reported to the sink inside
            // CreateRestoreItem.
            IRestoreItem restoreFile = CreateRestoreItem(item);
            if (restoreFile == null)
            {
                return;
            }
            ProcessControl.CheckStopEvents(0);
            UpdateGlobalProcess(restoreFile.ContentLength, restoreFile.FileInfo.FileName);
            IFileInfo targetFile = FileSystem.GetFileInfo(false, restoreFile.TargetFilename);
            // Files belonging to a group or volume are queued without the restoration rule check.
            // Other files are queued only when the rule accepts the existing target file and the
            // snapshot modification date.
            if ((item.GroupId != null) || item.VolumeId != null || RestoreHelper.CheckRestorationRule(targetFile, restoreFile.FileInfo.ModificationDate))
            {
                QueueRestoreItem(restoreFile);
                // Flushes only if this file pushed the queue past a threshold.
                CheckAndGetData(false);
            }
            else
            {
                // A skipped file is reported as a copy that points at the existing target file
                // rather than the snapshot record.
                var file = new FileWorkItem(item);
                file.FileInfo = targetFile;
                file.State = FileState.SkippedOnRestore;
                Counting.IncrementFileCounter(FileState.SkippedOnRestore);
                UpdateGlobalProcess(item.FileInfo.Size);
                _dataUpdaterSink.Process(file);
            }
        }

        /// <summary>
        /// Restores a directory only when permissions are being restored and the item has a hash,
        /// and only if the restoration rule accepts the existing folder. In that case its blocks
        /// are downloaded immediately instead of being batched. When it returns early, the item is
        /// not sent to the sink.
        /// </summary>
        public void ProcessItem(DirectoryWorkItem dirItem)
        {
            RestoreItemDirectory restoreDirectory = Container.Resolve<RestoreItemDirectory>();
            var index = 0;
            dirItem.DirectoryInfo = ItemsRepository.GetFolderById(dirItem.ItemId);
            restoreDirectory.Initialise(dirItem);
            if (!Parameters.Options.RestorePermissions || dirItem.Hash == null)
            {
                return;
            }
            ProcessControl.CheckStopEvents(0);
            IDirectoryInfo targetFolder = FileSystem.GetFolderInfo(false, restoreDirectory.RestorePath);
            if (RestoreHelper.CheckRestorationRule(targetFolder, restoreDirectory.DirectoryWorkItem.DirectoryInfo.ModificationDate))
            {
                _pendingDirectories.Add(restoreDirectory);
                try
                {
                    var hashList = _pendingDirectories.Select(f => f.DirectoryWorkItem.DirectoryInfo.Hash).ToList();
                    // Uses the same batching scheme as DownloadPendingFiles, but over the pending
                    // directory list, which at this point holds only this directory.
                    var sequences = Parameters.CommunicationTransport.GetSequencesByHash(ProcessControl, hashList).ToList();
                    if (hashList.Count != sequences.Count)
                        throw new RestoreException("Sequences count returned by server doesn't matche requested count");
                    var blocksExpected = (int)(BackupConfig.ContentSize / BackupConfig.BlockLength);
                    var blockList = new List<byte[]>();

                    for (var i = 0; i < _pendingDirectories.Count; i++)
                    {
                        ProcessControl.CheckStopEvents(0);

                        var stop = false;
                        blockList.AddRange(sequences[i].Skip(_pendingDirectories[i].BlockIndex).Take(blocksExpected - blockList.Count));
                        if (blockList.Count >= blocksExpected)
                        {
                            DownloadDirectoryBlocks(ref index, sequences, blockList);
                            blockList.Clear();
                            stop = index == i;
                        }
                        if (stop)
                            i--;
                    }
                    ProcessControl.CheckStopEvents(0);
                    DownloadDirectoryBlocks(ref index, sequences, blockList);
                }
                catch (Exception ex)
                {
                    var exDef = ExceptionDefinition.Create(ex, false);
                    Log.Error(ex, "", exDef.Message, exDef.ErrorCode);
                    foreach (RestoreItemDirectory p in _pendingDirectories.Where(p => p.DirectoryWorkItem.State != FileState.RestoreSuccess))
                    {
                        p.DirectoryWorkItem.State = exDef.FileState;
                    }
                    if (exDef.Fatal)
                    {
                        throw;
                    }
                }
                finally
                {
                    // As with files, directories still in Processing become RestoreIncomplete, and
                    // each one is disposed and reported once.
                    foreach (RestoreItemDirectory p in _pendingDirectories)
                    {
                        if (p.DirectoryWorkItem.State == FileState.Processing)
                        {
                            p.DirectoryWorkItem.State = FileState.RestoreIncomplete;
                        }
                        p.Dispose();
                        _dataUpdaterSink.Process(p.DirectoryWorkItem);
                    }
                    _pendingDirectories.Clear();
                    _pendingSequenceSize = 0;
                }
            }
        }

        /// <summary>
        /// The group is always reported to the sink and its group counter stopped, whatever the
        /// outcome. Non-fatal errors only set the group state.
        /// </summary>
        public void ProcessItem(GroupWorkItem item)
        {
            Counting.StartProcessingGroup(item.GroupItem.FileName);
            Log.Info("Started Restoring Group " + item.GroupItem.FileName);
            try
            {
                // A VMware group uses the VM path unless a manual restore path was chosen. If the
                // custom application found for the virtual path is not a VMware VM, no files are
                // processed and the group is still marked successful.
                if (item.GroupItem.GroupType == GroupApplicationType.VMWareVM && !Parameters.Options.IsManualPath)
                {
                    var customApplication = PreferencesManager.GetCustomApplication(item.GroupItem.VirtualPath);
                    if (customApplication.Type == GroupApplicationType.VMWareVM)
                    {
                        ProcessVMWareGroup(customApplication.GetParameters<VMwareHypervisorItem>(), item);
                    }
                }
                else
                {
                    // Files of other groups go through the normal file path one by one and may
                    // trigger flushes along the way.
                    foreach (FileWorkItem file in item.Files)
                    {
                        ProcessItem(file);
                    }
                }
                item.State = FileState.RestoreSuccess;
            }
            catch (Exception ex)
            {
                var exDef = ExceptionDefinition.Create(ex, false);
                item.State = exDef.FileState;
                Log.Error(ex, $"Cannot restore group {item.GroupItem.FileName}, restore status is {item.State}");
                if (exDef.Fatal)
                {
                    throw;
                }
            }
            finally
            {
                _dataUpdaterSink.Process(item);
                Counting.StopProcessingGroup();
            }
        }

        /// <summary>
        /// Restores a VM's files on the hypervisor. Ordinary disk files are queued and flushed
        /// together. The machine is then registered if it did not exist, and its disks are rebuilt.
        /// Direct-write files are queued only after the rebuild. Any failure reports every group
        /// file as failed and rethrows, leaving the fatal decision to ProcessItem(GroupWorkItem).
        /// </summary>
        private void ProcessVMWareGroup(VMwareHypervisorItem hypervisor, GroupWorkItem groupItem)
        {
            IVmHost cluster = Container.Resolve<IVmHost>();
            cluster.Connect(hypervisor.Server, hypervisor.User, hypervisor.Password, hypervisor.Port, hypervisor.NfcHostPort);
            try
            {
                // The VM configuration is stored as JSON in the group's ComponentFullPath.
                var vmParameters = JsonConvert.DeserializeObject<VirtualMachineConfiguration>(groupItem.GroupItem.ComponentFullPath);
                var restoreParameters = Parameters.Options.GetCustomParameters<VmWareOptions>();
                SetDestinationHost(vmParameters, restoreParameters);
                Log.Info("Started Restoring VM " + vmParameters.MachineName);
                // This lookup uses the UUID after SetDestinationHost, so with restore options
                // present it finds the override target rather than the backed-up machine.
                IVmMachine machine = cluster.GetVmMachine(vmParameters.MachineUuid);
                if (machine != null) 
                {
                    if (machine.PowerState != PowerState.PoweredOff)
                    {
                        Log.Info($"Powering off machine '{machine.Name}' (previous state was {machine.PowerState})");
                        cluster.PowerOff(machine);
                    }
                }
                var delayedRestore = new List<RestoreItemVMWare>();
                foreach (FileWorkItem file in groupItem.Files)
                {
                    ProcessControl.CheckStopEvents(0);
                    var restoreFile = Container.Resolve<RestoreItemVMWare>();
                    file.FileInfo = ItemsRepository.GetFileById(file.ItemId);
                    restoreFile.Initialise(cluster, file, vmParameters);
                    // Direct-write files are held back until the machine is registered and its
                    // disks rebuilt.
                    if ((file.FileInfo.BackupAttribute & BackupFileAttribute.DirectWrite) == BackupFileAttribute.DirectWrite)
                    {
                        delayedRestore.Add(restoreFile);
                    }
                    else
                    {
                        // Only an attribute exactly equal to Ignore is skipped; combined flags
                        // fall through to the queued case.
                        if (file.FileInfo.BackupAttribute == BackupFileAttribute.Ignore)
                        {
                            file.State = FileState.SkippedOnRestore;
                            Counting.IncrementFileCounter(FileState.SkippedOnRestore);
                            _dataUpdaterSink.Process(file);
                        }
                        else
                        {
                            UpdateGlobalProcess(restoreFile.ContentLength, restoreFile.FileInfo.FileName);
                            // These files are queued without any threshold check, so they all go
                            // into the single forced flush below.
                            QueueRestoreItem(restoreFile);
                        }
                    }
                }
                // Forces the download of all queued ordinary files before the machine is
                // registered and its disks rebuilt.
                CheckAndGetData(true);

                if (machine == null)
                {
                    cluster.RegisterMachineFromVmx(vmParameters);
                    Log.Info("Machine '" + vmParameters.MachineName + "' is registered");
                }

                cluster.RebuildDisks(vmParameters);
                Log.Info("Rebuild disks for machine '" + vmParameters.MachineName + "'");

                foreach (RestoreItemVMWare restoreFile in delayedRestore)
                {
                    UpdateGlobalProcess(restoreFile.ContentLength, restoreFile.FileInfo.FileName);
                    QueueRestoreItem(restoreFile);
                    // Unlike the earlier files, these may stay queued until a later threshold
                    // flush or End.
                    CheckAndGetData(false);
                }
            }
            catch (Exception ex)
            {
                var exDef = ExceptionDefinition.Create(ex, false);
                // Every file of the group gets a failed copy, including files already reported
                // earlier in this call.
                foreach (FileWorkItem file in groupItem.Files)
                {
                    file.FileInfo = ItemsRepository.GetFileById(file.ItemId);
                    var failedItem = new FileWorkItem(file);
                    failedItem.State = exDef.FileState;
                    failedItem.ErrorMessage = exDef.Message;
                    failedItem.ErrorCode = exDef.ErrorCode;
                    _dataUpdaterSink.Process(failedItem);
                }
                throw;
            }
        }

        /// <summary>
        /// When VMware options are present, all six destination fields are overwritten, including
        /// the machine name and UUID. Without options, the backed-up configuration is used
        /// unchanged.
        /// </summary>
        private static void SetDestinationHost(VirtualMachineConfiguration config, VmWareOptions restoreParams)
        {
            if (restoreParams == null)
            {
                return;
            }
            config.DatacenterMoRef = restoreParams.DatacenterMoRef;
            config.DatastoreMoRef = restoreParams.DatastoreMoRef;
            config.HostMoRef = restoreParams.HostMoRef;
            config.MachineName = restoreParams.MachineName;
            config.MachineUuid = restoreParams.MachineUuid;
            config.ResourcePoolMoRef = restoreParams.ResourcePoolMoRef;
        }

        /// <summary>
        /// Same pattern as groups without the VMware branch. Files are restored through the normal
        /// file path, and the volume is always reported to the sink with its counter stopped.
        /// </summary>
        public void ProcessItem(VolumeWorkItem item)
        {
            Counting.StartProcessingVolume(item.VolumeItem.GetDisplayName());
            Log.Info("Started Restoring Volume " + item.VolumeItem.FriendlyName);
            try
            {
                foreach (FileWorkItem file in item.Files)
                {
                    ProcessItem(file);
                }
                item.State = FileState.RestoreSuccess;
            }
            catch (Exception ex)
            {
                var exDef = ExceptionDefinition.Create(ex, false);
                item.State = exDef.FileState;
                Log.Error(ex, $"Cannot restore volume {item.VolumeItem.GetDisplayName()}, restore status is {item.State}");
                if (exDef.Fatal)
                {
                    throw;
                }
            }
            finally
            {
                _dataUpdaterSink.Process(item);
                Counting.StopProcessingVolume();
            }
        }

        /// <summary>
        /// Aborts do nothing in this worker; queued files are only dealt with by a flush or by End.
        /// </summary>
        public void AbortItem(BlockWorkItem item)
        {
        }

        public void AbortItem(FileWorkItem item)
        {
        }

        public void AbortItem(DirectoryWorkItem item)
        {
        }

        public void AbortItem(GroupWorkItem item)
        {
        }

        public void AbortItem(VolumeWorkItem item)
        {
        }

        public void Process(IWorkItem item)
        {
            // Like Process(FileWorkItem), the item picks the ProcessItem overload to call back for
            // its own type.
            item.Process(this);
        }

        public void Abort(IWorkItem item)
        {
        }
    }
}
