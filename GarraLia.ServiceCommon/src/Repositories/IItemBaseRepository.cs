using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using System;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.Repositories
{
    /// <summary>
    /// Queries shared by the client-side and service-side item databases.
    /// </summary>
    public interface IItemBaseRepository : IBaseRepository
    {
        /// <summary>
        /// A null parentId lists the top-level folders.
        /// </summary>
        IEnumerable<IDirectoryInfo> GetRestorableFoldersByParentId(long? parentId);

        IEnumerable<IFileInfo> GetUnprocessedFilesByParentId(long parentId);

        IEnumerable<IFileInfo> GetRestorableFilesByParentId(long parentId);

        /// <summary>
        /// Gets the file by path, only one file is returned
        /// even if the backup contains multiple files with the same path
        /// </summary>
        IFileInfo GetFileByPath(String fullname);

        /// <summary>
        /// Gets the restorable file by path, only one file is returned
        /// even if the backup contains multiple restorable files with the same path
        /// </summary>
        IFileInfo GetRestorableFileByPath(string fullname);

        /// <summary>
        /// Also returns the ids of the file's group and volume, null when it has none.
        /// </summary>
        IFileInfo GetFileById(long id, out long? groupId, out long? volumeId);

        IFileInfo GetFileById(long id);

        IFileInfo GetRestorableFileById(long id);

        IDirectoryInfo GetFolderByPath(string path);

        IDirectoryInfo GetFolderById(long id);

        /// <summary>
        /// Gives the file count and total file size of the snapshot through the out parameters.
        /// </summary>
        void GetSnapshotInfo(out long snapshotFileCount, out long snapshotFileSize);

        IEnumerable<IFileInfo> GetRestorableFiles();

        IEnumerable<Byte[]> GetRestorableFileHashes();

        IEnumerable<Byte[]> GetRestorableFolderHashes();

        List<DiskPackInfo> GetRestorableDiskPackInfos();

        bool IsUEFIBackup();

        long? GetGroupIdByPath(string virtualPath);

        IEnumerable<IFileInfo> GetNotRestorableFiles();

        IEnumerable<VirtualMachineInfo> GetRestorableVirtualMachines();

        /// <summary>
        /// vmGroupId is the group id of the virtual machine whose disks are listed.
        /// </summary>
        IEnumerable<IFileInfo> GetRestorableVirtualDisks(long vmGroupId);

        IEnumerable<IFileInfo> GetRestorableFilesForGroupId(long? groupId);
    }
}
