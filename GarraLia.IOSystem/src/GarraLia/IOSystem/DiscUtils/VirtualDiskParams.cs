/*
 * Holds what is needed to read one file as a virtual disk. Init saves the file, writes its
 * sequence data, fetched by hash, into a temporary file, then opens a BlockManager on that file
 * and sets up a stream sized to the file. Drives are found by path prefix. Dispose releases the
 * stream, the block manager and the drives, then deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using NLog;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.RemotingSharedLib;

namespace GarraLia.IOSystem.DiscUtils
{
    class VirtualDiskParams : IDisposable
    {
        public VirtualDiskParams()
        {
        }

        /// <summary>
        /// Unity injects these members, and Init and DownloadSequences use every one of them, so
        /// they must be set before Init runs.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IRestoreCommProvider HttpProtocolProvider { get; set; }

        [Dependency]
        public ILogger LogService { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        public VirtualDiskFileStream DiskFileStream { get; private set; }
        public BlockManager BlockManager { get; private set; }
        public string SequenceFilename { get; private set; }
        public IFileInfo File { get; private set; }

        public List<VirtualDrive> VirtualDrives { get; } = new List<VirtualDrive>();

        public void Init(IFileInfo file)
        {
            File = file;
            // Must run first, because it sets SequenceFilename, which BlockManager.Open reads two
            // lines below.
            DownloadSequences();
            DiskFileStream = Container.Resolve<VirtualDiskFileStream>();
            BlockManager = Container.Resolve<BlockManager>();
            BlockManager.Open(SequenceFilename);
            DiskFileStream.Init(BlockManager, file.Size);
        }

        public VirtualDrive GetVirtualDrive(string path)
        {
            // The first drive whose DriveLetter is a case-insensitive prefix wins, so "c:\data"
            // matches "C:". Returns null if no drive matches.
            return VirtualDrives.FirstOrDefault(v => path.StartsWith(v.DriveLetter, StringComparison.OrdinalIgnoreCase));
        }

        public void Dispose()
        {
            // These are released before the temporary file is deleted below, since they may still
            // hold it open.
            DiskFileStream?.Dispose();
            BlockManager?.Dispose();
            foreach (var drive in VirtualDrives)
            {
                drive.Dispose();
            }

            VirtualDrives.Clear();

            // Errors from deleting are swallowed, so disposal always completes.
            try
            {
                if (!string.IsNullOrEmpty(SequenceFilename) && FileSystem.File.Exists(false, SequenceFilename))
                {
                    FileSystem.File.Delete(SequenceFilename);
                }
            }
            catch
            { }
        }

        private void DownloadSequences()
        {
            SequenceFilename = FileSystem.Path.GetTempFilename();
            using (var ms = FileSystem.File.Create(SequenceFilename))
            {
                // With no hash, the temporary file stays empty.
                if (File.Hash != null)
                {
                    // One hash is sent, and each returned list's byte arrays are written in order.
                    var sequenceBytes = HttpProtocolProvider.GetSequencesByHash(ProcessControl, new List<byte[]> { File.Hash });
                    foreach (var list in sequenceBytes)
                    {
                        foreach (var bytes in list)
                        {
                            ms.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            LogService.Info("Sequence is downloaded in file " + SequenceFilename);
        }
    }
}
