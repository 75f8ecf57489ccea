/*
 * Checks whether the drive or network share holding a backup path can be reached, checks that a
 * save set's local folder exists, turns header file names into content file names and resolves a
 * hash repository from the Unity container. Its dependencies are injected as Unity properties. The
 * reachability check swallows every exception and reports false.
 */
using System.IO;
using Unity;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.RemotingSharedLib.Unity;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.Communication.BackupLocal
{
    public class BackupLocalHelper
    {
        [Dependency]
        public IImpersonation Impersonation { get; set; }
        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Refreshes and maps drives first. For a UNC root (two leading backslashes) it tests the
        /// share directory with credential prompts suppressed. For a drive root it returns true
        /// only when a ready drive has a matching name, so "D:\backup" needs a ready "D:\".
        /// </summary>
        public bool IsLocalDriveConnected(string path)
        {
            try
            {
                Impersonation.RefreshDriveMappingCache();
                Impersonation.EnsureDriveMapped(path);
                var root = Path.GetPathRoot(path);
                if (root != null && root.StartsWith("\\\\"))
                {
                    using (Impersonation.SuppressPromptCredentials())
                    {
                        return FileSystem.Directory.Exists(false,root);
                    }
                }
                else
                {
                    var drives = DriveInfo.GetDrives();
                    foreach (var d in drives)
                    {
                        if (!d.IsReady) continue;
                        if (d.Name.PathEquals(root)) return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// True only for a non-empty path whose subfolder local\&lt;saveSetId&gt; exists; "E:\bk"
        /// with id 42 checks "E:\bk\local\42".
        /// </summary>
        public bool CheckValidLocalPath(string localPath, long saveSetId)
        {
            return !string.IsNullOrEmpty(localPath) && FileSystem.Directory.Exists(false, Path.Combine(localPath, "local", saveSetId.ToString()));
        }

        /// <summary>
        /// Replaces each "header_" in the string, so "header_3" becomes "content_3".
        /// </summary>
        public static string GetContentFileName(string headerFile)
        {
            return headerFile.Replace("header_", "content_");
        }

        /// <summary>
        /// Passes repositoryPath and cryptoService as ordered constructor arguments to the resolved
        /// repository.
        /// </summary>
        public IHashDataRepository<IHeaderIndexData> OpenHashRepository(string repositoryPath,ICryptoService cryptoService)
        {
            return Container.Resolve<IHashDataRepository<IHeaderIndexData>>(
                new OrderedParametersOverride(repositoryPath,cryptoService));
        }
    }
}
