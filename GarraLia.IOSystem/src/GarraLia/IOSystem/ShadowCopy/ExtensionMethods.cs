/*
 * Extension helpers that turn VSS writer metadata into path strings. File descriptor paths are
 * expanded and given a trailing backslash. The component overloads build the same rooted logical
 * path for three component types. AppendBackslash is the normalising step they all share.
 */
namespace GarraLia.IOSystem.ShadowCopy
{
    using System;

    using Alphaleonis.Win32.Vss;


    using GarraLia.RemotingSharedLib.Service;

    /// <summary>
    ///     Helper methods for VSS Management and examination.
    /// </summary>
    internal static class ExtensionMethods
    {
        public static string GetExpandedPath(this VssWMFileDescriptor fileDesc)
        {
            return Environment.ExpandEnvironmentVariables(fileDesc.Path).AppendBackslash();
        }

        /// <summary>
        /// If the volume lookup fails for any reason, the expanded path itself is returned, so
        /// callers always receive a string.
        /// </summary>
        public static string GetAffectedVolume(this VssWMFileDescriptor fileDesc, IUIHost host)
        {
            var expandedPath = Environment.ExpandEnvironmentVariables(fileDesc.Path).AppendBackslash();
            try
            {
                return Volume.GetUniqueVolumeNameForPath(host, expandedPath, true);
            }
            catch
            {
                return expandedPath;
            }
        }

        /// <summary>
        /// With LogicalPath "A\B" and ComponentName "C", this builds "A\B\C" and then "\A\B\C". A
        /// null LogicalPath gives "\C".
        /// </summary>
        public static string GetFullPath(this IVssWMComponent component)
        {
            var path = component.LogicalPath.AppendBackslash() + component.ComponentName;
            if (!path.StartsWith("\\"))
            {
                path = "\\" + path;
            }

            return path;
        }

        public static string GetFullPath(this IVssComponent component)
        {
            var path = component.LogicalPath.AppendBackslash() + component.ComponentName;
            if (!path.StartsWith("\\"))
            {
                path = "\\" + path;
            }

            return path;
        }

        public static string GetFullPath(this VssSelectedComponent component)
        {
            var path = component.LogicalPath.AppendBackslash() + component.ComponentName;
            if (!path.StartsWith("\\"))
            {
                path = "\\" + path;
            }

            return path;
        }

        /// <summary>
        /// A null input becomes a lone backslash, and a string that already ends in one is returned
        /// unchanged, so the separator is never doubled.
        /// </summary>
        public static string AppendBackslash(this string str)
        {
            if (str == null)
            {
                return @"\";
            }

            if (str.EndsWith(@"\"))
            {
                return str;
            }
            return str + @"\";
        }
    }
}
