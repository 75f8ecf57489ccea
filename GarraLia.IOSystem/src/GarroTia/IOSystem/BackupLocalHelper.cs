/*
 * Helpers for backup targets: one checks whether the drive or share behind a path is reachable,
 * mapping it first, and the other derives a content file name from a header file name.
 */
using System;
using System.IO;
using GarroTia.IOSystem.Impersonation;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.ServiceLocation;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.IOSystem
{
    public static class BackupLocalHelper
    {
        public static bool IsLocalDriveConnected(string path)
        {
            // Any exception from drive mapping, path parsing or the checks below is caught, and
            // the method then returns false.
            try
            {
                ImpersonationProxy.RefreshDriveMappingCache();
                ImpersonationProxy.EnsureDriveMapped(path);

                string pathRoot = global::System.IO.Path.GetPathRoot(path);
                IFileSystem fileSystem = ServiceLocator.Current.GetInstance<IFileSystem>();
                // A UNC root such as \\server\share is checked as a directory; any other root,
                // including null, is matched against drives that report IsReady.
                if (pathRoot != null && pathRoot.StartsWith(@"\\"))
                {
                    // network drive/path
                    return fileSystem.Directory.Exists(false, pathRoot);
                }
                else
                {
                    // physical disk
                    foreach (DriveInfo physicalDrive in DriveInfo.GetDrives())
                    {
                        if (physicalDrive.IsReady && physicalDrive.Name.IsIdenticalPath(pathRoot))
                            return true;
                    }
                }
            }
            catch
            {
                // ignored
            }
            return false;
        }

        public static string GetContentFileName(string headerFile)
        {
            // Replaces every occurrence of header_, so header_0001.bak becomes content_0001.bak; a
            // name without it comes back unchanged.
            var contentFile = headerFile.Replace("header_", "content_");
            return contentFile;
        }
    }
}
