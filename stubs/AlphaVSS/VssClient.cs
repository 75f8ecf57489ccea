// Stand-in for VssClient, the shadow-copy client class of AlphaVSS's AlphaShadow sample on which
// GarroTiaVssClient builds, together with the sample's helpers it names (Volume, StringTable,
// StringFormatter). The Volume Shadow Copy Service does not exist here: Initialize throws
// PlatformNotSupportedException, so VssHelper never holds a snapshot (IsAvailable stays false) and
// every read goes to the live file. Volume.IsVolume/Open and the two text helpers do real work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alphaleonis.Win32.Vss;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Service;

namespace GarraLia.IOSystem.ShadowCopy
{
    public class VssClient : IDisposable
    {
        protected IVssBackupComponents m_backupComponents;
        protected Guid m_latestSnapshotSetId;
        protected readonly Dictionary<string, NtfsUsnInfo> _lastUsn = new Dictionary<string, NtfsUsnInfo>(StringComparer.OrdinalIgnoreCase);
        protected readonly Dictionary<string, long> _usnBeforeSnapshot = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public VssClient(IUIHost host)
        {
            Host = host;
        }

        public IUIHost Host { get; }

        public void Initialize()
        {
            Initialize(VssVolumeSnapshotAttributes.None, null, false);
        }

        public void Initialize(VssVolumeSnapshotAttributes context, string xmlDoc, bool isRestore)
        {
            throw new PlatformNotSupportedException("The Volume Shadow Copy Service is not available on this system");
        }

        public void GatherWriterMetadata() => throw NotInitialized();

        public void CreateSnapshot(IEnumerable<Guid> writers, IList<string> volumes, IEnumerable<VssSelectedComponent> components) => throw NotInitialized();

        public List<VssBackupMetadata> BackupComplete(bool succeeded) => throw NotInitialized();

        public void DeleteSnapshotSet(Guid snapshotSetId) => throw NotInitialized();

        public bool IsVolumeSupported(string volume) => false;

        /// <summary>No snapshot exists, so no path maps into one.</summary>
        public bool GetSnapshotRoot(string path, out string prefix, out string snapshotRoot)
        {
            prefix = null;
            snapshotRoot = null;
            return false;
        }

        public string QueryVolumeLongPath(string volumeName) => volumeName;

        public void InitializeWriterComponentsForRestore(IList<VssBackupMetadata> metadata) => throw NotInitialized();

        public void SelectComponentsForRestore(IList<string> volumes, IList<string> writers, IList<string> components) => throw NotInitialized();

        public void PreRestore() => throw NotInitialized();

        public void PostRestore() => throw NotInitialized();

        public void Dispose()
        {
            m_backupComponents?.Dispose();
            m_backupComponents = null;
        }

        private static Exception NotInitialized() => new InvalidOperationException("The shadow copy client is not initialised");
    }

    /// <summary>Volume helpers of the sample, done through System.IO.</summary>
    public static class Volume
    {
        /// <summary>True when the path is the root of a mounted volume.</summary>
        public static bool IsVolume(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            var trimmed = path.Length > 1 ? path.TrimEnd(Path.DirectorySeparatorChar) : path;
            return DriveInfo.GetDrives().Any(d =>
            {
                var name = d.Name.Length > 1 ? d.Name.TrimEnd(Path.DirectorySeparatorChar) : d.Name;
                return string.Equals(name, trimmed, StringComparison.Ordinal);
            });
        }

        public static Stream Open(string path, Alphaleonis.Win32.Filesystem.FileMode mode, Alphaleonis.Win32.Filesystem.FileAccess access, Alphaleonis.Win32.Filesystem.FileShare share)
        {
            return new FileStream(path, (FileMode)mode, (System.IO.FileAccess)access, (System.IO.FileShare)share);
        }

        /// <summary>The mount point holding the path (its drive root).</summary>
        public static string GetUniqueVolumeNameForPath(IUIHost host, string path, bool isBackup)
        {
            var full = Path.GetFullPath(path);
            var drive = DriveInfo.GetDrives()
                .Where(d => full.StartsWith(d.Name, StringComparison.Ordinal))
                .OrderByDescending(d => d.Name.Length)
                .FirstOrDefault();
            if (drive == null)
                throw new ArgumentException("No volume holds " + path, nameof(path));
            return drive.Name;
        }
    }

    /// <summary>Label/value rows printed by IUIHost.WriteTable.</summary>
    public class StringTable
    {
        public List<string> Labels { get; } = new List<string>();

        public List<string> Values { get; } = new List<string>();

        public int Count => Labels.Count;
    }

    public static class StringFormatter
    {
        public class ColumnInfo
        {
            public ColumnInfo(int width, string content)
            {
                Width = width;
                Content = content;
            }

            public int Width { get; }

            public string Content { get; }
        }

        /// <summary>One line: the indent, then each column padded to its width, columns spacing apart.</summary>
        public static string FormatInColumns(int indent, int columnSpacing, params ColumnInfo[] columns)
        {
            var sb = new StringBuilder(new string(' ', indent));
            for (var i = 0; i < columns.Length; i++)
            {
                var text = columns[i].Content ?? string.Empty;
                sb.Append(i == columns.Length - 1 ? text : text.PadRight(columns[i].Width + columnSpacing));
            }
            return sb.ToString();
        }
    }
}
