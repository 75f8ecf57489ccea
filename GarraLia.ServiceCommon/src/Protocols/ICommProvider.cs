/*
 * Defines a disposable communication contract. It covers reports and logs, computer update and
 * serial check, save set configuration, snapshot download, referential hashes, sequences by hash
 * and configuration synchronization, and it ends with FinalizeOperation.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using System;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.ServiceCommon.Reports;
using System.IO;
using System.Collections.Generic;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ServiceCommon.Protocols
{
    public interface ICommProvider : IDisposable
    {
        string Name { get; }
        string UUID { get; set; }
        void SendInitialReport(ReportMethod reportMethod, ReportType reportType, long begintime);
        void SendErrorReport(ReportInfo reportInfo, Stream reportStream);
        void SendLog(Stream logStream);
        void UpdateComputer(string computerId, string computerName, string computerAddress);
        ComputerElement CheckComputerSerial(string serial);
        /// <summary>
        /// Returns the configuration and passes the save set status through an out parameter, so
        /// both come from one call.
        /// </summary>
        BackupConfig GetSaveSetConfig(out SaveSetStatus saveSetStatus);
        void GetSnapshot(long snapshotId, string filename);
        ReferentialHashes GetReferentialHashes();
        /// <summary>
        /// Returns a sequence of sequences of hashes rather than one flat list; hashLength is given
        /// by the caller.
        /// </summary>
        IEnumerable<IEnumerable<byte[]>> GetBlockReferential(int hashLength);
        IEnumerable<IEnumerable<byte[]>> GetSequenceReferential(int hashLength);
        bool IsDisconnected { get; }
        bool CheckForCriticalUpdate();
        void SynchronizeConfiguration();
        IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences);
        /// <summary>
        /// processControl is optional and defaults to null.
        /// </summary>
        void FinalizeOperation(IProcessControl processControl = null);
    }
}
