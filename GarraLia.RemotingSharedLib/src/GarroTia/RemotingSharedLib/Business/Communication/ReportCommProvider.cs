/*
 * Declares the reporting contract shared by backup and restore providers: an initial report with
 * method, type and start time, then a final report built from IReportInfo. ReportState lists
 * report statuses with fixed numeric values, None being zero.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public interface IReportCommProvider
    {
        void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime);
        void SendFinalReport(IReportInfo reportInfo);
    }

    public enum ReportState
    {
        None = 0,
        ScanFinished = 1,
        Finished = 2,
        Deleted = 3

    }
}
