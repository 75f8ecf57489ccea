/*
 * Restores one file by writing its blocks into a temporary "<hash>.content" file beside the
 * target, then verifying the hash and renaming that file onto the target name. A "<hash>.index"
 * file records how far writing got. Initialise uses it to resume a partial content file: it
 * re-reads that file to rebuild the running hashes and checks them against the index before
 * continuing. Complete checks the final hash, applies the modification date and selected
 * attributes, replaces the target and clears the resume files. Any failure to resume falls back to
 * a fresh start through CleanResume.
 */
using GarraLia.RemotingSharedLib.Business;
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
    public class RestoreItem : RestoreItemBase
    {
        /// <summary>
        /// Only these attribute bits are copied from the backup onto the restored file, and only
        /// after its content is complete.
        /// </summary>
        private const FileAttributes AttributesAfterRestore
            = FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System;

        [Dependency]
        public RestoreHelper RestoreHelper { get; set; }

        private string _restorePath;

        /// <summary>
        /// The destination directory is resolved once and cached. Resuming needs both files to
        /// exist, the content length to equal the saved position, and the rebuilt block hash to
        /// equal the saved hash. Otherwise, or on any error while checking, the partial files are
        /// deleted and hashing restarts.
        /// </summary>
        public override void Initialise(FileWorkItem item)
        {
            bool resumed = false;
            var blockHashAlgorithm = CryptoService.GetHashAlgorithm();

            FileWorkItem = item;
            _hashAlgorithm = CryptoService.GetHashAlgorithm();
            _restorePath = this.RestoreHelper.GetRestorePath(FileInfo);
            item.State = FileState.Restoring;

            try
            {
                if (FileSystem.File.Exists(false, IndexFilename) && FileSystem.File.Exists(false, ContentFilename))
                {
                    ReadIndex(out int blockIndex, out long contentPos, out byte[] contentHash);

                    _contentStream = OpenContent(resume: true, hash1: _hashAlgorithm, hash2: blockHashAlgorithm);
                    // Finalising the separate block hash lets it be compared with the saved hash,
                    // while _hashAlgorithm stays open for the blocks still to come.
                    blockHashAlgorithm.TransformFinalBlock(new byte[0], 0, 0);

                    resumed = _contentStream.Length == contentPos && blockHashAlgorithm.Hash.SequenceEqual(contentHash);
                    _blockIndex = blockIndex;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Cannot resume previously downloaded file {0}", FileWorkItem.FileInfo.FullName);
            }

            if (!resumed) CleanResume();
        }

        /// <summary>
        /// The index holds a 32-bit block index, a 64-bit content position and the content hash
        /// bytes, in the order ReadIndex reads them back. If writing fails the index is deleted, so
        /// a later run starts over.
        /// </summary>
        public override void WriteIndex()
        {
            if (_contentStream != null)
            {
                try
                {
                    using (Stream s = FileSystem.File.Open(IndexFilename, FileMode.OpenOrCreate, FileAccess.Write))
                    using (BinaryWriter w = new BinaryWriter(s))
                    {
                        w.Write(_blockIndex);
                        w.Write(_contentStream.Position);
                        w.Write(GetContentHash());
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Cannot write resume index file, " + e.Message);
                    FileSystem.File.Delete(IndexFilename);
                }
            }
        }

        public override void Complete()
        {
            // A file with no blocks has no stream yet; opening in create mode leaves an empty
            // content file to hash and rename.
            if (_contentStream == null) _contentStream = OpenContent(false);

            byte[] calculcatedHash = GetContentHash();
            try
            {
                if (!calculcatedHash.SequenceEqual(FileInfo.Hash))
                    throw new RestoreException("Restored file have an invalid hash (found " + calculcatedHash.ToHex() +
                                               ", expected " + FileInfo.Hash.ToHex());

                try
                {
                    var options = RestoreHelper.RestoreParameters.Options;

                    // Set file modification date
                    FileSystem.File.SetLastWriteTimeUtc(ContentFilename, FileInfo.ModificationDate);

                    if (options.RestorePermissions && !FileWorkItem.GroupId.HasValue)
                    {
                        // To avoid to remove this element from hash computation, we need to apply the attribute after
                        // the file content was integrally copied
                        FileSystem.File.SetFileAttributes(ContentFilename, FileInfo.Attributes & AttributesAfterRestore);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Cannot set modification date on file '" + ContentFilename + "', " + e.Message);
                }
                // Any existing target is deleted and the verified content file is renamed onto it.
                // The finally block then clears the resume state whether or not verification
                // passed.
                FileSystem.File.Delete(TargetFilename);
                FileSystem.File.Move(ContentFilename, TargetFilename);
            }
            finally
            {
                CleanResume();
            }
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Temporary file names use the hash as hyphenated hex pairs, so a file's content and index
        /// files keep the same names across runs.
        /// </summary>
        private string HashString => BitConverter.ToString(FileWorkItem.FileInfo.Hash);

        private string RestorePath => _restorePath ?? this.RestoreHelper.GetRestorePath(FileInfo);

        internal string ContentFilename => FileSystem.Path.Combine(RestorePath, HashString + ".content");

        internal string IndexFilename => FileSystem.Path.Combine(RestorePath, HashString + ".index");

        public override string TargetFilename => FileSystem.Path.Combine(RestorePath, FileInfo.FileName);

        protected override Stream OpenContent(bool resume, HashAlgorithm hash1 = null, HashAlgorithm hash2 = null)
        {
            var buffer = new byte[BackupConfig.BlockLength];
            if (!FileSystem.Directory.Exists(false, RestorePath)) FileSystem.Directory.CreateDirectory(RestorePath);
            int read;
            FileMode mode = resume ? FileMode.Open : FileMode.Create;
            var options = RestoreHelper.RestoreParameters.Options;
            // Plain files are used when permissions were not saved or the file belongs to a group;
            // otherwise the backup write path is used so permissions can be restored.
            var stream = !options.SavePermissions || FileWorkItem.GroupId.HasValue
                ? FileSystem.File.Open(ContentFilename, mode, FileAccess.ReadWrite)
                : FileSystem.File.OpenBackupWrite(ContentFilename, false, options.RestorePermissions);

            if (resume)
            {
                // On resume the existing content is read back in BlockLength chunks and fed to
                // both hashes: per-chunk digests for HashedSequence files, raw bytes otherwise.
                // This leaves the position at the end, so new blocks are appended.
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (FileInfo.BackupAttribute.HasFlag(BackupFileAttribute.HashedSequence))
                    {
                        using (var hash = CryptoService.GetHashAlgorithm())
                        {
                            byte[] uncompressed = hash.ComputeHash(buffer, 0, read);
                            hash1?.TransformBlock(uncompressed, 0, uncompressed.Length, null, 0);
                            hash2?.TransformBlock(uncompressed, 0, uncompressed.Length, null, 0);
                        }
                    }
                    else
                    {
                        hash1?.TransformBlock(buffer, 0, read, null, 0);
                        hash2?.TransformBlock(buffer, 0, read, null, 0);
                    }
                }
            }
            return stream;
        }

        private void ReadIndex(out int blockIndex, out long contentPos, out byte[] contentHash)
        {
            using (Stream s = FileSystem.File.OpenRead(false, IndexFilename))
            using (BinaryReader r = new BinaryReader(s))
            {
                blockIndex = r.ReadInt32();
                contentPos = r.ReadInt64();
                contentHash = r.ReadBytes(CryptoService.HashLength);
            }
        }

        /// <summary>
        /// Closes any open stream, deletes both resume files, and resets the block counter and
        /// running hash so the file is written from the start.
        /// </summary>
        private void CleanResume()
        {
            if (_contentStream != null)
            {
                _contentStream.Dispose();
                _contentStream = null;
            }
            FileSystem.File.Delete(IndexFilename);
            FileSystem.File.Delete(ContentFilename);
            _blockIndex = 0;
            _hashAlgorithm = CryptoService.GetHashAlgorithm();
        }
    }
}
