/*
 * Turns one flat report-detail row into a ReportDetail. The row arrives as longs and strings, and
 * the constructor builds the object once. GetObject then hands out that same instance on every
 * call, so changes made by one caller are seen by the others.
 */
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess
{
    public class DapperReportDetail
    {
        private readonly ReportDetail _reportDetail;

        public DapperReportDetail(long detail_id,
            long report_id,
            long item_id,
            string detail_path,
            long detail_time,
            long detail_size,
            long detail_state,
            string detail_memo,
            long deletion_raison)
        {
            // The state and deletion codes are cast straight to their enums without range checks.
            // FileName and DirectoryName are not stored in the row; they are split out of
            // detail_path here.
            _reportDetail = new ReportDetail
                                {
                                    Id = detail_id,
                                    ReportId = report_id,
                                    ItemId = item_id,
                                    Path = detail_path,
                                    Time = detail_time,
                                    Size = detail_size,
                                    State = (FileState)detail_state,
                                    Memo = detail_memo,
                                    DeletionReason = (FileDeletionReason)deletion_raison,
                                    FileName = SystemIOHelper.GetFileName(detail_path),
                                    DirectoryName = SystemIOHelper.GetDirectoryName(detail_path)
                                };
        }

        public ReportDetail GetObject()
        {
            return _reportDetail;
        }
    }
}
