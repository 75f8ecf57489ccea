/*
 * Contract for storing and reading the detail rows of one report. Reads are filtered, sorted and
 * paged, with a matching count and the distinct states. Writes take the caller's transaction.
 */
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System;
using System.ComponentModel;
using System.Data;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IReportDetailRepository : IBaseRepository, IDisposable
    {
        /// <summary>
        /// start and count select one page of the filtered, sorted rows; pass the same filters to
        /// GetReportDetailCount to get the total.
        /// </summary>
        IList<ReportDetail> GetReportDetails(long reportId, FileFilter[] filters, string sortProperty,
                                             ListSortDirection sortDirection, int start,
                                             int count);

        int GetReportDetailCount(long reportId, FileFilter[] filters);

        IList<FileState> GetDistinctStates(long reportId);

        void CreateReportDetail(ReportDetail report, IDbTransaction transaction);

		IEnumerable<ReportDetail> GetReportDetails( long reportId, int start, int count);

    	long CreateReportDetails(IEnumerable<ReportDetail> reportDetails, IDbTransaction transaction);
    }
}
