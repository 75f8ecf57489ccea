/*
 * Browses the restorable contents of a snapshot, one path at a time, through a client items
 * repository. Initialise resolves the path to a folder, a group or both, then opens lazy
 * enumerators for child groups, group files, subfolders and folder files. The Get methods drain
 * those enumerators in timed batches, so repeated calls page through the same listing until a call
 * returns an empty list. Each item takes its selection state from the shared SelectionManager, and
 * a predicate flags items as filtered rather than dropping them. Initialise must run before any
 * other member.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Business
{
    /// <summary>
    /// Class is designed to provide navigation facility for user to browse the drives he wishes to search.
    /// </summary>
    public class SnapshotBrowser : IVolumeBrowser, IDisposable, IGroupBrowser
    {
        /// <summary>
        /// These enumerators persist between calls, so each Get method resumes where its previous
        /// batch stopped. A null enumerator means that kind of child is not listed for the current
        /// path.
        /// </summary>
        private IEnumerator<IGroupInfo> _groupEnumerator;
        private IEnumerator<IDirectoryInfo> _dirEnumerator;
        private IEnumerator<IFileInfo> _fileEnumerator;
        private IEnumerator<IFileInfo> _groupFileEnumerator;
        private SelectionManager _selectionManager;

        private IClientItemsRepository _repository;

        private Predicate<IFilterable> _predicate;
        private bool _initialised;

        #region IVolumeBrowser Members

        public void Initialise(string path, SelectionManager selectionManager, IClientItemsRepository repository, Predicate<IFilterable> predicate = null)
        {
            _repository = repository;
            _selectionManager = selectionManager;
            _predicate = predicate;

            // Clearing these first matters because SetPathEnumerators returns early for an unknown
            // path. The enumerators then stay null, and every Get method returns an empty list
            // instead of leftovers from the previous path.
            _fileEnumerator = null;
            _groupFileEnumerator = null;
            _dirEnumerator = null;
            _groupEnumerator = null;

            SetPathEnumerators(path);
            // Set even when the path resolved to nothing, so later calls succeed and return empty
            // results.
            _initialised = true;
        }

        private void SetPathEnumerators(string path)
        {
            // For an empty path both ids stay null, and those nulls are passed to the repository
            // queries.
            long? folderId = null;
            long? parentGroupId = null;
            if (!String.IsNullOrEmpty(path))
            {
                IDirectoryInfo rootDir = _repository.GetFolderByPath(path);
                parentGroupId = _repository.GetGroupIdByPath(path);
                // A path that is neither a folder nor a group leaves every enumerator null.
                if (rootDir == null && !parentGroupId.HasValue)
                {
                    return;
                }
                folderId = rootDir == null ? (long?)null : rootDir.Id;
            }

            // Groups and group files are enumerated for every resolved path, with a null parent id
            // whenever the path is not a group.
            _groupEnumerator = _repository.GetRestorableGroupsByParentId(parentGroupId).GetEnumerator();
            _groupFileEnumerator = _repository.GetRestorableFilesForGroupId(parentGroupId).GetEnumerator();
            // Subfolders are listed for a resolved folder or for the empty path, but folder files
            // only when there is a concrete folder id. A path that is only a group therefore gets
            // neither.
            if (folderId.HasValue || String.IsNullOrEmpty(path))
            {
                _dirEnumerator = _repository.GetRestorableFoldersByParentId(folderId).GetEnumerator();
            }
            if (folderId.HasValue)
            {
                _fileEnumerator = _repository.GetRestorableFilesByParentId(folderId.Value).GetEnumerator();
            }
        }

        /// <summary>
        /// Returns a list of items on a directory
        /// </summary>
        /// <returns> List of items</returns>
        public List<FileSystemItem> GetChildItems(Int32 timeout)
        {
            if (!_initialised)
                throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly");

            var tempList = new List<FileSystemItem>();

            Stopwatch clock = Stopwatch.StartNew();
            // The batch keeps reading while nothing has been collected, while timeout is 0 (no
            // limit), or while time remains, so a call returns at least one item unless the
            // enumerators are exhausted. Directories come first and the file loop shares the same
            // clock and list. With timeout 200, if directories use up the time, no files are read
            // this call; they follow once the directory enumerator is drained.
            while (_dirEnumerator != null && (tempList.Count == 0 || timeout == 0 || clock.ElapsedMilliseconds < timeout) && _dirEnumerator.MoveNext())
            {
                var item = GetFileSystemItem(_dirEnumerator.Current, _predicate);
                // Null means a directory with an extended-length path prefix, which is skipped.
                if (item != null)
                    tempList.Add(item);
            }
            while (_fileEnumerator != null && (tempList.Count == 0 || timeout == 0 || clock.ElapsedMilliseconds < timeout) && _fileEnumerator.MoveNext())
            {
                var item = GetFileSystemItem(_fileEnumerator.Current, _predicate);
                if (item != null)
                    tempList.Add(item);
            }

            return tempList;
        }

        public void Dispose()
        {
            // Disposes the repository passed to Initialise.
            _repository?.Dispose();
        }

        /// <summary>
        /// Returns a list of group items in the current path
        /// </summary>
        /// <returns>List of items</returns>
        public List<GroupItem> GetGroupItems(Int32 timeout)
        {
            if (!_initialised)
                throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly");

            var tempList = new List<GroupItem>();

            Stopwatch clock = Stopwatch.StartNew();
            // Uses the same batching rule as GetChildItems: continue until one item is found, the
            // timeout passes, or the groups run out.
            while (_groupEnumerator != null && (tempList.Count == 0 || timeout == 0 || clock.ElapsedMilliseconds < timeout) && _groupEnumerator.MoveNext())
            {
                var group = _groupEnumerator.Current;
                if (group != null)
                {
                    GroupItem item = group.ToGroupItem();
                    item.SelectionState = _selectionManager.GetState(group.VirtualPath, FileAttributeType.Group);
                    tempList.Add(item);
                }
            }

            return tempList;
        }

        public List<FileItem> GetGroupFileItems(Int32 timeout)
        {
            if (!_initialised)
                throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly");

            var tempList = new List<FileItem>();

            Stopwatch clock = Stopwatch.StartNew();
            while (_groupFileEnumerator != null && (tempList.Count == 0 || timeout == 0 || clock.ElapsedMilliseconds < timeout) && _groupFileEnumerator.MoveNext())
            {
                if (_groupFileEnumerator.Current != null)
                {
                    // Group files are built from the full name, with no selection state and no
                    // predicate check, unlike folder files.
                    FileItem item = new FileItem(_groupFileEnumerator.Current.FullName, FileAttributes.Normal, _groupFileEnumerator.Current.ModificationDate.Ticks, _groupFileEnumerator.Current.Size);
                    tempList.Add(item);
                }
            }

            return tempList;
        }

        /// <summary>
        /// Looks up a single path directly in the repository, independent of the enumerators, and
        /// applies the predicate given here rather than the one from Initialise. Unknown paths and
        /// unhandled types give Nonexistent. A directory with an extended-length prefix also gives
        /// Nonexistent, because GetFileSystemItem returns null for it.
        /// </summary>
        public FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null)
        {
            if (!_initialised)
                throw new InvalidOperationException("RemotingSnapshotBrowser : Has not been intialised correctly");

            switch (type)
            {
                case FileAttributeType.Group:
                    if (_repository.GetRestorableGroupIdByPath(path).HasValue)
                        return FileSystemState.Normal;
                    break;
                case FileAttributeType.AnyDirectory:
                    IDirectoryInfo dir = _repository.GetFolderByPath(path);
                    FileSystemItem dirItem = dir != null ? GetFileSystemItem(dir, predicate) : null;
                    if (dirItem != null)
                        return dirItem.FileSystemState;
                    break;
                case FileAttributeType.File:
                    IFileInfo file = _repository.GetRestorableFileByPath(path);
                    if (file != null)
                        return GetFileSystemItem(file, predicate).FileSystemState;
                    break;
            }

            return FileSystemState.Nonexistent;
        }

        private FileItem GetFileSystemItem(IFileInfo file, Predicate<IFilterable> predicate = null)
        {
            // The item is named by the bare file name, while the selection lookup below uses the
            // full path.
            FileItem item = new FileItem(file.FileName, FileAttributes.Normal, file.ModificationDate.Ticks, file.Size);
            item.SelectionState = _selectionManager.GetState(file.FullName, FileAttributeType.File);

            // A rejected item stays in the listing with the Filtered flag added to its state.
            if (predicate != null && !predicate(item))
                item.FileSystemState |= FileSystemState.Filtered;

            return item;
        }

        private FileSystemItem GetFileSystemItem(IDirectoryInfo dir, Predicate<IFilterable> predicate = null)
        {
            // Extended-length prefixed paths produce no item, and callers treat the null as skip
            // or Nonexistent.
            if (dir.FullName.StartsWith(@"\\?\"))
                return null;

            FileSystemItem item = new DirectoryItem(dir.FullName, FileAttributes.Directory, dir.ModificationDate.Ticks);
            // The selection lookup uses the normalized path, while the item itself keeps the raw
            // full name.
            item.SelectionState = _selectionManager.GetState(dir.FullName.NormalizePath(), FileAttributeType.AnyDirectory);

            if (predicate != null && !predicate(item))
                item.FileSystemState |= FileSystemState.Filtered;
            return item;
        }

        #endregion IVolumeBrowser Members
    }
}
