/*
 * Restores a directory's security data: blocks are written through the backup write path to the
 * directory itself and hashed as raw bytes. The result is checked against the stored hash before
 * the directory's attributes are applied.
 */
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Unity;

namespace GarraLia.ProcessToolbox.WorkItems
{
    public class RestoreItemDirectory : RestoreItemBase
    {
        [Dependency]
        public RestoreHelper RestoreHelper { get; set; }

        private string _restorePath;


        public override string TargetFilename { get; }
        public string RestorePath => _restorePath;

        public DirectoryWorkItem DirectoryWorkItem { get; internal set; }

        /// <summary>
        /// This overload does the real setup: it caches the restore path and creates the directory
        /// so the backup write has something to open. It does not set the state, and AddBlock drops
        /// blocks unless the state is Restoring.
        /// </summary>
        internal void Initialise(DirectoryWorkItem item)
        {
            _hashAlgorithm = CryptoService.GetHashAlgorithm();

            DirectoryWorkItem = item;
            _restorePath = this.RestoreHelper.GetRestorePath(item.DirectoryInfo);
            if (!FileSystem.Directory.Exists(false, RestorePath))
                FileSystem.Directory.CreateDirectory(RestorePath);
        }

        protected override Stream OpenContent(bool resume, HashAlgorithm hash1 = null, HashAlgorithm hash2 = null)
        {
            if (!FileSystem.Directory.Exists(false, RestorePath))
                FileSystem.Directory.CreateDirectory(RestorePath);
            return FileSystem.File.OpenBackupWrite(RestorePath, true, RestoreHelper.RestoreParameters.Options.RestorePermissions);
        }

        /// <summary>
        /// Any failure while opening or writing is reported as a permission error on the directory;
        /// the block counter still advances.
        /// </summary>
        public override long AddBlock(byte[] blockHash, byte[] clearBuffer)
        {
            try
            {
                if (this.DirectoryWorkItem.State != FileState.Restoring)
                    return 0;

                if (clearBuffer == null || clearBuffer.Length == 0)
                {
                    Log.Error("Missing or empty restore Block : {0}", blockHash.ToHex());
                    return 0;
                }

                if (_contentStream == null)
                    _contentStream = OpenContent(false, _hashAlgorithm);

                _contentStream.Write(clearBuffer, 0, clearBuffer.Length);
                ComputeHash(clearBuffer);
                return clearBuffer.Length;
            }
            catch (Exception e)
            {
                throw new RestorePermissionException("Permission denied when restoring ACL on " + DirectoryWorkItem.DirectoryInfo.FullName + ".", e);
            }
            finally
            {
                _blockIndex++;
            }
        }

        /// <summary>
        /// Directory data is always hashed as raw bytes, whatever the backup attributes say.
        /// </summary>
        protected override void ComputeHash(byte[] clearBuffer)
        {
            _hashAlgorithm.TransformBlock(clearBuffer, 0, clearBuffer.Length, null, 0);
        }

        /// <summary>
        /// A hash mismatch throws before attributes are touched. A failure to set attributes is
        /// only logged, so the restore still counts as done.
        /// </summary>
        public override void Complete()
        {
            // Verifying restoration hash for the current element
            byte[] calculcatedHash = GetContentHash();
            if (!calculcatedHash.SequenceEqual(DirectoryWorkItem.DirectoryInfo.Hash))
                throw new RestorePermissionException("Restored directory have an invalid hash (found " + calculcatedHash.ToHex() + ", expected " + DirectoryWorkItem.DirectoryInfo.Hash.ToHex());

            try
            {
                FileSystem.File.SetFileAttributes(RestorePath, DirectoryWorkItem.DirectoryInfo.Attributes);
            }
            catch (Exception e)
            {
                Log.Error(e, "Cannot set attributes on file '" + DirectoryWorkItem.FullName + "', " + e.Message);
            }
        }

        /// <summary>
        /// Directory items are set up through the internal overload that takes a DirectoryWorkItem;
        /// this one leaves the item unset.
        /// </summary>
        public override void Initialise(FileWorkItem item)
        {
            // nothing to do
        }

        public override void WriteIndex()
        {
            //do not need
        }

        public override void Dispose()
        {
        }
    }
}
