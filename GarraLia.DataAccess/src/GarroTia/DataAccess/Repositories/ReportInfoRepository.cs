/*
 * Reads and writes backup and restore report rows in the Reports table through Dapper, using the
 * base repository's connection. Readers map rows to ReportItem, stamp each with the caller's
 * save-set id, and derive the next scheduled time of day from the row's cron text with Quartz.
 * Create and Update run in the caller's transaction, while RemoveOldReports commits its own. The
 * list readers are lazy iterators, so their query runs only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Dapper;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.Utils.Extensions;
using Quartz;

namespace GarroTia.DataAccess.Repositories
{
    class ReportInfoRepository : BaseRepository, IReportInfoRepository
    {
        public ReportInfoRepository(SqliteBaseRepository sqliteBaseRepository)
            : base(sqliteBaseRepository)
        {
        }

        /// <summary>
        /// Returns every report of any type; saveSetId does not filter the query but is copied onto
        /// each item.
        /// </summary>
        public IEnumerable<IReportInfo> GetReportInfos(long saveSetId)
        {
            var reportInfoModelList = GetDbConnection().Query<ReportItem>("SELECT * FROM Reports");
            foreach (var report in reportInfoModelList)
            {
                report.SaveSetId = saveSetId;
                report.ScheduleTime = GetExecutionTime(report.ScheduleCron);
                yield return report;
            }
        }

        /// <summary>
        /// Keeps the newest report that began at or before the cutoff and every row with an equal
        /// or higher id, deletes the others, and returns that report's id.
        /// </summary>
        public long RemoveOldReports(long oldestReportDate)
        {
            var connection = GetDbConnection();
            // SingleOrDefault yields 0 when no report began by the cutoff, so the delete then
            // matches only ids below zero.
            var oldestReportId = connection.Query<long>(
                "SELECT Id FROM Reports WHERE BeginTime <= @oldestDate ORDER BY BeginTime DESC LIMIT 1",
                new { oldestDate = oldestReportDate }).SingleOrDefault();
            using (var transaction = connection.BeginTransaction())
            {
                connection.Execute("DELETE FROM Reports WHERE Id < @oldestId", new { oldestId = oldestReportId },
                    transaction);
                transaction.Commit();
            }
            return oldestReportId;
        }

        public void Create(IReportInfo reportInfo, IDbTransaction transaction)
        {
            // The VALUES list names no columns, so its order must match the table's columns; null
            // lets SQLite assign the row id, which last_insert_rowid returns and which is written
            // back to reportInfo.Id.
            reportInfo.Id = GetDbConnection().Query<long>(@"INSERT INTO Reports 
                VALUES (null, @Result, @BackupMethod, @UUID, @BeginTime, @EndTime, @ReportOperationType, @AppVersion, @FilesProcessedCount, @FilesWarningCount, @FilesErrorCount, @FilesRemovedCount, @GroupsProcessedCount, @GroupsWarningCount, @GroupsErrorCount, @GroupsRemovedCount, @VolumesProcessedCount, @VolumesWarningCount, @VolumesErrorCount, @VolumesRemovedCount, @BytesTransferred, @ScheduleUuid, @ScheduleCron, @ScheduleFrequency);
                SELECT last_insert_rowid();", reportInfo, transaction).Single();
        }

        public void Update(IReportInfo reportInfo, IDbTransaction transaction)
        {
            // UUID, BackupMethod and the three schedule columns are left unchanged, and the scalar
            // result is discarded.
            GetDbConnection().ExecuteScalar(@"UPDATE Reports SET 
                Result=@Result, BeginTime=@BeginTime, EndTime=@EndTime, ReportOperationType=@ReportOperationType, AppVersion=@AppVersion,
                FilesProcessedCount=@FilesProcessedCount, FilesWarningCount=@FilesWarningCount, FilesErrorCount=@FilesErrorCount, FilesRemovedCount=@FilesRemovedCount,
                GroupsProcessedCount=@GroupsProcessedCount, GroupsWarningCount=@GroupsWarningCount, GroupsErrorCount=@GroupsErrorCount, GroupsRemovedCount=@GroupsRemovedCount,
                VolumesProcessedCount=@VolumesProcessedCount, VolumesWarningCount=@VolumesWarningCount, VolumesErrorCount=@VolumesErrorCount, VolumesRemovedCount=@VolumesRemovedCount,
                BytesTransferred=@BytesTransferred  
                WHERE Id=@Id", reportInfo, transaction);
        }

        public IEnumerable<IReportInfo> GetBackupsInfos(long saveSetId)
        {
            return GetReports(saveSetId, ReportOperationType.Backup);
        }

        public IEnumerable<IReportInfo> GetRestorationsInfos(long saveSetId)
        {
            return GetReports(saveSetId, ReportOperationType.Restore);
        }

        public IReportInfo GetReportInfosByGuid(string uuid)
        {
            // Single throws when no row or more than one row has this UUID.
            return GetDbConnection().Query<ReportItem>("SELECT * FROM Reports WHERE UUID = @uuid", new { uuid }).Single();
        }

        public void DeleteAllReports(IDbTransaction transaction)
        {
            GetDbConnection().Execute("DELETE FROM reports; ", null, transaction);
        }

        /// <summary>
        /// Same as GetReportInfos but filtered to one operation type, Backup or Restore as passed
        /// by the two public wrappers.
        /// </summary>
        private IEnumerable<IReportInfo> GetReports(long saveSetId, ReportOperationType reportType)
        {
            var reportInfoModelList = GetDbConnection().Query<ReportItem>(
                "SELECT * FROM Reports WHERE ReportOperationType = @ReportType", new { ReportType = reportType });

            foreach (var report in reportInfoModelList)
            {
                report.SaveSetId = saveSetId;
                report.ScheduleTime = GetExecutionTime(report.ScheduleCron);
                yield return report;
            }
        }

        /// <summary>
        /// Returns the time of day of the cron's next fire after now, in local time; a null or
        /// empty cron, or an expression with no further fire time, gives null.
        /// </summary>
        private TimeSpan? GetExecutionTime(string cron)
        {
            if (!string.IsNullOrEmpty(cron))
            {
                var cronExpression = new CronExpression(cron);
                // Example: if the next fire is tomorrow at 02:30 local time, the result is
                // 02:30:00 and the date is dropped.
                var nextSchedule = cronExpression.GetTimeAfter(new DateTimeOffset(DateTime.Now))?.UtcDateTime.ToLocalTime();
                return nextSchedule?.TimeOfDay;
            }
            return null;
        }
    }
}
