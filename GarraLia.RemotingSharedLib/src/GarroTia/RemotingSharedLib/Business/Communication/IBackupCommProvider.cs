/*
 * Defines the upload side of a backup transport on top of the reporting contract. A provider sends
 * a snapshot database with its hashes and backup info, a log stream, and paired header and content
 * streams for blocks and for sequences. Block and sequence sends take an IProcessControl, and
 * snapshot and block sends take a ProgressHandler. The referential getters return hashes already
 * held on the receiving side.
 */
using System.Collections.Generic;
using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Process;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public interface IBackupCommProvider : IReportCommProvider
    {
        string BackupName { get; }

        //Snapshot
        SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream dbStream, byte[] snapshotHash, byte[] blockHashRef, byte[] sequenceHashRef, BackupsInfo backupsInfo, ProgressHandler progressHandler);
        //Log
        void SendLog(Stream logStream);

        //Blocs
        void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, ProgressHandler progressHandler);

        //Sequences
        void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream);

        //Givens hashes in upload
        ReferentialHashes GetReferentialHashes();

        /// <summary>
        /// The result is nested: callers iterate over batches, then over the hashes inside each
        /// batch.
        /// </summary>
        IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength);

        /// <summary>
        /// Same batched shape as GetBlockReferential, here for sequence hashes.
        /// </summary>
        IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength);
    }
}
