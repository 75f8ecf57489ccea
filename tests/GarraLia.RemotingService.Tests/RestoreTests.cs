using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using RalteZo.Backup.API;
using RalteZo.Backup.API.Fault;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Job 4, restore and the snapshot list. Here no backup gets past the bait check, so no save set has
    /// a snapshot: the list is empty and a restore, of the latest or of a chosen snapshot, starts nothing
    /// (behind the check: BackupRestoreSearchTests).
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class RestoreTests
    {
        private readonly ServiceFixture _service;

        public RestoreTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void Without_a_snapshot_the_list_is_empty_and_a_restore_starts_nothing()
        {
            var saveSet = _service.BackedUpSaveSet("Restore ");
            var remote = _service.Client.GetRemotingSaveSet(saveSet.Id);
            Assert.Empty(remote.GetSnapshotList());
            Assert.Null(remote.GetLastSnapshot());
            Assert.Empty(_service.Api.GetSnapshots(saveSet.Id));
            Assert.Empty(_service.Api.GetSnapshotsByTask(saveSet.Id, Guid.Empty));
            var before = _service.Api.GetLastOperationInfo(saveSet.Id);

            var elsewhere = Path.Combine(_service.Run, "restored-" + saveSet.Id);
            _service.Api.RestoreLatest(saveSet.Id, new SelectionItem[0], FileReplaceMode.AlwaysReplace, elsewhere);
            _service.Api.RestorePrevious(saveSet.Id, new[] { new SelectionItem { Path = _service.FilesOf(saveSet), Type = ItemType.Directory } }, FileReplaceMode.NeverReplace, "", 1);

            Assert.False(_service.Client.CheckActiveOrPendingTransfer());
            Assert.Empty(remote.GetRestorationsInfos());
            Assert.Equal(before.ReportId, _service.Api.GetLastOperationInfo(saveSet.Id).ReportId);
            Assert.False(Directory.Exists(elsewhere));
            Assert.Throws<FaultException<UnknownSaveSetFault>>(() => _service.Api.RestoreLatest(-3, new SelectionItem[0], FileReplaceMode.ReplaceLocalIfOlder, elsewhere));
        }
    }
}
