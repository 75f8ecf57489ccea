/*
 * Scans the backup selection (groups, folders, files and volumes) and compares each entry with the
 * catalog kept by the items repository. It then hands work items to two sinks: one for content to
 * back up and one for catalog-only state updates. Start walks the included selection items in
 * order and dispatches each by type. After every item it flushes the pending buffers and clears
 * the parent id mapping. Entries the catalog does not know are buffered until SavePendingItems
 * inserts them in transactions, translating filesystem parent ids to catalog ids; known entries
 * become work items at once. Group and volume work items gather their files while pending and
 * reach the backup sink only at a flush, and scan errors go through helpers that decide whether to
 * rethrow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    #region class DirectoryScanner

    public partial class DirectoryScanner : IItemProducer, IProcessItem
    {
        #region Fields

        /// <summary>
        /// Receives work items whose content must be sent to backup: new or modified files and
        /// folders, plus the completed group and volume work items at each flush.
        /// </summary>
        private readonly IItemSink<IWorkItem> _backupQueue;
        /// <summary>
        /// Receives work items that only update catalog state, such as unchanged, missing or failed
        /// entries.
        /// </summary>
        private readonly IItemSink<IWorkItem> _databaseQueue;
        /// <summary>
        /// Standalone files not yet in the catalog, mapped to the state they will be saved with;
        /// SavePendingItems inserts them and then clears the buffer.
        /// </summary>
        private readonly Dictionary<IFileInfo, FileState> _pendingFileItems;
        /// <summary>
        /// Group files not yet in the catalog; the tuple holds the state and the group's catalog
        /// id, which must still be a key of _pendingGroups when the buffer is flushed.
        /// </summary>
        private readonly Dictionary<IFileInfo, Tuple<FileState, long>> _pendingGroupFile;
        /// <summary>
        /// Group work items keyed by catalog group id. ProcessFile and SavePendingItems attach file
        /// work items to them, and they reach the backup sink only on the next flush.
        /// </summary>
        private readonly Dictionary<long, GroupWorkItem> _pendingGroups;
        /// <summary>
        /// Folders not yet in the catalog with the state to queue after insertion; FileState.None
        /// means the folder is inserted with no work item.
        /// </summary>
        private readonly Dictionary<IDirectoryInfo, FileState> _pendingFolderItems;
        /// <summary>
        /// Translates a folder's filesystem-side Id into its catalog id so that children can store
        /// a catalog ParentId. It is filled by ProcessFolder for known folders and by
        /// SavePendingItems for inserted ones, and Start clears it after each top-level selection.
        /// </summary>
        private readonly Dictionary<long?, long> _parentIdMapping;
        private DirectoryEnumerator _directoryEnumerator;
        /// <summary>
        /// Extensions read from preferences at Start; ShouldForceBackup returns true for any path
        /// ending with one of them.
        /// </summary>
        private List<string> _systematicExtensions;
        /// <summary>
        /// Volume files not yet in the catalog; the tuple holds the state and the catalog volume
        /// id, a key of _pendingVolumes.
        /// </summary>
        private readonly Dictionary<IFileInfo, Tuple<FileState, long>> _pendingVolumeFile;
        /// <summary>
        /// Volume work items keyed by catalog volume id, flushed to the backup sink like
        /// _pendingGroups.
        /// </summary>
        private readonly Dictionary<long, VolumeWorkItem> _pendingVolumes;

        /// <summary>
        /// Counts only standalone files and folders, not group or volume files; this is the batch
        /// size that ProcessSelectedFolder compares with BackupConfig.MaxSequenceFiles.
        /// </summary>
        private int PendingItems
        {
            get
            {
                return _pendingFileItems.Count + _pendingFolderItems.Count;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Only meaningful once Start has created the enumerator.
        /// </summary>
        public bool FastScannedUsed { get { return _directoryEnumerator.FastScannedUsed; } }

        #endregion

        #region DependencyAttribute

        /// <summary>
        /// The container sets these properties after construction, so the constructor cannot use
        /// any of them.
        /// </summary>
        [Dependency]
        public NLog.ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ScanParametersBackup ScanParameters { get; set; }

        [Dependency]
        public ICountingService CountingService { get; set; }

        /// <summary>
        /// Passed to every filter matcher built here, both for top-level selections and for the
        /// items inside groups.
        /// </summary>
        [Dependency]
        public IEnumerable<FileGroup> FileGroups { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        [Dependency]
        public BackupConfig BackupConfig { get; set; }

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public IEnvironment Environment { get; set; }

        [Dependency]
        public IGroupBrowserManager GroupBrowser { get; set; }

        /// <summary>
        /// Used to resolve the enumerator, the preferences manager and the named disk pack list.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// When its BcdSelectionItem is set, ProcessSelectedVolume scans that folder under a GPT
        /// system volume.
        /// </summary>
        [Dependency]
        public BareMetalChecker BmrChecker { get; set; }

        [Dependency]
        public ICustomApplications CustomApplications { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the two sinks and creates the empty buffers; dependencies arrive afterwards
        /// through property injection.
        /// </summary>
        public DirectoryScanner(IItemSink<IWorkItem> backupQueue, IItemSink<IWorkItem> databaseQueue)
        {
            _backupQueue = backupQueue;
            _databaseQueue = databaseQueue;
            _pendingFileItems = new Dictionary<IFileInfo, FileState>();
            _pendingGroupFile = new Dictionary<IFileInfo, Tuple<FileState, long>>();
            _pendingGroups = new Dictionary<long, GroupWorkItem>();
            _pendingFolderItems = new Dictionary<IDirectoryInfo, FileState>();
            _parentIdMapping = new Dictionary<long?, long>();
            _pendingVolumeFile = new Dictionary<IFileInfo, Tuple<FileState, long>>();
            _pendingVolumes = new Dictionary<long, VolumeWorkItem>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the whole scan synchronously. Selection items that are not Included are skipped
        /// here; Excluded items act only through ToIgnore. The finally block runs after success,
        /// failure and cancellation, so every run ends with a flush, a summary log and the closing
        /// of the repository session.
        /// </summary>
        public void Start()
        {
            var stopwatch = Stopwatch.StartNew();
            Log.Info("Start scanning selection " +
                     (BackupParameters.SavePermissions ? "(with permissions)" : "(without permissions)"));

            // A new enumerator is resolved and initialised on each Start.
            _directoryEnumerator = Container.Resolve<DirectoryEnumerator>();
            _directoryEnumerator.Init();

            try
            {
                // Read inside the try block, so a failure here is logged and rethrown like any
                // scan error.
                _systematicExtensions = Container.Resolve<IPreferencesManager>().SystematicExtensions;

                foreach (var selectionItem in ScanParameters.Selection.Where(s => s.State == SelectionItemState.Included))
                {
                    string selectionPath = selectionItem.ItemPath;
                    // Keeps the filters whose ItemPath equals this selection's path, plus those
                    // with a null ItemPath, which apply to every selection. For example, with
                    // selection "C:\Data", a filter for "C:\Data" and a filter with a null path
                    // are kept, and a filter for "D:\Logs" is dropped.
                    var matcher = FileFilterHelper.MakeFilterMatcher(
                       ScanParameters.Filters.Where(sf => (sf.ItemPath ?? selectionPath) == selectionPath).ToList(),
                        FileGroups.ToList());

                    Log.Info("Start scanning {1} '{0}'", selectionPath, selectionItem.Type);

                    switch (selectionItem.Type)
                    {
                        // group component
                        case FileAttributeType.Group:
                            // Group selections ignore this matcher; ProcessGroupSelection builds
                            // matchers from each inner item's own filters.
                            ProcessSelectedGroup(selectionItem);
                            break;
                        // folder
                        case FileAttributeType.Directory:

                            // This exception is thrown outside ProcessSelectedFolder's own
                            // handler, so the catch below logs it and the whole scan stops.
                            if (!FileSystem.Path.IsValidPath(selectionItem.ItemPath))
                                throw new IllegalPathException();

                            ProcessSelectedFolder(selectionItem, matcher, ToIgnore);
                            break;
                        // file
                        case FileAttributeType.File:

                            if (!FileSystem.Path.IsValidPath(selectionItem.ItemPath))
                                throw new IllegalPathException();

                            ProcessSelectedFile(selectionItem, matcher, ToIgnore);
                            break;
                        // volume
                        case FileAttributeType.Volume:
                            // The matcher is passed on, but the folder scanned under a volume uses
                            // ToIgnoreVolume, which excludes nothing.
                            ProcessSelectedVolume(selectionItem, matcher);
                            break;
                        default:
                            // Any other type at top level, VirtualFile included, stops the scan.
                            throw new ArgumentOutOfRangeException();
                    }

                    // Flushing before the clear turns every buffered filesystem parent id into a
                    // catalog id, so the mapping is no longer needed for the next selection.
                    SavePendingItems();
                    _parentIdMapping.Clear();
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown without the error log; the finally block still flushes and closes the
                // session.
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "scan operation failed: {0}", e.Message);
                throw;
            }
            finally
            {
                stopwatch.Stop();
                var count = CountingService.GetCounter(FileState.ToBackup) + CountingService.GetCounter(FileState.BackupValidated);
                // The rate divides the count by elapsed minutes; for example, 1200 elements in 2
                // minutes logs 600 elements/min.
                Log.Info("Scan ended : {0} elements in {1} ({2} elements/min)", count, stopwatch.Elapsed, (long)(count / stopwatch.Elapsed.TotalMinutes));
                Log.Info("Starting final flush");
                // Writes whatever was still buffered when the loop ended or was interrupted.
                SavePendingItems();
                ItemsRepository.CloseSession();
            }
        }

        #endregion

        #region Private methods

        #region Selection

        /// <summary>
        /// Finds the disk pack that holds the volume whose name path-equals the selection. It
        /// registers the pack, its disks and the volume in the catalog and puts a VolumeWorkItem in
        /// _pendingVolumes. It then adds either the BCD folder, for a GPT system partition, or the
        /// volume itself as a file. Errors are logged and passed to VolumeInfoException, and are
        /// rethrown only when fatal.
        /// </summary>
        private void ProcessSelectedVolume(ISelectionItem selectedItem, FilterMatcher filterMatcher)
        {
            VolumeInfo volumeInfo = null;
            try
            {
                // Takes the first pack with any volume whose name path-equals the selected path;
                // volumes with a null name are skipped.
                var dpi = Container.Resolve<List<DiskPackInfo>>("BMR Disk pack info").FirstOrDefault(d => d.VolumeInfos.Any(v => v.VolumeName != null && v.VolumeName.PathEquals(selectedItem.ItemPath)));
                if (dpi == null)
                {
                    throw new InvalidOperationException("Cannot find volume disk information for volume " + selectedItem.ItemPath);
                }

                // Uses the same predicate that found the pack, so First has a match here.
                volumeInfo = dpi.VolumeInfos.First(v => v.VolumeName != null && v.VolumeName.PathEquals(selectedItem.ItemPath));

                // Add the pack in the database
                var diskpackId = ItemsRepository.GetPackId(dpi) ?? ItemsRepository.AddDiskPack(dpi);

                // Add disks in the database
                foreach (DiskInfo dif in dpi.DiskInfos)
                {
                    // Disks are matched by physical name; existing ones are updated and new ones
                    // are added under this pack's id.
                    if (ItemsRepository.DiskExists(dif.PhysicalName))
                    {
                        ItemsRepository.UpdateDisk(dif);
                    }
                    else
                    {
                        ItemsRepository.AddDisk(dif, diskpackId);
                    }
                }

                var volumeId = ItemsRepository.GetVolumeId(volumeInfo?.VolumeName);
                if (volumeId.HasValue)
                {
                    volumeInfo.Id = volumeId.Value;
                    // On the first scheduled backup a volume the catalog already knows is reset to
                    // ToBackup. The Backuped volume counter is then increased, as it is for a new
                    // volume.
                    if (BackupParameters.IsFirstScheduleBackup)
                    {
                        volumeInfo.State = FileState.ToBackup;
                        CountingService.IncrementVolumeCounter(FileState.Backuped);
                    }
                    ItemsRepository.UpdateVolume(volumeInfo);
                }
                else
                {
                    volumeInfo.State = FileState.ToBackup;
                    volumeInfo.Id = ItemsRepository.AddVolume(volumeInfo, diskpackId);
                    CountingService.IncrementVolumeCounter(FileState.Backuped);
                }

                var volWk = new VolumeWorkItem(volumeInfo.Id, volumeInfo);
                // Must be in place before any file of this volume reaches ProcessFile or
                // SavePendingItems, both of which index _pendingVolumes by this id.
                _pendingVolumes.Add(volumeInfo.Id, volWk);

                // retrieve root id
                long parentFolderId = ItemsRepository.GetFolderByPath(FileSystem.Volume.RootPath)?.Id ?? AddFolderToDB(FileSystem.Volume.RootPath, false);

                // Process system volume
                if (volumeInfo.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)
                {
                    // The system partition is counted here. With a BCD selection, its folder is
                    // scanned with this volume id, so its files attach to the volume work item and
                    // not to the standalone queues.
                    CountingService.IncrementVolumeCounter(FileState.ToBackup);
                    CountingService.AddVolumeUsedSpace(volumeInfo.UsedSpace);
                    Log.Info($"BMR GPT System volume '{volumeInfo.GetDisplayName()}' found, used space is {FormatHelper.FormatSizeToString((long)volumeInfo.UsedSpace)} ({volumeInfo.UsedSpace} bytes)");
                    if (BmrChecker.BcdSelectionItem != null)
                        ProcessSelectedFolder(BmrChecker.BcdSelectionItem, filterMatcher, ToIgnoreVolume, volumeId: volumeInfo.Id);
                }
                else if (FileSystem.Volume.IsVolume(true, selectedItem.ItemPath))
                {
                    // The volume itself is handled as a file under the volume root folder. Passing
                    // volumeId attaches it to the volume work item, with its display name as
                    // label.
                    var fileInfo = FileSystem.GetFileInfo(true, selectedItem.ItemPath);
                    fileInfo.ParentId = parentFolderId;
                    CountingService.IncrementVolumeCounter(FileState.ToBackup);
                    CountingService.AddVolumeUsedSpace(volumeInfo.UsedSpace);
                    Log.Info($"BMR volume '{volumeInfo.GetDisplayName()}' found, used space is {FormatHelper.FormatSizeToString((long)volumeInfo.UsedSpace)} ({volumeInfo.UsedSpace} bytes)");
                    fileInfo.Label = volumeInfo.GetDisplayName();
                    ProcessFile(fileInfo, volumeId: volumeInfo.Id);
                }
            }
            catch (Exception e)
            {
                Log.Warn("Volume '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                // volumeInfo is still null if the failure came before the lookup;
                // VolumeInfoException then only logs.
                if (VolumeInfoException(volumeInfo, e).Fatal)
                    throw;
            }

            // Also reached after a non-fatal error, so the volume work item and its files are sent
            // out either way.
            SavePendingItems();
        }

        /// <summary>
        /// Walks the group browser tree from the root down to the selected virtual path, one level
        /// per pass, registering each ancestor in the catalog so parent ids chain. For example,
        /// with selection "A\B\C", pass one matches "A" at the root and stores it with a null
        /// parent. It then reopens the browser under "A" and matches "A\B", and the loop stops once
        /// a group's path equals "A\B\C".
        /// </summary>
        private void ProcessSelectedGroup(ISelectionItem selectedItem)
        {
            GroupItem groupItem = null;
            // An empty path loads the root level; the finally block stops whichever handle is
            // current.
            var handle = GroupBrowser.StartLoadingGroup("");
            try
            {
                long? parentId = null;
                string virtualPath = string.Empty;

                // Start searching the right group in the browser tree
                do
                {
                    // Loads all children at once (int.MaxValue) and takes the first whose
                    // normalized path is a prefix of the selected path.
                    groupItem = GroupBrowser.GetNextGroupItems(handle, int.MaxValue).FirstOrDefault(g => selectedItem.ItemPath.NormalizePath().PathStartsWith(((GroupSystemItem)g).VirtualPath.NormalizePath()));
                    if (groupItem != null)
                    {
                        // The id found or added becomes the parent of the next level's group.
                        parentId = ItemsRepository.GetGroupIdByPath(((GroupSystemItem)groupItem).VirtualPath) ?? ItemsRepository.AddGroup(parentId, groupItem);
                        virtualPath = ((GroupSystemItem)groupItem).VirtualPath;
                        // The old handle is stopped before the matched group is opened, so only
                        // one handle is held at a time.
                        GroupBrowser.StopLoadingGroup(handle);
                        handle = GroupBrowser.StartLoadingGroup(((GroupSystemItem)groupItem).VirtualPath);
                    }
                }
                while (groupItem != null && ((GroupSystemItem)groupItem).VirtualPath != selectedItem.ItemPath);

                // Manage a partial group loading (for example list system tests)
                if (groupItem == null)
                {
                    Log.Warn($"Cannot find group with virtual path '{selectedItem.ItemPath}'");
                    // Registers the remaining segments as Partial groups below the deepest match.
                    // For example, with virtualPath "A" and selection "A\X\Y", it adds "A\X" and
                    // then "A\X\Y". With no match at all, virtualPath is empty and every segment
                    // is added.
                    var names = selectedItem.ItemPath.Substring(virtualPath.Length).TrimStart('\\').Split('\\');

                    foreach (var name in names)
                    {
                        var groupItem2 = new GroupItem(name, FileSystem.Path.Combine(virtualPath, name), SelectionItemState.Partial);
                        parentId = ItemsRepository.GetGroupIdByPath(groupItem2.VirtualPath) ?? ItemsRepository.AddGroup(parentId, groupItem2);
                        virtualPath = groupItem2.VirtualPath;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Group '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                // groupItem may be null or an ancestor, depending on how far the walk got.
                if (GroupItemException(groupItem, e).Fatal)
                    throw;
            }
            finally
            {
                GroupBrowser.StopLoadingGroup(handle);
            }

            // groupItem is the last group matched. In the partial case it is null; after a
            // non-fatal error it can be an ancestor of the selection, and then that ancestor is
            // processed.
            if (groupItem != null)
                ProcessGroup(groupItem);
        }

        /// <summary>
        /// Makes sure the selected folder has a catalog row, processes it, then processes every
        /// entry the enumerator yields through the ignore callback. Entries come without a ParentId
        /// are attached to the selected folder's catalog id; the rest keep the id from the
        /// enumerator, which is translated through _parentIdMapping later. A missing folder is
        /// marked in the catalog, and errors go to FileSystemException.
        /// </summary>
        private void ProcessSelectedFolder(ISelectionItem selectedItem, FilterMatcher filterMatcher,
            Func<IFileSystemInfo, FilterMatcher, ISelectionItem, bool> toIgnore, long? groupId = null,
            long? volumeId = null)
        {
            try
            {
                // make sure the topmost node exists
                EnsureRootExists(selectedItem.ItemPath, selectedItem.Type);
                // Read after EnsureRootExists has created the row if it was absent.
                var directoryInfoDb = ItemsRepository.GetFolderByPath(selectedItem.ItemPath);

                var directoryInfo = FileSystem.GetFolderInfo(true, selectedItem.ItemPath);
                if (directoryInfo.Exists)
                {
                    ProcessFolder(directoryInfo, groupId, volumeId);

                    // FileSystemException is passed as the enumerator's error callback.
                    foreach (var fileSystemInfo in _directoryEnumerator.EnumerateFileSystemInfo(true, selectedItem, fsi => toIgnore(fsi, filterMatcher, selectedItem), FileSystemException))
                    {
                        // Polled once per enumerated entry.
                        ProcessControl.CheckStopEvents();

                        if (!fileSystemInfo.ParentId.HasValue)
                            fileSystemInfo.ParentId = directoryInfoDb.Id;

                        if (fileSystemInfo.IsDirectory)
                        {
                            ProcessFolder((IDirectoryInfo)fileSystemInfo, groupId, volumeId);
                            CountingService.CurrentScannedDirectory = fileSystemInfo.FullName;
                        }
                        else
                        {
                            ProcessFile((IFileInfo)fileSystemInfo, groupId, volumeId);
                        }

                        // Batches are flushed only for standalone scans; for example, with
                        // MaxSequenceFiles 1000 a flush happens once 1000 new files and folders
                        // are buffered. Group and volume scans wait, because a flush also sends
                        // their pending work items to the backup sink before all files are
                        // attached.
                        if (!groupId.HasValue && !volumeId.HasValue && PendingItems >= BackupConfig.MaxSequenceFiles)
                        {
                            SavePendingItems();
                        }
                    }
                }
                else
                {
                    // The folder is known from EnsureRootExists but absent on disk, so only its
                    // catalog state is updated.
                    var state = FileState.FolderMissingInFilesystem;
                    _databaseQueue.Process(new DirectoryWorkItem(directoryInfoDb) { State = state });
                }
            }
            catch (Exception e)
            {
                Log.Warn("Folder '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                // A placeholder info carrying the exception lets FileSystemException record the
                // error against the selected path.
                var vfi = new VirtualFileInfoWrapper(selectedItem.ItemPath, true, e);
                if (FileSystemException(vfi, e).Fatal)
                    throw;
            }
        }

        /// <summary>
        /// Ensures the parent folder is in the catalog, then processes the file unless the ignore
        /// callback rejects it. A file missing on disk is marked MissingInFilesystem: a catalog
        /// record is updated through the database sink, and an unknown one is buffered so it gets a
        /// row with that state.
        /// </summary>
        private void ProcessSelectedFile(ISelectionItem selectedItem, FilterMatcher filterMatcher,
            Func<IFileSystemInfo, FilterMatcher, ISelectionItem, bool> toIgnore, long? groupId = null,
            long? volumeId  = null)
        {
            try
            {
                // For a file, EnsureRootExists returns the catalog id of the containing folder.
                var parentId = EnsureRootExists(selectedItem.ItemPath, selectedItem.Type);

                var fileSystemInfo = FileSystem.GetFileInfo(true, selectedItem.ItemPath);

                if (fileSystemInfo.Exists)
                {
                    if (!(toIgnore(fileSystemInfo, filterMatcher, selectedItem)))
                    {
                        fileSystemInfo.ParentId = parentId;
                        ProcessFile(fileSystemInfo, groupId, volumeId);
                    }
                }
                else
                {
                    Log.Warn("File '" + selectedItem.ItemPath + "' not found");
                    // Looked up by catalog parent id and file name, as ProcessFile does.
                    var fileInfoDb = ItemsRepository.GetFileByName(parentId, fileSystemInfo.FileName);
                    if (fileInfoDb != null)
                        _databaseQueue.Process(new FileWorkItem(fileInfoDb)
                        {
                            State = FileState.MissingInFilesystem,
                            GroupId = groupId,
                            VolumeId = volumeId
                        });
                    else
                    {
                        fileSystemInfo.ParentId = parentId;
                        // Buffered like a new file, but its state makes SavePendingItems send it
                        // to the database sink instead of the backup sink.
                        AddPendingFile(fileSystemInfo, FileState.MissingInFilesystem, groupId, volumeId);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("File '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                var vfi = new VirtualFileInfoWrapper(selectedItem.ItemPath, false, e);
                if (FileSystemException(vfi, e).Fatal)
                    throw;
            }
        }

        /// <summary>
        /// Builds a placeholder file already in ToBackup state and passes it to ProcessFile. When
        /// the item is a CustomApplicationItem, its File supplies name, attribute, size and date.
        /// Otherwise the size is 0, the attribute is Plain and the date is the current time.
        /// </summary>
        private void ProcessSelectedVirtualFile(ISelectionItem selectedItem, long? groupId)
        {
            try
            {
                var parentId = EnsureRootExists(selectedItem.ItemPath, selectedItem.Type);
                var customApplicationItem = selectedItem as CustomApplicationItem;

                var virtualFileInfo = new VirtualFileInfoWrapper(customApplicationItem?.ItemPath ?? selectedItem.ItemPath,false)
                {
                    FileName = customApplicationItem?.File.FileName,
                    ParentId = parentId,
                    State = FileState.ToBackup,
                    Processed = true,
                    BackupAttribute = customApplicationItem?.File.BackupAttribute ?? BackupFileAttribute.Plain,
                    Size = customApplicationItem?.File.Size ?? 0L,
                    ModificationDate = customApplicationItem?.File.ModificationDate ?? DateTime.Now
                };

                ProcessFile(virtualFileInfo, groupId);
            }
            catch (Exception e)
            {
                Log.Warn("Virtual file '{0}' cannot be processed, {1}", selectedItem.ItemPath, e.Message);
                var vfi = new VirtualFileInfoWrapper(selectedItem.ItemPath, false, e);
                if (FileSystemException(vfi, e).Fatal)
                    throw;
            }
        }


        #endregion

        public void Cancel()
        {
        }

        #endregion

        #region Internal methods

        #region Filter tools methods

        /// <summary>
        /// First checks exclusions: an Excluded selection that is a path prefix of the entry
        /// ignores it, as long as that exclusion lies under the current selection item. For
        /// example, with "D:\Data" excluded and "D:\Data\Sub" included, entry "D:\Data\Sub\x" is
        /// kept, since "D:\Data" does not start with "D:\Data\Sub". Then system files are ignored
        /// unless included or the entry is a root, likewise hidden and access-denied files. Finally
        /// the entry must pass the filter matcher.
        /// </summary>
        internal bool ToIgnore(IFileSystemInfo fsi, FilterMatcher filterMatcher, ISelectionItem selectionItem)
        {
            // break immediately if we flagged the selected container for exclusion
            if (ScanParameters.Selection.Any(e => e.State == SelectionItemState.Excluded &&
                                                  fsi.FullName.PathStartsWith(e.ItemPath) &&
                                                  (selectionItem == null || e.ItemPath.PathStartsWith(selectionItem.ItemPath))))
                return true;

            // Rule #1, ignore hidden and system files (filesystem attributes)
            return (fsi.IsSystem && !ScanParameters.IncludeSystemFiles && !fsi.IsRoot) || // filesystem attribute
                   (fsi.IsHidden && !ScanParameters.IncludeHiddenFiles) || // filesystem attribute
                   (fsi.IsAccessDenied && !ScanParameters.IncludeAccessDeniedFiles) ||
                   !filterMatcher(fsi);
        }

        /// <summary>
        /// Groups apply only their filters; attribute rules and selection exclusions do not apply.
        /// </summary>
        internal bool ToIgnoreGroup(IFileSystemInfo fsi, FilterMatcher filterMatcher, ISelectionItem selectionItem)
        {
            return !filterMatcher(fsi);
        }

        /// <summary>
        /// Folders scanned under a volume are never filtered.
        /// </summary>
        internal bool ToIgnoreVolume(IFileSystemInfo fsi, FilterMatcher filterMatcher, ISelectionItem selectionItem)
        {
            return false;
        }

        #endregion

        #region Process IFileSystemInfo methods

        /// <summary>
        /// A folder unknown to the catalog is buffered with ToBackup only when permissions are
        /// saved outside a group or volume, and with None otherwise. A known folder maps its
        /// filesystem Id to the catalog id. When modified, it goes to the backup sink under the
        /// same permission rule, else to the database sink with None. When unchanged, it keeps
        /// FailedToBackup or becomes BackupValidated with permissions saved, and None without.
        /// </summary>
        private void ProcessFolder(IDirectoryInfo fileSystemInfo, long? groupId = null, long? volumeId = null)
        {
            var directoryInfoDb = ItemsRepository.GetFolderByPath(fileSystemInfo.FullName);

            var backup = groupId.HasValue || volumeId.HasValue;
            if (directoryInfoDb == null)
            {
                AddPendingFolder(fileSystemInfo, BackupParameters.SavePermissions && !backup ? FileState.ToBackup : FileState.None);
            }
            else
            {
                // Must happen before the folder's children are processed, because ProcessFile and
                // SavePendingItems resolve their ParentId through this mapping.
                _parentIdMapping[fileSystemInfo.Id] = directoryInfoDb.Id;
                var workItem = new DirectoryWorkItem(fileSystemInfo) { ItemId = directoryInfoDb.Id };

                if (IsModified(fileSystemInfo, directoryInfoDb))
                {
                    if (BackupParameters.SavePermissions && !backup)
                    {
                        workItem.State = FileState.ToBackup;
                        _backupQueue.Process(workItem);
                    }
                    else
                    {
                        workItem.State = FileState.None;
                        _databaseQueue.Process(workItem);
                    }
                }
                else
                {
                    var state = FileState.None;

                    if (BackupParameters.SavePermissions && !backup)
                    {
                        state = directoryInfoDb.State == FileState.FailedToBackup
                                    ? FileState.FailedToBackup
                                    : FileState.BackupValidated;
                    }

                    workItem.State = state;
                    _databaseQueue.Process(workItem);
                }
            }
            CountingService.CurrentScannedDirectory = fileSystemInfo.FullName;
        }

        /// <summary>
        /// Looks up the catalog record by catalog parent id and name. An info that already carries
        /// a Hash is used as its own record and skips the lookup. A new file is buffered with
        /// ToBackup. An unchanged file gets a state and goes to the database sink, while a modified
        /// one goes to the backup sink or into its pending group or volume. Each branch updates the
        /// counters and, for groups or volumes, also links the file in the catalog.
        /// </summary>
        private void ProcessFile(IFileInfo fileSystemInfo, long? groupId = null, long? volumeId = null)
        {
            IFileInfo dbFileSystemInfo = null;

            if (fileSystemInfo.Hash == null)
            {
                var parentId = GetDatabaseParentId(fileSystemInfo.ParentId);
                // A negative translated parent id skips the lookup, so the file is handled as new.
                if (parentId >= 0)
                {
                    dbFileSystemInfo = ItemsRepository.GetFileByName(parentId, fileSystemInfo.FileName);
                }
            }
            else
            {
                dbFileSystemInfo = fileSystemInfo;
            }

            // New file: the file counters move only for standalone files, but its size is always
            // added to ToBackup.
            if (dbFileSystemInfo == null)
            {
                AddPendingFile(fileSystemInfo, FileState.ToBackup, groupId, volumeId);
                if (!groupId.HasValue && !volumeId.HasValue)
                {
                    CountingService.IncrementFileCounter(FileState.ToBackup);
                    CountingService.IncrementFileCounter(FileState.Backuped);
                }
                CountingService.AddSize(FileState.ToBackup, fileSystemInfo.Size);
                return;
            }

            var workItem = new FileWorkItem {ItemId = dbFileSystemInfo.Id, State = FileState.ToBackup, Label = fileSystemInfo.Label, GroupId = groupId, VolumeId = volumeId };
            if (!IsModified(fileSystemInfo, dbFileSystemInfo))
            {
                // FailedToBackup is kept. Otherwise the state is ToValidateBackuped on the first
                // scheduled backup and BackupValidated afterwards.
                workItem.State = dbFileSystemInfo.State == FileState.FailedToBackup
                                     ? FileState.FailedToBackup
                                     :
                                         BackupParameters.IsFirstScheduleBackup
                                              ? FileState.ToValidateBackuped
                                              : FileState.BackupValidated;
                if (groupId.HasValue)
                {
                    // The group or volume id must already be a key of the pending dictionary;
                    // ProcessGroup and ProcessSelectedVolume add it before scanning contents.
                    _pendingGroups[groupId.Value].Files.Add(workItem);
                    ItemsRepository.AddGroupFile(groupId.Value, dbFileSystemInfo.Id);
                }
                else if (volumeId.HasValue)
                {
                    _pendingVolumes[volumeId.Value].Files.Add(workItem);
                    ItemsRepository.AddVolumeFile(volumeId.Value, dbFileSystemInfo.Id);
                }

                if (BackupParameters.IsFirstScheduleBackup)
                {
                    // On the first scheduled backup even unchanged files count toward the size to
                    // back up.
                    CountingService.AddSize(FileState.ToBackup, fileSystemInfo.Size);

                    // we don't need hash file to send it to backup server, so we reset it with database file information
                    // in order to reduce memory consumption
                    fileSystemInfo.Id = dbFileSystemInfo.Id;
                    fileSystemInfo.Hash = dbFileSystemInfo.Hash;
                    workItem.FileInfo = fileSystemInfo;
                }

                // For standalone files on the first scheduled backup, ToBackup and Backuped both
                // rise by one. On later runs BackupValidated rises by one and gains the size.
                // Group and volume files only add their size to BackupValidated, on later runs.
                if (!groupId.HasValue && !volumeId.HasValue)
                {
                    if (BackupParameters.IsFirstScheduleBackup)
                    {
                        CountingService.IncrementFileCounter(FileState.ToBackup);
                        CountingService.IncrementFileCounter(FileState.Backuped);
                    }
                    else
                    {
                        CountingService.IncrementFileCounter(FileState.BackupValidated);
                        CountingService.AddSize(FileState.BackupValidated, fileSystemInfo.Size);
                    }
                }
                else if (!BackupParameters.IsFirstScheduleBackup)
                {
                    CountingService.AddSize(FileState.BackupValidated, fileSystemInfo.Size);
                }

                _databaseQueue.Process(workItem);
            }
            else
            {
                // Modified file: inside a group or volume it travels with that work item and
                // carries its catalog id; a standalone file goes straight to the backup sink.
                workItem.State = FileState.ToBackup;
                if (groupId.HasValue)
                {
                    fileSystemInfo.Id = dbFileSystemInfo.Id;
                    workItem.FileInfo = fileSystemInfo;
                    _pendingGroups[groupId.Value].Files.Add(workItem);

                    ItemsRepository.AddGroupFile(groupId.Value, dbFileSystemInfo.Id);
                }
                else if (volumeId.HasValue)
                {
                    fileSystemInfo.Id = dbFileSystemInfo.Id;
                    workItem.FileInfo = fileSystemInfo;
                    _pendingVolumes[volumeId.Value].Files.Add(workItem);

                    ItemsRepository.AddVolumeFile(volumeId.Value, dbFileSystemInfo.Id);
                }
                else
                {
                    _backupQueue.Process(workItem);
                }

                if (!groupId.HasValue && !volumeId.HasValue)
                {
                    if (BackupParameters.IsFirstScheduleBackup)
                    {
                        CountingService.IncrementFileCounter(FileState.Backuped);
                    }
                    CountingService.IncrementFileCounter(FileState.ToBackup);
                }

                // Every modified file adds its size to ToBackup, whatever it belongs to.
                CountingService.AddSize(FileState.ToBackup, fileSystemInfo.Size);
            }
        }

        /// <summary>
        /// Processes a group and, recursively, its children. It skips groups excluded by virtual
        /// path, registers or updates the group under parentId, then handles the children with this
        /// group as parent. It prepares any custom application selection, and if the group has a
        /// selection it creates the work item, checks prerequisites and scans that selection. A
        /// browser handle is held throughout and stopped in finally.
        /// </summary>
        private void ProcessGroup(GroupItem groupItem, long? parentId = null)
        {
            long? handle = null;
            try
            {
                if (groupItem == null)
                {
                    Log.Warn("Selected group not found!");
                    return;
                }

                if (ToIgnore(groupItem))
                {
                    Log.Info("Group '{0}' is excluded", groupItem.FileName);
                    return;
                }

                // Groups without a selection are not counted. A known group adds to Backuped only
                // on the first scheduled backup, a new one whenever it has a selection.
                if (groupItem.Selection?.Count > 0)
                {
                    CountingService.IncrementGroupCounter(FileState.ToBackup);
                }

                // reserve this item in the current dataset
                handle = GroupBrowser.StartLoadingGroup(groupItem.VirtualPath);

                var groupId = ItemsRepository.GetGroupIdByPath(groupItem.VirtualPath);
                if (groupId.HasValue)
                {
                    if (BackupParameters.IsFirstScheduleBackup)
                    {
                        CountingService.IncrementGroupCounter(FileState.Backuped);
                    }
                    ItemsRepository.UpdateGroup(groupId.Value, groupItem.FileName, groupItem.ComponentFullPath);
                }
                else
                {
                    groupId = ItemsRepository.AddGroup(parentId, groupItem);
                    if (groupItem.Selection?.Count > 0)
                    {
                        CountingService.IncrementGroupCounter(FileState.Backuped);
                    }
                }

                // recursively manage children
                foreach (var @group in GroupBrowser.GetNextGroupItems(handle.Value, int.MaxValue))
                {
                    // Children are processed before this group's own work item is added below.
                    // Each child's ProcessGroupSelection ends with a flush that clears
                    // _pendingGroups.
                    if (@group != null) ProcessGroup(@group, groupId);
                }

                LoadCustomApplicationSelection(groupItem, groupId);

                // if this container has some contents manage it
                if (groupItem.Selection != null && groupItem.Selection.Any())
                {
                    Log.Info("Start scanning group '{0}'", groupItem.FileName);

                    var gWk = new GroupWorkItem(groupId.Value, groupItem);
                    // Add throws if the id is already pending; the flush at the end of
                    // ProcessGroupSelection removes it again.
                    _pendingGroups.Add(groupId.Value, gWk);

                    ProcessGroupPrerequisites(gWk, groupId);
                    ProcessGroupSelection(groupItem.Selection, groupId);
                }
            }
            catch (Exception e)
            {
                // groupItem is not null here, since the null case returned before any call that
                // could fail.
                if (GroupItemException(groupItem, e).Fatal)
                    throw;
            }
            finally
            {
                if (handle != null)
                    GroupBrowser.StopLoadingGroup(handle.Value);
            }
        }

        /// <summary>
        /// For Simple and VmProcess groups, a non-null result from PrepareSelection marks the group
        /// ApplicationFailed in the catalog, provided the group has an id. Normal groups need
        /// nothing. Any other type throws, and ProcessGroup's handler records it.
        /// </summary>
        private void LoadCustomApplicationSelection(GroupItem groupItem, long? groupId)
        {
            switch (groupItem.GroupType)
            {
                case GroupApplicationType.Simple:
                case GroupApplicationType.VmProcess:
                    if (CustomApplications.PrepareSelection(groupItem as CustomGroupItem) != null && groupId.HasValue)
                    {
                            // Change the item state to indicate a failed application. Only since 7.8
                            ItemsRepository.UpdateGroupState(groupId.Value, FileState.ApplicationFailed);
                    }
                    break;
                case GroupApplicationType.Normal:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets the work item to FailedToComplete when a virtual machine group is not ready, but
        /// ProcessGroup still scans the selection afterwards. Normal groups whose virtual path
        /// starts with "Hyper-V" check the guest's VSS state, and only enabled VSS in
        /// prepare-backup status passes. A null status leaves the state unchanged. VmProcess groups
        /// use the integration tools check, and other types throw.
        /// </summary>
        private void ProcessGroupPrerequisites(GroupWorkItem gItem, long? groupId)
        {
            switch (gItem.GroupItem.GroupType)
            {
                case GroupApplicationType.Normal:
                    if (gItem.GroupItem.VirtualPath.StartsWith("Hyper-V") &&
                        gItem.GroupItem.Selection != null)
                    {
                            // The operation is done here, not in CustomApplications because the comportment changes too much
                            // Hyper-V
                            var hvStatus = Environment.GetHyperVStatus(gItem.GroupItem.FileName);
                            if (hvStatus != null)
                            {
                                Log.Info("Hyper-v status for guest " + hvStatus.MachineName + " : VSS is " +
                                         (hvStatus.VssEnabled
                                              ? "enabled with status " + hvStatus.VssStatusDescription
                                              : "disabled"));
                                if (hvStatus.VssEnabled && hvStatus.VssStatus == VssStatus.VSS_BS_HYPERV_PREPARE_BACKUP)
                                {
                                    // We can continue
                                   break;
                                }
                                // Change the item state to indicate a failed application. Only since 7.8
                                gItem.State = FileState.FailedToComplete;
                                Log.Warn("The VM " + gItem.GroupItem.FileName +
                                         " does not have the integration Tools installed");
                            }
                        }
                    break;
                case GroupApplicationType.VmProcess:
                    if (CustomApplications.CheckVMIntegrationToolsOK(gItem.GroupItem as CustomGroupItem))
                    {
                        break;
                    }
                    // Change the item state to indicate a failed application. Only since 7.8
                    gItem.State = FileState.FailedToComplete;
                    Log.Warn("The VM " + gItem.GroupItem.FileName + " does not have the integration Tools installed");
                    break;
                case GroupApplicationType.Simple:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Each item gets a matcher from its own filters, or from an empty list when it has none.
        /// Files and folders use ToIgnoreGroup. The continue statements skip the code after the
        /// switch, so only VirtualFile items reach ProcessSelectedVirtualFile, and unknown types
        /// are skipped.
        /// </summary>
        private void ProcessGroupSelection(List<ISelectionItem> selectionItems, long? groupId)
        {
            foreach (var selectedItem in selectionItems)
            {
                var matcher = selectedItem.Filters == null
                    ? FileFilterHelper.MakeFilterMatcher(new List<FileFilter>(), FileGroups.ToList())
                    : FileFilterHelper.MakeFilterMatcher(selectedItem.Filters, FileGroups.ToList());
                switch (selectedItem.Type)
                {
                    case FileAttributeType.File:
                        Log.Info(" - Processing file '{0}'", selectedItem.ItemPath);
                        ProcessSelectedFile(selectedItem, matcher, ToIgnoreGroup, groupId);
                        continue;
                    case FileAttributeType.VirtualFile:
                        break;

                    case FileAttributeType.Directory:
                        Log.Info("   - Processing folder '{0}'", selectedItem.ItemPath);
                        if (selectedItem.Filters != null)
                        {
                            foreach (FileFilter filter in selectedItem.Filters)
                            {
                                Log.Info("  - Filter : {0}", filter.ToString());
                            }
                        }

                        ProcessSelectedFolder(selectedItem, matcher, ToIgnoreGroup, groupId);
                        continue;
                    default:
                        continue;
                }

                Log.Info(" - Processing virtual file '{0}'", selectedItem.ItemPath);
                ProcessSelectedVirtualFile(selectedItem, groupId);
            }

            // This flush sends the group work item with all its attached files to the backup sink
            // and empties _pendingGroups.
            SavePendingItems();
        }

        #endregion

        /// <summary>
        /// Returns true when the path appears in a VSS component's file list, compared with the OS
        /// path comparer, or ends with a systematic extension. For example, with ".abc" configured,
        /// "C:\x\y.abc" is forced. The first matching component is also marked selected as a side
        /// effect.
        /// </summary>
        private bool ShouldForceBackup(string fullName)
        {
            if (ScanParameters.VssComponents == null)
            {
                return false;
            }

            var comp = ScanParameters.VssComponents.FirstOrDefault(c => c.Files.Contains(fullName, StringExtensions.OsPathStringComparer));
            if (comp != null)
            {
                comp.IsSelected = true;
                Log.Info("Vss component '{0} {1}' is selected (file {2} in selection)", comp.LogicalPath, comp.ComponentName, fullName);
            }

            bool? forceDueToSystematicExt = _systematicExtensions?.Any(ext => fullName.PathEndsWith(ext));

            return comp != null || forceDueToSystematicExt == true;
        }

        /// <summary>
        /// True only when permissions are saved and the catalog's BackupDate is earlier than the
        /// path's change time.
        /// </summary>
        private bool IsPermissionModified(IFileSystemInfo databaseInfo)
        {
            return BackupParameters.SavePermissions &&
                databaseInfo.BackupDate < FileSystem.Path.GetChangeTime(true,databaseInfo.FullName);
        }

        #region Database methods

        /// <summary>
        /// A group id takes precedence over a volume id. Adding the same info key twice before a
        /// flush throws, as Dictionary.Add does.
        /// </summary>
        private void AddPendingFile(IFileInfo fileInfo, FileState fileState, long? groupId = null, long? volumeId = null)
        {
            if (groupId.HasValue)
                _pendingGroupFile.Add(fileInfo, new Tuple<FileState, long>(fileState, groupId.Value));
            else if (volumeId.HasValue)
                _pendingVolumeFile.Add(fileInfo, new Tuple<FileState, long>(fileState, volumeId.Value));
            else
                _pendingFileItems.Add(fileInfo, fileState);
        }

        private void AddPendingFolder(IDirectoryInfo directoryInfo, FileState state)
        {
            _pendingFolderItems.Add(directoryInfo, state);
        }

        /// <summary>
        /// Inserts the buffered folders in one transaction first, so their catalog ids reach
        /// _parentIdMapping before the files resolve their parents. All buffered files then go in a
        /// second transaction. Work items are only collected until both commits, then sent to the
        /// database sink and after that to the backup sink. Group and volume work items come last,
        /// once their files are attached, and the buffers are cleared only when nothing threw.
        /// </summary>
        private void SavePendingItems()
        {
            var backupItems = new List<IWorkItem>();
            var dBitems = new List<IWorkItem>();

            try
            {
                if (_pendingFolderItems.Any())
                {
                    using (var transaction = ItemsRepository.CreateDbTransaction())
                    {
                        foreach (var pendingFolderItem in _pendingFolderItems)
                        {
                            if (!pendingFolderItem.Key.ParentId.HasValue)
                            {
                                throw new InvalidOperationException("Scanning error, no parent folder for '" + pendingFolderItem.Key.FullName + "'");
                            }

                            // For example, a folder whose parent Id 3 maps to catalog id 120 gets
                            // ParentId 120. A parent inserted earlier in this loop resolves
                            // through the mapping added at the end of its iteration.
                            pendingFolderItem.Key.ParentId = GetDatabaseParentId(pendingFolderItem.Key.ParentId.Value);
                            if (pendingFolderItem.Key.ParentId < 0)
                            {
                                throw new InvalidOperationException("Cannot add folder '" + pendingFolderItem.Key.FullName + "' in database, parent not found");
                            }

                            long? databaseDirectoryInfoId;
                            try
                            {
                                // If the insert fails but the path already exists in the catalog,
                                // that row's id is reused; otherwise the error is logged and
                                // rethrown.
                                databaseDirectoryInfoId = ItemsRepository.AddFolder(pendingFolderItem.Key, transaction.Transaction);
                            }
                            catch (Exception e)
                            {
                                databaseDirectoryInfoId = ItemsRepository.GetFolderByPath(pendingFolderItem.Key.FullName)?.Id;
                                if (databaseDirectoryInfoId == null)
                                {
                                    Log.Error(e, $"AddDirectory failed for duplicate directory: '{pendingFolderItem.Key.FullName}' - ParentId: {pendingFolderItem.Key.ParentId}");
                                    throw;
                                }
                            }

                            // State None means the folder is inserted and no work item is queued.
                            if (pendingFolderItem.Value != FileState.None)
                            {
                                var workItem = new DirectoryWorkItem(pendingFolderItem.Key)
                                                   {
                                                       ItemId = databaseDirectoryInfoId.Value,
                                                       State = pendingFolderItem.Value
                                                   };
                                if (pendingFolderItem.Value == FileState.ToBackup)
                                {
                                    backupItems.Add(workItem);
                                }
                                else
                                {
                                    dBitems.Add(workItem);
                                }
                            }

                            // Later folders and files under this folder translate their ParentId
                            // through this entry.
                            _parentIdMapping[pendingFolderItem.Key.Id] = databaseDirectoryInfoId.Value;
                        }

                        transaction.Commit();
                    }
                }

                if (_pendingFileItems.Any() || _pendingGroupFile.Any() || _pendingVolumeFile.Any())
                {
                    using (var transaction = ItemsRepository.CreateDbTransaction())
                    {
                        foreach (var keyValué in _pendingFileItems)
                        {
                            var fileInfo = keyValué.Key;
                            var fileState = keyValué.Value;

                            // Returns null for a duplicate the catalog already holds, so such a
                            // file is skipped.
                            var workItem = CreateFileWorkItem(fileInfo, fileState, null, null, transaction);

                            if (workItem != null)
                            {
                                    if (workItem.State == FileState.ToBackup)
                                {
                                    backupItems.Add(workItem);
                                }
                                else
                                {
                                    dBitems.Add(workItem);
                                }
                            }
                        }

                        foreach (var keyValué in _pendingGroupFile)
                        {
                            var fileInfo = keyValué.Key;
                            var fileState = keyValué.Value.Item1;
                            var groupId = keyValué.Value.Item2;

                            var workItem = CreateFileWorkItem(fileInfo, fileState, groupId, null, transaction);
                            if (workItem != null)
                            {
                                // The catalog link is written in the same transaction as the file
                                // row.
                                ItemsRepository.AddGroupFile(groupId, workItem.ItemId, transaction.Transaction);
                                _pendingGroups[groupId].Files.Add(workItem);
                                // ToBackup group files travel only inside the group work item;
                                // files in other states also update the catalog through the
                                // database sink.
                                if (workItem.State != FileState.ToBackup)
                                              dBitems.Add(workItem);
                            }
                        }

                        foreach (var keyValué in _pendingVolumeFile)
                        {
                            var fileInfo = keyValué.Key;
                            var fileState = keyValué.Value.Item1;
                            var volumeId = keyValué.Value.Item2;

                            var workItem = CreateFileWorkItem(fileInfo, fileState, null, volumeId, transaction);
                            if (workItem != null)
                            {
                                ItemsRepository.AddVolumeFile(volumeId, workItem.ItemId, transaction.Transaction);
                                _pendingVolumes[volumeId].Files.Add(workItem);

                                // Same rule as for group files: ToBackup volume files travel only
                                // inside the volume work item.
                                if (workItem.State != FileState.ToBackup)
                                            dBitems.Add(workItem);
                            }
                        }

                        transaction.Commit();
                    }
                }

                // Every pending group and volume goes to the backup sink, even one with no new
                // files.
                foreach (var item in _pendingGroups)
                {
                    backupItems.Add(item.Value);
                }

                foreach (var item in _pendingVolumes)
                {
                    backupItems.Add(item.Value);
                }
            }
            catch (Exception e)
            {
                // The error is logged and rethrown before the buffers are cleared, so they are
                // kept for the next flush, such as the final one in Start.
                Log.Error(e, "Error dans DirectoryScanner");
                throw;
            }

            // Catalog-only updates are sent before the backup work.
            foreach (var item in dBitems)
            {
                _databaseQueue.Process(item);
            }

            foreach (var item in backupItems)
            {
                _backupQueue.Process(item);
            }

            _pendingFolderItems.Clear();
            _pendingFileItems.Clear();
            _pendingGroupFile.Clear();
            _pendingGroups.Clear();

            _pendingVolumeFile.Clear();
            _pendingVolumes.Clear();
        }

        /// <summary>
        /// Translates the parent id, inserts the file and wraps it in a work item with the given
        /// state, group and volume. A translated parent of -1 is accepted and any other negative
        /// value throws. For example, -1 passes and -2 stops the flush. If the insert fails but the
        /// path already has a catalog row, the error is logged and null returned; otherwise it is
        /// rethrown.
        /// </summary>
        private FileWorkItem CreateFileWorkItem(IFileInfo fileInfo, FileState fileState, long? groupId,
            long? volumeId, IRepositoryTransaction transaction)
        {
            if (!fileInfo.ParentId.HasValue)
            {
                throw new InvalidOperationException("Scanning error, no parent folder for '" + fileInfo.FullName + "'");
            }

            fileInfo.ParentId = GetDatabaseParentId(fileInfo.ParentId.Value);
            if (fileInfo.ParentId < 0 && fileInfo.ParentId != -1)
            {
                throw new InvalidOperationException("Cannot add file '" + fileInfo.FullName + "' in database, parent not found");
            }

            try
            {
                long databaseFileInfoId = ItemsRepository.AddFile(fileInfo, transaction.Transaction);

                return new FileWorkItem(fileInfo)
                {
                    ItemId = databaseFileInfoId,
                    State = fileState,
                    Label = fileInfo.Label,
                    GroupId = groupId,
                    VolumeId = volumeId
                };
            }
            catch (Exception e)
            {
                if (ItemsRepository.GetFileByPath(fileInfo.FullName)?.Id == null)
                {
                    throw;
                }
                Log.Error(e, $"AddFile failed for duplicate file: '{fileInfo.FullName}' - ParentId: {fileInfo.ParentId}");
            }

            return null;
        }
        #endregion

        #region Scan exception methods

        /// <summary>
        /// An id with no mapping is returned unchanged and treated as a catalog id, such as one set
        /// from EnsureRootExists. For example, with mapping {5 to 42}, 5 gives 42 and 42 gives 42;
        /// a null id throws.
        /// </summary>
        private long GetDatabaseParentId(long? filesystemParentId)
        {
            if (filesystemParentId == null)
            {
                throw new ArgumentNullException("filesystemParentId");
            }
            if (! _parentIdMapping.ContainsKey(filesystemParentId))
            {
                return filesystemParentId.Value;
            }
            return _parentIdMapping[filesystemParentId];
        }

        /// <summary>
        /// Records a scan error on a file or folder and returns its definition; the caller rethrows
        /// only when it is fatal. Unless a group or volume is still pending, pending items are
        /// saved first so the entry's parent is in the catalog.
        /// </summary>
        private ExceptionDefinition FileSystemException(IFileSystemInfo fileSystemInfo, Exception ex)
        {
            if (!_pendingGroups.Any() && !_pendingVolumes.Any())
                SavePendingItems();

            var exceptionEntry = ExceptionDefinition.Create(ex, true);

            // With ignoreException true, a path that cannot be parsed still yields a parent id
            // through the string fallback in EnsureRootExists.
            long parentId = EnsureRootExists(fileSystemInfo.FullName,
                fileSystemInfo.IsDirectory ? FileAttributeType.Directory : FileAttributeType.File, true);

            if (fileSystemInfo.IsDirectory)
            {
                Log.Error(ex, "Scanning error on directory {0}", fileSystemInfo.FullName);
                var dirInfoDb = ItemsRepository.GetFolderByPath(fileSystemInfo.FullName);
                // A folder error is written to the catalog only when the folder is known and
                // permissions are not saved.
                if (dirInfoDb != null && !BackupParameters.SavePermissions)
                    _databaseQueue.Process(new DirectoryWorkItem(dirInfoDb)
                    {
                        State = exceptionEntry.FileState,
                        ErrorCode = exceptionEntry.ErrorCode,
                        ErrorMessage = exceptionEntry.Message
                    });
            }
            else
            {
                Log.Error(ex, "Scanning error on file {0}", fileSystemInfo.FullName);
                var fileInfoDb = ItemsRepository.GetFileByName(parentId, fileSystemInfo.FileName);
                // Every failing file counts toward ToBackup; only a new one also counts as
                // Backuped.
                CountingService.IncrementFileCounter(FileState.ToBackup);

                // the file is a new one, let's add it into the pending queue
                if (fileInfoDb == null)
                {
                    fileSystemInfo.ParentId = parentId;
                    // Buffered as a standalone file in the error state, even during a group or
                    // volume scan.
                    AddPendingFile((IFileInfo)fileSystemInfo, exceptionEntry.FileState);
                    CountingService.IncrementFileCounter(FileState.Backuped);
                }
                // it is an existing one, let's square the databases state
                else
                {
                    // The group and volume ids are read back from the catalog, so the error update
                    // keeps the file's links.
                    ItemsRepository.GetFileById(fileInfoDb.Id, out var groupId, out var volumeId);
                    _databaseQueue.Process(new FileWorkItem(fileInfoDb)
                    {
                        State = exceptionEntry.FileState,
                        ErrorCode = exceptionEntry.ErrorCode,
                        ErrorMessage = exceptionEntry.Message,
                        GroupId = groupId,
                        VolumeId = volumeId
                    });
                }
            }
            return exceptionEntry;
        }

        /// <summary>
        /// Flushes first, then records the error on the group's catalog row if one exists. A null
        /// group is looked up with a null path and only logged.
        /// </summary>
        private ExceptionDefinition GroupItemException(IGroupItem groupItem, Exception ex)
        {
            SavePendingItems();
            var exceptionEntry = ExceptionDefinition.Create(ex, true);

            var groupItemDb = ItemsRepository.GetGroupIdByPath(groupItem?.VirtualPath);

            Log.Error(ex, "Error on processing group " + groupItem?.FileName + " (virtual path '" +
                          groupItem?.VirtualPath + "')");

            if (groupItem != null && groupItemDb != null)
            {
                _databaseQueue.Process(new GroupWorkItem(groupItemDb.Value, groupItem)
                {
                    State = exceptionEntry.FileState,
                    ErrorCode = exceptionEntry.ErrorCode,
                    ErrorMessage = exceptionEntry.Message
                });
            }
            return exceptionEntry;
        }

        /// <summary>
        /// Same pattern as GroupItemException, keyed by volume name; a null volume is only logged.
        /// </summary>
        private ExceptionDefinition VolumeInfoException(IVolumeInfo volumeInfo, Exception ex)
        {
            SavePendingItems();
            var exceptionEntry = ExceptionDefinition.Create(ex, true);

            var volumeInfoDb = ItemsRepository.GetVolumeId(volumeInfo?.VolumeName);

            Log.Error(ex, "Error on processing volume " + volumeInfo?.FriendlyName + " (volume name '" +
                          volumeInfo?.VolumeName + "')");

            if (volumeInfo != null && volumeInfoDb != null)
            {
                _databaseQueue.Process(new VolumeWorkItem(volumeInfoDb.Value, volumeInfo) { State = exceptionEntry.FileState,
                    ErrorCode = exceptionEntry.ErrorCode,
                    ErrorMessage = exceptionEntry.Message
                });
            }
            return exceptionEntry;
        }

        /// <summary>
        /// Returns the catalog id of the folder itself for a Directory, or of the containing folder
        /// otherwise, inserting the row if it is absent. When the directory name cannot be computed
        /// and ignoreException is set, the path is cut at its last separator and normalized. For
        /// example, "C:\Data\report.txt" gives "C:\Data".
        /// </summary>
        private long EnsureRootExists(string path, FileAttributeType type, bool ignoreException = false)
        {
            string rootFolder = string.Empty;

            try
            {
                rootFolder = (type == FileAttributeType.Directory) ? path : FileSystem.Path.GetDirectoryName(path);
            }
            catch (Exception)
            {
                if (!ignoreException)
                {
                    throw;
                }
                rootFolder = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar)).NormalizePath();
            }

            // Only this folder is looked up, not its ancestors; AddFolderToDB inserts it on its
            // own.
            var dirInfo = ItemsRepository.GetFolderByPath(rootFolder);

            if (dirInfo == null)
            {
                return AddFolderToDB(rootFolder, ignoreException);
            }

            return dirInfo.Id;
        }

        /// <summary>
        /// Reads the folder from the filesystem and inserts it in its own committed transaction,
        /// returning the new catalog id. With ignoreException set, a read failure stores a
        /// placeholder info carrying the exception.
        /// </summary>
        private long AddFolderToDB(string rootFolder, bool ignoreException)
        {
            using (var transaction = ItemsRepository.CreateDbTransaction())
            {
                IDirectoryInfo dirInfo;
                try
                {
                    dirInfo = FileSystem.GetFolderInfo(true, rootFolder);
                }
                catch (Exception e)
                {
                    if (!ignoreException)
                    {
                        throw;
                    }
                    dirInfo = new VirtualFileInfoWrapper(rootFolder, true, e);
                }

                var id = ItemsRepository.Add(dirInfo, transaction.Transaction);
                transaction.Commit();
                return id;
            }
        }

        #endregion

        #region Selection Item functions

        /// <summary>
        /// Unlike the file overload, this requires exact path equality with an Excluded selection.
        /// Descendants of an excluded group are not reached anyway, because ProcessGroup returns
        /// before recursing.
        /// </summary>
        private bool ToIgnore(GroupItem groupItem)
        {
            return ScanParameters.Selection.Where(s => s.State == SelectionItemState.Excluded)
                .Any(e => groupItem.VirtualPath.PathEquals(e.ItemPath));
        }

        #endregion

        #endregion
    }

    #endregion
}
