/*
 * Gives file system access through AlphaFS, running calls under impersonation and mapping paths
 * into and out of shadow-copy snapshots. The constructor resolves the shadow-copy helper and the
 * impersonation service once and hands them to the file, directory and path helpers.
 * EnumerateFileSystemInfo walks a tree lazily with an explicit stack of (path, parent id) pairs,
 * giving each visited directory a negative temporary id so entries can point to their parent. Most
 * failures are passed to the caller's handler as virtual wrappers rather than thrown. Other
 * members query disk space and drives and enable backup or restore privileges for the life of a
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Alphaleonis.Win32.Filesystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.RegistryUtil;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.IOSystem.FileSystem
{
  public class FileSystemService : IFileSystem
  {
    /// <summary>
    /// Only changed through Interlocked.Decrement, so the first id handed out is -2, then -3, and
    /// so on, even across threads.
    /// </summary>
    private long _nextTempId = -1;
    private readonly IUnityContainer _container;
    public IFile File { get; }
    public IDirectory Directory { get; }
    public IPath Path { get; }
    public IVolume Volume { get; }
    public IVssHelper ShadowCopy { get; }
    private IImpersonation Impersonation { get; }

    public string CommonApplicationData => SpecialFolder.CommonApplicationData;
    /// <summary>
    /// ShadowCopy and Impersonation must be resolved before the helpers are built, because those
    /// helpers receive them.
    /// </summary>
    public FileSystemService(IUnityContainer container)
    {
      _container = container;
      ShadowCopy = container.Resolve<IVssHelper>();
      Impersonation = container.Resolve<IImpersonation>();
      File = new AlphaFsFile(ShadowCopy, Impersonation);
      Directory = new AlphaFsDirectory(ShadowCopy, Impersonation);
      Path = new AlphaFsPath(container, Impersonation);
      Volume = new AlphaFsVolume();
    }

    public IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, string path, FileSystemInfoExceptionHandler exceptionHandler)
    {
      // Same walk with a predicate that ignores nothing.
      return EnumerateFileSystemInfo(useVss, path, f => false, exceptionHandler);
    }

    /// <summary>
    /// Returns null on any failure, reporting it with the regular (non-long, non-snapshot) path
    /// when a handler is given, so callers just skip null results.
    /// </summary>
    private FileSystemInfo GetFileSystemInfo(bool isDirectory, string path, FileSystemInfoExceptionHandler exceptionHandler, string pathRoot, string vssRoot)
    {
      try
      {
        var fileSystemInfo = Impersonation.Execute(() => !isDirectory
             ? (FileSystemInfo)new FileInfo(path)
             : new DirectoryInfo(path),
          path, vssRoot, pathRoot);
        // A negative size on an existing entry is treated as an invalid file, but only when a
        // handler exists to receive it.
        if (fileSystemInfo.Exists && fileSystemInfo.SystemInfo.FileSize < 0 && exceptionHandler != null)
        {
          var exception = new InvalidFileException("Invalid file size");
          var wrapper = new VirtualFileInfoWrapper(
            AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot), isDirectory, exception);
          exceptionHandler(wrapper, exception);
          return null;
        }
        return fileSystemInfo;
      }
      catch (Exception ex)
      {
        if (exceptionHandler != null)
        {
          var wrapper = new VirtualFileInfoWrapper(
            AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot), isDirectory, ex);
          exceptionHandler(wrapper, ex);
        }
        return null;
      }
    }

    public IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, string path, Func<IFileSystemInfo, bool> toIgnore, FileSystemInfoExceptionHandler exceptionHandler)
    {

      var longRoot = Path.GetLongPath(useVss, path);
      var stack = new Stack<Tuple<string, long?>>();
      // The root carries no parent id and, below, is walked but never yielded itself.
      stack.Push(Tuple.Create<string, long?>(longRoot, null));

     

      string pathRoot, vssRoot;
      // The roots let every reported path be turned back from its long or snapshot form into the
      // regular form.
      GetRoots(useVss, path, out pathRoot, out vssRoot);

      while (stack.Count > 0)
      {
        var tmp = stack.Pop();
        var currentPath = tmp.Item1;
        var parentId = tmp.Item2;

        try
        {
          Impersonation.EnsureDriveMapped(AlphaFsPath.GetRegularPath(currentPath, vssRoot, pathRoot));
        }
        catch (Exception e)
        {
          if (exceptionHandler != null)
          {
            var wrapper = new VirtualFileInfoWrapper(AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot), true, e);
            exceptionHandler(wrapper, e);
          }
          // A directory whose drive cannot be mapped is skipped, along with everything beneath it.
          continue;
        }

        var fsi = GetFileSystemInfo(true, currentPath, exceptionHandler, pathRoot, vssRoot);
        // An id is consumed even when fsi is null; with a fresh counter the root gets -2 and the
        // first popped subdirectory -3.
        var currentWrapper = new DirectoryInfoWrapper(fsi, pathRoot, vssRoot) { Id = GetNextTempId(), ParentId = parentId };

        if (fsi != null)
        {
          // Entries directly under the root get a null ParentId; entries under any other directory
          // get that directory's temporary id, e.g. -3.
          var currentParentId = currentPath == longRoot ? null : (long?)currentWrapper.Id;
          DirectoryEnumerationExceptionHandler directoryHanler = null;
          if (exceptionHandler != null)
          {
            // Built only when the caller has a handler, so without one AlphaFS handles enumeration
            // errors on its own.
            directoryHanler = delegate (string p, string f, Exception e)
            {
              return ExceptionHandler(p, f, e, exceptionHandler, pathRoot, vssRoot, ref currentWrapper, currentParentId);
            };
          }
          // Ignoring a directory prunes its whole subtree, because its children are never
          // enumerated or pushed.
          if (!toIgnore(currentWrapper) && fsi.Exists)
          {
            if (currentPath != longRoot && currentWrapper != null)
              yield return currentWrapper;


            IEnumerator<FileSystemEntryInfo> enumerator;
            // The enumerator comes back already positioned on the first entry, so the loop reads
            // Current before calling MoveNext.
            var exists = GetEnumerator(fsi.FullName, directoryHanler, out enumerator);

            while (exists)
            {
              var current = enumerator.Current;
              var fullPath = current.FullPath;
              var isDirectory = current.IsDirectory;

              var info = GetFileSystemInfo(isDirectory, fullPath, exceptionHandler, pathRoot, vssRoot);
              if (info != null)
              {
                if (info is DirectoryInfo)
                {

                  // Reparse points such as junctions are neither descended into nor yielded, which
                  // keeps the walk from looping through links.
                  if (!info.Attributes.HasFlag(FileAttributes.ReparsePoint))
                    stack.Push(Tuple.Create(info.FullName.EnsureEndsWith(System.IO.Path.DirectorySeparatorChar), currentParentId));
                }
                else if (info.Exists)
                {
                  // Files get only a ParentId; Id is set only on directory wrappers.
                  var currentFileWrapper = new FileInfoWrapper(info, pathRoot, vssRoot) { ParentId = currentParentId };
                  if (!toIgnore(currentFileWrapper))
                    yield return currentFileWrapper;
                }
              }

              exists = enumerator.MoveNext();
            }
          }
        }
      }
    }

    /// <summary>
    /// Asks impersonation to handle the failure first; when that succeeds the entry is retried,
    /// otherwise a virtual wrapper is reported and enumeration continues.
    /// </summary>
    private EnumerationExceptionDecision ExceptionHandler(string path, string filename, Exception e, FileSystemInfoExceptionHandler exceptionHandler, string pathRoot, string vssRoot, ref DirectoryInfoWrapper currentWrapper, long? currentParentId)
    {
      var regularPath = AlphaFsPath.GetRegularPath(path, vssRoot, pathRoot);
      if (Impersonation.ForPath(regularPath, e))
        return EnumerationExceptionDecision.Retry;
      IFileSystemInfo wrapper;

      if (!string.IsNullOrEmpty(filename))
      {
        // With a file name the failure is reported on that file; without one it is reported on the
        // directory itself.
        wrapper = new VirtualFileInfoWrapper(regularPath.EnsureEndsWith(System.IO.Path.DirectorySeparatorChar) + filename, false, e);
      }
      else
      {
        wrapper = new VirtualFileInfoWrapper(regularPath, true, e);
      }

      wrapper.ParentId = currentParentId;
      currentWrapper = null;

      // AlphaFS's IllegalPathException is wrapped in the service's own type so handlers see one
      // exception type for illegal paths.
      Exception exceptionToThrow = e is Alphaleonis.Win32.Filesystem.IllegalPathException
        ? new ServiceCommon.Exceptions.IllegalPathException(e)
        : e;
      exceptionHandler(wrapper, exceptionToThrow);
      return EnumerationExceptionDecision.Continue;
    }

    /// <summary>
    /// Retries once on UnauthorizedAccessException; a second one escapes and ends the calling
    /// iteration.
    /// </summary>
    bool GetEnumerator(string path, DirectoryEnumerationExceptionHandler directoryHanler,
      out IEnumerator<FileSystemEntryInfo> enumerator)
    {
      bool exists = false;
      var tryAgain = false;
      enumerator = Enumerable.Empty<FileSystemEntryInfo>().GetEnumerator();
      do
      {
        try
        {
          enumerator =
             Alphaleonis.Win32.Filesystem.Directory.GetFullFileSystemEntries(null, path, "*.*",
                System.IO.SearchOption.TopDirectoryOnly, false, directoryHanler).GetEnumerator();
          // Priming MoveNext here makes access errors surface inside the retry loop rather than
          // later in the caller.
          exists = enumerator.MoveNext();
          tryAgain = false;
        }
        catch (UnauthorizedAccessException)
        {
          if (!tryAgain)
            tryAgain = true;
          else
            throw;
        }
      } while (tryAgain);
      return exists;
    }

    public IFileInfo GetFileInfo(bool useVss, string path)
    {
      string pathRoot, vssRoot;
      GetRoots(useVss, path, out pathRoot, out vssRoot);
      // The long path is computed inside the delegate, so it runs under impersonation too.
      Func<FileInfoWrapper> work = () => new FileInfoWrapper(new Alphaleonis.Win32.Filesystem.FileInfo(Path.GetLongPath(useVss, path)), pathRoot, vssRoot);
      return Impersonation.Execute(work, path, vssRoot, pathRoot);
    }

    public IDirectoryInfo GetFolderInfo(bool useVss, string path)
    {
      string pathRoot, vssRoot;
      GetRoots(useVss, path, out pathRoot, out vssRoot);
      Func<DirectoryInfoWrapper> work = () => new DirectoryInfoWrapper(
        new Alphaleonis.Win32.Filesystem.DirectoryInfo(Path.GetLongPath(useVss, path)), pathRoot, vssRoot);
      return Impersonation.Execute(work, path, vssRoot, pathRoot);
    }

    internal static void GetRoots(bool useVss, string path, out string pathRoot, out string vssRoot)
    {
      VssHelper.GetSnapshotRoot(useVss, path, out pathRoot, out vssRoot);
    }

    public System.IO.Stream CreateZipStream(System.IO.Stream inputStream, string originalFile, string tempFolder, DateTime modificationDate)
    {
      // A new ZipStream is resolved per call and the caller owns and disposes the returned stream.
      var zipStream = _container.Resolve<ZipStream>();
      zipStream.Open(inputStream, originalFile, tempFolder, modificationDate);
      return zipStream;
    }

    public DiskUsageInfo GetDiskUsage(string path)
    {
      // Credential prompts stay suppressed only until the query returns and the scope is disposed.
      using (Impersonation.SuppressPromptCredentials())
        return Impersonation.Execute(() => GetDiskUsageInternal(path), path);
    }

    private DiskUsageInfo GetDiskUsageInternal(string path)
    {
      // A UNC share needs a trailing backslash for GetDiskFreeSpaceEx, so \\server\share becomes
      // \\server\share\.
      if (path != null && (path.StartsWith(@"\\") && !path.EndsWith(@"\"))) path = path + @"\";
      ulong freeBytesAvailable;
      ulong totalNumberOfBytes;
      ulong totalNumberOfFreeBytes;
      if (!NativeMethod.GetDiskFreeSpaceEx(
        path, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes))
      {
        // The last Win32 error becomes an exception; access denied is rethrown as
        // UnauthorizedAccessException wrapping it.
        int hr = Marshal.GetHRForLastWin32Error();
        var ex = Marshal.GetExceptionForHR(hr, new IntPtr(-1));
        throw Alphaleonis.Win32.Filesystem.Path.IsAccessDenied(hr) ? new UnauthorizedAccessException("Access denied.", ex) : ex;
      }
      // Byte counts are cast from ulong to long in the order total, free to the caller, total
      // free.
      return new DiskUsageInfo((long)totalNumberOfBytes, (long)freeBytesAvailable, (long)totalNumberOfFreeBytes);
    }

    public long GetNextTempId()
    {
      return Interlocked.Decrement(ref _nextTempId);
    }

    public IDisposable SuppressPromptCredentials()
    {
      return Impersonation.SuppressPromptCredentials();
    }

    public Dictionary<QuickAccessFolders, string> GetQuickAccessFolders(IPreferencesManager pref, bool isProVersion)
    {
      return pref.GetQuickAccessFolders(isProVersion);
    }

    public IDisposable PrepareForBackup()
    {
      // Disposing the result ends the privilege scope, so callers should hold it for the whole
      // backup.
      return AdjustPrivilege.Enable(PrivilegeType.SeBackupPrivilege);
    }
    public IDisposable PrepareForRestore()
    {
      return AdjustPrivilege.Enable(PrivilegeType.SeRestorePrivilege);
    }


    public System.IO.DriveInfo GetDriveInfo(string path)
    {
      var rootPath = Alphaleonis.Win32.Filesystem.Path.GetPathRoot(path);
      // Returns null when no drive's name equals the path root; C:\data\x.txt has root C:\ and
      // matches drive C:\.
      return System.IO.DriveInfo.GetDrives().FirstOrDefault(d => d.Name.PathEquals(rootPath));
    }
  }
}
