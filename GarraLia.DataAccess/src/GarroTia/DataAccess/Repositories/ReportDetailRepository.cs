/*
 * Reads and writes rows of the reportdetails table through Dapper, on the connection supplied by
 * the base repository. The filtered list and count methods load every row for a report, map each
 * row to a ReportDetail and apply the file filter in memory, so they agree on the same set. The
 * unfiltered overload pages in SQL instead. Inserts run on the caller's transaction and skip
 * SpecialReport details.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Dapper;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.DataAccess.Repositories
{
    internal class ReportDetailRepository : BaseRepository, IReportDetailRepository
    {
        #region Private Definitions

        /// <summary>
        /// Holds the in-memory filter shared by the filtered list and count queries.
        /// </summary>
        private FileFilterReportDetail _fileFilter;

        #endregion

        public ReportDetailRepository(SqliteBaseRepository sqliteBaseRepository) : base(sqliteBaseRepository)
        {
            _fileFilter = new FileFilterReportDetail();
        }
        public IList<ReportDetail> GetReportDetails(long reportId, FileFilter[] filters, string sortProperty,
            ListSortDirection sortDirection, int start, int count)
        {
            var sqlArgument = "SELECT detail_id,report_id,item_id,detail_path,detail_time,detail_size,detail_state, detail_memo,deletion_raison FROM reportdetails WHERE report_id = @ReportId ";
            if (!string.IsNullOrEmpty(sortProperty))
            {
                // The ORDER BY column is looked up from sortProperty in the dictionary rather than
                // inserted as given; without a sort property, row order is whatever the database
                // returns.
                sqlArgument += string.Format(" ORDER BY {0} {1}",
                    DapperReportsRequests.ReportDetailDictionary[sortProperty],
                    sortDirection == ListSortDirection.Ascending ? "ASC" : "DESC");
            }

            // With buffered set to false, rows are streamed and only read when the filter and
            // paging below enumerate them.
            IEnumerable<ReportDetail> tempResult =
                GetDbConnection().Query<DapperReportDetail>(sqlArgument, new { ReportId = reportId }, buffered: false)
                    .Select(w => w.GetObject());
            tempResult = _fileFilter.ApplyFilter(filters, tempResult);
            // Paging runs after filtering, so start 20 and count 10 return the 21st to 30th
            // matching details.
            return tempResult.Skip(start).Take(count).ToList();
        }
        public IEnumerable<ReportDetail> GetReportDetails(long reportId, int start, int count)
        {
            // LIMIT and OFFSET page in SQL; the unbuffered result is read only when the caller
            // enumerates it.
            return GetDbConnection().Query<DapperReportDetail>(
                    "SELECT detail_id,report_id,item_id,detail_path,detail_time,detail_size,detail_state, detail_memo,deletion_raison  FROM reportdetails WHERE report_id = @ReportId LIMIT @Count OFFSET @Start",
                    new { ReportId = reportId, Count = count, Start = start }, buffered: false).Select(w => w.GetObject());
        }
        public int GetReportDetailCount(long reportId, FileFilter[] filters)
        {
            IEnumerable<ReportDetail> tempResult =
                GetDbConnection().Query<DapperReportDetail>(
                    "SELECT detail_id,report_id,item_id,detail_path,detail_time,detail_size,detail_state, detail_memo,deletion_raison FROM reportdetails WHERE report_id = @ReportId ",
                        new { ReportId = reportId }, buffered: false)
                    .Select(w => w.GetObject());
            // Uses the same query and filter as the paged list, so the count matches its total.
            return _fileFilter.ApplyFilter(filters, tempResult).Count();
        }
        public IList<FileState> GetDistinctStates(long reportId)
        {
            return GetDbConnection().Query<FileState>(
                "SELECT DISTINCT detail_state FROM reportdetails WHERE report_id = @reportId", new { reportId }, buffered: true)
                    .ToList();
        }
        public void CreateReportDetail(ReportDetail report, IDbTransaction transaction)
        {
            // SpecialReport details are not stored; the call returns without writing.
            if (report.State == FileState.SpecialReport)
                return;
            // Parameters bind by name to the detail's properties; file_retention is always written
            // as 0.
            GetDbConnection().Execute(
                "INSERT INTO reportdetails (detail_id,report_id,item_id,detail_path,detail_time,detail_size,detail_state,detail_memo,deletion_raison,file_retention) VALUES (null,@ReportId,@ItemId,@Path,@Time,@Size,@State,@Memo,@DeletionReason,0);",
                report, transaction);
        }
        public long CreateReportDetails(IEnumerable<ReportDetail> reportDetails, IDbTransaction transaction)
        {
            long count = 0;
            foreach (var detail in reportDetails)
            {
                CreateReportDetail(detail, transaction);
                // Increments for every detail, including SpecialReport ones that
                // CreateReportDetail skipped.
                count++;
            }

            return count;
        }
    }
}
