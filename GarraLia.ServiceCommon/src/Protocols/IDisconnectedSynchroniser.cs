/*
 * Defines synchronization of data held for disconnected operation. It lists UUID entries and hands
 * out header and content readers for blocks and sequences. It also syncs logs, blocks, sequences,
 * snapshots, error reports and restore endings, and removes or cleans up data.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Business;
using System.Collections.Generic;
using System.IO;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface IDisconnectedSynchroniser
    {
        List<UuidData> GetUuids();
        /// <summary>
        /// Each returned IHeaderContentReader is IDisposable, and its Open returns a status byte
        /// that must be checked.
        /// </summary>
        IEnumerable<IHeaderContentReader> GetBlockReaders();
        IEnumerable<IHeaderContentReader> GetSequenceReaders();
        void BeginSynchro(ReportMethod reportMethod);
        void EndSynchro(ReportResult synchroResult);
        void SyncLogs(ProgressHandler onSendFile);
        void CleanupData();
        void SyncBlocks(IProcessControl processControl, Stream header, Stream content, ProgressHandler progressHandler);
        void SyncSequences(IProcessControl processControl, Stream header, Stream content, ProgressHandler progressHandler);
        /// <summary>
        /// Needs the save set repository, service config and block and sequence hashes besides the
        /// UuidData.
        /// </summary>
        void SyncSnapshot(UuidData uuidData, ISaveSetRepository savesetRepo, IServiceConfig serviceConfig, byte[] blockHash, byte[] sequenceHash, ProgressHandler progressHandler);
        void SyncErrorReport(UuidData uuidData);
        void ValidateBaseSnapshots();
        void SyncEndRestore(UuidData uuidData, ProgressHandler onSendFile);
        void RemoveUuid(UuidData uuidData);
        bool HasBackupData { get; }
    }
}
