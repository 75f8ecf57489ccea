using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using Unity;
using LongPath = Alphaleonis.Win32.Filesystem.Path;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// Path operations. Long and shadow-copy forms are made here and turned back into the regular
    /// form the rest of the service uses; folder paths handed out end with a separator.
    /// </summary>
    internal class AlphaFsPath : IPath
    {
        private readonly IUnityContainer _container;
        private readonly IImpersonation _impersonation;

        public AlphaFsPath(IUnityContainer container, IImpersonation impersonation)
        {
            _container = container;
            _impersonation = impersonation;
        }

        /// <summary>
        /// Maps a path found under the shadow-copy root back onto the live volume, e.g. with
        /// vssRoot "X:\Snap\" and pathRoot "C:\", "X:\Snap\Data\a.txt" gives "C:\Data\a.txt". Any
        /// other path only loses its long-path prefix.
        /// </summary>
        public static string GetRegularPath(string path, string vssRoot, string pathRoot)
        {
            if (path != null && !string.IsNullOrEmpty(vssRoot) && pathRoot != null &&
                path.StartsWith(vssRoot, StringComparison.OrdinalIgnoreCase))
            {
                return pathRoot + path.Substring(vssRoot.Length);
            }
            return LongPath.GetRegularPath(path);
        }

        public string Combine(string path1, string path2) => Path.Combine(path1, path2);

        public string Combine(string path1, string path2, string path3) => Path.Combine(path1, path2, path3);

        public string GetPathRoot(string path) => LongPath.GetPathRoot(path);

        /// <summary>
        /// The root as the whole system knows it: the share root for a UNC path, the volume root
        /// otherwise.
        /// </summary>
        public string GetGlobalPathRoot(string path) => LongPath.GetPathRoot(path);

        public string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public string GetLongPath(bool useVss, string path)
        {
            return useVss ? VssHelper.GetVssLongPath(path) : LongPath.GetLongPath(path);
        }

        public string GetFileName(string filename) => Path.GetFileName(filename);

        /// <summary>
        /// A new unique file name in the temporary folder; the file is not created.
        /// </summary>
        public string GetTempFilename()
        {
            return Path.Combine(TempFolder, Guid.NewGuid().ToString("N") + ".tmp");
        }

        public string TempFolder => _container.Resolve<IPreferencesManager>().ServerPref.TempFolder;

        public string GetFullPath(string path) => Path.GetFullPath(path);

        public bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            try
            {
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The folders above the path, from the root down, each ending with a separator: "C:\",
        /// "C:\Data\" for "C:\Data\a.txt".
        /// </summary>
        public IEnumerable<string> GetAncestors(string path)
        {
            var ancestors = new List<string>();
            var parent = path.GetParentDirectory();
            while (parent != null)
            {
                ancestors.Add(parent.NormalizePath());
                var next = parent.GetParentDirectory();
                // A root such as "/" or "C:\" is its own last ancestor.
                parent = next == null || next.PathEquals(parent) ? null : next;
            }
            ancestors.Reverse();
            return ancestors;
        }

        /// <summary>
        /// The last change of content or metadata (UTC): the later of the write time and the
        /// creation time, which on Unix systems is the inode change time.
        /// </summary>
        public DateTime GetChangeTime(bool useVss, string fullName)
        {
            return _impersonation.Execute(() =>
            {
                var info = new FileInfo(GetLongPath(useVss, fullName));
                FileSystemInfo entry = info.Exists ? (FileSystemInfo)info : new DirectoryInfo(info.FullName);
                return new[] { entry.LastWriteTimeUtc, entry.CreationTimeUtc }.Max();
            }, fullName);
        }
    }
}
