using GarraLia.ServiceCommon.Repositories;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarraLia.ServiceCommon.DTO
{
    /// <summary>
    /// Reads paired header and content files, where the header indexes entries in the content by
    /// hash.
    /// </summary>
    public interface IHeaderContentReader : IDisposable
    {
        /// <summary>
        /// With begin true the search presumably restarts from the start of the header rather than
        /// the current position. Returns false when the hash is not found.
        /// </summary>
        bool Seek(byte[] hash, bool begin = false);

        bool Seek(IHeaderIndexData hdr);

        /// <summary>
        /// The hash length must match the one used when the file was written, or the records will
        /// misalign.
        /// </summary>
        IEnumerable<KeyValuePair<byte[], IHeaderIndexData>> ReadHeaderValues(int fileindex, int hashLength);

        IEnumerable<byte[]> ReadReferential(int length);

        bool IsOpen { get; }

        int Size { get; }

        byte[] ReadContent(IHeaderIndexData hdr);

        /// <summary>
        /// Yields the entry in pieces of the given chunk size instead of one array.
        /// </summary>
        IEnumerable<byte[]> ReadContentChunks(IHeaderIndexData hdr, int chunk);

        byte[] ReadContent(int blockSize);

        BinaryReader GetHeaderStream();

        /// <summary>
        /// Returns a byte code, not a bool, so it can report several different results. Returns a
        /// status byte instead of throwing, so callers must check it.
        /// </summary>
        byte Open(string headerFilename, string contentFilename);

        /// <summary>
        /// Sorts hashes into the valid and invalid repositories; fullcheck is off by default.
        /// fullcheck selects a complete content check instead of the default lighter one.
        /// </summary>
        bool VerifyContent(int hashLength, IHashRepository validHashRepository, IHashRepository invalidHashRepository, bool fullcheck = false);
    }
}
