/*
 * Reads a pair of backup files. The header file is loaded whole into memory: one version byte,
 * then records made of a hash and a 32-bit size. The content file holds the records' data back to
 * back in header order, so a record's offset is the sum of the sizes before it. Open must come
 * first: it returns the version byte and leaves the header reader at the first record. The
 * enumerators and the hash Seek all advance that same header reader, so each continues from where
 * the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.Communication.BackupLocal
{
    public class HeaderContentReader : IHeaderContentReader
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        readonly byte _version;
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Size of the record most recently located by a Seek.
        /// </summary>
        private int _contentSize;
        /// <summary>
        /// Content offset reached by the hash Seek's walk, which is the sum of the sizes of the
        /// records passed.
        /// </summary>
        private int _position;
        private BinaryReader _headerReader;
        private BinaryReader _contentReader;
        private HeaderContentReader()
        {

        }
        public HeaderContentReader(byte version, IFileSystem fileSystem)
        {
            _version = version;
            _fileSystem = fileSystem;
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Splits the entries from the current header position by whether offset plus size runs
        /// past the end of the content file. Overrunning hashes go to the invalid repository and
        /// the rest to the valid one. Returns true when any entry overruns, or when the content is
        /// longer than the furthest valid end. Example: 1000 content bytes with entries (0,400) and
        /// (400,500) end at 900, so it returns true.
        /// </summary>
        public bool VerifyContent(int hashLength,IHashRepository validHashRepository, IHashRepository invalidHashRepository,bool fullcheck=false)
        {
            var maxlen = _contentReader.BaseStream.Length;
            // ToLookup enumerates the header once; indexing the lookup later does not read the
            // header again.
            var lookupHashLen = ReadHeaderValues(0, hashLength).ToLookup(p => p.Value.Position + p.Value.Size > maxlen );

            invalidHashRepository.AddRange(lookupHashLen[true].Select(p => p.Key));
            validHashRepository.AddRange(lookupHashLen[false].Select(p => p.Key));

            // DefaultIfEmpty yields 0 when there is no valid entry, so any non-empty content file
            // then counts as longer.
            var maxposhdr = lookupHashLen[false].Select(p => p.Value.Position + p.Value.Size).DefaultIfEmpty().Max();
            var truncated = maxposhdr < maxlen;

            return (lookupHashLen[true].Any() || truncated);
        }

        /// <summary>
        /// Walks header records forward, comparing hashes and summing sizes. On a match it moves
        /// the content stream to that record, sets Size and advances past the record, so the next
        /// call continues after it. begin restarts just after the version byte. If no record
        /// matches, the header stays at its end and later calls without begin also return false.
        /// Example with sizes 10, 20 and 30, seeking the third hash: the offset goes 0, 10, 30, the
        /// stream seeks to 30, Size becomes 30 and the offset becomes 60.
        /// </summary>
        public bool Seek(byte[] hash,bool begin=false)
        {
            if (begin)
            {
                _position = 0;
                _contentSize = 0;
                _headerReader.BaseStream.Seek(1, SeekOrigin.Begin);
            }
            // ReadBytes returns fewer bytes at the end of the stream, which ends the loop.
            var hashTest = _headerReader.ReadBytes(hash.Length);
            while (hashTest.Length == hash.Length)
            {
                // The size is read before the comparison so the header stays aligned on a record
                // boundary.
                var size = _headerReader.ReadInt32();
                if (hashTest.SequenceEqual(hash))
                {
                    _contentReader.BaseStream.Seek( _position, SeekOrigin.Begin);
                    _contentSize = size;
                    _position += size;
                    return true;
                }
                _position += size;
                hashTest = _headerReader.ReadBytes(hash.Length);
            }
            return false;
        }

        /// <summary>
        /// Uses the entry's offset and size directly and seeks only when the stream is elsewhere.
        /// Returns whether the stream now sits at that offset.
        /// </summary>
        public bool Seek(IHeaderIndexData hdr)
        {
            if (_contentReader.BaseStream.Position != hdr.Position)
                _contentReader.BaseStream.Seek(hdr.Position, SeekOrigin.Begin);
            _contentSize = hdr.Size;
            return _contentReader.BaseStream.Position == hdr.Position;
        }

        /// <summary>
        /// Lazily yields one entry per record from the current header position, with offsets
        /// counted from 0, so sizes 5 and 7 give offsets 0 and 5. Offsets are therefore correct
        /// only when enumeration starts at the first record. A partial trailing hash ends the
        /// enumeration quietly. A hash with no full size after it is logged and also ends it.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], IHeaderIndexData>> ReadHeaderValues(int fileindex,int hashLength )
        {
            var pos = 0;
            var hash = _headerReader.ReadBytes(hashLength);
            while (hash.Length == hashLength)
            {
                // Built inside the try and yielded after it, since C# allows no yield return
                // inside a try block that has a catch.
                HeaderIndexData hdr = null;
                try
                {
                    hdr = new HeaderIndexData
                    {
                        Index = fileindex,
                        Size = _headerReader.ReadInt32(),
                        Position = pos
                    };
                    pos += hdr.Size;
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Data error Reading header file records");
                    yield break;
                }
                yield return new KeyValuePair<byte[], IHeaderIndexData>(hash, hdr);
                hash = _headerReader.ReadBytes(hashLength);
            }
        }

        /// <summary>
        /// Walks the same records as ReadHeaderValues but yields only the hashes, reading each size
        /// just to skip it.
        /// </summary>
        public IEnumerable<byte[]> ReadReferential(int length)
        {
            var hash = _headerReader.ReadBytes(length);
            while (hash.Length == length)
            {
                try
                {
                    _headerReader.ReadInt32();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Data error Reading header file records");
                    yield break;
                }
                yield return hash;
                hash = _headerReader.ReadBytes(length);
            }
        }

        public bool IsOpen { get { return _contentReader != null && _headerReader != null; } }

        public int Size { get { return _contentSize; } }

        /// <summary>
        /// Returns null when the seek fails, and throws InvalidDataException when the content file
        /// ends before hdr.Size bytes.
        /// </summary>
        public byte[] ReadContent(IHeaderIndexData hdr)
        {
            if (Seek(hdr))
            {
                var content = _contentReader.ReadBytes(hdr.Size);
                if (content.Length == hdr.Size)
                {
                    return content;
                }
                _logger.Error("Data error Reading content file records");
                throw new InvalidDataException("Error inconsistant Content record size");
            }
            return null;
        }

        /// <summary>
        /// Yields the record in pieces of at most chunk bytes: size 10 with chunk 4 gives 4, 4 and
        /// 2. Each piece is read from the current content position, so the stream must not move
        /// between pieces.
        /// </summary>
        public IEnumerable<byte[]> ReadContentChunks(IHeaderIndexData hdr, int chunk)
        {
            if (Seek(hdr))
            {
                var size = 0;
                while (size <hdr.Size)
                {
                    var toRead = Math.Min(chunk, hdr.Size - size);
                    var content = _contentReader.ReadBytes(toRead);
                    if (content.Length == toRead)
                    {
                        yield return content;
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
        /// Reads from wherever the content stream is; at the end of the file the result is shorter
        /// than blockSize.
        /// </summary>
        public byte[] ReadContent(int blockSize)
        {
            return _contentReader.ReadBytes(blockSize);
        }

        /// <summary>
        /// Reading from this shared reader moves the position used by Seek and the enumerators.
        /// </summary>
        public BinaryReader GetHeaderStream()
        {
            return _headerReader;
        }

        /// <summary>
        /// Closes any previous pair first, so one instance can read several pairs in turn.
        /// </summary>
        public byte Open(string headerFilename, string contentFilename)
        {
            Close();
            _headerReader = new BinaryReader(new MemoryStream(_fileSystem.File.ReadAllBytes(headerFilename)));
            _contentReader = new BinaryReader(_fileSystem.File.OpenRead(false,contentFilename));
            var versionHdr = _headerReader.ReadByte();
            return versionHdr;
        }

        /// <summary>
        /// Each reader is nulled after closing, so repeated Close or Dispose calls do nothing.
        /// </summary>
        public void Close()
        {
            if (_contentReader!=null)
            {
                _contentReader.Close();
                _contentReader.Dispose();
                _contentReader = null;
            }


            if (_headerReader != null)
            {
                _headerReader.Close();
                _headerReader.Dispose();
                _headerReader = null;
            }
        }
    }
}
