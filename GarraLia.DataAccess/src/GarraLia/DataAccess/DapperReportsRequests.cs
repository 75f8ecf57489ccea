/*
 * SQL text for the Reports table, kept as constants so callers can pass it with parameters bound
 * by the @-prefixed names. The two pruning statements work as a pair: the first yields an Id that
 * can feed the second's @oldestId.
 */
namespace GarraLia.DataAccess
{
    class DapperReportsRequests
{
#region Queries

	#region Select Queries

	public const string GetAllReports = @"SELECT * FROM Reports";
			
	public const string GetReportsByType = @"SELECT * FROM Reports WHERE ReportOperationType = @ReportType";
	
	public const string GetReportByUUid = @"SELECT * FROM Reports WHERE UUID = @uuid";
	#endregion

	#region Create Queries
	/// <summary>
	/// Values bind by column position, so their order must match the table's columns. The null goes
	/// to the first column, and last_insert_rowid() returns the new row's Id.
	/// </summary>
	public const string CreateReport = @"INSERT INTO Reports VALUES (null, @Result, @BackupMethod, @UUID, @BeginTime, @EndTime, @ReportOperationType, @AppVersion, @FilesProcessedCount, @FilesWarningCount, @FilesErrorCount, @FilesRemovedCount, @GroupsProcessedCount, @GroupsWarningCount, @GroupsErrorCount, @GroupsRemovedCount, @VolumesProcessedCount, @VolumesWarningCount, @VolumesErrorCount, @VolumesRemovedCount, @BytesTransferred, @ScheduleUuid, @ScheduleCron, @ScheduleFrequency, @FoldersWarningCount, @FoldersErrorCount); SELECT last_insert_rowid();";
	#endregion

	#region Update Queries
	/// <summary>
	/// UUID and schedule columns are not set here, so they keep their inserted values.
	/// </summary>
	public const string UpdateReport = @"UPDATE Reports SET  Result=@Result, BeginTime=@BeginTime, EndTime=@EndTime, ReportOperationType=@ReportOperationType, AppVersion=@AppVersion, FilesProcessedCount=@FilesProcessedCount, FilesWarningCount=@FilesWarningCount, FilesErrorCount=@FilesErrorCount, FilesRemovedCount=@FilesRemovedCount, GroupsProcessedCount=@GroupsProcessedCount, GroupsWarningCount=@GroupsWarningCount, GroupsErrorCount=@GroupsErrorCount, GroupsRemovedCount=@GroupsRemovedCount, VolumesProcessedCount=@VolumesProcessedCount, VolumesWarningCount=@VolumesWarningCount, VolumesErrorCount=@VolumesErrorCount, VolumesRemovedCount=@VolumesRemovedCount, BytesTransferred=@BytesTransferred, FoldersWarningCount=@FoldersWarningCount, FoldersErrorCount=@FoldersErrorCount WHERE Id=@Id";
	#endregion
	#region Delete Queries
	public const string SelectReportIdFromReportsWhereReportDate = @"SELECT Id FROM Reports WHERE BeginTime <= @oldestDate ORDER BY BeginTime DESC LIMIT 1";

public const string DeleteReportsWhereReportIdOldestid = @"DELETE FROM Reports WHERE Id < @oldestId";

public const string DeleteAllReports = @"DELETE FROM reports; ";

#endregion
#endregion
	}
}
