/*
 * Shares block writing and hashing among restore items: subclasses supply the target and how its
 * stream opens. AddBlock writes each received block, feeds it to the running hash and counts it.
 * GetContentHash closes the stream and finalises that hash, which ends writing for the item.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using System.IO;
using System.Security.Cryptography;
using GarraLia.ProcessToolbox.Interfaces;
using NLog;
using Unity;

namespace GarraLia.ProcessToolbox.WorkItems
{

    public abstract class RestoreItemBase : IRestoreItem
    {
        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public ICryptoService CryptoService { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public RestoreParameters Parameters { get; set; }

        [Dependency]
        public BackupConfig BackupConfig { get; set; }

        /// <summary>
        /// Opened by the first written block and closed by GetContentHash; null means nothing is
        /// open.
        /// </summary>
        protected Stream _contentStream;
        protected int _blockIndex;
        protected HashAlgorithm _hashAlgorithm;

        public FileWorkItem FileWorkItem { get; internal set; }
        public int BlockIndex => _blockIndex;

        public IFileInfo FileInfo => FileWorkItem.FileInfo;

        public long ContentLength => _contentStream?.Length ?? 0;

        public abstract string TargetFilename { get; }

        protected abstract Stream OpenContent(bool resume, HashAlgorithm hash1 = null, HashAlgorithm hash2 = null);
        public abstract void Initialise(FileWorkItem item);
        public abstract void WriteIndex();
        public abstract void Complete();
        public abstract void Dispose();


        /// <summary>
        /// Returns the bytes written, or 0 when the item is no longer Restoring or the block is
        /// missing or empty. The finally step counts every call, skipped ones included, so
        /// BlockIndex tracks blocks received rather than blocks written.
        /// </summary>
        public virtual long AddBlock(byte[] blockHash, byte[] block)
        {
            try
            {
                if (FileWorkItem.State != FileState.Restoring)
                    return 0;

                if (block == null || block.Length == 0)
                {
                    Log.Error("Missing or empty restore Block : {0}", blockHash.ToHex());
                    return 0;
                }

                if (_contentStream == null)
                    _contentStream = OpenContent(false, _hashAlgorithm);

                _contentStream.Write(block, 0, block.Length);
                ComputeHash(block);

                return block.Length;
            }
            finally
            {
                _blockIndex++;
            }
        }

        protected virtual void ComputeHash(byte[] clearBuffer)
        {
            // For HashedSequence files the expected hash is taken over each block's own digest, so
            // the digest is fed in rather than the bytes.
            if (FileInfo.BackupAttribute.HasFlag(BackupFileAttribute.HashedSequence))
            {
                using (var hash = CryptoService.GetHashAlgorithm())
                {
                    byte[] uncompressed = hash.ComputeHash(clearBuffer);
                    _hashAlgorithm.TransformBlock(uncompressed, 0, uncompressed.Length, null, 0);
                }
            }
            else
            {
                _hashAlgorithm.TransformBlock(clearBuffer, 0, clearBuffer.Length, null, 0);
            }
        }

        /// <summary>
        /// Closing the stream first ends writing for the item; an item that received no blocks
        /// yields the hash of empty input.
        /// </summary>
        public byte[] GetContentHash()
        {
            if (_contentStream != null)
            {
                _contentStream.Dispose();
                _contentStream = null;
            }

            _hashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);
            return _hashAlgorithm.Hash;
        }
    }
}
