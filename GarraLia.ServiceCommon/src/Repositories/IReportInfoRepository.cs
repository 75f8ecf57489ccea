/*
 * Report records per save set, on top of IBaseRepository. Create, Update and DeleteAllReports take
 * an IDbTransaction, so they can join a transaction from CreateDbTransaction.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System.Collections.Generic;
using System.Data;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IReportInfoRepository : IBaseRepository
    {
        IEnumerable<IReportInfo> GetReportInfos(long saveSetId);

        /// <summary>
        /// The cutoff date is given as a long, and a long comes back.
        /// </summary>
        long RemoveOldReports(long oldestReportDate);

        void Create(IReportInfo reportInfo, IDbTransaction transaction = null);

        void Update(IReportInfo reportInfo, IDbTransaction transaction = null);

        IEnumerable<IReportInfo> GetBackupsInfos(long saveSetId);

        IEnumerable<IReportInfo> GetRestorationsInfos(long saveSetId);
        void DeleteAllReports(IDbTransaction transaction);

        IReportInfo GetReportInfosByGuid(string uuid);
    }
}
