/*
 * Holds SQL text, as constants and two static readonly strings, for a SQLite store of folders,
 * files, groups, disk packs, disks, volumes and backup infos. Nothing here runs SQL: callers pass
 * these strings with parameter objects whose property names match the @names. File and folder
 * reads are built from shared private column lists and WHERE fragments, and the suffixed variants
 * (_U9, _U16, _U17 and so on) differ from the unsuffixed ones only in their joins or columns. Most
 * restorable queries inner join FileStates, so rows whose State has no FileStates entry are left
 * out. The Processed flags link the reset, state-update, summary and delete statements.
 */
namespace GarroTia.DataAccess
{
	internal class DapperSavesetRequests
	{
		/// <summary>
		/// Column list without State; the _U9 folder queries built on it never filter by state and
		/// return no State column.
		/// </summary>
		private const string SelectFolderQuery_U9 = "SELECT Id,ParentId,FullName FROM Folders ";
		/// <summary>
		/// Aliases Folders as fl so the restorable queries can join FileStates and still name fl.Id
		/// unambiguously; the trailing space keeps appended clauses separated.
		/// </summary>
		private const string SelectFolderQuery = "SELECT fl.Id,ParentId,FullName,State FROM Folders fl ";

		public const string GetRootFolders_U9 = SelectFolderQuery_U9 + " WHERE ParentId is null ORDER BY FullName";
		/// <summary>
		/// The INNER JOIN drops root folders whose State has no FileStates row, while the fs.Id = 0
		/// branch keeps a folder in state 0 even when that state row is not marked restorable.
		/// </summary>
		public const string GetRestorableRootFolders = SelectFolderQuery +
			" INNER JOIN FileStates fs ON fl.State=fs.Id " +
			" WHERE ParentId is NULL AND (fs.Id = 0 OR fs.IsRestorable=1) " +
			" ORDER BY FullName";

		public const string GetChildFolders_U9 = SelectFolderQuery_U9 +
			" WHERE ParentId=@parentId ORDER BY FullName";
		public const string GetRestorableChildFolders = SelectFolderQuery +
			" INNER JOIN FileStates fs ON fl.State=fs.Id " +
			" WHERE ParentId=@parentId AND (fs.Id = 0 OR fs.IsRestorable=1) " +
			" ORDER BY FullName";

		/// <summary>
		/// _U9 and _U10 compare paths case-insensitively with COLLATE NOCASE, so paths differing
		/// only in letter case match; the unsuffixed GetFolderByPath omits it, so its match follows
		/// the column's own collation.
		/// </summary>
		public const string GetFolderByPath_U9 = SelectFolderQuery_U9 +
			" WHERE FullName=@path COLLATE NOCASE";
		public const string GetFolderByPath_U10 = SelectFolderQuery +
			" WHERE FullName=@path COLLATE NOCASE";
		public const string GetFolderByPath = SelectFolderQuery + " WHERE FullName=@path";

		public const string EnumRootFolderChildren_U9 = SelectFolderQuery_U9 +
			" WHERE ParentId IS NULL " +
			" ORDER BY FullName";
		/// <summary>
		/// Same filter and order as GetRootFolders_U9, but it returns State and applies no state
		/// filter.
		/// </summary>
		public const string EnumRootFolderChildren = SelectFolderQuery +
			"WHERE ParentId IS NULL " +
			" ORDER BY FullName";

		/// <summary>
		/// Deletes only folders that are currently leaves, meaning no child folder and no file,
		/// then counts the folders that are leaves after the delete. For a chain A/B/C with no
		/// files, one run deletes C and returns 1 because B is now empty, a second deletes B and
		/// returns 1, and a third deletes A and returns 0.
		/// </summary>
		public const string RemoveEmptyFolders =
			"DELETE FROM Folders WHERE Id IN(SELECT Id FROM Folders AS fldr " +
			" WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) "
			+ " AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); " +
			" SELECT COUNT() FROM Folders AS fldr WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ";


		/// <summary>
		/// Removes all stateless folders without file or folder children.
		/// </summary>
		public const string RemoveEmptyStatelessFolders =
			"DELETE FROM Folders WHERE State = 0 AND Id IN(SELECT Id FROM Folders AS fldr " +
			" WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) "
			+ " AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); " +
			" SELECT COUNT() FROM Folders AS fldr WHERE State = 0 AND NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ";


		/// <summary>
		/// Passes a null Id and returns last_insert_rowid() in the same command, so the caller
		/// reads the new key as a scalar result.
		/// </summary>
		public const string CreateFolderItem = "INSERT INTO Folders (Id,ParentId,FullName,State) " +
			" VALUES(null,@ParentId,@FullName,@State); SELECT last_insert_rowid();";

		public const string UpdateFolderState = "UPDATE Folders SET State=@State WHERE Id=@Id";

		/// <summary>
		/// Returns only ids, using the same state-0-or-restorable rule as
		/// GetRestorableChildFolders; GetRestorableFolderIdsByRoot applies it to root folders.
		/// </summary>
		public const string GetRestorableFolderIdsByParentId = "SELECT fl.Id from Folders fl " +
			" INNER JOIN FileStates fs ON fl.State=fs.Id " +
			" WHERE fl.ParentId=@ParentId AND " +
			" (fs.Id = 0 OR fs.IsRestorable=1) ";

		public const string GetRestorableFolderIdsByRoot = "SELECT fl.Id from Folders fl " +
			" INNER JOIN FileStates fs ON fl.State=fs.Id " +
			" WHERE fl.ParentId is NULL AND " +
			" (fs.Id = 0 OR fs.IsRestorable=1) ";

		/// <summary>
		/// _U16 inner joins Folders, so a file whose ParentId matches no folder is dropped; _U17
		/// and SelectFileQuery left join and return such a file with a null ParentFullName.
		/// </summary>
		private const string SelectFileQuery_U16 = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed FROM Files fi INNER JOIN Folders fd ON fi.ParentId=fd.Id ";
		private const string SelectFileQuery_U17 = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed FROM Files fi LEFT JOIN Folders fd ON fi.ParentId=fd.Id ";
		/// <summary>
		/// Repeats SelectFileQuery's columns, including BackupAttribute, so GetAllNonProcessedFiles
		/// can prepend group and volume ids; the two lists must stay in step.
		/// </summary>
		private const string FileColumnList = "fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute";

		private const string SelectFileQuery = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute FROM Files fi LEFT JOIN Folders fd ON fi.ParentId=fd.Id ";

		private const string WhereUnprocessedChildFiles = " WHERE fi.ParentId=@parentId AND Processed=0";
		public const string GetUnprocessedChildFiles_U16 = SelectFileQuery_U16 + WhereUnprocessedChildFiles;
		public const string GetUnprocessedChildFiles_U17 = SelectFileQuery_U17 + WhereUnprocessedChildFiles;
		public const string GetUnprocessedChildFiles = SelectFileQuery + WhereUnprocessedChildFiles;

		private const string JoinRestorableChildFiles_U12 = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
							" WHERE fi.ParentId=@parentId AND fs.IsRestorable=1";

		/// <summary>
		/// The LEFT JOIN on GroupFiles with GroupId IS null keeps only files linked to no group, so
		/// grouped files are excluded; the _U12 fragment has no such filter and returns them too.
		/// </summary>
		private const string JoinRestorableChildFiles = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
													" LEFT JOIN GroupFiles" +
													" on GroupFiles.FileId = fi.Id " +
													" WHERE fi.ParentId=@parentId AND fs.IsRestorable=1 " +
													"  AND GroupFiles.GroupId IS null";

		public const string GetRestorableChildFiles_U12 = SelectFileQuery_U16 + JoinRestorableChildFiles_U12;
		public const string GetRestorableChildFiles_U16 = SelectFileQuery_U16 + JoinRestorableChildFiles;
		public const string GetRestorableChildFiles_U17 = SelectFileQuery_U17 + JoinRestorableChildFiles;
		public const string GetRestorableChildFiles = SelectFileQuery + JoinRestorableChildFiles;


		/// <summary>
		/// Passes a null Id and returns last_insert_rowid() in the same command; the parameter
		/// object needs all eight named values, including Processed and BackupAttribute.
		/// </summary>
		public const string CreateFileItem = "INSERT INTO Files (Id,ParentId,FileName,Size, State, ModificationDate,Hash,Processed,BackupAttribute) " +
			" VALUES (null,@ParentId,@FileName,@Size,@State, @ModificationDate,@Hash,@Processed, @BackupAttribute); SELECT last_insert_rowid();";

		public const string UpdateProcessedFile = "UPDATE Files SET Processed=@Processed WHERE Id=@Id";

		/// <summary>
		/// Unlike UpdateProcessedFile, this sets Processed together with State, so one call writes
		/// both.
		/// </summary>
		public const string UpdateFileState = "UPDATE Files SET State=@State, Processed=@Processed WHERE Id=@Id";
		public const string ChangeFileWithStateToState = "UPDATE Files SET State=@ToState WHERE State=@FromState";

		public const string UpdateRestorableFileStates = "UPDATE Files SET State=@State " +
														 "WHERE " +
														 "Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)";

		public const string UpdateFileStateByHashRestorable = "UPDATE Files SET State=@State " +
																 "WHERE " +
																 "Hash=@Hash AND " +
																 " Exists (SELECT * FROM FileStates fs WHERE fs.Id=State AND fs.IsRestorable=1)";

		/// <summary>
		/// Overwrites every column except ParentId and FileName, so the file keeps its place in the
		/// tree.
		/// </summary>
		public const string UpdateFileInfo = "UPDATE Files SET State=@State, ModificationDate=@ModificationDate, Size=@Size, Processed=@Processed, Hash=@Hash, BackupAttribute=@BackupAttribute WHERE Id=@Id";
		public const string UpdateFileStateAndTime = "UPDATE Files SET State=@State, ModificationDate=@ModificationDate WHERE Id=@Id";

		/// <summary>
		/// :Pattern uses the colon prefix that SQLite also accepts. Because of escape '!', a
		/// literal %, _ or ! in a search term must be prefixed with ! by the caller; for example, a
		/// term a_b becomes a!_b. Only restorable files match.
		/// </summary>
		private const string SearchJoin = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
																	" WHERE fi.FileName like :Pattern escape '!' AND fs.IsRestorable=1";
		public const string SearchFiles_U16 = SelectFileQuery_U16 + SearchJoin;
		public const string SearchFiles_U17 = SelectFileQuery_U17 + SearchJoin;
		public const string SearchFiles = SelectFileQuery + SearchJoin;

		public const string FolderContainsFiles = "SELECT 1 FROM Files inner join Folders on Files.ParentId=Folders.Id " +
			" WHERE Folders.FullName LIKE @Path " +
			" LIMIT 1";

		public const string FolderContainsFilesWithState =
			"SELECT 1 FROM Files inner join Folders on Files.ParentId=Folders.Id " +
			" WHERE " +
			" Folders.FullName LIKE @Path AND " +
			" Files.State IN @States AND " +
			" Files.Id NOT IN " +
			" @Ids " +
			" LIMIT 1";

		public const string InitProcessState = "UPDATE Files SET Processed=0; UPDATE Groups SET Processed=0; UPDATE Volumes SET Processed=0";

		/// <summary>
		/// The left joins keep files that have no group, volume or folder, giving null ids, but a
		/// file comes back once per link; a file in two groups and one volume appears twice.
		/// </summary>
		public const string GetAllNonProcessedFiles = "SELECT GroupFiles.GroupId, VolumeFiles.VolumeId, " + FileColumnList +
				" FROM files fi " + " LEFT JOIN Folders fd ON fi.ParentId=fd.Id" +
				" LEFT JOIN GroupFiles ON fi.Id = GroupFiles.FileId" +
				" LEFT JOIN VolumeFiles ON fi.Id = VolumeFiles.FileId " +
				" WHERE fi.Processed = 0 ";

		public const string GetFileByName = SelectFileQuery +
			" WHERE fi.ParentId=@parentId AND fi.FileName=@filename";

		/// <summary>
		/// Matches the exact folder FullName and file name without NOCASE, so letter case must
		/// agree unless the columns' collation says otherwise.
		/// </summary>
		private const string WhereFileByPath = " WHERE fi.FileName=@filename and fd.FullName=@path";

		public const string GetFileByPath_U16 = SelectFileQuery_U16 + WhereFileByPath;
		public const string GetFileByPath_U17 = SelectFileQuery_U17 + WhereFileByPath;
		public const string GetFileByPath = SelectFileQuery + WhereFileByPath;

		private const string WhereRestorableFileByPath = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
														" WHERE fi.FileName=@filename" +
														" AND fd.FullName=@path AND fs.IsRestorable=1";

		public const string GetRestorableFileByPath_U16 = SelectFileQuery_U16 + WhereRestorableFileByPath;
		public const string GetRestorableFileByPath_U17 = SelectFileQuery_U17 + WhereRestorableFileByPath;
		public const string GetRestorableFileByPath = SelectFileQuery + WhereRestorableFileByPath;

		/// <summary>
		/// The GetFileById family differs in columns and joins. _U12 has no group id, _U16 and _U17
		/// add gf.GroupId, _U18 adds BackupAttribute, and the unsuffixed form also adds
		/// vf.VolumeId. Because of the left joins, a file with several group or volume links
		/// returns one row per link.
		/// </summary>
		public const string GetFileById_U12 = SelectFileQuery_U16 +
			" WHERE fi.Id=@id";

		public const string GetFileById_U16 = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName,fi.Size,fi.State,fi.ModificationDate,fi.Hash,fi.Processed, gf.GroupId FROM Files fi INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
								" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
								" WHERE fi.Id=@id";

		public const string GetFileById_U17 = "SELECT fi.Id, fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, gf.GroupId FROM Files fi LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
								" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
								" WHERE fi.Id=@id";

		public const string GetFileById_U18 = "SELECT fi.Id, fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute, gf.GroupId FROM Files fi LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
								" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
								" WHERE fi.Id=@id";

		public const string GetFileById = "SELECT fi.Id, fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute, gf.GroupId, vf.VolumeId FROM Files fi LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
								" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
								" LEFT JOIN VolumeFiles vf ON fi.Id=vf.FileId " +
								" WHERE fi.Id=@id";

		private const string WhereRestorableFileById = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
				" WHERE fi.Id=@id AND fs.IsRestorable=1";

		public const string GetRestorableFileById_U16 = SelectFileQuery_U16 + WhereRestorableFileById;
		public const string GetRestorableFileById_U17 = SelectFileQuery_U17 + WhereRestorableFileById;
		public const string GetRestorableFileById = SelectFileQuery + WhereRestorableFileById;

		private const string WhereRestorableFiles = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
				" WHERE fs.IsRestorable=1";

		public const string GetRestorableFiles_U16 = SelectFileQuery_U16 + WhereRestorableFiles;
		public const string GetRestorableFiles_U17 = SelectFileQuery_U17 + WhereRestorableFiles;
		public const string GetRestorableFiles = SelectFileQuery + WhereRestorableFiles;

		private const string WhereNotRestorableFiles = " INNER JOIN FileStates fs ON fi.State=fs.Id " +
				" WHERE fs.IsRestorable=0";

		public const string GetNotRestorableFiles_U16 = SelectFileQuery_U16 + WhereNotRestorableFiles;
		public const string GetNotRestorableFiles_U17 = SelectFileQuery_U17 + WhereNotRestorableFiles;
		public const string GetNotRestorableFiles = SelectFileQuery + WhereNotRestorableFiles;

		/// <summary>
		/// Returns one Hash per restorable file, so a hash shared by several files repeats.
		/// </summary>
		public const string GetRestorableFileHashes = " SELECT fi.Hash FROM Files fi" +
				" INNER JOIN FileStates fs ON fi.State=fs.Id " +
				" WHERE fs.IsRestorable=1";

		public static readonly string HasRestorableFilesByParentPath = "SELECT 1 FROM Files fi INNER JOIN Folders ON fi.ParentId = Folders.Id " +
																       " INNER JOIN FileStates fs ON fi.State=fs.Id " +
																		" WHERE Folders.FullName LIKE @ParentPath AND fs.IsRestorable=1 LIMIT 1";
		public static readonly string HasRestorableFilesByParentIds = "SELECT 1 FROM Files fi " +
																	  " INNER JOIN FileStates fs ON fi.State=fs.Id " +
																	  " WHERE fi.ParentId IN @ParentIds AND fs.IsRestorable=1 LIMIT 1";

		/// <summary>
		/// Only Files rows are deleted; the GroupFiles and VolumeFiles links left pointing at them
		/// are removed by CleanGroupFiles and CleanVolumeFiles.
		/// </summary>
		public const string DeleteFilesWithState = "DELETE FROM Files WHERE State IN @states";
		/// <summary>
		/// IsRemovedState is not a built-in SQLite function, so it must be registered on the
		/// connection before these three deletes run.
		/// </summary>
		public const string CleanRemovedFiles = "DELETE FROM Files WHERE IsRemovedState(State)";
		public const string CleanRemovedGroups = "DELETE FROM Groups WHERE IsRemovedState(State)";
		public const string CleanRemovedVolumes = "DELETE FROM Volumes WHERE IsRemovedState(State)";
		public const string DeleteUnprocessedFiles = "DELETE FROM Files WHERE Processed = 0";

		/// <summary>
		/// Counts and sums sizes of restorable files that belong to no group. ifnull turns the null
		/// sum of an empty set into 0, so no matches give Count 0 and Size 0. IsRestorable != 0
		/// accepts any nonzero value.
		/// </summary>
		public const string GetInfo = "SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files LEFT JOIN GroupFiles on Files.Id = GroupFiles.FileId JOIN FileStates ON FileStates.Id = Files.State " +
									 " WHERE FileStates.IsRestorable != 0 AND GroupId is null";

		private const string WhereModifiedFilesBySelectionPath = " WHERE fd.FullName LIKE @SelectionPath" +
				" AND fi.State != 1 AND fi.State != 1001";

		public const string GetModifiedFilesBySelectionPath_U16 = SelectFileQuery_U16 + WhereModifiedFilesBySelectionPath;
		public const string GetModifiedFilesBySelectionPath_U17 = SelectFileQuery_U17 + WhereModifiedFilesBySelectionPath;
		public const string GetModifiedFilesBySelectionPath = SelectFileQuery + WhereModifiedFilesBySelectionPath;

		private const string WhereRestorableVirtualDisks = "    INNER JOIN GroupFiles ON GroupFiles.FileId = fi.Id " +
				"    JOIN Groups ON Groups.Id = GroupFiles.GroupId " +
				"    INNER JOIN FileStates ON FileStates.Id = fi.State " +
				"    WHERE FileStates.IsRestorable " +
				"    AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension " +
				"    AND Groups.Id = @GroupId";

		public const string GetRestorableVirtualDisks_U16 = SelectFileQuery_U16 + WhereRestorableVirtualDisks;
		public const string GetRestorableVirtualDisks_U17 = SelectFileQuery_U17 + WhereRestorableVirtualDisks;
		public const string GetRestorableVirtualDisks = SelectFileQuery + WhereRestorableVirtualDisks;

		/// <summary>
		/// DISTINCT applies to the whole (Id, Name) row, so a group with several matching disk
		/// files is listed once, sorted by name.
		/// </summary>
		public const string GetRestorableVirtualMachine = "SELECT DISTINCT (Groups.Id), Groups.Name FROM Groups " +
				"    INNER JOIN GroupFiles ON GroupFiles.GroupId = Groups.Id " +
				"    INNER JOIN Files ON Files.Id = GroupFiles.FileId " +
				"    INNER JOIN FileStates ON FileStates.Id = Files.State " +
				"    WHERE FileStates.IsRestorable " +
				"    AND LOWER(GetFileExtension(Files.Filename)) IN @VirtualDiskExtension " +
				"    ORDER BY Groups.Name";

		/// <summary>
		/// Most restorable queries inner join FileStates, so between RemoveAllFileStates and
		/// re-inserting the states, those queries return no rows.
		/// </summary>
		public const string InsertFileState = "INSERT INTO FileStates (Id,Name,IsRestorable,IsWarning,IsError,IsRemoved)" +
											  " VALUES (@Id,@Name,@IsRestorable,@IsWarning,@IsError,@IsRemoved)";

		public const string RemoveAllFileStates = "DELETE FROM FileStates";
		/// <summary>
		/// Positional VALUES relies on DiskPacks having exactly two columns with the key first; the
		/// new Id comes back from last_insert_rowid().
		/// </summary>
		public const string CreateDiskPacks = "INSERT INTO DiskPacks VALUES (null, @Name); SELECT last_insert_rowid();";

		public const string GetPackInfo = "SELECT Id, Name FROM DiskPacks";

		public const string GetPackId = "SELECT DiskPackId FROM Volumes WHERE VolumeName=@VolumeName COLLATE NOCASE";

		/// <summary>
		/// Aliases Signature as SignatureString so the result maps to a property of that name.
		/// </summary>
		public const string GetDiskInfo = "SELECT PhysicalName, DiskPackId, PartitionStyle, FriendlyName, Size, Flags, Signature as SignatureString, IsDynamic FROM Disks WHERE DiskPackId=@Id";

		public const string GetVolumeInfo = "SELECT * FROM Volumes WHERE DiskPackId=@Id";

		public const string GetRestorableVolumeInfo = "SELECT Volumes.Id, VolumeName, FriendlyName, Type, Size, Flags, FileSystemType, AllocationUnit," +
			" CompressionSupported, DriveLetter, GptType, State FROM Volumes" +
			" INNER JOIN FileStates on FileStates.Id = Volumes.State" +
			" WHERE DiskPackId=@Id AND FileStates.IsRestorable=1";

		/// <summary>
		/// Positional insert of eight values, so the parameter order must match the Disks column
		/// order.
		/// </summary>
		public const string AddDisk = "INSERT INTO Disks VALUES (@PhysicalName, @DiskPackId, @PartitionStyle, @FriendlyName, @Size, @Flags, @Signature, @IsDynamic);";

		/// <summary>
		/// Keyed by Signature, so the signature itself is never changed and identifies the row to
		/// update.
		/// </summary>
		public const string UpdateDisk = "UPDATE Disks SET " +
			" PhysicalName=@PhysicalName, PartitionStyle=@PartitionStyle, FriendlyName=@FriendlyName, Size=@Size, Flags=@Flags, IsDynamic=@IsDynamic WHERE Signature=@Signature ;";

		public const string AddVolume = "INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed)" +
			" VALUES (null,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); SELECT last_insert_rowid();";
		public const string AddVolumeWithId = "INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed)" +
			" VALUES (@Id,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); SELECT last_insert_rowid();";

		/// <summary>
		/// OR IGNORE turns a constraint conflict into a silent skip, so re-linking an already
		/// linked file and volume raises no error when a uniqueness constraint covers the pair.
		/// </summary>
		public const string CreateVolumeFileItem = "INSERT OR IGNORE INTO VolumeFiles (VolumeId, FileId) VALUES (@VolumeId, @FileId);";

		/// <summary>
		/// Order matters: packs with no volume go first, then disks whose pack is gone, so disks
		/// orphaned by the first statement are removed in the same run.
		/// </summary>
		public const string RemoveUnusedDisksPacksAndDisks =
			"DELETE FROM DiskPacks WHERE Id NOT IN (SELECT DiskpackId FROM Volumes); " +
			"DELETE FROM Disks WHERE DiskPackId NOT IN (SELECT Id FROM DiskPacks);";

		public const string GetVolumeId = "SELECT Id FROM Volumes WHERE VolumeName=@volumeName";

		public const string GetDisk = "SELECT * FROM Disks WHERE PhysicalName=@PhysicalName COLLATE NOCASE";
		public const string CountSpecialGptVolume = "SELECT Count(*) FROM Volumes WHERE GptType != @GptType";

		public const string GetEspVolumeFiles_U18 = "SELECT Id FROM Files WHERE Id NOT IN (SELECT FileId FROM Volumes WHERE FileId IS NOT NULL)";

		public const string GetRestorableVolumeFiles = "SELECT FileId FROM VolumeFiles" +
			" INNER JOIN Files on Files.Id = FileId" +
			" INNER JOIN FileStates on FileStates.Id = Files.State" +
			" WHERE VolumeId=@Id AND FileStates.IsRestorable=1";

		public const string UpdateVolumeState = "UPDATE Volumes SET State=@State, Processed=1 WHERE Id=@Id";

		/// <summary>
		/// Leaves VolumeName, DiskPackId, State and Processed unchanged; state changes go through
		/// UpdateVolumeState.
		/// </summary>
		public const string UpdateVolume = "UPDATE Volumes SET" +
			" FriendlyName=@FriendlyName, Type=@Type, Size=@Size, Flags=@Flags, FileSystemType=@FileSystemType," +
			" AllocationUnit=@AllocationUnit, CompressionSupported=@CompressionSupported, DriveLetter=@DriveLetter, GptType=@GptType" +
			" WHERE Id=@Id";

		/// <summary>
		/// FileCount counts only processed files linked to the volume. ErrorState and WarningState
		/// take the state of any one processed linked file for which the registered function holds,
		/// with no ORDER BY deciding which, and are null when there is none. A volume with three
		/// processed files, one in an error state, gives FileCount 3 and that file's state as
		/// ErrorState.
		/// </summary>
		public const string GetAllVolumes =
			"SELECT Id, VolumeName, Processed, (CASE Processed WHEN 0 THEN @DefaultState ELSE State END) " +
			" as State, (SELECT Count(*) FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1) " +
			" as FileCount, (SELECT Files.State FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE IsErrorState(Files.State) AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1 LIMIT 1) " +
			" as ErrorState, (SELECT Files.State FROM VolumeFiles inner JOIN Files on Files.Id = VolumeFiles.FileId WHERE IsWarningState(Files.State) AND Volumes.Id = VolumeFiles.VolumeId AND Files.Processed = 1 LIMIT 1) " +
			" as WarningState FROM Volumes; ";

		/// <summary>
		/// The LEFT JOIN with Files.Id IS NULL finds exactly the VolumeFiles rows whose file no
		/// longer exists.
		/// </summary>
		public const string CleanVolumeFiles =
			"DELETE FROM VolumeFiles WHERE FileId IN (" +
			"SELECT VolumeFiles.FileId FROM VolumeFiles" +
			" LEFT JOIN Files on Files.Id = VolumeFiles.FileId " +
			"WHERE Files.Id is NULL);";

		public const string GetGroupRoots_U13 = "SELECT VirtualPath, Name FROM Groups " + " WHERE ParentId is null";

		public const string GetRestorableGroupsByParentId_U13 = "SELECT VirtualPath, Groups.Name " +
				" FROM Groups " +
				" INNER JOIN FileStates on FileStates.Id = Groups.State " +
				" WHERE ParentId=@parentId AND FileStates.IsRestorable=1";

		/// <summary>
		/// Accepts groups in state 57 even when that FileStates row isn't restorable; the
		/// unsuffixed query has no such exception.
		/// </summary>
		public const string GetRestorableGroupsByParentId_U17 = "SELECT VirtualPath, Groups.Name, ComponentFullPath " +
				" FROM Groups " +
				" INNER JOIN FileStates on FileStates.Id = Groups.State " +
				" WHERE ParentId=@parentId AND (Groups.State = 57 OR FileStates.IsRestorable=1)";

		public const string GetRestorableGroupsByParentId = "SELECT VirtualPath, Groups.Name, ComponentFullPath " +
				" FROM Groups " +
				" INNER JOIN FileStates on FileStates.Id = Groups.State " +
				" WHERE ParentId=@parentId AND FileStates.IsRestorable=1";


		public const string GetGroupRoots = "SELECT VirtualPath, Name, ComponentFullPath FROM Groups " + " WHERE ParentId is null";

		public const string CreateGroupItem = "INSERT INTO Groups (Id, ParentId, VirtualPath, Name, State, ComponentFullPath) VALUES (null, @ParentId, @VirtualPath, @Name, @State, @ComponentFullPath);SELECT last_insert_rowid();";

		public const string CreateGroupFileItem = "INSERT OR IGNORE INTO GroupFiles (GroupId, FileId) VALUES (@GroupId, @FileId);";

		public const string GetGroupIdByPath = "SELECT Id FROM Groups WHERE VirtualPath=@VirtualPath COLLATE NOCASE";

		/// <summary>
		/// A group is empty when no group names it as parent and no GroupFiles row links to it. The
		/// trailing count reports groups that became empty through the delete, such as a parent
		/// whose only child group was just removed.
		/// </summary>
		public const string RemoveEmptyGroups = "DELETE FROM Groups WHERE Id IN " +
			"(SELECT Id FROM Groups AS grps " +
			"WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id) " +
			"      AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id));" +
			"SELECT COUNT() FROM Groups AS grps " +
			"WHERE NOT EXISTS (SELECT ParentId FROM Groups WHERE ParentId = grps.Id) " +
			"      AND NOT EXISTS (SELECT GroupId FROM GroupFiles WHERE GroupId = grps.Id);";

		public const string GetAllGroups = "SELECT Id,  ParentId, Name, Processed, (CASE Processed WHEN 0 THEN @DefaultState ELSE State END) " +
				"as State, (SELECT Count(*) FROM GroupFiles inner JOIN Files on Files.Id = GroupFiles.FileId WHERE Groups.Id = GroupFiles.GroupId AND Files.Processed = 1) " +
				"as FileCount, (SELECT Files.State FROM GroupFiles inner JOIN Files on Files.Id = GroupFiles.FileId WHERE IsErrorState(Files.State) AND Groups.Id = GroupFiles.GroupId AND Files.Processed = 1 LIMIT 1) as ErrorState, " +
				"(SELECT Files.State FROM GroupFiles inner JOIN Files on Files.Id = GroupFiles.FileId WHERE IsWarningState(Files.State) AND Groups.Id = GroupFiles.GroupId AND Files.Processed = 1 LIMIT 1) as WarningState FROM Groups; ";

		/// <summary>
		/// Case-insensitive path lookup that also requires a restorable state, with the same
		/// state-57 exception as GetRestorableGroupsByParentId_U17.
		/// </summary>
		public const string GetRestorableGroupIdByPath_U17 = "SELECT Groups.Id FROM Groups " +
				" INNER JOIN FileStates on FileStates.Id = Groups.State " +
				" WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND (Groups.State = 57 OR FileStates.IsRestorable=1) ";

		public const string GetRestorableGroupIdByPath = "SELECT Groups.Id FROM Groups " +
				" INNER JOIN FileStates on FileStates.Id = Groups.State " +
				" WHERE VirtualPath=@VirtualPath COLLATE NOCASE AND FileStates.IsRestorable=1 ";

		public const string GetCountByGroupId = "SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files" +
			" INNER JOIN FileStates on FileStates.Id = Files.State WHERE Files.Id IN (SELECT FileId FROM GroupFiles gf" +
			" WHERE gf.GroupId = @groupId) AND FileStates.IsRestorable=1";

		public const string GetGroupIdsByParentId = "SELECT Id FROM Groups WHERE ParentId = @ParentId";

		public const string GetRestorableFilesForGroupId_U17 = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, gf.GroupId FROM Files fi INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
			" LEFT  JOIN GroupFiles gf ON gf.FileId = fi.Id " +
			" INNER JOIN Groups on Groups.Id = gf.GroupId " +
			" INNER JOIN Files on Files.Id = gf.FileId " +
			" INNER JOIN FileStates on FileStates.Id = Files.State " +
			" WHERE gf.GroupId=@groupId AND FileStates.IsRestorable=1";
		public const string GetRestorableFilesForGroupId = "SELECT fi.Id,fi.ParentId, fd.FullName AS ParentFullName, fi.FileName, fi.Size, fi.State, fi.ModificationDate, fi.Hash, fi.Processed, fi.BackupAttribute, gf.GroupId FROM Files fi INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
			" LEFT  JOIN GroupFiles gf ON gf.FileId = fi.Id " +
			" INNER JOIN Groups on Groups.Id = gf.GroupId " +
			" INNER JOIN Files on Files.Id = gf.FileId " +
			" INNER JOIN FileStates on FileStates.Id = Files.State " +
			" WHERE gf.GroupId=@groupId AND FileStates.IsRestorable=1";

		public const string UpdateGroup = "UPDATE Groups SET Name=@Name, ComponentFullPath=@ComponentFullPath" +
											  " WHERE Id=@Id";

		public const string UpdateGroupState = "UPDATE Groups SET State=@State, Processed=1 WHERE Id=@Id";

		public const string GetRestorableGroupComponentsByPath_U17 = "WITH RECURSIVE parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) AS" +
				" (SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State" +
				" FROM Groups WHERE VirtualPath=@VirtualPath UNION SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State FROM Groups i JOIN parents p ON i.parentId = p.id)" +
				" SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath FROM parents INNER JOIN FileStates ON FileStates.Id = parents.State" +
				" WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) AND (parents.State=57 OR FileStates.IsRestorable=1) ";

		public const string GetRestorableGroupComponentsByPath = "WITH RECURSIVE parents(id, parentId, VirtualPath, Name, ComponentFullPath, State) AS" +
				" (SELECT id, parentId, VirtualPath, Name, ComponentFullPath, State" +
				" FROM Groups WHERE VirtualPath=@VirtualPath UNION SELECT i.id, i.parentId, i.VirtualPath, i.Name, i.ComponentFullPath, i.State FROM Groups i JOIN parents p ON i.parentId = p.id)" +
				" SELECT parents.Id, VirtualPath, parents.Name, ComponentFullPath FROM parents INNER JOIN FileStates ON FileStates.Id = parents.State" +
				" WHERE parents.Id IN (SELECT DISTINCT GroupId FROM GroupFiles) AND FileStates.IsRestorable=1";

		/// <summary>
		/// Chooses error or warning groups through the registered functions instead of
		/// FileStates.IsRestorable, and returns only groups that are no other group's parent.
		/// </summary>
		public const string GetNotRestorableGroups_U17 = "SELECT Id, ParentId, VirtualPath, Gr.Name, State FROM Groups Gr " +
				"WHERE ((IsErrorState(Gr.State) OR IsWarningState(Gr.State)) " +
				" AND Gr.id NOT IN (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";

		/// <summary>
		/// Only leaf groups are returned. The NOT null filter is needed because a single null
		/// ParentId in a NOT IN list makes every comparison unknown, and no group would be
		/// returned.
		/// </summary>
		public const string GetNotRestorableGroups = "SELECT Gr.Id, ParentId, VirtualPath, Gr.Name, State FROM Groups Gr" +
				" INNER JOIN FileStates on FileStates.Id = Gr.State " +
				" WHERE ((NOT FileStates.IsRestorable=1) " +
				" AND Gr.id NOT IN (SELECT gchild.ParentId From Groups gchild WHERE gchild.ParentId NOT null)) ";

		/// <summary>
		/// The LEFT JOIN with Files.Id IS NULL finds exactly the GroupFiles rows whose file no
		/// longer exists.
		/// </summary>
		public const string CleanGroupFiles =
			"DELETE FROM GroupFiles where FileId IN (" +
			"SELECT GroupFiles.FileId FROM GroupFiles" +
			" LEFT JOIN Files on Files.Id = GroupFiles.FileId " +
			"WHERE Files.Id is NULL);";

		/// <summary>
		/// Id is supplied by the caller rather than generated.
		/// </summary>
		public const string InsertBackupInfos = "INSERT INTO BackupInfos (Id,Parameters) VALUES (@Id,@Parameters); ";

		/// <summary>
		/// Reads a VssDoc column, while GetBackupInfos reads Id and Parameters.
		/// </summary>
		public const string GetBackupInfos_U18 = "SELECT VssDoc FROM BackupInfos; ";

		public const string GetBackupInfos = "SELECT Id, Parameters FROM BackupInfos; ";

		public const string ClearBackupInfos = "DELETE FROM BackupInfos";
	}
}
