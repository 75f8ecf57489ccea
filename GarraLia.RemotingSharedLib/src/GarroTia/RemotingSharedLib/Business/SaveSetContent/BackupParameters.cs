/*
 * Groups the settings passed to an operation as plain property bags that do no validation or
 * defaulting. AParametersBase holds the shared values: the compressed-file system factory, the
 * encryption, diagnostics, cancellation and scheduling flags, the temp folder and the storage
 * type. BackupParameters adds free-space and server-size limits, the backup transport, the report
 * counters, the scripts run before and after, and flags for saving hidden, system, too-long-path
 * and access-denied files.
 */
using System.Runtime.Remoting;
using GarroTia.RemotingSharedLib.Business.Communication;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    public abstract class AParametersBase
    {
        public IOSystem.ICompressedFileFSFactory CompressedFileFSFactory { get; set; }

        public bool IsEncrypted { get; set; }

        public string TempFolder { get; set; }

        public bool IsDiagnostics { get; set; }

        public bool CancelledByUser { get; set; }

        public bool IsScheduled { get; set; }

        public SaveSetStorageType StorageType { get; set; }
    }

    public class BackupParameters : AParametersBase
    {
        public long FreeSpaceRemaining { get; set; }

        public long MaxServerSize { get; set; }

        public bool StorageLimited { get; set; }

        public IBackupCommProvider CommunicationTransport { get; set; }

        public BackupsInfo ReportsInfo { get; set; }

        public short StorageOverflow { get; set; }

        public bool CheckNetworkLimitationEnabled { get; set; }

        public string ScriptBefore { get; set; }

        public string ScriptAfter { get; set; }

        public bool SaveHiddenFiles { get; set; }

        public bool SaveSystemFiles { get; set; }

        public bool SavePathTooLongFiles { get; set; }

        public bool SaveAccessDeniedFiles { get; set; }
    }
}
