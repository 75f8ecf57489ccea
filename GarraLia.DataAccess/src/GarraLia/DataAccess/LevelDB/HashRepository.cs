/*
 * Keeps a set of byte-array hashes in a LevelDB store at a fixed path. The hashes are the keys and
 * the values are empty. Every method except CloseConnection first calls CheckIsOpen, which opens
 * or creates the store lazily, so the repository reopens itself after being closed. All access to
 * the DB handle runs under Locker. Checksum digests every entry in store order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using LevelDB;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.DataAccess.LevelDB
{
    public class HashRepository : LevelDbRepository, IHashRepository
    {
        /// <summary>
        /// This is null while closed; CloseConnection clears it and CheckIsOpen recreates it.
        /// </summary>
        protected DB _blockDb;
        protected readonly ICryptoService _cryptoService;
        protected readonly string _path;
        protected readonly object Locker = new object();

        public HashRepository(string path, ICryptoService cryptoService)
        {
            _cryptoService = cryptoService;
            _path = path;

            CheckIsOpen();
        }

        public bool Exists(byte[] hash)
        {
            CheckIsOpen();

            lock (Locker)
            {
                return _blockDb.Get(hash) != null;
            }
        }

        public void AddRange(IEnumerable<byte[]> hash)
        {
            CheckIsOpen();

            using (var batch = new WriteBatch())
            {
                foreach (var block in hash)
                {
                    // Only the key's presence matters, since Exists and the other lookups just
                    // test Get against null.
                    batch.Put(block, new byte[0]);
                }

                // The batch is built outside the lock, and all of its keys go in with a single
                // Write call under the lock.
                lock (Locker)
                {
                    _blockDb.Write(batch);
                }
            }
        }

        public void CloseConnection()
        {
            lock (Locker)
            {
                if (_blockDb != null) _blockDb.Close();
                _blockDb = null;
            }
        }

        public byte[] Checksum
        {
            get
            {
                CheckIsOpen();

                using (var hash = _cryptoService.GetHashAlgorithm())
                {
                    lock (Locker)
                    {
                        // Key then value bytes of every entry are fed to the digest in iteration
                        // order. Entries added by AddRange contribute zero-length values.
                        foreach (var item in _blockDb)
                        {
                            TransformBlock(hash, item.Key);
                            TransformBlock(hash, item.Value);
                        }
                    }

                    // The final empty block must be passed before Hash can be read.
                    hash.TransformFinalBlock(new byte[0], 0, 0);

                    return hash.Hash;
                }
            }
        }

        public bool AllExist(IEnumerable<byte[]> hashes)
        {
            CheckIsOpen();

            lock (Locker)
            {
                // This stops at the first missing hash, and an empty sequence gives true.
                return !hashes.Any(hash => _blockDb.Get(hash) == null);
            }
        }

        public bool Any(IEnumerable<byte[]> hashes)
        {
            CheckIsOpen();

            lock (Locker)
            {
                // This stops at the first hash found, and an empty sequence gives false.
                return hashes.Any(hash => _blockDb.Get(hash) != null);
            }
        }

        public string Path => _path;

        protected void TransformBlock(HashAlgorithm hash, byte[] buffer)
        {
            // Output goes into the same buffer at the same offset, so the buffer's contents stay
            // as they were.
            hash.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
        }

        public void Dispose()
        {
            CloseConnection();
        }

        protected void CheckIsOpen()
        {
            lock (Locker)
            {
                if (_blockDb == null)
                {
                    // The store is opened without compression and is created on disk if the path
                    // holds none.
                    var op = new Options {CompressionLevel = CompressionLevel.NoCompression, CreateIfMissing = true};
                    _blockDb = _blockDb ?? new DB(op, _path);
                }
            }
        }

        public IEnumerator<KeyValuePair<byte[], byte[]>> GetEnumerator()
        {
            CheckIsOpen();

            lock (Locker)
            {
                // The lock covers only creating the enumerator; iterating it happens after the
                // lock is released.
                return _blockDb.GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            CheckIsOpen();

            lock (Locker)
            {
                return _blockDb.GetEnumerator();
            }
        }
    }
}
