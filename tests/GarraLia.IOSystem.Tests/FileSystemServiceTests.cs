using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GarraLia.IOSystem.FileSystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.IOSystem.ShadowCopy;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace GarraLia.IOSystem.Tests
{
    /// <summary>
    /// The file system as the service wires it: the backup lists and reads files through
    /// FileSystemService, the restore writes them back.
    /// </summary>
    public class FileSystemServiceTests : IDisposable
    {
        private readonly string _root;
        private readonly IFileSystem _fileSystem;

        public FileSystemServiceTests()
        {
            TestEnvironment.Init();
            _root = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(_root, "sub"));
            File.WriteAllText(Path.Combine(_root, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(_root, "sub", "b"), "bravo");

            var container = new UnityContainer();
            container.RegisterType<IVssHelper, VssHelper>(new ContainerControlledLifetimeManager());
            container.RegisterType<IImpersonation, WindowsImpersonation>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFileSystem, FileSystemService>(new ContainerControlledLifetimeManager());
            _fileSystem = container.Resolve<IFileSystem>();
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void EnumerateListsFoldersAndFilesWithTheirParents()
        {
            var errors = new List<Exception>();
            var items = _fileSystem.EnumerateFileSystemInfo(true, _root, (info, e) => { errors.Add(e); return null; }).ToList();

            Assert.Empty(errors);
            var folder = Assert.Single(items, i => i.IsDirectory);
            Assert.Equal(Path.Combine(_root, "sub") + Path.DirectorySeparatorChar, folder.FullName);
            Assert.Null(folder.ParentId);
            var a = Assert.Single(items, i => i.FullName == Path.Combine(_root, "a.txt"));
            Assert.Null(a.ParentId);
            Assert.Equal(5, ((IFileInfo)a).Size);
            var b = Assert.Single(items, i => i.FullName == Path.Combine(_root, "sub", "b"));
            Assert.Equal(folder.Id, b.ParentId);
        }

        [Fact]
        public void BackupReadsAndRestoreWritesFileContent()
        {
            var source = Path.Combine(_root, "a.txt");
            using (_fileSystem.PrepareForBackup())
            using (var plain = _fileSystem.File.OpenRead(true, source))
            using (var backup = _fileSystem.File.OpenBackupRead(true, source))
            {
                Assert.Equal("alpha", new StreamReader(plain).ReadToEnd());
                Assert.Equal("alpha", new StreamReader(backup).ReadToEnd());
            }

            var target = Path.Combine(_root, "restored", "a.txt");
            using (_fileSystem.PrepareForRestore())
            {
                _fileSystem.Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (var stream = _fileSystem.File.OpenBackupWrite(target, false, false))
                {
                    var bytes = Encoding.UTF8.GetBytes("alpha");
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            var date = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            _fileSystem.File.SetLastWriteTimeUtc(target, date);

            var info = _fileSystem.GetFileInfo(false, target);
            Assert.True(info.Exists);
            Assert.Equal(date, info.ModificationDate);
            Assert.Equal("alpha", Encoding.UTF8.GetString(_fileSystem.File.ReadAllBytes(target)));
        }

        [Fact]
        public void ZipStreamHoldsTheFileUnderItsName()
        {
            var date = new DateTime(2021, 1, 2, 3, 4, 6);
            using (var input = new MemoryStream(Encoding.UTF8.GetBytes("snapshot")))
            using (var zip = _fileSystem.CreateZipStream(input, "/data/db.sqlite", _root, date))
            using (var archive = new System.IO.Compression.ZipArchive(zip))
            {
                var entry = Assert.Single(archive.Entries);
                Assert.Equal("db.sqlite", entry.Name);
                Assert.Equal(date, entry.LastWriteTime.DateTime);
                Assert.Equal("snapshot", new StreamReader(entry.Open()).ReadToEnd());
            }
            Assert.Empty(Directory.GetFiles(_root, "*.zip"));
        }

        [Fact]
        public void DiskUsageIsThatOfTheVolumeHoldingThePath()
        {
            var usage = _fileSystem.GetDiskUsage(_root);
            var drive = _fileSystem.GetDriveInfo(_root);

            Assert.True(usage.TotalSize > 0);
            Assert.InRange(usage.AvailableFreeSpace, 0, usage.TotalSize);
            Assert.Equal(Path.GetPathRoot(_root), drive.Name);
        }

        [Fact]
        public void TheStateOfAnApplicationFolderIsAnswered()
        {
            // The save set asks a new browser, not initialised, for a folder's state.
            var browser = new GarraLia.IOSystem.GroupSystem.ApplicationBrowser { FileSystem = _fileSystem };
            Assert.Equal(FileSystemState.Undefined, browser.GetState(Path.Combine("SageSpain", "none"), FileAttributeType.Folder));
        }

        [Fact]
        public void AncestorsRunFromTheRootDown()
        {
            Assert.Equal(new[] { "/", "/data/", "/data/sub/" }, _fileSystem.Path.GetAncestors("/data/sub/file.txt"));
        }
    }
}
