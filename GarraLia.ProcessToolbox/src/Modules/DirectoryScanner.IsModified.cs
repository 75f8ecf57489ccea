using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.ProcessToolbox.Modules
{
    public partial class DirectoryScanner
    {
        /// <summary>
        /// A file is modified when it must be backed up again: it is forced (VSS component or
        /// systematic extension), its catalog entry holds no content hash, its size or
        /// modification date differs from the catalog, or its permissions changed since the last
        /// backup. ShouldForceBackup runs first for every file because it also marks the
        /// matching VSS component as selected.
        /// </summary>
        private bool IsModified(IFileInfo fileSystemInfo, IFileInfo databaseInfo)
        {
            return ShouldForceBackup(fileSystemInfo.FullName)
                   || databaseInfo.Hash == null
                   || fileSystemInfo.Size != databaseInfo.Size
                   || fileSystemInfo.ModificationDate != databaseInfo.ModificationDate
                   || IsPermissionModified(databaseInfo);
        }

        /// <summary>
        /// A folder is modified when permissions are saved and its catalog entry holds no hash,
        /// when its modification date differs from the catalog, or when its permissions changed
        /// since the last backup. Without saved permissions folders carry no hash.
        /// </summary>
        private bool IsModified(IDirectoryInfo fileSystemInfo, IDirectoryInfo databaseInfo)
        {
            return (BackupParameters.SavePermissions && databaseInfo.Hash == null)
                   || fileSystemInfo.ModificationDate != databaseInfo.ModificationDate
                   || IsPermissionModified(databaseInfo);
        }
    }
}
