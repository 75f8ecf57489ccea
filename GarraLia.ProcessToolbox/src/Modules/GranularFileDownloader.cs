/*
 * Downloads restore work items from the virtual disk to their restore folders and reports each
 * result to a downstream sink. Process only queues items, and all the work runs in End. For each
 * queued item, End loads the file record from the service repository, resolves a disk explorer for
 * the file's path, and asks RestoreHelper whether the existing destination should be replaced. If
 * so, it streams the content into a temporary file that then replaces the target. After every item
 * is handled, End ends the downstream sink and closes both repository sessions.
 */
using System;
using System.Collections.Generic;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.ProcessToolbox.Modules {
    /// <summary>
    /// Downloads selected files from the virtual file system to their restore location
    /// </summary>
    public class GranularFileDownloader : IItemSink<FileWorkItem> {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IClientItemsRepository ClientItemsRepository { get; set; }

        [Dependency]
        public IServiceItemsRepository ServiceItemsRepository { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public RestoreParameters Parameters { get; set; }

        [Dependency]
        public BackupConfig BackupConfig { get; set; }

        [Dependency]
        public ICountingService Counting { get; set; }

        [Dependency]
        public RestoreHelper RestoreHelper { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        [Dependency]
        public IVirtualDisk VirtualDisk { get; set; }
        
        /// <summary>
        /// Receives each item once its outcome is known, carrying the state set here. It is ended
        /// only after every queued item has been forwarded.
        /// </summary>
        private readonly IItemSink<IWorkItem> _dataUpdaterSink;
        /// <summary>
        /// Filled by Process and drained by End.
        /// </summary>
        private readonly List<FileWorkItem> _pendingItem;

        public GranularFileDownloader(IItemSink<IWorkItem> dataUpdaterSink)
        {
            _dataUpdaterSink = dataUpdaterSink;
            _pendingItem = new List<FileWorkItem>();
        }

        /// <summary>
        /// Initialisation of the restore process
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Order matters here: the queued items are drained first so the downstream sink receives
        /// all of them before it is ended, and the repository sessions stay open until the last
        /// item has been loaded.
        /// </summary>
        public void End()
        {
            foreach(var item in _pendingItem){
                ProcessItem(item);
            }

            _dataUpdaterSink.End();
            ClientItemsRepository.CloseSession();
            ServiceItemsRepository.CloseSession();

            Log.Info("GranularFileDownloader has stopped");
        }

        public void Process(FileWorkItem item)
        {
            _pendingItem.Add(item);
        }

        private void ProcessItem(FileWorkItem item)
        {
            // On a failed lookup, LoadDatabseInfo has already forwarded an error copy of the item.
            // Returning before the try also skips the finally block, so the item is not forwarded
            // or counted a second time.
            if (!LoadDatabseInfo(item)) {
                return;
            }

            try {
                Counting.CurrentProcessedFile = item.FileInfo.FileName;
                // When no explorer is found, the item keeps its current state and the file counter
                // is not incremented. The finally block still counts its size and forwards it.
                IVirtualDiskExplorer explorer = VirtualDisk.GetFromPath(item.FileInfo.FullName, Container, ClientItemsRepository);

                if (explorer != null) {
                    string folderPath = RestoreHelper.GetRestorePath(item.FileInfo);
                    string restoredFilename = FileSystem.Path.Combine(folderPath, item.FileInfo.FileName);
                    
                    IFileInfo destinationInfo = FileSystem.GetFileInfo(false, restoredFilename);
                    IFileInfo sourceInfo = explorer.GetFileInfo(item.FileInfo.FullName);

                    // The rule compares the current destination with the snapshot's modification
                    // date. When it returns false, nothing is written and the item is recorded as
                    // Skipped.
                    if (RestoreHelper.CheckRestorationRule(destinationInfo, sourceInfo.ModificationDate)) {
                        RestoreFile(explorer, sourceInfo, restoredFilename);

                        item.State = FileState.EndOk;
                    }
                    else
                    {
                        item.State = FileState.Skipped;
                    }
                    // The item is counted under its final state, either EndOk or Skipped.
                    Counting.IncrementFileCounter(item.State);
                }
            }
            catch (Exception e) {
                // The classified exception supplies the item's state. A fatal error is rethrown,
                // which stops the loop in End. A non-fatal error lets End continue with the next
                // queued item.
                ExceptionDefinition definition = ExceptionDefinition.Create(e, false);
                item.State = definition.FileState;

                Log.Error(e, "Cannot download file '{0}'", item.FileInfo.FullName);

                if (definition.Fatal) {
                    throw;
                }
                // else continue with warning, error counter have been updated
            }
            finally {
                // The full file size is counted as transferred and processed for every item that
                // reaches the try, whether it was restored, skipped or failed.
                Counting.AddTransferedSize(item.FileInfo.Size, item.FileInfo.Size);
                Counting.AddGlobalProcessed(item.FileInfo.Size);
                // Runs on success, skip and non-fatal error, and also before a fatal exception
                // leaves this method.
                _dataUpdaterSink.Process(item);
            }
        }

        public void Abort(FileWorkItem item)
        {
        }

        /// <summary>
        /// Fills item.FileInfo from the service repository. A missing record, or a record without a
        /// parent id, is raised as a RestoreException. Any failure here is logged and reported
        /// downstream as a copy of the item built with the exception's state, message and error
        /// code, and it is never rethrown, even when fatal.
        /// </summary>
        private bool LoadDatabseInfo(FileWorkItem item)
        {
            try {
                item.FileInfo = ServiceItemsRepository.GetFileById(item.ItemId);

                if (item.FileInfo == null) {
                    throw new RestoreException(string.Format("Cannot find file with id {0} in snapshot", item.ItemId));
                }

                if (!item.FileInfo.ParentId.HasValue) {
                    throw new RestoreException(string.Format("File {0} with id {1} has no parent id", item.FileInfo.FullName, item.ItemId));
                }

                return true;
            }
            catch (Exception e) {
                ExceptionDefinition definition = ExceptionDefinition.Create(e, false);
                FileWorkItem newItem = new FileWorkItem(item){State = definition.FileState, ErrorMessage = definition.Message, ErrorCode = definition.ErrorCode};
                _dataUpdaterSink.Process(newItem);
  
                Log.Error(e, "Cannot restore file with identifier {0}", item.ItemId);

                return false;
            }
        }

        /// <summary>
        /// The content is copied into a sibling file named after the source plus ".content". The
        /// existing target is deleted and replaced only after the copy completes, so a failed copy
        /// leaves the previous file untouched.
        /// </summary>
        private void RestoreFile(IVirtualDiskExplorer explorer, IFileInfo sourceInfo, string targetFilename)
        {
            string targetFolder = FileSystem.Path.GetDirectoryName(targetFilename);
            string tempFilename = FileSystem.Path.Combine(targetFolder, sourceInfo.FileName + ".content");

            // Paired with UpdateGlobalTransfer in the finally block, so the transfer is closed
            // even when the copy throws.
            Counting.BeginTransferTarget(sourceInfo.Size);

            try {
                FileSystem.Directory.CreateDirectory(targetFolder);
                // The buffer holds ten blocks; for example, a BlockLength of 65,536 gives a
                // 655,360-byte buffer. Target is the source size, which also becomes the progress
                // target.
                var streamCopy = new StreamCopy() {Target = sourceInfo.Size, BufferSize = (int)BackupConfig.BlockLength * 10};

                using (var iso = explorer.OpenFile(sourceInfo.FullName))
                {
                    using (var lso = FileSystem.File.Create(tempFilename))
                    {
                        streamCopy.CopyStream(ProcessControl, iso, lso, OnReceiveBlocks);
                    }
                }

                // The target is deleted first so that the temporary file can be moved onto its
                // name.
                FileSystem.File.Delete(targetFilename);
                FileSystem.File.Move(tempFilename, targetFilename);
                // Gives the restored file the snapshot's modification date rather than the time of
                // the copy.
                FileSystem.File.SetLastWriteTimeUtc(targetFilename, sourceInfo.ModificationDate);
            }
            finally {
                Counting.UpdateGlobalTransfer(1, sourceInfo.Size);
                // After a successful move the temporary file no longer exists under this name.
                // After a failure, this removes the partial copy.
                FileSystem.File.Delete(tempFilename);
            }
        }

        /// <summary>
        /// Relays each copy progress step to the counting service as processed and target byte
        /// counts.
        /// </summary>
        private void OnReceiveBlocks(ProgressEventArgs e)
        {
            Counting.SetTransferProgress(e.Processed, e.Target);
        }
    }
}
