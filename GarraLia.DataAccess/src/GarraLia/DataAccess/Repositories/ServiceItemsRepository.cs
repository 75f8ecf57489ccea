/*
 * Keeps a backup catalogue in SQLite using Dapper, over files, folders, groups of files, volumes,
 * disk packs and disks, on the connection that GetDbConnection supplies. PrepareSnapshot starts a
 * run in one transaction: it refills the FileStates lookup, deletes removed items, deletes empty
 * folders, groups, disk packs and disks, clears the Processed flags, and stores OS parameters.
 * During the run, callers add rows and update them; several updates also set Processed. At the
 * end, SetBackupResultForGroups and SetBackupResultForVolumes derive states for rows still
 * unprocessed from their processed files, write them back and fold them into a ReportResult. The
 * Processed columns and the FileStates table are the state these methods share; the
 * restorable-state updates read flags from FileStates, so they need it filled first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using NLog;
using GarraLia.DataAccess.FileSystem;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Utils;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.ServiceCommon.Repositories;

namespace GarraLia.DataAccess.Repositories
{
    /// <summary>
    /// Every query goes through GetDbConnection, and most writes take an optional transaction, so a
    /// caller can make several calls atomic by passing the same one.
    /// </summary>
    internal class ServiceItemsRepository : ItemBaseRepository, IServiceItemsRepository
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ServiceItemsRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository)
        {
        }

        /// <summary>
        /// Id is sent as null so SQLite assigns the rowid, and the trailing last_insert_rowid()
        /// returns it in the same command; Single throws if that SELECT does not yield exactly one
        /// row. ModificationDate is stored as DateTime.Ticks, so a time of one second after year 1
        /// becomes 10000000.
        /// </summary>
        public long AddFile(IFileInfo fileInfo, System.Data.IDbTransaction transaction = null)
        {
            return
                GetDbConnection().Query<long>(
                    @"INSERT INTO Files (Id,ParentId,FileName,Size, State, ModificationDate,Hash,Processed,BackupAttribute) 
VALUES (null,@ParentId,@FileName,@Size,@State, @ModificationDate,@Hash,@Processed, @BackupAttribute); SELECT last_insert_rowid();",
                        new
                        {
                            fileInfo.ParentId,
                            fileInfo.FileName,
                            fileInfo.Size,
                            fileInfo.State,
                            ModificationDate = fileInfo.ModificationDate.Ticks,
                            fileInfo.Hash,
                            fileInfo.Processed,
                            fileInfo.BackupAttribute
                        }, transaction).Single();
        }

        /// <summary>
        /// Only ParentId, FullName and State are written; hash, dates and attributes keep their
        /// column defaults until UpdateFolderInfo sets them.
        /// </summary>
        public long AddFolder(IDirectoryInfo directoryInfo, System.Data.IDbTransaction transaction = null)
        {
            return
                GetDbConnection().Query<long>(
                    @"INSERT INTO Folders (Id,ParentId,FullName,State) 
VALUES(null,@ParentId,@FullName,@State); SELECT last_insert_rowid();",
                        new
                        {
                            directoryInfo.ParentId,
                            directoryInfo.FullName,
                            directoryInfo.State
                        }, transaction).Single();
        }

        /// <summary>
        /// Appending "%" turns the path into a prefix match, so files in every subfolder whose
        /// FullName starts with path count too. LIMIT 1 lets SQLite stop at the first hit, and Any
        /// turns "one row or none" into the result; Dapper expands the states list into the IN
        /// clause.
        /// </summary>
        public bool DirectoryContainsItems(string path, List<FileState> states)
        {
            var ids = new List<long>();
            return GetDbConnection().Query<object>(
                @" SELECT 1 FROM Files fi 
 INNER JOIN Folders fd ON fi.ParentId=fd.Id 
 WHERE fd.FullName LIKE @Path AND 
 fi.State IN @States AND 
 fi.Id NOT IN  @Ids 
 LIMIT 1", new {Path = path + "%", States = states, Ids = ids}).Any();
        }

        /// <summary>
        /// One DELETE only removes leaf folders, those with neither child folders nor files, and
        /// removing them can leave their parents empty. The same statement therefore ends with a
        /// COUNT of folders that are still empty, and the loop repeats until that count is zero.
        /// With forReport, folders that have a non-null hash are never deleted. Disk packs are
        /// deleted before disks, so disks of a pack removed in that same command go too.
        /// </summary>
        public void RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(bool forReport, System.Data.IDbTransaction transaction = null)
        {
            long rowCount;
            var sqlFolder = forReport ?
            "DELETE FROM Folders WHERE Id IN(SELECT Id FROM Folders AS fldr " +
            " WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            " AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id) " +
            " AND fldr.HASH IS NULL); " +
            " SELECT COUNT() FROM Folders AS fldr WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) AND NOT EXISTS " +
            "(SELECT ParentId FROM Files WHERE ParentId = fldr.Id) AND fldr.HASH IS NULL;"
            :
            "DELETE FROM Folders WHERE Id IN(SELECT Id FROM Folders AS fldr " +
            " WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            " AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); "
            +
            " SELECT COUNT() FROM Folders AS fldr WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) AND NOT EXISTS " +
            "(SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ";

            // Example: a chain A/B/C in which C has no files. Pass one deletes C, and the count
            // finds B, giving 1. Pass two deletes B and finds A. Pass three deletes A and counts
            // 0, which ends the loop.
            do
            {
                rowCount = GetDbConnection().Query<long>(sqlFolder, transaction).Single();
            } while (rowCount > 0);

            // A group row may be empty if it's pointing to files that have been deleted.
            // If we don't constantly run the delete statement below, the group table will slowly fill up with
            // blank rows, especially when we are dealing with large backups.
            do
            {
                // Same leaf-first repeat as for folders: a group is deleted only if no group names
                // it as parent and no GroupFiles row points at it.
                rowCount = GetDbConnection().Query<long>(
                    @"DELETE FROM Groups WHERE Id IN (SELECT Id FROM Groups AS grps WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id) 
      AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id));
SELECT COUNT() FROM Groups AS grps WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id) 
      AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id);",
                    transaction).Single();
            } while (rowCount > 0);

            // Clean diskpacks
            GetDbConnection().Execute(@"DELETE FROM DiskPacks WHERE Id NOT IN (SELECT DiskpackId FROM Volumes); 
DELETE FROM Disks WHERE DiskPackId NOT IN (SELECT Id FROM DiskPacks);", transaction);
        }

        #region Files, Folders and Groups

        /// <summary>
        /// The LEFT JOIN still returns the file when its parent folder row is missing, leaving
        /// FullName null. Only the first matching row is used.
        /// </summary>
        public IFileInfo GetFileByName(long parentId, string filename)
        {
            var fileWrapper =
                GetDbConnection().Query<DapperFileWrapper>
                (
                    @" SELECT fi.*, fd.FullName 
 FROM Files fi 
 LEFT JOIN Folders fd ON fi.ParentId=fd.Id 
 WHERE fi.ParentId=@parentId AND fi.FileName=@filename",
                    new {parentId, filename}
                )
                .FirstOrDefault();

            // Null when no file of that name exists under parentId.
            return fileWrapper?.GetItem();
        }

        /// <summary>
        /// Must run before a backup or restore pass, because SetBackupResultForGroups and
        /// SetBackupResultForVolumes treat every row still at Processed=0 as untouched. Folders
        /// have no Processed flag reset here.
        /// </summary>
        public void InitializeProcessingState(System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET Processed=0; UPDATE Groups SET Processed=0; UPDATE Volumes SET Processed=0", transaction);
        }

        /// <summary>
        /// Yield makes this lazy: the query runs only when the caller starts enumerating. Because
        /// of the LEFT JOINs, a file linked to two groups yields two tuples, and a file with no
        /// group or volume link yields null in those positions.
        /// </summary>
        public IEnumerable<Tuple<long?, long?, IFileInfo>> GetNotProcessedItems()
        {
            var sql =
                @" SELECT fi.*, fd.FullName, gf.GroupId, vf.VolumeId FROM files fi 
 LEFT JOIN Folders fd ON fi.ParentId=fd.Id
 LEFT JOIN GroupFiles gf ON fi.Id = gf.FileId
 LEFT JOIN VolumeFiles vf ON fi.Id = vf.FileId 
 WHERE fi.Processed = 0 ";

            foreach (var fileWrapper in GetDbConnection().Query<DapperFileWrapper>(sql))
            {
                yield return new Tuple<long?, long?, IFileInfo>(fileWrapper.GroupId, fileWrapper.VolumeId,
                    fileWrapper.GetItem());
            }
        }

        /// <summary>
        /// Dapper expands the states array into the IN list. Only Files rows are deleted;
        /// GroupFiles and VolumeFiles links are not touched here.
        /// </summary>
        public void DeleteFilesWithState(System.Data.IDbTransaction transaction = null,
            params FileState[] states)
        {
            var sql = @"DELETE FROM Files WHERE State IN @states";

            GetDbConnection().Execute(sql, new {states}, transaction);
        }

        /// <summary>
        /// Order matters: files, groups and volumes in a removed state go first, so the two later
        /// statements can find link rows whose file no longer exists and delete them.
        /// IsRemovedState is an SQL function resolved by the connection.
        /// </summary>
        public void CleanRemovedItems(System.Data.IDbTransaction transaction = null)
        {
            var dbc = GetDbConnection();
            dbc.Execute(@"DELETE FROM Files WHERE IsRemovedState(State)", transaction: transaction);
            dbc.Execute(@"DELETE FROM Groups WHERE IsRemovedState(State)", transaction: transaction);
            // The LEFT JOIN with Files.Id IS NULL picks GroupFiles rows whose FileId has no Files
            // row, including those just deleted above.
            dbc.Execute(
                @"DELETE FROM GroupFiles where FileId IN (SELECT GroupFiles.FileId FROM GroupFiles LEFT JOIN Files on Files.Id = GroupFiles.FileId WHERE Files.Id is NULL);",
                transaction: transaction);
            dbc.Execute(@"DELETE FROM Volumes WHERE IsRemovedState(State)", transaction: transaction);
            dbc.Execute(
                @"DELETE FROM VolumeFiles WHERE FileId IN (SELECT VolumeFiles.FileId FROM VolumeFiles LEFT JOIN Files on Files.Id = VolumeFiles.FileId WHERE Files.Id is NULL);",
                transaction: transaction);
        }

        /// <summary>
        /// A null parentId makes a top-level group. The group name is taken from
        /// groupItem.FileName.
        /// </summary>
        public long AddGroup(long? parentId, GroupItem groupItem, System.Data.IDbTransaction transaction = null)
        {
            return
                GetDbConnection().Query<long>(
                    @"INSERT INTO Groups (Id, ParentId, VirtualPath, Name, State, ComponentFullPath) VALUES (null, @ParentId, @VirtualPath, @Name, @State, @ComponentFullPath);SELECT last_insert_rowid();",
                    new
                    {
                        parentId,
                        groupItem.VirtualPath,
                        Name = groupItem.FileName,
                        groupItem.State,
                        groupItem.ComponentFullPath
                    }, transaction).Single();
        }

        /// <summary>
        /// INSERT OR IGNORE skips a row that conflicts with a table constraint without raising an
        /// error, so repeating a call does not fail on such a conflict.
        /// </summary>
        public void AddGroupFile(long groupId, long fileId, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("INSERT OR IGNORE INTO GroupFiles (GroupId, FileId) VALUES (@GroupId, @FileId);",
                new {GroupId = groupId, FileId = fileId}, transaction);
        }

        /// <summary>
        /// Works in two passes: the first computes a state for every group and the overall
        /// ReportResult in memory, and the second writes each state. Parent-child checks therefore
        /// see the whole group list before anything is written.
        /// </summary>
        public ReportResult SetBackupResultForGroups(bool isBackup, ICountingService countingService,
            System.Data.IDbTransaction transaction = null)
        {
            var reportResult = isBackup ? ReportResult.Backup : ReportResult.Restore;

            // An unprocessed group reads as Normal; FileCount counts only processed linked files.
            // ErrorState and WarningState take the state of any one processed linked file that is
            // in an error or warning state, with LIMIT 1 choosing an arbitrary match.
            var groupInfos = GetDbConnection().Query<GroupInfoDbWrapper>(@"SELECT gp.Id, gp.ParentId, gp.Name, gp.Processed, 
 (CASE gp.Processed WHEN 0 THEN @DefaultState ELSE gp.State END) as State, 
 (SELECT Count(*) FROM GroupFiles gf INNER JOIN Files fi ON fi.Id = gf.FileId WHERE gp.Id = gf.GroupId AND fi.Processed = 1) as FileCount, 
 (SELECT fi.State FROM GroupFiles gf INNER JOIN Files fi ON fi.Id = gf.FileId WHERE IsErrorState(fi.State) AND gp.Id = gf.GroupId AND fi.Processed = 1 LIMIT 1) as ErrorState, 
 (SELECT fi.State FROM GroupFiles gf INNER JOIN Files fi ON fi.Id = gf.FileId WHERE IsWarningState(fi.State) AND gp.Id = gf.GroupId AND fi.Processed = 1 LIMIT 1) as WarningState 
 FROM Groups gp; ", new {DefaultState = FileState.Normal}, transaction).ToList();

            foreach (var groupInfo in groupInfos)
            {
                // Groups already processed keep their stored state but still count toward the
                // report below.
                if (!groupInfo.Processed)
                {
                    // A leaf group, meaning no other group names it as parent, that has processed
                    // files takes its state from those files.
                    if (groupInfos.All(g => g.ParentId != groupInfo.Id) && groupInfo.FileCount > 0)
                    {
                        // Error beats warning: if one file is in an error state and another in a
                        // warning state, the group gets the error state. A value equal to Normal
                        // means none was found.
                        if (groupInfo.ErrorState != FileState.Normal)
                        {
                            groupInfo.State = groupInfo.ErrorState;
                        }
                        else if (groupInfo.WarningState != FileState.Normal)
                        {
                            groupInfo.State = groupInfo.WarningState;
                        }
                        else
                        {
                            groupInfo.State = isBackup ? FileState.Included : FileState.Restored;
                        }
                    }
                    else
                    {
                        // A group with children counts as included or restored. A group with
                        // neither children nor processed files is NotSeen on backup and NotFound
                        // on restore; for example, a leaf whose files were all skipped this run
                        // ends NotSeen.
                        groupInfo.State = groupInfos.Any(g => g.ParentId == groupInfo.Id)
                            ? isBackup ? FileState.Included : FileState.Restored
                            : isBackup
                                ? FileState.NotSeen
                                : FileState.NotFound;
                    }
                }

                // An error always sets the issues result. A warning only sets the warning result
                // if no error was recorded earlier, so a later warning never hides an earlier
                // error.
                if (groupInfo.State.IsError())
                {
                    reportResult = isBackup ? ReportResult.BackupIssuesDetected : ReportResult.RestoreIssuesDetected;
                }
                else if (groupInfo.State.IsWarning() && !reportResult.IsError())
                {
                    reportResult = isBackup ? ReportResult.BackupWarningDetected : ReportResult.RestoreWarningDetected;
                }
            }

            // UpdateGroupState also sets Processed=1, so every group, processed before or not,
            // ends marked as processed.
            foreach (var groupInfo in groupInfos)
            {
                UpdateGroupState(groupInfo.Id, groupInfo.State, transaction);
                _logger.Info($"Set status {groupInfo.State} to group '{groupInfo.Name}'");

                if (groupInfo.State.IsRemoved())
                {
                    // Any removed state is counted under NotSeen, whatever its exact value.
                    countingService.IncrementGroupCounter(FileState.NotSeen);
                }
            }

            return reportResult;
        }

        /// <summary>
        /// Mirrors SetBackupResultForGroups for volumes, but volumes have no parent-child links, so
        /// only FileCount decides between taking states from files and NotSeen or NotFound.
        /// </summary>
        public ReportResult SetBackupResultForVolumes(bool isBackup, ICountingService countingService,
            System.Data.IDbTransaction transaction = null)
        {
            var reportResult = isBackup ? ReportResult.Backup : ReportResult.Restore;

            var volumeInfos = GetDbConnection().Query<VolumeInfos>(@"SELECT Id, VolumeName, Processed, 
(CASE Processed WHEN 0 THEN @DefaultState ELSE State END) 
 as State, 
(SELECT Count(*) FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1) 
 as FileCount, 
(SELECT Files.State FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE IsErrorState(Files.State) AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1 LIMIT 1) 
 as ErrorState, 
(SELECT Files.State FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE IsWarningState(Files.State) AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1 LIMIT 1) 
 as WarningState 
FROM Volumes; ",
                new {DefaultState = FileState.Normal}, transaction).ToList();

            foreach (var volume in volumeInfos)
            {
                if (!volume.Processed)
                {
                    // A volume whose processed files show neither error nor warning ends as
                    // included or restored; one with no processed files as not seen or not found.
                    if (volume.FileCount > 0)
                    {
                        if (volume.ErrorState != FileState.Normal)
                        {
                            volume.State = volume.ErrorState;
                        }
                        else if (volume.WarningState != FileState.Normal)
                        {
                            volume.State = volume.WarningState;
                        }
                        else
                        {
                            volume.State = isBackup ? FileState.Included : FileState.Restored;
                        }
                    }
                    else
                    {
                        volume.State = isBackup ? FileState.NotSeen : FileState.NotFound;
                    }
                }

                // Same precedence as for groups: an error result is never replaced by a warning
                // result.
                if (volume.State.IsError())
                {
                    reportResult = isBackup ? ReportResult.BackupIssuesDetected : ReportResult.RestoreIssuesDetected;
                }
                else if (volume.State.IsWarning() && !reportResult.IsError())
                {
                    reportResult = isBackup ? ReportResult.BackupWarningDetected : ReportResult.RestoreWarningDetected;
                }
            }

            // UpdateVolumeState sets Processed=1 together with the state.
            foreach (var volumeInfo in volumeInfos)
            {
                UpdateVolumeState(volumeInfo.Id, volumeInfo.State, transaction);
                _logger.Info($"Set status {volumeInfo.State} to volume '{volumeInfo.VolumeName}'");

                if (volumeInfo.State.IsRemoved())
                {
                    countingService.IncrementVolumeCounter(FileState.NotSeen);
                }
            }

            return reportResult;
        }

        /// <summary>
        /// Changes only files with this hash whose current state is marked restorable in
        /// FileStates; the unqualified State in the subquery is the Files column. If FileStates is
        /// empty, no row matches and nothing changes.
        /// </summary>
        public void UpdateFileStateByHashRestorable(byte[] hash, FileState state,
            System.Data.IDbTransaction trans = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@State WHERE Hash=@Hash AND 
 Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)", new {Hash = hash, State = state},
                trans);
        }

        /// <summary>
        /// Same rule as the file variant, applied to Folders rows.
        /// </summary>
        public void UpdateFolderStateByHashRestorable(byte[] hash, FileState state,
            System.Data.IDbTransaction trans = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Folders SET State=@State WHERE Hash=@Hash AND 
 Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)", new {Hash = hash, State = state},
                trans);
        }

        /// <summary>
        /// Leaves State and Processed untouched.
        /// </summary>
        public void UpdateGroup(long groupId, string name, string componentFullPath,
            System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection()
                .Execute("UPDATE Groups SET Name=@Name, ComponentFullPath=@ComponentFullPath WHERE Id=@Id",
                    new {Id = groupId, Name = name, ComponentFullPath = componentFullPath}, transaction);
        }

        /// <summary>
        /// Setting Processed=1 here is what later stops SetBackupResultForGroups from recomputing
        /// this group's state.
        /// </summary>
        public void UpdateGroupState(long groupId, FileState newState, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection()
                .Execute("UPDATE Groups SET State=@State, Processed=1 WHERE Id=@Id", new {Id = groupId, State = newState},
                    transaction);
        }

        #endregion Files, Folders and Groups

        #region IBaseRepository interface
        /// <summary>
        /// Moves every file and folder whose current state FileStates marks restorable to the given
        /// state; this needs FileStates to be filled, as PrepareSnapshot does.
        /// </summary>
        public void UpdateRestorableFileStates(FileState state, System.Data.IDbTransaction trans = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@State WHERE Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)",
                new {State = state}, trans);
            GetDbConnection().Execute(
                @"UPDATE Folders SET State=@State WHERE Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)",
                new {State = state}, trans);
        }

        /// <summary>
        /// Rewrites the state on both Files and Folders, as two separate statements on the same
        /// transaction.
        /// </summary>
        public void ChangeFileWithStateToState(FileState fromState, FileState toState,
            System.Data.IDbTransaction trans = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@ToState WHERE State=@FromState", new {FromState = fromState,ToState = toState}, trans);
            GetDbConnection().Execute(
                @"UPDATE Folders SET State=@ToState WHERE State=@FromState", new {FromState = fromState,ToState = toState}, trans);
        }

        /// <summary>
        /// Always sets Processed to true, so this file counts as processed in
        /// SetBackupResultForGroups and SetBackupResultForVolumes. The backup and modification
        /// times are stored as Ticks, matching AddFile.
        /// </summary>
        public void UpdateFileInfo(long id, FileState state, DateTime backupDateUtc,
            IFileInfo fileInfo, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@State, ModificationDate=@ModificationDate, BackupDate=@BackupDate, Size=@Size, Processed=@Processed, Hash=@Hash, BackupAttribute=@BackupAttribute, FileAttributes=@fileAttributes WHERE Id=@Id",
                new
                {
                    Id = id,
                    State = state,
                    BackupDate = backupDateUtc.Ticks,
                    ModificationDate = fileInfo.ModificationDate.Ticks,
                    fileInfo.Size,
                    Processed = true,
                    fileInfo.Hash,
                    fileInfo.BackupAttribute,
                    fileAttributes = fileInfo.Attributes
                }, transaction);
        }

        /// <summary>
        /// Processed is left unchanged, unlike UpdateFileInfo.
        /// </summary>
        public void UpdateFileStateAndTime(long id, FileState state, DateTime modificationDateUtc,
            System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@State, ModificationDate=@ModificationDate WHERE Id=@Id",
                new {Id = id, State = state, ModificationDate = modificationDateUtc.Ticks}, transaction);
        }

        /// <summary>
        /// Unlike UpdateFileInfo, the processed flag here comes from the caller.
        /// </summary>
        public void UpdateFileState(long id, FileState state, bool processed,
            System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(@"UPDATE Files SET State=@State, Processed=@Processed WHERE Id=@Id",
                new {Id = id, State = state, Processed = processed}, transaction);
        }

        /// <summary>
        /// Attributes are cast to int before binding; the dates are stored as Ticks like the file
        /// columns.
        /// </summary>
        public void UpdateFolderInfo(long id, FileState state, DateTime backupDateUtc,
            IDirectoryInfo directoryInfo, System.Data.IDbTransaction transaction = null)
        {
            var parameters = new
            {
                Id = id,
                State = state,
                BackupDate = backupDateUtc.Ticks,
                modificationDate = directoryInfo.ModificationDate.Ticks,
                hash = directoryInfo.Hash,
                folderAttributes = (int) directoryInfo.Attributes
            };

            GetDbConnection().Execute(
                @"UPDATE Folders SET State=@State, ModificationDate=@modificationDate, BackupDate=@BackupDate, Hash=@hash, FolderAttributes=@folderAttributes WHERE Id=@Id",
                parameters, transaction);
        }

        /// <summary>
        /// Folders have no Processed column, so only the state is written.
        /// </summary>
        public void UpdateFolderState(long id, FileState state, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection()
                .Execute(@"UPDATE Folders SET State=@State WHERE Id=@Id", new {Id = id, State = state}, transaction);
        }
        #endregion


        /// <summary>
        /// Changes the flag alone, leaving the state as it is.
        /// </summary>
        public void SetProcessedState(long id, bool processed, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET Processed=@Processed WHERE Id=@Id",
                new {Id = id, Processed = processed}, transaction);
        }

        /// <summary>
        /// Makes sure every ancestor folder of child has a row, creating missing ones, then inserts
        /// child under the innermost one. parentId carries the id of the previous ancestor, so the
        /// ancestor sequence must run from the outermost folder inward for the links to be right.
        /// For example, with ancestors /a and /a/b where only /a exists, /a's id becomes the parent
        /// of a new /a/b row, and that new id becomes child's ParentId.
        /// </summary>
        public long Add(IFileSystemInfo child, System.Data.IDbTransaction transaction = null)
        {
            long? parentId = null;

            foreach (var ancestorPath in FileSystem.Path.GetAncestors(child.FullName))
            {
                var resultFolder = GetFolderByPath(ancestorPath);

                if (resultFolder == null)
                {
                    var directory = new DirectoryInfoDbWrapper
                    {
                        ParentId = parentId,
                        FullName = ancestorPath
                    };

                    parentId = Create(directory, transaction);
                }
                else
                {
                    parentId = resultFolder.Id;
                }
            }

            // With no ancestors, parentId stays null and child is stored at top level. The child
            // object itself is modified here.
            child.ParentId = parentId;
            return Create(child, transaction);
        }

        /// <summary>
        /// This positional insert needs DiskPacks to have exactly two columns, in the order Id and
        /// Name.
        /// </summary>
        public long AddDiskPack(DiskPackInfo diskPack, System.Data.IDbTransaction transaction = null)
        {
            return
                GetDbConnection()
                    .Query<long>("INSERT INTO DiskPacks VALUES (null, @Name); SELECT last_insert_rowid();",
                        new
                        {
                            diskPack.Name
                        }, transaction)
                    .Single();
        }

        /// <summary>
        /// Returns the disk pack of the first volume in packInfo whose name is already stored,
        /// comparing names with COLLATE NOCASE. Returns null if no volume matches, or if the pack
        /// has no volumes.
        /// </summary>
        public long? GetPackId(DiskPackInfo packInfo)
        {
            foreach (var volumeInfo in packInfo.VolumeInfos)
            {
                _logger.Info("Searching for Volume " + volumeInfo.VolumeName + " DiskPackId");
                var result = GetDbConnection()
                    .Query<long?>("SELECT DiskPackId FROM Volumes WHERE VolumeName=@VolumeName COLLATE NOCASE",
                        new {volumeInfo.VolumeName}).FirstOrDefault();
                if (result != null)
                {
                    _logger.Info($"DiskPackId {result} found for volume {volumeInfo.VolumeName}");
                    return result;
                }
            }

            _logger.Warn("DiskPackId not found");
            return null;
        }

        /// <summary>
        /// A null FriendlyName is stored as an empty string. Processed starts as null, which the
        /// CASE in SetBackupResultForVolumes does not treat as 0.
        /// </summary>
        public long AddVolume(VolumeInfo volume, long diskPackId, System.Data.IDbTransaction transaction = null)
        {
            return
                GetDbConnection()
                    .Query<long>(
                        @"INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed) VALUES 
(null,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); SELECT last_insert_rowid();",
                        new
                        {
                            volume.VolumeName,
                            DiskPackId = diskPackId,
                            FriendlyName = volume.FriendlyName ?? string.Empty,
                            volume.Type,
                            volume.Size,
                            volume.Flags,
                            volume.FileSystemType,
                            volume.AllocationUnit,
                            volume.CompressionSupported,
                            volume.DriveLetter,
                            volume.GptType,
                            volume.State
                        }, transaction)
                    .Single();
        }

        /// <summary>
        /// Rows are matched by SignatureString, not by PhysicalName, so every disk with that
        /// signature is updated and none if it is unknown. A null FriendlyName is stored as an
        /// empty string.
        /// </summary>
        public void UpdateDisk(DiskInfo disk, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Disks SET 
 PhysicalName=@PhysicalName, 
 PartitionStyle=@PartitionStyle, 
 FriendlyName=@FriendlyName, 
 Size=@Size, 
 Flags=@Flags, 
 IsDynamic=@IsDynamic 
 WHERE Signature=@Signature ;", new
                {
                    disk.PhysicalName,
                    disk.PartitionStyle,
                    FriendlyName = disk.FriendlyName ?? string.Empty,
                    disk.Size,
                    Flags = disk.DiskFlag,
                    Signature = disk.SignatureString,
                    disk.IsDynamic
                }, transaction);
        }

        /// <summary>
        /// The positional VALUES list must match the Disks column order exactly; DiskFlag is bound
        /// as Flags and SignatureString as Signature.
        /// </summary>
        public void AddDisk(DiskInfo disk, long diskPackId, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                @"INSERT INTO Disks VALUES 
 (@PhysicalName, @DiskPackId, @PartitionStyle, @FriendlyName, @Size, @Flags, @Signature, @IsDynamic);",
                new
                {
                    disk.PhysicalName,
                    DiskPackId = diskPackId,
                    disk.PartitionStyle,
                    FriendlyName = disk.FriendlyName ?? string.Empty,
                    disk.Size,
                    Flags = disk.DiskFlag,
                    Signature = disk.SignatureString,
                    disk.IsDynamic
                }, transaction);
        }

        /// <summary>
        /// Compares names exactly, unlike the NOCASE lookups in GetPackId and DiskExists. Returns
        /// null when no volume has that name.
        /// </summary>
        public long? GetVolumeId(string volumeName)
        {
            return
                GetDbConnection()
                    .Query<long?>("SELECT Id FROM Volumes WHERE VolumeName=@volumeName", new {volumeName})
                    .FirstOrDefault();
        }

        /// <summary>
        /// The match ignores case through COLLATE NOCASE.
        /// </summary>
        public bool DiskExists(string physicalName)
        {
            return
                GetDbConnection().Query("SELECT * FROM Disks WHERE PhysicalName=@PhysicalName COLLATE NOCASE",
                    new {PhysicalName = physicalName}).Any();
        }

        /// <summary>
        /// As with AddGroupFile, a conflicting link row is skipped silently.
        /// </summary>
        public void AddVolumeFile(long volumeId, long fileId, System.Data.IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                "INSERT OR IGNORE INTO VolumeFiles (VolumeId, FileId) VALUES (@VolumeId, @FileId);",
                new {VolumeId = volumeId, FileId = fileId}, transaction);
        }

        /// <summary>
        /// The transaction parameter has no default here, so callers must pass one or pass null.
        /// </summary>
        public void UpdateVolumeState(long id, FileState state, System.Data.IDbTransaction transaction)
        {
            GetDbConnection().Execute(@"UPDATE Volumes SET State=@State, Processed=1 WHERE Id=@Id",
                new {Id = id, State = state}, transaction);
        }

        /// <summary>
        /// VolumeName, DiskPackId, State and Processed are not changed; the row is found by
        /// volume.Id.
        /// </summary>
        public void UpdateVolume(VolumeInfo volume, System.Data.IDbTransaction transaction)
        {
            var parameters = new
            {
                Id = volume.Id,
                FriendlyName = volume.FriendlyName ?? string.Empty,
                Type = volume.Type,
                Size = volume.Size,
                Flags = volume.Flags,
                FileSystemType = volume.FileSystemType,
                AllocationUnit = volume.AllocationUnit,
                CompressionSupported = volume.CompressionSupported,
                DriveLetter = volume.DriveLetter,
                GptType = volume.GptType
            };

            GetDbConnection().Execute(
                @"UPDATE Volumes SET FriendlyName=@FriendlyName, Type=@Type, Size=@Size, Flags=@Flags, FileSystemType=@FileSystemType, AllocationUnit=@AllocationUnit, CompressionSupported=@CompressionSupported, DriveLetter=@DriveLetter, GptType=@GptType WHERE Id=@Id",
                parameters, transaction);
        }

        public long Create(IFileSystemInfo child, System.Data.IDbTransaction transaction = null)
        {
            if (!child.IsDirectory)
            {
                return
                    GetDbConnection().Query<long>(
                        @"INSERT INTO Files (Id,ParentId,FileName,Size, State, ModificationDate,Hash,Processed,BackupAttribute) 
VALUES (null,@ParentId,@FileName,@Size,@State, @ModificationDate,@Hash,@Processed, @BackupAttribute); SELECT last_insert_rowid();",
                        child, transaction).Single();
            }

            return
                GetDbConnection().Query<long>(
                    @"INSERT INTO Folders (Id,ParentId,FullName,State) 
VALUES(null,@ParentId,@FullName,@State); SELECT last_insert_rowid();", child, transaction).Single();
        }

        /// <summary>
        /// Every step shares one transaction, and Commit is the last call, so an exception in any
        /// step skips it.
        /// </summary>
        public void PrepareSnapshot()
        {
            var db = GetDbConnection();

            using (var transaction = CreateDbTransaction())
            {
                var trans = transaction.Transaction;

                // FileStates is rebuilt before the cleanup and reset steps, so the flags stored
                // for each state match FileStateHelper for the rest of the run.
                db.Execute("DELETE FROM FileStates", transaction: trans);
                foreach (FileState fs in FileStateHelper.AllStates)
                {
                    db.Execute(
                        @"INSERT INTO FileStates (Id,Name,IsRestorable,IsWarning,IsError,IsRemoved) VALUES (@Id,@Name,@IsRestorable,@IsWarning,@IsError,@IsRemoved)",
                        new
                        {
                            Id = (int) fs,
                            Name = fs.ToString(),
                            IsRestorable = FileStateHelper.IsRestorable(fs),
                            IsWarning = FileStateHelper.IsWarning(fs),
                            IsError = FileStateHelper.IsError(fs),
                            IsRemoved = FileStateHelper.IsRemoved(fs)
                        }, transaction: trans);
                }

                _logger.Info("Remove deleted files, folders groups and volumes");
                // Removed items are deleted first, so the empty-folder and empty-group pass that
                // follows also sees parents emptied by those deletes.
                CleanRemovedItems(trans);
                RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(false, trans);

                _logger.Info("Reset file and group items state to not processed.");
                // Runs after the cleanup so that only surviving rows are reset to unprocessed.
                InitializeProcessingState(trans);

                // Each key is written through SetParameters, which overwrites any value stored for
                // that key before.
                SetParameters("OSNAME", PlatformFactory.OSHelper.Name, trans);
                SetParameters("OSARCH", PlatformFactory.OSHelper.OSBits.ToEnumDescription(), trans);
                SetParameters("PROCESSOR", PlatformFactory.OSHelper.ProcessorBits.ToEnumDescription(), trans);
                SetParameters("OSPLATFORM", PlatformFactory.OSHelper.OperationSystemPlatform.ToEnumDescription(),
                    trans);

                transaction.Commit();
            }
        }

        /// <summary>
        /// INSERT OR REPLACE deletes a row that conflicts on a unique key before inserting, so
        /// saving an existing key again overwrites its value.
        /// </summary>
        public void SetParameters(string key, string value, System.Data.IDbTransaction trans = null)
        {
            GetDbConnection()
                .Execute("INSERT OR REPLACE INTO Parameters (key, value) VALUES (@key, @value); ",
                    new {key, value}, trans);
        }


        /// <summary>
        /// Replaces the whole BackupInfos table with the given items; an empty sequence leaves the
        /// table empty.
        /// </summary>
        public void SaveBackupInfos(IEnumerable<VssBackupMetadata> backupData, System.Data.IDbTransaction transaction = null)
        {
            // The delete runs inside the given transaction and before the inserts, so old rows
            // are kept if that transaction rolls back.
            GetDbConnection().ExecuteScalar("DELETE FROM BackupInfos", transaction: transaction);
            // Each item's Id and Parameters properties bind to the same-named parameters, one
            // insert per item.
            foreach (var data in backupData)
            {
                GetDbConnection()
                    .Execute(
                        @"INSERT INTO BackupInfos (Id,Parameters) VALUES (@Id,@Parameters); ",
                        data, transaction);
            }
        }
    }
}
