/*
 * Lists a volume's contents in batches. Initialize picks either the volume roots (for an empty
 * path) or the children of a path on the virtual disk, and keeps a lazy enumerator over them.
 * GetChildItems then drains that enumerator under a shared lock until its time budget runs out.
 * Each raw entry becomes a FileItem or DirectoryItem with attributes, a selection state from
 * SelectionManager and file system state flags. Initialize must run before GetChildItems returns
 * anything, and each later GetChildItems call resumes where the previous one stopped.
 */
using Unity;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace GarraLia.Business
{
    public class BmrBrowser : IVolumeBrowser
    {
        /// <summary>
        /// Static, so every BmrBrowser instance shares this one lock and enumeration is serialized
        /// across instances.
        /// </summary>
        private static object _sync = new object();

        #region Properties

        [Dependency]
        public IUnityContainer Container { set; get; }

        [Dependency]
        public SelectionManager SelectionManager { set; get; }

        [Dependency]
        public IFileSystem FileSystem { set; get; }

        [Dependency]
        public IVirtualDisk VirtualDisk { set; get; }

        #endregion Properties

        private IClientItemsRepository _clientItemsRepository;
        private string _path;
        private IEnumerator<IFileSystemInfo> _childEnumerator;
        private Predicate<IFilterable> _predicate;

        #region Dispose implementation

        public void Dispose()
        {
        }

        #endregion Dispose implementation

        #region GetChildItems methods

        /// <summary>
        /// Timeout is in milliseconds and 0 means no limit. The loop keeps going until it has at
        /// least one item, even past the budget. With timeout 100 and 3 items after 150 ms, it
        /// stops and returns those 3. MoveNext is checked last, so no entry is consumed and lost
        /// when the time check ends the loop.
        /// </summary>
        public List<FileSystemItem> GetChildItems(int timeout)
        {
            var childs = new List<FileSystemItem>();

            var stopWatch = Stopwatch.StartNew();

            // to avoid concurrency issues with GetFromPath and EnumerateChildren
            lock (_sync)
            {
                while (_childEnumerator != null && (childs.Count == 0 || timeout == 0 || stopWatch.ElapsedMilliseconds < timeout) && _childEnumerator.MoveNext())
                {
                    FileSystemItem item = GetFileSystemItem(_childEnumerator.Current, _predicate);
                    if (item != null)
                    {
                        childs.Add(item);
                    }
                }
            }

            return childs;
        }

        #endregion GetChildItems methods

        #region GetState methods

        public FileSystemState GetState(string path,
                                        FileAttributeType type,
                                        Predicate<IFilterable> predicate = null)
        {
            // Ignores all its arguments and returns Default.
            return FileSystemState.Default;
        }

        #endregion GetState methods

        public void Initialize(string path, IClientItemsRepository clientItemsRepository, Predicate<IFilterable> predicate, long? granularGroupId)
        {
            _path = path;
            _clientItemsRepository = clientItemsRepository;
            _predicate = predicate;

            // Both sequences are lazy, so the virtual disk is only queried on the first MoveNext,
            // which happens inside the lock in GetChildItems.
            _childEnumerator = string.IsNullOrEmpty(path) ? GetRoots(granularGroupId).GetEnumerator() : GetNtfsFiles(path).GetEnumerator();
        }

        #region Private methods

        private IEnumerable<IFileSystemInfo> GetNtfsFiles(string path)
        {
            // When no explorer is found for the path, the sequence is simply empty.
            var explorer = VirtualDisk.GetFromPath(path, Container, _clientItemsRepository);
            if (explorer != null)
            {
                // files first, then directories
                foreach (var fsi in explorer.EnumerateChildren(path).OrderBy(i => i.IsDirectory))
                {
                    // OrderBy on the bool puts false (files) before true (directories) and is
                    // stable, so each group keeps its listed order; it reads the whole listing
                    // before the first yield.
                    yield return fsi;
                }
            }
        }

        private IEnumerable<IDirectoryInfo> GetRoots(long? granularGroupId)
        {
            return VirtualDisk.LoadVolumeRoots(Container, _clientItemsRepository, granularGroupId);
        }

        private FileSystemItem GetFileSystemItem(IFileSystemInfo fsi, Predicate<IFilterable> predicate = null)
        {
            FileSystemItem item;

            // For example, a hidden system file ends up with Normal | Hidden | System.
            FileAttributes attributes = fsi.IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
            if (fsi.IsHidden)
            {
                attributes |= FileAttributes.Hidden;
            }
            if (fsi.IsSystem)
            {
                attributes |= FileAttributes.System;
            }
            if (fsi.IsReparsePoint)
            {
                attributes |= FileAttributes.ReparsePoint;
            }

            if (fsi.IsDirectory)
            {
                item = new DirectoryItem(fsi.FullName, attributes, fsi.ModificationDate.Ticks);
                // Directory paths are normalized before the selection lookup, while file paths are
                // passed as they are.
                item.SelectionState = SelectionManager.GetState(fsi.FullName.NormalizePath(), FileAttributeType.Volume | FileAttributeType.Directory);
                // system root => force it to be FSS as all logical volumes 
                if (string.IsNullOrEmpty(_path))
                {
                    // An empty _path means Initialize listed the volume roots.
                    item.FileSystemState |= FileSystemState.Fss;
                }
            }
            else
            {
                // Every non-directory entry is assumed to implement IFileInfo, since the cast has
                // no check.
                item = new FileItem(fsi.FileName, attributes, fsi.ModificationDate.Ticks, ((IFileInfo)fsi).Size);
                item.SelectionState = SelectionManager.GetState(fsi.FullName, FileAttributeType.File | FileAttributeType.Deep);
            }

            // reparse point: we can not navigate into it
            if (fsi.IsReparsePoint)
            {
                // This overrides whatever selection state was computed above.
                item.FileSystemState |= FileSystemState.Fss;
                item.SelectionState = SelectionItemState.Excluded;
            }

            // A rejected entry is flagged as Filtered but is still returned.
            if (predicate != null && !predicate(fsi))
            {
                item.FileSystemState |= FileSystemState.Filtered;
            }
            return item;
        }
        #endregion
    }
}
