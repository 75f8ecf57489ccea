/*
 * Write side of the snapshot item store, on top of IItemBaseRepository. It adds, updates and
 * removes files, folders, groups, disk packs, disks and volumes, and tracks each file's FileState
 * and processed flag. Most writes take an optional IDbTransaction, so callers can batch them in
 * one transaction from CreateDbTransaction or let each run alone. IServiceReportItemsRepository,
 * which ISaveSetRepository returns for report databases, adds cleanup steps and volume migration.
 */
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using System;
using System.Collections.Generic;
using System.Data;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IServiceItemsRepository : IItemBaseRepository
    {
        long AddFile(IFileInfo fileInfo, IDbTransaction transaction = null);

        long AddFolder(IDirectoryInfo directoryInfo, IDbTransaction transaction = null);

        /// <summary>
        /// The forReport flag chooses the cleanup variant used for report databases.
        /// </summary>
        void RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(bool forReport, IDbTransaction transaction = null);

        bool DirectoryContainsItems(string path, List<FileState> states);

        IFileInfo GetFileByName(long parentId, string filename);

        /// <summary>
        /// Works with SetProcessedState, the processed argument of UpdateFileState and
        /// GetNotProcessedItems; together they mark items as handled during a run and then list
        /// those left over.
        /// </summary>
        void InitializeProcessingState(IDbTransaction transaction = null);

        void UpdateFileInfo(long id, FileState state, DateTime backupDateUtc, IFileInfo fileInfo, IDbTransaction transaction = null);

        void UpdateFileStateAndTime(long id, FileState state, DateTime modificationDateUtc, IDbTransaction transaction = null);

        void UpdateFileState(long id, FileState state, bool processed, IDbTransaction transaction = null);

        void UpdateRestorableFileStates(FileState state, IDbTransaction trans = null);

        /// <summary>
        /// Unlike its neighbours, the transaction argument here has no default, so callers must
        /// pass one or an explicit null.
        /// </summary>
        void ChangeFileWithStateToState(FileState fromState, FileState toState, IDbTransaction trans);

        void UpdateFolderInfo(long id, FileState state, DateTime backupDateUtc, IDirectoryInfo directoryInfo, IDbTransaction transaction = null);

        void UpdateFolderState(long id, FileState state, IDbTransaction transaction = null);

        void SetProcessedState(long id, bool processed, IDbTransaction transaction = null);

        long Add(IFileSystemInfo item, IDbTransaction transaction = null);

        /// <summary>
        /// Each entry pairs a file with two nullable long ids.
        /// </summary>
        IEnumerable<Tuple<long?, long?, IFileInfo>> GetNotProcessedItems();

        /// <summary>
        /// The transaction comes first because a params array must be the last parameter; pass null
        /// to run without one.
        /// </summary>
        void DeleteFilesWithState(IDbTransaction iDbTransaction = null, params FileState[] fileStates);

        long AddGroup(long? parentId, GroupItem groupItem, IDbTransaction transaction = null);

        void AddGroupFile(long groupId, long fileId, IDbTransaction transaction = null);

        /// <summary>
        /// The nullable result lets the lookup report that no id was found.
        /// </summary>
        long? GetPackId(DiskPackInfo packInfo);

        long AddDiskPack(DiskPackInfo diskPack, IDbTransaction transaction = null);

        /// <summary>
        /// AddVolume returns the new volume id, while AddDisk returns nothing; both need the
        /// diskPackId that AddDiskPack returns.
        /// </summary>
        long AddVolume(VolumeInfo volume, long diskPackId, IDbTransaction transaction = null);

        void AddDisk(DiskInfo disk, long diskPackId, IDbTransaction transaction = null);

        bool DiskExists(string physicalName);

        void AddVolumeFile(long volumeId, long fileId, IDbTransaction transaction = null);

        long? GetVolumeId(string volumeName);

        /// <summary>
        /// Each setter works out and returns a ReportResult for its items, using the counting
        /// service; isBackup selects backup rather than restore handling.
        /// </summary>
        ReportResult SetBackupResultForGroups(bool isBackup, ICountingService countingService, IDbTransaction transaction = null);

        ReportResult SetBackupResultForVolumes(bool isBackup, ICountingService countingService, IDbTransaction transaction = null);

        void UpdateFileStateByHashRestorable(byte[] hash, FileState fileState, IDbTransaction transaction = null);

        void UpdateFolderStateByHashRestorable(byte[] hash, FileState fileState, IDbTransaction transaction = null);

        void UpdateGroup(long groupId, string name, string componentFullPath, IDbTransaction transaction = null);

        void UpdateGroupState(long groupId, FileState newState, IDbTransaction transaction = null);

        void UpdateVolumeState(long itemItemId, FileState itemState, IDbTransaction transaction = null);

        void UpdateVolume(VolumeInfo volume, IDbTransaction transaction = null);

        void UpdateDisk(DiskInfo diskInfo, IDbTransaction transaction = null);

        void SaveBackupInfos(IEnumerable<VssBackupMetadata> backupData , IDbTransaction transaction = null);

        void CleanRemovedItems(IDbTransaction transaction = null);
    }

    public interface IServiceReportItemsRepository : IServiceItemsRepository
    {
        /// <summary>
        /// Cleanup steps for report databases: remove files not processed in the run, and folders
        /// left empty with no state.
        /// </summary>
        void RemoveUnprocessedFiles(IDbTransaction transaction = null);

        void RemoveAllEmptyStatelessFolders(IDbTransaction transaction = null);

        /// <summary>
        /// Reads volume data from a client snapshot repository into this report repository.
        /// </summary>
        void MigrateVolumes(IClientItemsRepository itemRepository);
    }
}
