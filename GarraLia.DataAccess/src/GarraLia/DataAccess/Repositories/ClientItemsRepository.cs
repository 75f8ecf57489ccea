/*
 * Queries a database of folders, files and groups through Dapper to answer several questions:
 * which root folders exist, which restorable files match a name pattern, whether a folder path
 * holds files, and which groups are restorable, with their counts, sizes and descendants. Every
 * query runs on GetDbConnection from the base repository, and rows are mapped through wrapper
 * types that convert to the shared interfaces or GroupItem. Group queries first read the database
 * user version. Below 13 they return empty, null or zero without querying, and some pick different
 * SQL below 14 and below 18. Several methods return lazy sequences, so their SQL runs only when
 * the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.DataAccess.Repositories
{
    internal class ClientItemsRepository : ItemBaseRepository, IClientItemsRepository
    {
        #region constructors

        public ClientItemsRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository)
        {
        }

        #endregion constructors

        #region methods

        public IEnumerable<IDirectoryInfo> GetRoots()
        {
            const string sql = @"SELECT fl.* FROM Folders fl 
 WHERE fl.ParentId IS NULL 
 ORDER BY fl.FullName ";
            // With buffered false, rows are streamed from the open reader as the caller iterates
            // instead of being loaded into a list first. Because this is an iterator method,
            // nothing executes until enumeration starts.
            foreach (var p in GetDbConnection().Query<DapperDirectoryWrapper>(sql, buffered: false))
            {
                yield return p.GetItem();
            }
        }

        public IEnumerable<IFileInfo> GetAllSavedItemsByName(string search)
        {
            // Order matters here. The escape character is doubled first so escapes added later are
            // not doubled again. Literal % and _ are escaped before * and ? become SQL wildcards,
            // so those new wildcards stay active. Example: "a_b*.txt" becomes "a!_b%.txt", then
            // "%a!_b%.txt%" below.
            var pattern = search.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("*", "%").Replace("?", "_");
            var finalPattern = "%" + pattern + "%";
            // The LEFT JOIN keeps files whose folder row is missing, leaving FullName null for
            // them. The FileStates join keeps only files in a restorable state.
            const string sql = @" SELECT fi.*, fd.FullName 
 FROM Files fi 
 LEFT JOIN Folders fd ON fi.ParentId=fd.Id 
 INNER JOIN FileStates fs ON fi.State=fs.Id 
 WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";
            // The query itself is buffered, but the projection to IFileInfo happens lazily as the
            // result is enumerated.
            return GetDbConnection().Query<DapperFileWrapper>(sql, new {Pattern = finalPattern}).Select(s => s.GetItem());
        }

        public bool DirectoryContainsItems(string path, List<RemotingSharedLib.Business.SaveSetContent.FileState> states)
        {
            // This list stays empty, so it passes no ids to the NOT IN clause.
            var ids = new List<long>();
            const string sql =
                @" SELECT 1 FROM Files fi 
 INNER JOIN Folders fd ON fi.ParentId=fd.Id 
 WHERE fd.FullName LIKE @Path AND 
 fi.State IN @States AND 
 fi.Id NOT IN 
 @Ids 
 LIMIT 1";
            // Appending % makes this a prefix match on FullName, so files in the folder and in any
            // deeper folder count. LIMIT 1 lets Any stop after the first hit.
            return GetDbConnection().Query(sql, new {Path = path + "%", States = states, Ids = ids}).Any();
        }

        public bool DirectoryContainsItems(string path)
        {
            const string sql =
                @" SELECT 1 FROM Files fi 
 INNER JOIN Folders fd on fi.ParentId=fd.Id 
 WHERE fd.FullName LIKE @Path 
 LIMIT 1";
            return GetDbConnection().Query(sql, new {Path = path + "%"}).Any();
        }

        public bool HasRestorableItems(string path)
        {
            // The shared query returns at most one value here. With no row, FirstOrDefault gives
            // null, which means false. A NULL column value also reads as false.
            var result = GetDbConnection().Query<long?>(DapperSavesetRequests.HasRestorableFilesByParentPath, new { Path= path + "%" }).FirstOrDefault();
            return result.HasValue;
        }

        public bool HasRestorableItems(long parentId)
        {
            // Wraps the single id so both overloads share one query.
            return HasRestorableItems(new List<long>() {parentId});
        }

        public bool HasRestorableItems(IEnumerable<long> parentIds)
        {
            var result = GetDbConnection().Query<long?>(DapperSavesetRequests.HasRestorableFilesByParentIds, new { parentIds }).FirstOrDefault();
            return result.HasValue;
        }

        public IEnumerable<long> GetGroupsIdByParentId(long? parentId)
        {
            var result = Enumerable.Empty<long>();
            // The user version is read on every call. Databases below version 13 get an empty
            // result without any SQL being run.
            var userVersion = GetDbUserVersion();
            if (userVersion < 13)
            {
                return result;
            }

            // A null parentId returns the top-level groups, those with no parent.
            result = GetDbConnection().Query<long>(@"SELECT gp.Id FROM Groups gp 
                                                        WHERE gp.ParentId = @ParentId OR (@ParentId IS NULL AND gp.ParentId IS NULL)", new { ParentId = parentId });

            return result;
        }
        public void GetRestorableCountforGroup(long? id, out int count, out long size)
        {
            var userVersion = GetDbUserVersion();
            if ( userVersion < 13)
            {
                count = 0;
                size = 0;
                return;
            }

            // Wrapping the sum in ifnull keeps Size at 0 instead of NULL when no restorable file
            // matches. A null id never equals a GroupId, so it yields a count of 0.
            var result =  GetDbConnection().Query(@"SELECT Count(*) AS Count, ifnull(Sum(fi.Size),0) AS Size 
                                                        FROM Files fi 
                                                        INNER JOIN FileStates fs ON fs.Id = fi.State
                                                        WHERE fi.Id IN (SELECT gf.FileId FROM GroupFiles gf WHERE gf.GroupId = @groupId) AND fs.IsRestorable=1", new {groupId = id}).FirstOrDefault();
            // The result is a dynamic row. Count is cast to int, while Size is assigned as
            // returned.
            count = result != null ? (int) result.Count : 0;
            size =  result != null ? result.Size : 0;
        }
        public IEnumerable<IGroupInfo> GetRestorableGroupsByParentId(long? parentId)
        {
            var result = Enumerable.Empty<IGroupInfo>();
            var userVersion = GetDbUserVersion();
            if (userVersion < 13)
            {
                return result;
            }

            // With a parent id, only restorable children are listed. Without one, every top-level
            // group is returned and no state filter is applied.
            if (parentId.HasValue)
            {
                var sql =
                    @"SELECT gr.* FROM Groups AS gr 
  INNER JOIN FileStates fs ON fs.Id = gr.State 
  WHERE gr.ParentId=@parentId AND fs.IsRestorable=1";

                // Versions 14 through 17 also return groups in state 57 whatever their
                // IsRestorable flag. Version 13 and versions 18 and up filter on IsRestorable
                // alone.
                if (userVersion < 14)
                {
                    sql = @"SELECT gr.* FROM Groups AS gr 
  INNER JOIN FileStates fs ON fs.Id = gr.State 
  WHERE gr.ParentId=@parentId AND fs.IsRestorable=1";
                }
                else if (userVersion < 18)
                {
                    sql = @"SELECT gr.* FROM Groups AS gr 
  INNER JOIN FileStates fs ON fs.Id = gr.State 
  WHERE gr.ParentId=@parentId AND (gr.State = 57 OR fs.IsRestorable=1)";
                }
                result = GetDbConnection().Query<FileSystem.GroupInfoDbWrapper>(sql, new { parentId = parentId.Value });
            }
            else
            {
                result = GetDbConnection().Query<FileSystem.GroupInfoDbWrapper>(@"SELECT gr.* FROM Groups gr 
  WHERE gr.ParentId is null");
            }
            return result;
        }

        public long? GetRestorableGroupIdByPath(string virtualPath)
        {
            var userVersion = GetDbUserVersion();
            if (userVersion < 13)
            {
                return null;
            }

            // COLLATE NOCASE compares the path case-insensitively. FirstOrDefault returns null
            // when no restorable group matches.
            var sql = @"SELECT gp.Id FROM Groups gp 
                        INNER JOIN FileStates fs on fs.Id = gp.State 
                        WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND fs.IsRestorable=1 ";
            if (userVersion < 18)
            {
                sql = @"SELECT gp.Id FROM Groups gp 
  INNER JOIN FileStates fs on fs.Id = gp.State 
  WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND (gp.State = 57 OR fs.IsRestorable=1) ";
            }
            return GetDbConnection().Query<long?>(sql,
                new { VirtualPath = virtualPath }).FirstOrDefault();
        }
   

        /// <summary>
        /// The recursive query starts at the group with this VirtualPath and walks its descendants;
        /// UNION drops rows already seen. It keeps only groups that have GroupFiles rows and an
        /// accepted state. Version 13 omits ComponentFullPath, and versions below 18 also accept
        /// state 57. Being an iterator, the version check runs only on the first enumeration.
        /// </summary>
        public IEnumerable<Tuple<long, RemotingSharedLib.Business.Filesystem.GroupItem>> GetRestorableGroupComponentsByPath(string virtualPath)
        {
            var userVersion = GetDbUserVersion();
            if (userVersion < 13)
            {
                yield break;
            }

            var sql =
                @"WITH RECURSIVE parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) 
  AS 
  (SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State 
  FROM Groups 
  WHERE VirtualPath=@VirtualPath 
  UNION 
  SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State 
  FROM Groups i 
  JOIN parents p ON i.parentId = p.id) 
  SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath FROM parents 
  INNER JOIN FileStates ON FileStates.Id = parents.State 
  WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) 
  AND FileStates.IsRestorable=1 ";
            if (userVersion < 14)
            {
                sql = @"WITH RECURSIVE parents(id, parentId, VirtualPath, Name, State) 
  AS 
  (SELECT id, parentId, VirtualPath, Name, State 
  FROM Groups 
  WHERE VirtualPath=@VirtualPath 
  UNION 
  SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.State 
  FROM Groups i 
  JOIN parents p ON i.parentId = p.id) 
  SELECT parents.Id, VirtualPath, parents.Name FROM parents 
  INNER JOIN FileStates ON FileStates.Id = parents.State 
  WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) 
  AND (parents.State=57 OR FileStates.IsRestorable=1) ";
            }
            else if (userVersion < 18)
            {
                sql = @"WITH RECURSIVE parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) 
  AS 
  (SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State 
  FROM Groups 
  WHERE VirtualPath=@VirtualPath 
  UNION 
  SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State 
  FROM Groups i 
  JOIN parents p ON i.parentId = p.id) 
  SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath FROM parents 
  INNER JOIN FileStates ON FileStates.Id = parents.State 
  WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) 
  AND (parents.State=57 OR FileStates.IsRestorable=1) ";
            }
            var result = GetDbConnection().Query<FileSystem.GroupInfoDbWrapper>(sql,
                new { VirtualPath = virtualPath });
            

            foreach (var group in result)
            {
                yield return
                    new Tuple<long, RemotingSharedLib.Business.Filesystem.GroupItem>(group.Id, group.ToGroupItem());
            }

        }
        /// <summary>
        /// This returns leaf groups, meaning groups that no other group names as parent, that are
        /// in a state that cannot be restored. Below version 18 the state test uses the SQL
        /// functions IsErrorState and IsWarningState instead of FileStates. ToList runs the query
        /// right away.
        /// </summary>
        public IEnumerable<RemotingSharedLib.Business.Filesystem.GroupItem> GetNotRestorableGroups()
        {
            var userVersion = GetDbUserVersion();
            if (userVersion < 13)
            {
                return Enumerable.Empty<RemotingSharedLib.Business.Filesystem.GroupItem>();
            }

            var sql = @"SELECT Gr.* FROM Groups Gr 
INNER JOIN FileStates on FileStates.Id = Gr.State 
  WHERE ((NOT FileStates.IsRestorable=1) 
  AND Gr.id NOT IN (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";
            if (userVersion < 18)
            {
                sql = @"SELECT Gr.* FROM Groups Gr WHERE ((IsErrorState(Gr.State) OR IsWarningState(Gr.State)) 
  AND Gr.id NOT IN (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";
            }
            var result = GetDbConnection().Query<FileSystem.GroupInfoDbWrapper>(sql);
            return result.Select(p => p.ToGroupItem()).ToList();
        }
        #endregion methods
    }
}
