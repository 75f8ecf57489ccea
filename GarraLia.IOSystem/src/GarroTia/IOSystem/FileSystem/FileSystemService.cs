/*
 * Walks directory trees, builds file and folder wrappers and queries disk space. The constructor
 * resolves the shadow-copy helper from the Unity container and builds the File, Directory, Path
 * and Volume members around it. EnumerateFileSystemInfo runs a depth-first walk with an explicit
 * stack. It uses GetFileSystemInfo to look up each entry and GetEnumerator to list each directory.
 * Lookups run under ImpersonationProxy with the regular and shadow-copy roots from GetRoots.
 * Failures become virtual wrappers passed to the caller's handler, and the walk goes on. Negative
 * temporary ids from one shared counter link each yielded entry to its parent directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Alphaleonis.Win32.Filesystem;
using GarroTia.IOSystem.FileSystem;
using GarroTia.IOSystem.Impersonation;
using GarroTia.IOSystem.ShadowCopy;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Core;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using FileSystemInfo = Alphaleonis.Win32.Filesystem.FileSystemInfo;
using FileAttributes = Alphaleonis.Win32.Filesystem.FileAttributes;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.SystemIO;
using Microsoft.Practices.Unity;

namespace GarroTia.IOSystem.FileSystem
{
    public class FileSystemService : IFileSystem
    {
        /// <summary>
        /// Starts at -1 and is only decremented, so the first id handed out is -2, then -3 and so
        /// on; Interlocked.Decrement gives concurrent callers distinct ids.
        /// </summary>
        private long _nextTempId = -1;
        private readonly IUnityContainer _container;

        /// <summary>
        /// Same walk with a predicate that ignores nothing.
        /// </summary>
        public IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, string path, FileSystemInfoExceptionHandler exceptionHandler)
        {
            return EnumerateFileSystemInfo(useVss, path, f => false, exceptionHandler);
        }
        /// <summary>
        /// A lazy iterator. The root itself is never yielded. Each other directory is yielded when
        /// it is popped, before its own files, so a parent always comes out before the entries that
        /// point to it.
        /// </summary>
        public IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, string path, Func<IFileSystemInfo, bool> toIgnore, FileSystemInfoExceptionHandler exceptionHandler)
        {
            // The long form of the root is kept so that later pops can be compared with it to
            // recognise the root.
            var longRoot = Path.GetLongPath(useVss, path);
            // Each item is (long directory path, parent id for that directory's wrapper). Last in,
            // first out means depth-first, with subdirectories visited in the reverse of listing
            // order.
            var stack = new Stack<Tuple<string, long?>>();
            stack.Push(Tuple.Create(longRoot, (long?)null));
            string pathRoot, vssRoot;
            GetRoots(useVss, path, out pathRoot, out vssRoot);
            while (stack.Count > 0)
            {
                var dir = stack.Pop();
                try
                {
                    // Mapping failures are reported and the directory is skipped, so one
                    // unreachable share does not end the walk.
                    ImpersonationProxy.EnsureDriveMapped(AlphaFsPath.GetRegularPath(dir.Item1, vssRoot, pathRoot));
                }
                catch (Exception e)
                {
                    if (exceptionHandler != null)
                    {
                        var ifsi = new VirtualFileInfoWrapper(AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot), true, e);
                        exceptionHandler(ifsi, e);
                    }

                    continue;
                }
                // Null here means the failure was already reported, so the directory is dropped
                // after its id is taken.
                var di = GetFileSystemInfo(true, dir.Item1, exceptionHandler, pathRoot, vssRoot);
                var currentWrapper = new DirectoryInfoWrapper(di, pathRoot, vssRoot)
                {
                    Id = GetNextTempId(),
                    ParentId = dir.Item2
                };
                if (di == null) continue;

                // Entries directly under the root get a null parent id because the root is not
                // yielded. Example: root C:\data holds folder A, which gets id -3 and holds f.txt;
                // A's ParentId is null and f.txt's is -3.
                var currentParentId = (dir.Item1 == longRoot) ? (long?)null : currentWrapper.Id;

                DirectoryEnumerationExceptionHandler directoryHanler = null;
                if (exceptionHandler != null)
                {
                    // Only built when a handler exists. It reports listing failures with this
                    // directory's parent id and clears the local wrapper.
                    directoryHanler = (p, f, e) => ExceptionHandler(p, f, e, exceptionHandler, pathRoot, vssRoot, ref currentWrapper, currentParentId);
                }


                // An ignored directory is dropped with its whole subtree, because its children are
                // never pushed.
                if (toIgnore(currentWrapper)) continue;
                if (!di.Exists) continue;

                if (dir.Item1 != longRoot)
                {
                    if (currentWrapper != null)
                        yield return currentWrapper;
                }

                IEnumerator<FileSystemEntryInfo> enumerator;

                // GetEnumerator has already moved to the first entry, so the loop reads Current
                // before calling MoveNext.
                var hasMore = GetEnumerator(di.FullName, directoryHanler, out enumerator);
                while (hasMore)
                {
                    var fse = enumerator.Current;
                    var fsi = GetFileSystemInfo(fse.IsDirectory, fse.FullPath, exceptionHandler, pathRoot, vssRoot);
                    if (fsi != null)
                    {
                        if (fsi is DirectoryInfo)
                        {
                            // Reparse points such as junctions and symbolic links are neither
                            // pushed nor yielded, so linked trees are not followed.
                            if (!(fsi.Attributes).HasFlag(FileAttributes.ReparsePoint))
                            {
                                stack.Push(Tuple.Create(fsi.FullName.EnsureEndsWith(System.IO.Path.DirectorySeparatorChar), currentParentId));
                            }
                        }
                        else if (fsi.Exists)
                        {
                            // Files get no temporary id of their own, only the id of the directory
                            // that lists them.
                            var info = new FileInfoWrapper(fsi, pathRoot, vssRoot)
                            {
                                ParentId = currentParentId
                            };
                            // The predicate sees the wrapper, so it can test the regular path
                            // rather than the long or snapshot one.
                            if (!toIgnore(info))
                                yield return info;
                        }
                    }
                    hasMore = enumerator.MoveNext();
                }
            }
        }

        /// <summary>
        /// Returns null after any failure or an invalid size, whether or not a handler is given;
        /// the handler is only told when it exists.
        /// </summary>
        private FileSystemInfo GetFileSystemInfo(bool isDirectory, string path, FileSystemInfoExceptionHandler exceptionHandler, string pathRoot, string vssRoot)
        {
            try
            {
                var fsi = ImpersonationProxy.Execute(() =>
                {
                    if (!isDirectory)
                    {
                        return (FileSystemInfo)new FileInfo(path);
                    }
                    return new DirectoryInfo(path);
                }, path, vssRoot, pathRoot);

                // An existing entry with a negative size is treated as unreadable and is reported
                // instead of being returned.
                if (fsi.Exists && fsi.SystemInfo.FileSize < 0 && exceptionHandler != null)
                {
                    var exception = new InvalidFileException("Invalid file size");
                    var ifsi = new VirtualFileInfoWrapper(AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot), isDirectory, exception);
                    exceptionHandler(ifsi, exception);
                    return null;
                }

                return fsi;
            }
            catch (Exception e)
            {
                if (exceptionHandler != null)
                {
                    var ifsi = new VirtualFileInfoWrapper(AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot), isDirectory, e);
                    exceptionHandler(ifsi, e);
                }
                return null;
            }
        }

        /// <summary>
        /// Called by AlphaFS for each listing failure. Its return value tells the listing to skip
        /// either the entry or the rest of the directory.
        /// </summary>
        private EnumerationExceptionDecision ExceptionHandler(string path, string filename, Exception e, FileSystemInfoExceptionHandler exceptionHandler, string pathRoot, string vssRoot, ref DirectoryInfoWrapper currentWrapper, long? currentParentId)
        {
            var regularPath = AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot);
            // When ForPath returns true the error is skipped silently and the caller's handler is
            // not told.
            if (ImpersonationProxy.ForPath(regularPath, e))
            {
                return EnumerationExceptionDecision.Skip;
            }
            IFileSystemInfo ifsi;
            // A non-empty filename means one entry failed and is reported as a file at the
            // directory path plus that name; for example, \\srv\share\dir and a.txt give
            // \\srv\share\dir\a.txt. Otherwise the directory itself is reported.
            if (!String.IsNullOrEmpty(filename))
            {
                ifsi = new VirtualFileInfoWrapper(regularPath.EnsureEndsWith(System.IO.Path.DirectorySeparatorChar) + filename, false, e);
            }
            else
            {
                ifsi = new VirtualFileInfoWrapper(regularPath, true, e);
            }
            ifsi.ParentId = currentParentId;

            currentWrapper = null;
            // Callers receive the service-common IllegalPathException, with the AlphaFS one inside
            // it.
            var e2 = e is Alphaleonis.Win32.Filesystem.IllegalPathException ? new GarraLia.ServiceCommon.Exceptions.IllegalPathException(e) : e;
            exceptionHandler(ifsi, e2);
            return EnumerationExceptionDecision.SkipDirectory;
        }

        /// <summary>
        /// Returns whether a first entry exists, with the enumerator already on it; the enumerator
        /// starts empty so the out value is set even when listing throws.
        /// </summary>
        private bool GetEnumerator(string path, DirectoryEnumerationExceptionHandler directoryHanler, out IEnumerator<FileSystemEntryInfo> enumerator)
        {
            var hasMore = false;
            var retry = false;
            enumerator = Enumerable.Empty<FileSystemEntryInfo>().GetEnumerator();
            do
            {
                try
                {
                    enumerator = Alphaleonis.Win32.Filesystem.Directory.GetFullFileSystemEntries(null, path, "*.*", System.IO.SearchOption.TopDirectoryOnly, false, directoryHanler, null).GetEnumerator();
                    hasMore = enumerator.MoveNext();
                    retry = false;
                }
                catch (UnauthorizedAccessException)
                {
                    // The first UnauthorizedAccessException triggers one more attempt; a second
                    // one propagates out of the enumeration.
                    if (!retry)
                    {
                        retry = true;
                    }
                    else
                    {
                        throw;
                    }

                }
            } while (retry);
            return hasMore;
        }

        public IFileInfo GetFileInfo(bool useVss, string path)
        {
            string pathRoot, vssRoot;
            GetRoots(useVss, path, out pathRoot, out vssRoot);
            // The long path is built inside the impersonated call; the roots let the wrapper give
            // back regular paths.
            return ImpersonationProxy.Execute(() => new FileInfoWrapper(new FileInfo(Path.GetLongPath(useVss, path)), pathRoot, vssRoot), path, vssRoot, pathRoot);
        }

        public IDirectoryInfo GetFolderInfo(bool useVss, string path)
        {
            string pathRoot, vssRoot;
            GetRoots(useVss, path, out pathRoot, out vssRoot);
            return ImpersonationProxy.Execute(() => new DirectoryInfoWrapper(new DirectoryInfo(Path.GetLongPath(useVss, path)), pathRoot, vssRoot), path, vssRoot, pathRoot);
        }

        internal static void GetRoots(bool useVss, string path, out string pathRoot, out string vssRoot)
        {
            VssHelper.GetSnapshotRoot(useVss, path, out pathRoot, out vssRoot);
        }

        public IFile File { get; private set; }

        public IDirectory Directory { get; private set; }

        public IPath Path { get; private set; }
        public IVolume Volume { get; private set; }
        public IVssHelper ShadowCopy { get; private set; }

        /// <summary>
        /// ShadowCopy must be resolved first because File and Directory are built with it.
        /// </summary>
        public FileSystemService(IUnityContainer container)
        {
            this._container = container;
            this.ShadowCopy = container.Resolve<IVssHelper>();

            File = new AlphaFsFile(this.ShadowCopy);
            Directory = new AlphaFsDirectory(this.ShadowCopy);
            Path = new AlphaFsPath(container);
            Volume = new AlphaFsVolume();
        }

        /// <summary>
        /// The stream is returned already opened; the caller owns it and must dispose it.
        /// </summary>
        public Stream CreateZipStream(Stream inputStream, string originalFile, string tempFolder, DateTime modificationDate)
        {
            var stream = _container.Resolve<ZipStream>();
            stream.Open(inputStream, originalFile, tempFolder, modificationDate);

            return stream;
        }

        public DiskUsageInfo GetDiskUsage(string path)
        {
            // The using scope lifts the prompt suppression once the call returns, even when it
            // throws.
            using (ImpersonationProxy.SuppressPromptCredentials())
            {
                return ImpersonationProxy.Execute(() => GetDiskUsageInternal(path), path);
            }
        }

        public long GetNextTempId()
        {
            return Interlocked.Decrement(ref _nextTempId);
        }

        private DiskUsageInfo GetDiskUsageInternal(string path)
        {
            // GetDiskFreeSpaceEx needs a trailing backslash on UNC paths, so \\server\share
            // becomes \\server\share\. Local paths are passed unchanged.
            if (path != null && path.StartsWith(@"\\") && !path.EndsWith(@"\"))
            {
                path = path + @"\";
            }

            ulong FreeBytesAvailable;
            ulong TotalNumberOfBytes;
            ulong TotalNumberOfFreeBytes;
            if (!NativeMethod.GetDiskFreeSpaceEx(path, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes))
            {
                // The last Win32 error becomes an exception. Access-denied codes are wrapped in
                // UnauthorizedAccessException so callers can catch that one type.
                var hr = System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error();
                var exception = System.Runtime.InteropServices.Marshal.GetExceptionForHR(hr, new IntPtr(-1));
                throw !Alphaleonis.Win32.Filesystem.Path.IsAccessDenied(hr) ? exception : new UnauthorizedAccessException("Access denied.", exception);
            }
            // The ulong counts are cast to long in the order total, free to the caller, and total
            // free.
            return new DiskUsageInfo((long)TotalNumberOfBytes, (long)FreeBytesAvailable, (long)TotalNumberOfFreeBytes);
        }

        public System.IO.DriveInfo GetDriveInfo(string path)
        {
            string root = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(path);
            // Returns null when no drive's name matches the path's root.
            return System.IO.DriveInfo.GetDrives().FirstOrDefault(d => d.Name.IsIdenticalPath(root));
        }
    }
}
