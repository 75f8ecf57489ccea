/*
 * Looks up folders, files, groups and backup metadata in a SQLite catalogue through Dapper,
 * choosing each SQL statement by the schema version returned by GetDbUserVersion so that older
 * databases can still be read. Whether an item counts as restorable is decided by joining its
 * State to FileStates.IsRestorable; some older schemas also accept groups in state 57 or use the
 * IsErrorState and IsWarningState SQL functions instead. The only shared state is the connection
 * and version lookup inherited from ItemBaseRepository. Most methods return Dapper's buffered
 * results, while GetRoots and GetBackupInfos are iterators that run their query only when
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Data;
using GarroTia.RemotingSharedLib.Data.RestoreSet;
using GarroTia.RemotingSharedLib.Database.Tables;
using GarroTia.Utils.Extensions.Collections;
using Dapper;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.DataAccess.Repositories
{
    /// <summary>
    /// Every method here asks GetDbUserVersion again on each call before building its SQL, so the
    /// statement used always follows the database currently behind GetDbConnection.
    /// </summary>
    internal class ClientItemsRepository : ItemBaseRepository, IClientItemsRepository
    {
        public ClientItemsRepository(SqliteBaseRepository sqliteRepository)
            : base(sqliteRepository)
        {
        }

        /// <summary>
        /// Returns top-level folders, those with no ParentId, sorted by FullName.
        /// </summary>
        public IEnumerable<IDirectoryInfo> GetRoots()
        {
            string statement = string.Empty;
            // Schemas below 10 are queried without the State column; from 10 on, State is selected
            // as well.
            if (GetDbUserVersion() < 10)
            {
                statement = "SELECT Id,ParentId,FullName FROM Folders " +
                            " WHERE ParentId IS NULL " +
                            " ORDER BY FullName";
            }
            else
            {
                statement ="SELECT fl.Id,ParentId,FullName,State FROM Folders fl"+ 
                    " WHERE ParentId IS NULL " +
                    " ORDER BY FullName";
            }
            // With buffered set to false and the method written as an iterator, nothing runs until
            // the caller enumerates, and rows are read one by one from an open reader rather than
            // loaded into a list first.
            IEnumerable<DapperItemWrapper> items = GetDbConnection()
                .Query<DapperItemWrapper>(statement, buffered: false);

            foreach (var dapperItem in items)
            {
                var item = dapperItem.GetItem();
                // The as cast yields null for any wrapped item that is not an IDirectoryInfo, so
                // callers can receive null entries.
                yield return item as IDirectoryInfo;
            }
        }

        /// <summary>
        /// Searches restorable files whose FileName contains the given text, treating * and ? as
        /// wildcards and every other character literally.
        /// </summary>
        public IEnumerable<IFileInfo> GetAllSavedItemsByName(string search)
        {
            // The order of the replacements matters: ! is doubled first so that the escapes added
            // next are not escaped again, and % and _ are escaped before * and ? become % and _.
            // For example, a_b* becomes a!_b% and then %a!_b%%, which matches a literal a_b
            // followed by anything.
            string name =
                "%" + search.Replace("!", "!!").Replace("%", "!%").Replace("_", "!_").Replace("*", "%").Replace("?", "_")
                +
                "%";
            // Used from schema 18 on: the LEFT JOIN keeps files whose folder row is missing
            // (ParentFullName is then null), and BackupAttribute is also selected.
            var statementFile =
                "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute "
                +
                " FROM Files fi " +
                " LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                " WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";


            long userVersion = GetDbUserVersion();
            // Below 17 an INNER JOIN drops files without a matching folder; version 17 switches to
            // the LEFT JOIN but does not select BackupAttribute.
            if (userVersion < SchemaVersion.VERSION17)
            {
                statementFile =
                    "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed "
                    +
                    " FROM Files fi " +
                    " INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";
            }
            else if (userVersion < SchemaVersion.VERSION18)
            {
                statementFile =
                    "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed "
                    +
                    " FROM Files fi " +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";
            }

            // The query itself is buffered by Dapper, but the Select that unwraps and casts each
            // item runs lazily as the caller enumerates.
            var files = GetDbConnection().Query<DapperItemWrapper>(statementFile, new { Pattern = name })
                .Select(s => s.GetItem() as IFileInfo);
            return files;
        }

        /// <summary>
        /// Returns true if at least one file in one of the given states lies in a folder whose
        /// FullName starts with path; the LIMIT 1 stops the search at the first match.
        /// </summary>
        public bool DirectoryContainsItems(string path, List<FileState> states)
        {
            List<long> ids = new List<long>();
            // Dapper expands the list parameters used with IN into one SQL parameter per element.
            var result = GetDbConnection().Query("SELECT 1 FROM Files inner join Folders on Files.ParentId=Folders.Id " +
                                                 " WHERE  Folders.FullName LIKE @Path AND " +
                                                 " Files.State IN @States AND " +
                                                 " Files.Id NOT IN  @Ids " +
                                                 " LIMIT 1",
               
                new
                {
                    Path = path + "%",
                    States = states,
                    Ids = ids
                });
            return result.Any();
        }

        /// <summary>
        /// Same prefix test as the other overload, but any file counts regardless of its state.
        /// </summary>
        public bool DirectoryContainsItems(string path)
        {
            var result = GetDbConnection().Query("SELECT 1 FROM Files inner join Folders on Files.ParentId=Folders.Id " +
                                                 " WHERE Folders.FullName LIKE @Path " +
                                                 " LIMIT 1",

                new
                {
                    Path = path + "%"
                });
            return result.Any();
        }

        public bool HasRestorableItems(string path)
        {
            // Query<long?> with FirstOrDefault gives null when no row comes back, so the result is
            // true only if the shared statement returns a row with a non-null first column.
            long? result =
                GetDbConnection().Query<long?>(DapperSavesetRequests.HasRestorableFilesByParentPath, new {Path = path + "%"})
                    .FirstOrDefault();
            return result.HasValue;
        }

        public bool HasRestorableItems(long parentId)
        {
            // Wraps the single id in a list so that the same ParentIds statement serves both
            // overloads.
            return HasRestorableItems(new List<long> { parentId });
        }

        public bool HasRestorableItems(IEnumerable<long> parentIds)
        {
            long? result =
                GetDbConnection()
                    .Query<long?>(DapperSavesetRequests.HasRestorableFilesByParentIds, new { ParentIds = parentIds  })
                    .FirstOrDefault();
            return result.HasValue;
        }

        /// <summary>
        /// Returns ids of child folders whose state is 0 or restorable; a null parentId returns the
        /// root folders.
        /// </summary>
        public IEnumerable<long> GetRestorableFolderIdsByParentId(long? parentId)
        {
            IEnumerable<long> ids = Enumerable.Empty<long>();
            // Two statements are needed because ParentId=@ParentId never matches NULL in SQL, so
            // roots require IS NULL.
            if (parentId.HasValue)
            {
                 ids =
                    GetDbConnection()
                        .Query<long>("SELECT fl.Id from Folders fl " +
                                     " INNER JOIN FileStates fs ON fl.State=fs.Id " +
                                     " WHERE fl.ParentId=@ParentId AND " 
                                     + " (fs.Id = 0 OR fs.IsRestorable=1) "

                          , new { ParentId = parentId.Value });
            }
            else
            {
                 ids =
                    GetDbConnection()
                        .Query<long>("SELECT fl.Id from Folders fl " +
                                     " INNER JOIN FileStates fs ON fl.State=fs.Id " +
                                     " WHERE fl.ParentId is NULL AND " 
                                     + " (fs.Id = 0 OR fs.IsRestorable=1) "
);
            }

            return ids;
        }

        /// <summary>
        /// Returns ids of child groups, or of root groups when parentId is null; schemas below 13
        /// are treated as having no groups.
        /// </summary>
        public IEnumerable<long> GetGroupsIdByParentId(long? parentId)
        {
            IEnumerable<long> groupIds = Enumerable.Empty<long>();

            if (GetDbUserVersion() < SchemaVersion.VERSION13)
            {
                return groupIds;
            }
            
            // The IS operator compares like = but also matches NULL to NULL, so a single statement
            // covers both the root and child cases.
            groupIds = GetDbConnection()
                        .Query<long>("SELECT Id FROM Groups WHERE ParentId IS @ParentId", new { ParentId = parentId});
            return groupIds;
        }

        /// <summary>
        /// Reports how many restorable files belong to the group and their total Size; both outputs
        /// are set on every path, and to 0 on schemas below 13.
        /// </summary>
        public void GetRestorableCountforGroup(long? id, out int count, out long size)
        {
            if (GetDbUserVersion() < SchemaVersion.VERSION13)
            {
                count = 0;
                size = 0;
                return;
            }

            // An aggregate without GROUP BY always yields one row, and ifnull makes Size 0 rather
            // than NULL when no file matches; a null id matches no GroupId, which gives 0 and 0.
            var result = GetDbConnection()
                .Query("SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size  " +
                       "FROM Files " +
                       "INNER JOIN FileStates on FileStates.Id = Files.State " +
                       "WHERE Files.Id IN " +
                       "(SELECT FileId FROM GroupFiles gf WHERE gf.GroupId = @groupId) " +
                       "AND FileStates.IsRestorable=1", new {groupId = id}).FirstOrDefault();

            // SQLite returns Count as a 64-bit integer, hence the cast to int for the out
            // parameter.
            count = result != null ? (int)result.Count : 0;
            size = result != null ? result.Size : 0;
        }

        /// <summary>
        /// Returns child groups that are restorable under parentId, or all root groups when
        /// parentId is null.
        /// </summary>
        public IEnumerable<GroupItem> GetRestorableGroupsByParentId(long? parentId)
        {
            IEnumerable<GroupItem> groupItems = Enumerable.Empty<GroupItem>();
            long userVersion = GetDbUserVersion();

            if (userVersion < SchemaVersion.VERSION13)
            {
                return groupItems;
            }

            if (parentId.HasValue)
            {

                string statementGroups = "SELECT VirtualPath, Groups.Name, ComponentFullPath " +
                                         " FROM Groups " +
                                         "  INNER JOIN FileStates on FileStates.Id = Groups.State " +
                                         " WHERE ParentId=@parentId AND FileStates.IsRestorable=1";
                // Schema 13 lacks ComponentFullPath, versions 14 through 17 also accept state 57,
                // and from 18 on only IsRestorable counts.
                if (userVersion < SchemaVersion.VERSION14)
                {
                    statementGroups = "SELECT VirtualPath, Groups.Name " +
                                      " FROM Groups " +
                                      "  INNER JOIN FileStates on FileStates.Id = Groups.State " +
                                      " WHERE ParentId=@parentId AND FileStates.IsRestorable=1";
                }
                else if (userVersion < SchemaVersion.VERSION18)
                {
                    statementGroups = "SELECT VirtualPath, Groups.Name, ComponentFullPath " +
                                      " FROM Groups " +
                                      "  INNER JOIN FileStates on FileStates.Id = Groups.State " +
                                      " WHERE ParentId=@parentId AND (Groups.State = 57 OR FileStates.IsRestorable=1)";
                }

                groupItems = GetDbConnection()
                    .Query<GroupItem>(statementGroups
                        , new {parentId = parentId.Value});
            }
            else
            {
                // Root groups are selected with no state filter; only schema 13 exactly leaves out
                // ComponentFullPath.
                groupItems = GetDbConnection()
                    .Query<GroupItem>(userVersion == SchemaVersion.VERSION13
                        ? "SELECT VirtualPath, Name FROM Groups " +
                          " WHERE ParentId is null"
                        : "SELECT VirtualPath, Name, ComponentFullPath FROM Groups " +
                          " WHERE ParentId is null");
            }

            return groupItems;
        }

        /// <summary>
        /// Returns the id of the restorable group at virtualPath, or null when no such group exists
        /// or the schema is below 13.
        /// </summary>
        public long? GetRestorableGroupIdByPath(string virtualPath)
        {
            long userVersion = GetDbUserVersion();
            if (userVersion < SchemaVersion.VERSION13)
            {
                return null;
            }

            // COLLATE NOCASE makes the path comparison ignore case for ASCII letters, for example
            // matching \Apps\X with \apps\x.
            string statement = "SELECT Groups.Id " +
                               " FROM Groups " +
                               "  INNER JOIN FileStates on FileStates.Id = Groups.State " +
                               " WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND FileStates.IsRestorable=1 ";
            if (userVersion < SchemaVersion.VERSION18)
            {
                // Before version 18 a group in state 57 is also accepted.
                statement = "SELECT Groups.Id " +
                            " FROM Groups " +
                            "  INNER JOIN FileStates on FileStates.Id = Groups.State " +
                            " WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND (Groups.State = 57 OR FileStates.IsRestorable=1) ";
            }
            
            // If several groups match, only the first row returned is used.
            long? id = GetDbConnection()
                .Query<long?>(statement
                    , new {VirtualPath = virtualPath})
                .FirstOrDefault();
            return id;
        }

        /// <summary>
        /// Yields one VssBackupMetadata for each BackupInfos row, lazily as the caller enumerates.
        /// </summary>
        public IEnumerable<VssBackupMetadata> GetBackupInfos()
        {
            // Before schema 19 rows carry no Id, so Guid.Empty is used and the stored document
            // comes from VssDoc rather than Parameters.
            if (GetDbUserVersion() < SchemaVersion.VERSION19)
            {
                foreach (dynamic binfo in GetDbConnection().Query("SELECT VssDoc " +
                                                                          "FROM BackupInfos; "))
                {
                    yield return new VssBackupMetadata(Guid.Empty,binfo.VssDoc);
                }
                yield break;
            }

            foreach (dynamic binfo in GetDbConnection().Query("SELECT Id, Parameters " +
                                                                      "FROM BackupInfos; "))
            {
                // Because binfo is dynamic, the Guid constructor overload is chosen at run time
                // from the type of the stored Id value.
                yield return new VssBackupMetadata(new Guid(binfo.Id), binfo.Parameters);
            }
        }

        /// <summary>
        /// Returns the group at virtualPath together with all of its descendant groups that have
        /// files and are restorable, each paired with its id.
        /// </summary>
        public IEnumerable<Tuple<long, GroupItem>>
            GetRestorableGroupComponentsByPath(string virtualPath)
        {
            long userVersion = GetDbUserVersion();
            if (userVersion < SchemaVersion.VERSION13)
            {
                return Enumerable.Empty<Tuple<long, GroupItem>>();
            }

            // The recursive CTE starts from the group whose VirtualPath matches exactly, with case
            // counting here, then repeatedly adds groups whose parentId is an id already
            // collected; UNION removes duplicate rows.
            string statement =
                "WITH RECURSIVE "
                + "parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) AS ( "
                + "SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State " +
                " FROM Groups WHERE VirtualPath=@VirtualPath " +
                "UNION " +
                "SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State " +
                " FROM Groups i JOIN parents p " +
                "ON i.parentId = p.id)" +
                " SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath " +
                " FROM parents " +
                "  INNER JOIN FileStates ON FileStates.Id = parents.State " +
                " WHERE parents.Id IN " +
                " (SELECT DISTINCT GroupId FROM GroupFiles) " +
                " AND FileStates.IsRestorable=1";

            // Before schema 18, groups in state 57 pass the filter as well.
            if (userVersion < SchemaVersion.VERSION18)
            {
                statement =
                    "WITH RECURSIVE "
                    + "parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) AS ( "
                    + "SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State " +
                    " FROM Groups WHERE VirtualPath=@VirtualPath " +
                    "UNION " +
                    "SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State " +
                    " FROM Groups i JOIN parents p " +
                    "ON i.parentId = p.id)" +
                    " SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath " +
                    " FROM parents " +
                    "  INNER JOIN FileStates ON FileStates.Id = parents.State " +
                    " WHERE parents.Id IN " +
                    " (SELECT DISTINCT GroupId FROM GroupFiles) AND (parents.State=57 OR FileStates.IsRestorable=1) ";
            }


            // The multi-map splits each row at VirtualPath, so the Id column before it becomes the
            // long and the remaining columns fill the GroupItem, with Tuple.Create pairing them.
            var groups = GetDbConnection()
                .Query<long, GroupItem, Tuple<long, GroupItem>>(statement, Tuple.Create,
                    new { VirtualPath = virtualPath }, splitOn: "VirtualPath")
                .ToList();
            foreach (var group in groups)
            {
                // GroupType is not selected from the database; it is derived from VirtualPath on
                // the materialized list so that the change stays on the returned objects.
                group.Item2.GroupType = CustomApplication.ParseVirtualPath(group.Item2.VirtualPath);
            }
            return groups
                .EmptyIfNull()
                ;
        }

        /// <summary>
        /// Returns leaf groups, meaning groups that no other group names as its parent, whose state
        /// is not restorable; schemas below 13 give an empty result.
        /// </summary>
        public IEnumerable<GroupItem> GetNotRestorableGroups()
        {
            long userVersion = GetDbUserVersion();
            if (userVersion < SchemaVersion.VERSION13)
            {
                return Enumerable.Empty<GroupItem>();
            }
            // The NOT null filter inside the subquery is required, because NOT IN against a list
            // that contains a NULL is never true and would drop every row.
            string statement =
                "SELECT Gr.Id, ParentId, VirtualPath, Gr.Name, State " +
                "FROM Groups Gr " +
                
                " INNER JOIN FileStates on FileStates.Id = Gr.State " +

                " WHERE " +
                "((NOT FileStates.IsRestorable=1) " +            
                " AND " +
                "Gr.id NOT IN (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";

            // Before schema 18 the state test uses the IsErrorState and IsWarningState SQL
            // functions instead of joining FileStates.
            if (userVersion < SchemaVersion.VERSION18)
            {
                statement =  "SELECT Id, ParentId, VirtualPath, Gr.Name, State " +
                                  "FROM Groups Gr " +
                                  " WHERE " +
                                  "((IsErrorState(Gr.State) OR IsWarningState(Gr.State)) " +
                                  " AND " +
                                  "Gr.id NOT IN (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";
            }
            var groups = GetDbConnection()
                .Query<GroupItem>(statement).ToList()
                ;
            return groups;
        }
    }
}
