using System.Linq;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;
using Xunit;

namespace GarraLia.DataAccess.Tests
{
    /// <summary>
    /// The report database of a saveset: each backup or restore stores one report, and the
    /// history screens list them.
    /// </summary>
    public class ReportTests : TestContainer
    {
        private readonly IReportInfoRepository _reports;

        public ReportTests()
        {
            _reports = new SaveSetRepository(Container, Dir, 7).GetReportInfoRepository();
        }

        public override void Dispose()
        {
            _reports.Dispose();
            base.Dispose();
        }

        private ReportItem Store(string uuid, long beginTime, ReportOperationType type)
        {
            var report = new ReportItem { UUID = uuid, BeginTime = beginTime, EndTime = beginTime + 10, ReportOperationType = type, FilesProcessedCount = 3 };
            using (var transaction = _reports.CreateDbTransaction())
            {
                _reports.Create(report, transaction.Transaction);
                transaction.Commit();
            }
            return report;
        }

        [Fact]
        public void StoredReportsAreListedByOperation()
        {
            var backup = Store("b-1", 100, ReportOperationType.Backup);
            Store("r-1", 200, ReportOperationType.Restoration);

            var listed = _reports.GetBackupsInfos(7).Single();
            Assert.Equal(backup.Id, listed.Id);
            Assert.Equal("b-1", listed.UUID);
            Assert.Equal(7, listed.SaveSetId);
            Assert.Equal(3, listed.FilesProcessedCount);
            Assert.Equal("r-1", _reports.GetRestorationsInfos(7).Single().UUID);
            Assert.Equal(2, _reports.GetReportInfos(7).Count());
            Assert.Equal(200, _reports.GetReportInfosByGuid("r-1").BeginTime);
        }

        [Fact]
        public void RemovingOldReportsKeepsTheNewestOldOne()
        {
            Store("old", 100, ReportOperationType.Backup);
            var boundary = Store("boundary", 200, ReportOperationType.Backup);
            Store("new", 300, ReportOperationType.Backup);

            Assert.Equal(boundary.Id, _reports.RemoveOldReports(250));
            Assert.Equal(new[] { "boundary", "new" }, _reports.GetReportInfos(7).Select(r => r.UUID).OrderBy(u => u));
        }
    }
}
