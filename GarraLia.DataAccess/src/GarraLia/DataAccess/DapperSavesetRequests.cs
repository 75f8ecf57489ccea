/*
 * Holds the SQLite command text that a Dapper data layer runs against a catalog of folders, files,
 * disk packs, disks, volumes, groups, file states and backup parameters, plus the row classes
 * Dapper maps folder rows onto. Most reads decide whether a row is restorable by joining its State
 * to FileStates and testing IsRestorable, and several queries come in a suffixed variant beside an
 * unsuffixed one that differ only in those filters. A Processed flag ties the commands together:
 * InitProcessState clears it, the update commands set it, and the unprocessed reads and deletes
 * select the rows still at 0. IsRemovedState, IsErrorState, IsWarningState and GetFileExtension
 * are not built-in SQLite functions, so they must be defined on the connection before any command
 * using them runs. DapperDirectoryWrapper.GetItem turns a mapped folder row into a
 * DirectoryInfoDbWrapper, converting stored tick counts to DateTime values.
 */
using System;
using System.Linq;
using Dapper;
using GarraLia.DataAccess.FileSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.DataAccess
{
    // ReSharper disable StringLiteralTypo
    internal class DapperSavesetRequests
    {
        #region Folders

        /// <summary>
        /// Shared SELECT prefix with alias fl; every piece appended to it begins with a space,
        /// which keeps the concatenated SQL valid.
        /// </summary>
        private const string SelectFolderQueryAll =
            @"SELECT fl.* FROM Folders fl ";

        /// <summary>
        /// Roots are folders with a NULL ParentId; EnumRootFolderChildren produces the same rows in
        /// the same FullName order.
        /// </summary>
        public const string GetRootFolders_U9 =
            @"SELECT fl.* FROM Folders fl " +
            @" WHERE fl.ParentId is null " +
            @"ORDER BY fl.FullName ";

        /// <summary>
        /// The LEFT JOIN keeps folders whose State has no FileStates row (fs.Id is then null) and
        /// treats them as restorable, as it does state 0; only a folder whose state row exists with
        /// a nonzero Id and IsRestorable other than 1 is dropped.
        /// </summary>
        public const string GetRestorableRootFolders =
            @"SELECT fl.* FROM Folders fl " +
            @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
            @" WHERE fl.ParentId is NULL AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) " +
            @" ORDER BY fl.FullName ";

        public const string GetChildFolders_U9 =
            @"SELECT fl.* FROM Folders fl " +
            " WHERE fl.ParentId=@parentId ORDER BY fl.FullName";

        public const string GetRestorableChildFolders_U19 =
            SelectFolderQueryAll +
            @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
            @" WHERE fl.ParentId=@parentId AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) " +
            " ORDER BY fl.FullName ";

        /// <summary>
        /// Differs from GetRestorableChildFolders_U19 only in also keeping folders whose state is
        /// 1001, whatever that state's IsRestorable flag is.
        /// </summary>
        public const string GetRestorableChildFolders =
            SelectFolderQueryAll +
            @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
            @" WHERE fl.ParentId=@parentId AND (fs.Id = 0 OR fs.Id is null OR fs.Id = " +
            "1001 OR fs.IsRestorable=1) " +
            " ORDER BY fl.FullName ";

        /// <summary>
        /// COLLATE NOCASE folds ASCII letters only, so "C:\Data" matches "c:\data", but non-ASCII
        /// letters must match exactly.
        /// </summary>
        public const string GetFolderByPath_U19 =
            SelectFolderQueryAll +
            @" WHERE fl.FullName=@path COLLATE NOCASE ";

        /// <summary>
        /// Has no COLLATE clause, so the match follows the FullName column's declared collation
        /// instead of the NOCASE rule of GetFolderByPath_U19.
        /// </summary>
        public const string GetFolderByPath =
            SelectFolderQueryAll +
            @" WHERE fl.FullName=@path ";

        public const string GetFolderById =
            SelectFolderQueryAll +
            @" WHERE fl.Id=@id ";

        public const string EnumRootFolderChildren =
            @"SELECT fl.* FROM Folders fl " +
            " WHERE fl.ParentId IS NULL " +
            " ORDER BY fl.FullName ";

        /// <summary>
        /// Existence probe returning a single row with 1 when any restorable file lies in a folder
        /// whose FullName matches the LIKE pattern, and no rows otherwise; LIMIT 1 ends the scan at
        /// the first hit. The caller supplies the wildcards, e.g. a pattern ending in % covers that
        /// folder and every path starting with it.
        /// </summary>
        public static readonly string HasRestorableFilesByParentPath =
            $@" SELECT 1 FROM Files fi " +
            @" INNER JOIN Folders fd ON fi.ParentId = fd.Id " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fd.FullName LIKE @ParentPath AND fs.IsRestorable=1 " +
            @"LIMIT 1";

        public static readonly string HasRestorableFilesByParentIds =
            @" SELECT 1 FROM Files fi " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fi.ParentId IN @ParentIds AND fs.IsRestorable=1 " +
            @"LIMIT 1";

        /// <summary>
        /// Uses the same LEFT JOIN restorable rule as the folder reads; folders with a NULL Hash
        /// are left out.
        /// </summary>
        public const string GetRestorableFolderHashes =
            @" SELECT Hash from Folders fl " +
            @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
            @" WHERE fl.Hash IS NOT NULL " +
            @"AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) ";

        /// <summary>
        /// Deletes every leaf folder with no child folders and no files, then counts the folders
        /// that are empty after the delete. Example: for A\B\C with only C empty, the first run
        /// deletes C and returns 1 because B is now empty; a second run deletes B and returns 1 for
        /// A; a count of 0 means nothing more would be removed.
        /// </summary>
        public const string RemoveEmptyFolders =
            @"DELETE FROM Folders WHERE Id IN(" +
            @"SELECT Id FROM Folders AS fldr " +
            @" WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            @" AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); " +
            @" SELECT COUNT() FROM Folders AS fldr " +
            @"WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            @"AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ";

        /// <summary>
        /// Like RemoveEmptyFolders, but an empty folder that has a Hash is kept, and the trailing
        /// count also counts only hashless empty folders.
        /// </summary>
        public const string RemoveEmptyFoldersForReport =
            @"DELETE FROM Folders WHERE Id IN(" +
            @"SELECT Id FROM Folders AS fldr " +
            @" WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            @" AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id) " +
            @" AND fldr.HASH IS NULL); " +
            @" SELECT COUNT() FROM Folders AS fldr " +
            @"WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            @"AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id) " +
            @"AND fldr.HASH IS NULL;";

        /// <summary>
        /// Deletes only empty folders whose State is 0, and the count considers only State 0
        /// folders, so an empty parent in any other state is neither deleted nor counted.
        /// </summary>
        public const string RemoveEmptyStatelessFolders =
            @"DELETE FROM Folders WHERE State = 0 AND Id IN(" +
            @"SELECT Id FROM Folders AS fldr " +
            @" WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            @" AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); " +
            @" SELECT COUNT() FROM Folders AS fldr " +
            @"WHERE State = 0 AND NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) " +
            @"AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ";

        /// <summary>
        /// The trailing SELECT last_insert_rowid() returns the new row's id in the same command,
        /// which depends on it running on the connection that did the insert.
        /// </summary>
        public const string CreateFolderItem =
            @"INSERT INTO Folders (Id,ParentId,FullName,State) " +
            @" VALUES(null,@ParentId,@FullName,@State); SELECT last_insert_rowid();";

        /// <summary>
        /// Overwrites every listed folder column but leaves ParentId and FullName, so a folder
        /// keeps its place in the tree after CreateFolderItem.
        /// </summary>
        public const string UpdateFolderInfo =
            @"UPDATE Folders SET State=@State, " +
            @"ModificationDate=@modificationDate, BackupDate=@BackupDate, Hash=@hash, FolderAttributes=@folderAttributes " +
            @"WHERE Id=@Id";

        public const string UpdateFolderState =
            @"UPDATE Folders SET State=@State WHERE Id=@Id";

        public const string UpdateFolderStateByHashRestorable =
            @"UPDATE Folders SET State=@State WHERE Hash=@Hash AND " +
            @" Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)";

        public const string ChangeFolderWithStateToState =
            "UPDATE Folders SET State=@ToState WHERE State=@FromState";

        /// <summary>
        /// Folders whose State has no FileStates row are not touched here, although the LEFT JOIN
        /// reads above treat such folders as restorable.
        /// </summary>
        public const string UpdateRestorableFolderStates =
            "UPDATE Folders SET State=@State WHERE Exists" +
            @" (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)";

        #endregion

        #region Files

        /// <summary>
        /// The LEFT JOIN keeps a file whose ParentId matches no folder, with FullName returned as
        /// NULL; fd.FullName lets Dapper fill the folder path next to the file columns.
        /// </summary>
        private const string SelectFileFolderQuery =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id ";

        /// <summary>
        /// Enumerates the unprocessed file infos of the folder given by @parentId.
        /// </summary>
        public const string GetUnprocessedChildFiles =
            SelectFileFolderQuery +
            @" WHERE fi.ParentId=@parentId AND fi.Processed=0 ";

        /// <summary>
        /// The INNER JOIN drops files whose State has no FileStates row; only IsRestorable=1 states
        /// qualify.
        /// </summary>
        private const string JoinRestorableChildFiles_U12 = 
                @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                @" WHERE fi.ParentId=@parentId AND fs.IsRestorable=1 ";

        /// <summary>
        /// Adds a LEFT JOIN on GroupFiles with GroupId IS null, so any file linked to a group is
        /// excluded from the child listing.
        /// </summary>
        private const string JoinRestorableChildFiles = @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                                        @" LEFT JOIN GroupFiles gf ON gf.FileId = fi.Id " +
                                                        @" WHERE fi.ParentId=@parentId AND fs.IsRestorable=1 " +
                                                        @" AND gf.GroupId IS null";

        public const string GetRestorableChildFiles_U12 =
            SelectFileFolderQuery +
            JoinRestorableChildFiles_U12;

        public const string GetRestorableChildFiles =
            SelectFileFolderQuery +
            JoinRestorableChildFiles;

        private const string SearchJoin =
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";

        /// <summary>
        /// With escape '!', a ! makes the following %, _ or ! literal; e.g. the pattern 'a!_b%'
        /// matches names starting with a_b. SQLite's LIKE ignores ASCII case by default.
        /// </summary>
        public const string SearchFiles =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";

        public const string FolderContainsFiles =
            @" SELECT 1 FROM Files fi " +
            @" INNER JOIN Folders fd on fi.ParentId=fd.Id " +
            @" WHERE fd.FullName LIKE @Path " +
            @" LIMIT 1";

        public const string FolderContainsFilesWithState =
            @" SELECT 1 FROM Files fi " +
            @" INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" WHERE fd.FullName LIKE @Path AND " +
            @" fi.State IN @States AND " +
            @" fi.Id NOT IN " +
            @" @Ids " +
            @" LIMIT 1";

        /// <summary>
        /// Looks a file up by its folder id and exact FileName.
        /// </summary>
        public const string GetFileByName =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" WHERE fi.ParentId=@parentId AND fi.FileName=@filename";

        /// <summary>
        /// Gets 1 file info by file name and folder path
        /// </summary>
        public const string GetFileByPath =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" WHERE fi.FileName=@filename and fd.FullName=@path ";

        /// <summary>
        /// Needs a matching folder path as well as a restorable state; the filter on fd.FullName
        /// rules out files without a folder row.
        /// </summary>
        public const string GetRestorableFileByPath =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fi.FileName=@filename AND fd.FullName=@path " +
            @"AND fs.IsRestorable=1";

        /// <summary>
        /// The LEFT JOINs on GroupFiles and VolumeFiles return one row per group and volume link,
        /// so a file linked to two groups appears twice; unlinked files come back with NULL GroupId
        /// and VolumeId.
        /// </summary>
        public const string GetAllNonProcessedFiles =
            @" SELECT fi.*, fd.FullName, gf.GroupId, vf.VolumeId FROM files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
            @" LEFT JOIN GroupFiles gf ON fi.Id = gf.FileId" +
            @" LEFT JOIN VolumeFiles vf ON fi.Id = vf.FileId " +
            @" WHERE fi.Processed = 0 ";

        /// <summary>
        /// Gets 1 file/folder info by info id
        /// </summary>
        public const string GetFileFolderById_U12 =
            SelectFileFolderQuery +
            @" WHERE fi.Id=@id";

        /// <summary>
        /// Adds GroupId to the file row; a file in several groups yields one row per group.
        /// </summary>
        public const string GetFileFolderGroupById_U18 =
            @" SELECT fi.*, fd.FullName, gf.GroupId FROM Files fi" +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
            @" WHERE fi.Id=@id";

        /// <summary>
        /// Adds both GroupId and VolumeId, so the row count is the product of the file's group and
        /// volume links, with at least one row when the file exists.
        /// </summary>
        public const string GetFileFolderGroupVolumeById =
            @" SELECT fi.*, fd.FullName, gf.GroupId, vf.VolumeId " +
            @"FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
            @" LEFT JOIN VolumeFiles vf ON fi.Id=vf.FileId " +
            @" WHERE fi.Id=@id";

        /// <summary>
        /// Gets 1 restorable file info by info id
        /// </summary>
        public const string GetRestorableFileById =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fi.Id=@id AND fs.IsRestorable=1";

        /// <summary>
        /// Because this and GetNotRestorableFiles both use an INNER JOIN on FileStates, a file
        /// whose state has no row appears in neither.
        /// </summary>
        public const string GetRestorableFiles =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fs.IsRestorable=1";

        public const string GetNotRestorableFiles =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fs.IsRestorable=0";

        /// <summary>
        /// Only non-NULL hashes of restorable files are returned; a hash shared by several files
        /// comes back once per file.
        /// </summary>
        public const string GetRestorableFileHashes =
            @" SELECT fi.Hash FROM Files fi" +
            @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
            @" WHERE fi.Hash IS NOT NULL AND fs.IsRestorable=1";

        /// <summary>
        /// The INNER JOIN on Folders drops files without a folder row, and the INNER JOIN on Groups
        /// drops links to groups that no longer exist.
        /// </summary>
        public const string GetRestorableFilesForGroupId =
            @"SELECT fi.*, fd.FullName, gf.GroupId FROM Files fi " +
            @" INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
            @" LEFT  JOIN GroupFiles gf ON gf.FileId = fi.Id " +
            @" INNER JOIN Groups on Groups.Id = gf.GroupId " +
            @" INNER JOIN Files on Files.Id = gf.FileId " +
            @" INNER JOIN FileStates on FileStates.Id = Files.State " +
            @" WHERE gf.GroupId=@groupId AND FileStates.IsRestorable=1";

        /// <summary>
        /// Creates a new file info.
        /// </summary>
        public const string CreateFileItem =
            @"INSERT INTO Files (Id,ParentId,FileName,Size, State, ModificationDate,Hash,Processed,BackupAttribute) " +
            @" VALUES (null,@ParentId,@FileName,@Size,@State, @ModificationDate,@Hash,@Processed, @BackupAttribute); SELECT last_insert_rowid();";

        /// <summary>
        /// Sets Processed for one file; rows still at 0 after InitProcessState are the ones
        /// GetAllNonProcessedFiles and DeleteUnprocessedFiles select.
        /// </summary>
        public const string UpdateProcessedFile =
            @"UPDATE Files SET Processed=@Processed WHERE Id=@Id";

        public const string UpdateFileState =
            @"UPDATE Files SET State=@State, Processed=@Processed WHERE Id=@Id";

        public const string ChangeFileWithStateToState =
            "UPDATE Files SET State=@ToState WHERE State=@FromState";

        public const string UpdateRestorableFileStates =
            "UPDATE Files SET State=@State WHERE Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)";

        public const string UpdateFileStateByHashRestorable =
            "UPDATE Files SET State=@State WHERE Hash=@Hash AND " +
            @" Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)";

        /// <summary>
        /// Overwrites every listed file column but leaves ParentId and FileName.
        /// </summary>
        public const string UpdateFileInfo =
            @"UPDATE Files SET State=@State, ModificationDate=@ModificationDate, BackupDate=@BackupDate, Size=@Size, Processed=@Processed, Hash=@Hash, BackupAttribute=@BackupAttribute, FileAttributes=@fileAttributes " +
            @"WHERE Id=@Id";

        public const string UpdateFileStateAndTime =
            @"UPDATE Files SET State=@State, ModificationDate=@ModificationDate WHERE Id=@Id";

        /// <summary>
        /// Three statements in one command reset Processed on Files, Groups and Volumes, starting a
        /// new pass in which each touched row is flagged again.
        /// </summary>
        public const string InitProcessState =
            @"UPDATE Files SET Processed=0; UPDATE Groups SET Processed=0; UPDATE Volumes SET Processed=0";

        public const string DeleteFilesWithState =
            @"DELETE FROM Files WHERE State IN @states";

        /// <summary>
        /// Removes all file infos with state=<see cref="FileState.Removed" />.
        /// </summary>
        public const string CleanRemovedFiles =
            @"DELETE FROM Files WHERE IsRemovedState(State)";

        /// <summary>
        /// Removes all Groups with state=<see cref="FileState.Removed" />.
        /// </summary>
        public const string CleanRemovedGroups =
            @"DELETE FROM Groups WHERE IsRemovedState(State)";

        /// <summary>
        /// Removes all Volumes with state=<see cref="FileState.Removed" />.
        /// </summary>
        public const string CleanRemovedVolumes =
            @"DELETE FROM Volumes WHERE IsRemovedState(State)";

        /// <summary>
        /// Removes files left at Processed 0, typically after a pass started by InitProcessState;
        /// link rows pointing to them are cleared by CleanVolumeFiles and CleanGroupFiles.
        /// </summary>
        public const string DeleteUnprocessedFiles =
            @"DELETE FROM Files WHERE Processed = 0";

        /// <summary>
        /// Returns one row with the count and total size of restorable files; ifnull turns the NULL
        /// Sum over no rows into 0, so an empty table gives Count 0 and Size 0. IsRestorable != 0
        /// accepts any nonzero flag.
        /// </summary>
        public const string GetInfo_U12 =
            @"SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files " +
            @"JOIN FileStates ON FileStates.Id = Files.State " +
            @"WHERE FileStates.IsRestorable != 0";
        /// <summary>
        /// Same totals as GetInfo_U12 but skips every file linked to a group, since the LEFT JOIN
        /// leaves GroupId null only for unlinked files.
        /// </summary>
        public const string GetInfo =
            @"SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files " +
            @"LEFT JOIN GroupFiles on Files.Id = GroupFiles.FileId " +
            @"JOIN FileStates ON FileStates.Id = Files.State " +
            @" WHERE FileStates.IsRestorable != 0 "+
            @"AND GroupId is null";

        public const string GetRestorableVirtualDisksFiles =
            @" SELECT fi.*, fd.FullName " +
            @" FROM Files fi " +
            @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
            @"    INNER JOIN GroupFiles gf ON gf.FileId = fi.Id " +
            @"    JOIN Groups gp ON gp.Id = gf.GroupId " +
            @"    INNER JOIN FileStates fs ON fs.Id = fi.State " +
            @"    WHERE fs.IsRestorable " +
            @"    AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension " +
            @"    AND gp.Id = @GroupId";

        #endregion
        #region Others

        /// <summary>
        /// Ids are inserted explicitly so they match the State values stored in Files, Folders,
        /// Groups and Volumes.
        /// </summary>
        public const string InsertFileState =
            "INSERT INTO FileStates (Id,Name,IsRestorable,IsWarning,IsError,IsRemoved) VALUES (@Id,@Name,@IsRestorable,@IsWarning,@IsError,@IsRemoved)";

        /// <summary>
        /// With FileStates empty, every INNER JOIN restorable query returns nothing, while the LEFT
        /// JOIN folder reads treat every folder as restorable.
        /// </summary>
        public const string RemoveAllFileStates =
            "DELETE FROM FileStates";

        #endregion Others

        #region Packs

        public const string GetPackInfo =
            @"SELECT Id, Name FROM DiskPacks";

        /// <summary>
        /// Volume names are compared ignoring ASCII case.
        /// </summary>
        public const string GetPackId =
            "SELECT DiskPackId FROM Volumes WHERE VolumeName=@VolumeName COLLATE NOCASE";

        /// <summary>
        /// Signature is returned under the alias SignatureString, so Dapper maps it onto a member
        /// of that name.
        /// </summary>
        public const string GetDiskInfo =
            @"SELECT PhysicalName, DiskPackId, PartitionStyle, FriendlyName, Size, Flags, Signature as SignatureString, IsDynamic FROM Disks " +
            @"WHERE DiskPackId=@Id";

        public const string GetVolumeInfo =
            @"SELECT * FROM Volumes " +
            @"WHERE DiskPackId=@Id";

        public const string GetRestorableVolumeInfo =
            @"SELECT v.* FROM Volumes v " +
            @"INNER JOIN FileStates on FileStates.Id = v.State " +
            @"WHERE DiskPackId=@Id AND FileStates.IsRestorable=1";

        /// <summary>
        /// Unlike GetPackId, this lookup has no NOCASE clause.
        /// </summary>
        public const string GetVolumeId =
            @"SELECT Id FROM Volumes WHERE VolumeName=@volumeName";

        public const string GetDisk =
            @"SELECT * FROM Disks WHERE PhysicalName=@PhysicalName COLLATE NOCASE";

        public const string CountSpecialGptVolume =
            @"SELECT Count(*) FROM Volumes WHERE GptType != @GptType";

        /// <summary>
        /// IS NOT NULL keeps NULL out of the NOT IN list; one NULL there would make NOT IN unknown
        /// for every row and return nothing.
        /// </summary>
        public const string GetEspVolumeFiles_U18 =
            @"SELECT Id FROM Files WHERE Id NOT IN (SELECT FileId FROM Volumes WHERE FileId IS NOT NULL)";

        public const string GetRestorableVolumeFiles =
            @"SELECT FileId FROM VolumeFiles " +
            @"INNER JOIN Files on Files.Id = FileId " +
            @"INNER JOIN FileStates on FileStates.Id = Files.State " +
            @"WHERE VolumeId=@Id AND FileStates.IsRestorable=1";

        public const string GetAllVolumes =
            @"SELECT" +
            @" Id," +
            @" VolumeName," +
            @" Processed," +
            @" (CASE Processed WHEN 0 THEN @DefaultState ELSE State END) " +
            @" as State," +
            @" (SELECT Count(*)" +
            @" FROM VolumeFiles" +
            @" inner JOIN Files on Files.Id = VolumeFiles.FileId" +
            @" WHERE Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1) " +
            @" as FileCount," +
            @" (SELECT Files.State" +
            @" FROM VolumeFiles" +
            @" inner JOIN Files on Files.Id = VolumeFiles.FileId" +
            @" WHERE IsErrorState(Files.State) AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1" +
            @" LIMIT 1) " +
            @" as ErrorState," +
            @" (SELECT Files.State" +
            @" FROM VolumeFiles" +
            @" inner JOIN Files on Files.Id = VolumeFiles.FileId" +
            @" WHERE IsWarningState(Files.State) AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1" +
            @" LIMIT 1) " +
            @" as WarningState" +
            @" FROM Volumes; ";

        /// <summary>
        /// Positional VALUES depend on DiskPacks having exactly the id and name columns in that
        /// order.
        /// </summary>
        public const string CreateDiskPacks =
            @"INSERT INTO DiskPacks VALUES (null, @Name); SELECT last_insert_rowid();";

        /// <summary>
        /// Positional VALUES rely on the Disks column order matching this list.
        /// </summary>
        public const string AddDisk =
            @"INSERT INTO Disks VALUES (@PhysicalName, @DiskPackId, @PartitionStyle, @FriendlyName, @Size, @Flags, @Signature, @IsDynamic);";

        /// <summary>
        /// Rows are found by Signature, so a disk whose PhysicalName changed is updated rather than
        /// added.
        /// </summary>
        public const string UpdateDisk =
            @"UPDATE Disks SET " +
            @" PhysicalName=@PhysicalName," +
            @" PartitionStyle=@PartitionStyle," +
            @" FriendlyName=@FriendlyName," +
            @" Size=@Size," +
            @" Flags=@Flags," +
            @" IsDynamic=@IsDynamic" +
            @" WHERE Signature=@Signature ;";


        /// <summary>
        /// Processed is inserted as NULL, so GetAllVolumes keeps the stored State until
        /// UpdateVolumeState sets Processed to 1.
        /// </summary>
        public const string AddVolume =
            @"INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed) " +
            @"VALUES (null,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); SELECT last_insert_rowid();";

        /// <summary>
        /// Takes the Id from the caller; last_insert_rowid() then returns that id.
        /// </summary>
        public const string AddVolumeWithId =
            @"INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed) " +
            @"VALUES (@Id,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); SELECT last_insert_rowid();";

        /// <summary>
        /// OR IGNORE turns a constraint conflict on this link into a skipped insert instead of an
        /// error.
        /// </summary>
        public const string CreateVolumeFileItem =
            @"INSERT OR IGNORE INTO VolumeFiles (VolumeId, FileId) VALUES (@VolumeId, @FileId);";

        /// <summary>
        /// Runs in order: packs with no volume are deleted first, then disks whose pack no longer
        /// exists, so disks of packs deleted in the same command go too.
        /// </summary>
        public const string RemoveUnusedDisksPacksAndDisks =
            @"DELETE FROM DiskPacks WHERE Id NOT IN (SELECT DiskpackId FROM Volumes); DELETE FROM Disks WHERE DiskPackId NOT IN (SELECT Id FROM DiskPacks);";

        public const string UpdateVolumeState =
            @"UPDATE Volumes SET State=@State, Processed=1 WHERE Id=@Id";

        public const string UpdateVolume =
            @"UPDATE Volumes SET FriendlyName=@FriendlyName, Type=@Type, Size=@Size, Flags=@Flags, FileSystemType=@FileSystemType, AllocationUnit=@AllocationUnit, CompressionSupported=@CompressionSupported, DriveLetter=@DriveLetter, GptType=@GptType WHERE Id=@Id";

        /// <summary>
        /// Removes link rows whose FileId no longer matches any file; the LEFT JOIN yields a NULL
        /// Files.Id exactly for those.
        /// </summary>
        public const string CleanVolumeFiles =
            @"DELETE FROM VolumeFiles WHERE FileId IN (SELECT VolumeFiles.FileId FROM VolumeFiles LEFT JOIN Files on Files.Id = VolumeFiles.FileId WHERE Files.Id is NULL);";

        #endregion Packs

        #region Volumes
        #endregion Volumes

        #region Groups

        /// <summary>
        /// Roots are groups with a NULL ParentId.
        /// </summary>
        public const string GetGroupRoots =
            @"SELECT gr.*" +
            @" FROM Groups gr " +
            @" WHERE gr.ParentId is null";

        public const string GetRestorableGroupsByParentId_U13 =
            @"SELECT gr.*" +
            @" FROM Groups AS gr " +
            @" INNER JOIN FileStates fs ON fs.Id = gr.State " +

            @" WHERE gr.ParentId=@parentId AND" +
            @" fs.IsRestorable=1";

        /// <summary>
        /// Also keeps groups in state 57 regardless of that state's IsRestorable flag.
        /// </summary>
        public const string GetRestorableGroupsByParentId_U17 =
            @"SELECT gr.*" +
            @" FROM Groups AS gr " +
            @" INNER JOIN FileStates fs ON fs.Id = gr.State " +
            @" WHERE gr.ParentId=@parentId AND"+ 
            @" (gr.State = 57 OR fs.IsRestorable=1)";

        public const string GetRestorableGroupsByParentId =
            @"SELECT gr.*" +
            @" FROM Groups AS gr " +
            @" INNER JOIN FileStates fs ON fs.Id = gr.State " +
            @" WHERE gr.ParentId=@parentId AND" +
            @" fs.IsRestorable=1";

        public const string GetGroupIdByPath =
            @"SELECT Id FROM Groups WHERE VirtualPath=@VirtualPath COLLATE NOCASE";

        /// <summary>
        /// DISTINCT reduces one row per matching file to one row per group, so each group with at
        /// least one restorable virtual-disk file appears once, ordered by Name.
        /// </summary>
        public const string GetRestorableVirtualMachineGroups =
            @"SELECT DISTINCT (gp.Id), gp.Name" +
            @" FROM Groups gp " +
            @" INNER JOIN GroupFiles gf ON gf.GroupId = gp.Id " +
            @" INNER JOIN Files fi ON fi.Id = gf.FileId " +
            @" INNER JOIN FileStates fs ON fs.Id = fi.State " +
            @" WHERE fs.IsRestorable " +
            @" AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension " +
            @" ORDER BY gp.Name";

        public const string GetAllGroups =
            @"SELECT" +
            @" gp.Id," +
            @" gp.ParentId," +
            @" gp.Name," +
            @" gp.Processed, " +
            @" (CASE gp.Processed WHEN 0 THEN @DefaultState ELSE gp.State END) as State, " +
            @" (SELECT Count(*)" +
            @" FROM GroupFiles gf" +
            @" INNER JOIN Files fi ON fi.Id = gf.FileId" +
            @" WHERE gp.Id = gf.GroupId AND fi.Processed = 1) as FileCount, " +
            @" (SELECT fi.State" +
            @" FROM GroupFiles gf" +
            @" INNER JOIN Files fi ON fi.Id = gf.FileId" +
            @" WHERE IsErrorState(fi.State) AND gp.Id = gf.GroupId AND fi.Processed = 1" +
            @" LIMIT 1) as ErrorState, " +
            @" (SELECT fi.State" +
            @" FROM GroupFiles gf" +
            @" INNER JOIN Files fi ON fi.Id = gf.FileId" +
            @" WHERE IsWarningState(fi.State) AND gp.Id = gf.GroupId AND fi.Processed = 1" +
            @" LIMIT 1) as WarningState " +
            @" FROM Groups gp; ";

        public const string GetRestorableGroupIdByPath_U17 =
            @"SELECT gp.Id FROM Groups gp " +
            @" INNER JOIN FileStates fs on fs.Id = gp.State " +
            @" WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND (gp.State = 57 OR fs.IsRestorable=1) ";

        /// <summary>
        /// VirtualPath matches ignoring ASCII case, and the group's own state must be restorable.
        /// </summary>
        public const string GetRestorableGroupIdByPath =
            @"SELECT gp.Id FROM Groups gp" +
            @" INNER JOIN FileStates fs on fs.Id = gp.State " +
            @" WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND fs.IsRestorable=1 ";

        /// <summary>
        /// Using IN over GroupFiles counts each file once even if it is linked to the group more
        /// than once.
        /// </summary>
        public const string GetCountByGroupId =
            @"SELECT Count(*) AS Count, ifnull(Sum(fi.Size),0) AS Size " +
            @" FROM Files fi " +
            @" INNER JOIN FileStates fs ON fs.Id = fi.State " +
            @" WHERE fi.Id IN (SELECT gf.FileId FROM GroupFiles gf WHERE gf.GroupId = @groupId) AND fs.IsRestorable=1";


        public const string GetGroupIdsByParentId =
            @"SELECT gp.Id" +
            @" FROM Groups gp" +
            @" WHERE gp.ParentId = @ParentId";

        /// <summary>
        /// Appended after a WHERE clause, so it starts with AND; also accepts state 57 regardless
        /// of IsRestorable.
        /// </summary>
        private const string RestorableGroupState_U17 = @" AND (parents.State=57 OR FileStates.IsRestorable=1) ";
        private const string RestorableGroupState = @" AND FileStates.IsRestorable=1 ";
        private const string GetRestorableGroupComponentsByPathBase =
            "WITH RECURSIVE parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) " +
                @" AS " +
                @" (SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State " +
                @" FROM Groups " +
                @" WHERE VirtualPath=@VirtualPath " +
                @" UNION " +
                @" SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State " +
                @" FROM Groups i " +
                @" JOIN parents p ON i.parentId = p.id) " +
            @" SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath FROM parents " +
            @" INNER JOIN FileStates ON FileStates.Id = parents.State " +
            @" WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) ";

        /// <summary>
        /// Same walk as GetRestorableGroupComponentsByPathBase without the ComponentFullPath
        /// column, using the RestorableGroupState_U17 state filter.
        /// </summary>
        public const string GetRestorableGroupComponentsByPath_U13 =
            "WITH RECURSIVE parents(id, parentId, VirtualPath, Name, State) " +
            @" AS " +
            @" (SELECT id, parentId, VirtualPath, Name, State " +
            @" FROM Groups " +
            @" WHERE VirtualPath=@VirtualPath " +
            @" UNION " +
            @" SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.State " +
            @" FROM Groups i " +
            @" JOIN parents p ON i.parentId = p.id) " +
            @" SELECT parents.Id, VirtualPath, parents.Name FROM parents " +
            @" INNER JOIN FileStates ON FileStates.Id = parents.State " +
            @" WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) " +
            RestorableGroupState_U17;

        public const string GetRestorableGroupComponentsByPath_U17 =
            GetRestorableGroupComponentsByPathBase +
            RestorableGroupState_U17;

        public const string GetRestorableGroupComponentsByPath =
            GetRestorableGroupComponentsByPathBase +
            RestorableGroupState;

        /// <summary>
        /// Selects error or warning groups that are leaves; WHERE gchild.ParentId NOT null keeps
        /// NULL out of the NOT IN list, which would otherwise make it return no rows.
        /// </summary>
        public const string GetNotRestorableGroups_U17 =
            @"SELECT Gr.*" +
            @" FROM Groups Gr" +
            @" WHERE ((IsErrorState(Gr.State) OR IsWarningState(Gr.State)) " +
            @" AND Gr.id NOT IN" +
            @" (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";

        /// <summary>
        /// Leaf groups whose state row is not restorable; groups with a state missing from
        /// FileStates are dropped by the INNER JOIN.
        /// </summary>
        public const string GetNotRestorableGroups =
            @"SELECT Gr.*" +
            @" FROM Groups Gr" +
            @" INNER JOIN FileStates on FileStates.Id = Gr.State " +
            @" WHERE ((NOT FileStates.IsRestorable=1) " +
            @" AND Gr.id NOT IN" +
            @" (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";

        /// <summary>
        /// Returns the new group id via last_insert_rowid() in the same command.
        /// </summary>
        public const string CreateGroupItem =
            @"INSERT INTO Groups (Id, ParentId, VirtualPath, Name, State, ComponentFullPath) " +
            @"VALUES (null, @ParentId, @VirtualPath, @Name, @State, @ComponentFullPath);" +
            @"SELECT last_insert_rowid();";

        /// <summary>
        /// A conflicting link is skipped instead of raising an error.
        /// </summary>
        public const string CreateGroupFileItem =
            @"INSERT OR IGNORE INTO GroupFiles (GroupId, FileId) VALUES (@GroupId, @FileId);";

        /// <summary>
        /// Deletes groups with no child groups and no file links, then counts groups that became
        /// empty, so a nonzero result means another run would remove parents freed by this one.
        /// </summary>
        public const string RemoveEmptyGroups =
            @"DELETE FROM Groups WHERE Id IN (" +
            @"SELECT Id FROM Groups AS grps " +
            @"WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id)" +
            @"       AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id));" +
            @"SELECT COUNT() FROM Groups AS grps " +
            @"WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id)" +
            @"       AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id);";

        public const string UpdateGroup =
            @"UPDATE Groups SET Name=@Name, ComponentFullPath=@ComponentFullPath WHERE Id=@Id";

        /// <summary>
        /// Also sets Processed to 1, so GetAllGroups reports the stored state from then on.
        /// </summary>
        public const string UpdateGroupState =
            @"UPDATE Groups SET State=@State, Processed=1 WHERE Id=@Id";

        /// <summary>
        /// Removes group links whose file no longer exists, mirroring CleanVolumeFiles.
        /// </summary>
        public const string CleanGroupFiles =
            @"DELETE FROM GroupFiles where FileId IN (SELECT GroupFiles.FileId FROM GroupFiles LEFT JOIN Files on Files.Id = GroupFiles.FileId WHERE Files.Id is NULL);";

        #endregion Groups

        #region BackupInfo

        public const string InsertBackupInfos =
            @"INSERT INTO BackupInfos (Id,Parameters) VALUES (@Id,@Parameters); ";

        public const string ClearBackupInfos =
            @"DELETE FROM BackupInfos";

        public const string GetBackupInfos_U18 =
            "SELECT VssDoc FROM BackupInfos; ";

        /// <summary>
        /// Reads the same Id and Parameters columns that InsertBackupInfos writes.
        /// </summary>
        public const string GetBackupInfos =
            "SELECT Id, Parameters FROM BackupInfos; ";

        /// <summary>
        /// INSERT OR REPLACE deletes a row whose unique key conflicts with the new one and inserts
        /// the new values.
        /// </summary>
        public const string AddOrUpdateParameter =
            "INSERT OR REPLACE INTO Parameters (key, value) VALUES (@key, @value); ";

        #endregion
    }
    // ReSharper restore StringLiteralTypo

    public class DapperFileSystemInfoWrapper
    {
        /// <summary>
        /// GroupId and VolumeId stay null unless the query joins GroupFiles or VolumeFiles and the
        /// row has a link.
        /// </summary>
        public long? GroupId { get; set; }
        public long? VolumeId { get; set; }
        public long Id { get; set; }
        public long? ParentId { get; set; }
        public string FullName { get; set; }
        public FileState State { get; set; }
        /// <summary>
        /// Stored as ticks; GetItem passes the value to new DateTime(long), where 0 gives
        /// DateTime.MinValue and a value outside the DateTime range throws.
        /// </summary>
        public long BackupDate { get; set; }
        public long ModificationDate { get; set; }
        /// <summary>
        /// Mapped from the BLOB Hash column; null when the row has no hash.
        /// </summary>
        public byte[] Hash { get; set; }
        protected readonly char[] CharTrim = {System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar};
    }

    /// <summary>
    /// Folder row shape for Dapper, adding the attributes column that UpdateFolderInfo writes.
    /// </summary>
    public class DapperDirectoryWrapper : DapperFileSystemInfoWrapper
    {
        public System.IO.FileAttributes FolderAttributes { get; set; }

        /// <summary>
        /// Copies the mapped columns into a new DirectoryInfoDbWrapper, taking FileName from the
        /// result of GetDirectoryName on FullName and converting both tick counts to DateTime
        /// values.
        /// </summary>
        public IDirectoryInfo GetItem()
        {
            return new DirectoryInfoDbWrapper
            {
                Id = Id,
                ParentId = ParentId,
                FullName = FullName,
                State = State,
                FileName = FullName.GetDirectoryName(),
                Hash = Hash,
                Attributes = FolderAttributes,
                BackupDate = new DateTime(BackupDate),
                ModificationDate = new DateTime(ModificationDate)
            };
        }
    }
}
