/*
 * Restore-specific report counters built on ReportInfo. It converts between its properties and
 * ReportActionType records in both directions. GetScanReportActions builds the scan-phase records,
 * and GetEndReportActions streams the end-phase ones. SetReportAction writes a received record
 * back into properties according to its Mode.
 */
using System;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class RestorationsInfo : ReportInfo
    {
        public long TotalFilesNotModified { get; set; }

        public long TotalBytesTransferred { get; set; }

        public long TotalBytesNotModified { get; set; }

        public long BytesToRestore { get; set; }

        /// <summary>
        /// Returns a fixed two-element array: the scanned totals first, then the ToRestore action
        /// that GetReportAction builds from the files and bytes still to transfer.
        /// </summary>
        public override IEnumerable<ReportActionType> GetScanReportActions()
        {
            return new[] {
                new ReportActionType(){Number = this.FilesScanned, SizeCompressed = this.BytesCompressed, SizeUncompressed = this.BytesToTransfer, Mode = ReportActionMode.FilesScanned},
                GetReportAction(FileState.ToRestore, this.FilesToTransfer,this.BytesCompressed, this.BytesToTransfer)
            };
        }

        /// <summary>
        /// An iterator, so records are built only as the caller enumerates them.
        /// </summary>
        public override IEnumerable<ReportActionType> GetEndReportActions()
        {
            yield return new ReportActionType() { Number = this.FilesFailed, Mode = ReportActionMode.FilesFailed };
            // Snapshot totals report a compressed size of zero and carry only the uncompressed
            // size.
            yield return new ReportActionType() { Number = this.SnapshotFilesCount, SizeCompressed = 0, SizeUncompressed = this.SnapshotFilesSize, Mode = ReportActionMode.FilesTotal };
            yield return GetReportAction(FileState.RestoreOk, this.FilesTransferred, this.BytesCompressed, this.BytesTransferred);
            // Warning counters come last, in whatever order GetWarningCounters yields them.
            foreach (var counter in GetWarningCounters())
                yield return counter;
        }

        /// <summary>
        /// Three cases write BytesCompressed, so when several such records are applied, the last
        /// one wins.
        /// </summary>
        public override void SetReportAction(ReportActionType action)
        {
            switch (action.Mode)
            {
                case ReportActionMode.FilesScanned:
                    FilesScanned = action.Number;
                    BytesToTransfer = action.SizeUncompressed;
                    BytesCompressed = action.SizeCompressed;
                    break;
                case ReportActionMode.FilesTotal:
                    SnapshotFilesCount = action.Number;
                    SnapshotFilesSize = action.SizeUncompressed;
                    break;
                // Code 13 has no named member; it carries the to-transfer figures, and its Number
                // is narrowed to int for FilesToTransfer.
                case (ReportActionMode)13:
                    FilesToTransfer = (int)action.Number;
                    BytesCompressed = action.SizeCompressed;
                    BytesToTransfer = action.SizeUncompressed;
                    break;
                // Code 14 has no named member; it carries the transferred count and bytes.
                case (ReportActionMode)14:
                    FilesTransferred = action.Number;
                    BytesCompressed = action.SizeCompressed;
                    BytesTransferred = action.SizeUncompressed;
                    break;
                // A FilesFailed record is accepted but changes no property here, and it is kept
                // from reaching the base handler.
                case ReportActionMode.FilesFailed:
                    break;
                default:
                    // Any other mode, including FilesNew and FilesModified, goes to ReportInfo's
                    // own handling.
                    base.SetReportAction(action);
                    break;
            }
        }
    }
}
