/*
 * Restores a whole volume image in place onto a mapped target volume or file, writing blocks
 * through the base class and checking the final hash; it keeps no resume index.
 */
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace GarraLia.ProcessToolbox.WorkItems
{
    public class RestoreItemBMR : RestoreItemBase
    {
        private string _targetFilename;


        public override string TargetFilename => _targetFilename;

        /// <summary>
        /// Raw volumes are opened for shared read-write backup access without truncation. A file
        /// target gets its directory created and is truncated unless resuming.
        /// </summary>
        protected override Stream OpenContent(bool resume, HashAlgorithm hash1 = null, HashAlgorithm hash2 = null)
        {
            if (FileSystem.Volume.IsVolume(false, TargetFilename))
            {
                return FileSystem.Volume.Open(TargetFilename, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite, useBackup: true);
            }
            FileSystem.Directory.CreateDirectory(FileSystem.Path.GetDirectoryName(TargetFilename));
            return FileSystem.File.Open(TargetFilename, resume ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.ReadWrite);
        }

        public override void Initialise(FileWorkItem item)
        {
            FileWorkItem = item;
            _hashAlgorithm = CryptoService.GetHashAlgorithm();
            item.State = FileState.Restoring;

            // The first mapping whose key is a prefix of the source name wins, and that prefix is
            // replaced by the mapped value. For example, key "vol1" with value "D:" turns
            // "vol1\img" into "D:\img". No match, or an empty mapped value, throws.
            var mapping = Parameters.VolumeMappingBMR.FirstOrDefault(m => item.FileInfo.FullName.StartsWith(m.Key));
            if (string.IsNullOrEmpty(mapping.Value))
                throw new InvalidOperationException("Target for volume " + item.FileInfo.FullName + " was not found");

            _targetFilename = mapping.Value + item.FileInfo.FullName.Substring(mapping.Key.Length);
        }

        public override void WriteIndex()
        {
            //do not need
        }

        public override void Complete()
        {
            if (_contentStream == null)
                _contentStream = OpenContent(false);

            // Written data is flushed before the stream is closed for the hash check. A mismatch
            // throws, and success is only logged, with no rename or attribute step.
            _contentStream.Flush();

            // Verifying restoration hash for the current element
            byte[] calculcatedHash = GetContentHash();
            if (!calculcatedHash.SequenceEqual(FileInfo.Hash))
                throw new RestoreException("Restored volume have an invalid hash (found " + calculcatedHash.ToHex() + ", expected " + FileInfo.Hash.ToHex());

            Log.Info("Successfully restore volume '{0}' (hash {1})", TargetFilename, calculcatedHash.ToHex());
        }

        public override void Dispose()
        {
        }
    }
}
