/*
 * Validates and prepares disk-image backups. The constructor collects the selected whole-disk
 * items, and CheckRequirements rejects dynamic or unhealthy disks that hold them. On EFI firmware
 * only, Prepare locates the BCD store through the Automated System Recovery VSS writer and records
 * each pack holding an EFI system partition, with its disks and boot-related volumes, in the items
 * repository. It also adds the system partition to the scan selection and exports the BCD store to
 * a temp file. Prepare must run before IsBCDFile and GetBCDStream, which read the paths it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Unity;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using NLog;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ProcessToolbox.Modules
{
    public class BareMetalChecker
    {
        /// <summary>
        /// Normalised paths of the selected Disk items, fixed at construction; an empty list
        /// disables CheckRequirements and makes IsBCDFile return false.
        /// </summary>
        private readonly List<string> _bareMetalVolumes;

        /// <summary>
        /// Temp file that bcdedit writes in ExportBcd; it is set to an empty string when the export
        /// fails.
        /// </summary>
        private string _exportedBCDFile;

        /// <summary>
        /// Path of the live BCD store, built from the BCD component's file entries; it stays null
        /// if Prepare finds no such component.
        /// </summary>
        private string _bcdStorePath;

        /// <summary>
        /// Selection item for the folder holding the BCD store, typed as system state and file; it
        /// is null until Prepare finds the BCD component.
        /// </summary>
        public SelectionItem BcdSelectionItem { get; set; }

        public BareMetalChecker(IUnityContainer container)
        {
            // Property injection has not happened yet inside the constructor, so the selection is
            // resolved from the container directly; only items of type Disk in Selected state are
            // kept.
            _bareMetalVolumes = container.Resolve<ScanParametersBackup>().Selection.Where(s => s.Type == FileAttributeType.Disk && s.State == SelectionItemState.Selected).Select(s => s.ItemPath.NormalizePath()).ToList();
        }

        [Dependency]
        public IEnvironment Environment { get; set; }

        [Dependency]
        public IDiskService DiskService { get; set; }

        [Dependency]
        public IVssHelper VssHelper { get; set; }
         
        [Dependency]
        public ScanParametersBackup ScanParameters { get; set; }

        [Dependency]
        public IServiceItemsRepository ItemsRepository { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        public IEnumerable<string> BareMetalVolumes => _bareMetalVolumes;

        /// <summary>
        /// Throws on the first dynamic or non-healthy disk found in any pack that has at least one
        /// volume among the selected disks. Every disk of such a pack is checked, not only the disk
        /// holding the selected volume.
        /// </summary>
        public void CheckRequirements()
        {
            if (!_bareMetalVolumes.Any())
                return;

            var packs = DiskService.GetDiskPackInfo();
            foreach (var d in packs)
            {
                // Volume names are normalised the same way as the selection so that the comparison
                // matches paths; volumes without a name never match.
                if (d.VolumeInfos.Any(v => v.VolumeName != null && v.VolumeName.NormalizePath().In(_bareMetalVolumes.ToArray())) )
                {
                    foreach (var diskInfo in d.DiskInfos)
                    {
                        if (diskInfo.IsDynamic)
                            throw new NotSupportedException("Dynamic disk is not supported (" + diskInfo.FriendlyName + ")");
                        if (diskInfo.Health != Health.Healthy)
                            throw new IOException($"Disk {diskInfo.FriendlyName} has bad heath status : {diskInfo.Health})");
                    }
                }
            }
        }


        public void Prepare()
        {
            var firmware = Environment.GetFirmware();
            Log.Info("Preparing bare metal backup in {0} mode", firmware);

            // On any other firmware, Prepare only logs the mode.
            if (firmware == Firmware.Efi)
            {
                var components = VssHelper.GetComponents(new List<Guid> { VssWriters.AutomatedSystemRecovery });

                // Finds the component whose logical path is BCD, ignoring case; if it lists
                // several files, the loop keeps the values from the last one.
                var comp = components.FirstOrDefault(c => string.Compare(c.LogicalPath, "BCD", StringComparison.InvariantCultureIgnoreCase) == 0);
                if (comp != null)
                {
                    foreach (var file in comp.Files)
                    {
                        // Removing the wildcard turns the file spec into its folder, e.g. a spec
                        // of folder\*.* gives folder\ and a store path of folder\BCD.
                        var path = file.Replace("*.*", "");
                        _bcdStorePath = FileSystem.Path.Combine(path, "BCD");

                        Log.Info("BCD full path is {0}", _bcdStorePath);

                        BcdSelectionItem = new SelectionItem { ItemPath = path, Type = FileAttributeType.SystemState | FileAttributeType.File };
                    }
                }

                // Keeps only the disk packs that contain an EFI system partition.
                var dp = DiskService.GetDiskPackInfo().Where(p => p.VolumeInfos.Any(v => v.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)).ToList();


                foreach (var p in dp)
                {
                    Log.Info("Found disk pack with system partition");

                    var packId = ItemsRepository.GetPackId(p);
                    // Reuses the stored pack id, or registers the pack, so that the disks and
                    // volumes below are attached to that id.
                    var id = packId ?? ItemsRepository.AddDiskPack(p);

                    foreach (var diskInfo in p.DiskInfos)
                    {
                        // Disks are keyed by physical name: known disks are updated, and new ones
                        // are added under this pack.
                        if (ItemsRepository.DiskExists(diskInfo.PhysicalName))
                            ItemsRepository.UpdateDisk(diskInfo);
                        else ItemsRepository.AddDisk(diskInfo, id);
                    }

                    // Only system, Microsoft reserved and recovery partitions are handled here;
                    // the pack's other volumes are skipped.
                    var volumes = p.VolumeInfos.Where(v => v.GptType == GptPartitionType.PARTITION_SYSTEM_GUID || v.GptType == GptPartitionType.PARTITION_MSFT_RESERVED_GUID || v.GptType == GptPartitionType.PARTITION_MSFT_RECOVERY_GUID);

                    foreach (var volume in volumes)
                    {
                        Log.Info("Found volume {0} {1}", volume?.VolumeName, GptPartitionType.GetName(volume.GptType));
                        
                        // The system partition goes into the scan selection as a Disk item rather
                        // than into the repository.
                        if(volume.GptType == GptPartitionType.PARTITION_SYSTEM_GUID)
                        {
                            // Dynamically add boot partition into scan parameters if it is not done
                            if (ScanParameters.Selection.All(v => string.Compare(v.ItemPath, volume?.VolumeName, StringComparison.OrdinalIgnoreCase) != 0))
                            {
                                ScanParameters.Selection.Add(new SelectionItem { ItemPath = volume.VolumeName, Type = FileAttributeType.Disk });
                            }
                        } else
                        {
                            // Reserved and recovery volumes are recorded directly with state Sent.
                            // An existing record keeps its id and is updated, while a new one is
                            // also flagged AddedToBootPartition.
                            var volumeId = ItemsRepository.GetVolumeId(volume?.VolumeName);
                            if (volumeId != null)
                            {
                                volume.Id = volumeId.Value;
                                volume.State = FileState.Sent;
                                ItemsRepository.UpdateVolume(volume);
                                ItemsRepository.UpdateVolumeState(volume.Id, volume.State);
                            }
                            else
                            {
                                volume.State = FileState.Sent | FileState.AddedToBootPartition;
                                volume.Id = ItemsRepository.AddVolume(volume, id);
                            }
                        }
                    }

                    // This runs once per matching pack, so when several packs match, the last
                    // export's temp path is the one kept.
                    ExportBcd();
                }
            }

        }

        /// <summary>
        /// Returns false whenever no disk was selected; otherwise it compares the path with the BCD
        /// store path found by Prepare.
        /// </summary>
        public bool IsBCDFile(string path)
        {
            return _bareMetalVolumes.Any() && path.PathEquals(_bcdStorePath);
        }

        /// <summary>
        /// Opens the bcdedit export for reading, and the returned stream is the caller's to
        /// dispose. It relies on a successful ExportBcd, because the path is empty after a failed
        /// one.
        /// </summary>
        public Stream GetBCDStream()
        {
            Log.Info("Reading boot configuration data export from " + _exportedBCDFile);
            return FileSystem.File.OpenRead(true, _exportedBCDFile);
        }

        /// <summary>
        /// Failures are logged and swallowed so that Prepare carries on, leaving an empty export
        /// path.
        /// </summary>
        private void ExportBcd()
        {
            try
            {
                _exportedBCDFile = FileSystem.Path.GetTempFilename();

                Environment.ExecCommand("bcdedit", string.Format($@"/export ""{_exportedBCDFile}""", _exportedBCDFile));
                Log.Info("Boot configuration data exported to " + _exportedBCDFile);
            }
            catch (Exception e)
            {
                _exportedBCDFile = string.Empty;
                Log.Error(e, "Cannot export BCD store");
            }
        }
    }
}
