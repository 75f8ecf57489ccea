using System.IO;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Job 10: storage info from the account's server data, and the disk, volume and folder listing.
    /// Volumes come from the VSS automated-system-recovery writer matched against VDS disks; neither
    /// stand-in has any here, so the list is empty.
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class StorageDiskTests
    {
        private readonly ServiceFixture _service;

        public StorageDiskTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void Storage_comes_from_the_account_and_the_save_sets_and_folders_are_seen_but_no_volumes()
        {
            var storage = _service.Api.GetStorageInfo();
            Assert.Equal(5000000000L, storage.TotalSize);
            // Sizes and counts are those of ended backups; none passes the bait check here.
            Assert.Equal(0L, storage.SizeInUse);
            Assert.Equal(0L, storage.FilesCount);
            Assert.Equal(5000000000L, _service.Client.UserInfo.Storage.MaximumSpace);
            Assert.Equal(0, _service.Client.UserInfo.Storage.LocalRatio);

            Assert.Empty(_service.Client.GetDisksAndVolumes());
            var folder = _service.Client.GetFolderInfo(_service.DataFolder);
            Assert.True(folder.FileSystemState.HasFlag(FileSystemState.Directory));
            Assert.False(_service.Client.GetFolderInfo(Path.Combine(_service.Run, "missing")).FileSystemState.HasFlag(FileSystemState.Directory));
        }
    }
}
