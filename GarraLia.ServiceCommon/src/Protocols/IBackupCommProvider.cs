/*
 * Extends ICommProvider with backup-side transfers: sending block and sequence header and content
 * streams, sending and updating snapshots, and sending system information and alerts. Transfers
 * report through a ProgressHandler, and Initialise takes the IProcessControl and IProgressEvent
 * the provider works with.
 */
using System;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using System.IO;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface IBackupCommProvider : ICommProvider
    {        
        /// <summary>
        /// Takes the snapshot stream plus block and sequence hash references and a report stream,
        /// and returns a SnapshotCreationInfo.
        /// </summary>
        SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream snapshotStream, byte[] snapshotHash,
            byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, Stream reportStream, ProgressHandler progressHandler);
        void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler);
        void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler);
        void SendSystemInfo(SystemInfo systemInfo);
        void AttachSaveSetToBackupOfflineDemand(long demandId);
        void SendAlerts(DTO.AlertInfo alertInfo);
        string BaseSnapshot { get; set; }
        void UpdateSnapshot(long id, long snapshotDbVersion, Stream dbStream, byte[] hash);
        /// <summary>
        /// Takes a destination path and returns nothing, while GetLastSnapshotHash returns the hash
        /// as a string.
        /// </summary>
        void GetLastSnapshot(String dbPathTemp);
        String GetLastSnapshotHash();
        void SendUsnAlert();        
        bool CheckSynchronizedSnapshot(Guid taskId);
        void Initialise(IProcessControl processControl, IProgressEvent progressHelper);
    }
}
