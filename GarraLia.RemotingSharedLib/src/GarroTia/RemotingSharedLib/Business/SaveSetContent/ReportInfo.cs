using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ReportInfo : IReportInfo
    {
        /// <summary>
        /// The order of this list fixes the order in which GetWarningCounters emits warning
        /// actions. Each entry must map to a mode in GetReportActionMode, or enumeration throws.
        /// </summary>
        private readonly FileState[] _warningReportActions = new[]
                                                                 {
                                                                     FileState.InUse, FileState.BackupFailed,
                                                                     FileState.StockSizeTooSmall,
                                                                     FileState.AvailableFreeSpace,
                                                                     FileState.TooMuchOpenConnection,
                                                                     FileState.NetworkShareUnavailable,
                                                                     FileState.InvalidPathChars, FileState.AccessDenied,
                                                                     FileState.ServerError,
                                                                     FileState.DirectoryNotFound, FileState.InvalidFile
                                                                 };
        public ReportInfo()
        {
            // Stamps every new report with the running software's version, so a report built by
            // deserialization keeps whatever value it is given afterwards.
            AppVersion = String.Format("{0}.{1} {2}", SoftwareInfo.SoftwareVersion, SoftwareInfo.SoftwareRevision, SoftwareInfo.SoftwareEdition);
        }

        #region IReportInfo Members

        /// <summary>
        /// Identifier of report in server database
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Get absolute creation date of report. (In ticks)
        /// This date indicates the end of the report.
        /// </summary>
        public long CreationDate { get; set; }

        /// <summary>
        /// Get state of the report.
        /// ReportState properties call it on procedure
        /// </summary>
        public ReportResult Result { get; set; }

        /// <summary>
        /// Type of report (User, scheduled...)
        /// </summary>
        public ReportType Type { get; set; }

        /// <summary>
        /// Volume of backup snapshot
        /// </summary>
        public long SnapshotFilesSize { get; set; }

        /// <summary>
        /// Count of files present in last state of backup snapshot
        /// </summary>
        public long SnapshotFilesCount { get; set; }

        /// <summary>
        /// State of jobs operation.
        /// According to this property you can now if the last backup have been properly executed.
        /// </summary>
        public ReportState ReportState { get; set; }

        /// <summary>
        /// Method of backup associated with saveset.
        /// Return BackupMethod.None if report is not referring to a backup operation
        /// </summary>
        public BackupMethod BackupMethod { get; set; }

        /// <summary>
        /// Unique identifier of the report. BTree wide.
        /// </summary>
        public string UUID { get; set; }
        
        /// <summary>
        /// Begin of operation's report.
        /// </summary>
        public long BeginTime { get; set; }

        /// <summary>
        /// End of operation's report.
        /// </summary>
        public long EndTime { get; set; }

        /// <summary>
        /// Count of files scanned
        /// </summary>
        public long FilesScanned { get; set; }

        /// <summary>
        /// Count of files to really transfer.
        /// </summary>
        public long FilesToTransfer { get; set; }

        /// <summary>
        /// Count of files in failure during operation.
        /// All errors are taken into account.
        /// </summary>
        public long FilesFailed
        {
            get
            {
                // This is the sum of the error counters over every FileState value. BackupFailed
                // and RestoreFailed both read FilesUnknowError, so that counter is added only once.
                return Enum.GetValues(typeof (FileState)).Cast<FileState>().Where(
                    (FileState s) => FileStateHelper.IsError(s)
                        && !(s == FileState.RestoreFailed && FileStateHelper.IsError(FileState.BackupFailed))).Sum(
                        s => GetCounter(s));
            }
        }

        /// <summary>
        /// Count of files transferred during operation.
        /// </summary>
        public long FilesTransferred { get; set; }

        /// <summary>
        /// Count of bytes to transfer. (Size at source)
        /// </summary>
        public long BytesToTransfer { get; set; }

        /// <summary>
        /// Count of bytes really transferred
        /// </summary>
        public long BytesTransferred { get; set; }

        /// <summary>
        /// Count of bytes as if if no compression was applied
        /// </summary>
        public long BytesCompressed { get; set; }

        /// <summary>
        /// State of downloading operation
        /// </summary>
        public ReportElementState DownloadState { get; set; }

        /// <summary>
        /// State of uploading operation
        /// </summary>
        public ReportElementState UploadState { get; set; }

        /// <summary>
        /// Count of report details.
        /// </summary>
        public long ReportDetailsCount { get; set; }
        #endregion

        /// <summary>
        /// Count of files still locked during backup or restore operation
        /// </summary>
        public long FilesInUse { get; set; }

        /// <summary>
        /// Count of files not restored or backup due by a temporar server error.
        /// </summary>
        public long FilesServerError { get; set; }

        /// <summary>
        /// Count of files not restored or backup due to denied access.
        /// </summary>
        public long FilesAccessDenied { get; set; }

        /// <summary>
        /// Count of not backup files dut to a big amount of available memory space during operation
        /// </summary>
        public long FilesAvailableFreeSpace { get; set; }

        /// <summary>
        /// Count of files not restored or backup due to too many open connections.
        /// </summary>
        public long FilesTooMuchOpenConnection { get; set; }

        /// <summary>
        /// Count of files not restored or backup due to an unavailable network share.
        /// </summary>
        public long FilesNetworkShareUnavailable { get; set; }

        /// <summary>
        /// Count of files not restored or backup due to invalid path characters.
        /// </summary>
        public long FilesInvalidPathChars { get; set; }

        /// <summary>
        /// Count of files whose size is too big.
        /// </summary>
        public long FilesStockSize { get; set; }

        /// <summary>
        /// Count of files in error after try or catching block.
        /// </summary>
        public long FilesUnknowError { get; set; }

        /// <summary>
        /// Count of deleted items during the operation.
        /// </summary>
        public long FilesRemoved { get; set; }

        /// <summary>
        /// Count of files not found during operation.
        /// </summary>
        public long FilesNotFound { get; set; }

        /// <summary>
        /// Duration of job (== difference betwwen BeginTime and EndTime)
        /// </summary>
        public string Duration
        {
            get
            {
                // Begin and end are in ticks; for example 36,000,000,000 ticks gives 1 hour.
                TimeSpan span = new TimeSpan(EndTime - BeginTime);
                // A negative span, such as an unfinished job with EndTime 0, is shown as an empty
                // string.
                if (EndTime >= BeginTime)
                {
                    return span.Format("g");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Count of files with specific reason during operation.
        /// </summary>
        public long FilesDirectoryNotFound { get; set; }

        /// <summary>
        /// Count of files with specific reason during operation.
        /// </summary>
        public long FilesInvalidFile { get; set; }

        /// <summary>
        /// Count of files not transferred.
        /// </summary>
        public long FilesNotTransferred
        {
            get
            {
                // For example 10 to transfer, 7 transferred and 2 not found gives 1. The result is
                // floored at 0 because the counters may disagree.
                long calculatedValue = FilesToTransfer - FilesTransferred - FilesNotFound;
                if (calculatedValue < 0)
                {
                    return 0;
                }
                return calculatedValue;
            }
        }

        /// <summary>
        /// Typ of operation concerning report
        /// </summary>
        public ReportOperationType ReportOperationType { get; set; }

        /// <summary>
        /// User friendly name of saveset concerned by this report.
        /// </summary>
        public string SaveSetName { get; set; }

        /// <summary>
        /// Id of saveset concerned by this report.
        /// </summary>
        public long SaveSetId { get; set; }

        /// <summary>
        /// Gets the application software version number. (Used for report concerning.)
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Get/Set if the report contains details.
        /// </summary>
        public bool IsEmptyReport { get; set; }

        #region Overrides from object
        public override string ToString()
        {
            try
            {
                // CreationDate is in ticks; out-of-range values throw and fall back to the type
                // name.
                DateTime creationDate = new DateTime(CreationDate);
                string customFormat = creationDate.ToShortDateString() + " " + creationDate.ToShortTimeString();
                return customFormat;
            }
            catch (Exception)
            {
            }

            return base.ToString();
        }
        #endregion
        /// <summary>
        /// Serialisation/Deserialisation is made at database operation time (DataSource)
        /// </summary>
        public bool Succeeded
        {
            get 
            {
                return FileStateHelper.IsSucceeded(Result);
            }
        }

        public bool Warning
        {
            get
            {
                return FileStateHelper.IsWarning(Result);
            }
        }

        /// <summary>
        /// Serialisation/Deserialisation is made at database operation time (DataSource)
        /// </summary>
        [Obsolete]
        public bool Deleted
        {
            get
            {
                return Result == ReportResult.DeletionFailed || Result == ReportResult.DeletionSuccessful;
            }
        }

        /// <summary>
        /// Property to see if it was an error report.
        /// </summary>
        public bool Error
        {
            get
            {
                return FileStateHelper.IsError(Result);
            }
        }

        /// <summary>
        /// BackupFailed and RestoreFailed share one counter, so setting either overwrites the
        /// other. States with no counter are ignored.
        /// </summary>
        public void SetCounter(FileState state, long count)
        {
            switch (state)
            {
                case FileState.InUse:
                    FilesInUse = count;
                    break;
                case FileState.BackupFailed:
                case FileState.RestoreFailed:
                    FilesUnknowError = count;
                    break;
                case FileState.StockSizeTooSmall:
                    FilesStockSize = count;
                    break;
                case FileState.AvailableFreeSpace:
                    FilesAvailableFreeSpace = count;
                    break;
                case FileState.TooMuchOpenConnection:
                    FilesTooMuchOpenConnection = count;
                    break;
                case FileState.NetworkShareUnavailable:
                    FilesNetworkShareUnavailable = count;
                    break;
                case FileState.InvalidPathChars:
                    FilesInvalidPathChars = count;
                    break;
                case FileState.AccessDenied:
                    FilesAccessDenied = count;
                    break;
                case FileState.ServerError:
                    FilesServerError = count;
                    break;
                case FileState.DirectoryNotFound:
                    FilesDirectoryNotFound = count;
                    break;
                case FileState.InvalidFile:
                    FilesInvalidFile = count;
                    break;
                case FileState.PathTooLong:
                case FileState.FileNotFound:
                case FileState.InvalidFilter:
                case FileState.CommunicationLost:
                case FileState.ManualStop:
                    break;
            }
        }
        /// <summary>
        /// States without a dedicated counter read as 0, which keeps them out of FilesFailed.
        /// </summary>
        public long GetCounter(FileState state)
        {
            switch (state)
            {
                case FileState.InUse:
                    return FilesInUse;
                case FileState.BackupFailed:
                case FileState.RestoreFailed:
                    return FilesUnknowError;
                case FileState.StockSizeTooSmall:
                    return FilesStockSize;
                case FileState.AvailableFreeSpace:
                    return FilesAvailableFreeSpace;
                case FileState.TooMuchOpenConnection:
                    return FilesTooMuchOpenConnection;
                case FileState.NetworkShareUnavailable:
                    return FilesNetworkShareUnavailable;
                case FileState.InvalidPathChars:
                    return FilesInvalidPathChars;
                case FileState.AccessDenied:
                    return FilesAccessDenied;
                case FileState.ServerError:
                    return FilesServerError;
                case FileState.DirectoryNotFound:
                    return FilesDirectoryNotFound;
                case FileState.InvalidFile:
                    return FilesInvalidFile;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Only non-zero warning counters are emitted, in the order of _warningReportActions, with
        /// zero sizes.
        /// </summary>
        protected IEnumerable<ReportActionType> GetWarningCounters()
        {
            foreach (FileState c in _warningReportActions)
            {
                long count = GetCounter(c);
                if (count == 0)
                {
                    continue;
                }
                yield return new ReportActionType
                                 {
                                     Number = count,
                                     SizeCompressed = 0,
                                     SizeUncompressed = 0,
                                     Mode = GetReportActionMode(c)
                                 };
            }
        }

        /// <summary>
        /// Throws for states with no report action mode, such as PathTooLong or ManualStop.
        /// </summary>
        protected ReportActionType GetReportAction(FileState fileState, long count, long compressedSize = 0, long uncompressedSize = 0)
        {
            return new ReportActionType
                       {
                           Mode = GetReportActionMode(fileState),
                           Number = count,
                           SizeCompressed = compressedSize,
                           SizeUncompressed = uncompressedSize
                       };
        }

        /// <summary>
        /// Maps a server action code back onto a counter. Unknown codes are ignored. Code 16 is the
        /// same code GetReportActionMode returns for BackupFailed.
        /// </summary>
        public virtual void SetReportAction(ReportActionType action)
        {
            switch (action.Mode)
            {
                case ReportActionMode.InUse:
                    SetCounter(FileState.InUse, action.Number);
                    break;
                case 16:
                    SetCounter(FileState.BackupFailed, action.Number);
                    break;
                case ReportActionMode.RestoreFailed:
                    SetCounter(FileState.RestoreFailed, action.Number);
                    break;
                case ReportActionMode.StockSizeTooSmall:
                    SetCounter(FileState.StockSizeTooSmall, action.Number);
                    break;
                case ReportActionMode.AvailableFreeSpace:
                    SetCounter(FileState.AvailableFreeSpace, action.Number);
                    break;
                case ReportActionMode.AccessDenied:
                    SetCounter(FileState.AccessDenied, action.Number);
                    break;
                case ReportActionMode.ServerError:
                    SetCounter(FileState.ServerError, action.Number);
                    break;
                case ReportActionMode.TooMuchOpenConnection:
                    SetCounter(FileState.TooMuchOpenConnection, action.Number);
                    break;
                case ReportActionMode.NetworkShareUnavailable:
                    SetCounter(FileState.NetworkShareUnavailable, action.Number);
                    break;
                case ReportActionMode.InvalidPathChars:
                    SetCounter(FileState.InvalidPathChars, action.Number);
                    break;
                case ReportActionMode.DirectoryNotFound:
                    SetCounter(FileState.DirectoryNotFound, action.Number);
                    break;
                case ReportActionMode.InvalidFile:
                    SetCounter(FileState.InvalidFile, action.Number);
                    break;
            }
        }

        /// <summary>
        /// Gives the server code for a file state. Code 6 is the code for ToBackup and 16 the code
        /// for BackupFailed. States without a code throw.
        /// </summary>
        private int GetReportActionMode(FileState fileState)
        {
            switch (fileState)
            {
                case FileState.InUse:
                    return ReportActionMode.InUse;
                case FileState.ToBackup:
                    return 6;
                case FileState.BackupOk:
                    return ReportActionMode.BackupOk;
                case FileState.BackupFailed:
                    return 16;
                case FileState.ToRestore:
                    return ReportActionMode.ToRestore;
                case FileState.RestoreOk:
                    return ReportActionMode.RestoreOk;
                case FileState.RestoreFailed:
                    return ReportActionMode.RestoreFailed;
                case FileState.RemoveOk:
                    return ReportActionMode.RemoveOk;
                case FileState.StockSizeTooSmall:
                    return ReportActionMode.StockSizeTooSmall;
                case FileState.AvailableFreeSpace:
                    return ReportActionMode.AvailableFreeSpace;
                case FileState.FileNotFound:
                    return ReportActionMode.FileNotFound;
                case FileState.AccessDenied:
                    return ReportActionMode.AccessDenied;
                case FileState.ServerError:
                    return ReportActionMode.ServerError;
                case FileState.TooMuchOpenConnection:
                    return ReportActionMode.TooMuchOpenConnection;
                case FileState.NetworkShareUnavailable:
                    return ReportActionMode.NetworkShareUnavailable;
                case FileState.InvalidPathChars:
                    return ReportActionMode.InvalidPathChars;
                case FileState.DirectoryNotFound:
                    return ReportActionMode.DirectoryNotFound;
                case FileState.InvalidFile:
                    return ReportActionMode.InvalidFile;
                case FileState.PathTooLong:
                case FileState.InvalidFilter:
                case FileState.CommunicationLost:
                case FileState.ManualStop:
                    throw new ArgumentOutOfRangeException("fileState");
                default:
                    throw new ArgumentOutOfRangeException("fileState");
            }
        }

        /// <summary>
        /// The base report has no scan or end actions; subclasses override these.
        /// </summary>
        public virtual IEnumerable<ReportActionType> GetScanReportActions()
        {
            return Enumerable.Empty<ReportActionType>();
        }

        public virtual IEnumerable<ReportActionType> GetEndReportActions()
        {
            return Enumerable.Empty<ReportActionType>();
        }
    }
}
