using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using Moq;
using Unity;
using Xunit;

namespace GarraLia.ProcessToolbox.Tests
{
    public class DirectoryScannerTests
    {
        private const string Folder = @"C:\data";
        private const string Path = @"C:\data\a.txt";
        private static readonly DateTime Saved = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A selected file already in the catalog (10 bytes, saved date, a content hash) is scanned
        /// as it now is on disk. Unchanged files go to the database queue as validated; changed
        /// ones to the backup queue.
        /// </summary>
        [Theory]
        [InlineData(10, 0, true, false)]
        [InlineData(11, 0, true, true)]
        [InlineData(10, 5, true, true)]
        [InlineData(10, 0, false, true)]
        public void SelectedFileIsSentToBackupOnlyWhenModified(long size, int minutesLater, bool catalogHasHash, bool modified)
        {
            var container = Pipeline.Container(out var fileSystem);
            container.RegisterInstance(new ScanParametersBackup
            {
                Selection = new List<ISelectionItem> { new SelectionItem(Path, FileAttributeType.File) { State = SelectionItemState.Included } },
                Filters = new List<ISelectionFilter>()
            });
            container.RegisterInstance<IEnumerable<FileGroup>>(new List<FileGroup>());
            container.Fake<IPreferencesManager>().Setup(p => p.SystematicExtensions).Returns(new List<string> { ".none" });
            fileSystem.Setup(f => f.Path.IsValidPath(Path)).Returns(true);
            fileSystem.Setup(f => f.Path.GetDirectoryName(Path)).Returns(Folder);

            var onDisk = new Mock<IFileInfo>();
            onDisk.SetupProperty(f => f.ParentId);
            onDisk.SetupProperty(f => f.Hash);
            onDisk.Setup(f => f.Exists).Returns(true);
            onDisk.Setup(f => f.FullName).Returns(Path);
            onDisk.Setup(f => f.FileName).Returns("a.txt");
            onDisk.Setup(f => f.Size).Returns(size);
            onDisk.Setup(f => f.ModificationDate).Returns(Saved.AddMinutes(minutesLater));
            fileSystem.Setup(f => f.GetFileInfo(true, Path)).Returns(onDisk.Object);

            var inCatalog = new Mock<IFileInfo>();
            inCatalog.Setup(f => f.Id).Returns(7);
            inCatalog.Setup(f => f.Size).Returns(10);
            inCatalog.Setup(f => f.ModificationDate).Returns(Saved);
            inCatalog.Setup(f => f.Hash).Returns(catalogHasHash ? new byte[] { 1, 2 } : null);
            inCatalog.Setup(f => f.State).Returns(FileState.BackupValidated);
            var folder = new Mock<IDirectoryInfo>();
            folder.Setup(d => d.Id).Returns(5);
            var repository = container.Fake<IServiceItemsRepository>();
            repository.Setup(r => r.GetFolderByPath(Folder)).Returns(folder.Object);
            repository.Setup(r => r.GetFileByName(5, "a.txt")).Returns(inCatalog.Object);

            var backupQueue = new Collector();
            var databaseQueue = new Collector();
            using (var builder = container.Resolve<ProcessBuilder>())
                builder.RunProducer<DirectoryScanner>(backupQueue, databaseQueue);

            var sent = (modified ? backupQueue : databaseQueue).Items.Cast<FileWorkItem>().Single();
            Assert.Empty((modified ? databaseQueue : backupQueue).Items);
            Assert.Equal(7, sent.ItemId);
            Assert.Equal(modified ? FileState.ToBackup : FileState.BackupValidated, sent.State);
        }

        /// <summary>
        /// After the scan, files of the catalog that it did not see: one gone from the included
        /// folder is marked deleted, one under an excluded subfolder is marked excluded.
        /// </summary>
        [Fact]
        public void FileNotSeenInAnIncludedFolderIsMarkedDeletedAndInAnExcludedOneExcluded()
        {
            var container = Pipeline.Container(out _);
            container.RegisterInstance(new ScanParametersBackup
            {
                Selection = new List<ISelectionItem>
                {
                    new SelectionItem(Folder, FileAttributeType.Folder) { State = SelectionItemState.Included },
                    new SelectionItem(Folder + @"\tmp", FileAttributeType.Folder) { State = SelectionItemState.Excluded }
                },
                Filters = new List<ISelectionFilter>()
            });
            container.RegisterInstance<IEnumerable<FileGroup>>(new List<FileGroup>());
            var gone = new Mock<IFileInfo>();
            gone.Setup(f => f.Id).Returns(7);
            gone.Setup(f => f.FullName).Returns(Path);
            var excluded = new Mock<IFileInfo>();
            excluded.Setup(f => f.Id).Returns(8);
            excluded.Setup(f => f.FullName).Returns(Folder + @"\tmp\b.txt");
            var repository = container.Fake<IServiceItemsRepository>();
            repository.Setup(r => r.GetNotProcessedItems()).Returns(new[]
            {
                Tuple.Create((long?)null, (long?)null, gone.Object),
                Tuple.Create((long?)null, (long?)null, excluded.Object)
            });

            container.Resolve<FileDeletion>().Start();

            repository.Verify(r => r.UpdateFileState(7, FileState.DeletedFile, true, It.IsAny<IDbTransaction>()));
            repository.Verify(r => r.UpdateFileState(8, FileState.Excluded, true, It.IsAny<IDbTransaction>()));
        }
    }
}
