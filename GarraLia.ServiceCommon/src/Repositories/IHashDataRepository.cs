/*
 * Hash store keeping one value of type T per hash.
 */
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IHashDataRepository<T> : IHashRepository
    {
        T GetDataValue(byte[] hash);

        void AddRange(IEnumerable<KeyValuePair<byte[], T>> hashes);
    }
}
