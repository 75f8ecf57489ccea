using System;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using Xunit;

namespace GarraLia.RemotingService.Tests
{
    /// <summary>Job 5, reports and events: last operation, backup and restore report lists, application events.</summary>
    [Collection(ServiceCollection.Name)]
    public class ReportTests
    {
        private readonly ServiceFixture _service;

        public ReportTests(ServiceFixture service)
        {
            _service = service;
            _service.Ready();
        }

        [Fact]
        public void A_finished_backup_leaves_its_report_the_last_operation_and_an_application_event()
        {
            var since = DateTime.Now.AddMinutes(-1);
            var saveSet = _service.BackedUpSaveSet("Reports ");
            var remote = _service.Client.GetRemotingSaveSet(saveSet.Id);

            var report = remote.GetBackupsInfos().Single();
            Assert.Equal(ReportOperationType.Backup, report.ReportOperationType);
            Assert.Equal(BackupMethod.Manual, report.BackupMethod);
            Assert.True(report.EndTime >= report.BeginTime && report.BeginTime > 0);
            Assert.Empty(remote.GetRestorationsInfos());

            var last = _service.Api.GetLastOperationInfo(saveSet.Id);
            Assert.Equal(report.Id, last.ReportId);
            Assert.Equal(new DateTime(report.BeginTime), last.BeginTime);

            var endOfBackup = _service.Client.GetEvents(since).Single(e => e.SaveSetName == saveSet.Name);
            Assert.Equal(ApplicationEventType.EndOfBackup, endOfBackup.EventType);
            Assert.Equal(ApplicationEventSeverity.Warning, endOfBackup.Severity);
            Assert.Equal(report.UUID, endOfBackup.ReportId);
        }
    }
}
