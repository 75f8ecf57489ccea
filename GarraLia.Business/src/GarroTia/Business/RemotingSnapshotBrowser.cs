/*
 * Pages through restorable backup content held in a client items repository: folders and files
 * under a path, plus groups and the files of a group, each from its own enumerator. Initialise
 * resets all four enumerators and resolves the path to a folder id and a group id, and the paging
 * methods then advance those cursors across calls. Every public query except Dispose throws
 * InvalidOperationException until Initialise has run. Items get their selection state from the
 * SelectionManager, and folder and file items are flagged when the predicate rejects them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.Business
{
    /// <summary>
    /// Browser class for client backups (directories, granular files)
    /// </summary>
    public class RemotingSnapshotBrowser : IVolumeBrowser, IDisposable, IGroupBrowser
    {
        /// <summary>
        /// Cursors kept between calls; a null cursor means that category has nothing to list for
        /// the current path.
        /// </summary>
        private IEnumerator<GroupItem> _groupEnumerator;
        private IEnumerator<IDirectoryInfo> _dirEnumerator;
        private IEnumerator<IFileInfo> _fileEnumerator;
        private IEnumerator<IFileInfo> _groupFileEnumerator;

        private SelectionManager _selectionManager;
        private IClientItemsRepository _repository;
        private Predicate<IFilterable> _predicate;
        /// <summary>
        /// Set by Initialise and never cleared, not even by Dispose.
        /// </summary>
        private bool _initialised;

        public void Initialise(string path, SelectionManager selectionManager, IClientItemsRepository repository, Predicate<IFilterable> predicate = null)
        {
            _repository = repository;
            _selectionManager = selectionManager;
            _predicate = predicate;
            // Clearing first matters on re-initialisation: if the new path does not resolve, all
            // cursors stay null instead of continuing the previous path's listing.
            _fileEnumerator = null;
            _groupFileEnumerator = null;
            _dirEnumerator = null;
            _groupEnumerator = null;
            SetPathEnumerators(path);
            _initialised = true;
        }

        private void SetPathEnumerators(string path)
        {
            long? parentId = null;
            long? groupId = null;
            // Path cases: an empty path leaves both ids null, giving root folders and no plain
            // files; a folder path gives its subfolders and files; a path known only as a group
            // gives that group's contents but no folder listing; an unknown path returns here with
            // all cursors null.
            if (!string.IsNullOrEmpty(path))
            {
                IDirectoryInfo folder = _repository.GetFolderByPath(path);
                groupId = _repository.GetGroupIdByPath(path);
                if (folder == null && groupId == null)
                {
                    return;
                }
                parentId = folder?.Id;
            }

            // Groups and group files are queried for whatever groupId resolved, including null
            // when the path is empty or resolves only to a folder.
            _groupEnumerator = _repository.GetRestorableGroupsByParentId(groupId).GetEnumerator();
            _groupFileEnumerator = _repository.GetRestorableFilesForGroupId(groupId).GetEnumerator();
            if (parentId != null || string.IsNullOrEmpty(path))
            {
                _dirEnumerator = _repository.GetRestorableFoldersByParentId(parentId).GetEnumerator();
            }
            if (parentId != null)
            {
                // The cast cannot fail because parentId was just checked for null.
                _fileEnumerator = _repository.GetRestorableFilesByParentId((long)parentId).GetEnumerator();
            }
        }

        public List<FileSystemItem> GetChildItems(int timeout)
        {
            if (!_initialised) { throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly"); }
            var ret = new List<FileSystemItem>();
            var sw = Stopwatch.StartNew();
            // Both loops guarantee at least one item past the timeout. The file loop
            // stops at the deadline, so a later call may return only files, and paging ends only
            // when a call returns an empty list.
            while (_dirEnumerator != null && (ret.Count == 0 || timeout == 0 || sw.ElapsedMilliseconds < timeout) && _dirEnumerator.MoveNext())
            {
                FileSystemItem dir = GetFileSystemItem(_dirEnumerator.Current, _predicate);
                if (dir != null)
                {
                    ret.Add(dir);
                }
            }
            while (_fileEnumerator != null && (ret.Count == 0 || timeout == 0 || sw.ElapsedMilliseconds < timeout) && _fileEnumerator.MoveNext())
            {
                FileItem file = GetFileSystemItem(_fileEnumerator.Current, _predicate);
                if (file != null) { ret.Add(file); }
            }
            return ret;
        }

        /// <summary>
        /// Reports whether a folder or any folder beneath it holds restorable items. It first asks
        /// about parentId itself, then fetches the child folder ids level by level, asks about them
        /// in batches of 900, and recurses into each child until one answers true.
        /// </summary>
        private bool HasRestorableItems(long parentId)
        {
            if (_repository.HasRestorableItems(parentId))
            {
                return true;
            }
            // Declared as null before assignment so the lambda can call itself recursively.
            Func<long, bool> isRestorableFunc = null;
            isRestorableFunc = id =>
                                   {
                                       long[] parentIds = _repository.GetRestorableFolderIdsByParentId(id).ToArray();
                                       // oracle syntax "in" clause limit is 1000, so separate our search
                                       for (var i = 0; i < parentIds.Length; i += 900)
                                       {
                                           // E.g. 2000 child ids are checked as batches of 900,
                                           // 900 and 200, which makes three queries.
                                           var ids = parentIds.Skip(i).Take(900);
                                           if (_repository.HasRestorableItems(ids))
                                           {
                                               return true;
                                           }
                                       }
                                       // Each child was already checked in a batch, so the
                                       // recursion only needs to look at its descendants; Any
                                       // stops at the first true.
                                       return parentIds.Any(isRestorableFunc);
                                   };
            return isRestorableFunc(parentId);
        }

        public void Dispose()
        {
            // Disposes the repository passed to Initialise; before Initialise the field is null
            // and nothing happens.
            _repository?.Dispose();
        }

        public List<GroupItem> GetGroupItems(int timeout)
        {
            if (!_initialised) { throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly"); }
            var ret = new List<GroupItem>();
            var sw = Stopwatch.StartNew();
            // Unlike GetChildItems, this loop stops at the deadline even when nothing has been
            // collected; timeout 0 means no limit.
            while (_groupEnumerator != null
                   && (timeout == 0 || sw.ElapsedMilliseconds < timeout)
                   && _groupEnumerator.MoveNext())
            {
                var groupItem = _groupEnumerator.Current;
                // The selection state is written onto the repository's GroupItem object itself
                // before it is returned.
                groupItem.SelectionState = _selectionManager.GetState(groupItem.VirtualPath, FileAttributeType.Group | FileAttributeType.OffsetSeconds);
                ret.Add(groupItem);
            }
            return ret;
        }

        public List<FileItem> GetGroupFileItems(int timeout)
        {
            if (!_initialised) { throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly"); }
            var ret = new List<FileItem>();
            var sw = Stopwatch.StartNew();
            while (_groupFileEnumerator != null
                   && (timeout == 0 || sw.ElapsedMilliseconds < timeout)
                   && _groupFileEnumerator.MoveNext())
            {
                // Group files keep their full path and default attributes, with no selection state
                // or filter flag, unlike folder files built below, which carry only the file name.
                var f = new FileItem(_groupFileEnumerator.Current.FullName, default(FileAttributes), _groupFileEnumerator.Current.ModificationDate.Ticks, _groupFileEnumerator.Current.Size);
                ret.Add(f);
            }
            return ret;
        }

        public FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null)
        {
            if (!_initialised) { throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly"); }
            // Matches the exact flag combination; any other combination, or a path the repository
            // does not know, reports NotAvailable.
            switch (type)
            {
                case FileAttributeType.Group | FileAttributeType.OffsetSeconds:
                    if (_repository.GetRestorableGroupIdByPath(path) != null)
                    {
                        // A restorable group reports Default whatever the predicate.
                        return FileSystemState.Default;
                    }
                    break;
                case FileAttributeType.File | FileAttributeType.Database | FileAttributeType.Directory:
                    {
                        IDirectoryInfo folder = _repository.GetFolderByPath(path);
                        // Reuses the item builder so the returned state includes any
                        // ExcludedFromFilter flag set by the predicate.
                        FileSystemItem folderItem = folder != null ? GetFileSystemItem(folder, predicate) : null;
                        if (folderItem != null)
                        {
                            return folderItem.FileSystemState;
                        }
                    }
                    break;

                case FileAttributeType.File | FileAttributeType.Database | FileAttributeType.BaremFile:
                    {
                        IFileInfo file = _repository.GetRestorableFileByPath(path);
                        if (file != null) { return GetFileSystemItem(file, predicate).FileSystemState; }
                    }
                    break;
            }
            return FileSystemState.NotAvailable;
        }

        private FileItem GetFileSystemItem(IFileInfo file, Predicate<IFilterable> predicate = null)
        {
            var f = new FileItem(file.FileName, default(FileAttributes), file.ModificationDate.Ticks, file.Size);
            // Selection is looked up by full path, while the item itself stores only the file
            // name.
            f.SelectionState = _selectionManager.GetState(file.FullName, FileAttributeType.File | FileAttributeType.Database | FileAttributeType.BaremFile);
            // The predicate runs on the built FileItem, not on the repository entry.
            if (predicate != null && !predicate(f))
            {
                f.FileSystemState |= FileSystemState.ExcludedFromFilter;
            }
            return f;
        }

        private FileSystemItem GetFileSystemItem(IDirectoryInfo dir, Predicate<IFilterable> predicate = null)
        {
            // Directories with a \\?\ device-style prefix are left out of the listing.
            // GetChildItems drops the null, and GetState reports such a folder as NotAvailable.
            if (dir.FullName.StartsWith("\\\\?\\")) { return null; } // skip these
            var item = new DirectoryItem(dir.FullName, FileAttributes.Directory, dir.ModificationDate.Ticks);
            // Directory paths are normalized before the selection lookup, while file paths are
            // passed as they are.
            item.SelectionState = _selectionManager.GetState(dir.FullName.NormalizePath(), FileAttributeType.File | FileAttributeType.Database | FileAttributeType.Directory);
            if (predicate != null && !predicate(item))
            {
                item.FileSystemState |= FileSystemState.ExcludedFromFilter;
            }
            return item;
        }
    }
}
