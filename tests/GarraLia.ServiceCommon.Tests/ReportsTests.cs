using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Reports;
using Xunit;

namespace GarraLia.ServiceCommon.Tests
{
    public class ReportsTests
    {
        private static BackupsInfo FinishedBackup()
        {
            var info = new BackupsInfo
            {
                FilesScanned = 120, BytesScanned = 5000, FilesNew = 4, FilesModified = 6,
                FilesTransferred = 9, BytesCompressed = 700, BytesTransferred = 900,
                TotalBytesRemoved = 300, SnapshotFilesCount = 118, SnapshotFilesSize = 4800
            };
            info.SetCounters(
                new Dictionary<FileState, long>
                {
                    { FileState.Backuped, 10 }, { FileState.InUse, 2 }, { FileState.BackupFailed, 1 },
                    { FileState.RemoveOk, 3 }, { FileState.FileNotFoundOnDestination, 1 }
                },
                new Dictionary<FileState, long> { { FileState.Backuped, 1 } },
                new Dictionary<FileState, long>(),
                folderWarning: 1, folderError: 0);
            return info;
        }

        [Fact]
        public void BackupEndReportReadsBackIntoTheSameTotals()
        {
            var sent = FinishedBackup();
            var read = new BackupsInfo();
            read.SetCounters(new Dictionary<FileState, long>(), new Dictionary<FileState, long>(), new Dictionary<FileState, long>(), 0, 0);

            foreach (var action in sent.GetEndReportActions())
                read.SetReportAction(action);

            Assert.Equal(new[] { 120L, 5000, 4, 6, 9, 700, 900, 3, 300, 118, 4800, 1 },
                new[] { read.FilesScanned, read.BytesScanned, read.FilesNew, read.FilesModified, read.FilesTransferred,
                    read.BytesCompressed, read.BytesTransferred, read.FilesRemoved, read.TotalBytesRemoved,
                    read.SnapshotFilesCount, read.SnapshotFilesSize, read.FilesNotFound });
        }

        [Fact]
        public void BackupEndReportStartsWithTheNonZeroTotals()
        {
            var actions = FinishedBackup().GetEndReportActions().ToList();

            // files processed, warnings, errors, removed; groups processed; folder warnings
            var totals = actions.TakeWhile(a => a.Mode >= 57).Select(a => (a.Mode, a.Number));
            Assert.Equal(new[] { (57, 10L), (58, 3L), (59, 1L), (60, 3L), (61, 1L), (69, 1L) }, totals);
            Assert.Equal(1, actions.Single(a => a.Mode == 8).Number);
            Assert.Equal(10, actions.Single(a => a.Mode == 6).Number);
        }

        [Theory]
        [InlineData(10, 7, 2, 1)]
        [InlineData(10, 8, 3, 0)]
        public void FilesNotTransferredIsNeverNegative(long toTransfer, long transferred, long notFound, long expected)
        {
            var info = new RestorationsInfo { FilesToTransfer = toTransfer, FilesTransferred = transferred, FilesNotFound = notFound };

            Assert.Equal(expected, info.FilesNotTransferred);
        }

        [Fact]
        public void RestoreScanRecordsSetTheTotalsToTransfer()
        {
            var sent = new RestorationsInfo { FilesScanned = 50, FilesToTransfer = 20, BytesToTransfer = 2000, BytesCompressed = 1500 };
            var read = new RestorationsInfo();

            foreach (var action in sent.GetScanReportActions())
                read.SetReportAction(action);

            Assert.Equal((50L, 20L, 2000L, 1500L), (read.FilesScanned, read.FilesToTransfer, read.BytesToTransfer, read.BytesCompressed));
        }
    }
}
