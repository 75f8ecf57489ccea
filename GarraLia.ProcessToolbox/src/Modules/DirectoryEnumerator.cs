/*
 * Produces the file-system entries to back up for one selection item; EnumerateFileSystemInfo
 * delegates the whole walk to IFileSystem through RegularScan. Init must run first: it resolves
 * the USN selection manager and scan parameters from the container and creates USN scanners only
 * when no systematic extensions are configured. FastScan replays change-journal entries instead:
 * deleted or renamed-away items are recorded as processed by catalogue id, changed files are
 * yielded together with their ancestor folders, renamed folders are walked again with a regular
 * scan, and the catalogue files that remain are yielded as unmodified. The helpers share the
 * processed-id lists and a path-to-id map for parent folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public class DirectoryEnumerator
    {
        /// <summary>
        /// Catalogue ids of folders and files already accounted for during a fast scan;
        /// GetFilesNotModified skips them so they are neither yielded twice nor yielded after a
        /// deletion. Contains on a list is a linear search, and duplicates can be added.
        /// </summary>
        private readonly List<long> _processedFolders = new List<long>();
        private readonly List<long> _processedFiles = new List<long>();
        private IUsnSelectionManager _usnSelectionManager;
        private ScanParametersBackup _scanParameters;
        /// <summary>
        /// Maps each folder path registered by GetDirectoryInfo to its id; GetParentId reads it to
        /// fill in ParentId on later entries.
        /// </summary>
        private Dictionary<string, long> _parentIdMapping;
        private bool _fastScannedUsed;

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        public void Init()
        {
            _usnSelectionManager = Container.Resolve<IUsnSelectionManager>();
            _scanParameters = Container.Resolve<ScanParametersBackup>();
            // Fast scan scanners are created only when SystematicExtensions is null or empty;
            // otherwise only a warning is logged and no scanners exist.
            bool useFastScan = Container.Resolve<IPreferencesManager>().SystematicExtensions.IsNullOrEmpty();

            if (useFastScan)
                _usnSelectionManager.CreateScanners(_scanParameters.Selection, BackupParameters.ScheduleInfo.TaskId);
            else
                Log.Warn("Fast scan is disabled when systematic extensions are in use");
        }

        public IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, ISelectionItem selectionItem, Func<IFileSystemInfo, bool> toIgnore, FileSystemInfoExceptionHandler exceptionHandler)
        {
            // Only the selection item's ItemPath is used; toIgnore and exceptionHandler are passed
            // on unchanged.
            return RegularScan(useVss, selectionItem.ItemPath, toIgnore, exceptionHandler);
        }

        public bool FastScannedUsed { get { return _fastScannedUsed; } }

        private IEnumerable<IFileSystemInfo> RegularScan(bool useVss, string path, Func<IFileSystemInfo, bool> toIgnore, FileSystemInfoExceptionHandler exceptionHandler)
        {
            Log.Info("Use regular scan on '{0}'", path);
            return FileSystem.EnumerateFileSystemInfo(useVss, path, toIgnore, exceptionHandler);
        }

        private IEnumerable<IFileSystemInfo> FastScan(IUsnScanner usnScanner, bool useVss, ISelectionItem selectionItem, Func<IFileSystemInfo, bool> toIgnore, FileSystemInfoExceptionHandler exceptionHandler)
        {
            // FastScan is an iterator, so this flag turns true only once a caller starts
            // enumerating the result, not when the method is called.
            _fastScannedUsed = true;
            Log.Info("Use fast scan on '{0}'", selectionItem.ItemPath);
            var newFolders = new List<UsnChange>();
            // The map and both processed lists are reset per call, so state from a previous
            // selection item does not carry over.
            _parentIdMapping = new Dictionary<string, long>();

            _processedFolders.Clear();
            _processedFiles.Clear();

            foreach (UsnChange info in usnScanner.EnumChange())
            {
                IFileInfo fileInfo = null;
                if (info.IsDirectory)
                    ProcessDirectoryChange(selectionItem, info, newFolders);
                else
                    fileInfo = ProcessFileChange(useVss, selectionItem, toIgnore, info, exceptionHandler);

                if (fileInfo != null)
                {
                    // The yielded file is also marked processed, so the final unmodified pass does
                    // not yield its catalogue entry a second time.
                    AddProcessedFile(fileInfo.FullName);
                    foreach (var fsInfo in EnumWithParents(useVss, fileInfo, selectionItem, exceptionHandler))
                        yield return fsInfo;
                }
            }

            // The journal does not list the contents of a renamed folder, so each one is walked in
            // full with a regular scan under its new path.
            var newFolderPaths = newFolders.Select(n => n.Path);
            foreach (var newItem in newFolderPaths)
            {
                Log.Info("Regular scan for sub folder '{0}'", newItem);
                IFileSystemInfo fileSystemInfo;
                try
                {
                    fileSystemInfo = GetFileSystemInfo(useVss, true, newItem);
                }
                catch (Exception ex)
                {
                    // A folder that cannot be read is reported to the handler as a directory
                    // wrapper and then skipped, together with its contents.
                    var fsInfo = new VirtualFileInfoWrapper(newItem, true, ex);
                    exceptionHandler(fsInfo, ex);
                    continue;
                }

                foreach (var fsInfo in EnumWithParents(useVss, fileSystemInfo, selectionItem, exceptionHandler))
                    yield return fsInfo;

                foreach (IFileSystemInfo fileSystemInfo2 in RegularScan(useVss, newItem, toIgnore, exceptionHandler))
                {
                    // Entries without a parent id get one from the map when their parent folder
                    // was registered earlier; otherwise ParentId stays null.
                    if (!fileSystemInfo2.ParentId.HasValue)
                        fileSystemInfo2.ParentId = GetParentId(fileSystemInfo2.FullName);
                    yield return fileSystemInfo2;
                }
            }

            Log.Info("Scanning unmodified items");
            // Starts from the catalogue folder of the selection root; if the catalogue has no such
            // folder, nothing is yielded.
            foreach (IFileInfo fileInfo in GetFilesNotModified(ItemsRepository.GetFolderByPath(selectionItem.ItemPath)))
            {
                if (!toIgnore(fileInfo))
                    yield return fileInfo;
            }
        }

        private void ProcessDirectoryChange(ISelectionItem selectionItem, UsnChange info, List<UsnChange> newFolders)
        {
            // When a folder is renamed away from a path inside the selection, or deleted there, it
            // is marked processed so its catalogue contents are not yielded as unmodified. A
            // rename to a path inside the selection is queued for a regular scan. Other folder
            // change types are ignored.
            if (info.ChangeType == ChangeJournalEvent.Rename)
            {
                if (info.OldName.StartsWith(selectionItem.ItemPath))
                    AddProcessedFolder(info.OldName);
            }
            if (info.Path.StartsWith(selectionItem.ItemPath))
            {
                switch (info.ChangeType)
                {
                    case ChangeJournalEvent.Delete:
                        AddProcessedFolder(info.Path);
                        break;
                    case ChangeJournalEvent.Rename:
                        newFolders.Add(info);
                        break;
                }
            }
        }

        private IFileInfo ProcessFileChange(bool useVss, ISelectionItem selectionItem, Func<IFileSystemInfo, bool> toIgnore, UsnChange info, FileSystemInfoExceptionHandler exceptionHandler)
        {
            // Returns file info only for a change that is not a deletion, lies under the selection
            // and passes toIgnore. Ignored and deleted files are marked processed so the
            // unmodified pass also leaves them out. A read failure goes to the handler and the
            // method returns null.
            if (info.ChangeType == ChangeJournalEvent.Rename)
            {
                if (info.OldName != null && info.OldName.PathStartsWith(selectionItem.ItemPath))
                    AddProcessedFile(info.OldName);
            }

            if (info.Path != null && info.Path.PathStartsWith(selectionItem.ItemPath))
            {
                if (info.ChangeType == ChangeJournalEvent.Delete)
                {
                    AddProcessedFile(info.Path);
                }
                else
                {
                    try
                    {
                        var fileInfo = GetFileSystemInfo(useVss, info.IsDirectory, info.Path) as IFileInfo;
                        if (!toIgnore(fileInfo))
                            return fileInfo;
                        else
                            AddProcessedFile(info.Path);
                    }
                    catch (Exception ex)
                    {
                        var fsInfo = new VirtualFileInfoWrapper(info.Path, false, ex);
                        exceptionHandler(fsInfo, ex);
                    }
                }
            }
            return null;
        }

        private void AddProcessedFile(string path)
        {
            // Only paths already in the catalogue are recorded; a path with no catalogue entry
            // adds nothing.
            var item = ItemsRepository.GetFileByPath(path);
            if (item != null)
                _processedFiles.Add(item.Id);
        }

        private void AddProcessedFolder(string path)
        {
            var item = ItemsRepository.GetFolderByPath(path);
            if (item != null)
                _processedFolders.Add(item.Id);
        }

        private IEnumerable<IFileSystemInfo> EnumWithParents(bool useVss, IFileSystemInfo fileInfo, ISelectionItem selectionItem, FileSystemInfoExceptionHandler exceptionHandler)
        {
            if (fileInfo != null)
            {
                // Check if it has existing parent
                foreach (string parent in FileSystem.Path.GetAncestors(fileInfo.FullName))
                {
                    // Does not go behind the parent
                    if (parent.Length <= selectionItem.ItemPath.Length)
                        continue;

                    // Each ancestor is yielded only once per scan, because GetDirectoryInfo adds
                    // it to the map.
                    if (!_parentIdMapping.Any(s => s.Key.PathEquals(parent)))
                    {
                        IFileSystemInfo fsInfo;
                        try
                        {
                            fsInfo = GetDirectoryInfo(useVss, parent);
                        }
                        catch (Exception ex)
                        {
                            var fsInfo2 = new VirtualFileInfoWrapper(parent, true, ex);
                            exceptionHandler(fsInfo2, ex);
                            // A failure on any ancestor ends this item's enumeration: the
                            // remaining ancestors and the item itself are not yielded.
                            yield break;
                        }
                        yield return fsInfo;
                    }
                }

                // The parent id is looked up after the ancestors are registered, so a parent
                // folder inside the selection already has its id in the map.
                fileInfo.ParentId = GetParentId(fileInfo.FullName);

                // Directories go through GetDirectoryInfo so they are registered in the map and
                // reuse their catalogue entry when one exists.
                if (fileInfo.IsDirectory)
                {
                    IFileSystemInfo fsInfo;
                    try
                    {
                        fsInfo = GetDirectoryInfo(useVss, fileInfo.FullName);
                    }
                    catch (Exception ex)
                    {
                        var fsInfo2 = new VirtualFileInfoWrapper(fileInfo.FullName, false, ex);
                        exceptionHandler(fsInfo2, ex);
                        yield break;
                    }
                    yield return fsInfo;
                }
                else
                {
                    yield return fileInfo;
                }
            }
        }

        private IEnumerable<IFileInfo> GetFilesNotModified(IDirectoryInfo di)
        {
            // di is a catalogue folder (or null when the path is not in the catalogue); its
            // children are read from the catalogue.
            if (di != null)
            {
                foreach (IDirectoryInfo subDi in ItemsRepository.GetRestorableFoldersByParentId(di.Id))
                {
                    // Subfolders marked processed are skipped with their whole subtree, because
                    // the recursion does not enter them.
                    if (!_processedFolders.Contains(subDi.Id))
                        foreach (IFileInfo sourceItem in GetFilesNotModified(subDi))
                            yield return sourceItem;
                }
                foreach (IFileInfo fi in ItemsRepository.GetUnprocessedFilesByParentId(di.Id))
                {
                    if (!_processedFiles.Contains(fi.Id))
                        yield return fi;
                }
            }
        }

        private long? GetParentId(string path)
        {
            // The parent path is compared with PathEquals against every key. When nothing matches,
            // FirstOrDefault returns a default pair whose key is null, hence the null check.
            var parent = _parentIdMapping.FirstOrDefault(p => p.Key.PathEquals(path.GetParentDirectory()));
            if (parent.Key == null)
                return null;

            return parent.Value;
        }

        private IFileSystemInfo GetDirectoryInfo(bool useVss, string path)
        {
            // A catalogue folder is preferred; otherwise the folder is read from the file system
            // and gets a temporary id.
            IDirectoryInfo res = ItemsRepository.GetFolderByPath(path) ?? (IDirectoryInfo)GetFileSystemInfo(useVss, true, path);

            res.ParentId = GetParentId(path);

            // ContainsKey uses the dictionary's default string comparison, so the id first
            // recorded under an exact path is kept.
            if (!_parentIdMapping.ContainsKey(path))
                _parentIdMapping.Add(path, res.Id);

            return res;
        }

        private IFileSystemInfo GetFileSystemInfo(bool useVss, bool isDirectory, string path)
        {
            IFileSystemInfo info;
            // Folder paths are normalized before the lookup and file paths are passed as they are;
            // in both cases the returned info gets a fresh temporary id from GetNextTempId.
            if (isDirectory)
            {
                info = FileSystem.GetFolderInfo(useVss, path.NormalizePath());
                info.Id = FileSystem.GetNextTempId();
            }
            else
            {
                info = FileSystem.GetFileInfo(useVss, path);
                info.Id = FileSystem.GetNextTempId();
            }
            return info;            
        }
    }
}
