/*
 * Extends the hash store so each hash key can carry a serialized header index record instead of an
 * empty value. It shares the parent's lazily opened LevelDB database and lock. Reads deserialize
 * the stored bytes under the lock, and bulk writes are gathered into one batch before a single
 * locked write.
 */
using GarroTia.IOSystem;
using GarroTia.IOSystem.FileSystem;
using GarraLia.ServiceCommon.Repositories;
using LevelDB;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Logger;
using System.Collections;
using System.Collections.Generic;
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
  public class HashDataRepository : HashRepository, IHashDataRepository<IHeaderIndexData>
  {
    public HashDataRepository(string path, ICryptoService cryptoService) : base (path, cryptoService)
    {}

    public IHeaderIndexData GetDataValue(byte[] hash)
    {
      lock (Locker)
      {
        CheckIsOpen();
        // The bytes read here are whatever AddRange stored through ToArray, so the two
        // serialization methods must stay in step; keys added by the base AddRange hold an empty
        // array.
        return HeaderIndexData.FromArray(_blockDb.Get(hash));
      }
    }

    public void AddRange(IEnumerable<KeyValuePair<byte[], IHeaderIndexData>> blockHashes)
    {
      CheckIsOpen();
      using (WriteBatch wbatch = new WriteBatch())
      {
        foreach (KeyValuePair<byte[], IHeaderIndexData> pair in blockHashes)
        {
          wbatch.Put(pair.Key, pair.Value.ToArray());
        }

        lock (Locker)
        {
          _blockDb.Write(wbatch);
        }
      }
    }

  }
}
