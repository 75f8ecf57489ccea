/*
 * Decides whether and where items are restored, using injected restore parameters, OS information
 * and the file system. CheckRestorationRule applies the overwrite policy to an existing target.
 * GetRestorePath maps a source item to the directory it is restored into. ToIgnore tells the
 * caller to skip items that are excluded, filtered out or reparse points.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Linq;
using GarraLia.ProcessToolbox.Modules;
using Unity;
using NLog;
using OperatingSystem = GarraLia.ServiceCommon.Information.OperatingSystem;

namespace GarraLia.ProcessToolbox.WorkItems
{
    public class RestoreHelper
    {
        [Dependency]
        public RestoreParameters RestoreParameters { get; set; }
        [Dependency]
        public IFileSystem FileSystem { get; set; }
        [Dependency]
        public ScanParametersBackup ScanParameters { get; set; }
        [Dependency]
        public IOSHelper OsHelper { get; set; }
        [Dependency]
        public ILogger Logger { get; set; }

        /// <summary>
        /// Returns true when the item should be written, which is always the case for a missing
        /// target. Under Newer it is true only when the target is older: a target modified at 10:00
        /// with a source at 11:00 gives true, and equal times give false. An unknown rule throws.
        /// </summary>
        public bool CheckRestorationRule(IFileSystemInfo targetFile, DateTime sourceModificationDate)
        {
            if (targetFile.Exists)
            {
                switch (RestoreParameters.Options.RestoreRule)
                {
                    case RestoreRule.Newer:
                        return targetFile.ModificationDate < sourceModificationDate;

                    case RestoreRule.Overwrite:
                        return true;

                    case RestoreRule.Skip:
                        return false;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return true;
        }

        public string GetRestorePath(IFileSystemInfo fileInfo)
        {
            // The default destination is the item's original parent directory, used as is unless a
            // manual path is chosen; a blank manual path throws.
            string restorePath = FileSystem.Path.GetDirectoryName(fileInfo.FullName).NormalizePath();
            if (!RestoreParameters.Options.IsManualPath) return restorePath;
            if (string.IsNullOrWhiteSpace(RestoreParameters.RestorePath))
                throw new InvalidOperationException("Destination path cannot be empty");

            string containingDirectory = "";

            switch (OsHelper.OperationSystem)
            {
                case OperatingSystem.Windows:
                case OperatingSystem.WindowsServer:
                    // On Windows the source path is prefixed with an underscore and the drive
                    // colon is dropped, e.g. "C:\Data" becomes "_C\Data".
                    containingDirectory = "_" + (restorePath?.Replace(":", "") ?? "");
                    break;
                default:
                    // Other systems turn colons into underscores and drop leading separators, e.g.
                    // "/home/user" becomes "home/user", so the path is relative to the manual
                    // destination.
                    containingDirectory = restorePath?.Replace(':', '_').TrimStart('/', '\\') ?? "";
                    break;
            }

            var selection = RestoreParameters.Options.Selection
                ?.Where(dir => dir.State == SelectionItemState.Include)
                .ToList();

            // With exactly one included selection entry, the tree is rebuilt relative to that
            // root. For root "C:\Data" and item directory "C:\Data\Sub", rootName is "Data" and
            // the remainder is "Sub", so under destination "D:\Out" the result is
            // "D:\Out\Data\Sub". A selected volume restores straight into the destination.
            if (selection?.Count == 1 && selection.First() is var root)
            {
                if (root.Type == FileAttributeType.Directory && restorePath.PathStartsWith(root.ItemPath))
                {
                    var rootName = root.ItemPath.SplitDirectorySeparatorChar().LastOrDefault()
                        ?.Replace(':', '_');

                    containingDirectory = FileSystem.Path.Combine(rootName, restorePath?.Remove(0, root.ItemPath.Length).TrimStart('/', '\\'));
                }
                else if (root.Type == FileAttributeType.Volume)
                {
                    containingDirectory = "";
                }
            }

            return FileSystem.Path.Combine(RestoreParameters.RestorePath, containingDirectory);
        }

        /// <summary>
        /// Returns true to skip an item: for null input, for anything under an excluded selection
        /// path, for anything the filter rejects, and for reparse points when those are excluded.
        /// </summary>
        public bool ToIgnore(IFileSystemInfo fsi, FilterMatcher filterMatcher)
        {
            if (fsi == null) return true;

            // Filter excluded data from selection (need special exclusion outside scan patterns or filters)
            if (RestoreParameters.Options.Selection
                .Where(s => s.Excluded)
                .Any(e => fsi.FullName.PathStartsWith(e.ItemPath)))
                return true;

            // Apply backup filter while explorign folders
            if (!filterMatcher(fsi))
                return true;

            // CHeck reparse points files and directories
            if (RestoreParameters.Options.ExcludeReparsePointFiles && fsi.IsReparsePoint)
                return true;

            return false;
        }
    }
}
