/*
 * Cuts backed-up files, directories and VMware virtual disks into blocks and hashes each block. It
 * writes the block hashes, in order, to a temporary hash file and forwards only blocks whose hash
 * the block repository does not hold to the sender sink. Work items enter through Process, and the
 * item calls back the ProcessItem overload for its own type; volumes and groups run over their
 * Undefined files first and then forward themselves. ReadBlocks cuts a stream by Rabin slicing or
 * by fixed-size reads, and ProcessBlock hashes and queues each block. Failures go through
 * ProcessException, which records the error on the item, passes it to the data updater sink, and
 * rethrows only fatal errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Unity;
using NLog;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.Utils.Extensions.Core;
using IServiceConfig = GarraLia.ServiceCommon.Business.IServiceConfig;

namespace GarraLia.ProcessToolbox.Modules
{
    public class FileBlockAnalyzer : IItemWorker, IItemSink<IWorkItem>
    {

        #region properties

        /// <summary>
        /// Properties marked [Dependency] are filled by the Unity container after construction, so
        /// the constructor cannot use them; Init and every processing method rely on them being
        /// set.
        /// </summary>
        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        /// <summary>
        /// Shared, mutable backup state: the free-space counters are lowered here as each file is
        /// accepted, so every file processed afterwards sees a smaller budget.
        /// </summary>
        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public ICryptoService CryptoService { get; set; }

        /// <summary>
        /// Resolved through the named registration; ProcessBlock asks it whether a block hash
        /// already exists, so that known blocks are not queued again.
        /// </summary>
        [Dependency("BlockRepository Instance")]
        public IHashRepository BlockRepository { get; set; }

        [Dependency]
        public ICountingService CountingService { get; set; }

        /// <summary>
        /// Supplies the block sizes used for slicing and reading, the block algorithm checked by
        /// UseRabin, and the save set id used to key the VMware CBT infos.
        /// </summary>
        [Dependency]
        public BackupConfig BackupConfig { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        [Dependency]
        public BareMetalChecker BareMetalChecker { get; set; }

        /// <summary>
        /// Used to resolve SaveSetElement, IServiceConfig and IVmHost at the moment they are
        /// needed, not at construction.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public ICustomApplications CustomApplications { get; set; }

        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }

        #endregion

        #region private fields

        /// <summary>
        /// Receives new blocks as they are found and each finished item once its hash file is
        /// closed; End ends this sink.
        /// </summary>
        private readonly IItemSink<IWorkItem> _blockSenderSink;
        /// <summary>
        /// Receives items whose state changed without a finished analysis: a storage overflow or a
        /// recorded error.
        /// </summary>
        private readonly IItemSink<IWorkItem> _dataUpdaterSink;
        /// <summary>
        /// A single slicer serves every file this analyzer reads; Init configures it before it is
        /// used.
        /// </summary>
        private readonly RabinSlicing _rabinSlicing;
        /// <summary>
        /// Set by the first file or directory item so that the start message is logged only once
        /// per analyzer.
        /// </summary>
        private bool StartedAnalysingFiles;

        #endregion

        #region constructor

        public FileBlockAnalyzer(IItemSink<IWorkItem> blockSenderSink, IItemSink<IWorkItem> dataUpdaterSink)
        {
            _blockSenderSink = blockSenderSink;
            _dataUpdaterSink = dataUpdaterSink;
            _rabinSlicing = new RabinSlicing();
        }

        #endregion

        #region public methods

        public void Init()
        {
            // Configures the slicer from BackupConfig, passing the maximum block size before the
            // minimum and then the nominal block length, all cast to unsigned types.
            _rabinSlicing.Initialize_Rabin_Polynomial(3, (uint)BackupConfig.BlockMax, (uint)BackupConfig.BlockMin, (ulong)BackupConfig.BlockLength);
        }


        /// <summary>
        /// Ends the sender sink and then closes the repository session; the data updater sink is
        /// not ended here.
        /// </summary>
        public void End()
        {
            _blockSenderSink.End();
            ItemsRepository.CloseSession();
            Log.Info("File block analyser has stopped");
        }

        /// <summary>
        /// Reserves the file's recorded size against the storage quota, but only when storage is
        /// limited; otherwise it returns true and leaves the counters alone. Example: 100 remaining
        /// and a 40-byte file leaves 60 and returns true. A 100-byte file leaves exactly 0, which
        /// fails the strict test, sets StorageOverflow and returns false.
        /// </summary>
        private bool TestFreeSpaceRemaining(IFileInfo fileSystemInfo)
        {
            if (BackupParameters.StorageLimited)
            {
                var remaining = BackupParameters.FreeSpaceRemaining;
                if (remaining > 0 && (remaining - fileSystemInfo.Size > 0))
                {
                    BackupParameters.FreeSpaceRemaining -= fileSystemInfo.Size;
                    return true;
                }
                Log.Warn("Not enough storage space remaining, can't save file : {0}", fileSystemInfo.FullName);
                BackupParameters.StorageOverflow = 1;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null local counter means there is no local limit. Otherwise at least 1 GiB (1073741824
        /// bytes) has to remain after subtracting the file. Example: 3 GiB left and a 1.5 GiB file
        /// leaves 1.5 GiB, so the counter is lowered and true is returned.
        /// </summary>
        private bool TestLocalFreeSpaceRemaining(IFileInfo fileSystemInfo)
        {
            var localFreeSpaceRemaining = (long?)BackupParameters.LocalFreeSpaceRemaining;
            if (localFreeSpaceRemaining == null)
                return true;
            localFreeSpaceRemaining = BackupParameters.LocalFreeSpaceRemaining;
            if (localFreeSpaceRemaining > 0 && (localFreeSpaceRemaining - fileSystemInfo.Size) > 1024 * 1024 * 1024)
            {
                BackupParameters.LocalFreeSpaceRemaining = BackupParameters.LocalFreeSpaceRemaining - fileSystemInfo.Size;
                return true;
            }
            Log.Warn("Local storage space less than 1Gb, can't save file : {0}", fileSystemInfo.FullName);
            return false;
        }

        /// <summary>
        /// Split file into blocks, get hashes and send to the cloud
        /// </summary>
        /// <param name="item"></param>
        public void ProcessItem(FileWorkItem item)
        {
            // A standalone file: the Rabin choice is made without a group, and isGroupOrVolumeFile
            // is false, so OpenBackupRead may use the permission-preserving read.
            ProcessItem(item, UseRabin(null), false, null);
        }

        public void ProcessItem(FileWorkItem item, GroupWorkItem gItem)
        {
            // A file belonging to a group: UseRabin can turn slicing off for the group's path, and
            // the file is always opened with a plain read.
            ProcessItem(item, UseRabin(gItem), true, null);
        }

        public void ProcessItem(FileWorkItem item, GroupWorkItem gItem, Stream iStream)
        {
            // The caller supplies the stream and keeps ownership of it: it is read but not
            // disposed here.
            ProcessItem(item, UseRabin(gItem), true, iStream);
        }

        public void ProcessItem(FileWorkItem item, VolumeWorkItem vItem)
        {
            // Files inside a volume are always cut into fixed-size blocks.
            ProcessItem(item, false, true, null);
        }

        /// <summary>
        /// Shared by every file overload: looks up the file record, reserves its size, then builds
        /// the hash file and whole-file hash before forwarding the item. Any error is routed
        /// through ProcessException, and the finally always ends the counting for the file.
        /// </summary>
        public void ProcessItem(FileWorkItem item, bool useRabin, bool isGroupOrVolumeFile, Stream iStream)
        {
            try
            {
                if (!StartedAnalysingFiles)
                {
                    Log.Info("Started Analysing Files.....");
                    StartedAnalysingFiles = true;
                }

                // Checks for stop requests before any work on this file; ProcessBlock repeats the
                // check for every block.
                ProcessControl.CheckStopEvents(0);

                // A missing record throws inside the try, so it is reported through
                // ProcessException like any other failure of this file.
                var IOFileInfo = ItemsRepository.GetFileById(item.ItemId);
                if (IOFileInfo == null)
                    throw new InvalidOperationException($"Cannot find file with id {item.ItemId} in snapshot");

                CountingService.StartProcessingFile(item.Label ?? IOFileInfo.FileName, IOFileInfo.Size, isGroupOrVolumeFile);

                // FileInfo may already be set by the caller, as for VMware group files whose
                // attributes were read earlier; it is only looked up when missing.
                if (item.FileInfo == null)
                    item.FileInfo = FileSystem.GetFileInfo(true, IOFileInfo.FullName);

                // On overflow the item goes to the data updater with state DiskOverflow and never
                // reaches the block sender; no hash file is created.
                if (!TestFreeSpaceRemaining(item.FileInfo))
                {
                    item.State = FileState.DiskOverflow;
                    _dataUpdaterSink.Process(item);
                    return;
                }

                // The temp file holds one block hash per block, in read order. Its path stays on
                // the item for the sinks, and ProcessException deletes it if the analysis fails.
                item.HashFilePath = FileSystem.Path.GetTempFilename();

                using (var fsHash = FileSystem.File.Open(item.HashFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // rawHash builds the whole-file hash incrementally: ProcessBlock feeds it each
                    // block through TransformBlock.
                    using (var rawHash = CryptoService.GetHashAlgorithm())
                    {
                        if (iStream != null)
                        {
                            ReadBlocks(item, useRabin, iStream, fsHash, rawHash);
                        }
                        else
                        {
                            // A stream opened here is disposed as soon as the blocks have been
                            // read.
                            using (var fileReader = OpenBackupRead(IOFileInfo, isGroupOrVolumeFile))
                                ReadBlocks(item, useRabin, fileReader, fsHash, rawHash);
                        }
                        // Finishing with an empty final block completes the incremental hash so
                        // that Hash can be read; it has to come after every TransformBlock call.
                        rawHash.TransformFinalBlock(new byte[0], 0, 0);
                        item.FileInfo.Hash = rawHash.Hash;
                    }
                }
                // Forwarded only after the hash file stream is closed, so the file is complete
                // when the sink gets the item.
                _blockSenderSink.Process(item);
            }
            catch (Exception ex)
            {
                // A non-fatal error leaves the file marked with its error and lets the caller move
                // on to the next item; only fatal errors propagate.
                if (ProcessException(item, ex))
                    throw;
            }
            finally
            {
                CountingService.StopProcessingFile();
            }
        }

        /// <summary>
        /// Counts the total bytes read and stores it on the item at the end. When a header checker
        /// is given, it applies to the first block only, because CheckMagicNumber clears the
        /// reference after one use.
        /// </summary>
        private void ReadBlocks(ABlockItemBase item, bool useRabin, Stream iStream, Stream fsHash, HashAlgorithm rawHash, IFileHeaderChecker magicNumber = null)
        {
            long size = 0;

            if (useRabin)
            {
                // Called once per Rabin slice. Empty slices are neither checked nor hashed, and
                // they add nothing to the size.
                _rabinSlicing.Get_File_Rabin_Polys(iStream, rabin =>
                {
                    if (rabin.Length > 0)
                    {
                        CheckMagicNumber(item, rabin.Block, ref magicNumber);
                        ProcessBlock(rabin.Block, 0, rabin.Length, fsHash, rawHash);
                    }
                    size += rabin.Length;
                });
            }
            else
            {
                int i;
                // One buffer of BlockLength bytes is reused for every read, which is why
                // ProcessBlock copies the blocks it queues.
                var bytes = new byte[BackupConfig.BlockLength];
                do
                {
                    // Clearing stops bytes from the previous read from showing in a short read.
                    // ProcessBlock uses only the first i bytes, but CheckMagicNumber sees the
                    // whole buffer.
                    Array.Clear(bytes, 0, bytes.Length);
                    i = iStream.Read(bytes, 0, bytes.Length);
                    // Runs even when the first read returns 0, so an empty file is checked against
                    // a zeroed buffer. Example: with BlockLength 4096, a 10000-byte file reads
                    // 4096, 4096, 1808 and then 0, giving three blocks and a size of 10000.
                    CheckMagicNumber(item, bytes, ref magicNumber);
                    if (i > 0)
                    {
                        ProcessBlock(bytes, 0, i, fsHash, rawHash);
                        size += i;
                    }
                } while (i > 0);
            }

            item.SetSize(size);
        }

        /// <summary>
        /// A failed header check marks the item CorruptedFile and logs its first 10 bytes as hex,
        /// but reading and hashing go on.
        /// </summary>
        private void CheckMagicNumber(ABlockItemBase item, byte[] blockData, ref IFileHeaderChecker magicNumber)
        {
            // Check magic number for the first block if enable
            if (magicNumber != null)
            {
                if (!magicNumber.IsValid(blockData))
                {
                    item.State = FileState.CorruptedFile;
                    Log.Warn("File '" + item.FullName + "' is corrupted (" + blockData.Take(10).ToArray().ToHex() + ")");
                }
                magicNumber = null;
            }
        }

        /// <summary>
        /// Rabin slicing is used only if it is the configured algorithm, the save set is not
        /// VirtualStandby, and the group, if any, does not have a virtual path starting with
        /// "Hyper-V". A null group skips that last test.
        /// </summary>
        private bool UseRabin(GroupWorkItem item)
        {
            if (BackupConfig.BlockAlgorithm != BlockAlgorithm.Rabin)
                return false;
            if (Container.Resolve<SaveSetElement>().SaveSetType == SaveSetType.VirtualStandby)
                return false;

            if (item != null && item.GroupItem.VirtualPath.StartsWith("Hyper-V"))
                return false;

            return true;
        }

        /// <summary>
        /// The BCD file is read from a stream that BareMetalChecker provides. A plain read is used
        /// when permissions are not saved or when the file belongs to a group or volume; otherwise
        /// the backup read is used. Directories call this with the default false.
        /// </summary>
        private Stream OpenBackupRead(IFileSystemInfo dbFileInfo, bool isGroupOrVolumeFile = false)
        {
            if(BareMetalChecker.IsBCDFile(dbFileInfo.FullName))
               return BareMetalChecker.GetBCDStream();

            if (!BackupParameters.SavePermissions || isGroupOrVolumeFile)
                return FileSystem.File.OpenRead(true, dbFileInfo.FullName);

            return FileSystem.File.OpenBackupRead(true, dbFileInfo.FullName);
        }

        /// <summary>
        /// Nothing is held per file between calls, so an abort has nothing to undo.
        /// </summary>
        public void AbortItem(FileWorkItem item)
        {
        }

        /// <summary>
        /// Calculate and update repository hash. Store full hash in database
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datapos"> </param>
        /// <param name="datalength"> </param>
        /// <param name="fsHash"> </param>
        /// <param name="rawHash"> </param>
        private void ProcessBlock(byte[] data, int datapos, int datalength, Stream fsHash, HashAlgorithm rawHash)
        {
            // Hashes one block, appends the hash at the hash file's current position, feeds the
            // whole-file hash, and queues the block only when its hash is unknown to the
            // repository. Processed bytes are counted whether or not the block is sent.
            ProcessControl.CheckStopEvents(0);

            var hash = CryptoService.Hash(data, datapos, datalength);

            // The VMware disk path seeks before each call, so for it this write lands in the
            // block's own slot rather than at the end.
            fsHash.Write(hash, 0, hash.Length);

            rawHash.TransformBlock(data, datapos, datalength, null, 0);

            if (!BlockRepository.Exists(hash))
            {
                // The block is copied because the caller's buffer is overwritten by the next read,
                // which may happen before the sink uses the data.
                var array = new byte[datalength];

                Array.Copy(data, datapos, array, 0, datalength);

                var blockData = new BlockData
                {
                    Hash = hash,
                    OriginalSize = datalength,
                    RawBlock = array
                };
                
                _blockSenderSink.Process(new BlockWorkItem{ Data = blockData});
            }
            CountingService.AddGlobalProcessed(datalength);
        }

        /// <summary>
        /// Double dispatch: the item calls back the ProcessItem overload for its concrete type.
        /// </summary>
        public void Process(IWorkItem item)
        {
            item.Process(this);
        }

        /// <summary>
        /// Same double dispatch as Process, sending the item to the matching AbortItem overload.
        /// </summary>
        public void Abort(IWorkItem item)
        {
            item.Abort(this);
        }

        /// <summary>
        /// Only files still Undefined are analysed, and each file's non-fatal errors are handled
        /// inside ProcessItem. The volume is forwarded after all its files; a fatal error
        /// propagates, but the volume counting is still stopped.
        /// </summary>
        public void ProcessItem(VolumeWorkItem item)
        {
            CountingService.StartProcessingVolume(item.VolumeItem.FriendlyName);
            Log.Info("Started Analysing Volume " + item.VolumeItem.FriendlyName);
            try
            {
                foreach (var file in item.Files)
                {
                    if (file.State == FileState.Undefined)
                        ProcessItem(file, item);
                }
                _blockSenderSink.Process(item);
            }
            finally 
            {
                CountingService.StopProcessingVolume();
            }
        }

        /// <summary>
        /// The group type selects the path. System groups analyse their Undefined files and forward
        /// the group. Customer applications do the same and then clean their selection. Hypervisor
        /// groups go through the VMware CBT path. Any other type throws, but the finally still
        /// stops the group counting and logs.
        /// </summary>
        public void ProcessItem(GroupWorkItem item)
        {
            CountingService.StartProcessingGroup(item.GroupItem.FileName);

            Log.Info("Started Analysing Group " + item.GroupItem.FileName);

            try
            {
                switch (item.GroupItem.GroupType)
                {
                    case GroupApplicationType.System:
                        foreach (var file in item.Files)
                        {
                            if (file.State == FileState.Undefined)
                                ProcessItem(file, item);
                        }
                        _blockSenderSink.Process(item);
                        break;

                    case GroupApplicationType.CustomerApplication:
                        foreach (var file in item.Files)
                        {
                            if (file.State == FileState.Undefined)
                                ProcessItem(file, item);
                        }
                        _blockSenderSink.Process(item);
                        // The selection is cleaned only after the group has been forwarded.
                        CustomApplications.CleanSelection(item.GroupItem, FileSystem);
                        break;
                    case GroupApplicationType.HypervisorApplication:
                        ProcessVMwareWorkItem(item);
                        _blockSenderSink.Process(item);
                        CustomApplications.CleanSelection(item.GroupItem, FileSystem);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally 
            {
                CountingService.StopProcessingGroup();
                Log.Info("Stopped Analysing Group " + item.GroupItem.FileName);
            }
        }

        /// <summary>
        /// Process VMware virtual machine workitem using Changed block tracking (CBT)
        /// </summary>
        /// <param name="groupItem"></param>
        private void ProcessVMwareWorkItem(GroupWorkItem groupItem)
        {
            // Declared outside the try so the finally can remove the snapshot and end access for
            // whatever was actually created.
            IVmMachine vmMachine = null;
            IVmObject vmSnapshot = null;
            // get hypervisor connection parameters
            var vmApp = PreferencesManager.GetCustomApplication(groupItem.GroupItem.VirtualPath).GetParameters<VMwareHypervisorItem>();
            var serviceConfig = Container.Resolve<IServiceConfig>();
            var VMwareHost = Container.Resolve<IVmHost>();
            // Connects before the try, so a connection failure is not reported through
            // ProcessException for the group but goes straight to the caller.
            VMwareHost.Connect(vmApp.Server, vmApp.User, vmApp.Password, vmApp.Port, vmApp.NfcHostPort);
            try
            {
                ListDictionary nextChangeIds;
                // get virtual machine
                vmMachine = VMwareHost.GetVmMachine(CustomApplicationPathHelper.GetVMwareVmUuid(groupItem.GroupItem.VirtualPath));
                Log.Info("Analysing VM : " + vmMachine.Name + "  " + vmMachine.Uuid + ".....");

                // update VMX config file
                var vmConfig = VMwareHost.GetVirtualMachineConfigAsJsonFormat(vmMachine);
                // Stores the VM configuration, as JSON, on the group record.
                ItemsRepository.UpdateGroup(groupItem.ItemId, groupItem.GroupItem.FileName, vmConfig, null);

                // get VMDKs
                var vmDks = groupItem.Files.Where(fItem =>
                        fItem.State == FileState.Undefined && (fItem.FileInfo.BackupAttribute & BackupFileAttribute.VMDiskConfig) > 0);
                // These queries run lazily when enumerated, so their State filter sees any state
                // changes made by the loops before them. Files fall into three sets: disk config,
                // hashed sequence, and neither.
                var vmHashDataDks = groupItem.Files.Where(fItem =>
                        fItem.State == FileState.Undefined && (fItem.FileInfo.BackupAttribute & BackupFileAttribute.HashedSequence) > 0);
                // Analyse and Backup VM system items
                foreach (var fileWorkItem in groupItem.Files.Where(fItem =>
                            fItem.State == FileState.Undefined && (fItem.FileInfo.BackupAttribute & (BackupFileAttribute.VMDiskConfig | BackupFileAttribute.HashedSequence)) == 0))
                {
                    // Files that are neither disks nor hash sequences go through the
                    // standalone-file path.
                    ProcessItem(fileWorkItem);
                }
                // Analyse and Backup VM Hash files
                foreach (var fileWorkItem in vmHashDataDks)
                {
                    // Hash-sequence files are read through the host; each file's error is handled
                    // on its own, and the loop goes on unless the error is fatal.
                    try
                    {
                        using (var reader = VMwareHost.ReadVMFile(fileWorkItem.FileInfo.FullName))
                            ProcessItem(fileWorkItem, groupItem, reader);
                    }
                    catch (Exception ex)
                    {
                        if (ProcessException(fileWorkItem, ex))
                            throw;
                    }
                }

                // Prepare VM drives for change tracking performing a sync
                VMwareHost.PrepareForAccess(vmMachine);

                // get last Cbt infos
                var lastChanges = serviceConfig.GetVMwareCbtInfos(BackupConfig.SaveSetId, BackupParameters.ScheduleInfo.TaskId, vmMachine.MoRefValue);

                // Take a snapshot and get next change Ids
                VMwareHost.CreateSnapshot(vmMachine, out vmSnapshot, out nextChangeIds);
                // Turns the snapshot's disk id to change id map into a list that later gets each
                // disk's new hash sequence.
                var nextChanges = nextChangeIds.Keys.Cast<object>()
                    .Select(key => new VMwareDiskInfo { DiskId = (string)key, ChangeId = (string)nextChangeIds[key] })
                    .ToList();

                // Analyse and backup drives
                foreach (var fileWorkItem in vmDks)
                {
                    // A disk-config file without the VMDisk flag is read whole through the host,
                    // like a hash file, and skips the CBT handling.
                    if ((fileWorkItem.FileInfo.BackupAttribute & BackupFileAttribute.VMDisk) == 0)
                    {
                        try
                        {
                            using (var reader = VMwareHost.ReadVMFile(fileWorkItem.FileInfo.FullName))
                                ProcessItem(fileWorkItem, groupItem, reader);
                        }
                        catch (Exception ex)
                        {
                            if (ProcessException(fileWorkItem, ex))
                                throw;
                        }
                        continue;
                    }
                    try
                    {
                        // A disk the host cannot match throws inside this file's try, so only this
                        // file fails.
                        var vmDisk = VMwareHost.GetVmDiskFromFile(vmMachine, fileWorkItem.FileInfo.FullName);
                        if (vmDisk != null)
                        {
                            // A previous change id is used only when the disk already has a stored
                            // hash sequence; without one, no base change id is passed to the
                            // change query.
                            var lastChangeId = fileWorkItem.FileInfo.Hash != null ? lastChanges?.FirstOrDefault(change => change.DiskId == vmDisk.DiskId)?.ChangeId : null;
                            var diskAreas = VMwareHost.QueryChangedDiskAreas(vmMachine, vmSnapshot, vmDisk.Key, vmDisk.CapacityInBytes, lastChangeId);
                            // Kept before ProcessVirtualDiskItem overwrites Hash, so a failed disk
                            // can restore it below.
                            var lastHashSequence = fileWorkItem.FileInfo.Hash;
                            ProcessVirtualDiskItem(fileWorkItem, vmDisk, diskAreas);
                            // A disk missing from the snapshot's change ids gets an entry carrying
                            // its previous change id.
                            var nextChange = nextChanges.FirstOrDefault(dsk => dsk.DiskId == vmDisk.DiskId);
                            if (nextChange == null)
                            {
                                nextChange = new VMwareDiskInfo { DiskId = vmDisk.DiskId, ChangeId = lastChangeId };
                                nextChanges.Add(nextChange);
                            }
                            nextChange.HashSequence = fileWorkItem.FileInfo.Hash;
                            // A disk that was not fully processed keeps its previous change id
                            // and hash sequence, so the next run reads its changes again.
                            if (fileWorkItem.State != FileState.Undefined)
                            {
                                nextChange.ChangeId = lastChangeId;
                                nextChange.HashSequence = lastHashSequence;
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException($"Cannot get VM Disk file {fileWorkItem.FileInfo.FullName} from Hypervisiser");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ProcessException(fileWorkItem, ex))
                            throw;
                    }
                }

                // save Cbt infos
                serviceConfig.SaveVMwareCbtInfos(BackupConfig.SaveSetId, BackupParameters.ScheduleInfo.TaskId, vmMachine.MoRefValue, nextChanges);
            }
            catch (Exception ex)
            {
                // Reached after any unhandled error in this group, which also skips
                // SaveVMwareCbtInfos, so the stored CBT infos stay as they were.
                if (ProcessException(groupItem, ex))
                    throw;
            }
            finally
            {
                // delete snapshot
                if (vmSnapshot != null)
                {
                    // A failure to remove the snapshot is only logged, so EndAccess still runs.
                    try
                    {
                        VMwareHost.RemoveSnapshot(vmSnapshot);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error deleting vm snapshot {vmSnapshot.MoRefValue}");
                    }
                }

                if (vmMachine != null)
                {
                    try
                    {
                        VMwareHost.EndAccess(vmMachine);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"Error end access vm machine {vmMachine.Name}");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a disk's hash file incrementally. The previous hash sequence, if there is one,
        /// is downloaded into the new file. Each changed block then overwrites its own slot at
        /// Index × HashLength; with a HashLength of 32, block 5 lands at offset 160. The final hash
        /// covers the whole hash file, not the disk data.
        /// </summary>
        private void ProcessVirtualDiskItem(FileWorkItem item, IVmWareDisk disk, IEnumerable<DiskChangeInfo> changes)
        {
            // Falls back to the repository record when the caller did not set FileInfo.
            if (item.FileInfo == null)
                item.FileInfo = ItemsRepository.GetFileById(item.ItemId);

            if (item.FileInfo == null)
                throw new InvalidOperationException($"Cannot find file with id {item.ItemId} in snapshot");

            Log.Info("Analysing VM Virtual disk : " + disk.DiskId);
            try
            {
                ProcessControl.CheckStopEvents(0);

                CountingService.StartProcessingFile(item.Label ?? item.FileInfo.FileName, item.FileInfo.Size, true);
                
                // The quota check uses the full disk size, even when only changed areas are read.
                if (!TestFreeSpaceRemaining(item.FileInfo))
                {
                    item.State = FileState.DiskOverflow;
                    _dataUpdaterSink.Process(item);
                    return;
                }
                item.HashFilePath = FileSystem.Path.GetTempFilename();

                using (var fsHash = FileSystem.File.Open(item.HashFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // A non-null Hash is the previous run's sequence. It is fetched by that hash
                    // and written in order, giving unchanged blocks their old hashes.
                    if (item.FileInfo.Hash != null)
                    {
                        var commProvider = BackupParameters.CommunicationTransport;
                        List<byte[]> hashes = new List<byte[]>();
                        hashes.Add(item.FileInfo.Hash);
                        foreach (var sequences in commProvider.GetSequencesByHash(ProcessControl, hashes))
                        {
                            foreach (byte[] data in sequences)
                            {
                                fsHash.Write(data, 0, data.Length);
                            }
                        }
                    }

                    using (var rawHash = CryptoService.GetHashAlgorithm())
                    {
                        // The disk stays open for every change area and is closed in the finally,
                        // even when reading fails.
                        disk.Open(true);
                        try
                        {
                            foreach (var change in changes)
                            {
                                foreach (var block in disk.Read(change, (int)BackupConfig.BlockLength))
                                {
                                    var address = block.Index * CryptoService.HashLength;
                                    // Seeks only when the slot is not the next position, so
                                    // consecutive blocks are written without seeking.
                                    if (address != fsHash.Position)
                                        fsHash.Seek(address, SeekOrigin.Begin);
                                    ProcessBlock(block.Buffers, 0, block.Buffers.Length, fsHash, rawHash);
                                    fsHash.Flush();
                                }
                            }

                        }
                        finally
                        {
                            disk.Close();
                        }
                        // Rewinds so the new sequence hash covers every slot, both old and
                        // rewritten.
                        fsHash.Seek(0, SeekOrigin.Begin);
                        item.FileInfo.Hash = CryptoService.GetHashAlgorithm().ComputeHash(fsHash);
                    }
                }
                _blockSenderSink.Process(item);
            }
            catch (Exception ex)
            {
                if (ProcessException(item, ex))
                    throw;
            }
            finally
            {
                CountingService.StopProcessingFile();
            }
        }

        /// <summary>
        /// Maps the exception to a state, error code, message and fatal flag, and always passes the
        /// item to the data updater. It deletes the temp hash file if one was created. The return
        /// value tells the caller whether to rethrow.
        /// </summary>
        private bool ProcessException(FileWorkItem item, Exception ex)
        {
            var userEx = ExceptionDefinition.Create(ex, true);
            item.State = userEx.FileState;
            item.ErrorCode = userEx.ErrorCode;
            item.ErrorMessage = userEx.Message;
            _dataUpdaterSink.Process(item);
            if (item.HashFilePath != null)
            {
                FileSystem.File.Delete(item.HashFilePath);
                Log.Error(ex, "Cannot analyse file {0}, {1}", item.FileInfo.FullName, ex.Message);
            }
            else
            {
                Log.Error(ex, "Cannot analyse file with id {0}", item.ItemId);
            }

            return userEx.Fatal;
        }

        /// <summary>
        /// Same handling as for files, but the hash file path is tested with IsNullOrEmpty and the
        /// name is taken from DirectoryInfo.
        /// </summary>
        private bool ProcessException(DirectoryWorkItem item, Exception ex)
        {
            var userEx = ExceptionDefinition.Create(ex, true);
            item.State = userEx.FileState;
            item.ErrorCode = userEx.ErrorCode;
            item.ErrorMessage = userEx.Message;
            _dataUpdaterSink.Process(item);
            if (!string.IsNullOrEmpty(item.HashFilePath))
            {
                FileSystem.File.Delete(item.HashFilePath);
                Log.Error(ex, "Cannot analyse file {0}, {1}", item.DirectoryInfo.FullName, ex.Message);
            }
            else
            {
                Log.Error(ex, "Cannot analyse file with id {0}", item.ItemId);
            }
            return userEx.Fatal;
        }

        /// <summary>
        /// Groups have no temp hash file to delete; the error is recorded and logged.
        /// </summary>
        private bool ProcessException(GroupWorkItem item, Exception ex)
        {
            var userEx = ExceptionDefinition.Create(ex, true);
            item.State = userEx.FileState;
            item.ErrorCode = userEx.ErrorCode;
            item.ErrorMessage = userEx.Message;
            _dataUpdaterSink.Process(item);
            Log.Error(ex, "Cannot analyse group {0}, {1}", item.GroupItem.FileName, ex.Message);
            return userEx.Fatal;
        }

        /// <summary>
        /// Records the error on the volume and returns the fatal flag without logging.
        /// </summary>
        private bool ProcessException(VolumeWorkItem item, Exception ex)
        {
            var userEx = ExceptionDefinition.Create(ex, true);
            item.State = userEx.FileState;
            item.ErrorCode = userEx.ErrorCode;
            item.ErrorMessage = userEx.Message;
            _dataUpdaterSink.Process(item);
            return userEx.Fatal;
        }

        public void AbortItem(VolumeWorkItem item)
        {
        }

        public void AbortItem(GroupWorkItem item)
        {
        }

        /// <summary>
        /// Block items need no analysis here.
        /// </summary>
        public void ProcessItem(BlockWorkItem item)
        {
        }

        /// <summary>
        /// Hashes a directory's stream like a file, always in fixed-size blocks, with no quota
        /// check and no file counting. A directory opens through OpenBackupRead with
        /// isGroupOrVolumeFile false, so it gets the backup read when permissions are saved.
        /// </summary>
        public void ProcessItem(DirectoryWorkItem item)
        {
            try
            {
                if (!StartedAnalysingFiles)
                {
                    Log.Info("Started Analysing Files.....");
                    StartedAnalysingFiles = true;
                }

                ProcessControl.CheckStopEvents(0);

                var IOFileInfo = ItemsRepository.GetFolderById(item.ItemId);
                if (IOFileInfo == null)
                    throw new InvalidOperationException($"Cannot find file with id {item.ItemId} in snapshot");

                if (item.DirectoryInfo == null)
                    item.DirectoryInfo = FileSystem.GetFolderInfo(true, IOFileInfo.FullName);

                item.HashFilePath = FileSystem.Path.GetTempFilename();

                using (var fsHash = FileSystem.File.Open(item.HashFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (var rawHash = CryptoService.GetHashAlgorithm())
                    {
                        using (var fileReader = OpenBackupRead(IOFileInfo))
                            ReadBlocks(item, false, fileReader, fsHash, rawHash);
                        rawHash.TransformFinalBlock(new byte[0], 0, 0);
                        // The whole-stream hash is stored on DirectoryInfo before the item is
                        // forwarded.
                        item.DirectoryInfo.Hash = rawHash.Hash;
                    }
                }
                _blockSenderSink.Process(item);
            }
            catch (Exception ex)
            {
                if (ProcessException(item, ex))
                    throw;
            }
        }

        public void AbortItem(BlockWorkItem item)
        {
            
        }

        public void AbortItem(DirectoryWorkItem item)
        {
        }

        #endregion
    }
}
