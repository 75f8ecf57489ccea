/*
 * Manages a save set's database files: its report repository, block and sequence hash
 * repositories, snapshot databases and report databases. A working snapshot is created from a
 * snapshot hash, and the returned repository is then either committed under a hash or discarded.
 * Report databases come from the working snapshot or from an existing snapshot, and are committed
 * under a report guid.
 */
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface ISaveSetRepository
    {
        string WorkingSnapshotFilename { get; }

        string WorkingReportFilename { get; }

        IReportInfoRepository GetReportInfoRepository();

        string GetBlockRepositoryPath();

        string GetSequenceRepositoryPath();

        IHashRepository OpenHashRepository(string path, ICryptoService cryptoService);

        /// <summary>
        /// The snapshot is given both as a hash and an id; isDisconnected and the optional drive
        /// letter affect how it is opened.
        /// </summary>
        IClientItemsRepository OpenSnapshot(byte[] snapshotHash, long snapshotId, bool isDisconnected, string letterDrive = null);

        string GetSnapshotFilename(string snapshotHash, bool isDisconnected);

        IServiceItemsRepository CreateCopyLastSnapshot(string snapshotHash,
                                                       string copySnapshotFilename, IBackupCommProvider backupCommProvider, ICryptoService cryptoService);

        IServiceItemsRepository GetServiceItemsRepository(string snapshotFilename);

        /// <summary>
        /// Returns whether the snapshot file checks out against expectedHash using the given crypto
        /// service.
        /// </summary>
        bool CheckSnapshot(string snapshotFilename, ICryptoService cryptoService, string expectedHash);

        IServiceItemsRepository CreateWorkingSnapshot(string snapshotHash, IBackupCommProvider httpProtocolProvider, ICryptoService cryptoService);

        void CommitWorkingSnapshot(IServiceItemsRepository repository, string snapshotHash);

        void DiscardWorkingSnapshot(IServiceItemsRepository repository);

        string GetReportFilename(string reportGuid);

        /// <summary>
        /// Returns a string built from the report guid, and takes a flag saying whether the run had
        /// an error.
        /// </summary>
        string CreateReportFromWorkingSnapshot(string reportGuid, bool hasError);

        IServiceReportItemsRepository CreateReportFromSnapshot(byte[] snapshotHash, long snapshotId, bool isDisconnected, string letterDrive = null);

        void CommitWorkingReport(IServiceReportItemsRepository repository, string reportGuid);
    }
}
