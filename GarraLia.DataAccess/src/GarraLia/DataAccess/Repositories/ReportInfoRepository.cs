/*
 * Reads, writes and prunes report rows in the SQLite Reports table through Dapper on the
 * connection the base repository supplies. Read methods map rows to ReportItem, stamp each with
 * the caller's save set id and compute the time of day of the next run from the stored cron text.
 * Create and Update run inside a transaction the caller passes in, while RemoveOldReports opens
 * and commits its own. Reads are lazy iterators, so the query runs only when the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;
using Quartz;

namespace GarraLia.DataAccess.Repositories
{
    internal class ReportInfoRepository : BaseRepository, IReportInfoRepository
    {
        public ReportInfoRepository(SqliteBaseRepository sqliteRepository) : base(sqliteRepository)
        {
        }

        /// <summary>
        /// The save set id is not filtered on; every row is returned and simply tagged with the
        /// given id.
        /// </summary>
        public IEnumerable<IReportInfo> GetReportInfos(long saveSetId)
        {
            const string commandText = @"SELECT * FROM Reports";
            var reportItems = GetDbConnection().Query<ReportItem>(commandText);
            foreach (var reportItem in reportItems)
            {
                reportItem.SaveSetId = saveSetId;
                reportItem.ScheduleTime = GetExecutionTime(reportItem.ScheduleCron);
                yield return reportItem;
            }
        }

        public long RemoveOldReports(long oldestReportDate)
        {
            var connection = GetDbConnection();
            var parameter = new { oldestDate = oldestReportDate };
            // Finds the most recent report that began at or before the cutoff; with no such row
            // SingleOrDefault gives 0.
            const string selectCommand = @"SELECT Id FROM Reports WHERE BeginTime <= @oldestDate ORDER BY BeginTime DESC LIMIT 1";
            long maxIdToDelete = connection.Query<long>(selectCommand, parameter).SingleOrDefault();

            using (IDbTransaction transaction = connection.BeginTransaction())
            {
                // The strict less-than keeps the report found above and deletes only older ids;
                // with 0 from the select, only ids below zero match.
                const string deleteCommand = @"DELETE FROM Reports WHERE Id < @oldestId";
                connection.Execute(deleteCommand, new { oldestId = maxIdToDelete }, transaction);
                transaction.Commit();
            }

            // Returns the boundary id, which is 0 when no report met the cutoff.
            return maxIdToDelete;
        }

        public void Create(IReportInfo reportInfo, IDbTransaction transaction)
        {
            // Passing null for the first column lets SQLite assign the row id, which
            // last_insert_rowid then returns in the same command.
            const string commandText = @"INSERT INTO Reports VALUES (null, @Result, @BackupMethod, @UUID, @BeginTime, @EndTime, @ReportOperationType, @AppVersion, @FilesProcessedCount,
@FilesWarningCount, @FilesErrorCount, @FilesRemovedCount, @GroupsProcessedCount, @GroupsWarningCount, @GroupsErrorCount, @GroupsRemovedCount, @VolumesProcessedCount, @VolumesWarningCount,
@VolumesErrorCount, @VolumesRemovedCount, @BytesTransferred, @ScheduleUuid, @ScheduleCron, @ScheduleFrequency, @FoldersWarningCount, @FoldersErrorCount);
SELECT last_insert_rowid();";

            // The new id is written back onto the caller's object so later Update calls can match
            // it by Id.
            reportInfo.Id = GetDbConnection().Query<long>(commandText, reportInfo, transaction).Single();
        }

        public void Update(IReportInfo reportInfo, IDbTransaction transaction)
        {
            // UUID, BackupMethod and the schedule columns are not in the SET list, so they keep
            // the values given at Create.
            const string commandText = @"UPDATE Reports SET  Result=@Result, BeginTime=@BeginTime, EndTime=@EndTime, ReportOperationType=@ReportOperationType, AppVersion=@AppVersion,
FilesProcessedCount=@FilesProcessedCount, FilesWarningCount=@FilesWarningCount, FilesErrorCount=@FilesErrorCount, FilesRemovedCount=@FilesRemovedCount, GroupsProcessedCount=@GroupsProcessedCount, 
GroupsWarningCount=@GroupsWarningCount, GroupsErrorCount=@GroupsErrorCount, GroupsRemovedCount=@GroupsRemovedCount, VolumesProcessedCount=@VolumesProcessedCount, VolumesWarningCount=@VolumesWarningCount,
VolumesErrorCount=@VolumesErrorCount, VolumesRemovedCount=@VolumesRemovedCount, BytesTransferred=@BytesTransferred, FoldersWarningCount=@FoldersWarningCount, FoldersErrorCount=@FoldersErrorCount WHERE Id=@Id";

            GetDbConnection().ExecuteScalar(commandText, reportInfo, transaction);
        }

        public IEnumerable<IReportInfo> GetBackupsInfos(long saveSetId)
        {
            return GetReports(saveSetId, ReportOperationType.Backup);
        }

        public IEnumerable<IReportInfo> GetRestorationsInfos(long saveSetId)
        {
            return GetReports(saveSetId, ReportOperationType.Restoration);
        }

        public IReportInfo GetReportInfosByGuid(string uuid)
        {
            const string commandText = @"SELECT * FROM Reports WHERE UUID = @uuid";
            // Returns null when no row matches; unlike the list reads it leaves SaveSetId and
            // ScheduleTime unset.
            return GetDbConnection().Query<ReportItem>(commandText, new { uuid }).FirstOrDefault();
        }

        public void DeleteAllReports(IDbTransaction transaction)
        {
            string commandText = @"DELETE FROM reports; ";


            GetDbConnection().Execute(commandText, (object) null, transaction);
        }

        private IEnumerable<IReportInfo> GetReports(long saveSetId, ReportOperationType reportType)
        {
            const string commandText = @"SELECT * FROM Reports WHERE ReportOperationType = @ReportType";
            var reportItems = GetDbConnection().Query<ReportItem>(commandText, new { reportType });
            foreach (var reportItem in reportItems)
            {
                reportItem.SaveSetId = saveSetId;
                reportItem.ScheduleTime = GetExecutionTime(reportItem.ScheduleCron);
                yield return reportItem;
            }
        }

        /// <summary>
        /// Returns the local time of day of the next firing after now, for example 02:30:00 for a
        /// cron that fires daily at 02:30, or null for empty cron text or when no later firing
        /// exists.
        /// </summary>
        private TimeSpan? GetExecutionTime(string cron)
        {
            if (!String.IsNullOrEmpty(cron))
            {
                var parsedCron = new CronExpression(cron);
                var execTimeUtc = parsedCron.GetTimeAfter(DateTime.Now);

                var execTime = execTimeUtc?.UtcDateTime.ToLocalTime();
                if (execTime != null)
                {
                    return ((DateTime) execTime).TimeOfDay;
                }
            }

            return null;
        }
    }
}
