/*
 * Reads a store of two files as written by HeaderContentWriter. The header holds a version byte,
 * then records of a fixed-length key and an Int32 size. The content file holds the values back to
 * back in the same order. Open loads the whole header into memory and returns the version byte,
 * leaving the header reader at the first record. A record's content offset is not stored; it is
 * the sum of the sizes before it. Lookups either scan keys with Seek(hash), or compute positions
 * once with ReadHeaderValues and pass them back as HeaderIndexData. All methods share both
 * readers, so each call moves the positions the next one starts from.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using GarroTia.IOSystem.FileSystem;
using GarroTia.RemotingSharedLib;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using FileInfo = System.IO.FileInfo;
using log4net;

namespace GarroTia.IOSystem.FileSystem
{
    public class HeaderContentReader: IHeaderContentReader, IDisposable
    {
        private readonly ILog _logger = LogManager.GetLogger("HeaderContentReader");

        private readonly byte _version;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Size of the record found by the last Seek, exposed as Size.
        /// </summary>
        private int _contentSize;
        /// <summary>
        /// Content offset of the next header record during a Seek scan.
        /// </summary>
        private int _position;
        private BinaryReader _headerReader;
        private BinaryReader _contentReader;

        public HeaderContentReader(byte version, IFileSystem fileSystem)
        {
            _version = version;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Without begin the scan resumes after the last match, so keys must be asked for in header
        /// order; a key already passed returns false. Example: sizes A=10, B=5, C=7; Seek(C, true)
        /// sums 0 and 10 and 5, moves content to 15, sets size 7 and leaves the offset at 22.
        /// </summary>
        public bool Seek(byte[] hash, bool begin = false)
        {
            if (begin)
            {
                _position = 0;
                _contentSize = 0;
                // Offset 1 skips the version byte.
                _headerReader.BaseStream.Seek(1, SeekOrigin.Begin);
            }

            var h = _headerReader.ReadBytes(hash.Length);

            // A short read means the header has ended.
            while (h.Length == hash.Length)
            {
                var size = _headerReader.ReadInt32();
                if (h.SequenceEqual(hash))
                {
                    _contentReader.BaseStream.Seek(_position, SeekOrigin.Begin);
                    _contentSize = size;
                    // Moving past the match lets the next call without begin continue from here.
                    _position += size;
                    return true;
                }
                _position += size;
                h = _headerReader.ReadBytes(hash.Length);
            }
            return false;
        }
        /// <summary>
        /// Seeks only when the content stream is elsewhere and reports whether it now stands at the
        /// record start.
        /// </summary>
        public bool Seek(IHeaderIndexData hdr)
        {
            if (_contentReader.BaseStream.Position != hdr.Position)
            {
                _contentReader.BaseStream.Seek(hdr.Position, SeekOrigin.Begin);
            }
            _contentSize = hdr.Size;
            return _contentReader.BaseStream.Position == hdr.Position;
        }

        /// <summary>
        /// Offsets are counted from 0 at the current header position, so this expects the reader
        /// just after the version byte, as Open leaves it. It is lazy, and consuming it moves the
        /// shared header reader. Example: sizes 10 and 5 give positions 0 and 10.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], IHeaderIndexData>> ReadHeaderValues(int fileindex, int hashLength)
        {
            int pos = 0;
            var key = _headerReader.ReadBytes(hashLength);
            while (key.Length == hashLength)
            {
                HeaderIndexData data = null;
                try
                {
                    data = new HeaderIndexData
                    {
                        Index = fileindex,
                        Size = _headerReader.ReadInt32(),
                        Position = pos
                    };
                    pos += data.Size;
                }
                catch (Exception e)
                {
                    _logger.Error("Data error Reading header file records", e);
                    // A truncated size ends the sequence with a log entry instead of an exception.
                    yield break;
                }

                yield return new KeyValuePair<byte[], IHeaderIndexData>(key, data);

                key = _headerReader.ReadBytes(hashLength);
            }
        }

        /// <summary>
        /// Yields keys only; each size is read and discarded just to reach the next key.
        /// </summary>
        public IEnumerable<byte[]> ReadReferential(int length)
        {
            var key = _headerReader.ReadBytes(length);
            while (key.Length == length)
            {
                try
                {
                    _headerReader.ReadInt32();
                }
                catch (Exception e)
                {
                    _logger.Error("Data error Reading header file records", e);
                    yield break;
                }
                yield return key;
                key = _headerReader.ReadBytes(length);
            }
        }

        public bool IsOpen => _contentReader != null && _headerReader != null;

        public int Size => _contentSize;

        /// <summary>
        /// Returns null when the seek fails and throws when the content ends before the recorded
        /// size.
        /// </summary>
        public byte[] ReadContent(IHeaderIndexData hdr)
        {
            if (Seek(hdr))
            {
                var value = _contentReader.ReadBytes(hdr.Size);
                if (value.Length == hdr.Size) return value;
                _logger.Error("Data error Reading content file records");
                throw new InvalidDataException("Error inconsistant Content record size");
            }
            return null;
        }

        /// <summary>
        /// Every read must return a full chunk or it throws, and the count of bytes read grows by
        /// one chunk per step.
        /// </summary>
        public IEnumerable<byte[]> ReadContentChunks(IHeaderIndexData hdr, int chunk)
        {
            if (Seek(hdr))
            {
                var size = 0;
                while (size < hdr.Size)
                {
                    var value = _contentReader.ReadBytes(chunk);
                    if (value.Length == chunk)
                    {
                        yield return value;
                    }
                    else
                    {
                        _logger.Error("Data error Reading content file records");
                        throw new InvalidDataException("Error inconsistent Content record size");
                    }
                    size += chunk;
                }
            }
        }

        /// <summary>
        /// Reads from wherever the content stream stands, with no record bounds.
        /// </summary>
        public byte[] ReadContent(int blockSize)
        {
            return _contentReader.ReadBytes(blockSize);
        }

        public BinaryReader GetHeaderStream()
        {
            return _headerReader;
        }

        /// <summary>
        /// Must be called before any other method. The header is held in memory, while the content
        /// file stays open as a stream.
        /// </summary>
        public byte Open(string headerFilename, string contentFilename)
        {
            _headerReader = new BinaryReader(new MemoryStream(_fileSystem.File.ReadAllBytes(headerFilename)));
            _contentReader = new BinaryReader(_fileSystem.File.OpenRead(false, contentFilename));
            return _headerReader.ReadByte();
        }

        public void Dispose()
        {
            if (_contentReader != null)
            {
                _contentReader.Dispose();
                _contentReader = null;
            }
            if (_headerReader != null)
            {
                _headerReader.Dispose();
                _headerReader = null;
            }
        }

        /// <summary>
        /// Returns true when header and content disagree. That is the case when a record ends past
        /// the content length, or when content bytes follow the last valid record. Example: with
        /// 100 bytes of content, records ending at 100 give false; one ending at 120 gives true,
        /// and all ending by 90 give true. Each key is added to the valid or the invalid
        /// repository. It reads from the current header position, so it should be called right
        /// after Open.
        /// </summary>
        public bool VerifyContent(int hashLength, IHashRepository validHashRepository, IHashRepository invalidHashRepository, bool fullcheck = false)
        {
            var maxlen = _contentReader.BaseStream.Length;

            var values = ReadHeaderValues(0, hashLength)
                .ToLookup(p => p.Value.Position + p.Value.Size > maxlen);

            invalidHashRepository.AddRange(values[true].Select(p => p.Key));
            validHashRepository.AddRange(values[false].Select(p => p.Key));
            // When no record is valid, for example when the header is empty, the longest end is 0.
            var longest = values[false].Select(p => (long)(p.Value.Position + p.Value.Size)).DefaultIfEmpty(0L).Max();

            return values[true].Any() || longest < maxlen;
        }


    }

    [Serializable]
    public class HeaderIndexData: IHeaderIndexData
    {
        public int Index { get; set; }
        public int Position { get; set; }
        public int Size { get; set; }

        /// <summary>
        /// 12 bytes: Index, Position and Size as little-endian Int32 values, in that order.
        /// </summary>
        public byte[] ToArray()
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write(Index);
            bw.Write(Position);
            bw.Write(Size);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads the order ToArray writes; fewer than 12 bytes throws EndOfStreamException.
        /// </summary>
        public static HeaderIndexData FromArray(byte[] bytes)
        {
            using (var br = new BinaryReader(new MemoryStream(bytes)))
            {
                return new HeaderIndexData
                {
                    Index = br.ReadInt32(),
                    Position = br.ReadInt32(),
                    Size = br.ReadInt32()
                };
            }
        }
    }
}
