using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Repositories;

namespace GarraLia.ProcessToolbox.Modules
{
    public partial class ReferentialsSynchroniser
    {
        /// <summary>
        /// Validates the local block store against the server's block checksum, rebuilding it from
        /// the server's block referential when they differ.
        /// </summary>
        private IHashRepository CheckBlockReferential(ReferentialHashes checksums)
        {
            return CheckReferential(CryptoService, checksums.BlockHash, CommunicationTransport.GetBlockReferential,
                SaveSetRepository.GetBlockRepositoryPath(), "block referential");
        }

        /// <summary>
        /// Validates the local sequence store against the server's sequence checksum, rebuilding it
        /// from the server's sequence referential when they differ.
        /// </summary>
        private IHashRepository CheckSequenceReferential(ReferentialHashes checksums)
        {
            return CheckReferential(CryptoService, checksums.SequenceHash, CommunicationTransport.GetSequenceReferential,
                SaveSetRepository.GetSequenceRepositoryPath(), "sequence referential");
        }
    }
}
