using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace GarraLia.IOSystem.FileSystem
{
    /// <summary>
    /// Junctions (reparse-point folders) in a path. The link target is read with readlink, so it is
    /// known on Unix systems only; elsewhere no junction can be resolved.
    /// </summary>
    public static class JunctionPoint
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        /// <summary>
        /// Rewrites the path through the target of its first folder that is a junction, for example
        /// "/data/link/a.txt" gives "/srv/real/a.txt" when "/data/link" points at "/srv/real".
        /// Returns false, leaving newPath as it was, when no folder of the path is a junction.
        /// </summary>
        public static bool RemoveJunction(string path, ref string newPath)
        {
            var root = Path.GetPathRoot(path) ?? string.Empty;
            var parts = path.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            var current = root;
            for (var i = 0; i < parts.Length - 1; i++)
            {
                current = Path.Combine(current, parts[i]);
                var info = new DirectoryInfo(current);
                if (info.Exists && info.Attributes.HasFlag(FileAttributes.ReparsePoint))
                {
                    var target = GetTarget(current);
                    if (target == null)
                        return false;
                    if (!Path.IsPathRooted(target))
                        target = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(current) ?? root, target));
                    var rest = string.Join(Path.DirectorySeparatorChar.ToString(), parts, i + 1, parts.Length - i - 1);
                    newPath = Path.Combine(target, rest);
                    return true;
                }
            }
            return false;
        }

        private static string GetTarget(string junction)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return null;
            var buffer = new byte[4096];
            var length = readlink(junction, buffer, buffer.Length);
            return length <= 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }
    }
}
