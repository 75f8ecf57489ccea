/*
 * Stores and reads header index records in a LevelDB store keyed by hash, converting each record
 * to and from a byte array, with reads and batch writes serialized on the inherited lock.
 */
using System.Collections.Generic;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;

namespace GarraLia.DataAccess.LevelDB
{
    public class HashDataRepository : HashRepository, IHashDataRepository<IHeaderIndexData>
    {
        public HashDataRepository(string path, ICryptoService cryptoService) : base(path, cryptoService)
        {
        }

        public IHeaderIndexData GetDataValue(byte[] hash)
        {
            lock (Locker)
            {
                CheckIsOpen();
                return HeaderIndexData.FromArray(_blockDb.Get(hash));
            }
        }

        public void AddRange(IEnumerable<KeyValuePair<byte[], IHeaderIndexData>> blockHashes)
        {
            CheckIsOpen();
            // All puts are gathered into one batch and applied by a single Write call, so only
            // that call holds the lock while each record is serialized outside it.
            using (var wb = new global::LevelDB.WriteBatch())
            {
                foreach (var item in blockHashes)
                {
                    wb.Put(item.Key, item.Value.ToArray());
                }

                lock (Locker)
                {
                    _blockDb.Write(wb);
                }
            }
        }
    }
}
