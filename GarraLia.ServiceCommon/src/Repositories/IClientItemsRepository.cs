/*
 * Adds only query methods to IItemBaseRepository. They cover root folders, search by name, checks
 * for restorable content, group and group-component lookups, and backup metadata for a snapshot's
 * items.
 */
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.Repositories
{
 
     public interface IClientItemsRepository :IItemBaseRepository
     {
        IEnumerable<IDirectoryInfo> GetRoots();

        IEnumerable<IFileInfo> GetAllSavedItemsByName(string search);

        /// <summary>
        /// With a list of FileState values, only items in those states count; the overload without
        /// it takes no state filter.
        /// </summary>
        bool DirectoryContainsItems(string path, List<FileState> states);

        bool DirectoryContainsItems(string path);

        bool HasRestorableItems(string path);

        IEnumerable<IGroupInfo> GetRestorableGroupsByParentId(long? parentId);

        long? GetRestorableGroupIdByPath(string path);

        /// <summary>
        /// HasRestorableItems is offered by path, by one parent id or by several parent ids.
        /// </summary>
        bool HasRestorableItems(long parentId);

        bool HasRestorableItems(IEnumerable<long> parentIds);

        IEnumerable<long> GetGroupsIdByParentId(long? parentId);
        /// <summary>
        /// Returns the file count and total file size through out parameters; the group id may be
        /// null.
        /// </summary>
        void GetRestorableCountforGroup(long? id, out int fileCount, out long fileSize);
         IEnumerable<VssBackupMetadata> GetBackupInfos();
         IEnumerable<System.Tuple<long,GroupItem>> GetRestorableGroupComponentsByPath(string virtualPath);
         IEnumerable<GroupItem> GetNotRestorableGroups();
    }
 }
