using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using GarraLia.ServiceCommon.Utils;

namespace GarraLia.ServiceCommon.SystemIO
{
    public interface IHeaderContentReader : IDisposable
    {
        /// <summary>
        /// Returns false when the hash is not found.
        /// </summary>
        bool Seek(byte[] hash, bool begin = false);
        bool Seek(IHeaderIndexData hdr);
        IEnumerable<KeyValuePair<byte[], IHeaderIndexData>> ReadHeaderValues(int fileindex, int hashLength);
        IEnumerable<byte[]> ReadReferential(int length);
        bool IsOpen { get; }
        int Size { get; }
        byte[] ReadContent(IHeaderIndexData hdr);
        IEnumerable<byte[]> ReadContentChunks(IHeaderIndexData hdr, int chunk);
        byte[] ReadContent(int blockSize);
        BinaryReader GetHeaderStream();
        /// <summary>
        /// Returns a status byte instead of throwing, so callers must check it.
        /// </summary>
        byte Open(string headerFilename, string contentFilename);
        /// <summary>
        /// fullcheck selects a complete content check instead of the default lighter one.
        /// </summary>
        bool VerifyContent(int hashLength, IHashRepository validHashRepository, IHashRepository invalidHashRepository, bool fullcheck = false);
    }

    public interface IHeaderIndexData
    {
        int Index { get; set; }
        int Position { get; set; }
        int Size { get; set; }
        byte[] ToArray();
    }
}
