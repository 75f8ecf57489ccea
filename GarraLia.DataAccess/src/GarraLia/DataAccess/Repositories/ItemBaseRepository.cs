/*
 * Reads a SQLite catalog of backed-up content through Dapper: folders, files, content hashes, disk
 * packs with their disks and volumes, stored VSS backup metadata and groups of files that hold
 * virtual disks. Each method chooses its SQL by the schema user version from GetDbUserVersion, so
 * older databases get simpler queries, fewer columns or an empty result. File and folder rows are
 * mapped onto Dapper wrapper types and converted with GetItem. Most sequence methods are
 * iterators, so their version check and query run only when the caller starts enumerating. The
 * unbuffered ones stream rows while the reader stays open.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using FileInfo = System.IO.FileInfo;
using NLog;
using System.Xml.Linq;

namespace GarraLia.DataAccess.Repositories
{
    /// <summary>
    /// Each query runs on the connection from GetDbConnection. Whether a file, folder or volume
    /// counts as restorable is read from the IsRestorable column of the FileStates row that its
    /// State points to.
    /// </summary>
    internal class ItemBaseRepository : BaseRepository, IItemBaseRepository
    {
        /// <summary>
        /// Used only by IsUEFIBackup, when reading the firmware type from stored backup metadata
        /// fails.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ItemBaseRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository)
        {

        }

        #region IDirectoryInfo
        public IDirectoryInfo GetFolderByPath(string path)
        {
            var getFolderByPathSql = @"SELECT fl.* FROM Folders fl " +
                                 @" WHERE fl.FullName=@path ";
            // Below schema version 20 the path match ignores case through COLLATE NOCASE. From
            // version 20 it is an exact, case-sensitive match.
            if (GetDbUserVersion() < 20)
                getFolderByPathSql = @"SELECT fl.* FROM Folders fl " +
                                 @" WHERE fl.FullName=@path COLLATE NOCASE ";

            // When no folder has this FullName, FirstOrDefault yields null and the method returns
            // null. When several rows match, the first one returned is used.
            return GetDbConnection().Query<DapperDirectoryWrapper>(getFolderByPathSql, new { path })?.FirstOrDefault()?.GetItem();
        }

        public IDirectoryInfo GetFolderById(long id)
        {
            var getFolderByIdSql = @"SELECT fl.* FROM Folders fl " +
                                   @" WHERE fl.Id=@id ";

            return GetDbConnection().Query<DapperDirectoryWrapper>(getFolderByIdSql, new { id })?.FirstOrDefault()?.GetItem();
        }
        #endregion

        public void GetSnapshotInfo(out long snapshotFileCount, out long snapshotFileSize)
        {
            // Counts restorable files and sums their sizes, leaving out files that belong to a
            // group. Because of ifnull, Size is 0 rather than NULL when no rows match.
            var getSnapshotInfoSql = @"SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files" +
                                      @" LEFT JOIN GroupFiles on Files.Id = GroupFiles.FileId" +
                                      @" JOIN FileStates ON FileStates.Id = Files.State " +
                                      @" WHERE FileStates.IsRestorable != 0 AND GroupId is null";
            // Below version 13 the GroupFiles join is not made, so grouped files are counted too.
            if (GetDbUserVersion() < 13)
                getSnapshotInfoSql = @"SELECT Count(*) AS Count, ifnull(Sum(Size),0) AS Size FROM Files" +
                                      @" JOIN FileStates ON FileStates.Id = Files.State " +
                                      @" WHERE FileStates.IsRestorable != 0";
            // The row is dynamic, so Count and Size are read by column alias. The null checks that
            // follow give 0 and 0 if no row comes back.
            var rt = GetDbConnection().Query(getSnapshotInfoSql)?.FirstOrDefault();

            snapshotFileCount = rt != null ? rt.Count : 0;
            snapshotFileSize = rt != null ? rt.Size : 0;
        }

        #region IFileInfo
        public IFileInfo GetFileByPath(string fullname)
        {
            // Files store only their FileName, so the full path is matched by joining to the
            // parent folder's FullName.
            var getFileByPathSql = @" SELECT fi.*, fd.FullName " +
                                   @" FROM Files fi " +
                                   @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                   @" WHERE fi.FileName=@filename and fd.FullName=@path ";

            // Splits the full path into its directory and file name, and passes the directory
            // through EnsureEndsWith with the separator so that it can be compared with the stored
            // folder FullName. For example, C:\Data\a.txt becomes path C:\Data\ and filename
            // a.txt.
            var path = FileSystem.Path.GetDirectoryName(fullname).EnsureEndsWith(Path.DirectorySeparatorChar);
            var filename = FileSystem.Path.GetFileName(fullname);
            return GetDbConnection().Query<DapperFileWrapper>(getFileByPathSql, new { path, filename })?.FirstOrDefault()?.GetItem();
        }

        /// <summary>
        /// Same lookup as GetFileByPath, except the INNER JOIN on FileStates keeps only files whose
        /// state has IsRestorable=1.
        /// </summary>
        public IFileInfo GetRestorableFileByPath(string fullname)
        {
            var getRestorableFileByPathSql = @" SELECT fi.*, fd.FullName " +
                                             @" FROM Files fi " +
                                             @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                             @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                             @" WHERE fi.FileName=@filename AND fd.FullName=@path AND fs.IsRestorable=1";
            var path = FileSystem.Path.GetDirectoryName(fullname).EnsureEndsWith(Path.DirectorySeparatorChar);
            var filename = FileSystem.Path.GetFileName(fullname);
            return GetDbConnection().Query<DapperFileWrapper>(getRestorableFileByPathSql, new { path, filename })?.FirstOrDefault()?.GetItem();
        }

        public IFileInfo GetFileById(long id)
        {
            // Delegates to the three-argument overload and drops the group and volume ids.
            long? groupId; long? volumeId;
            return GetFileById(id, out groupId, out volumeId);
        }

        public IFileInfo GetFileById(long id, out long? groupId, out long? volumeId)
        {
            // From version 19 the query also returns the file's group and volume through left
            // joins. If a file sits in more than one group or volume, several rows come back and
            // only the first one is used.
            var getFileByIdSql = @" SELECT fi.*, fd.FullName, gf.GroupId, vf.VolumeId" +
                                 @" FROM Files fi " +
                                 @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                 @" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
                                 @" LEFT JOIN VolumeFiles vf ON fi.Id=vf.FileId " +
                                 @" WHERE fi.Id=@id";
            var version = GetDbUserVersion();
            // Below version 13 neither join is made. From 13 to 18 only GroupFiles is joined. So
            // GroupId and VolumeId are read only from schemas that have those link tables.
            if (version < 13)
                getFileByIdSql = @" SELECT fi.*, fd.FullName" +
                                 @" FROM Files fi " +
                                 @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                 @" WHERE fi.Id=@id";
            else if(version < 19)
                getFileByIdSql = @" SELECT fi.*, fd.FullName, gf.GroupId" +
                                 @" FROM Files fi " +
                                 @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                 @" LEFT JOIN GroupFiles gf ON fi.Id=gf.FileId " +
                                 @" WHERE fi.Id=@id";
            var item = GetDbConnection().Query<DapperFileWrapper>(getFileByIdSql, new { id })?.FirstOrDefault();
            // If no file has this id, item is null and both out values and the return value are
            // null.
            groupId = item?.GroupId;
            volumeId = item?.VolumeId;
            return item?.GetItem();
        }

        public IFileInfo GetRestorableFileById(long id)
        {
            var getRestorableFileByIdSql = @" SELECT fi.*, fd.FullName " +
                                           @" FROM Files fi " +
                                           @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                           @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                           @" WHERE fi.Id=@id AND fs.IsRestorable=1";
            return GetDbConnection().Query<DapperFileWrapper>(getRestorableFileByIdSql, new { id })?.FirstOrDefault()?.GetItem();
        }

        public IEnumerable<IDirectoryInfo> GetRestorableFoldersByParentId(long? parentId)
        {
            // A folder counts as restorable when its state is 0, when it has no matching
            // FileStates row, or when that state is restorable. For child folders, state 1001 is
            // accepted as well. Root folders are those with a NULL ParentId, because "= NULL"
            // never matches in SQL.
            var getRestorableFoldersByParentIdSql = parentId != null ?
            @" SELECT fl.* FROM Folders fl " +
            @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
            @" WHERE fl.ParentId=@parentId AND (fs.Id = 0 OR fs.Id is null OR fs.Id = 1001 OR fs.IsRestorable=1) " +
            @" ORDER BY fl.FullName " :
            @" SELECT fl.* FROM Folders fl " +
            @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
            @" WHERE fl.ParentId is NULL AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) " +
            @" ORDER BY fl.FullName ";
            var version = GetDbUserVersion();
            // Below version 10 there is no state filter, so every child folder is returned. From
            // 10 to 19 state 1001 is not accepted for child folders either.
            if (version < 10)
                getRestorableFoldersByParentIdSql = parentId != null ?
                @" SELECT fl.* FROM Folders fl " +
                @" WHERE fl.ParentId=@parentId ORDER BY fl.FullName" :
                @" SELECT fl.* FROM Folders fl " +
                @" WHERE fl.ParentId is null ORDER BY fl.FullName ";

            else if (version < 20)
                getRestorableFoldersByParentIdSql = parentId != null ?
                @" SELECT fl.* FROM Folders fl " +
                @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
                @" WHERE fl.ParentId=@parentId AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) " +
                @" ORDER BY fl.FullName " :
                @" SELECT fl.* FROM Folders fl " +
                @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
                @" WHERE fl.ParentId is NULL AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) " +
                @" ORDER BY fl.FullName ";

            // buffered: false streams the rows, so the caller should finish or dispose the
            // enumeration while the connection is still in use.
            foreach (var p in GetDbConnection().Query<DapperDirectoryWrapper>(getRestorableFoldersByParentIdSql, new { parentId }, buffered: false).EmptyIfNull())
                yield return p.GetItem();
        }

        public IEnumerable<IFileInfo> GetUnprocessedFilesByParentId(long parentId)
        {
            // Returns files not yet marked processed, whatever their state.
            var getRestorableFilesByParentIdSql = @" SELECT fi.*, fd.FullName " +
                                                  @" FROM Files fi " +
                                                  @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                                  @" WHERE fi.ParentId=@parentId AND fi.Processed=0 ";
            foreach (var p in GetDbConnection().Query<DapperFileWrapper>(getRestorableFilesByParentIdSql, new { parentId }, buffered: false).EmptyIfNull())
                yield return p.GetItem();
        }

        public IEnumerable<IFileInfo> GetRestorableFilesByParentId(long parentId)
        {
            // From version 13 files in a group are left out, because their join to GroupFiles
            // finds no row only when GroupId is null. Grouped files are listed by
            // GetRestorableFilesForGroupId instead.
            var getRestorableFilesByParentIdSql = @" SELECT fi.*, fd.FullName " +
                                                  @" FROM Files fi " +
                                                  @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                                  @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                                  @" LEFT JOIN GroupFiles gf ON gf.FileId = fi.Id " +
                                                  @" WHERE fi.ParentId=@parentId AND fs.IsRestorable=1 " +
                                                  @" AND gf.GroupId IS null";
            if (GetDbUserVersion() < 13)
                getRestorableFilesByParentIdSql = @" SELECT fi.*, fd.FullName " +
                                                  @" FROM Files fi " +
                                                  @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                                  @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                                  @" WHERE fi.ParentId=@parentId AND fs.IsRestorable=1 ";

            foreach (var p in GetDbConnection().Query<DapperFileWrapper>(getRestorableFilesByParentIdSql, new { parentId }, buffered: false).EmptyIfNull())
                yield return p.GetItem();
        }

        /// <summary>
        /// This is not an iterator, so the version check runs as soon as the method is called,
        /// while the query runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<IFileInfo> GetRestorableFilesForGroupId(long? groupId)
        {
            // The inner joins to Groups and to FileStates through gf.FileId keep only files that
            // are linked to an existing group and are in a restorable state. A null groupId
            // matches nothing, because gf.GroupId=NULL is never true, so the result is empty.
            var getRestorableFilesSql = "SELECT fi.*, fd.FullName, gf.GroupId FROM Files fi " +
                                        @" INNER JOIN Folders fd ON fi.ParentId=fd.Id " +
                                        @" LEFT  JOIN GroupFiles gf ON gf.FileId = fi.Id " +
                                        @" INNER JOIN Groups on Groups.Id = gf.GroupId " +
                                        @" INNER JOIN Files on Files.Id = gf.FileId " +
                                        @" INNER JOIN FileStates on FileStates.Id = Files.State " +
                                        @" WHERE gf.GroupId=@groupId AND FileStates.IsRestorable=1";
            // Group tables start at schema version 13. Older databases return no files here.
            if (GetDbUserVersion() < 13)
                return Enumerable.Empty<IFileInfo>();
            return
                GetDbConnection().Query<DapperFileWrapper>(getRestorableFilesSql, new { groupId }, buffered: false).EmptyIfNull().Select(item => item.GetItem());
        }

        public IEnumerable<IFileInfo> GetRestorableFiles()
        {
            var getRestorableFilesSql = @" SELECT fi.*, fd.FullName " +
                                        @" FROM Files fi " +
                                        @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                        @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                        @" WHERE fs.IsRestorable=1";

            // Uses a buffered query, so all restorable rows are read into memory at the first step
            // of enumeration, unlike the streaming lookups by parent.
            foreach (var p in GetDbConnection().Query<DapperFileWrapper>(getRestorableFilesSql).EmptyIfNull())
                yield return p.GetItem();
        }

        public IEnumerable<IFileInfo> GetNotRestorableFiles()
        {
            // Mirrors GetRestorableFiles with IsRestorable=0. Files whose State has no FileStates
            // row appear in neither list, because of the inner join.
            var getRestorableFilesSql = @" SELECT fi.*, fd.FullName " +
                                        @" FROM Files fi " +
                                        @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                        @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                                        @" WHERE fs.IsRestorable=0";
            foreach (var p in GetDbConnection().Query<DapperFileWrapper>(getRestorableFilesSql).EmptyIfNull())
                yield return p.GetItem();
        }

        public IEnumerable<byte[]> GetRestorableFileHashes()
        {
            // Yields the raw Hash blob of each restorable file. Rows with a NULL hash are skipped.
            foreach (var hash in GetDbConnection().Query<byte[]>(
                @" SELECT fi.Hash FROM Files fi" +
                @" INNER JOIN FileStates fs ON fi.State=fs.Id " +
                @" WHERE fi.Hash IS NOT NULL AND fs.IsRestorable=1").EmptyIfNull())
                yield return hash;
        }

        public IEnumerable<byte[]> GetRestorableFolderHashes()
        {
            // Folder hashes are only read from version 20 on. Older databases yield an empty
            // sequence.
            if (GetDbUserVersion() < 20)
                yield break;
            // Uses the same folder restorability rule as GetRestorableFoldersByParentId for root
            // folders, without state 1001.
            foreach (var hash in GetDbConnection().Query<byte[]>(
                @" SELECT Hash from Folders fl " +
                @" LEFT JOIN FileStates fs ON fl.State=fs.Id " +
                @" WHERE fl.Hash IS NOT NULL AND (fs.Id = 0 OR fs.Id is null OR fs.IsRestorable=1) "
            ).EmptyIfNull())
                yield return hash;
        }
        #endregion

        #region VolumeInfo
        public List<DiskPackInfo> GetRestorableDiskPackInfos()
        {
            var version = GetDbUserVersion();

            // Disk packs exist only from version 10. Below that, an empty list is returned.
            if (version < 10)
            {
                return new List<DiskPackInfo>();
            }

            // Each DiskPackInfo is then passed as the parameter object, so its Id property
            // supplies @Id in the per-pack queries.
            var diskPackInfos = GetDbConnection().Query<DiskPackInfo>("SELECT Id, Name FROM DiskPacks").ToList();

            // Used before version 19, when volumes carry no stored id of their own. The counter
            // runs across all packs, so three volumes in the first pack and two in the second get
            // ids 1 to 5.
            long vsId = 1;
            // Declared outside the pack loop, so it keeps the last EFI system partition found in
            // any pack handled so far.
            VolumeInfo gptVolumeEsp = null;

            foreach (var diskPackInfo in diskPackInfos)
            {
                diskPackInfo.DiskInfos = GetDbConnection().Query<DiskInfo>("SELECT PhysicalName, DiskPackId, PartitionStyle, FriendlyName, Size, Flags, Signature as SignatureString, IsDynamic FROM Disks WHERE DiskPackId=@Id", diskPackInfo).ToList();
                // Before version 19, volume state and file links are worked out here from the
                // single FileId column of each volume.
                if (version < 19)
                {

                    // The projection has side effects: it advances vsId and sets gptVolumeEsp. The
                    // ToList at the end runs it fully before the ESP handling below reads
                    // gptVolumeEsp.
                    var volumeInfos = GetDbConnection().Query<DapperVolumeInfoWrapper>("SELECT * FROM Volumes WHERE DiskPackId=@Id", diskPackInfo).ToList()
                        .Select(p =>
                        {
                            var vi = p.GetItem();
                            vi.Id = vsId++;
                            // Every volume starts as Shadowed. It becomes Missed only when it
                            // points at a file that GetRestorableFileById cannot find as
                            // restorable. A null or non-positive FileId leaves it Shadowed with no
                            // files.
                            vi.State = RemotingSharedLib.Business.SaveSetContent.FileState.Shadowed;
                            if (p.FileId != null && p.FileId > 0)
                            {
                                if (GetRestorableFileById(p.FileId.Value) == null)
                                    vi.State = RemotingSharedLib.Business.SaveSetContent.FileState.Missed;
                                else
                                    vi.Files.Add(p.FileId.Value);
                            }

                            // The EFI system partition is recognised by its GPT type and gets its
                            // file list filled in below.
                            if (vi.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)
                                gptVolumeEsp = vi;

                            return vi;
                        }).ToList();

                    if (gptVolumeEsp != null)
                    {
                        // Gives the ESP every file that no volume references. The inner IS NOT
                        // NULL matters, because NOT IN against a list holding a NULL matches no
                        // rows at all. For example, with volumes pointing at files 5 and 7, the
                        // ESP gets every other file id.
                        gptVolumeEsp.Files = GetDbConnection().Query<long>(
                                $"SELECT Id FROM Files WHERE Id NOT IN (SELECT FileId FROM Volumes WHERE FileId IS NOT NULL)").ToList();
                        // One non-restorable file among them marks the whole ESP as Missed. This
                        // runs one lookup per file.
                        if (gptVolumeEsp.Files.Any(o => GetRestorableFileById(o) == null))
                            gptVolumeEsp.State = RemotingSharedLib.Business.SaveSetContent.FileState.Missed;
                    }

                    // Only volumes whose state passes IsRestorable are kept, so Missed volumes are
                    // dropped from the pack.
                    diskPackInfo.VolumeInfos = volumeInfos.Where(o => o.State.IsRestorable()).ToList();
                }
                else
                {
                    // From version 19, volume state is stored, so restorability is filtered in
                    // SQL. Each volume's Id then supplies @Id for its file query.
                    var volumeInfos = GetDbConnection().Query<DapperVolumeInfoWrapper>($@"SELECT v.* FROM Volumes v
                                                        INNER JOIN FileStates on FileStates.Id = v.State
                                                        WHERE DiskPackId=@Id AND FileStates.IsRestorable=1", diskPackInfo).ToList().Select(p => p.GetItem()).ToList();
                    // A volume's files come from VolumeFiles, limited to files whose state is
                    // restorable. This takes one query per volume.
                    foreach (var volumeInfo in volumeInfos)
                        volumeInfo.Files =
                            GetDbConnection().Query<long>($@"SELECT FileId FROM VolumeFiles 
                                                        INNER JOIN Files on Files.Id = FileId
                                                        INNER JOIN FileStates on FileStates.Id = Files.State
                                                        WHERE VolumeId=@Id AND FileStates.IsRestorable=1", volumeInfo).ToList();

                    diskPackInfo.VolumeInfos = volumeInfos;
                }
            }

            return diskPackInfos;
        }

        public IEnumerable<VssBackupMetadata> GetBackupInfos()
        {
            var version = GetDbUserVersion();
            // Below version 14 no metadata is stored, so the sequence is empty.
            if (version < 14)
            {
            }
            else if (version < 19)
            {
                // From version 14 to 18 only the document is stored, so each entry gets Guid.Empty
                // as its id.
                foreach (var p in GetDbConnection().Query("SELECT VssDoc FROM BackupInfos; "))
                {
                    yield return new VssBackupMetadata(Guid.Empty, p.VssDoc);
                }
            }
            else
            {
                foreach (var p in GetDbConnection().Query("SELECT Id, Parameters FROM BackupInfos; "))
                {
                    // From version 19 the stored Id is turned into a Guid through the Guid
                    // constructor, and Parameters holds the document.
                    yield return new VssBackupMetadata(new Guid(p.Id), p.Parameters);
                }
            }
        }

        public bool IsUEFIBackup()
        {
            // Below version 12 the backup is always reported as non-UEFI. For versions 12 and 13,
            // GetBackupInfos yields nothing, so the decision falls to the volume count at the end.
            if (GetDbUserVersion() < 12)
                return false;
            try
            {
                // Only metadata with an empty id is read. Before version 19 every entry qualifies,
                // and from 19 only a row whose stored id converts to Guid.Empty does.
                var metadata = GetBackupInfos().FirstOrDefault(p => p.Id == Guid.Empty);
                if (metadata != null)
                {

                    // Walks the document down from the ASR writer's WRITER_COMPONENTS element to
                    // its ASR COMPONENT and then to BACKUP_METADATA, comparing local names so XML
                    // namespaces are ignored.
                    var writerNode = XElement.Parse(metadata.Parameters).Elements().
                        FirstOrDefault(p => p.Name.LocalName == "WRITER_COMPONENTS" && p.Attribute("writerId")?.Value == VssWriters.AutomatedSystemRecovery.ToString());
                    var componentNode = writerNode?.Elements().FirstOrDefault(p => p.Name.LocalName == "COMPONENT" && p.Attribute("componentName")?.Value == "ASR");
                    var backupMetadataNode = componentNode?.Elements().FirstOrDefault(p => p.Name.LocalName == "BACKUP_METADATA");

                    // The metadata attribute holds a second XML document, and its System element
                    // carries FirmwareType. If any step along the path is missing, a null
                    // dereference or int.Parse of null throws, and the catch below handles it.
                    var systemInfo = XElement.Parse(backupMetadataNode.Attribute("metadata").Value).Elements().
                        FirstOrDefault(p => p.Name.LocalName == "System");

                    var firmwareType = int.Parse(systemInfo?.Attribute("FirmwareType")?.Value);
                    // FirmwareType 1 gives false and 2 gives true. Any other number also gives
                    // false, without reaching the volume fallback.
                    if (firmwareType == 1)
                        return false;

                    return firmwareType == 2;
                }
            }
            catch (Exception)
            {
                // Failures are logged as a warning rather than rethrown, and the check falls
                // through to the volume-based rule.
                _logger.Warn("Cannot get System FirmwareType from BackupInfos");
            }

            // Used when the metadata is absent or unreadable. The backup counts as UEFI if any
            // volume has a GPT type other than basic data, such as an EFI system partition.
            return GetDbConnection().Query<long>("SELECT Count(*) FROM Volumes WHERE GptType != @GptType",
                       new { GptType = GptPartitionType.PARTITION_BASIC_DATA_GUID }).FirstOrDefault() > 0;
        }
        #endregion

        #region VirtualMachineInfo
        public long? GetGroupIdByPath(string virtualPath)
        {
            // Groups exist only from version 13. Below that, and also when no group has this path,
            // null is returned.
            if (GetDbUserVersion() < 13)
                return null;
            // Virtual paths are matched without regard to case.
            return GetDbConnection().Query<long?>("SELECT Id FROM Groups WHERE VirtualPath=@VirtualPath COLLATE NOCASE", new { VirtualPath = virtualPath }).FirstOrDefault();
        }

        public IEnumerable<IFileInfo> GetRestorableVirtualDisks(long vmGroupId)
        {
            // Selects a group's restorable files whose lowercased extension is in the virtual disk
            // list. Dapper expands the list parameter of IN into one parameter per entry.
            // GetFileExtension is not built into SQLite, so it must be available on the
            // connection.
            var getRestVirtualDisksSql = @" SELECT fi.*, fd.FullName " +
                                         @" FROM Files fi " +
                                         @" LEFT JOIN Folders fd ON fi.ParentId=fd.Id " +
                                         @"    INNER JOIN GroupFiles gf ON gf.FileId = fi.Id " +
                                         @"    JOIN Groups gp ON gp.Id = gf.GroupId " +
                                         @"    INNER JOIN FileStates fs ON fs.Id = fi.State " +
                                         @"    WHERE fs.IsRestorable " +
                                         @"    AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension " +
                                         @"    AND gp.Id = @GroupId";

            // The check sits after the SQL string but still runs before any query, at the first
            // step of enumeration.
            if (GetDbUserVersion() < 13)
                yield break;

            foreach (var p in GetDbConnection().Query<DapperFileWrapper>(getRestVirtualDisksSql, new { GroupId = vmGroupId, VirtualDiskExtension = EvmeLio.VirtualDiskExtension }, buffered: false).EmptyIfNull())
            {
                yield return p.GetItem();
            }
        }

        public IEnumerable<VirtualMachineInfo> GetRestorableVirtualMachines()
        {
            // Lists each group that has at least one restorable virtual disk file. DISTINCT keeps
            // one row per group even when the group holds several disks, and the rows come out
            // ordered by group name.
            var getVirtualMachinesSql = @" SELECT DISTINCT (gp.Id), gp.Name FROM Groups gp " +
                                        @"  INNER JOIN GroupFiles gf ON gf.GroupId = gp.Id" +
                                        @"   INNER JOIN Files fi ON fi.Id = gf.FileId " +
                                        @"   INNER JOIN FileStates fs ON fs.Id = fi.State " +
                                        @"   WHERE fs.IsRestorable " +
                                        @"   AND LOWER(GetFileExtension(fi.Filename)) IN @VirtualDiskExtension " +
                                        @"   ORDER BY gp.Name";
            if (GetDbUserVersion() < 13)
                yield break;

            // Rows map straight onto VirtualMachineInfo, with Id and Name matched by column name.
            foreach (var p in GetDbConnection().Query<VirtualMachineInfo>(getVirtualMachinesSql, new { VirtualDiskExtension = EvmeLio.VirtualDiskExtension }, buffered: false))
            {
                yield return p;
            }
        }
        #endregion
    }
}
