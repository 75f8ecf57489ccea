/*
 * SQL text for the SQLite Reports table, kept as constants for Dapper calls that bind the @-named
 * parameters from an object or anonymous values. Clearing old reports takes two steps: the select
 * gives the id that the delete then takes as its cut-off.
 */
namespace GarroTia.DataAccess
{
    using System;

    internal class DapperReportsRequests
    {
        #region GetAllReports

        public const String GetAllReports = @"SELECT * FROM Reports";

        #endregion

        #region GetReportsByType

        public const String GetReportsByType = @"SELECT * FROM Reports WHERE ReportOperationType = @ReportType";

        #endregion

        #region GetReportByUUid

        public const String GetReportByUUid = @"SELECT * FROM Reports WHERE UUID = @uuid";

        #endregion

        #region CreateReport

        /// <summary>
        /// The values are positional, so their order must match the table's column order. The
        /// leading null lets SQLite assign the row id, and the trailing select returns that new id.
        /// </summary>
        public const String CreateReport = @"INSERT INTO Reports VALUES (null, @Result, @BackupMethod, @UUID, @BeginTime, @EndTime,
        @ReportOperationType, @AppVersion, @FilesProcessedCount, @FilesWarningCount, @FilesErrorCount, 
        @FilesRemovedCount, @GroupsProcessedCount, @GroupsWarningCount, @GroupsErrorCount, @GroupsRemovedCount,
        @VolumesProcessedCount, @VolumesWarningCount, @VolumesErrorCount, @VolumesRemovedCount, 
        @BytesTransferred, @ScheduleUuid, @ScheduleCron, @ScheduleFrequency); 

        SELECT last_insert_rowid();";

        #endregion

        #region UpdateReport

        /// <summary>
        /// BackupMethod, UUID and the schedule columns are left as they are, so they keep their
        /// values from the insert.
        /// </summary>
        public const String UpdateReport = @"UPDATE Reports SET  Result=@Result, BeginTime=@BeginTime, EndTime=@EndTime, 
        ReportOperationType=@ReportOperationType, AppVersion=@AppVersion, 
        FilesProcessedCount=@FilesProcessedCount, FilesWarningCount=@FilesWarningCount, 
        FilesErrorCount=@FilesErrorCount, FilesRemovedCount=@FilesRemovedCount, 
        GroupsProcessedCount=@GroupsProcessedCount, GroupsWarningCount=@GroupsWarningCount, 
        GroupsErrorCount=@GroupsErrorCount, GroupsRemovedCount=@GroupsRemovedCount,
        VolumesProcessedCount=@VolumesProcessedCount, VolumesWarningCount=@VolumesWarningCount,
        VolumesErrorCount = @VolumesErrorCount, VolumesRemovedCount=@VolumesRemovedCount, 
        BytesTransferred=@BytesTransferred WHERE Id=@Id";

        #endregion

        #region ClearReports

        public const String SelectReportIdFromReportsWhereReportDate =
            @"SELECT Id FROM Reports WHERE BeginTime <= @oldestDate ORDER BY BeginTime DESC LIMIT 1";

        /// <summary>
        /// Removes only rows with a smaller id, so with 3 the rows 1 and 2 go and report 3 stays.
        /// </summary>
        public const String DeleteReportsWhereReportIdOldestid = @"DELETE FROM Reports WHERE Id < @oldestId";

        #endregion

        #region DeleteAllReports

        public const string DeleteAllReports = @"DELETE FROM reports; ";

        #endregion
    }
}
