/*
 * Restores a snapshot onto bare physical disks and then makes the restored Windows installation
 * bootable. Restore runs the steps in order: Initialize builds progress reporting, restore
 * parameters and the snapshot repositories; DownloadSnapshot fetches the snapshot database;
 * PrepareDisks cleans, initializes and partitions each target disk; RunProcess restores the
 * volumes; PostProcess repairs the restored system. The fields filled while partitions are created
 * (system and boot volume names, boot volume guid, ESP drive letter, hidden-sector values) are
 * read later by the post-processing steps. PrepareTarget also sets _rebuildBcd and the volume
 * selection, and VolumeMappingBMR is filled before RunProcess is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarraLia.Business.Logs;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.BCD;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Protocols.Data;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Utils.Extensions.Core;
using GarraLia.DataAccess;
using Unity;

namespace GarraLia.Business.Process
{
    /// <summary>
    /// Bare-metal restoration built on RestorationProcessBase. Its collaborators are set by Unity
    /// property injection, and Restore is the only public entry point.
    /// </summary>
    public class RestorationProcessBMR : RestorationProcessBase
    {
        /// <summary>
        /// Set by PrepareTarget when a BIOS backup is converted to GPT for a UEFI machine. When
        /// set, RepairBootConfigurationDatabase rebuilds the store instead of patching its existing
        /// entries.
        /// </summary>
        private bool _rebuildBcd;
        /// <summary>
        /// Kept so that Initialize can route progress events to the caller's RaiseRestoreProgress.
        /// </summary>
        private IMessage _client;
        /// <summary>
        /// Letter mounted on a freshly formatted EFI system partition by CreateGptPartition. It
        /// stays null when no such partition is created, for example on MBR restores. It is read by
        /// the BCD rebuild, the UEFI loader check and FindGlobalRoot.
        /// </summary>
        private string _uefiSystemDriveLetter;
        /// <summary>
        /// The "Drivers" folder under Program Files of the running environment. RepairDevice
        /// searches it when the offline driver store has no match.
        /// </summary>
        private readonly string _embeddedDriverPath;
        /// <summary>
        /// Target volume name of the partition created from the source system volume. Boot manager
        /// BCD entries are pointed at it.
        /// </summary>
        private string _systemVolumeName;
        private string _windowsVolumeName;
        /// <summary>
        /// VDS guid of the partition created from the source boot volume. Guid.Empty means no boot
        /// volume was created, and MapSystemVolume then mounts nothing.
        /// </summary>
        private Guid _windowsVolume;
        /// <summary>
        /// Hidden-sectors value read from each new partition's boot sector right after it is
        /// created, keyed by volume guid. UpdateHiddenSectors writes a value back if the restore
        /// changed it. Adding the same guid twice throws.
        /// </summary>
        private readonly Dictionary<Guid, uint> _hiddenSectors;

        /// <summary>
        /// SaveSet and Snapshot identify what is restored; the snapshot's Id and Hash locate its
        /// database.
        /// </summary>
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
        /// When non-empty, the snapshot is read from this offline drive, and EndOfflineRestore
        /// closes the matching offline request.
        /// </summary>
        [Dependency("BMR Offline Path")]
        public string OfflineDriveLetter { get; set; }

        /// <summary>
        /// Source and target disk pairs with the volumes to recreate. Partitions are created in the
        /// order of each VolumeInfos list.
        /// </summary>
        [Dependency("BMR restore disk targets")]
        public List<BMRDiskPackInfo> RestoreDiskTargets { get; set; }

        /// <summary>
        /// Only stores the container and sets up fields. Injected properties are assigned after
        /// construction, so nothing here can use them.
        /// </summary>
        public RestorationProcessBMR(IUnityContainer mainContainer)
        {
            MainContainer = mainContainer;
            _hiddenSectors = new Dictionary<Guid, uint>();
            _embeddedDriverPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), "Drivers");
        }

        /// <summary>
        /// Runs the whole BMR restore inside a child container and returns RestorationsInfo.
        /// Exceptions from the restore steps are recorded by SetRestoreState instead of
        /// propagating. When a step fails, the steps after it, including post-processing, are
        /// skipped.
        /// </summary>
        public ReportInfo Restore(IMessage client)
        {
            _client = client;
            try
            {
                using (var childContainer = MainContainer.CreateChildContainer())
                {
                    // Started before any restore step so the log covers the whole run. It is
                    // stopped in the finally block with the final result.
                    var processLogSender = childContainer.Resolve<ProcessLogSender>();
                    processLogSender.Start(OperationType.Restore, SaveSet, SoftwareInfo.Version);
                    try
                    {
                        // Must come first: it creates ProgressHelper and RestoreParameters and
                        // registers the repositories and the transport that every later step
                        // resolves.
                        Initialize(childContainer);
                        ProgressHelper.RaiseNewStep(ProgressSteps.None);

                        CreateReport(childContainer);

                        //download snapshot
                        DownloadSnapshot(childContainer);

                        // Runs before RunProcess because it fills the volume selection and
                        // VolumeMappingBMR that the restore is driven by.
                        PrepareDisks(childContainer);
                        RunProcess(childContainer, false);
                        // Works on the files written by RunProcess, so it must follow it.
                        PostProcess();
                        EndOfflineRestore();
                        // Runs last, so only a run that reached RESULT_FINISHED is refined.
                        SetRestoreResult(childContainer);
                    }
                    catch (Exception ex)
                    {
                        SetRestoreState(ex);
                    }
                    finally
                    {
                        // The report is sent whether the restore succeeded or failed.
                        SendRestorationReport(childContainer);
                        processLogSender.Stop(RestoreParameters.ReportsInfo.Result, RestoreParameters.TempFolder, CommunicationTransport);
                    }

                    // Repository sessions are closed only after the report and the log sender are
                    // done.
                    childContainer.Resolve<IClientItemsRepository>().CloseSession();
                    childContainer.Resolve<IReportInfoRepository>().CloseSession();
                    childContainer.Resolve<IServiceReportItemsRepository>().CloseSession();
                }
            }
            finally
            {
                // Progress and transport are released even when the container work throws.
                ProgressHelper.RaiseTransferEnded();
                ProgressHelper.Dispose();
                CommunicationTransport.Dispose();
            }
            return RestorationsInfo;
        }

        /// <summary>
        /// Turns RESULT_FINISHED into one of two completion results by comparing counters. For
        /// example, 3 scanned and 3 done gives TRANSFERT_COMPLETED, while 3 scanned and 2 done
        /// gives COMPLETED_BUT_ERROR_DETECTED. Any other result is left unchanged.
        /// </summary>
        private void SetRestoreResult(IUnityContainer container)
        {
            var countingService = container.Resolve<ICountingService>();
            if (RestorationsInfo.Result == ReportResult.RESULT_FINISHED)
            {
                var nbFiles = countingService.GetCounter(FileState.SCANNED);
                var nbFilesTransfered = countingService.GetCounter(FileState.DONE);
                _logger.Info($"Number of elements restored : {nbFilesTransfered}/{nbFiles}");

                if (nbFiles == nbFilesTransfered)
                {
                    RestorationsInfo.Result = ReportResult.RESULT_TRANSFERT_COMPLETED;
                }
                else
                {
                    _logger.Warn("One or more volumes has not been restored");
                    RestorationsInfo.Result = ReportResult.RESULT_TRANSFERT_COMPLETED_BUT_ERROR_DETECTED;
                }
            }
        }

        /// <summary>
        /// Feeds fake progress through the counting service without touching any disk. Each target
        /// volume gets 100 steps of 100 ms, so 3 volumes take about 30 s and report 300 transfer
        /// units. CheckStopEvents lets a stop request interrupt the loop.
        /// </summary>
        private void Simulate(IUnityContainer container)
        {
            var counting = container.Resolve<ICountingService>();
            var processControl = container.Resolve<IProcessControl>();
            // Opens the running system's own System32 as the offline Windows, since no restored
            // volume exists here.
            PhysicalDeviceManager.OpenOfflineWindows(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));

            const long total = 100;
            var nbTotal = RestoreDiskTargets.Sum(d => d.VolumeInfos.Count);
            counting.BeginTransferTarget(total);
            ProgressHelper.StartNotification(counting, OperationType.Restore);
            ProgressHelper.RaiseScanResult(nbTotal, nbTotal, total * nbTotal);
            ProgressHelper.RaiseNewStep(ProgressSteps.Restore);

            for (var i = 0; i < nbTotal; i++)
            {
                counting.CurrentProcessedFile = $"Volume {i}";
                for (var j = 0; j < total; j++)
                {
                    Thread.Sleep(100);
                    processControl.CheckStopEvents();

                    counting.SetTransferProgress(j, total);
                    counting.AddTransferedSize(total, 1);
                    counting.AddGlobalProcessed(1);
                }
                counting.IncrementFileCounter(FileState.DONE);
                counting.EndTransfer(false);
            }
        }

        /// <summary>
        /// Selection and Filters start empty. AddVolumeToSelection fills the selection as disks are
        /// prepared. ReportsInfo is the same RestorationsInfo object that Restore returns.
        /// </summary>
        private void Initialize(IUnityContainer container)
        {
            ProgressHandler handler = _client.RaiseRestoreProgress;
            ProgressHelper = new ProgressEventHelper(this, OperationType.Restore, handler);

            var options = new RestoreOptions
            {
                RestoreRule = RestoreRule.RESTORE_WITH_DIRECTORIES,
                IsManualPath = true,
                Selection = new List<ISelectionItem>(),
                Filters = new List<ISelectionFilter>()
            };

            RestoreParameters = new RestoreParameters(options)
            {
                ReportsInfo = RestorationsInfo,
                TempFolder = container.Resolve<IPreferencesManager>().ServerPref.TempFolder,
                IsDiagnostics = false,
                VolumeMappingBMR = new Dictionary<string, string>(),
                IsRestoreSelection = true
            };

            // Must follow the creation of RestoreParameters, because the override assigns
            // RestoreParameters.CommunicationTransport before the next line asks that transport
            // for the save set config.
            RegisterUnityObjects(container, MainContainer.Resolve<IHttpProtocolProvider>(), Snapshot.Id, Snapshot.Hash, OfflineDriveLetter);
            SaveSet.Config = CommunicationTransport.GetSaveSetConfig(out _);

            _logger.Info("Restore parameters are initialized");
        }

        /// <summary>
        /// Prepares every target disk, then maps the snapshot's global path roots to the ESP
        /// letter.
        /// </summary>
        private void PrepareDisks(IUnityContainer container)
        {
            var firmware = Environment.GetFirmware();
            // PrepareTarget is an iterator, so each disk's conversion and selection additions
            // happen one at a time as this loop advances.
            foreach (var restoreTarget in PrepareTarget(container, RestoreDiskTargets, firmware))
            {

                // A partition style mismatch is repaired only on a disk with no partitions; a disk
                // that has partitions aborts the restore. For example, a source converted to GPT
                // and an empty MBR target is cleaned, marked Unknown, then initialized as GPT.
                if (restoreTarget.SourceDisk.PartitionStyle != restoreTarget.TargetDisk.PartitionStyle)
                {
                    if (!DiskService.GetPartitions(restoreTarget.TargetDisk.Guid).Any())
                    {
                        _logger.Warn(
                            $"Partition style on disk {restoreTarget.TargetDisk.Guid} doesn't match source, disk will be cleaned");
                        DiskService.Clean(restoreTarget.TargetDisk.Guid, true, true);
                        // Marking the disk Unknown makes the block below initialize it.
                        restoreTarget.TargetDisk.PartitionStyle = PartitionStyle.Unknown;
                        _logger.Info($"Disk {restoreTarget.TargetDisk.Guid} is cleaned");
                    }
                    else
                    {
                        throw new InvalidOperationException("Partition style on destination disk doesn't mach requirements");
                    }
                }

                if (restoreTarget.TargetDisk.PartitionStyle == PartitionStyle.Unknown)
                {
                    // The target takes the source's dynamic flag, partition style and disk
                    // signature.
                    DiskService.InitializeDisk(restoreTarget.TargetDisk.Guid, restoreTarget.SourceDisk.IsDynamic,
                        restoreTarget.SourceDisk.PartitionStyle, restoreTarget.SourceDisk.Signature);
                    _logger.Info(
                        $"Disk {restoreTarget.TargetDisk.Guid} is initialized with signature {restoreTarget.SourceDisk.Signature}");
                }

                CreatePartitions(restoreTarget.VolumeInfos, restoreTarget.SourceDisk.PartitionStyle, restoreTarget.TargetDisk);
            }

            // After partitioning, walks the snapshot's folder tree from each root so that any
            // global path root is mapped to the ESP letter.
            var itemsRepository = container.Resolve<IClientItemsRepository>();
            foreach (var root in itemsRepository.GetRoots())
            {
                _logger.Info("Roots : " + root.FullName);
                FindGlobalRoot(itemsRepository, root);
            }
        }


        /// <summary>
        /// Yields each target as it will be partitioned. The check compares "machine is UEFI" with
        /// "backup is UEFI". A BIOS backup on a UEFI machine gives true != false, and its system
        /// disk is converted. A UEFI backup on a BIOS machine gives false != true, and its system
        /// disk throws. Disks without a system volume pass unchanged.
        /// </summary>
        private IEnumerable<BMRDiskPackInfo> PrepareTarget(IUnityContainer container, IEnumerable<BMRDiskPackInfo> restoreDiskTargets, Firmware firmware)
        {
            var serviceRepository = container.Resolve<IServiceReportItemsRepository>();
            _logger.Info($"Preparing to restore {(serviceRepository.IsUEFIBackup() ? Firmware.UEFI : Firmware.BIOS)} backup on {firmware} computer");
            foreach (var restoreDiskTarget in restoreDiskTargets)
            {
                if ((firmware != Firmware.BIOS) != serviceRepository.IsUEFIBackup())
                {
                    if (restoreDiskTarget.VolumeInfos.Any(v => v.IsSystem))
                    {
                        if(firmware == Firmware.BIOS)
                            throw new InvalidOperationException("Cannot restore an UEFI backup on a BIOS computer");

                        _rebuildBcd = true;

                        // The converted layout is built on the clone, and the clone is what gets
                        // yielded and partitioned.
                        var source = (BMRDiskPackInfo)restoreDiskTarget.Clone();
                        source.SourceDisk.PartitionStyle = PartitionStyle.GPT;

                        _logger.Warn("Restore BIOS backup on UEFI computer, changing partition style to GPT");
                        // Iterates a copy because Insert below changes source.VolumeInfos, and
                        // enumerating a list while it changes throws.
                        foreach (var volume in source.VolumeInfos.ToArray())
                        {
                            if (volume.IsSystem)
                            {
                                //SYSTEM volume
                                volume.GptType = GptPartitionType.PARTITION_SYSTEM_GUID;
                                volume.FileSystemType = FileSystemType.FAT32;
                                // The converted system partition becomes the ESP with a 1024-byte
                                // allocation unit and a FAT32 file system type. Whether it is
                                // formatted is decided in CreateGptPartition.
                                volume.AllocationUnit = 1024;
                                // FAT32 volume labels hold at most 11 characters, so a longer name
                                // is replaced by "System".
                                volume.FriendlyName = volume.FriendlyName.Length > 11 ? "System" : volume.FriendlyName;
                                _logger.Warn($"Change partition '{volume.FriendlyName}' to ESP, allocation unit {volume.AllocationUnit}");

                                // A 128 MiB (134,217,728 bytes) Microsoft reserved partition is
                                // inserted right after the ESP. CreateGptPartition does not format
                                // it, because its GPT type is not one it formats. It is not added
                                // to the selection, because the iterated array does not contain
                                // it.
                                var efiReservedVolume = new VolumeInfo
                                {
                                    VolumeName = Guid.NewGuid().ToString(),
                                    Type = VolumeType.Striped,
                                    Size = 128*1024*1024,
                                    FileSystemType = FileSystemType.NONE,
                                    AllocationUnit = 512,
                                    GptType = GptPartitionType.PARTITION_MSFT_RESERVED_GUID,
                                    FriendlyName = "Reserved"
                                };
                                source.VolumeInfos.Insert(source.VolumeInfos.IndexOf(volume) + 1, efiReservedVolume);
                                _logger.Warn($"Reserved partition added (size is {FormatHelper.FormatSizeToString((long)efiReservedVolume.Size)})");
                            }
                            else
                            {
                                volume.GptType = GptPartitionType.PARTITION_BASIC_DATA_GUID;
                                _logger.Warn($"Change partition {volume.FriendlyName} to system basic data");
                            }
                            // Each original volume is selected by its source name, whether it is
                            // converted to ESP or to basic data.
                            AddVolumeToSelection(volume.VolumeName);
                        }
                        yield return source;
                        continue;
                    }
                }
                // Unconverted targets keep their layout and have all their volumes selected.
                restoreDiskTarget.VolumeInfos.ForEach(v => AddVolumeToSelection(v.VolumeName));
                yield return restoreDiskTarget;
            }
        }

        /// <summary>
        /// Creates the partitions in list order in the free extents of the disk. Each created
        /// partition is checked for exact size, recorded in the volume mapping and has its boot
        /// sector's hidden sectors captured. A Guid.Empty result from the create call skips those
        /// steps for that partition.
        /// </summary>
        private void CreatePartitions(IEnumerable<VolumeInfo> volumes, PartitionStyle partitionStyle, DiskInfo physicalDisk)
        {
            _logger.Info($"Start creating partitions {partitionStyle}");

            var extents = DiskService.GetFreeExtents(physicalDisk.Guid);
            var finder = new FreeSpaceFinder(extents);
            // Passed by ref, so FindOffset writes the offset chosen for each volume here.
            var offset = 0ul;

            _logger.Info($"Free extents on disk {physicalDisk.Guid}");
            foreach (var extent in extents)
            {
                _logger.Info($"   {extent.Offset} {extent.Size}");
            }

            foreach (var volume in volumes)
            {
                // Fails the restore as soon as a volume does not fit into the remaining free
                // space.
                if (!finder.FindOffset(volume.Size, ref offset))
                {
                    throw new InvalidOperationException(
                        $"Cannot find free space on disk for volume {FormatName(volume.FriendlyName)}{volume.DriveLetter}, size {volume.Size}");
                }
                Guid newVolumeGuid;
                switch (partitionStyle)
                {
                    case PartitionStyle.MBR:
                        newVolumeGuid = CreateMbrPartition(volume, physicalDisk, offset);
                        break;
                    case PartitionStyle.GPT:
                        newVolumeGuid = CreateGptPartition(volume, physicalDisk, offset);
                        break;
                    default:
                        throw new InvalidOperationException(
                            $"Invalid partition style for disk {physicalDisk.FriendlyName} ({partitionStyle})");
                }

                if (newVolumeGuid != Guid.Empty)
                {
                    //Check created volume size
                    var targetVolume = DiskService.GetVolumeInfo(newVolumeGuid);
                    // Any difference from the source size aborts the restore, even a few bytes
                    // lost to alignment.
                    if (targetVolume.Size != volume.Size)
                    {
                        _logger.Error(
                            $"Requested partition size was {volume.Size}, but created target size is {targetVolume.Size}");
                        throw new InvalidOperationException("Invalid target partition size, check aligments.");
                    }

                    if (volume.IsSystem)
                    {
                        _systemVolumeName = targetVolume.VolumeName;
                        _logger.Info($"System volume found : {_systemVolumeName}");
                    }
                    if(volume.IsBoot)
                    {
                        _windowsVolume = newVolumeGuid;
                        _windowsVolumeName = targetVolume.VolumeName;
                        _logger.Info($"Boot volume found : {_windowsVolumeName} (VDS guid {newVolumeGuid})");
                    }

                    _logger.Info($"Source volume {volume.VolumeName} will be restored in target volume {targetVolume.VolumeName}");
                    // The first mapping for a source name wins. A recovery partition's mapping is
                    // already added inside CreateGptPartition.
                    if (!RestoreParameters.VolumeMappingBMR.ContainsKey(volume.VolumeName))
                    {
                        RestoreParameters.VolumeMappingBMR.Add(volume.VolumeName, targetVolume.VolumeName);
                    }

                    //Get partition bootsector for hidden sector
                    var partitionBootSector = DiskService.GetPartitionBootSector(newVolumeGuid);
                    //Save original hidden sector value
                    _hiddenSectors.Add(newVolumeGuid, partitionBootSector.BPB.HiddenSectors);
                    _logger.Info($"Hidden sectors on boot volume {newVolumeGuid} : {partitionBootSector.BPB.HiddenSectors}");
                }
            }
        }

        /// <summary>
        /// Creates and formats one MBR partition. A system volume's partition is then set active so
        /// that BIOS firmware boots from it.
        /// </summary>
        private Guid CreateMbrPartition(VolumeInfo dbVolume, DiskInfo physicalDisk, ulong offset)
        {
            _logger.Info($"Creating partition {FormatName(dbVolume.FriendlyName)} at offset {offset}, size is {FormatHelper.FormatSizeToString((long)dbVolume.Size)} ({dbVolume.Size} bytes)" + (dbVolume.IsBoot ? ", Boot " : "") + (dbVolume.IsSystem ? ", System " : ""));
            var volumeGuid = DiskService.CreateMbrPartition(physicalDisk.Guid, dbVolume.FileSystemType, offset, dbVolume.Size, dbVolume.IsSystem);
            _logger.Info($"Partition created successfully, volume guid is {volumeGuid}");

            _logger.Info($"Start formatting volume {FormatName(dbVolume.FriendlyName)} in {dbVolume.FileSystemType} with {dbVolume.AllocationUnit} allocation unit ");
            DiskService.FormatVolume(volumeGuid, dbVolume.FileSystemType, dbVolume.FriendlyName, dbVolume.AllocationUnit, true, true, dbVolume.CompressionSupported);
            _logger.Info("Volume formatted successfully");

            //activate partition if system
            if (dbVolume.IsSystem)
            {
                DiskService.SetActivePartition(physicalDisk.Guid, offset);
                _logger.Info($"Partition at offset {offset} set active");
            }
            return volumeGuid;
        }

        /// <summary>
        /// Creates one GPT partition. Only system, recovery and basic data types are formatted; any
        /// other type, such as the reserved partition, returns unformatted. Formatting addresses
        /// the partition by disk guid and offset.
        /// </summary>
        private Guid CreateGptPartition(VolumeInfo dbVolume, DiskInfo physicalDisk, ulong offset)
        {
            _logger.Info(
                $"Creating partition {FormatName(dbVolume.FriendlyName)} at offset {offset}, gpt type is {GptPartitionType.GetName(dbVolume.GptType)}, size is {FormatHelper.FormatSizeToString((long)dbVolume.Size)}" +
                (dbVolume.IsBoot ? ", Boot " : "") + (dbVolume.IsSystem ? ", System " : ""));
            var volumeGuid = DiskService.CreateGptPartition(physicalDisk.Guid, dbVolume.GptType, dbVolume.FileSystemType,
                offset, dbVolume.Size, GptAttribute.None, dbVolume.FriendlyName);

            _logger.Info($"Partition created successfully, volume guid is {volumeGuid}");
            if (dbVolume.GptType != GptPartitionType.PARTITION_SYSTEM_GUID &&
                dbVolume.GptType != GptPartitionType.PARTITION_MSFT_RECOVERY_GUID &&
                dbVolume.GptType != GptPartitionType.PARTITION_BASIC_DATA_GUID)
                return volumeGuid;

            _logger.Info(
                $"Start formatting volume {FormatName(dbVolume.FriendlyName)} in {dbVolume.FileSystemType} with {dbVolume.AllocationUnit} allocation unit");
            DiskService.FormatVolume(physicalDisk.Guid, offset, dbVolume.FileSystemType, dbVolume.FriendlyName, dbVolume.AllocationUnit, true, true);
            _logger.Info("Volume formatted successfully");
            if (dbVolume.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)
            {
                // The ESP gets a free letter from GetFreeDriveletter('S'), which later BCD and
                // loader steps use to reach it.
                _uefiSystemDriveLetter = DiskService.GetFreeDriveletter('S');
                DiskService.AddDriveLetter(physicalDisk.Guid, offset, _uefiSystemDriveLetter);
                _logger.Info($"System partition mount on drive {_uefiSystemDriveLetter}");
            }else if(dbVolume.GptType == GptPartitionType.PARTITION_MSFT_RECOVERY_GUID)
            {
                // The volume is resolved by disk and offset to record the recovery partition's
                // target name.
                var targetVolume = DiskService.GetVolumeInfo(physicalDisk.Guid, offset);
                _logger.Info($"Recovery partition volume {dbVolume.VolumeName} will be restored in target volume {targetVolume.VolumeName}");
                if (!RestoreParameters.VolumeMappingBMR.ContainsKey(dbVolume.VolumeName))
                {
                    RestoreParameters.VolumeMappingBMR.Add(dbVolume.VolumeName, targetVolume.VolumeName);
                }
            }
            return volumeGuid;
        }

        /// <summary>
        /// Hidden sectors are restored first. MapSystemVolume then opens the restored Windows,
        /// which the driver and BCD steps work on through PhysicalDeviceManager. The restore flag
        /// is set only when every step succeeded, and errors are logged and rethrown so Restore
        /// records the failure.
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
                _logger.Error(ex, $"Error in BMR post processing, {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Closes the offline request only for offline restores. A failure is logged but does not
        /// change the result; the logged id stays 0 if the id lookup itself failed.
        /// </summary>
        private void EndOfflineRestore()
        {
            if (!string.IsNullOrEmpty(OfflineDriveLetter))
            {
                var id = 0L;
                try
                {
                    id = MainContainer.Resolve<BackupOfflineHelper>().GetRestoreDemandId(OfflineDriveLetter);
                    CommunicationTransport.EndOfflineRestore(id);
                    _logger.Info($"Offline restore request #{id} terminated");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Cannot terminate offline restore request #{id}");
                }
            }
        }

        /// <summary>
        /// Mounts the restored boot volume on a free letter found from 'C' and opens its System32
        /// as the offline Windows. Nothing is mounted or opened when no boot volume was created.
        /// </summary>
        private void MapSystemVolume()
        {
            if (_windowsVolume != Guid.Empty)
            {
                var letter = DiskService.GetFreeDriveletter('C');
                var path = letter + @"windows\system32";
                DiskService.AddDriveLetter(_windowsVolume, letter);
                PhysicalDeviceManager.OpenOfflineWindows(path);
                _logger.Info($"Boot device volume mounted, system path is {path}, operating system is {PhysicalDeviceManager.OperatingSystem} {(PhysicalDeviceManager.Is64Bits ? "64 bits" : "32 bits")}");
            }
        }

        /// <summary>
        /// Checks disk controllers and network adapters. RepairDevice catches each device's errors,
        /// so one failure does not stop the others.
        /// </summary>
        private void RepairCriticalDrivers()
        {
            _logger.Info("Check critical drivers, embedded driver path is " + _embeddedDriverPath);
            foreach (var device in PhysicalDeviceManager.GetDiskControllers())
            {
                _logger.Info("Found disk controller " + device.Name);
                RepairDevice(device);
            }

            foreach (var device in PhysicalDeviceManager.GetNetworkAdapters())
            {
                _logger.Info("Found network adapter " + device.Name);
                RepairDevice(device);
            }
        }

        /// <summary>
        /// Compares each partition's current hidden-sectors value with the one captured at creation
        /// and writes back any change. A failure on one volume is logged and the loop moves on.
        /// </summary>
        private void UpdateHiddenSectors()
        {
            foreach (var pair in _hiddenSectors)
            {
                try
                {
                    var partitionBootSector = DiskService.GetPartitionBootSector(pair.Key);
                    if (partitionBootSector.BPB.HiddenSectors != pair.Value)
                    {
                        _logger.Info(
                            $"Hidden sectors for volume {pair.Key} change from {partitionBootSector.BPB.HiddenSectors} to {pair.Value}");
                        partitionBootSector.BPB.HiddenSectors = pair.Value;
                        DiskService.SetPartitionBootSector(pair.Key, partitionBootSector);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"Cannot set hidden sectors to {pair.Value} for volume {pair.Key}");
                }
            }
        }

        /// <summary>
        /// After a BIOS-to-UEFI conversion, the whole store is rebuilt from the ESP letter and the
        /// system path. Otherwise each entry is patched: boot manager entries go to the system
        /// volume and the others to the Windows volume. An entry is updated when any device is of
        /// Integer type or has a path other than the target's BCD volume name.
        /// </summary>
        private void RepairBootConfigurationDatabase()
        {
            if(_rebuildBcd)
            {
                WinPe.RebuildBCD(_uefiSystemDriveLetter, PhysicalDeviceManager.SystemPath, Environment.GetFirmware() != Firmware.BIOS);
                _logger.Info($"Rebuild BCD for '{_windowsVolumeName}'");
                return;
            }

            foreach (var bcdEntry in BcdStoreManager.GetEntries())
            {
                var volume = bcdEntry.IsBootManager ? _systemVolumeName : _windowsVolumeName;

                var currentDevice =
                    bcdEntry.DeviceList.FirstOrDefault(
                        d =>
                            d.Type == BcdDeviceType.Integer ||
                            !d.Path.PathEquals(BcdStoreManager.GetBcdVolumeName(volume)));
                if (currentDevice != null)
                {
                    try
                    {
                        BcdStoreManager.UpdateDevice(bcdEntry, BcdDeviceType.Partition, volume);
                        _logger.Info(
                            $"Bcd entry {bcdEntry.Description} set to {volume} (previous value was {currentDevice.Type} {currentDevice.Path})");
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Cannot set Bcd entry " + bcdEntry.Description + " to " + volume);
                    }
                }
            }
        }

        /// <summary>
        /// On UEFI machines, copies the Windows boot manager to the fallback path
        /// \EFI\Boot\bootx64.efi when the fallback is missing and the boot manager exists. An
        /// existing fallback is left as it is.
        /// </summary>
        private void CheckUEFIBootLoader()
        {
            if (Environment.GetFirmware() != Firmware.BIOS)
            {
                var defaultBoot = _uefiSystemDriveLetter + "\\EFI\\Boot\\bootx64.efi";
                var windowsBoot = _uefiSystemDriveLetter + "\\EFI\\Microsoft\\Boot\\bootmgfw.efi";

                if (!FileSystem.File.Exists(false, defaultBoot) && FileSystem.File.Exists(false, windowsBoot))
                {
                    FileSystem.Directory.CreateDirectory(FileSystem.Path.GetDirectoryName(defaultBoot));
                    FileSystem.File.Copy(windowsBoot, defaultBoot, true);
                    _logger.Info("Microsoft UEFI boot manager copy to " + defaultBoot);
                }
            }
        }

        /// <summary>
        /// Tries three sources in order for a device with a missing driver. First the offline
        /// driver store, with the driver database repaired only if needed. Next the embedded driver
        /// folder, whose driver is installed into the restored Windows. Otherwise the device's
        /// hardware and compatible IDs are logged. Errors are logged, not thrown.
        /// </summary>
        private void RepairDevice(PnpDevice device)
        {
            try
            {
                if (PhysicalDeviceManager.IsDriverMissing(device.DeviceID))
                {
                    InfFileInfo driverFile;
                    DriverInfo driverService;
                    if (PhysicalDeviceManager.SearchInDriverStore(device, out driverFile, out driverService))
                    {
                        if (PhysicalDeviceManager.IsRepairNeeded())
                        {
                            _logger.Info("Driver found in local store for device " + device.Name + ", repairing critical driver database");
                            PhysicalDeviceManager.RepairDriver(device.DeviceID, driverService.ServiceName, driverFile.ClassGuid);
                            _logger.Info("Service name " + driverService.ServiceName + " is repaired");
                        }
                        else
                        {
                            _logger.Info("Driver found in local store for device " + device.Name + ", repair is not needed");
                        }
                    }
                    else if (PhysicalDeviceManager.SearchMissingDriver(_embeddedDriverPath, device, out driverFile, out driverService))
                    {
                        _logger.Info("Driver found for device " + device.Name + " (" + driverFile.Path + ")");
                        WinPe.InstallDriver(driverFile.Path, PhysicalDeviceManager.SystemPath);
                        _logger.Info($"Driver version {driverFile.Version} for device {device.Name} successfully installed");
                    }
                    else
                    {
                        _logger.Warn("No driver found for device " + device.Name);
                        _logger.Warn("Hardware id  :");
                        foreach (var hid in device.HardwareId)
                        {
                            _logger.Warn("    - " + hid);
                        }
                        _logger.Warn("Compatible id  :");
                        foreach (var cid in device.CompatibleID)
                        {
                            _logger.Warn("    - " + cid);
                        }
                    }
                }
                else
                {
                    _logger.Info("Drivers for device " + device.Name + " already installed");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Fail to repair device " + device.Name);
            }
        }

        /// <summary>
        /// Adds the BMR restore item type and creates the transport, reading from the offline drive
        /// or local path when one is set. It then opens the snapshot repositories in the container.
        /// </summary>
        protected override void RegisterUnityObjects(IUnityContainer container, IHttpProtocolProvider mainProtocolProvider, long snapshotId, byte[] snapshotHash, string letterDrive = null)
        {
            base.RegisterUnityObjects(container, mainProtocolProvider, snapshotId, snapshotHash, letterDrive);

            container.RegisterType<IRestoreItem, RestoreItemBMR>();

            RestoreParameters.CommunicationTransport = CreateRestoreComProvider(container, mainProtocolProvider, SaveSet, OfflineDriveLetter, LocalStoragePath, false, null);
            container.RegisterInstance<ICommProvider>(RestoreParameters.CommunicationTransport);

            OpenSnapshot(container, snapshotId, snapshotHash, letterDrive);
        }

        /// <summary>
        /// The database is cached in the temp folder as snapshot.&lt;hash&gt;.db. An existing file
        /// with that name is reused without downloading.
        /// </summary>
        private void DownloadSnapshot(IUnityContainer container)
        {
            var hash = BlockData.HashToString(Snapshot.Hash);
            var path = Path.Combine(container.Resolve<IPreferencesManager>().ServerPref.TempFolder,
                "snapshot." + hash + ".db");
            if (!File.Exists(path))
            {
                CommunicationTransport.GetSnapshot(Snapshot.Id, path);
                _logger.Info($"Snapshot {Snapshot.Id} is downloaded (backup date {Snapshot.CreationDate})");
            }
        }

        /// <summary>
        /// Builds the save set repository and registers the repositories derived from it. The
        /// service report repository is registered under two interfaces. Its volumes are migrated
        /// from the client repository once that repository is open.
        /// </summary>
        protected override void OpenSnapshot(IUnityContainer container, long snapshotId, byte[] snapshotHash, string letterDrive)
        {
            _logger.Info($"Open snapshot {snapshotId} from {OfflineDriveLetter ?? "online servers"}");

            var saveSetRepository = new SaveSetRepository(container, container.Resolve<IPreferencesManager>().ServerPref.TempFolder, SaveSet.Id);
            container.RegisterInstance<ISaveSetRepository>(saveSetRepository);

            var serviceRepository = saveSetRepository.CreateReportFromSnapshot(snapshotHash, snapshotId, false, letterDrive);
            container.RegisterInstance<IServiceItemsRepository>(serviceRepository);
            container.RegisterInstance<IServiceReportItemsRepository>(serviceRepository);

            var clientRepository = saveSetRepository.OpenSnapshot(snapshotHash, snapshotId, false);
            container.RegisterInstance<IClientItemsRepository>(clientRepository);

            serviceRepository.MigrateVolumes(clientRepository);
            container.RegisterInstance<IReportInfoRepository>(saveSetRepository.GetReportInfoRepository());
        }

        /// <summary>
        /// Selects a whole volume by its path; the options built in Initialize start with an empty
        /// selection.
        /// </summary>
        private void AddVolumeToSelection(string path)
        {
            RestoreParameters.Options.Selection.Add(new SelectionItem()
            {
                ItemPath = path,
                Type = FileAttributeType.EntireVolume
            });
            _logger.Info("Volume " + path + " added to selection");
        }

        /// <summary>
        /// Depth-first search below parent. The first child with a non-empty global path root is
        /// mapped to the ESP letter, and the search of that level stops. Callers higher up continue
        /// with their remaining siblings. Adding a root already in the mapping throws.
        /// </summary>
        private void FindGlobalRoot(IClientItemsRepository itemsRepository, IDirectoryInfo parent)
        {
            foreach (var child in itemsRepository.GetRestorableFoldersByParentId(parent.Id))
            {
                if (child == null) continue;
                var globalRoot = FileSystem.Path.GetGlobalPathRoot(child.FullName);
                if (!string.IsNullOrEmpty(globalRoot))
                {
                    _logger.Info("Selection path " + globalRoot + " mapped to system drive " + _uefiSystemDriveLetter);
                    RestoreParameters.VolumeMappingBMR.Add(globalRoot, _uefiSystemDriveLetter);
                    return;
                }
                FindGlobalRoot(itemsRepository, child);
            }
        }

        /// <summary>
        /// "Data" becomes "'Data'", while null or empty becomes "noname".
        /// </summary>
        private string FormatName(string name)
        {
            return string.IsNullOrEmpty(name) ? "noname" : "'" + name + "'";
        }

        /// <summary>
        /// Left empty, so this process raises no tray notification.
        /// </summary>
        protected override void RaiseSysTrayEvent(string message)
        {
        }
    }
}
