/*
 * Reads records of files, folders, groups, volumes and disk packs from a versioned SQL database
 * through Dapper, and turns them into the interfaces the rest of the program works with. Every
 * query method first asks GetDbUserVersion for the schema version. Starting from the newest SQL,
 * it swaps in an older statement when the version is below a threshold, so older databases are
 * read with only the columns and joins they support. Rows are mapped into DapperItemWrapper,
 * converted with GetItem and cast to the returned interface. Methods that return sequences are
 * mostly C# iterators, so their version check and query run only when the caller starts
 * enumerating.
 */
using Dapper;
using GarroTia.DataAccess.FileSystem;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.IOSystem;

namespace GarroTia.DataAccess.Repositories
{
    /// <summary>
    /// Public methods keep no state between calls: each one reads the schema version, picks its SQL
    /// and runs it on the connection from GetDbConnection, so they can be called in any order.
    /// </summary>
    internal class ItemBaseRepository : BaseRepository, IItemBaseRepository
    {
        /// <summary>
        /// Only forwards the SQLite repository to BaseRepository.
        /// </summary>
        public ItemBaseRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository) { }
        public IDirectoryInfo GetFolderByPath(string path)
        {
            // The default statement serves version 16 and later. It reads State and compares
            // FullName without COLLATE NOCASE, so matching follows the column's own collation
            // instead of being forced case-insensitive.
            var sql = "SELECT fl.Id,ParentId,FullName,State FROM Folders fl " +
                				" WHERE FullName=@path";
            var dbVersion = GetDbUserVersion();
            // Below version 10 the Folders table is read without State. Versions 10 to 15 add
            // State. Both older statements compare the path case-insensitively.
            if (dbVersion < 10)
            {
                sql = "SELECT Id,ParentId,FullName FROM Folders " +
                    " WHERE FullName=@path COLLATE NOCASE";
            }
            else if (dbVersion < 16)
            {
                sql = "SELECT fl.Id,ParentId,FullName,State FROM Folders fl " +
                    " WHERE FullName=@path COLLATE NOCASE";
            }
            // An empty result gives null, and so does an item that is not an IDirectoryInfo,
            // because of the as cast. If several rows match, only the first is used.
            return GetDbConnection().Query<DapperItemWrapper>(sql, new { path = path })?.FirstOrDefault()?.GetItem() as IDirectoryInfo;
        }

        public void GetSnapshotInfo(out long snapshotFileCount, out long snapshotFileSize)
        {
            // Counts restorable files that belong to no group and sums their sizes; the LEFT JOIN
            // leaves GroupId null only for ungrouped files. ifnull turns the sum of an empty set
            // from NULL into 0, so no matching files gives Count 0 and Size 0.
            var result = GetDbConnection().Query(
                  "SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files " +
                  "LEFT JOIN GroupFiles on Files.Id = GroupFiles.FileId " +
                  "JOIN FileStates ON FileStates.Id = Files.State " +
                  " WHERE FileStates.IsRestorable != 0 " +
                  "AND GroupId is null"
               ).FirstOrDefault();
            // The row is dynamic, so Count and Size are bound at run time. The null checks cover a
            // missing row by giving 0.
            snapshotFileCount = result?.Count ?? 0;
            snapshotFileSize = result?.Size ?? 0;
        }

        public IFileInfo GetFileByPath(string fullname)
        {
            // Version 18 and later also read BackupAttribute. Folders is LEFT JOINed, but the
            // WHERE test on fd.FullName still drops files with no folder row, so only files under
            // a matching folder are found.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
            " FROM Files fi " +
                "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                " WHERE fi.FileName=@filename and fd.FullName=@path";
            var dbVersion = GetDbUserVersion();
            // Before version 17 the join to Folders is INNER. Version 17 switches to LEFT JOIN but
            // still lacks BackupAttribute, which only the default statement reads.
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " WHERE fi.FileName=@filename and fd.FullName=@path";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " WHERE fi.FileName=@filename and fd.FullName=@path";
            }
            // The directory part is forced to end with the platform separator before it is
            // compared with Folders.FullName. For example, on Windows C:\data\a.txt gives path
            // C:\data\ and filename a.txt, so only folder rows stored in that trailing-separator
            // form match.
            var directoryPath = FileSystem.Path.GetDirectoryName(fullname).EnsureEndsWith(System.IO.Path.DirectorySeparatorChar);
            var fileName = FileSystem.Path.GetFileName(fullname);
            // Dapper binds @path and @filename by name from the anonymous object, and these names
            // are used in every version of the SQL.
            return GetDbConnection().Query<DapperItemWrapper>(sql, new
            {
                path = directoryPath,
                filename = fileName,
            })?.FirstOrDefault()?.GetItem() as IFileInfo;
        }

        public IFileInfo GetRestorableFileByPath(string fullname)
        {
            // Same lookup as GetFileByPath, narrowed by an INNER JOIN on FileStates to rows whose
            // state has IsRestorable=1. A file whose State matches no FileStates row is never
            // returned.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.FileName=@filename AND fd.FullName=@path AND fs.IsRestorable=1";
            var dbVersion = GetDbUserVersion();
            // The version thresholds match GetFileByPath: INNER JOIN on Folders before 17, LEFT
            // JOIN at 17, and BackupAttribute from 18.
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.FileName=@filename AND fd.FullName=@path AND fs.IsRestorable=1";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.FileName=@filename AND fd.FullName=@path AND fs.IsRestorable=1";
            }
            // Splits the path exactly as GetFileByPath does, so a path found by one method is
            // looked up the same way by the other.
            var directoryPath = FileSystem.Path.GetDirectoryName(fullname).EnsureEndsWith(System.IO.Path.DirectorySeparatorChar);
            var fileName = FileSystem.Path.GetFileName(fullname);
            return GetDbConnection().Query<DapperItemWrapper>(sql, new
            {
                path = directoryPath,
                filename = fileName,
            })?.FirstOrDefault()?.GetItem() as IFileInfo;
        }

        /// <summary>
        /// Convenience overload that discards the group and volume ids.
        /// </summary>
        public IFileInfo GetFileById(long id)
        {
            long? groupId;
            long? volumeId;
            return GetFileById(id, out groupId, out volumeId);
        }

        public IFileInfo GetFileById(long id, out long? groupId, out long? volumeId)
        {
            // The default statement serves version 19 and later and also LEFT JOINs VolumeFiles to
            // report the volume holding the file. A file linked to several groups or volumes
            // produces several rows, and only the first is used.
            var sql = "SELECT fi.Id, fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute, gf.GroupId, vf.VolumeId" +
                " FROM Files fi" +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId" +
                    " LEFT JOIN VolumeFiles vf ON fi.Id=vf.FileId" +
                    " WHERE fi.Id=@id";
            var dbVersion = GetDbUserVersion();
            // Before 13 there is no group link. Versions 13 to 16 add gf.GroupId with an INNER
            // JOIN on Folders, 17 switches to LEFT JOIN, and 18 adds BackupAttribute. Statements
            // without a GroupId or VolumeId column leave those wrapper properties unmapped by
            // Dapper.
            if (dbVersion < 13)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                    " FROM Files fi " +
                        "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                        " WHERE fi.Id=@id";
            }
            else if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed, gf.GroupId " +
                    " FROM Files fi " +
                        "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                        " LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
                        " WHERE fi.Id=@id";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed, gf.GroupId " +
                    " FROM Files fi " +
                        "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                        " LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
                        " WHERE fi.Id=@id";
            }
            else if (dbVersion < 19)
            {
                sql = "SELECT fi.Id, fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute, gf.GroupId" +
                    " FROM Files fi" +
                        " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                        " LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
                        " WHERE fi.Id=@id";
            }
            var dapperItemWrapper = GetDbConnection()
                   .Query<DapperItemWrapper>(sql, new { id })
                   ?.FirstOrDefault();
            // Both out parameters are assigned even when no row matches; the null-conditional
            // access then yields null.
            groupId = dapperItemWrapper?.GroupId;
            volumeId = dapperItemWrapper?.VolumeId;
            // The item is cast to FileInfoDbWrapper rather than just IFileInfo, so an item of any
            // other type comes back as null.
            return dapperItemWrapper?.GetItem() as FileInfoDbWrapper;
        }

        public IFileInfo GetRestorableFileById(long id)
        {
            // Looks up a file by its Id but returns it only when its state is restorable.
            // GetRestorableDiskPackInfos treats a null from here as a missing volume file.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.Id=@id AND fs.IsRestorable=1";
            var dbVersion = GetDbUserVersion();
            // Same thresholds as the path-based lookups: INNER JOIN on Folders before 17, LEFT
            // JOIN at 17, BackupAttribute from 18.
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.Id=@id AND fs.IsRestorable=1";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fi.Id=@id AND fs.IsRestorable=1";
            }
            return GetDbConnection().Query<DapperItemWrapper>(sql, new { id })?.FirstOrDefault()?.GetItem() as IFileInfo;
        }

        public IEnumerable<IDirectoryInfo> GetRestorableFoldersByParentId(long? parentId)
        {
            var sql = string.Empty;
            // Before version 10 folders have no State, so every child folder is returned without a
            // restore filter.
            if (GetDbUserVersion() < 10)
            {
                // A null parentId needs its own statement because ParentId=@parentId with a NULL
                // value is never true in SQL. The "is null" form lists the top-level folders.
                sql = parentId.HasValue
                    ? "SELECT Id,ParentId,FullName FROM Folders " +
                        " WHERE ParentId=@parentId" +
                        " ORDER BY FullName"
                    : "SELECT Id,ParentId,FullName FROM Folders " +
                        " WHERE ParentId is null" +
                        " ORDER BY FullName";
            }
            else
            {
                // From version 10 a folder is listed when its state row has Id 0 or is restorable.
                // The INNER JOIN drops folders whose State matches no FileStates row. Results are
                // sorted by FullName.
                sql = parentId.HasValue
                    ? "SELECT fl.Id,ParentId,FullName,State FROM Folders fl " +
                        " INNER JOIN FileStates fs ON fl.State=fs.Id " +
                        " WHERE ParentId=@parentId AND (fs.Id = 0 OR fs.IsRestorable=1)" +
                        " ORDER BY FullName"
                    : "SELECT fl.Id,ParentId,FullName,State FROM Folders fl " +
                        " INNER JOIN FileStates fs ON fl.State=fs.Id " +
                        " WHERE ParentId is NULL AND (fs.Id = 0 OR fs.IsRestorable=1)" +
                        " ORDER BY FullName";
            }
            // With buffered: false, rows are read from the data reader as the iterator advances.
            // Because this is an iterator, the query itself starts only on the first MoveNext.
            // EmptyIfNull guards against a null sequence.
            var result = GetDbConnection().Query<DapperItemWrapper>(sql, new { parentId = parentId }, buffered: false).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IDirectoryInfo;
        }

        public IEnumerable<IFileInfo> GetUnprocessedFilesByParentId(long parentId)
        {
            // Returns the files of one folder whose Processed flag is 0, whatever their state.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute" +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " WHERE fi.ParentId=@parentId AND Processed=0";
            var dbVersion = GetDbUserVersion();
            // INNER JOIN on Folders before 17, LEFT JOIN at 17; only version 18 and later read
            // BackupAttribute.
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed" +
                " FROM Files fi " +
                    "INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " WHERE fi.ParentId=@parentId AND Processed=0";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed" +
                " FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " WHERE fi.ParentId=@parentId AND Processed=0";
            }
            // Streams rows unbuffered, so the connection's reader stays in use until the caller
            // finishes enumerating.
            var result = GetDbConnection().Query<DapperItemWrapper>(sql, new { parentId = parentId }, buffered: false).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IFileInfo;
        }

        public IEnumerable<IFileInfo> GetRestorableFilesByParentId(long parentId)
        {
            // The default statement serves version 18 and later. It returns restorable files in
            // one folder that belong to no group, because the LEFT JOIN leaves GroupId null only
            // for ungrouped files. Grouped files are reachable through
            // GetRestorableFilesForGroupId.
            var sql =    "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute" +
                " FROM Files fi" +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id" +
                    " LEFT JOIN GroupFiles on GroupFiles.FileId = fi.Id" +
                    " WHERE fi.ParentId=@parentId AND fs.IsRestorable=1" +
                    "   AND GroupFiles.GroupId IS null";
            var dbVersion = GetDbUserVersion();
            // Below 13 there is no GroupFiles check, so all restorable files of the folder are
            // returned. Versions 13 to 16 add the group exclusion with an INNER JOIN on Folders,
            // and 17 switches to LEFT JOIN.
            if (dbVersion < 13)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed" +
                    " FROM Files fi " +
                        "INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                        " INNER JOIN FileStates fs ON fi.State=fs.Id" +
                        " WHERE fi.ParentId=@parentId AND fs.IsRestorable=1";
            }
            else if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed" +
                " FROM Files fi" +
                    " INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id" +
                    " LEFT JOIN GroupFiles on GroupFiles.FileId = fi.Id" +
                    " WHERE fi.ParentId=@parentId AND fs.IsRestorable=1" +
                    "   AND GroupFiles.GroupId IS null";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed" +
                " FROM Files fi" +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " INNER JOIN FileStates fs ON fi.State=fs.Id" +
                    " LEFT JOIN GroupFiles on GroupFiles.FileId = fi.Id" +
                    " WHERE fi.ParentId=@parentId AND fs.IsRestorable=1" +
                    "   AND GroupFiles.GroupId IS null";
            }
            var result = GetDbConnection().Query<DapperItemWrapper>(sql, new { parentId = parentId }, buffered: false).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IFileInfo;
        }

        public IEnumerable<IFileInfo> GetRestorableFilesForGroupId(long? groupId)
        {
            // Files is joined a second time through gf.FileId to read the state. That is the same
            // file as fi, so FileStates.IsRestorable tests fi's own state. The INNER JOIN on
            // Groups makes the LEFT JOIN on GroupFiles act as inner, so only files linked to an
            // existing group appear.
            var sql =  "SELECT fi.Id, fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute,gf.GroupId" +
                " FROM Files fi" +
                    " INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " LEFT  JOIN GroupFiles gf ON gf.FileId = fi.Id" +
                    " INNER JOIN Groups on Groups.Id = gf.GroupId" +
                    " INNER JOIN Files on Files.Id = gf.FileId" +
                    " INNER JOIN FileStates on FileStates.Id = Files.State" +
                    " WHERE gf.GroupId=@groupId AND FileStates.IsRestorable=1";
            // This method is not an iterator, so the version check runs at call time, and below 13
            // an empty sequence is returned without a query. A null groupId matches nothing, since
            // gf.GroupId=NULL is never true.
            var dbVersion = GetDbUserVersion();
            if (dbVersion < 13)
                return Enumerable.Empty<IFileInfo>();
            else if (dbVersion < 18)
            {
                // Versions 13 to 17 use the same joins without BackupAttribute. Folders stays
                // INNER JOINed here in every version.
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,gf.GroupId" +
                    " FROM Files fi" +
                        " INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                        " LEFT  JOIN GroupFiles gf ON gf.FileId = fi.Id" +
                        " INNER JOIN Groups on Groups.Id = gf.GroupId" +
                        " INNER JOIN Files on Files.Id = gf.FileId" +
                        " INNER JOIN FileStates on FileStates.Id = Files.State" +
                        " WHERE gf.GroupId=@groupId AND FileStates.IsRestorable=1";
            }
            var result = GetDbConnection().Query<DapperItemWrapper>(sql, new { groupId = groupId }, buffered: false).EmptyIfNull();
            // The unbuffered rows are read lazily as the caller enumerates the Select.
            return result.Select(item => item.GetItem() as IFileInfo);
        }

        public IEnumerable<IFileInfo> GetRestorableFiles()
        {
            // Every restorable file in the database, across all folders and groups.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
                "FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    "INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    "WHERE fs.IsRestorable=1";
            var dbVersion = GetDbUserVersion();
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                "FROM Files fi " +
                    "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                    "INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    "WHERE fs.IsRestorable=1";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                "FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    "INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    "WHERE fs.IsRestorable=1";
            }
            // This query is buffered, so all rows are loaded into memory when the iterator first
            // advances and are then handed out one at a time.
            var result = GetDbConnection().Query<DapperItemWrapper>(sql).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IFileInfo;
        }

        public IEnumerable<IFileInfo> GetNotRestorableFiles()
        {
            // Mirror of GetRestorableFiles with IsRestorable=0. Files whose State matches no
            // FileStates row appear in neither list.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
                "FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    "INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    "WHERE fs.IsRestorable=0";
            var dbVersion = GetDbUserVersion();
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                "FROM Files fi " +
                    "INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                    "INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    "WHERE fs.IsRestorable=0";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                "FROM Files fi " +
                    "LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                    "INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    "WHERE fs.IsRestorable=0";
            }
            var result = GetDbConnection().Query<DapperItemWrapper>(sql).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IFileInfo;
        }

        public IEnumerable<byte[]> GetRestorableFileHashes()
        {
            // Reads the Hash of every restorable file with no version branch, so each schema
            // version queried must have Hash and FileStates. Equal hashes are returned once per
            // file.
            var result = GetDbConnection().Query<byte[]>(" SELECT fi.Hash FROM Files fi INNER JOIN FileStates fs ON fi.State=fs.Id " +
                    " WHERE fs.IsRestorable=1").EmptyIfNull();
            foreach (var item in result)
                yield return item;
        }

        public List<DiskPackInfo> GetRestorableDiskPackInfos()
        {
            // Read once before the loop; it decides, for every pack, whether volumes come from the
            // older single-file layout or from VolumeFiles.
            var dbVersion = GetDbUserVersion();
            // Each DiskPacks row becomes a DiskPackInfo. Disks and volumes are then loaded pack by
            // pack, with diskPackInfo supplying @Id through its Id property.
            var diskPackInfos = GetDbConnection()
                .Query<DiskPackInfo>("SELECT Id, Name FROM DiskPacks").ToList();
            // Counter for the ids given to volumes built in code before version 19. It is declared
            // outside the pack loop, so ids run 1, 2, 3 and on across all packs of one call.
            long id = 1;
            // Holds the last volume seen whose GptType is the system partition GUID; it is
            // declared outside the pack loop.
            VolumeInfo gptVolumeEsp = null;
            foreach (var diskPackInfo in diskPackInfos)
            {
                // Signature is aliased to SignatureString so that Dapper maps it onto that
                // property.
                diskPackInfo.DiskInfos = GetDbConnection()
                    .Query<DiskInfo>("SELECT PhysicalName, DiskPackId, PartitionStyle, FriendlyName, Size, Flags, Signature as SignatureString, IsDynamic" +
                            " FROM Disks" +
                            " WHERE DiskPackId=@Id", diskPackInfo)
                    .ToList();

                // Before version 19 each Volumes row carries at most one FileId. It is read into
                // VolumeInfo_U18 and converted to VolumeInfo here.
                if (dbVersion < 19)
                {
                    var volumeInfos = GetDbConnection()
                   .Query<VolumeInfo_U18>("SELECT * FROM Volumes" +
                           " WHERE DiskPackId=@Id", diskPackInfo)
                       .ToList();
                    // The ToList at the end forces this Select to run now. Without it the lambda,
                    // with its id++ and gptVolumeEsp assignment, would not yet have run when
                    // gptVolumeEsp is checked below.
                    var volumeInfos_t = volumeInfos.Select(p =>
                    {
                        // Every converted volume starts as UnprocessedRestorable and keeps that
                        // state unless its file check fails.
                        var volumeInfo = new VolumeInfo
                        {
                            Id = id++,
                            VolumeName = p.VolumeName,
                            AllocationUnit = p.AllocationUnit,
                            CompressionSupported = p.CompressionSupported,
                            DriveLetter = p.DriveLetter,
                            FileSystemType = p.FileSystemType,
                            Flags = p.Flags,
                            FriendlyName = p.FriendlyName,
                            Health = p.Health,
                            Offset = p.Offset,
                            Size = p.Size,
                            Type = p.Type,
                            UsedSpace = p.UsedSpace,
                            State = FileState.UnprocessedRestorable,
                        };
                        // A FileId of 0 or less means no linked file. A linked file that
                        // GetRestorableFileById cannot find marks the volume RestorableMissing;
                        // otherwise the file becomes the volume's listed file.
                        if (p.FileId > 0)
                        {
                            if (GetRestorableFileById(p.FileId) == null)
                            {
                                volumeInfo.State = FileState.RestorableMissing;
                            }
                            else
                            {
                                volumeInfo.Files.Add(p.FileId);
                            }
                        }
                        // GptType exists only from version 12, so older schemas leave it unset and
                        // never set gptVolumeEsp.
                        if (dbVersion >= 12)
                        {
                            volumeInfo.GptType = p.GptType;
                            if (volumeInfo.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)
                                gptVolumeEsp = volumeInfo;
                        }
                        return volumeInfo;
                    }).ToList();
                    if (gptVolumeEsp != null)
                    {
                        // The system partition volume is given every file that no Volumes row
                        // references, replacing the file list built above. For example, with files
                        // 1 to 5 and Volumes FileIds 2 and 4, it gets 1, 3 and 5. The subquery
                        // covers Volumes of all packs.
                        gptVolumeEsp.Files = GetDbConnection().Query<long>(@"SELECT Id FROM Files WHERE Id NOT IN (SELECT FileId FROM Volumes WHERE FileId IS NOT NULL)").ToList();
                        // A single non-restorable file among them marks the whole volume
                        // RestorableMissing.
                        if (gptVolumeEsp.Files.Any(o => GetRestorableFileById(o) == null))
                            gptVolumeEsp.State = FileState.RestorableMissing;
                    }
                    // A volume is kept only when FileStateHelper.IsRestorable accepts its final
                    // state.
                    diskPackInfo.VolumeInfos = volumeInfos_t.Where(o => FileStateHelper.IsRestorable(o.State)).ToList();
                }
                else
                {
                    // From version 19 volumes have their own ids and State, so the restorable
                    // filter runs in SQL instead of in code.
                    diskPackInfo.VolumeInfos = GetDbConnection()
                   .Query<VolumeInfo>("SELECT Volumes.Id, VolumeName, FriendlyName, Type, Size, Flags, FileSystemType, AllocationUnit, CompressionSupported, DriveLetter, GptType, State" +
                           " FROM Volumes" +
                           " INNER JOIN FileStates on FileStates.Id = Volumes.State" +
                           " WHERE DiskPackId=@Id AND FileStates.IsRestorable=1", diskPackInfo)
                       .ToList();
                    // Each volume's file ids come from VolumeFiles, limited to restorable files,
                    // with the volume p supplying @Id. This runs one query per volume.
                    diskPackInfo.VolumeInfos.ForEach(p => p.Files = GetDbConnection()
                    .Query<long>("SELECT FileId FROM VolumeFiles" +
                       " INNER JOIN Files on Files.Id = FileId" +
                       " INNER JOIN FileStates on FileStates.Id = Files.State" +
                       " WHERE VolumeId=@Id AND FileStates.IsRestorable=1", p)
                   .ToList());
                }
            }

            return diskPackInfos;
        }


        public bool IsUEFIBackup()
        {
            // Below version 12 there is no GptType, so the result is false. Otherwise it is true
            // when at least one volume has a GptType other than the basic data GUID. Rows with a
            // NULL GptType are not counted, because != with NULL is never true.
            var dbVersion = GetDbUserVersion();
            if (dbVersion < 12)
                return false;
            return GetDbConnection().Query<long>(@"SELECT Count(*) FROM Volumes WHERE GptType != @GptType", new { GptType = GptPartitionType.PARTITION_BASIC_DATA_GUID }).FirstOrDefault() > 0;
        }

        public long? GetGroupIdByPath(string virtualPath)
        {
            var dbVersion = GetDbUserVersion();
            // Groups exist only from version 13, so older schemas give null. The path is matched
            // case-insensitively, and when nothing matches, FirstOrDefault of long? also gives
            // null.
            if (dbVersion < 13)
                return null;
            return GetDbConnection()
                           .Query<long?>(@"SELECT Id FROM Groups WHERE VirtualPath=@VirtualPath COLLATE NOCASE",
                               new { VirtualPath = virtualPath }).FirstOrDefault();
        }

        public IEnumerable<IFileInfo> GetModifiedFilesBySelectionPath(string selectionPath)
        {
            // Lists files under a folder prefix whose State is neither 1 nor 1001.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
                " FROM Files fi " +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " WHERE fd.FullName LIKE @SelectionPath" +
                    " AND fi.State != 1" +
                    " AND fi.State != 1001";
            var dbVersion = GetDbUserVersion();
            // INNER JOIN on Folders before 17, LEFT JOIN at 17, BackupAttribute from 18. The LIKE
            // test on fd.FullName drops files without a folder row in every version.
            if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    " INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " WHERE fd.FullName LIKE @SelectionPath" +
                    " AND fi.State != 1" +
                    " AND fi.State != 1001";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " WHERE fd.FullName LIKE @SelectionPath" +
                    " AND fi.State != 1" +
                    " AND fi.State != 1001";
            }
            // A % is appended, so LIKE matches the given folder and every deeper path that begins
            // with it; for C:\data\ the pattern is C:\data\%. Any % or _ already in selectionPath
            // also act as wildcards, and SQLite's LIKE ignores ASCII case by default.
            var result = GetDbConnection().Query<DapperItemWrapper>(sql, new { SelectionPath = selectionPath + "%" }).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IFileInfo;
        }

        public IEnumerable<IFileInfo> GetRestorableVirtualDisks(long vmGroupId)
        {
            // Returns the restorable files of one group whose lowercased extension is in the
            // EvmeLio.VirtualDiskExtension list. GetFileExtension must be available as a function
            // on the connection for this SQL to run.
            var sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed,fi.BackupAttribute " +
                " FROM Files fi " +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " INNER JOIN GroupFiles ON GroupFiles.FileId = fi.Id" +
                    "    JOIN Groups ON Groups.Id = GroupFiles.GroupId" +
                    "    INNER JOIN FileStates ON FileStates.Id = fi.State" +
                    "    WHERE FileStates.IsRestorable" +
                    "    AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension" +
                    "    AND Groups.Id = @GroupId";
            var dbVersion = GetDbUserVersion();
            // Groups exist only from version 13, so older schemas yield nothing. Because this is
            // an iterator, the yield break happens on the first enumeration rather than at call
            // time.
            if (dbVersion < 13)
            {
                yield break;
            }
            else if (dbVersion < 17)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    " INNER JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " INNER JOIN GroupFiles ON GroupFiles.FileId = fi.Id" +
                    "    JOIN Groups ON Groups.Id = GroupFiles.GroupId" +
                    "    INNER JOIN FileStates ON FileStates.Id = fi.State" +
                    "    WHERE FileStates.IsRestorable" +
                    "    AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension" +
                    "    AND Groups.Id = @GroupId";
            }
            else if (dbVersion < 18)
            {
                sql = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed " +
                " FROM Files fi " +
                    " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
                    " INNER JOIN GroupFiles ON GroupFiles.FileId = fi.Id" +
                    "    JOIN Groups ON Groups.Id = GroupFiles.GroupId" +
                    "    INNER JOIN FileStates ON FileStates.Id = fi.State" +
                    "    WHERE FileStates.IsRestorable" +
                    "    AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension" +
                    "    AND Groups.Id = @GroupId";
            }
            // Dapper expands IN @VirtualDiskExtension into one parameter per element of the list.
            var result = GetDbConnection().Query<DapperItemWrapper>(sql, new { GroupId = vmGroupId, VirtualDiskExtension = EvmeLio.VirtualDiskExtension }, buffered: false).EmptyIfNull();
            foreach (var item in result)
                yield return item.GetItem() as IFileInfo;
        }

        public IEnumerable<VirtualMachineInfo> GetRestorableVirtualMachines()
        {
            // Lists each group that holds at least one restorable file with a virtual disk
            // extension, once per group and sorted by name. Schemas older than 13 get an empty
            // sequence at call time. Otherwise the unbuffered query is read as the result is
            // enumerated.
            if (GetDbUserVersion() < 13)
                return Enumerable.Empty<VirtualMachineInfo>();
            return GetDbConnection().Query<VirtualMachineInfo>("SELECT DISTINCT (Groups.Id), Groups.Name FROM Groups" +
                    "    INNER JOIN GroupFiles ON GroupFiles.GroupId = Groups.Id" +
                    "    INNER JOIN Files ON Files.Id = GroupFiles.FileId" +
                    "    INNER JOIN FileStates ON FileStates.Id = Files.State" +
                    "    WHERE FileStates.IsRestorable" +
                    "    AND LOWER(GetFileExtension(Files.Filename)) IN @VirtualDiskExtension" +
                    "    ORDER BY Groups.Name"
                    , new { VirtualDiskExtension = EvmeLio.VirtualDiskExtension }, buffered: false);
        }
    }
}
