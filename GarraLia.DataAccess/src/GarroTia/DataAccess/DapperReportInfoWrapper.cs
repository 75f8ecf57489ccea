/*
 * Adapts one flat report row into an IReportInfo. Every column comes in as a long or string, and
 * the constructor converts each to its typed property. The object is built once, and GetObject
 * returns that single instance afterwards.
 */
using System;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess
{
    public class DapperReportInfoWrapper
    {
        private readonly IReportInfo _reportInfo;

        /// <summary>
        /// Parameters are bound by position. Inserting, removing or reordering one shifts every
        /// later value into the wrong property, so the order must follow the row layout. The last
        /// four parameters are assigned in a different order than they are declared; the object
        /// initializer matches them by name, so that is harmless.
        /// </summary>
        public DapperReportInfoWrapper(long Id, //0
            long ReportOperationType, //1
            long CreationDate, //2
            long Result, //3
            long ReportState, //4
            string UUID, //5
            long BeginTime, //6
            long EndTime, //7
            long FilesScanned, //8
            long FilesToTransfer, //9
            long FilesTransferred, //10
            long BytesTransferred, //11
            long BytesCompressed, //12
            long BytesToTransfer, //13
            long FilesServerError, //14
            long FilesAccessDenied, //15
            long FilesAvailableFreeSpace, //16
            long FilesTooMuchOpenConnection, //17
            long FilesNetworkShareUnavailable, //18
            long FilesInvalidPathChars, //19
            long FilesStockSize, //20
            long FilesUnknowError, //21
            long FilesInUse, //22
            string AppVersion, //23
            long DownloadState, //24
            long UploadState, //25
            long ReportDetailsCount, //26
            long IsEmptyReport, //27
            long BackupMethod, //28
            long FilesRemoved,
            long FilesNotFound,
            long FilesInvalidFile,
            long FilesDirectoryNotFound)
        {
            // Integer codes become enums by plain casts, which do not validate. A code with no
            // named member still yields an enum value holding that number, rather than an error.
            _reportInfo = new ReportInfo
                              {
                                  Id = Id,
                                  ReportOperationType = (ReportOperationType)ReportOperationType,
                                  CreationDate = CreationDate,
                                  Result = (ReportResult)Result,
                                  ReportState = (ReportState)ReportState,
                                  UUID = UUID,
                                  BeginTime = BeginTime,
                                  EndTime = EndTime,
                                  FilesScanned = FilesScanned,
                                  FilesToTransfer = (Int32)FilesToTransfer,
                                  FilesTransferred = FilesTransferred,
                                  BytesTransferred = BytesTransferred,
                                  BytesCompressed = BytesCompressed,
                                  BytesToTransfer = BytesToTransfer,
                                  FilesServerError = FilesServerError,
                                  FilesAccessDenied = FilesAccessDenied,
                                  FilesAvailableFreeSpace = FilesAvailableFreeSpace,
                                  FilesTooMuchOpenConnection = FilesTooMuchOpenConnection,
                                  FilesNetworkShareUnavailable = FilesNetworkShareUnavailable,
                                  FilesInvalidPathChars = FilesInvalidPathChars,
                                  FilesStockSize = FilesStockSize,
                                  FilesUnknowError = FilesUnknowError,
                                  FilesInUse = FilesInUse,
                                  AppVersion = AppVersion,
                                  DownloadState = (ReportElementState)DownloadState,
                                  UploadState = (ReportElementState)UploadState,
                                  ReportDetailsCount = ReportDetailsCount,
                                  IsEmptyReport = IsEmptyReport != 0L,
                                  BackupMethod = (BackupMethod)BackupMethod,
                                  FilesRemoved = FilesRemoved,
                                  FilesNotFound = FilesNotFound,
                                  FilesDirectoryNotFound = FilesDirectoryNotFound,
                                  FilesInvalidFile = FilesInvalidFile
                              };
        }

        /// <summary>
        /// Returns the instance built in the constructor, not a copy.
        /// </summary>
        public IReportInfo GetObject()
        {
            return _reportInfo;
        }
    }
}
