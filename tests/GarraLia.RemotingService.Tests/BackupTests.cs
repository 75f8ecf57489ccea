using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using RalteZo.Backup.API;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>
    /// Job 3, backup now of a save set of real files, with progress to the connected client. The
    /// licence check and the ransomware bait check stay in force: without a subscription the run
    /// ends at the licence check, with one at the bait check (there is no bait file here).
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class BackupTests
    {
        private readonly ServiceFixture _service;

        public BackupTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void A_backup_ends_at_the_licence_check_without_a_subscription_and_at_the_bait_check_with_one()
        {
            var saveSet = _service.NewSaveSet("Backup ");
            _service.Api.SetBackupSelection(saveSet.Id, new[] { new SelectionItem { Path = _service.FilesOf(saveSet), Type = ItemType.Directory, SelectionState = SelectionState.Selected } });
            var progress = new ConcurrentQueue<ProgressTransferArgs>();
            var messages = new ConcurrentQueue<MessageEventArgs>();
            ProgressTransferHandler onProgress = e => { if (e.SaveSetName == saveSet.Name) progress.Enqueue(e); };
            MessageEventHandler onMessage = e => messages.Enqueue(e);
            _service.Client.onUIBackupProgress += onProgress;
            _service.Client.onUIMessageEvent += onMessage;
            try
            {
                _service.Subscription(false);
                var remote = _service.Client.GetRemotingSaveSet(saveSet.Id);
                remote.Backup(SharedConstants.ManualTaskId);
                Assert.True(ServiceFixture.WaitFor(() => messages.Any(m => m.Message == "Your subscription has ended.")), "no licence message");
                Assert.True(ServiceFixture.WaitFor(() => _service.Api.GetLastOperationInfo(saveSet.Id) == null), "no operation should be left");
                Assert.Empty(remote.GetBackupsInfos());

                _service.Subscription(true);
                _service.Api.Backup(saveSet.Id);
                Assert.True(ServiceFixture.WaitFor(() => progress.Any(p => p.EventProgressState == ProgressState.ENDED), 40), "the backup did not end");
                var report = _service.Client.GetRemotingSaveSet(saveSet.Id).GetBackupsInfos().Single();
                Assert.Equal(ReportResult.RansomwareDetected, report.Result);
                Assert.Contains("Honeypot.pdf' not found", _service.ServiceLog);
                OperationInfo last = null;
                Assert.True(ServiceFixture.WaitFor(() => (last = _service.Api.GetLastOperationInfo(saveSet.Id)).Result != OperationResult.InProgress), "the backup is still in progress");
                Assert.Equal(RalteZo.Backup.API.OperationType.Backup, last.Type);
                Assert.Equal(OperationResult.SucceededWithWarning, last.Result);
            }
            finally
            {
                _service.Client.onUIBackupProgress -= onProgress;
                _service.Client.onUIMessageEvent -= onMessage;
            }
        }

        /// <summary>
        /// A daily task set for the coming minute fires by itself (Quartz), and its run, a scheduled one,
        /// ends at the bait check like a manual one. Waits up to about a minute and a quarter.
        /// </summary>
        [Fact]
        public void A_scheduled_task_fires_a_backup_at_its_time()
        {
            _service.Subscription(true);
            var saveSet = _service.NewSaveSet("Scheduled ");
            _service.Api.SetBackupSelection(saveSet.Id, new[] { new SelectionItem { Path = _service.FilesOf(saveSet), Type = ItemType.Directory, SelectionState = SelectionState.Selected } });
            var at = DateTime.Now.AddSeconds(65);
            var launch = new TimeSpan(at.Hour, at.Minute, 0);
            _service.Api.SetBackupScheduleTasks(saveSet.Id, new[] { new ScheduleTask { Task = TaskType.Daily, LaunchTime = launch, ScheduleSpan = "1,2,3,4,5,6,7", Retention = 3 } });
            var task = _service.Api.GetBackupScheduleTasks(saveSet.Id).Single();
            Assert.Equal(launch, task.LaunchTime);

            var remote = _service.Client.GetRemotingSaveSet(saveSet.Id);
            Assert.True(ServiceFixture.WaitFor(() => _service.Api.GetLastOperationInfo(saveSet.Id)?.Result == OperationResult.SucceededWithWarning, 80), "the task did not fire");
            var report = remote.GetBackupsInfos().Single();
            Assert.Equal(BackupMethod.Scheduled, report.BackupMethod);
            Assert.Equal(task.Id.ToString(), report.ScheduleUuid, StringComparer.OrdinalIgnoreCase);
            Assert.Equal(ReportResult.RansomwareDetected, report.Result);
        }
    }
}
