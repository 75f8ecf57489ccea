/*
 * Restore-side transfer on top of ICommProvider. It fetches blocks by hash and returns their bytes
 * directly instead of writing to a stream, sends the restoration report with its report stream,
 * and ends an offline restore by demand id.
 */
using System.Collections.Generic;
using System.IO;
using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon.Reports;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface IRestoreCommProvider : ICommProvider
    {
        IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler);

        void SendRestorationReport(RestorationsInfo reportsInfo, Stream compReportStream, ProgressHandler OnSendFile);

        void EndOfflineRestore(long demandId);
    }
}
