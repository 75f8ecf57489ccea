/*
 * Keeps a SQLite catalogue of a backup or restore run through Dapper: files, folders, groups,
 * volumes, disk packs and disks, plus the link tables GroupFiles and VolumeFiles. Callers may pass
 * an optional transaction. PrepareSnapshot readies a run in one transaction: it rebuilds the
 * FileStates lookup table, purges removed items and empty containers, and clears the Processed
 * flags of files, groups and volumes. Items are then added (Add creates any missing ancestor
 * folders first), and their state and Processed flag are updated as they are handled. At the end,
 * SetBackupResultForGroups and SetBackupResultForVolumes derive each container's state from its
 * processed files and fold all of them into one ReportResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarroTia.DataAccess.FileSystem;
using Dapper;
using log4net;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Data;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;

namespace GarroTia.DataAccess.Repositories
{
    /// <summary>
    /// Repository over the catalogue tables; every statement runs on the connection returned by the
    /// inherited GetDbConnection, and most writers take an optional transaction that is handed
    /// straight to Dapper.
    /// </summary>
    internal class ServiceItemsRepository : ItemBaseRepository, IServiceItemsRepository
    {
        public ServiceItemsRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository)
        {
            
        }

        #region IServiceRepository Members

        /// <summary>
        /// Shared by all instances; it logs the state written to each group and volume and the
        /// outcome of the disk pack lookup.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger("ServiceItemsRepository");

        /// <summary>
        /// Inserts one file row and returns its id: Id is bound as null, and the trailing SELECT
        /// last_insert_rowid() in the same batch is the single value Query reads. ModificationDate
        /// is stored as Ticks (100-nanosecond units), so one second after DateTime.MinValue is
        /// stored as 10000000.
        /// </summary>
        public long AddFile(IFileInfo fileInfo, IDbTransaction transaction = null)
        {
            return GetDbConnection().Query<long>(
                "INSERT INTO Files (Id,ParentId,FileName,Size, State, ModificationDate,Hash,Processed,BackupAttribute) " +
                " VALUES (null,@ParentId,@FileName,@Size,@State, @ModificationDate,@Hash,@Processed, @BackupAttribute); " +
                "SELECT last_insert_rowid();",
                new
                {
                    fileInfo.ParentId,
                    FileName = fileInfo.FileName,
                    Size = fileInfo.Size,
                    State = fileInfo.State,
                    ModificationDate = fileInfo.ModificationDate.Ticks,
                    fileInfo.Hash,
                    fileInfo.Processed,
                    fileInfo.BackupAttribute
                },
                transaction).Single();
        }

        /// <summary>
        /// Inserts a folder keyed by its full path and returns the new id the same way as AddFile;
        /// ParentId may be null, as Add does for the first ancestor.
        /// </summary>
        public long AddFolder(IDirectoryInfo directoryInfo, IDbTransaction transaction = null)
        {
            return GetDbConnection().Query<long>(
                "INSERT INTO Folders (Id,ParentId,FullName,State) " +
                " VALUES(null,@ParentId,@FullName,@State); " +
                "SELECT last_insert_rowid();",
                new { directoryInfo.ParentId, directoryInfo.FullName, directoryInfo.State},
                transaction).Single();
        }

        /// <summary>
        /// Tells whether any file in one of the given states lies in the folder at path or below
        /// it, using a prefix LIKE on Folders.FullName. The match is textual, so C:\data also
        /// matches C:\database, and any % or _ in path acts as a wildcard. An empty states list
        /// matches nothing and yields false.
        /// </summary>
        public bool DirectoryContainsItems(string path, List<FileState> states)
        {
            // Nothing is added to this list, so the NOT IN filter excludes no file.
            var ids = new List<long>();

            return GetDbConnection().Query("SELECT 1 FROM Files inner join Folders on Files.ParentId=Folders.Id " +
                   " WHERE " +
                   " Folders.FullName LIKE @Path AND " +
                   " Files.State IN @States AND " +
                   " Files.Id NOT IN " +
                   " @Ids " +
                   " LIMIT 1",
                new { Path = (path + "%"), States = states, Ids = ids }).Any();
        }

        /// <summary>
        /// Deletes catalogue containers left without content, in an order where each step sees what
        /// the previous one freed; PrepareSnapshot calls it after CleanRemovedItems.
        /// </summary>
        public void RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(IDbTransaction transaction = null)
        {
            long result;
            // Each pass deletes only leaf folders (those with neither child folders nor files) and
            // then counts the leaves left, because removing a leaf can turn its parent into one.
            // Example: an empty chain \a\b takes two passes; the first deletes b and counts a as
            // 1, the second deletes a and counts 0.
            do
            {
                result = GetDbConnection().Query<long>(
                    "DELETE FROM Folders WHERE Id IN(SELECT Id FROM Folders AS fldr " +
                    " WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
                    " AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); " +
                    " SELECT COUNT() FROM Folders AS fldr WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
                    "AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ",
                    transaction).Single();
            } while (result > 0);

            // Groups are pruned the same way: a group is a leaf when no group names it as ParentId
            // and no GroupFiles row links a file to it.
            do
            {
                result = GetDbConnection().Query<long>(
                "DELETE FROM Groups WHERE Id IN (SELECT Id FROM Groups AS grps " +
                "WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id) " +
                "      AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id));" +
                "SELECT COUNT() FROM Groups AS grps WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id) " +
                "      AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id);",
                transaction).Single();
            } while(result > 0);

            // Disk packs with no volume go first, and only then disks whose pack no longer exists,
            // so the disks of a pack deleted here are removed in the same call.
            GetDbConnection().Execute("DELETE FROM DiskPacks WHERE Id NOT IN (SELECT DiskpackId FROM Volumes); DELETE FROM Disks WHERE DiskPackId NOT IN (SELECT Id FROM DiskPacks);", transaction);
        }

        /// <summary>
        /// Looks a file up by parent folder id and exact file name. Folders is joined only to fill
        /// ParentFullName, which stays null when the parent folder row is missing. Returns null
        /// when no row matches and the first row otherwise.
        /// </summary>
        public IFileInfo GetFileByName(long parentId, string filename)
        {
            var query = GetDbConnection().Query<DapperItemWrapper>(
                "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute " +
                "FROM Files fi LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                " WHERE fi.ParentId=@parentId AND fi.FileName=@filename",
                new { parentId, filename })
              .FirstOrDefault();

            if (query == null)
                return null;

            // DapperItemWrapper turns the flat row into an item; the as cast yields null if that
            // item is not an IFileInfo.
            return query.GetItem() as IFileInfo;
        }
        
        /// <summary>
        /// Marks every file, group and volume as not yet processed, so the run can later tell which
        /// ones it touched; folders are not reset.
        /// </summary>
        public void InitializeProcessingState(IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Files SET Processed=0; UPDATE Groups SET Processed=0; UPDATE Volumes SET Processed=0", transaction);
        }

        /// <summary>
        /// Returns each unprocessed file with the id of a group and of a volume that link to it,
        /// either being null when there is no link. Because both link tables are LEFT JOINed, a
        /// file in two groups or two volumes comes back once per combination.
        /// </summary>
        public IEnumerable<Tuple<long?, long?, IFileInfo>> GetNotProcessedItems()
        {
            // Dapper splits each row at the splitOn columns: GroupId goes to the first long?,
            // VolumeId to the second, and Id onward to DapperItemWrapper, so the SELECT must keep
            // that column order. The true argument buffers all rows before returning.
            return GetDbConnection().Query<long?, long?, DapperItemWrapper, Tuple<long?, long?, IFileInfo>>
                ("SELECT GroupFiles.GroupId, VolumeFiles.VolumeId, fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute " +
                "FROM files fi " +
                " LEFT JOIN Folders fd ON fi.ParentId=fd.Id LEFT JOIN GroupFiles ON fi.Id = GroupFiles.FileId LEFT JOIN VolumeFiles ON fi.Id = VolumeFiles.FileId " +
                " WHERE fi.Processed = 0 ",
                (a, b, c) => new Tuple<long?, long?, IFileInfo>(a, b, c.GetItem() as IFileInfo),
                null, null, true, "VolumeId, Id");
        }

        /// <summary>
        /// The transaction comes first because a params array must be the last parameter, so
        /// callers pass it (or null) before the states. With no states, Dapper's expanded IN list
        /// matches nothing and no row is deleted.
        /// </summary>
        public void DeleteFilesWithState(IDbTransaction transaction = null, params FileState[] states)
        {
            GetDbConnection().Execute("DELETE FROM Files WHERE State IN @states", new {states}, transaction);
        }

        /// <summary>
        /// Purges files, groups and volumes whose state the IsRemovedState SQL function reports as
        /// removed, then drops link rows that point to files no longer present. The link clean-ups
        /// must come after the Files delete to see its result. IsRemovedState and the other
        /// Is...State functions are not built into SQLite, so the connection must provide them.
        /// </summary>
        public void CleanRemovedItems(IDbTransaction transaction = null)
        {
            var connection = GetDbConnection();

            connection.Execute("DELETE FROM Files WHERE IsRemovedState(State)", transaction: transaction);
            connection.Execute("DELETE FROM Groups WHERE IsRemovedState(State)", transaction: transaction);
            // Only links whose file is gone are removed; the LEFT JOIN keeps GroupFiles rows with
            // no matching Files.Id.
            connection.Execute("DELETE FROM GroupFiles where FileId IN (SELECT GroupFiles.FileId FROM GroupFiles LEFT JOIN Files on Files.Id = GroupFiles.FileId WHERE Files.Id is NULL);", transaction: transaction);
            connection.Execute("DELETE FROM Volumes WHERE IsRemovedState(State)", transaction: transaction);
            connection.Execute("DELETE FROM VolumeFiles WHERE FileId IN (SELECT VolumeFiles.FileId FROM VolumeFiles LEFT JOIN Files on Files.Id = VolumeFiles.FileId WHERE Files.Id is NULL);", transaction: transaction);
        }

        /// <summary>
        /// Inserts a group under parentId, which may be null, and returns its new id through
        /// last_insert_rowid().
        /// </summary>
        public long AddGroup(long? parentId, GroupItem groupItem, IDbTransaction transaction = null)
        {
            return GetDbConnection().Query<long>("INSERT INTO Groups (Id, ParentId, VirtualPath, Name, State, ComponentFullPath) VALUES (null, @ParentId, @VirtualPath, @Name, @State, @ComponentFullPath);" +
                "SELECT last_insert_rowid();",
                new
                {
                    ParentId = parentId,
                    VirtualPath = groupItem.VirtualPath,
                    Name = groupItem.Name,
                    State = groupItem.State,
                    ComponentFullPath = groupItem.ComponentFullPath
                },
                transaction).Single();
        }

        /// <summary>
        /// INSERT OR IGNORE skips, without error, a row that would break a constraint of
        /// GroupFiles, such as a repeated pair if the table forbids one, so adding the same link
        /// twice does not throw in that case.
        /// </summary>
        public void AddGroupFile(long groupId, long fileId, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("INSERT OR IGNORE INTO GroupFiles (GroupId, FileId) VALUES (@GroupId, @FileId);",
                new
                {
                    GroupId = groupId,
                    FileId = fileId
                },
                transaction);
        }

        /// <summary>
        /// Derives each group's final state and the run's overall ReportResult, then writes every
        /// group state back. The query reads the state of unprocessed groups as Unspecified, counts
        /// each group's processed files, and picks one error state and one warning state among
        /// those files, if any.
        /// </summary>
        public ReportResult SetBackupResultForGroups(bool isBackup, ICountingService countingService, IDbTransaction transaction = null)
        {
            var reportResult = isBackup ? ReportResult.SuccessBackup : ReportResult.SuccessRestore;
            
            var groupInfos = GetDbConnection().Query<GroupInfo>(
                "SELECT Id,  ParentId, Name, Processed, (CASE Processed " +
                "WHEN 0 THEN @DefaultState ELSE State END) as State, " +
                "(SELECT Count(*) FROM GroupFiles inner JOIN Files on Files.Id = GroupFiles.FileId WHERE Groups.Id = GroupFiles.GroupId AND Files.Processed = 1) as FileCount, " +
                "(SELECT Files.State FROM GroupFiles inner JOIN Files on Files.Id = GroupFiles.FileId WHERE IsErrorState(Files.State) AND Groups.Id = GroupFiles.GroupId AND Files.Processed = 1 LIMIT 1) as ErrorState, " +
                "(SELECT Files.State FROM GroupFiles inner JOIN Files on Files.Id = GroupFiles.FileId WHERE IsWarningState(Files.State) AND Groups.Id = GroupFiles.GroupId AND Files.Processed = 1 LIMIT 1) as WarningState " +
                "FROM Groups; ", new {DefaultState = FileState.Unspecified}, transaction).ToList();
            
            // Only unprocessed groups get a computed state; processed ones keep the state read
            // from the table but still count toward the result.
            foreach (var groupInfo in groupInfos)
            {
                //processed = false => at least one file in that group was not found 
                if (!groupInfo.Processed)
                {
                    // A leaf group (one that is no group's parent) with at least one processed
                    // file takes its state from its files: an error first, else a warning, else
                    // BackedUp or Restored. Each All and Any scans the whole list, so this loop is
                    // quadratic in the number of groups.
                    if (groupInfos.All(g => g.ParentId != groupInfo.Id) && groupInfo.FileCount > 0)
                    {
                        if (groupInfo.ErrorState != FileState.Unspecified)
                        {
                            groupInfo.State = groupInfo.ErrorState;
                        }
                        else if (groupInfo.WarningState != FileState.Unspecified)
                        {
                            groupInfo.State = groupInfo.WarningState;
                        }
                        else
                        {
                            // group contains no failed or warning items, so it could be processed
                            groupInfo.State = isBackup ? FileState.BackedUp : FileState.Restored;
                        }
                    }
                    else
                    {
                        // Otherwise, a group with child groups counts as done, and a leaf with no
                        // processed file counts as not found or not restored. Example on a backup:
                        // an unprocessed group with two child groups becomes BackedUp, while an
                        // unprocessed leaf whose files were never processed becomes NotFound.
                        groupInfo.State = groupInfos.Any(g => g.ParentId == groupInfo.Id) ? 
                            (isBackup ? FileState.BackedUp : FileState.Restored) :
                            (isBackup ? FileState.NotFound : FileState.NotRestored);
                    }
                }

                // An error sets the error result outright, but a warning never replaces an error
                // already set. Group states warning, error, success in that order end as ErrBackup
                // on a backup; a warning alone ends as WarnBackup.
                if (groupInfo.State.IsError())
                {
                    reportResult = isBackup ? ReportResult.ErrBackup : ReportResult.ErrRestore;
                }
                else if (groupInfo.State.IsWarning() && !reportResult.IsError())
                {
                    reportResult = isBackup ? ReportResult.WarnBackup : ReportResult.WarnRestore;
                }
            };

            // States are written only after the whole list is evaluated, because the parent checks
            // above read other groups' entries. UpdateGroupState also sets Processed to 1 for each
            // group.
            foreach (var groupInfo in groupInfos)
            {
                UpdateGroupState(groupInfo.Id, groupInfo.State, transaction);

                _logger.Info(string.Format("Set status {0} to group '{1}'", groupInfo.State, groupInfo.Name));

                // Every removed state is counted under NotFound, whatever the exact state.
                if (groupInfo.State.IsRemoved())
                {
                    countingService.IncrementGroupCounter(FileState.NotFound);
                }
            }

            return reportResult;
        }

        /// <summary>
        /// Applies the same derivation to volumes, but with no parent or child volumes: an
        /// unprocessed volume's state comes only from its processed files.
        /// </summary>
        public ReportResult SetBackupResultForVolumes(bool isBackup, ICountingService countingService, IDbTransaction transaction = null)
        {
            var reportResult = isBackup ? ReportResult.SuccessBackup : ReportResult.SuccessRestore;
            
            var volumes = GetDbConnection().Query<VolumeInfos>(
                "SELECT Id, VolumeName, Processed, (CASE Processed WHEN 0 THEN @DefaultState " +
                "ELSE State " +
                "END)  as State, (SELECT Count(*) FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE Volumes.Id " +
                "= VolumeFiles.VolumeId AND Files.Processed = 1)  as FileCount, (SELECT Files.State FROM VolumeFiles " +
                "inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE IsErrorState(Files.State) " +
                "AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1 LIMIT 1)  as ErrorState, (SELECT Files.State FROM VolumeFiles " +
                "inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE IsWarningState(Files.State) " +
                "AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1 LIMIT 1)  as WarningState FROM Volumes; ", new { DefaultState = FileState.Unspecified}, transaction).ToList();
            
            foreach (var volumeInfos in volumes)
            {
                // processed = false => Failed to process one item in that volume, but maybe not the root of the volume
                // namely at least one file in the volume was not found or corrupted
                if (!volumeInfos.Processed)
                {
                    // As for groups, an unprocessed volume with processed files but no error or
                    // warning becomes BackedUp or Restored.
                    if (volumeInfos.FileCount > 0)
                    {
                        if (volumeInfos.ErrorState != FileState.Unspecified)
                        {
                            volumeInfos.State = volumeInfos.ErrorState;
                        }
                        else if (volumeInfos.WarningState != FileState.Unspecified)
                        {
                            volumeInfos.State = volumeInfos.WarningState;
                        }
                        else
                        {
                            volumeInfos.State = isBackup ? FileState.BackedUp : FileState.Restored;
                        }
                    }
                    else
                    {
                        // No processed file in the volume; for example, on a restore where none of
                        // its files were handled, the volume becomes NotRestored.
                        volumeInfos.State = isBackup ? FileState.NotFound : FileState.NotRestored;
                    }
                }

                // The folding rule is the same as for groups: an error always wins, and a warning
                // only wins over success.
                if (volumeInfos.State.IsError())
                {
                    reportResult = isBackup ? ReportResult.ErrBackup : ReportResult.ErrRestore;
                }
                else if (volumeInfos.State.IsWarning() && !reportResult.IsError())
                {
                    reportResult = isBackup ? ReportResult.WarnBackup : ReportResult.WarnRestore;
                }
            };

            // UpdateVolumeState also flags each volume as processed, and removed states raise the
            // volume counter under NotFound.
            foreach (var volumeInfos in volumes)
            {
                UpdateVolumeState(volumeInfos.Id, volumeInfos.State, transaction);

                _logger.Info(string.Format("Set status {0} to volume '{1}'", volumeInfos.State, volumeInfos.VolumeName));
                
                if (volumeInfos.State.IsRemoved())
                {
                    countingService.IncrementVolumeCounter(FileState.NotFound);
                }
            }

            return reportResult;
        }

        /// <summary>
        /// Sets the new state on every file with this exact hash whose current state FileStates
        /// marks as restorable, so files sharing content change together. Inside the subquery,
        /// State resolves to Files.State because FileStates has no such column; the flags come from
        /// the rows PrepareSnapshot writes.
        /// </summary>
        public void UpdateFileStateByHashRestorable(byte[] hash, FileState state, IDbTransaction trans = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@State " +
                "WHERE Hash=@Hash AND " +
                " Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)",
                new {Hash = hash, State = state},
                trans);
        }

        /// <summary>
        /// Renames a group and sets its component path; its state and Processed flag are left
        /// alone.
        /// </summary>
        public void UpdateGroup(long groupId, string name, string componentFullPath, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Groups SET Name=@Name, ComponentFullPath=@ComponentFullPath WHERE Id=@Id",
                new
                {
                    Id = groupId,
                    Name = name,
                    ComponentFullPath = componentFullPath
                }, transaction);
        }

        /// <summary>
        /// Marks the group as processed along with the new state; SetBackupResultForGroups uses
        /// this for every group it writes.
        /// </summary>
        public void UpdateGroupState(long groupId, FileState newState, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Groups SET State=@State, Processed=1 WHERE Id=@Id",
                new
                {
                    Id = groupId,
                    State = newState
                }, transaction);
        }

        /// <summary>
        /// Moves every file whose current state is restorable, according to FileStates, to the
        /// given state in one statement.
        /// </summary>
        public void UpdateRestorableFileStates(FileState state, IDbTransaction trans = null)
        {
            GetDbConnection().Execute(
                @"UPDATE Files SET State=@State WHERE Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)",
                new
                {
                    State = state
                },
                trans);
        }

        /// <summary>
        /// Renames one state to another across all files; files in any other state are untouched.
        /// </summary>
        public void ChangeFileWithStateToState(FileState fromState, FileState toState, IDbTransaction trans = null)
        {
            GetDbConnection().Execute("UPDATE Files SET State=@ToState WHERE State=@FromState",
                new {FromState = fromState, ToState = toState},
                trans);
        }

        /// <summary>
        /// Records the outcome of handling one file: its state, modification ticks, size, hash and
        /// attribute. Processed is always set to 1, so the file no longer appears in
        /// GetNotProcessedItems.
        /// </summary>
        public void UpdateFileInfo(long id, FileState state, DateTime backupDateUtc, DateTime modificationDateUtc, long size,
            byte[] hash, BackupFileAttribute backupAttribute, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Files SET State=@State, ModificationDate=@ModificationDate, Size=@Size, Processed=@Processed, Hash=@Hash, BackupAttribute=@BackupAttribute WHERE Id=@Id",
                new
                {
                    Id = id,
                    State = state,
                    BackupDate = backupDateUtc.Ticks,
                    ModificationDate = modificationDateUtc.Ticks,
                    Size = size,
                    Processed = true,
                    Hash = hash,
                    BackupAttribute = backupAttribute
                },
                transaction);
        }

        /// <summary>
        /// Changes only the state and the modification ticks; the Processed flag keeps its value.
        /// </summary>
        public void UpdateFileStateAndTime(long id, FileState state, DateTime modificationDateUtc,
            IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Files SET State=@State, ModificationDate=@ModificationDate WHERE Id=@Id",
                new {Id = id, State = state, ModificationDate = modificationDateUtc.Ticks},
                transaction);
        }

        /// <summary>
        /// Unlike UpdateFileInfo, the caller chooses Processed, so a file can get a state and still
        /// be returned by GetNotProcessedItems.
        /// </summary>
        public void UpdateFileState(long id, FileState state, bool processed, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Files SET State=@State, Processed=@Processed WHERE Id=@Id",
                new
                {
                    Id = id,
                    State = state,
                    Processed = processed
                },
                transaction);
        }

        /// <summary>
        /// Only the state of a folder is written here; folders have no Processed handling in this
        /// class.
        /// </summary>
        public void UpdateFolderState(long id, FileState state, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Folders SET State=@State WHERE Id=@Id",
                new
                {
                    Id = id,
                    State = state
                },
                transaction);
        }

        /// <summary>
        /// Changes only the Processed flag of one file, leaving its state.
        /// </summary>
        public void SetProcessedState(long id, bool processed, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("UPDATE Files SET Processed=@Processed WHERE Id=@Id",
                new
                {
                    Id = id,
                    Processed = processed
                },
                transaction);
        }

        /// <summary>
        /// Inserts child and any missing ancestor folders, then returns child's new id. Each
        /// ancestor becomes the parent of the next, so GetAncestors must yield paths from the root
        /// down. A folder found by GetFolderByPath is reused; a missing one is created with the
        /// previous id as its parent. child is changed in place: its ParentId ends as the id of its
        /// nearest ancestor, or null when there is none.
        /// </summary>
        public long Add(IFileSystemInfo child, IDbTransaction transaction = null)
        {
            long? newId = null;
            foreach (var ancestorPath in FileSystem.Path.GetAncestors(child.FullName))
            {
                var folderInfo = GetFolderByPath(ancestorPath);
                if (folderInfo == null)
                {
                    var directoryInfo = new DirectoryInfoDbWrapper
                    {
                        ParentId = newId, // in the first loop it stays null (missing value)
                        FullName = ancestorPath
                    };
                    newId = Create(directoryInfo, transaction);
                }
                else
                {
                    newId = folderInfo.Id;
                }
            }

            child.ParentId = newId;

            // Create chooses between the Files and Folders tables from child.IsDirectory.
            return Create(child, transaction);
        }

        /// <summary>
        /// With no column list, the values fill the DiskPacks columns by position: a null id, then
        /// the name.
        /// </summary>
        public long AddDiskPack(DiskPackInfo diskPack, IDbTransaction transaction = null)
        {
            return GetDbConnection().Query<long>("INSERT INTO DiskPacks VALUES (null, @Name); SELECT last_insert_rowid();", new { diskPack.Name}, transaction).Single();
        }


        /// <summary>
        /// Finds the disk pack of the first listed volume whose name is already recorded, comparing
        /// names case-insensitively. A matching row whose DiskPackId is null counts as no match.
        /// Returns null and logs a warning when nothing matches or the pack lists no volumes.
        /// </summary>
        public long? GetPackId(DiskPackInfo packInfo)
        {
            foreach (var volume in packInfo.VolumeInfos)
            {
                _logger.Info(string.Format("Searching for Volume {0} DiskPackId", volume.VolumeName));
                var packId =
                    GetDbConnection()
                        .Query<long?>("SELECT DiskPackId FROM Volumes WHERE VolumeName=@VolumeName COLLATE NOCASE",
                            new {volume.VolumeName})
                        .FirstOrDefault();
                
                if (packId != null)
                {
                    _logger.Info(string.Format("DiskPackId {0} found for volume {1}", packId, volume.VolumeName));
                    return packId;
                }
            }
            _logger.Warn("DiskPackId not found");
            return null;
        }

        /// <summary>
        /// Inserts a volume under diskPackId with Processed left null and returns its new id; a
        /// null FriendlyName is stored as an empty string.
        /// </summary>
        public long AddVolume(VolumeInfo volume, long diskPackId, IDbTransaction transaction = null)
        {
            return GetDbConnection().Query<long>(
                "INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed) " +
                "VALUES (null,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); " +
                "SELECT last_insert_rowid();",
                new
                {
                    VolumeName = volume.VolumeName,
                    DiskPackId = diskPackId,
                    FriendlyName = volume.FriendlyName ?? string.Empty,
                    Type = volume.Type,
                    Size = volume.Size,
                    Flags = volume.Flags,
                    FileSystemType = volume.FileSystemType,
                    AllocationUnit = volume.AllocationUnit,
                    CompressionSupported = volume.CompressionSupported,
                    DriveLetter = volume.DriveLetter,
                    GptType = volume.GptType,
                    State = volume.State
                },
                transaction).Single();
        }

        /// <summary>
        /// Updates the disk whose Signature equals disk.SignatureString; if none does, nothing
        /// changes and no error is raised.
        /// </summary>
        public void UpdateDisk(DiskInfo disk, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                "UPDATE Disks SET " +
                " PhysicalName=@PhysicalName, PartitionStyle=@PartitionStyle, FriendlyName=@FriendlyName," +
                " Size=@Size, Flags=@Flags, IsDynamic=@IsDynamic WHERE Signature=@Signature ;",
                new
                {
                    PhysicalName = disk.PhysicalName,
                    PartitionStyle = disk.PartitionStyle,
                    FriendlyName = disk.FriendlyName ?? string.Empty,
                    Size = disk.Size,
                    Flags = disk.DiskFlag,
                    Signature = disk.SignatureString,
                    IsDynamic = disk.IsDynamic
                },
                transaction);
        }

        /// <summary>
        /// The values are bound by position with no column list, so their order must follow the
        /// Disks table: physical name, pack id, partition style, friendly name, size, flags,
        /// signature, dynamic flag.
        /// </summary>
        public void AddDisk(DiskInfo disk, long diskPackId, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute(
                "INSERT INTO Disks VALUES (@PhysicalName, @DiskPackId, @PartitionStyle, @FriendlyName, @Size, @Flags, @Signature, @IsDynamic);",
                new
                {
                    PhysicalName = disk.PhysicalName,
                    DiskPackId = diskPackId,
                    PartitionStyle = disk.PartitionStyle,
                    FriendlyName = disk.FriendlyName ?? string.Empty,
                    Size = disk.Size,
                    Flags = disk.DiskFlag,
                    Signature = disk.SignatureString,
                    IsDynamic = disk.IsDynamic
                },
                transaction);
        }

        /// <summary>
        /// Returns the id of a volume with this exact name, or null when there is none; SQLite's
        /// default binary comparison applies here, so case must match.
        /// </summary>
        public long? GetVolumeId(string volumeName)
        {
            return GetDbConnection().Query<long?>(
                   "SELECT Id FROM Volumes WHERE VolumeName=@volumeName",
                   new { volumeName })
                   .FirstOrDefault();
        }

        public bool DiskExists(string physicalName)
        {
            // Using  COLLATE NOCASE  to ignore character case. i.e \\.\HardDisk0\ == \\.\harddisk0\
            return GetDbConnection().Query("SELECT * FROM Disks WHERE PhysicalName=@PhysicalName COLLATE NOCASE", 
                new { PhysicalName = physicalName }).Any();
        }

        /// <summary>
        /// Links a volume and a file the same way AddGroupFile links a group and a file, with
        /// INSERT OR IGNORE skipping any row that breaks a table constraint.
        /// </summary>
        public void AddVolumeFile(long volumeId, long fileId, IDbTransaction transaction = null)
        {
            GetDbConnection().Execute("INSERT OR IGNORE INTO VolumeFiles (VolumeId, FileId) VALUES (@VolumeId, @FileId);",
                                      new
                                          {
                                              VolumeId = volumeId,
                                              FileId = fileId
                                          },
                                      transaction);
        }

        /// <summary>
        /// Sets Processed to 1 together with the state; the transaction argument has no default, so
        /// callers must pass one, possibly null.
        /// </summary>
        public void UpdateVolumeState(long id, FileState state, IDbTransaction transaction)
        {
            GetDbConnection().Execute("UPDATE Volumes SET State=@State, Processed=1 WHERE Id=@Id", new { Id = id, State = state }, transaction);
        }

        /// <summary>
        /// Updates the descriptive columns of the volume with volume.Id; its name, disk pack, state
        /// and Processed are left as they are.
        /// </summary>
        public void UpdateVolume(VolumeInfo volume, IDbTransaction transaction)
        {
            GetDbConnection().Execute(
                "UPDATE Volumes SET FriendlyName=@FriendlyName, Type=@Type, Size=@Size, Flags=@Flags, FileSystemType=@FileSystemType, " +
                "AllocationUnit=@AllocationUnit, CompressionSupported=@CompressionSupported, DriveLetter=@DriveLetter, GptType=@GptType WHERE Id=@Id",
                new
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
                },
                transaction);
        }

        public long Create(IFileSystemInfo child, IDbTransaction transaction = null)
        {
            if (!child.IsDirectory)
                return
                GetDbConnection().Query<long>(
                    "INSERT INTO Files (Id,ParentId,FileName,Size, State, ModificationDate,Hash,Processed,BackupAttribute) " +
                    " VALUES (null,@ParentId,@FileName,@Size,@State, @ModificationDate,@Hash,@Processed, @BackupAttribute); " +
                    "SELECT last_insert_rowid();", 
                    child,
                    transaction).Single();

            return
                GetDbConnection().Query<long>(
                    "INSERT INTO Folders (Id,ParentId,FullName,State) " +
                    " VALUES(null,@ParentId,@FullName,@State); " +
                    "SELECT last_insert_rowid();",
                    child,
                    transaction).Single();
        }

        /// <summary>
        /// Readies the catalogue for a run in one transaction, committed only if every step
        /// succeeds. FileStates is rebuilt first so queries joining it see the current enum values.
        /// Removed items are purged next, which can leave containers empty, so empty folders,
        /// groups, disk packs and disks are pruned after that, and the Processed flags are reset
        /// last.
        /// </summary>
        public void PrepareSnapshot()
        {
           var connection = GetDbConnection();
            using (var dbTransaction = CreateDbTransaction())
            {
                var transaction = dbTransaction.Transaction;
                // Clearing the table first lets the loop insert each enum value without clashing
                // with rows from an earlier run.
                connection.Execute("DELETE FROM FileStates", transaction: transaction);

                // Writes one row per FileState value, holding its numeric id and the four flags
                // from its extension methods.
                foreach (var fileState in Enum.GetValues(typeof (FileState)))
                {
                    connection.Execute("INSERT INTO FileStates (Id,Name,IsRestorable,IsWarning,IsError,IsRemoved) " +
                                "VALUES (@Id,@Name,@IsRestorable,@IsWarning,@IsError,@IsRemoved)",
                        new
                        {
                            Id = (int) fileState,
                            Name = fileState.ToString(),
                            IsRestorable = ((FileState) fileState).IsRestorable(),
                            IsWarning = ((FileState) fileState).IsWarning(),
                            IsError = ((FileState) fileState).IsError(),
                            IsRemoved = ((FileState) fileState).IsRemoved()
                        }, transaction: transaction);
                }

                // Gives every file that has no ProcessRule yet the default one.
                connection.Execute("UPDATE Files SET ProcessRule=@ProcessRule WHERE ProcessRule IS NULL",
                    new {ProcessRule = ProcessRule.Default}, transaction);

                _logger.Info("Remove deleted files, folders groups and volumes");
                CleanRemovedItems(transaction);
                RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(transaction);

                _logger.Info("Reset file and group items state to not processed.");
                InitializeProcessingState(transaction);

                dbTransaction.Commit();
            }
        }

        /// <summary>
        /// Replaces the whole BackupInfos table with the given items, binding each item's Id and
        /// Parameters properties; an empty sequence just empties the table.
        /// </summary>
        public void SaveBackupInfos(IEnumerable<VssBackupMetadata> backupData, IDbTransaction transaction = null)
        {
            // delete previous on on new backup infos
            GetDbConnection().ExecuteScalar("DELETE FROM BackupInfos", transaction: transaction);

            // add backupdata
            foreach (var xElement in backupData)
            {
                GetDbConnection().Execute("INSERT INTO BackupInfos (Id,Parameters) VALUES (@Id,@Parameters); ", xElement, transaction);
            }
        }
        #endregion
    }
}
