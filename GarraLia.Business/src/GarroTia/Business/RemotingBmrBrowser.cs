/*
 * Lists the contents of volumes found in virtual disk images in time-limited pages. Initialize
 * chooses the source: the children of a path opened through VirtualDiskExplorer, or the volume
 * roots of a granular group when the path is empty. GetChildItems then advances that stored
 * enumerator across calls, turning each entry into a file or directory item with selection state
 * from SelectionManager and a filter flag from the predicate. Before Initialize the enumerator is
 * null and every page is empty.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.IOSystem.DiscUtils;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Business
{
    public class RemotingBmrBrowser : IVolumeBrowser, IDisposable
    {
        /// <summary>
        /// Static, so paging by all instances is serialized, including the deferred directory read
        /// that runs inside MoveNext.
        /// </summary>
        private static object _sync = new object();

        private IClientItemsRepository _clientItemsRepository;
        private string _path;
        /// <summary>
        /// Cursor kept between GetChildItems calls; each call resumes where the previous one
        /// stopped.
        /// </summary>
        private IEnumerator<IFileSystemInfo> _childEnumerator;
        private Predicate<IFilterable> _predicate;

        [Dependency]
        public IUnityContainer Container { get; set; }
        [Dependency]
        public SelectionManager SelectionManager { get; set; }
        [Dependency]
        public IFileSystem FileSystem { get; set; }

        public void Dispose()
        {
        }

        public List<FileSystemItem> GetChildItems(int timeout)
        {
            var ret = new List<FileSystemItem>();
            var sw = Stopwatch.StartNew();
            lock (_sync)
            {
                // Keeps reading while nothing has been collected, while timeout is 0 (no limit),
                // or until the deadline; e.g. with timeout 200 and 300 ms spent after 5 items the
                // call returns those 5, but a call that has found nothing yet goes on past 200 ms.
                // An empty list therefore means the enumerator is exhausted.
                while (_childEnumerator != null && (ret.Count == 0 || timeout == 0 || sw.ElapsedMilliseconds < timeout) && _childEnumerator.MoveNext())
                {
                    var item = GetFileSystemItem(_childEnumerator.Current, _predicate);
                    if (item != null)
                    {
                        ret.Add(item);
                    }
                }
            }
            return ret;
        }

        public FileSystemState GetState(string path, FileAttributeType type, Predicate<IFilterable> predicate = null)
        {
            // No per-path lookup is done: any path and type report Default.
            return FileSystemState.Default;
        }

        public void Initialize(string path, IClientItemsRepository clientItemsRepository, Predicate<IFilterable> predicate, long? granularGroupId)
        {
            _path = path;
            _clientItemsRepository = clientItemsRepository;
            _predicate = predicate;
            // An empty or null path selects the roots of the granular group; any other path lists
            // that path's children.
            _childEnumerator = !string.IsNullOrEmpty(path) ? GetNtfsFiles(path).GetEnumerator() : GetRoots(granularGroupId).GetEnumerator();
        }

        private IEnumerable<IFileSystemInfo> GetNtfsFiles(string path)
        {
            var explorer = VirtualDiskExplorer.GetFromPath(path, Container, _clientItemsRepository);
            // A path that no explorer can serve yields nothing, giving empty pages instead of an
            // error.
            if (explorer != null)
            {
                // OrderBy on the bool puts false first, so files come before directories; it also
                // reads all children before yielding the first one.
                foreach (var info in explorer.EnumerateChildren(path).OrderBy(i => i.IsDirectory))
                {
                    yield return info;
                }
            }
        }

        private IEnumerable<IDirectoryInfo> GetRoots(long? granularGroupId)
        {
            return VirtualDiskExplorer.LoadVolumeRoots(Container, _clientItemsRepository, granularGroupId);
        }

        private FileSystemItem GetFileSystemItem(IFileSystemInfo fsi, Predicate<IFilterable> predicate = null)
        {
            var state = fsi.IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
            if (fsi.IsHidden)
            {
                state |= FileAttributes.Hidden;
            }
            if (fsi.IsSystem)
            {
                state |= FileAttributes.System;
            }

            FileSystemItem fileSystemItem;
            if (fsi.IsDirectory)
            {
                fileSystemItem = new DirectoryItem(fsi.FullName, state, fsi.ModificationDate.Ticks);
                fileSystemItem.SelectionState = SelectionManager.GetState(fsi.FullName.NormalizePath(), FileAttributeType.File | FileAttributeType.Database | FileAttributeType.Directory);
                // At the root level every directory is flagged as having child directories without
                // checking.
                if (string.IsNullOrEmpty(_path))
                {
                    fileSystemItem.FileSystemState |= FileSystemState.ContainsChildDirectory;
                }
            }
            else
            {
                // Files keep only their file name while directories keep the full path; the cast
                // requires that non-directory entries implement IFileInfo.
                fileSystemItem = new FileItem(fsi.FileName, state, fsi.ModificationDate.Ticks, ((IFileInfo)fsi).Size);
                fileSystemItem.SelectionState = SelectionManager.GetState(fsi.FullName, FileAttributeType.File | FileAttributeType.Database | FileAttributeType.BaremFile);
            }
            // The predicate is run against the source entry; a rejected entry is still returned,
            // only flagged ExcludedFromFilter.
            if (predicate != null && !predicate(fsi))
            {
                fileSystemItem.FileSystemState |= FileSystemState.ExcludedFromFilter;
            }
            return fileSystemItem;
        }
    }
}
