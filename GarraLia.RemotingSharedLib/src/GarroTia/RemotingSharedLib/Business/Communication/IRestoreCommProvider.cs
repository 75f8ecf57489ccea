/*
 * Defines the download side for restores: a named reporting provider that fetches stored blocks
 * and sequences by their hashes.
 */
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.Communication
{
    public interface IRestoreCommProvider : IReportCommProvider
    {
        string RestoreName { get; }
        IEnumerable<byte[]> GetBlocksByHash(IEnumerable<byte[]> blocks);
        IEnumerable<List<byte[]>> GetSequencesByHash(IEnumerable<byte[]> sequences);
    }
}
