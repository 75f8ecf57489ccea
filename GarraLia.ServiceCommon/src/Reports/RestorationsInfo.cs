/*
 * Report subclass that builds scan and end records from its totals and reads such records back
 * into them. Its processed counts for files, groups and volumes are the counts stored under
 * FileState.MoveDetected. The end report emits a fixed series of records, zero counts included,
 * followed by the base class's nonzero counters for each state. SetReportAction handles the scan,
 * snapshot and transfer records itself and passes every other mode to the base mapping.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.Reports
{
    [Serializable]
    public class RestorationsInfo : ReportInfo
    {
        /// <summary>
        /// Two records: the scan totals under the FilesScanned mode, and the to-transfer totals
        /// under FileState.Modified's mode, 13, which case 13 of SetReportAction reads back into
        /// FilesToTransfer and both byte totals.
        /// </summary>
        public override IEnumerable<ReportActionType> GetScanReportActions()
        {
            return new[]
            {
                new ReportActionType
                {
                    Number = FilesScanned,
                    SizeCompressed = BytesCompressed,
                    SizeUncompressed = BytesToTransfer,
                    Mode = (int)ReportActionMode.FilesScanned // report_action.
                },
                GetReportAction(FileState.Modified, FilesToTransfer, BytesCompressed, BytesToTransfer)
            };
        }

        /// <summary>
        /// Only the MoveDetected entry counts, so file counters {MoveDetected: 7, Added: 3} give 7.
        /// </summary>
        public override long FilesProcessedCount => Count(s => s == FileState.MoveDetected, FileCounters);

        public override long GroupsProcessedCount => Count(s => s == FileState.MoveDetected, GroupCounters);

        public override long VolumesProcessedCount => Count(s => s == FileState.MoveDetected, VolumeCounters);

        /// <summary>
        /// Unlike GetWarningCounters, these records are emitted even when their count is zero, and
        /// no removed totals are written.
        /// </summary>
        public override IEnumerable<ReportActionType> GetEndReportActions()
        {
            yield return new ReportActionType
            {
                Number = FilesFailed,
                Mode = (int)ReportActionMode.FilesFailed // report_end, error
            };
            // The transferred totals are sent under MoveDetected's mode, 14.
            yield return GetReportAction(FileState.MoveDetected, FilesTransferred, BytesCompressed, BytesTransferred);
            
            yield return new ReportActionType
            {
                Number = FilesProcessedCount,
                Mode = (int)ReportActionMode.FilesProcessedCount // report_end, files processed count
            };
            yield return new ReportActionType
            {
                Number = FilesWarningCount,
                Mode = (int)ReportActionMode.FilesWarningCount // report_end, files warning
            };
            yield return new ReportActionType
            {
                Number = FilesErrorCount,
                Mode = (int)ReportActionMode.FilesErrorCount // report_end, files error
            };
            yield return new ReportActionType
            {
                Number = GroupsProcessedCount,
                Mode = (int)ReportActionMode.GroupsProcessedCount    // report_end, groups processed count
            };
            yield return new ReportActionType
            {
                Number = GroupsWarningCount,
                Mode = (int)ReportActionMode.GroupsWarningCount // report_end, groups warning
            };
            yield return new ReportActionType
            {
                Number = GroupsErrorCount,
                Mode = (int)ReportActionMode.GroupsErrorCount // report_end, groups error
            };
            yield return new ReportActionType
            {
                Number = VolumesProcessedCount,
                Mode = (int)ReportActionMode.VolumesProcessedCount // report_end, volumes processed count
            };
            yield return new ReportActionType
            {
                Number = VolumesWarningCount,
                Mode = (int)ReportActionMode.VolumesWarningCount // report_end, volumes warning
            };
            yield return new ReportActionType
            {
                Number = VolumesErrorCount,
                Mode = (int)ReportActionMode.VolumesErrorCount // report_end, volumes error
            };
            yield return new ReportActionType
            {
                Number = FoldersWarningCount,
                Mode = (int)ReportActionMode.FolderWarningCount // report_end, folders warning
            };
            yield return new ReportActionType
            {
                Number = FoldersErrorCount,
                Mode = (int)ReportActionMode.ForlderErrorCount // report_end, folders error
            };

            // The scan pair is repeated here, so an end report on its own is enough to restore
            // FilesScanned, FilesToTransfer and the byte totals.
            yield return new ReportActionType // report_end, source files, total
            {
                Number = FilesScanned,
                SizeCompressed = BytesCompressed,
                SizeUncompressed = BytesToTransfer,
                Mode = (int)ReportActionMode.FilesScanned  // report_action
            };
            yield return GetReportAction(FileState.Modified, FilesToTransfer, BytesCompressed, BytesToTransfer);

            // The list ends with the nonzero file counts for each state, and each of them reads
            // back through the base SetReportAction.
            foreach (var endReportCounter in GetEndReportCounters())
            {
                yield return endReportCounter;
            }
        }

        #region Overrides of ReportInfo

        /// <summary>
        /// Several modes write BytesCompressed, so when records are replayed the last of them sets
        /// it. In GetEndReportActions' output every such record carries the same BytesCompressed,
        /// so their order does not change the result.
        /// </summary>
        public override void SetReportAction(ReportActionType action)
        {
            switch (action.Mode)
            {
                case (int)ReportActionMode.FilesScanned:
                    FilesScanned = action.Number;
                    BytesToTransfer = action.SizeUncompressed;
                    BytesCompressed = action.SizeCompressed;
                    break;
                // Snapshot totals come only from an AllFileOk record, and neither report method
                // here emits one.
                case (int)ReportActionMode.AllFileOk:
                    SnapshotFilesCount = action.Number;
                    SnapshotFilesSize = action.SizeUncompressed;
                    break;
                case 13:
                    FilesToTransfer = (int)action.Number;
                    BytesCompressed = action.SizeCompressed;
                    BytesToTransfer = action.SizeUncompressed;
                    break;
                case (int)ReportActionMode.RestoreOk:
                    FilesTransferred = action.Number;
                    BytesCompressed = action.SizeCompressed;
                    BytesTransferred = action.SizeUncompressed;
                    break;
                // FilesFailed has no setter because it is recomputed from the error-state
                // counters, so its record is dropped.
                case (int)ReportActionMode.FilesFailed: // report_end, error
                    break;
                default:
                    // Every other mode goes to the base mapping, which either sets a file counter
                    // for a state or ignores the mode.
                    base.SetReportAction(action);
                    break;
            }
        }

        #endregion
    }
}
