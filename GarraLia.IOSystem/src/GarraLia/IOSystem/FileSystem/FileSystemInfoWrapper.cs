using System;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using FileSystemInfo = Alphaleonis.Win32.Filesystem.FileSystemInfo;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// A file or folder read from disk. Paths found inside the shadow copy are reported under the
    /// live volume they stand for.
    /// </summary>
    public abstract class FileSystemInfoWrapper
    {
        /// <summary>
        /// Paths at or beyond the Win32 MAX_PATH limit count as too long for the filters.
        /// </summary>
        private const int MaxPath = 260;

        protected FileSystemInfoWrapper(FileSystemInfo info, string pathRoot, string vssRoot)
        {
            Info = info;
            if (info != null)
                RegularPath = AlphaFsPath.GetRegularPath(info.FullName, vssRoot, pathRoot);
        }

        protected FileSystemInfo Info { get; }

        protected string RegularPath { get; }

        public long Id { get; set; }
        public long? ParentId { get; set; }
        public FileState State { get; set; }
        public byte[] Hash { get; set; }
        public DateTime BackupDate { get; set; }

        public bool Exists => Info != null && Info.Exists;
        public System.IO.FileAttributes Attributes => (System.IO.FileAttributes)Info.Attributes;
        public bool IsReparsePoint => Exists && Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint);
        public bool IsFilterable => true;
        public string FileName => Info.Name;
        public DateTime ModificationDate => Info.LastWriteTimeUtc;
        public bool IsSystem => Exists && Attributes.HasFlag(System.IO.FileAttributes.System);
        public bool IsHidden => Exists && Attributes.HasFlag(System.IO.FileAttributes.Hidden);
        public bool IsPathTooLong => RegularPath != null && RegularPath.Length >= MaxPath;
        public bool IsAccessDenied => false;
    }

    public class FileInfoWrapper : FileSystemInfoWrapper, ServiceCommon.SystemIO.IFileInfo
    {
        private long? _size;

        public FileInfoWrapper(FileSystemInfo info, string pathRoot, string vssRoot) : base(info, pathRoot, vssRoot)
        {
        }

        public bool IsDirectory => false;

        /// <summary>
        /// A file that is a whole volume (bare-metal backup) is a root.
        /// </summary>
        public bool IsRoot => RegularPath != null && ShadowCopy.Volume.IsVolume(RegularPath.NormalizePath());

        public string FullName => RegularPath;

        public long Size => _size ?? (Exists ? ((Alphaleonis.Win32.Filesystem.FileInfo)Info).Length : 0);

        public void SetSize(long value)
        {
            _size = value;
        }

        public RemotingSharedLib.Business.BackupFileAttribute BackupAttribute { get; set; }
        public bool Processed { get; set; }
        public string Label { get; set; }
    }

    public class DirectoryInfoWrapper : FileSystemInfoWrapper, ServiceCommon.SystemIO.IDirectoryInfo
    {
        public DirectoryInfoWrapper(FileSystemInfo info, string pathRoot, string vssRoot) : base(info, pathRoot, vssRoot)
        {
        }

        public bool IsDirectory => true;

        public bool IsRoot => RegularPath != null && RegularPath.PathEquals(Alphaleonis.Win32.Filesystem.Path.GetPathRoot(RegularPath));

        /// <summary>
        /// Folder paths end with a separator, like the folders of the catalog.
        /// </summary>
        public string FullName => RegularPath.NormalizePath();
    }
}
