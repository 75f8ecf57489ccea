/*
 * Disposable store of byte[] hashes with a Checksum and a Path. Hashes are checked one at a time
 * or as a set, and enumeration yields byte-array key/value pairs.
 */
using System;
using System.Collections.Generic;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IHashRepository : IDisposable, IEnumerable<KeyValuePair<byte[], byte[]>>
    {
        byte[] Checksum { get; }

        bool Exists(byte[] hash);

        bool AllExist(IEnumerable<byte[]> enumChunks);

        bool Any(IEnumerable<byte[]> enumChunks);

        void AddRange(IEnumerable<byte[]> hash);

        void CloseConnection();

        string Path { get; }
    }
}
