/*
 * Turns the restore selection into file and folder records in the service repository, and queues
 * one work item per file for the download stage. Start walks each unverified selection item with a
 * filter matcher built for that item's path. It resolves a disk explorer for the item, then scans
 * a single file or a folder tree recursively. Scanned entries carry temporary ids and accumulate
 * in pending lists. SavePendingItems writes the pending entries in one transaction, replacing
 * temporary parent ids with the database ids recorded in _parentIdMapping, and only then queues
 * the work items. A flush happens whenever the pending count reaches MaxSequenceFiles and again at
 * the end of each selection item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    /// <summary>
    /// Scanner based on virtual file system for selected files and folder 
    /// </summary>
    public class GranularRestoreScanner : IItemProducer
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IClientItemsRepository ClientItemsRepository { get; set; }

        [Dependency]
        public IServiceItemsRepository ServiceItemsRepository { get; set; }

        [Dependency]
        public RestoreParameters RestoreParameters { get; set; }

        [Dependency]
        public BackupConfig BackupConfig { get; set; }
        
        [Dependency]
        public ICountingService CountingService { get; set; }

        [Dependency]
        public IEnumerable<FileGroup> FileGroups { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        [Dependency]
        public RestoreHelper RestoreHelper { get; set; }

        [Dependency]
        public IVirtualDisk VirtualDisk { get; set; }


        /// <summary>
        /// Receives one work item per inserted file, and only after the inserting transaction has
        /// committed.
        /// </summary>
        private readonly IItemSink<FileWorkItem> _restoreQueue;
        private readonly List<IFileInfo> _pendingFileItems;
        private readonly List<IDirectoryInfo> _pendingFolderItems;

        /// <summary>
        /// Maps each folder's temporary id to the id returned by AddFolder. It is kept across
        /// flushes within one selection item, so children written in a later batch still find their
        /// parent. It is cleared after each selection item.
        /// </summary>
        private readonly Dictionary<long?, long> _parentIdMapping;

        /// <summary>
        /// Set in Start before ProcessSelectedFolder or ProcessSelectedFile runs; every scan method
        /// reads from it.
        /// </summary>
        private IVirtualDiskExplorer _currentExplorer;

        /// <summary>
        /// Folders and files together count toward the MaxSequenceFiles flush threshold.
        /// </summary>
        private int PendingItems {
            get { return _pendingFileItems.Count + _pendingFolderItems.Count; }
        }

        public GranularRestoreScanner(IItemSink<FileWorkItem> restoreQueue)
        {
            _restoreQueue = restoreQueue;
            _pendingFileItems = new List<IFileInfo>();
            _pendingFolderItems = new List<IDirectoryInfo>();
            _parentIdMapping = new Dictionary<long?, long>();
        }

        /// <summary>
        /// Start the scan
        /// </summary>
        public void Start()
        {
            var chrono = Stopwatch.StartNew();

            // When no granular options are set, granular is null and a null group id is passed on.
            GranularOptions granular = RestoreParameters.Options.GetCustomParameters<GranularOptions>();

            // The volume roots are used here only for the count in the log line.
            IDirectoryInfo[] volumes = VirtualDisk.LoadVolumeRoots(Container, ClientItemsRepository, granular?.GranularGroupId).ToArray();
            Log.Info(string.Format("Start scanning selection ({0} granular volumes found)", volumes.Length));
            
            try {
                if (RestoreParameters.IsRestoreSelection) {
                    // Only items still in the NotVerified state are scanned.
                    foreach (ISelectionItem selectedItem in RestoreParameters.Options.Selection.Where(s => s.State == SelectionItemState.NotVerified)) {
                        Log.Info("Processing selected {0} : {1}", selectedItem.Type, selectedItem.ItemPath);
                        
                        ProcessControl.CheckStopEvents();

                        string selectedPath = selectedItem.ItemPath;
                        // A filter applies to this selection when its ItemPath equals the selected
                        // path or is null. A filter with a null path therefore applies to every
                        // selection item.
                        FilterMatcher filterMatcher = FileFilterHelper.MakeFilterMatcher(RestoreParameters.Options.Filters.Where(sf => (sf.ItemPath ?? selectedPath) == selectedPath).ToList(), FileGroups.ToList());
                        
                        _currentExplorer = VirtualDisk.GetFromPath(selectedItem.ItemPath, Container, ClientItemsRepository);

                        // A selection without an explorer is skipped, and the scan goes on with
                        // the next item.
                        if (_currentExplorer == null) {
                            Log.Warn(string.Format("Cannot find ntfs explorer for {0} '{1}'", selectedItem.Type, selectedItem.ItemPath));
                            continue;
                        }
                        
                        // Only folders and files can be scanned. Any other type throws, which ends
                        // the whole scan through the generic handler below.
                        switch (selectedItem.Type) {
                            case FileAttributeType.Folder:
                                ProcessSelectedFolder(selectedItem, filterMatcher);
                                break;
                            case FileAttributeType.File:
                                ProcessSelectedFile(selectedItem, filterMatcher);
                                break;
                            case FileAttributeType.Application:
                                throw new InvalidOperationException("Granular restoration is no possible for application groups");
                            case FileAttributeType.Volume:
                                throw new InvalidOperationException("Volume can be restore only with BMR recovery client");
                            case FileAttributeType.Multiple:
                                throw new ArgumentOutOfRangeException();
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // Pending items must be written while the mapping still holds their
                        // parents' database ids, so the flush has to come before the clear.
                        SavePendingItems();
                        _parentIdMapping.Clear();
                    }
                } else {
                    throw new NotImplementedException("Granular restoration by identifier is not implemented");
                }

                chrono.Stop();
                // The NotProcessed counter is raised once per queued file by ProcessFile. For
                // example, 1,200 files in 2 minutes logs 600 elements/min.
                var todo = CountingService.GetCounter(FileState.NotProcessed);
                Log.Info("Scan ended : {0} elements in {1} ({2} elements/min)", todo, chrono.Elapsed, (long)(todo / chrono.Elapsed.TotalMinutes));
            }
            catch (OperationCanceledException) {
                throw;
            }
            catch (Exception e) {
                Log.Error(e, "scan operation failed: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Failures are logged as warnings. Only a failure classified as fatal stops the scan;
        /// otherwise this file is just left out.
        /// </summary>
        private void ProcessSelectedFile(ISelectionItem selectedItem, FilterMatcher filterMatcher)
        {
            try {
                IDirectoryInfo parentFolder = GetParentFolder(selectedItem.ItemPath);
                IFileInfo fileInfo = _currentExplorer.GetFileInfo(selectedItem.ItemPath);
                // A parent found in the repository already has a database id. That id is not a key
                // in _parentIdMapping, so GetDatabaseParentId returns it unchanged.
                fileInfo.ParentId = parentFolder.Id;

                if (!RestoreHelper.ToIgnore(fileInfo, filterMatcher))
                {
                    ProcessFile(fileInfo);
                }
            }
            catch (Exception e) {
                Log.Warn("Selected file '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                if (ExceptionDefinition.Create(e, true).Fatal)
                {
                    throw;
                }
            }
        }

        private void ProcessSelectedFolder(ISelectionItem selectedItem, FilterMatcher filterMatcher)
        {
            try {
                IDirectoryInfo folderInfo = _currentExplorer.GetDirectoryInfo(selectedItem.ItemPath);
                // The selected root gets a temporary id, so its children can point to it before it
                // has a database id.
                folderInfo.Id = FileSystem.GetNextTempId();
                ProcessFolder(folderInfo, filterMatcher);
            }
            catch (Exception e) {
                Log.Warn("Selected folder '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                if (ExceptionDefinition.Create(e, true).Fatal) {
                    throw;
                }
            }
        }

        /// <summary>
        /// The folder is added to the pending list before its children, so within a batch each
        /// parent folder is inserted and mapped before any subfolder that refers to it.
        /// </summary>
        private void ProcessFolder(IDirectoryInfo parent, FilterMatcher filterMatcher)
        {
            _pendingFolderItems.Add(parent);
            
            foreach (var fileItem in _currentExplorer.EnumerateChildren(parent.FullName)) {
                ProcessControl.CheckStopEvents();

                // Every child gets a temporary id and points to the parent's id, which may itself
                // still be temporary.
                fileItem.Id = FileSystem.GetNextTempId();
                fileItem.ParentId = parent.Id;

                // A directory rejected by the filter is not descended into, so nothing below it is
                // queued.
                if (fileItem.IsDirectory) {
                    var subDirectory = fileItem as IDirectoryInfo;

                    if (!RestoreHelper.ToIgnore(subDirectory, filterMatcher)) {
                        ProcessFolder(subDirectory, filterMatcher);
                    }
                }
                else {
                    // Entries that are neither a directory nor an IFileInfo are skipped.
                    var file = fileItem as IFileInfo;

                    if (file != null) {
                        file.ParentId = parent.Id;

                        if (!RestoreHelper.ToIgnore(file, filterMatcher)) {
                            ProcessFile(file);
                        }
                    }
                }

                // Checked after every child, including inside recursive calls, so a batch can be
                // written in the middle of a folder. For example, with MaxSequenceFiles at 1,000,
                // the flush happens as soon as 1,000 folders and files are pending.
                if (PendingItems >= BackupConfig.MaxSequenceFiles) {
                    SavePendingItems();
                }
            }
        }

        /// <summary>
        /// Inserts all pending folders first, then all pending files, in one transaction. Each
        /// parent id is resolved through the mapping, and each folder's new database id is recorded
        /// in it. A file without a parent id, or whose resolved parent is negative, aborts the
        /// transaction. On any failure the error is logged and rethrown, and the pending lists are
        /// not cleared.
        /// </summary>
        private void SavePendingItems()
        {
            var newItems = new List<FileWorkItem>();

            try {
                using (var transaction = ServiceItemsRepository.CreateDbTransaction()) {
                    foreach (var folder in _pendingFolderItems) {
                        if (folder.ParentId.HasValue) {
                            // the parent folder have already been processed, find the id assigned by the database
                            folder.ParentId = GetDatabaseParentId(folder.ParentId.Value);
                            if (folder.ParentId < 0) {
                                throw new InvalidOperationException("Cannot add folder '" + folder.FullName + "' in database, parent not found");
                            }
                        }

                        long newId = ServiceItemsRepository.AddFolder(folder, transaction.Transaction);
                        // Keyed by the temporary id, so later folders and files that point to this
                        // folder are resolved to its database id.
                        _parentIdMapping[folder.Id] = newId;
                    }

                    foreach (var file in _pendingFileItems) {
                        if (!file.ParentId.HasValue) {
                            throw new InvalidOperationException("Scanning error, no parent folder for '" + file.FullName + "'");
                        }

                        // the parent folder have already been processed, find the id assigned by the database
                        file.ParentId = GetDatabaseParentId(file.ParentId.Value);
                        if (file.ParentId < 0) {
                            throw new InvalidOperationException("Cannot add file '" + file.FullName + "' in database, parent not found");
                        }

                        long id = ServiceItemsRepository.AddFile(file, transaction.Transaction);
                        // The work item carries only the database id, an initial NotProcessed
                        // state and the label.
                        newItems.Add(new FileWorkItem {ItemId = id, State = FileState.NotProcessed, Label = file.Label});
                    }

                    transaction.Commit();
                }
            }
            catch (Exception e) {
                Log.Error(e, "Error dans DirectoryScanner");
                throw;
            }

            // The work items are queued only after the commit, so every queued id refers to a
            // committed record.
            foreach (FileWorkItem fileItem in newItems) {
                _restoreQueue.Process(fileItem);
            }

            _pendingFolderItems.Clear();
            _pendingFileItems.Clear();
        }

        /// <summary>
        /// An id found in the mapping is translated to its database id. Any other id is returned
        /// unchanged, which is the case for folders loaded from the repository. A null id throws.
        /// </summary>
        private long GetDatabaseParentId(long? filesystemParentId)
        {
            if (!filesystemParentId.HasValue) {
                throw new ArgumentNullException("filesystemParentId");
            }

            if (!_parentIdMapping.ContainsKey(filesystemParentId)) {
                return filesystemParentId.Value;
            }

            return _parentIdMapping[filesystemParentId];
        }

        /// <summary>
        /// Counts the file and adds its size under NotProcessed before buffering it. Start reads
        /// this counter for its summary log line.
        /// </summary>
        private void ProcessFile(IFileInfo fileItem)
        {
            CountingService.IncrementFileCounter(FileState.NotProcessed);
            CountingService.AddSize(FileState.NotProcessed, fileItem.Size);

            _pendingFileItems.Add(fileItem);
        }

        /// <summary>
        /// Looks up the parent folder in the repository by directory path first. Otherwise it reads
        /// the folder from the explorer, gives it a temporary id and adds it to the pending list,
        /// so it is inserted in the same batch before the file.
        /// </summary>
        private IDirectoryInfo GetParentFolder(string filename)
        {
            string directoryName = FileSystem.Path.GetDirectoryName(filename);
            IDirectoryInfo parentFolder = ServiceItemsRepository.GetFolderByPath(directoryName);

            if (parentFolder == null) {
                parentFolder = _currentExplorer.GetDirectoryInfo(directoryName);
                parentFolder.Id = FileSystem.GetNextTempId();
                _pendingFolderItems.Add(parentFolder);
            }

            return parentFolder;
        }

        public void Cancel() { }
    }
}
