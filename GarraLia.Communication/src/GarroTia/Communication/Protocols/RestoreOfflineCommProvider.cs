/*
 * Restores from a saveset copy on disk, while reports still go through the ProtocolProvider calls
 * inherited from RestoreCommProvider. Block content comes from the "content" folder and sequences
 * from the "sequence" folder under the given path. Each has its own temporary hash index, built on
 * the first call that needs it and reused until FinalizeOperation disposes and deletes both.
 * Dispose runs FinalizeOperation before the base disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.DataAccess.Blocks;
using GarroTia.IOSystem.FileSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Communication.Protocols
{
    public class RestoreOfflineCommProvider : RestoreCommProvider
    {
        /// <summary>
        /// These source folders under path hold the saveset's stored block content and sequence
        /// content.
        /// </summary>
        private readonly string _blockPath;
        private readonly string _sequencePath;
        /// <summary>
        /// These index folders sit under TempFolder and are wiped and recreated when their index is
        /// first built.
        /// </summary>
        private readonly string _blockRepoPath;
        private readonly string _sequenceRepoPath;
        /// <summary>
        /// This version is passed to ContentFinder for blocks only; sequences are read with version
        /// 1.
        /// </summary>
        private readonly byte _cipherVersion;

        /// <summary>
        /// Both indexes are null until first needed and stay in use until FinalizeOperation
        /// disposes them and sets them back to null.
        /// </summary>
        private HashDataRepository _blockRepo;
        private HashDataRepository _sequenceRepo;

        public RestoreOfflineCommProvider(string restoreName, IHttpProtocolProvider protocolProvider, long savesetId, IUnityContainer container, string path, byte cipherVersion)
            : base(restoreName, protocolProvider, savesetId, container)
        {
            Logger = LogManager.GetLogger("RestoreOfflineCommProvider");
            _cipherVersion = cipherVersion;

            _blockPath = Filesystem.Path.Combine(path, "content");
            _sequencePath = Filesystem.Path.Combine(path, "sequence");

            //create repo db in temp folder
            _blockRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "content");
            _sequenceRepoPath = Filesystem.Path.Combine(Filesystem.Path.TempFolder, "sequence");
        }

        /// <summary>
        /// This is a lazy iterator that runs on the first MoveNext. Each hash is served from the
        /// cache if it is already decoded; otherwise it is looked up in the index and decoded. A
        /// missing hash throws HashNotFoundException at that point, after earlier blocks have been
        /// yielded.
        /// </summary>
        public override IEnumerable<byte[]> GetBlocksByHash(IProcessControl processControl, long target, List<byte[]> blocks, ProgressHandler progressHandler)
        {
            // Counts hashes by content and keeps up to 30 that repeat, highest count first. For
            // example, X,Y,X,X gives X:3 and Y:1, so only X gets a cache slot.
            var topPopularBlocks = blocks.Aggregate(new Dictionary<byte[], int>(new ByteArrayComparer()),
                (a, b) =>
                {
                    if (!a.ContainsKey(b))
                        a.Add(b, 1);
                    else
                        a[b]++;
                    return a;
                })
                .Where(p => p.Value > 1)
                .OrderByDescending(p => p.Value)
                .Take(30);

            // A null value marks a slot that is reserved but not yet read; the first read of that
            // hash fills it.
            var cache = new Dictionary<byte[], byte[]>(new ByteArrayComparer());
            foreach (var pair in topPopularBlocks)
            {
                cache.Add(pair.Key, null);
            }

            long count = 0;
            var bTarget = blocks.Count;
            //first find hash in savesetfile
            using (var reader = new ContentFinder(Filesystem, _blockPath, _cipherVersion))
            {
                var crypt = MainContainer.Resolve<ICryptoService>();

                // The index is built once per provider from the files under _blockPath. Later
                // calls reuse it as it is.
                if (_blockRepo == null)
                {
                    //make sure there is a new folder and new repo
                    if (Filesystem.Directory.Exists(false, _blockRepoPath))
                    {
                        Filesystem.Directory.Delete(_blockRepoPath, true, true);
                    }
                    Filesystem.Directory.CreateDirectory(_blockRepoPath);
                    _blockRepo = new HashDataRepository(_blockRepoPath, crypt);
                    reader.InitialiseHashRepository(_blockRepo, crypt.HashLength);
                }

                // Processed starts at 0, and Total counts every requested hash, including repeats.
                var eventArgs = new ProgressEventArgs("OnWriteProgress", Math.Min(count, bTarget), bTarget);

                foreach (var hash in blocks)
                {
                    byte[] buffer = null;
                    var isInCache = cache.ContainsKey(hash);
                    if (isInCache && (cache[hash] != null))
                    {
                        buffer = cache[hash];
                    }
                    else                    {
                        if (!_blockRepo.Exists(hash))
                            throw new HashNotFoundException(string.Format("Block with hash {0} not found", hash.ToHex()));
                        var data = _blockRepo.GetDataValue(hash);
                        buffer = reader.GetContentReader(data).ReadContent(data);
                        if (isInCache)
                        {
                            cache[hash] = buffer;
                        }
                    }
                    if (progressHandler != null)
                    {
                        // count advances only when a handler exists, so Processed equals the
                        // number of blocks yielded: after 2 of 4 it reports 2.
                        if (++count != 0)
                        {
                            eventArgs.Processed = Math.Min(count, bTarget);
                            progressHandler(this, eventArgs);
                        }
                    }

                    yield return buffer;
                }
            }
        }

        /// <summary>
        /// This is a lazy iterator that yields one list of block hashes per requested sequence
        /// hash. A sequence hash missing from the index throws HashNotFoundException when it is
        /// reached.
        /// </summary>
        public override IEnumerable<List<byte[]>> GetSequencesByHash(IProcessControl processControl, List<byte[]> sequences)
        {
            // Sequences are opened with cipher version 1 regardless of _cipherVersion.
            using (var reader = new ContentFinder(Filesystem, _sequencePath, 1))
            {
                var crypto = MainContainer.Resolve<ICryptoService>();

                if (_sequenceRepo == null)
                {
                    //make sure there is a new folder and new repo
                    if (Filesystem.Directory.Exists(false, _sequenceRepoPath))
                    {
                        Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
                    }
                    Filesystem.Directory.CreateDirectory(_sequenceRepoPath);
                    _sequenceRepo = new HashDataRepository(_sequenceRepoPath, crypto);
                    reader.InitialiseHashRepository(_sequenceRepo, crypto.HashLength);
                }

                foreach (var hash in sequences)
                {
                    List<byte[]> list = null;
                    if (!_sequenceRepo.Exists(hash))
                        throw new HashNotFoundException(string.Format("Sequence with hash {0} not found", hash.ToHex()));
                    var data = _sequenceRepo.GetDataValue(hash);
                    // The decoded sequence is cut into pieces of HashLength bytes, each one a
                    // block hash. For example, 64 bytes with a 32-byte hash length give a list of
                    // two hashes.
                    list = new List<byte[]>(reader.GetContentReader(data).ReadContent(data).Slice(crypto.HashLength));
                    yield return list;
                }
            }
        }

        #region Overriden

        /// <summary>
        /// Each index is disposed before its folder is deleted. A later call rebuilds only the
        /// index that was removed.
        /// </summary>
        public override void FinalizeOperation()
        {
            if (_blockRepo != null)
            {
                _blockRepo.Dispose();
                _blockRepo = null;

                if (Filesystem.Directory.Exists(false, _blockRepoPath))
                {
                    Filesystem.Directory.Delete(_blockRepoPath, true, true);
                }
            }
            if (_sequenceRepo != null)
            {
                _sequenceRepo.Dispose();
                _sequenceRepo = null;

                if (Filesystem.Directory.Exists(false, _sequenceRepoPath))
                {
                    Filesystem.Directory.Delete(_sequenceRepoPath, true, true);
                }
            }
            base.FinalizeOperation();
        }

        /// <summary>
        /// The temp indexes are removed before the base disposal runs. This also triggers the base
        /// FinalizeOperation through the override.
        /// </summary>
        public override void Dispose()
        {
            FinalizeOperation();
            base.Dispose();
        }

        #endregion
    }
}
