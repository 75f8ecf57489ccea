/*
 * Holds the counters of one backup report and converts them to and from ReportActionType records,
 * each carrying a Mode, a Number and two sizes. GetEndReportActions builds the record list from
 * the properties. SetReportAction writes one record back into the matching properties and hands
 * any mode it doesn't list to the base class. It stores ScanOk, BackupOk, RemoveOk and AllFileOk
 * as a count plus a size, and ScanFileNew, ScanFileMod and FileNotFound as a count alone. The
 * processed-count overrides treat items in the Backuped state as processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.Reports
{
    [Serializable]
    public class BackupsInfo : ReportInfo
    {
        /// <summary>
        /// Count of files to backup. (type modify)
        /// </summary>
        public long FilesModified { get; set; }

        /// <summary>
        /// Count of file to backup (type new)
        /// </summary>
        public long FilesNew { get; set; }

        /// <summary>
        /// Total bytes scanned during operation
        /// </summary>
        public long BytesScanned { get; set; }

        /// <summary>
        /// Count of files totally removed/cleaned.
        /// </summary>
        [Obsolete]
        public long FilesInRetention { get; set; }

        /// <summary>
        /// Size totally removed during operation
        /// </summary>
        [Obsolete]
        public long TotalBytesInRetention { get; set; }

        /// <summary>
        /// Size totally removed during operation
        /// </summary>
        public long TotalBytesRemoved { get; set; }

        /// <summary>
        /// Size totally removed during operation
        /// </summary>
        [Obsolete]
        public long TotalBytesToRemove { get; set; }

        /// <summary>
        /// Count of files not backup since a previous task/session
        /// </summary>
        public long FilesNotModified { get; set; }

        /// <summary>
        /// In a backup, items counted as Backuped are taken as processed.
        /// </summary>
        public override long FilesProcessedCount => Count(s => s == FileState.Backuped, FileCounters);

        /// <summary>
        /// Applies the same Backuped test as FilesProcessedCount to GroupCounters, and the next
        /// line applies it to VolumeCounters.
        /// </summary>
        public override long GroupsProcessedCount => Count(s => s == FileState.Backuped, GroupCounters);

        public override long VolumesProcessedCount => Count(s => s == FileState.Backuped, VolumeCounters);

        /// <summary>
        /// This is an iterator, so nothing in it runs until the caller enumerates, and the record
        /// values are read from the properties at that moment, not when the method is called.
        /// </summary>
        public override IEnumerable<ReportActionType> GetEndReportActions()
        {
            // The ToBackup record's Number is derived as FilesNew plus FilesModified: 3 new and 2
            // modified files give 5.
            ReportActionType[] mainReportActions = new[]
                                       {
                                           new ReportActionType()
                                               {
                                                   // ScanOk pairs the scanned file count with
                                                   // BytesScanned in SizeUncompressed, the field that
                                                   // SetReportAction reads it back from.
                                                   Number = FilesScanned,
                                                   SizeUncompressed = BytesScanned,
                                                   Mode = (int)ReportActionMode.ScanOk
                                               },
                                           new ReportActionType()
                                               {
                                                   Number = FilesNew,
                                                   Mode = (int)ReportActionMode.ScanFileNew
                                                   
                                               },
                                           new ReportActionType()
                                               {
                                                   Number = FilesModified,
                                                   Mode = (int)ReportActionMode.ScanFileMod
                                               },
                                           GetReportAction(FileState.ToBackup, FilesNew+FilesModified),
                                           GetReportAction(FileState.BackupOk, FilesTransferred, BytesCompressed, BytesTransferred),
                                           new ReportActionType()
                                               {
                                                   Number = FilesFailed,
                                                   Mode = (int)ReportActionMode.FilesFailed,
                                               },
                                           GetReportAction(FileState.RemoveOk, FilesRemoved, 0, TotalBytesRemoved),
                                           new ReportActionType()
                                               {
                                                   Number = SnapshotFilesCount,
                                                   SizeCompressed = 0,
                                                   SizeUncompressed = SnapshotFilesSize,
                                                   Mode = (int)ReportActionMode.AllFileOk
                                               },
                                           GetReportAction(FileState.FileNotFound, FilesNotFound),
                                       };

            // Union yields the warning counters first and then the main records, skipping any
            // record that ReportActionType's equality finds already yielded.
            foreach(ReportActionType warningCounter in GetWarningCounters().Union(mainReportActions))
            {
                yield return warningCounter;
            }
        }

        /// <summary>
        /// Reverses GetEndReportActions for the backup-specific modes: each case copies Number and,
        /// where used, the sizes back into the property they came from.
        /// </summary>
        public override void SetReportAction(ReportActionType action)
        {
            switch (action.Mode)
            {
                case (int)ReportActionMode.ScanOk:
                    FilesScanned = action.Number;
                    BytesScanned = action.SizeUncompressed;
                    break;
                case (int)ReportActionMode.ScanFileNew:
                    FilesNew = action.Number;
                    break;
                case (int)ReportActionMode.ScanFileMod:
                    FilesModified = action.Number;
                    break;
                // SizeCompressed goes to BytesCompressed and SizeUncompressed goes to
                // BytesTransferred, matching the argument order that GetEndReportActions passes to
                // GetReportAction for this record.
                case (int)ReportActionMode.BackupOk:
                    FilesTransferred = action.Number;
                    BytesCompressed = action.SizeCompressed;
                    BytesTransferred = action.SizeUncompressed;
                    break;
                case (int)ReportActionMode.RemoveOk:
                    FilesRemoved = action.Number;
                    TotalBytesRemoved = action.SizeUncompressed;
                    break;
                case (int)ReportActionMode.AllFileOk:
                    SnapshotFilesCount = action.Number;
                    SnapshotFilesSize = action.SizeUncompressed;
                    break;
                case (int)ReportActionMode.FileNotFound:
                    FilesNotFound = action.Number;
                    break;
                #region Obsolete code
                // Mode 28 still fills the obsolete FilesInRetention and TotalBytesInRetention from
                // Number and SizeUncompressed.
                case 28:
                    FilesInRetention = action.Number;
                    TotalBytesInRetention = action.SizeUncompressed;
                    break;
                #endregion
                // Modes 4, 6 and 8 are accepted and dropped here: they change nothing and, unlike
                // unlisted modes, never reach the base class.
                case 4:
                case 6:
                case 8:
                    break;
                // Any mode not listed above goes to the base class's SetReportAction.
                default:
                    base.SetReportAction(action);
                    break;
            }
        }
    }

}
