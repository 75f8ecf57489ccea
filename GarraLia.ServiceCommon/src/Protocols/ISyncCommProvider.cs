/*
 * Synchronisation provider on top of ICommProvider. Its transfers mirror the Sync* calls of
 * IHttpProtocolProvider, but none of them takes a save set id or sync uid.
 * CreateSynchronisationProvider receives the save set instead. Transfers take their own
 * IProcessControl and ProgressHandler, while Initialise supplies a process control and progress
 * helper for the provider as a whole.
 */
using System.IO;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.Services;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface ISyncCommProvider : ICommProvider
    {
        /// <summary>
        /// Returns a synchroniser that works on the databases under the given folder path.
        /// </summary>
        IDisconnectedSynchroniser GetDisconnectedSynchroniser(string databaseFolderPath);

        void SyncRestorationReport(StreamReader beginReport, StreamReader endReport, Stream dbReport, ProgressHandler progressHandler);

        void SyncLog(Stream stream, string logTime,ProgressHandler onSendFile);

        void SyncBlocks(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler);

        void SyncSequences(Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler);

        SnapshotCreationInfo SyncSnapshot(System.Guid taskId, StreamReader scheduleDto, StreamReader beginReport, StreamReader endReport, Stream dbSnapshot, Stream dbReport, ProgressHandler progressHandler);

        void SyncErrorReport(System.Guid taskId, StreamReader beginReport, StreamReader errorReport, Stream reportDetail);

        /// <summary>
        /// SyncBegin takes a ReportMethod and SyncEnd takes a ReportResult, unlike the StreamReader
        /// DTOs that the IHttpProtocolProvider versions take.
        /// </summary>
        void SyncBegin(ReportMethod reportMethod);

        void SyncEnd(ReportResult synchroResult);

        string GetLastTaskSnapshotHash(System.Guid taskId);
        void Initialise(IProcessControl processControl, IProgressEvent progressHelper);
    }
}
