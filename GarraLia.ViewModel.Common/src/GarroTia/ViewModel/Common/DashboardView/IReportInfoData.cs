/*
 * Read-only summary of a dashboard report: creation and end times, short status text, operation
 * type; only CreationDate is settable.
 */
using System;
using GarraLia.RemotingSharedLib.Business.Communication;

namespace GarroTia.ViewModel.Common.DashboardView
{
    public interface IReportInfoData
    {
        long CreationDate { get; set; }
        long EndTime { get; }
        DateTime CreationDateAsDate { get; }
        string StatusShort { get; }
        ReportOperationType InfoType { get; }
    }
}
