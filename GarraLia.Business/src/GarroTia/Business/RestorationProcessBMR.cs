/*
 * Performs a bare-metal restoration of whole disks from a backup snapshot. Restore caches the
 * snapshot database locally, then prepares each target disk: it cleans and initializes the disk
 * and creates and formats partitions. When a BIOS backup goes onto a UEFI machine, the system
 * disk's layout is first turned into GPT with an EFI system partition and a reserved partition.
 * After the transfer, post-processing reapplies boot-sector hidden-sector values, mounts the
 * restored Windows volume, repairs missing disk and network drivers, fixes or rebuilds the boot
 * configuration and adds the UEFI fallback loader. Partition creation records volume names, the
 * boot volume guid, the ESP drive letter, hidden-sector values and the rebuild flag in private
 * fields, and post-processing reads them, so disk preparation must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarroTia.DataAccess;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.Unity;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.BCD;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.VDS;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Business
{
    /// <summary>
    /// Bare-metal variant of the restore process; its public properties are filled by Unity
    /// property injection, and the named string and list registrations must exist in the container
    /// before Restore is called.
    /// </summary>
    public class RestorationProcessBMR : RestorationProcessBase
    {
        #region Properties

        [Dependency]
        public IApplicationPreferences ApplicationPreferences { get; set; }

        [Dependency]
        public SaveSetElement SaveSet { get; set; }

        [Dependency]
        public SnapshotElement Snapshot { get; set; }

        [Dependency]
        public IDiskService DiskService { get; set; }

        [Dependency]
        public IPhysicalDeviceManager PhysicalDeviceManager { get; set; }

        [Dependency]
        public IBcdStoreManager BcdStoreManager { get; set; }

        [Dependency]
        public IEnvironment Environment { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public IWinPESystem WinPe { get; set; }

        [Dependency("Local Path")]
        public string LocalStoragePath { get; set; }

        /// <summary>
        /// Drive letter of an offline backup medium; when null or empty the restore is treated as
        /// online, and EndOfflineRestore does nothing.
        /// </summary>
        [Dependency("BMR Offline Path")]
        public string OfflineDriveLetter { get; set; }

        /// <summary>
        /// One entry per restored disk, pairing a source disk description, the target disk and the
        /// source volumes; the total volume count across entries is the expected number of restored
        /// elements in SetRestoreResult.
        /// </summary>
        [Dependency("BMR restore disk targets")]
        public List<BMRDiskPackInfo> RestoreDiskTargets { get; set; }

        #endregion

        private IMessage _client;
        /// <summary>
        /// Set only when a GPT partition of the EFI system type is created; the BCD rebuild, the
        /// UEFI loader check and FindGlobalRoot read it, so it stays null if no ESP was created.
        /// </summary>
        private string _uefiSystemDriveLetter;
        /// <summary>
        /// Folder searched for drivers when the offline Windows driver store has no match for a
        /// device.
        /// </summary>
        private readonly string _embeddedDriverPath;
        /// <summary>
        /// Target volume name of the source volume flagged IsSystem; BCD boot manager entries are
        /// pointed at it.
        /// </summary>
        private string _systemVolumeName;
        private string _windowsVolumeName;
        /// <summary>
        /// VDS guid of the created boot volume; Guid.Empty (no boot volume created) makes
        /// MapSystemVolume do nothing.
        /// </summary>
        private Guid _windowsVolume;
        /// <summary>
        /// True only for a BIOS backup restored on a non-BIOS computer with a system volume;
        /// switches the BCD step from per-entry updates to a full rebuild.
        /// </summary>
        private bool _rebuildBcd;
        /// <summary>
        /// Hidden-sector value read from each new volume's boot sector right after creation, keyed
        /// by volume guid; UpdateHiddenSectors writes these back after the transfer.
        /// </summary>
        private readonly Dictionary<Guid, UInt32> _hiddenSectors;

        public RestorationProcessBMR(IUnityContainer mainContainer)
        {
            MainContainer = mainContainer;
            _hiddenSectors = new Dictionary<Guid, UInt32>();
            _embeddedDriverPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Drivers");
        }

        #region Entry point

        /// <summary>
        /// Runs the whole restore in a fixed order; any exception from the steps is turned into the
        /// report state by SetRestoreState rather than propagated, and the report is sent and the
        /// log sender stopped in every case. Returns RestorationsInfo, the result that
        /// SetRestoreResult and SetRestoreState fill in.
        /// </summary>
        public ReportInfo Restore(IMessage client)
        {
            _client = client;

            try
            {
                // A child container scopes the per-restore registrations (snapshot repositories,
                // restore item type) and is disposed at the end of the using block.
                using (IUnityContainer container = MainContainer.CreateChildContainer())
                {
                    var logger = container.Resolve<ProcessLogSender>();
                    logger.Start(OperationType.Restoration, SaveSet, SoftwareInfo.Version, null);
                    try
                    {
                        Initialize();

                        // Registrations must happen after Initialize and before the report, disk
                        // preparation and transfer steps resolve repositories from this container.
                        RegisterUnityObjects(container, Snapshot.Id, Snapshot.Hash, OfflineDriveLetter);

                        // Preparation phase
                        ProgressHelper.RaiseNewStep(ProgressSteps.IndexSearch);

                        CreateReport(container);

                        // Must run before PrepareDisks, which resolves the snapshot repositories
                        // to decide the backup firmware and walk the selection roots.
                        DownloadSnapshot();

                        // Fills the volume selection and VolumeMappingBMR that the transfer phase
                        // reads, so it must precede RunProcess.
                        PrepareDisks(container);

                        // transfer phase
                        RunProcess(container, false);

                        // Post process
                        PostProcess();

                        // Reached only when transfer and post-processing succeeded; on any earlier
                        // exception the offline restore request is not ended.
                        EndOfflineRestore();

                        SetRestoreResult(container);
                    }
                    catch (Exception ex)
                    {
                        // Swallows the exception after recording it, so the repository sessions
                        // below are still closed.
                        SetRestoreState(ex);
                    }
                    finally
                    {
                        // Runs on success and failure alike so the server always receives a report
                        // with the current result.
                        SendRestorationReport(container);
                        logger.Stop(RestoreParameters.ReportsInfo.Result, RestoreParameters.TempFolder, CommunicationTransport);
                    }

                    // Sessions are closed outside the finally block; they are skipped if sending
                    // the report or stopping the logger throws.
                    container.Resolve<IClientItemsRepository>().CloseSession();
                    container.Resolve<IReportInfoRepository>().CloseSession();
                    container.Resolve<IServiceReportItemsRepository>().CloseSession();
                }
            }
            finally
            {
                // Outer finally releases progress notification and the transport even when
                // creating the child container or resolving the logger fails.
                ProgressHelper.RaiseTransferEnded();
                ProgressHelper.Dispose();
                CommunicationTransport.Dispose();
            }

            return RestorationsInfo;
        }

        /// <summary>
        /// Only refines a Success result: it compares the number of volumes listed in
        /// RestoreDiskTargets with the TransferSuccessful counter. For example, two disks with 2
        /// and 3 volumes give 5 expected; a counter of 4 downgrades the result to
        /// PartialSuccessNotAllIgnore, while any non-success result is left untouched.
        /// </summary>
        private void SetRestoreResult(IUnityContainer container)
        {
            var countingService = container.Resolve<ICountingService>();
            if (RestorationsInfo.Result != ReportResult.Success)
                return;

            // Counts the injected targets, not the converted clones, so a reserved partition added
            // for UEFI is not part of the expected total.
            var nbTotalFiles = RestoreDiskTargets.Sum(d => d.VolumeInfos.Count);
            var nbTransferedFiles = countingService.GetCounter(FileState.TransferSuccessful);
            Logger.Info($"Number of elements restored : {nbTransferedFiles}/{nbTotalFiles}");
            if (nbTotalFiles == nbTransferedFiles)
                RestorationsInfo.Result = ReportResult.Success;
            else
            {
                Logger.Warn("One or more volumes has not been restored");
                RestorationsInfo.Result = ReportResult.PartialSuccessNotAllIgnore;
            }
        }

        private void Simulate(IUnityContainer container)
        {
            var countingService = container.Resolve<ICountingService>();
            var processControl = container.Resolve<IProcessControl>();
            PhysicalDeviceManager.OpenOfflineWindows(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));

            const long size = 100;
            int volumeCount = RestoreDiskTargets.Sum(d => d.VolumeInfos.Count);
            countingService.BeginTransferTarget(size);
            ProgressHelper.StartNotification(countingService, OperationType.Restoration);
            ProgressHelper.RaiseScanResult(volumeCount, volumeCount, size * volumeCount);
            ProgressHelper.RaiseNewStep(ProgressSteps.Backup);

            for (var i = 0; i < volumeCount; i++)
            {
                countingService.CurrentProcessedFile = $"Volume {i}";

                for (var j = 0; j < size; j++)
                {
                    Thread.Sleep(100);

                    processControl.CheckStopEvents();
                    countingService.SetTransferProgress(j, size);
                    countingService.AddTransferedSize(size, 1L);
                    countingService.AddGlobalProcessed(1L);
                }

                countingService.IncrementFileCounter(FileState.TransferSuccessful);
                countingService.EndTransfer();
            }
        }


        #endregion Entry point

        #region BMR Stuff

        /// <summary>
        /// Drives disk preparation through the lazy PrepareTarget sequence, so selection updates
        /// and firmware checks for a disk happen just before that disk is modified. Afterwards it
        /// walks the snapshot's root folders to map any selection rooted on a global path to the
        /// ESP drive letter.
        /// </summary>
        private void PrepareDisks(IUnityContainer container)
        {
            var firmware = Environment.GetFirmware();

            foreach (var diskTarget in PrepareTarget(container, RestoreDiskTargets, firmware))
            {
                if (diskTarget.SourceDisk.PartitionStyle != diskTarget.TargetDisk.PartitionStyle)
                {
                    // Refuses to wipe a target that already holds partitions; only an empty disk
                    // with the wrong style is cleaned automatically.
                    if (DiskService.GetPartitions(diskTarget.TargetDisk.Guid).Any())
                        throw new InvalidOperationException("Partition style on destination disk doesn't mach requirements");

                    Logger.Warn($"Partition style on disk {diskTarget.TargetDisk.Guid} doesn't match source, disk will be cleaned");
                    DiskService.Clean(diskTarget.TargetDisk.Guid, fullClean: true, forceOfflineDisk: true, forceReadOnlyDisk: false);
                    // Marking the style Unknown forces the initialization block below to run on
                    // the freshly cleaned disk.
                    diskTarget.TargetDisk.PartitionStyle = PartitionStyle.Unknown;
                    Logger.Info($"Disk {diskTarget.TargetDisk.Guid} is cleaned");
                }

                // Signature is set by DiskService.InitializeDisk
                if (diskTarget.TargetDisk.PartitionStyle == PartitionStyle.Unknown)
                {
                    // Initializes the target with the source's dynamic flag, partition style and
                    // disk signature, so the restored disk keeps the source signature.
                    DiskService.InitializeDisk(diskTarget.TargetDisk.Guid, diskTarget.SourceDisk.IsDynamic, diskTarget.SourceDisk.PartitionStyle, diskTarget.SourceDisk.Signature);
                    Logger.Info($"Disk {diskTarget.TargetDisk.Guid} is initialized with signature {diskTarget.SourceDisk.Signature}");
                }

                // Uses the source style, which PrepareTarget has already changed to GPT for a
                // converted system disk.
                CreatePartitions(diskTarget.VolumeInfos, diskTarget.SourceDisk.PartitionStyle, diskTarget.TargetDisk);
            }

            var itemsRepository = container.Resolve<IClientItemsRepository>();
            foreach (var parent in itemsRepository.GetRoots())
            {
                Logger.Info($"Roots : {parent.FullName}");
                FindGlobalRoot(itemsRepository, parent);
            }
        }

        /// <summary>
        /// Change partition style BIOS volume to UEFI
        /// </summary>
        /// <param name="container"></param>
        /// <param name="restoreDiskTargets"></param>
        /// <param name="firmware">Firmware of computer</param>
        /// <returns></returns>
        private IEnumerable<BMRDiskPackInfo> PrepareTarget(IUnityContainer container, IEnumerable<BMRDiskPackInfo> restoreDiskTargets, Firmware firmware)
        {
            var serviceRepository = container.Resolve<IServiceReportItemsRepository>();
            Logger.Info($"Preparing to restore {(serviceRepository.IsUEFIBackup() ? Firmware.Uefi : Firmware.BIOS)} backup on {firmware} computer");

            foreach (var diskTarget in restoreDiskTargets)
            {
                // handle uefi/bios crossed restoration
                // bios to uefi prepare system disk
                if (firmware != Firmware.BIOS != serviceRepository.IsUEFIBackup())
                {
                    // Only a disk carrying the system volume is converted; other disks in a
                    // crossed restore keep their original layout.
                    if (diskTarget.VolumeInfos.Any(v => v.IsSystem))
                    {
                        if (firmware == Firmware.BIOS)
                            throw new InvalidOperationException("Cannot restore an UEFI backup on a BIOS computer");

                        _rebuildBcd = true;
                        var uefiDiskTarget = (BMRDiskPackInfo)diskTarget.Clone();
                        // GPT on the clone's source disk makes PrepareDisks compare against GPT
                        // and CreatePartitions take the GPT path for this disk.
                        uefiDiskTarget.SourceDisk.PartitionStyle = PartitionStyle.GUIDPartitionTable;

                        Logger.WarnFormat("Restore BIOS backup on UEFI computer, changing partition style to GPT");
                        // Iterating a snapshot array lets the loop insert into VolumeInfos safely;
                        // the inserted reserved partition is not visited, so it is never added to
                        // the selection.
                        foreach (var volumeInfo in uefiDiskTarget.VolumeInfos.ToArray())
                        {
                            if (volumeInfo.IsSystem)
                            {
                                volumeInfo.GptType = GptPartitionType.PARTITION_SYSTEM_GUID;
                                volumeInfo.FileSystemType = FileSystemType.Fat32;
                                // Ensure volume allocation unit
                                volumeInfo.AllocationUnit = 1024;
                                // FAT32 volume labels hold at most 11 characters, so a longer name
                                // is replaced by "System" before formatting.
                                if (volumeInfo.FriendlyName.Length > 11)
                                    volumeInfo.FriendlyName = "System";

                                Logger.Warn($"Change partition '{volumeInfo.FriendlyName}' to ESP, allocation unit {volumeInfo.AllocationUnit}");

                                // Add MSR partition (Microsoft reserved partition)
                                var reservedPartition = new VolumeInfo
                                {
                                    VolumeName = Guid.NewGuid().ToString(),
                                    Type = VolumeType.Reserved,
                                    Size = 128 * 1024 * 1024,
                                    FileSystemType = FileSystemType.Unformatted,
                                    AllocationUnit = 512,
                                    GptType = GptPartitionType.PARTITION_MSFT_RESERVED_GUID,
                                    FriendlyName = "Reserved"
                                };

                                // Add the MSR after ESP
                                uefiDiskTarget.VolumeInfos.Insert(uefiDiskTarget.VolumeInfos.IndexOf(volumeInfo) + 1, reservedPartition);
                                // The reserved partition is 128 * 1024 * 1024 = 134,217,728 bytes,
                                // placed right after the ESP so the free-space search allocates it
                                // next; CreateGptPartition does not format its type.
                                Logger.Warn($"Reserved partition added (size is {FormatHelper.FormatSizeToString((long)reservedPartition.Size)})");
                            }
                            else
                            {
                                // Every non-system volume becomes basic data, which
                                // CreateGptPartition formats and which can then receive restored
                                // data.
                                volumeInfo.GptType = GptPartitionType.PARTITION_BASIC_DATA_GUID;
                                Logger.Warn($"Change partition {volumeInfo.FriendlyName} to system basic data");
                            }

                            // Selection entries use source volume names, the same keys that
                            // CreatePartitions records in VolumeMappingBMR.
                            AddVolumeToSelection(volumeInfo.VolumeName);
                        }

                        yield return uefiDiskTarget;

                        // Skips the fall-through so the unconverted target is not also returned.
                        continue;
                    }
                }

                // nothing to do, return original target
                diskTarget.VolumeInfos.ForEach(v => AddVolumeToSelection(v.VolumeName));
                yield return diskTarget;
            }
        }

        /// <summary>
        /// Places each volume, in list order, into free space found on the disk once before any
        /// partition is created, then creates and formats it with the MBR or GPT routine. For each
        /// created volume it checks that the size matches exactly, records the system and boot
        /// volumes, maps the source volume name to the target name and stores the boot-sector
        /// hidden-sector value.
        /// </summary>
        private void CreatePartitions(IEnumerable<VolumeInfo> volumes, PartitionStyle partitionStyle, DiskInfo physicalDisk)
        {
            Logger.Info($"Start creating partitions {partitionStyle}");

            // A zero minimum keeps every free extent, however small, available to the finder.
            var freeExtents = DiskService.GetFreeExtents(physicalDisk.Guid, sizeMinimum: 0);
            var searcher = new FreeSpaceFinder(freeExtents);
            ulong offset = 0;

            Logger.Info($"Free extents on disk {physicalDisk.Guid}");
            foreach (var ext in freeExtents)
                Logger.Info($"   {ext.Offset} {ext.Size}");

            foreach (var volume in volumes)
            {
                // Fails the whole restore as soon as one volume does not fit; partitions created
                // earlier on the disk stay in place.
                if (!searcher.FindOffset(volume.Size, ref offset))
                    throw new InvalidOperationException($"Cannot find free space on disk for volume {FormatName(volume.FriendlyName)}{volume.DriveLetter}, size {volume.Size}");

                Guid volumeGuid;
                switch (partitionStyle)
                {
                    case PartitionStyle.MasterBootRecord:
                        volumeGuid = CreateMbrPartition(volume, physicalDisk, offset);
                        break;
                    case PartitionStyle.GUIDPartitionTable:
                        volumeGuid = CreateGptPartition(volume, physicalDisk, offset);
                        break;
                    default:
                        throw new InvalidOperationException($"Invalid partition style for disk {physicalDisk.FriendlyName} ({partitionStyle})");
                }

                // An empty guid from creation skips size validation, mapping and the boot-sector
                // read for that partition.
                if (volumeGuid != Guid.Empty)
                {
                    var info = DiskService.GetVolumeInfo(volumeGuid);
                    // Exact equality is required: any rounding of the requested size by the disk
                    // layer aborts the restore.
                    if (info.Size != volume.Size)
                    {
                        Logger.Error($"Requested partition size was {volume.Size}, but created target size is {info.Size}");
                        throw new InvalidOperationException("Invalid target partition size, check aligments.");
                    }

                    if (volume.IsSystem)
                    {
                        _systemVolumeName = info.VolumeName;
                        Logger.Info($"System volume found : {_systemVolumeName}");
                    }

                    if (volume.IsBoot)
                    {
                        _windowsVolume = volumeGuid;
                        _windowsVolumeName = info.VolumeName;
                        Logger.Info($"Boot volume found : {_windowsVolumeName} (VDS guid {volumeGuid})");
                    }

                    Logger.Info($"Source volume {volume.VolumeName} will be restored in target volume {info.VolumeName}");
                    // Maps the source volume name to the new target volume name so the transfer
                    // phase can redirect restored data.
                    RestoreParameters.VolumeMappingBMR.Add(volume.VolumeName, info.VolumeName);

                    var partitionBootSector = DiskService.GetPartitionBootSector(volumeGuid);
                    // Dictionary.Add throws if the same volume guid is seen twice.
                    _hiddenSectors.Add(volumeGuid, partitionBootSector.BPB.HiddenSectors);
                    Logger.Info($"Hidden sectors on boot volume {volumeGuid} : {partitionBootSector.BPB.HiddenSectors}");
                }
            }
        }

        /// <summary>
        /// Creates an MBR partition at the given offset, formats it through its volume guid, and
        /// marks it active only when it is the system volume so the BIOS boots from it.
        /// </summary>
        private Guid CreateMbrPartition(VolumeInfo dbVolume, DiskInfo physicalDisk, ulong offset)
        {
            Logger.Info($"Creating partition {FormatName(dbVolume.FriendlyName)} at offset {offset}, size is {FormatHelper.FormatSizeToString((long)dbVolume.Size)} ({dbVolume.Size} bytes){(dbVolume.IsBoot ? ", Boot " : "")}{(dbVolume.IsSystem ? ", System " : "")}");
            var volumeGuid = DiskService.CreateMbrPartition(physicalDisk.Guid, dbVolume.FileSystemType, offset, dbVolume.Size, dbVolume.IsSystem);
            Logger.Info($"Partition created successfully, volume guid is {volumeGuid}");

            Logger.Info($"Start formatting volume {FormatName(dbVolume.FriendlyName)} in {dbVolume.FileSystemType} with {dbVolume.AllocationUnit} allocation unit ");
            DiskService.FormatVolume(volumeGuid, dbVolume.FileSystemType, dbVolume.FriendlyName, dbVolume.AllocationUnit, true, true, dbVolume.CompressionSupported);
            Logger.Info("Volume formatted successfully");

            // set partition active only for system partition
            if (dbVolume.IsSystem)
            {
                DiskService.SetActivePartition(physicalDisk.Guid, offset);
                Logger.Info($"Partition at offset {offset} set active");
            }

            return volumeGuid;
        }

        /// <summary>
        /// Creates a GPT partition with the requested type and label; only system, recovery and
        /// basic data types are formatted, so a reserved partition stays raw. Formatting and
        /// drive-letter assignment address the partition by disk guid and offset rather than by the
        /// returned guid.
        /// </summary>
        private Guid CreateGptPartition(VolumeInfo dbVolume, DiskInfo physicalDisk, ulong offset)
        {
            Logger.Info($"Creating partition {FormatName(dbVolume.FriendlyName)} at offset {offset}, gpt type is {GptPartitionType.GetName(dbVolume.GptType)}, size is {FormatHelper.FormatSizeToString((long)dbVolume.Size)}{(dbVolume.IsBoot ? ", Boot " : "")}{(dbVolume.IsSystem ? ", System " : "")}");

            var partitionGuid = DiskService.CreateGptPartition(physicalDisk.Guid, dbVolume.GptType, dbVolume.FileSystemType, offset, dbVolume.Size, GptAttribute.Unknown, dbVolume.FriendlyName, Guid.Empty);
            Logger.Info($"Partition created successfully, volume guid is {partitionGuid}");

            if (dbVolume.GptType == GptPartitionType.PARTITION_SYSTEM_GUID ||
                dbVolume.GptType == GptPartitionType.PARTITION_MSFT_RECOVERY_GUID ||
                dbVolume.GptType == GptPartitionType.PARTITION_BASIC_DATA_GUID)
            {
                Logger.Info($"Start formatting volume {FormatName(dbVolume.FriendlyName)} in {dbVolume.FileSystemType} with {dbVolume.AllocationUnit} allocation unit");
                DiskService.FormatVolume(physicalDisk.Guid, offset, dbVolume.FileSystemType, dbVolume.FriendlyName, dbVolume.AllocationUnit, true, true, false);
                Logger.Info("Volume formatted successfully");

                if (dbVolume.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)
                {
                    // The ESP receives a free drive letter requested with 'S' as the starting
                    // hint; the BCD rebuild and loader copy use it.
                    _uefiSystemDriveLetter = DiskService.GetFreeDriveletter('S');
                    DiskService.AddDriveLetter(physicalDisk.Guid, offset, _uefiSystemDriveLetter);
                    Logger.Info($"System partition mount on drive {_uefiSystemDriveLetter}");
                }
                else if (dbVolume.GptType == GptPartitionType.PARTITION_MSFT_RECOVERY_GUID)
                {
                    var info = DiskService.GetVolumeInfo(physicalDisk.Guid, offset);

                    Logger.Info($"Recovery partition volume {dbVolume.VolumeName} will be restored in target volume {info.VolumeName}");
                    // Recovery partitions are mapped here from disk and offset, since the
                    // guid-based mapping in CreatePartitions depends on the returned guid.
                    RestoreParameters.VolumeMappingBMR.Add(dbVolume.VolumeName, info.VolumeName);
                }
            }

            return partitionGuid;
        }

        /// <summary>
        /// Post-transfer fixes in a required order: boot sectors first, then mounting the restored
        /// Windows volume before driver repair and BCD work that read
        /// PhysicalDeviceManager.SystemPath. Any failure is logged and rethrown so Restore records
        /// the error.
        /// </summary>
        private void PostProcess()
        {
            try
            {
                UpdateHiddenSectors();

                MapSystemVolume();

                RepairCriticalDrivers();

                RepairBootConfigurationDatabase();

                CheckUEFIBootLoader();

                PhysicalDeviceManager.SetBMRRestoreFlag();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in BMR post processing, {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Tells the server that the offline restore request read from the offline medium is
        /// finished; a failure is only logged, and the id logged stays 0 if reading it failed.
        /// </summary>
        private void EndOfflineRestore()
        {
            if (!string.IsNullOrEmpty(OfflineDriveLetter))
            {
                long restorationId = 0;
                try
                {
                    restorationId = BackupOfflineHelper.GetRestoreDemandId(OfflineDriveLetter);
                    CommunicationTransport.EndOfflineRestore(restorationId);
                    Logger.Info($"Offline restore request #{restorationId} terminated");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Cannot terminate offline restore request #{restorationId}", ex);
                }
            }
        }

        /// <summary>
        /// Assigns a free drive letter (hint 'C') to the restored boot volume and opens the offline
        /// Windows installation under it for the driver and BCD steps.
        /// </summary>
        private void MapSystemVolume()
        {
            // set boot device path
            if (_windowsVolume != Guid.Empty)
            {
                var systemDriveletter = DiskService.GetFreeDriveletter('C');
                var systemPath = $"{systemDriveletter}windows\\system32";
                DiskService.AddDriveLetter(_windowsVolume, systemDriveletter);

                PhysicalDeviceManager.OpenOfflineWindows(systemPath);
                Logger.Info($"Boot device volume mounted, system path is {systemPath}, operating system is {PhysicalDeviceManager.OperatingSystem} {(PhysicalDeviceManager.Is64Bits ? "64 bits" : "32 bits")}");
            }
        }

        /// <summary>
        /// Checks every disk controller, then every network adapter, each through RepairDevice,
        /// which logs its own failures so one device cannot stop the others.
        /// </summary>
        private void RepairCriticalDrivers()
        {
            Logger.Info($"Check critical drivers, embedded driver path is {_embeddedDriverPath}");
            foreach (var diskController in PhysicalDeviceManager.GetDiskControllers())
            {
                Logger.Info($"Found disk controller {diskController.Name}");
                RepairDevice(diskController);
            }

            foreach (var networkAdapter in PhysicalDeviceManager.GetNetworkAdapters())
            {
                Logger.Info($"Found network adapter {networkAdapter.Name}");
                RepairDevice(networkAdapter);
            }
        }

        /// <summary>
        /// Compares each volume's current hidden-sector count with the value captured at creation
        /// and rewrites the boot sector only when they differ; errors are logged per volume and the
        /// loop continues.
        /// </summary>
        private void UpdateHiddenSectors()
        {
            foreach (var hiddenSectorsByVolume in _hiddenSectors)
            {
                try
                {
                    var partitionBootSector = DiskService.GetPartitionBootSector(hiddenSectorsByVolume.Key);
                    if (partitionBootSector.BPB.HiddenSectors != hiddenSectorsByVolume.Value)
                    {
                        Logger.Info($"Hidden sectors for volume {hiddenSectorsByVolume.Key} change from {partitionBootSector.BPB.HiddenSectors} to {hiddenSectorsByVolume.Value}");
                        partitionBootSector.BPB.HiddenSectors = hiddenSectorsByVolume.Value;
                        DiskService.SetPartitionBootSector(hiddenSectorsByVolume.Key, partitionBootSector);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Cannot set hidden sectors to {hiddenSectorsByVolume.Value} for volume {hiddenSectorsByVolume.Key}", ex);
                }
            }
        }

        /// <summary>
        /// After a BIOS-to-UEFI conversion the BCD is rebuilt from the ESP and the offline system
        /// path. Otherwise each existing entry is checked: boot manager entries should point at the
        /// system volume, all others at the Windows volume.
        /// </summary>
        private void RepairBootConfigurationDatabase()
        {
            if (_rebuildBcd)
            {
                WinPe.RebuildBCD(_uefiSystemDriveLetter, PhysicalDeviceManager.SystemPath, Environment.GetFirmware() != Firmware.BIOS); Logger.Info($"Rebuild BCD for '{_windowsVolumeName}'");
            }
            else
            {
                var entries = BcdStoreManager.GetEntries();
                foreach (var entry in entries)
                {
                    var path = entry.IsBootManager ? _systemVolumeName : _windowsVolumeName;
                    // An entry needs updating when any device has an Unknown type or a path not
                    // matching the expected volume; the matched device is used only for the log
                    // message.
                    var deviceToChanged = entry.DeviceList.FirstOrDefault(d => d.Type == BcdDeviceType.Unknown || !StringExtensions.IsIdenticalPath(d.Path, BcdStoreManager.GetBcdVolumeName(path)));
                    if (deviceToChanged != null)
                    {
                        try
                        {
                            // A failed update is logged and the remaining entries are still
                            // processed.
                            BcdStoreManager.UpdateDevice(entry, BcdDeviceType.Partition, path);
                            Logger.Info($"Bcd entry {entry.Description} set to {path} (previous value was {deviceToChanged.Type} {deviceToChanged.Path})");
                        }
                        catch (Exception ex)
                        {
                            Logger.Error($"Cannot set Bcd entry {entry.Description} to {path}", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On non-BIOS firmware, copies the Microsoft boot manager to the fallback path
        /// \EFI\Boot\bootx64.efi on the ESP when the fallback is absent and the Microsoft loader
        /// exists, so firmware without a boot entry can still start Windows.
        /// </summary>
        private void CheckUEFIBootLoader()
        {
            if (Environment.GetFirmware() != Firmware.BIOS)
            {
                var uefiBootPath = $@"{_uefiSystemDriveLetter}\EFI\Boot\bootx64.efi";
                var microsoftBootPath = $@"{_uefiSystemDriveLetter}\EFI\Microsoft\Boot\bootmgfw.efi";
                if (!FileSystem.File.Exists(false, uefiBootPath) && FileSystem.File.Exists(false, microsoftBootPath))
                {
                    FileSystem.Directory.CreateDirectory(FileSystem.Path.GetDirectoryName(uefiBootPath));
                    FileSystem.File.Copy(microsoftBootPath, uefiBootPath, true);
                    Logger.Info($"Microsoft UEFI boot manager copy to {uefiBootPath}");
                }
            }
        }

        /// <summary>
        /// Acts only when the offline system lacks a driver for the device. It first tries the
        /// system's driver store, repairing the critical driver database only if needed, then the
        /// embedded driver folder, installing a match into the offline system. Otherwise it logs
        /// the device's hardware and compatible ids. All exceptions are logged, never thrown.
        /// </summary>
        private void RepairDevice(PnpDevice device)
        {
            try
            {
                if (PhysicalDeviceManager.IsDriverMissing(device.DeviceID))
                {
                    InfFileInfo driverPack;
                    DriverInfo driverInfo;

                    if (PhysicalDeviceManager.SearchInDriverStore(device, out driverPack, out driverInfo))
                    {
                        if (PhysicalDeviceManager.IsRepairNeeded())
                        {
                            Logger.Info($"Driver found in local store for device {device.Name}, repairing critical driver database");
                            PhysicalDeviceManager.RepairDriver(device.DeviceID, driverInfo.ServiceName, driverPack.ClassGuid);
                            Logger.Info($"Service name {driverInfo.ServiceName} is repaired");
                        }
                        else
                        {
                            Logger.Info($"Driver found in local store for device {device.Name}, repair is not needed");
                        }
                    }
                    else if (PhysicalDeviceManager.SearchMissingDriver(_embeddedDriverPath, device, out driverPack, out driverInfo))
                    {
                        Logger.Info($"Driver found for device {device.Name} ({driverPack.Path})");
                        WinPe.InstallDriver(driverPack.Path, PhysicalDeviceManager.SystemPath);
                        Logger.Info($"Driver version {driverPack.Version} for device {device.Name} successfully installed");
                    }
                    else
                    {
                        Logger.Warn($"No driver found for device {device.Name}");
                        Logger.Warn("Hardware id  :");
                        foreach (var hardwareId in device.HardwareId)
                        {
                            Logger.Warn($"    - {hardwareId}");
                        }
                        Logger.Warn("Compatible id  :");
                        foreach (var compatibleId in device.CompatibleID)
                        {
                            Logger.Warn($"    - {compatibleId}");
                        }
                    }
                }
                else
                {
                    Logger.Info($"Drivers for device {device.Name} already installed");
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Fail to repair device {device.Name}", ex);
            }
        }
        #endregion BMR Stuff

        /// <summary>
        /// Adds the bare-metal restore item on top of the base registrations; registering the same
        /// type again in Unity replaces any earlier IRestoreItem mapping.
        /// </summary>
        protected override void RegisterUnityObjects(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive = null)
        {
            base.RegisterUnityObjects(container, snapshotId, snapshotHash, letterDrive);
            container.RegisterType<IRestoreItem, RestoreItemBMR>();
        }

        /// <summary>
        /// Caches the snapshot database in the server temp folder under a name built from the
        /// snapshot hash; an existing file with that name is reused without being downloaded again.
        /// </summary>
        private void DownloadSnapshot()
        {
            var stringHash = BlockData.HashToString(Snapshot.Hash);
            var snapshotPath = Path.Combine(ApplicationPreferences.Server.TempFolder, $"snapshot.{stringHash}.db");

            if (!File.Exists(snapshotPath))
            {
                CommunicationTransport.GetSnapshot(Snapshot.Id, snapshotPath);
                Logger.Info($"Snapshot {Snapshot.Id} is downloaded (backup date {Snapshot.CreationDate})");
            }
        }

        /// <summary>
        /// Opens the same snapshot twice from the cached database: once as a service report bound
        /// to the offline drive letter and once as the full client item tree with no drive letter.
        /// It then migrates volume information from the client tree into the service report.
        /// </summary>
        protected override void OpenSnapshot(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive)
        {
            Logger.Info($"Open snapshot {snapshotId} from {OfflineDriveLetter ?? "online servers"}");

            var saveSetRepository = new SaveSetRepository(ApplicationPreferences.Server.TempFolder, SaveSet.Id);
            container.RegisterInstance<ISaveSetRepository>(saveSetRepository);
            var serviceItemsRepo = saveSetRepository.CreateReportFromSnapshot(snapshotHash, snapshotId, lockedSnapshot: false, 
                driveLetter: letterDrive);
            container.RegisterInstance<IServiceItemsRepository>(serviceItemsRepo);
            // Registered under both the interface and its concrete type so either can be resolved
            // from this container.
            container.RegisterInstance(serviceItemsRepo);

            // full client items
            IClientItemsRepository itemsRepository = saveSetRepository.OpenSnapshot(snapshotHash, snapshotId, lockedSnapshot: false, driveLetter: null);
            container.RegisterInstance(itemsRepository);

            // update offline drives
            serviceItemsRepo.MigrateVolumes(itemsRepository);

            container.RegisterInstance(saveSetRepository.GetReportInfoRepository());
        }

        /// <summary>
        /// Adds a volume-typed selection entry for the given source volume name; duplicates are not
        /// checked.
        /// </summary>
        private void AddVolumeToSelection(string path)
        {
            RestoreParameters.Options.Selection.Add(new SelectionItem
            {
                ItemPath = path,
                Type = FileAttributeType.Volume
            });

            Logger.Info($"Volume {path} added to selection");
        }

        /// <summary>
        /// Depth-first search through restorable folders: the first item whose path has a global
        /// root maps that root to the ESP drive letter and ends the search at that level, skipping
        /// its later siblings. Items without one are searched recursively, and null entries are
        /// skipped.
        /// </summary>
        private void FindGlobalRoot(IClientItemsRepository itemsRepository, IDirectoryInfo parent)
        {
            foreach (var itemInfo in itemsRepository.GetRestorableFoldersByParentId(parent.Id))
            {
                if (itemInfo == null)
                    continue;
                // get real path root (save set root when selection is mapped to a physical drive)
                var root = FileSystem.Path.GetGlobalPathRoot(itemInfo.FullName);
                if (!String.IsNullOrEmpty(root))
                {
                    Logger.Info($"Selection path {root} mapped to system drive {_uefiSystemDriveLetter}");
                    RestoreParameters.VolumeMappingBMR.Add(root, _uefiSystemDriveLetter);
                    return;
                }

                // not a mapping selection, check sub items
                FindGlobalRoot(itemsRepository, itemInfo);
            }
        }

        #region Utility Methods

        /// <summary>
        /// Formats a name for log messages: null or empty gives "noname", otherwise the name is
        /// quoted, so Data becomes 'Data'.
        /// </summary>
        private string FormatName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return "noname";

            return $"'{name}'";
        }
        #endregion

        /// <summary>
        /// Empty override: this process raises no system tray notifications.
        /// </summary>
        protected override void RaiseSysTrayEvent(string message)
        {
        }
    }
}
