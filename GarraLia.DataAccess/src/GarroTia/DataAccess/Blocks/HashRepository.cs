/*
 * Keeps a set of hashes as keys in a LevelDB database and answers membership questions about them.
 * The database is opened lazily by CheckIsOpen, which most public members call first, so it
 * reopens after CloseConnection or Dispose. All use of the handle goes through the shared Locker,
 * which subclasses also take.
 */
using GarroTia.IOSystem;
using GarraLia.ServiceCommon.Repositories;
using LevelDB;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Logger;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace GarroTia.DataAccess.Blocks
{
  /// <summary>
  /// Hash repository
  /// Stores all of known blocks hashes and data hashes
  /// </summary>
  /// \ingroup BusinessLayerStorage Business Layer Storage
  /// \ingroup BusinessLayer
  public class HashRepository : LevelDbRepository, IHashRepository
  {
    /// <summary>
    /// Null until CheckIsOpen creates it, and null again after CloseConnection.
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
        byte[] value = _blockDb.Get(hash);
        return value != null;
      }
    }

    public void AddRange(IEnumerable<byte[]> hash)
    {
      CheckIsOpen();
      using (WriteBatch wbatch = new WriteBatch())
      {
        foreach (byte[] el in hash)
        {
          // Only the key matters for membership: Exists tests for a non-null value, so an empty
          // array still counts as present.
          wbatch.Put(el, new byte[0]);
        }

        lock (Locker)
        {
          _blockDb.Write(wbatch);
        }
      }
    }

    public void CloseConnection()
    {
      lock (Locker)
      {
        _blockDb?.Close();
        _blockDb = null;
      }
    }

    /// <summary>
    /// Digests every key and then its value in enumeration order, which LevelDB gives in sorted key
    /// order, so two stores with the same entries produce the same checksum.
    /// </summary>
    public byte[] Checksum
    {
      get
      {
        CheckIsOpen();
        using (HashAlgorithm hash = _cryptoService.GetHashAlgorithm())
        {
          lock (Locker)
          {
            foreach (KeyValuePair<byte[], byte[]> result in _blockDb)
            {
              TransformBlock(hash, result.Key);
              TransformBlock(hash, result.Value);
            }
          }
          // Finalizing is required before Hash can be read; an empty database yields the hash of
          // no input.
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
        // Stops at the first missing hash; an empty sequence returns true.
        return !hashes.Any(hash => _blockDb.Get(hash) == null);
      }
    }

    public bool Any(IEnumerable<byte[]> hashes)
    {
      CheckIsOpen();
      lock (Locker)
      {
        // Stops at the first hash found; an empty sequence returns false.
        return hashes.Any(hash => _blockDb.Get(hash) != null);
      }
    }

    public string Path => _path;

    protected void TransformBlock(HashAlgorithm hash, byte[] buffer)
    {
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
          // Creates the database directory if it is missing and stores data uncompressed.
          Options options = new Options
          {
            CompressionLevel = CompressionLevel.NoCompression,
            CreateIfMissing = true
          };
          _blockDb = _blockDb ?? new DB(options, _path);
        }
      }
    }

    public IEnumerator<KeyValuePair<byte[], byte[]>> GetEnumerator()
    {
      CheckIsOpen();
      lock (Locker)
      {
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
