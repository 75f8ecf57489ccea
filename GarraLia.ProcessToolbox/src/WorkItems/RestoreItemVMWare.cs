/*
 * Restores one backed-up file into a virtual machine on a hypervisor host. AddBlock writes each
 * clear block at a running offset, either into a memory buffer for ordinary VM files or straight
 * to the VM disk, which is opened on the first block. Each block also updates the content hash.
 * Complete uploads the buffered file through the host and then checks the content hash against the
 * hash stored in the backup. The internal Initialise overload must be called first, because it
 * supplies the host, the configuration and the hash algorithm.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ProcessToolbox.WorkItems
{
    public class RestoreItemVMWare : RestoreItemBase
    {
        private IVmHost _hypervisorHost;

        private VirtualMachineConfiguration _config;

        /// <summary>
        /// Byte offset of the next block on the VM disk; it grows by the length of each block.
        /// </summary>
        private long _pos;

        private IVmWareDisk _disk;

        /// <summary>
        /// Set only for items without the VMDisk attribute; whether it is set decides the buffered
        /// path in AddBlock and the upload in Complete.
        /// </summary>
        private MemoryStream _fileStream;

        public override string TargetFilename
        {
            get;
        }

        protected override Stream OpenContent(bool resume, HashAlgorithm hash1 = null, HashAlgorithm hash2 = null)
        {
            return Stream.Null;
        }

        public override void Initialise(FileWorkItem item)
        {
        }

        public override void WriteIndex()
        {
        }

        public override void Complete()
        {
            if (_fileStream != null)
            {
                // Rewinds the buffer so the host reads the whole file from its first byte.
                _fileStream.Position = 0;
                _hypervisorHost.WriteVMFile(_fileStream, FileInfo.FullName);
            }

            var hashValue = GetContentHash();

            if (!hashValue.SequenceEqual(FileInfo.Hash))
            {
                throw new RestoreException("Restored file have an invalid hash (found " + hashValue.ToHex() + ", expected " + FileInfo.Hash.ToHex());
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            _disk?.Close();
            _disk = null;

            _fileStream?.Dispose();
            _fileStream = null;
        }

        public override long AddBlock(byte[] blockHash, byte[] clearBuffer)
        {
            try
            {
                if (_fileStream != null)
                {
                    _fileStream.Write(clearBuffer, 0, clearBuffer.Length);
                }
                else
                {
                    // On the first block only, the disk is looked up from the machine UUID and the
                    // file name, and it stays open until Dispose.
                    if (_disk == null)
                    {
                        var vm = _hypervisorHost.GetVmMachine(_config.MachineUuid);
                        _disk = _hypervisorHost.GetVmDiskFromFile(vm, FileInfo.FullName);

                        _disk.Open(false);
                    }

                    var buffer = new VmBlockItem { Buffers = clearBuffer, Offset = _pos };
                    _disk.Write(new [] {buffer});
                }
                
                // Hashes the clear data so that Complete can compare the result with the stored
                // hash.
                ComputeHash(clearBuffer);
                _pos += clearBuffer.Length;

                return clearBuffer.Length;
            }
            finally
            {
                // Placed in finally so the block index advances even when a write throws.
                _blockIndex++;
            }
        }

        internal void Initialise(IVmHost host, FileWorkItem item, VirtualMachineConfiguration config)
        {
            _hypervisorHost = host;
            _config = config;

            FileWorkItem = item;
            _hashAlgorithm = CryptoService.GetHashAlgorithm();

            // Anything that is not a VM disk is collected in memory, starting with a capacity of
            // 2048 bytes.
            if ((item.FileInfo.BackupAttribute & BackupFileAttribute.VMDisk) != BackupFileAttribute.VMDisk)
            {
                _fileStream = new MemoryStream(2048);
            }
        }
    }
}
