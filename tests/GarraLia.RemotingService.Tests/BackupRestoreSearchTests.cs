using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib;
using RalteZo.Backup.API;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Jobs 3, 4 and 6 behind both checks: the account's subscription is paid (the stand-in server's
    /// data, set by the test) and the test stands in for the bait check in the service it runs
    /// (InProcessService). A backup sends a folder's files, a second one only what changed; restores
    /// of either snapshot give back its bytes; the search finds what was backed up.
    /// </summary>
    [Collection(InProcessServiceCollection.Name)]
    public class BackupRestoreSearchTests
    {
        private readonly InProcessServiceFixture _service;

        public BackupRestoreSearchTests(InProcessServiceFixture service)
        {
            _service = service;
        }

        private static Dictionary<string, byte[]> Contents(string folder) =>
            Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f.Substring(folder.Length), File.ReadAllBytes);

        /// <summary>Runs an operation through the API and waits for its report (a new one).</summary>
        private OperationInfo RunToEnd(long saveSetId, Action start)
        {
            var before = _service.Api.GetLastOperationInfo(saveSetId)?.ReportId;
            start();
            OperationInfo last = null;
            Assert.True(ServiceFixture.WaitFor(() => (last = _service.Api.GetLastOperationInfo(saveSetId)) != null && last.ReportId != before && last.Result != OperationResult.InProgress, 60), "the operation did not end");
            return last;
        }

        [Fact]
        public void A_backup_makes_a_snapshot_that_restores_byte_for_byte_and_is_searched()
        {
            _service.Subscription(true);
            var saveSet = _service.NewSaveSet("Docs ");
            var remote = _service.Client.GetRemotingSaveSet(saveSet.Id);
            var folder = Directory.CreateDirectory(Path.Combine(_service.Run, "files", "Docs")).FullName;
            File.WriteAllText(Path.Combine(folder, "a.txt"), "first text");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "sub", "numbers.txt"), string.Join(",", Enumerable.Range(0, 1000)));
            var blob = new byte[300000];
            new Random(7).NextBytes(blob);
            File.WriteAllBytes(Path.Combine(folder, "sub", "blob.bin"), blob);
            var first = Contents(folder);
            _service.Api.SetBackupSelection(saveSet.Id, new[] { new SelectionItem { Path = folder, Type = ItemType.Directory, SelectionState = SelectionState.Selected } });

            // 1. The first backup sends every file.
            Assert.Equal(OperationResult.Succeeded, RunToEnd(saveSet.Id, () => _service.Api.Backup(saveSet.Id)).Result);
            var report = remote.GetBackupsInfos().Single();
            Assert.True(report.Succeeded);
            Assert.Equal(3, report.FilesProcessedCount);
            Assert.Equal(first.Values.Sum(b => b.Length), report.BytesTransferred);
            var blocks = Path.Combine(_service.Run, "server", "savesets", saveSet.Id.ToString(), "blocks");
            Assert.True(Directory.GetFiles(blocks).Length >= 3, "the blocks did not reach the server");
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(blocks, "..", "sequences")));

            // 2. Its snapshot is listed.
            var snapshot = remote.GetSnapshotList().Single();
            Assert.Equal(snapshot.Id, remote.GetLastSnapshot().Id);
            Assert.Equal(snapshot.Id, _service.Api.GetSnapshots(saveSet.Id).Single().Id);
            Assert.Equal(snapshot.Id, _service.Api.GetSnapshotsByTask(saveSet.Id, Guid.Empty).Single().Id);

            // 3. One file changes, one is deleted: the second backup sends only the change.
            File.WriteAllText(Path.Combine(folder, "a.txt"), "second text, longer");
            File.Delete(Path.Combine(folder, "sub", "numbers.txt"));
            var second = Contents(folder);
            var blockCount = Directory.GetFiles(blocks).Length;
            Assert.Equal(OperationResult.Succeeded, RunToEnd(saveSet.Id, () => _service.Api.Backup(saveSet.Id)).Result);
            report = remote.GetBackupsInfos().OrderBy(r => r.BeginTime).Last();
            Assert.True(report.Succeeded);
            Assert.Equal(second["/a.txt"].Length, report.BytesTransferred);
            Assert.Equal(blockCount + 1, Directory.GetFiles(blocks).Length);
            Assert.Equal(2, _service.Api.GetSnapshots(saveSet.Id).Count());

            // 4. Restores to another folder give back each snapshot's files, under the selected folder's name.
            var elsewhere = Path.Combine(_service.Run, "restored");
            Assert.Equal(OperationResult.Succeeded, RunToEnd(saveSet.Id, () => _service.Api.RestorePrevious(saveSet.Id, new SelectionItem[0], FileReplaceMode.AlwaysReplace, Path.Combine(elsewhere, "first"), snapshot.Id)).Result);
            Assert.Equal(first, Contents(Path.Combine(elsewhere, "first", "Docs")));
            Assert.Equal(3, remote.GetRestorationsInfos().Single().FilesProcessedCount);
            Assert.Equal(OperationResult.Succeeded, RunToEnd(saveSet.Id, () => _service.Api.RestoreLatest(saveSet.Id, new SelectionItem[0], FileReplaceMode.AlwaysReplace, Path.Combine(elsewhere, "latest"))).Result);
            Assert.Equal(second, Contents(Path.Combine(elsewhere, "latest", "Docs")));

            // In place: a newer local change is kept unless the mode replaces it; a deleted file comes back.
            var a = Path.Combine(folder, "a.txt");
            File.WriteAllText(a, "local edit");
            foreach (var mode in new[] { FileReplaceMode.NeverReplace, FileReplaceMode.ReplaceLocalIfOlder })
            {
                RunToEnd(saveSet.Id, () => _service.Api.RestoreLatest(saveSet.Id, new SelectionItem[0], mode, ""));
                Assert.Equal("local edit", File.ReadAllText(a));
            }
            File.SetLastWriteTimeUtc(a, new DateTime(2001, 1, 1));
            RunToEnd(saveSet.Id, () => _service.Api.RestoreLatest(saveSet.Id, new SelectionItem[0], FileReplaceMode.ReplaceLocalIfOlder, ""));
            Assert.Equal(second["/a.txt"], File.ReadAllBytes(a));
            File.WriteAllText(a, "local edit");
            RunToEnd(saveSet.Id, () => _service.Api.RestorePrevious(saveSet.Id, new SelectionItem[0], FileReplaceMode.AlwaysReplace, "", snapshot.Id));
            Assert.Equal(first, Contents(folder));

            // 5. The search finds a backed-up file by name, not one never backed up; the browser lists the folder.
            File.WriteAllText(Path.Combine(folder, "never.txt"), "never backed up");
            var results = new ConcurrentQueue<SearchResultEventArgs>();
            var completes = new ConcurrentQueue<SearchCompleteEventArgs>();
            EventHandler<SearchResultEventArgs> onResult = (s, e) => results.Enqueue(e);
            EventHandler<SearchCompleteEventArgs> onComplete = (s, e) => completes.Enqueue(e);
            _service.Client.onSearchResult += onResult;
            _service.Client.onSearchComplete += onComplete;
            try
            {
                _service.Client.Search("blob", (int)saveSet.Id);
                Assert.True(ServiceFixture.WaitFor(() => completes.Count == 1), "the search did not complete");
                ServiceFixture.AfterOneWayCall();
                _service.Client.Search("never", (int)saveSet.Id);
                Assert.True(ServiceFixture.WaitFor(() => completes.Count == 2), "the second search did not complete");
                ServiceFixture.AfterOneWayCall();
            }
            finally
            {
                _service.Client.onSearchResult -= onResult;
                _service.Client.onSearchComplete -= onComplete;
            }
            Assert.Equal(Path.Combine(folder, "sub", "blob.bin"), results.SelectMany(r => r.Results).Single().Path);
            remote.ResetSelectionManager(false);
            var branch = remote.StartLoadingBranch(remote.GetBackupSelections().Single().ItemPath, GarraLia.RemotingSharedLib.Business.SaveSetContent.ScanOptions.RestoreOptions, null, remote.GetLastSnapshot());
            var names = remote.GetNextBranchItems(branch, 0).Select(i => i.FileName).ToList();
            Assert.Equal(new[] { "a.txt", "sub" }, names.OrderBy(n => n));
        }

        /// <summary>
        /// Job 7 on a running backup of a larger folder: while paused nothing more reaches the server,
        /// it goes on when continued, and a cancel ends it as cancelled, with no snapshot.
        /// </summary>
        [Fact]
        public void A_running_backup_pauses_continues_and_ends_cancelled()
        {
            _service.Subscription(true);
            var saveSet = _service.NewSaveSet("Large ");
            var folder = Directory.CreateDirectory(Path.Combine(_service.Run, "files", "Large")).FullName;
            var random = new Random(11);
            for (var i = 0; i < 40; i++)
            {
                var bytes = new byte[1000000];
                random.NextBytes(bytes);
                File.WriteAllBytes(Path.Combine(folder, i + ".bin"), bytes);
            }
            _service.Api.SetBackupSelection(saveSet.Id, new[] { new SelectionItem { Path = folder, Type = ItemType.Directory, SelectionState = SelectionState.Selected } });
            var blocks = Path.Combine(_service.Run, "server", "savesets", saveSet.Id.ToString(), "blocks");
            Func<int> sent = () => Directory.Exists(blocks) ? Directory.GetFiles(blocks).Length : 0;

            _service.Api.Backup(saveSet.Id);
            Assert.True(ServiceFixture.WaitFor(() => sent() > 0), "no block reached the server");
            _service.Api.PauseOperation();
            Assert.True(_service.Client.IsServerPaused);
            Thread.Sleep(1500);
            var whilePaused = sent();
            Thread.Sleep(2000);
            Assert.Equal(whilePaused, sent());
            Assert.Equal(OperationResult.InProgress, _service.Api.GetLastOperationInfo(saveSet.Id).Result);

            _service.Api.ContinueOperation();
            Assert.False(_service.Client.IsServerPaused);
            Assert.True(ServiceFixture.WaitFor(() => sent() > whilePaused), "the backup did not go on");
            _service.Api.CancelOperation(saveSet.Id);
            Assert.True(ServiceFixture.WaitFor(() => _service.Api.GetLastOperationInfo(saveSet.Id).Result != OperationResult.InProgress, 60), "the backup did not end");
            Assert.Equal(ReportResult.Cancelled, _service.Client.GetRemotingSaveSet(saveSet.Id).GetBackupsInfos().Single().Result);
            Assert.True(sent() < 40 * 1000000 / (16 * 1024), "the whole folder was sent");
            Assert.Empty(_service.Api.GetSnapshots(saveSet.Id));
        }
    }
}
