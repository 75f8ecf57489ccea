// Stand-in for AlphaFS (Alphaleonis.Win32.Filesystem), the Win32 long-path file system library that
// GarraLia.IOSystem was written against (a fork of AlphaFS 2.x). The served AlphaFS 2.1.3 package calls
// kernel32 through P/Invoke and does not work under Mono on Linux (Directory.Exists("/tmp") answers
// false, reads throw), and it lacks the fork's members used here (GetFullFileSystemEntries with an
// exception handler, FileSystemInfo.SystemInfo, IllegalPathException). Only the members the code
// calls are here; they do the real work through System.IO. Long paths need no "\\?\" prefix here,
// so GetLongPath returns the path as given and GetRegularPath removes such a prefix.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alphaleonis.Win32.Filesystem
{
    /// <summary>File attributes as the fork declares them (same values as System.IO.FileAttributes).</summary>
    [Flags]
    public enum FileAttributes
    {
        ReparsePoint = 0x400
    }

    /// <summary>Open modes as the fork declares them (same values as System.IO.FileMode).</summary>
    public enum FileMode
    {
        Open = 3
    }

    /// <summary>Access modes as the fork declares them (same values as System.IO.FileAccess).</summary>
    [Flags]
    public enum FileAccess
    {
        Read = 1
    }

    /// <summary>Share modes as the fork declares them (same values as System.IO.FileShare).</summary>
    [Flags]
    public enum FileShare
    {
        Read = 1
    }

    /// <summary>What an enumeration does after its exception handler ran.</summary>
    public enum EnumerationExceptionDecision
    {
        /// <summary>The error was handled: go on without the failing entry.</summary>
        Continue,
        /// <summary>Try the failing operation again.</summary>
        Retry
    }

    /// <summary>Called for an error while listing a folder: the folder path, the failing entry name (null for the folder itself) and the error.</summary>
    public delegate EnumerationExceptionDecision DirectoryEnumerationExceptionHandler(string path, string fileName, Exception exception);

    /// <summary>A path the file system refuses as malformed.</summary>
    [Serializable]
    public class IllegalPathException : ArgumentException
    {
        public IllegalPathException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>One entry of a folder listing.</summary>
    public class FileSystemEntryInfo
    {
        internal FileSystemEntryInfo(System.IO.FileSystemInfo info)
        {
            FullPath = info.FullName;
            IsDirectory = info is System.IO.DirectoryInfo;
            FileSize = !IsDirectory && info.Exists ? ((System.IO.FileInfo)info).Length : 0;
        }

        public string FullPath { get; }
        public bool IsDirectory { get; }
        public long FileSize { get; }
    }

    public abstract class FileSystemInfo
    {
        protected FileSystemInfo(System.IO.FileSystemInfo info)
        {
            Info = info;
        }

        internal System.IO.FileSystemInfo Info { get; }

        public bool Exists => Info.Exists;
        public string FullName => Info.FullName;
        public string Name => Info.Name;
        public FileAttributes Attributes => (FileAttributes)Info.Attributes;
        public DateTime LastWriteTimeUtc => Info.LastWriteTimeUtc;

        /// <summary>The entry as the listing reports it (size included).</summary>
        public FileSystemEntryInfo SystemInfo
        {
            get
            {
                Info.Refresh();
                return new FileSystemEntryInfo(Info);
            }
        }
    }

    public sealed class FileInfo : FileSystemInfo
    {
        public FileInfo(string fileName) : base(new System.IO.FileInfo(Path.GetRegularPath(fileName)))
        {
        }

        public long Length => ((System.IO.FileInfo)Info).Length;
    }

    public sealed class DirectoryInfo : FileSystemInfo
    {
        public DirectoryInfo(string path) : base(new System.IO.DirectoryInfo(Path.GetRegularPath(path)))
        {
        }
    }

    public static class Path
    {
        public const string LongPathPrefix = @"\\?\";

        /// <summary>A string, as in the fork.</summary>
        public static readonly string DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar.ToString();

        public static string GetLongPath(string path) => path;

        public static string GetRegularPath(string path)
        {
            return path != null && path.StartsWith(LongPathPrefix, StringComparison.Ordinal) ? path.Substring(LongPathPrefix.Length) : path;
        }

        public static string GetPathRoot(string path) => System.IO.Path.GetPathRoot(GetRegularPath(path));

        public static string Combine(string path1, string path2) => System.IO.Path.Combine(path1, path2);

        /// <summary>True for the HRESULTs of ERROR_ACCESS_DENIED and ERROR_NETWORK_ACCESS_DENIED.</summary>
        public static bool IsAccessDenied(int hr) => hr == unchecked((int)0x80070005) || hr == unchecked((int)0x80070041);
    }

    public static class File
    {
        public static System.IO.FileStream OpenRead(string path) => System.IO.File.OpenRead(Path.GetRegularPath(path));

        /// <summary>Backup semantics (BackupRead streams) do not exist here: the file content is read as is.</summary>
        public static System.IO.FileStream OpenBackupRead(string path) => OpenRead(path);
    }

    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(Path.GetRegularPath(path));

        public static System.IO.DirectoryInfo CreateDirectory(string path) => System.IO.Directory.CreateDirectory(Path.GetRegularPath(path));

        public static void Move(string sourcePath, string destinationPath) => System.IO.Directory.Move(Path.GetRegularPath(sourcePath), Path.GetRegularPath(destinationPath));

        public static void Delete(string path, bool recursive, bool ignoreReadOnly)
        {
            var regular = Path.GetRegularPath(path);
            if (ignoreReadOnly && System.IO.Directory.Exists(regular))
            {
                var entries = recursive
                    ? new System.IO.DirectoryInfo(regular).EnumerateFileSystemInfos("*", System.IO.SearchOption.AllDirectories)
                    : new System.IO.DirectoryInfo(regular).EnumerateFileSystemInfos();
                foreach (var entry in entries.Where(e => e.Attributes.HasFlag(System.IO.FileAttributes.ReadOnly)))
                    entry.Attributes &= ~System.IO.FileAttributes.ReadOnly;
            }
            System.IO.Directory.Delete(regular, recursive);
        }

        public static string[] GetFiles(string path) => System.IO.Directory.GetFiles(Path.GetRegularPath(path));

        public static string[] GetFiles(string path, string searchPattern) => System.IO.Directory.GetFiles(Path.GetRegularPath(path), searchPattern);

        public static string[] GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption) => System.IO.Directory.GetFiles(Path.GetRegularPath(path), searchPattern, searchOption);

        public static string[] GetDirectories(string path, string searchPattern) => System.IO.Directory.GetDirectories(Path.GetRegularPath(path), searchPattern);

        /// <summary>
        /// Lists the entries of a folder lazily. An error goes to the handler with the folder path (and
        /// the entry name when one entry failed); Retry tries again, Continue goes on without it. Without
        /// a handler the error is thrown unless continueOnException is set.
        /// </summary>
        public static IEnumerable<FileSystemEntryInfo> GetFullFileSystemEntries(object transaction, string path, string searchPattern,
            System.IO.SearchOption searchOption, bool continueOnException, DirectoryEnumerationExceptionHandler exceptionHandler)
        {
            var regular = Path.GetRegularPath(path);
            var pending = new Stack<string>();
            pending.Push(regular);
            while (pending.Count > 0)
            {
                var folder = pending.Pop();
                List<System.IO.FileSystemInfo> entries = null;
                while (entries == null)
                {
                    try
                    {
                        entries = new System.IO.DirectoryInfo(folder).EnumerateFileSystemInfos(searchPattern).ToList();
                    }
                    catch (Exception e)
                    {
                        if (exceptionHandler == null)
                        {
                            if (continueOnException) break;
                            throw;
                        }
                        if (exceptionHandler(folder, null, e) != EnumerationExceptionDecision.Retry) break;
                    }
                }
                if (entries == null) continue;

                foreach (var entry in entries)
                {
                    FileSystemEntryInfo info = null;
                    while (info == null)
                    {
                        try
                        {
                            info = new FileSystemEntryInfo(entry);
                        }
                        catch (Exception e)
                        {
                            if (exceptionHandler == null)
                            {
                                if (continueOnException) break;
                                throw;
                            }
                            if (exceptionHandler(folder, entry.Name, e) != EnumerationExceptionDecision.Retry) break;
                            entry.Refresh();
                        }
                    }
                    if (info == null) continue;
                    if (searchOption == System.IO.SearchOption.AllDirectories && info.IsDirectory &&
                        !entry.Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint))
                        pending.Push(info.FullPath);
                    yield return info;
                }
            }
        }
    }
}
