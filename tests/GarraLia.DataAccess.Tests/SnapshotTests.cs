using System;
using System.IO;
using System.Linq;
using Dapper;
using GarraLia.DataAccess.FileSystem;
using GarraLia.DataAccess.Migrations;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.VDS;
using Mono.Data.Sqlite;
using Xunit;

namespace GarraLia.DataAccess.Tests
{
    /// <summary>
    /// The snapshot database of a saveset: a backup starts a working snapshot (a new database made
    /// by the migrations), writes the scanned items into it, and commits it under its hash; browsing
    /// and restore read it back.
    /// </summary>
    public class SnapshotTests : TestContainer
    {
        private static readonly byte[] SnapshotHash = { 0xAB, 0x01, 0xCD };

        private readonly SaveSetRepository _repository;
        private readonly IServiceItemsRepository _items;

        public SnapshotTests()
        {
            _repository = new SaveSetRepository(Container, Dir, 7);
            _items = _repository.CreateWorkingSnapshot(null, null, Crypto());
        }

        public override void Dispose()
        {
            _items.ClosePendingSessions();
            base.Dispose();
        }

        private long AddFile(long folderId, string name, FileState state, IRepositoryTransaction transaction) =>
            _items.AddFile(new FileInfoDbWrapper
            {
                ParentId = folderId, FullName = "/data/" + name, Size = 5, State = state,
                ModificationDate = new DateTime(2024, 1, 2, 3, 4, 5), Hash = new byte[] { 1, 2, 3 }
            }, transaction.Transaction);

        private long AddFolder(IRepositoryTransaction transaction) =>
            _items.AddFolder(new DirectoryInfoDbWrapper { FullName = "/data/", State = FileState.BackupOk }, transaction.Transaction);

        [Fact]
        public void NewSnapshotIsMigratedAndItsItemsAreReadBackAfterCommit()
        {
            Assert.True(File.Exists(_repository.WorkingSnapshotFilename));
            Assert.Equal(21, _items.GetDbUserVersion());
            long fileId;
            using (var transaction = _items.CreateDbTransaction())
            {
                fileId = AddFile(AddFolder(transaction), "a.txt", FileState.BackupOk, transaction);
                transaction.Commit();
            }

            _repository.CommitWorkingSnapshot(_items, BlockData.HashToString(SnapshotHash));

            using (var snapshot = _repository.OpenSnapshot(SnapshotHash, 0, false))
            {
                var file = snapshot.GetRestorableFileById(fileId);
                Assert.Equal("/data/a.txt", file.FullName);
                Assert.Equal(5, file.Size);
                Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), file.ModificationDate);
                Assert.Equal(new byte[] { 1, 2, 3 }, file.Hash);
                Assert.Equal("/data/", snapshot.GetFolderByPath("/data/").FullName);
            }
        }

        [Fact]
        public void CleaningRemovedItemsKeepsOnlyTheOthers()
        {
            long keptId, removedId, excludedId;
            using (var transaction = _items.CreateDbTransaction())
            {
                var folderId = AddFolder(transaction);
                keptId = AddFile(folderId, "kept", FileState.BackupOk, transaction);
                removedId = AddFile(folderId, "removed", FileState.RemoveOk, transaction);
                excludedId = AddFile(folderId, "excluded", FileState.Excluded, transaction);
                _items.CleanRemovedItems(transaction.Transaction);
                transaction.Commit();
            }

            Assert.NotNull(_items.GetFileById(keptId));
            Assert.Null(_items.GetFileById(removedId));
            Assert.Null(_items.GetFileById(excludedId));
        }

        [Fact]
        public void RestorableGroupIsFoundByItsPathInAnotherLetterCase()
        {
            long groupId;
            using (var transaction = _items.CreateDbTransaction())
            {
                groupId = _items.AddGroup(null, new GroupItem("SQL Server", @"\Applications\SQL Server") { State = FileState.BackupOk }, transaction.Transaction);
                transaction.Commit();
            }

            _repository.CommitWorkingSnapshot(_items, BlockData.HashToString(SnapshotHash));

            using (var snapshot = _repository.OpenSnapshot(SnapshotHash, 0, false))
            {
                Assert.Equal(groupId, snapshot.GetRestorableGroupIdByPath(@"\applications\sql server"));
            }
        }

        [Fact]
        public void VolumeWhoseProcessedFilesAreCleanEndsIncluded()
        {
            using (var transaction = _items.CreateDbTransaction())
            {
                var fileId = AddFile(AddFolder(transaction), "boot.ini", FileState.BackupOk, transaction);
                var packId = _items.AddDiskPack(new DiskPackInfo { Name = "pack" }, transaction.Transaction);
                var volumeId = _items.AddVolume(new VolumeInfo { VolumeName = "C:", DriveLetter = "C" }, packId, transaction.Transaction);
                _items.AddVolumeFile(volumeId, fileId, transaction.Transaction);
                _items.InitializeProcessingState(transaction.Transaction);
                _items.UpdateFileState(fileId, FileState.BackupOk, true, transaction.Transaction);
                Assert.Equal(ReportResult.Backup, _items.SetBackupResultForVolumes(true, Fake<ICountingService>(), transaction.Transaction));
                transaction.Commit();
            }

            Assert.Equal(FileState.Included, _items.GetDbConnection().Query<FileState>("SELECT State FROM Volumes").Single());
        }

        [Theory]
        [InlineData("a/b.txt", ".txt")]
        [InlineData("a.b/c", "")]
        [InlineData("file.", "")]
        [InlineData("disk.VHDX", ".VHDX")]
        public void FileExtensionFunctionAnswersInQueries(string path, string extension)
        {
            Assert.Equal(extension, _items.GetDbConnection().Query<string>("SELECT GetFileExtension(@path)", new { path }).Single());
        }

        /// <summary>
        /// A snapshot database of an older version that already holds a Groups table, with none
        /// of the migrations recorded: once migrated it still has a Groups table, and a group is
        /// stored in it.
        /// </summary>
        [Fact]
        public void OlderSnapshotWithAGroupsTableStillHasOneOnceMigrated()
        {
            var path = Path.Combine(Dir, "older.db");
            using (var connection = new SqliteConnection($"Data Source={path}"))
            {
                connection.Open();
                connection.Execute("CREATE TABLE Groups (Id INTEGER PRIMARY KEY, Name TEXT)");
            }

            Assert.True(new Migrator(path, "GarraLia.DataAccess.Migrations.SaveSets").Migrate());

            using (var items = _repository.GetServiceItemsRepository(path))
            using (var transaction = items.CreateDbTransaction())
            {
                var groupId = items.AddGroup(null, new GroupItem("SQL Server", @"\Applications\SQL Server") { State = FileState.BackupOk }, transaction.Transaction);
                transaction.Commit();
                Assert.Equal("SQL Server", items.GetDbConnection().Query<string>("SELECT Name FROM Groups WHERE Id=@groupId", new { groupId }).Single());
                items.ClosePendingSessions();
            }
        }
    }
}
