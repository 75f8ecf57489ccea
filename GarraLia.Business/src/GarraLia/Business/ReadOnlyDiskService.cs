/*
 * Provides the disk service surface with every changing operation turned into a no-op, while all
 * read operations are passed through to a VdsService. Write-style methods return nothing, and the
 * two partition-creation methods return Guid.Empty instead of a new partition id. The single
 * VdsService is created by whichever read method runs first, is shared by all later reads, and is
 * released by Dispose.
 */
using System;
using System.Collections.Generic;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Native.Vds;

namespace GarraLia.Business
{
    /// <summary>
    /// Readonly version of the Disk management service
    /// </summary>
    public class ReadOnlyDiskService : IDiskService, IDisposable
    {
        /// <summary>
        /// Created on the first read call rather than in a constructor, so an instance used only
        /// for no-op calls never opens a VdsService; null until then.
        /// </summary>
        private VdsService _vdsService;

        #region Create actions

        /// <summary>
        /// Accepts the arguments and does nothing, as do all the other void write methods below, so
        /// callers see success without any change to the disk.
        /// </summary>
        public void InitializeDisk(Guid diskGuid, bool dynamic, PartitionStyle partitionStyle, Guid diskSignature)
        {
        }

        #endregion

        #region Delete/Clean actions

        public void Clean(Guid diskGuid, bool force, bool forceOEM, bool fullClean)
        {
        }

        #endregion

        #region Volume Actions

        public void SetActivePartition(Guid diskGuid, ulong offset)
        {
        }

        public void FormatVolume(Guid volumeId, FileSystemType fileSystem, string label, uint unitAllocation, bool force,
            bool quickFormat, bool enableCompression)
        {
        }

        public void FormatVolume(Guid volumeId, ulong offset, FileSystemType fileSystem, string label,
            uint unitAllocation, bool force, bool quickFormat, bool enableCompression)
        {
        }

        public Guid CreateMbrPartition(Guid diskGuid, FileSystemType fileSystem, ulong offset, ulong size,
            bool bootIndicator)
        {
            // No partition is created, so the returned id is Guid.Empty; the GPT variant below
            // returns the same.
            return Guid.Empty;
        }

        public Guid CreateGptPartition(Guid diskGuid, Guid partitionType, FileSystemType fileSystem, ulong offset,
            ulong size, GptAttribute attributes, string name, Guid partitionId)
        {
            return Guid.Empty;
        }

        public void DeletePartition(Guid diskGuid, ulong offset, bool force, bool forceProtected)
        {
        }

        public void SetDiskFlags(Guid diskGuid, DiskFlag flags)
        {
        }

        public void SetVolumeFlags(Guid volumeGuid, VolumeFlag flags)
        {
        }

        #endregion

        #region Information Actions

        public List<DiskPackInfo> GetDiskPackInfo()
        {
            // This lazy creation is repeated in every read method: the first call of any of them
            // creates the VdsService and later calls reuse it.
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            // The result comes straight from VdsService with no filtering or copying in this
            // class.
            return _vdsService.GetDiskPackInfo();
        }

        public List<ExtentInfo> GetExtents(Guid diskGuid)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            return _vdsService.GetExtents(diskGuid);
        }

        public List<ExtentInfo> GetFreeExtents(Guid diskGuid, uint align)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            // align is forwarded unchanged; no rounding or checking happens here.
            return _vdsService.GetFreeExtents(diskGuid, align);
        }

        public List<PartitionInfo> GetPartitions(Guid diskGuid)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            return _vdsService.GetPartitions(diskGuid);
        }

        public VolumeInfo GetVolumeInfo(Guid volumeGuid)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            return _vdsService.GetVolumeInfo(volumeGuid);
        }

        /// <summary>
        /// Locates the volume by disk and offset instead of by volume id; like the id overload it
        /// only forwards the query.
        /// </summary>
        public VolumeInfo GetVolumeInfo(Guid diskGuid, ulong offset)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            return _vdsService.GetVolumeInfo(diskGuid, offset);
        }

        #endregion

        #region Drive Letter Actions

        public void AddDriveLetter(Guid volumeGuid, string driveLetter)
        {
        }

        public void AddDriveLetter(Guid diskGuid, ulong offset, string driveLetter)
        {
        }

        public void RemoveDriveLetter(Guid volumeGuid, string driveLetter, bool force)
        {
        }

        public void RemoveDriveLetter(Guid diskGuid, ulong offset, string driveLetter)
        {
        }

        #endregion

        #region Boot Sector Actions

        /// <summary>
        /// Reading a boot sector is passed through, while SetPartitionBootSector below ignores its
        /// input.
        /// </summary>
        public PartitionBootSector GetPartitionBootSector(Guid volumeGuid)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            return _vdsService.GetPartitionBootSector(volumeGuid);
        }

        public void SetPartitionBootSector(Guid volumeGuid, PartitionBootSector partitionBootSector)
        {
        }

        #endregion

        public string GetFreeDriveletter(char start)
        {
            if (_vdsService == null)
            {
                _vdsService = new VdsService();
            }

            return _vdsService.GetFreeDriveletter(start);
        }

        /// <summary>
        /// Disposes the VdsService only if a read call created it; an instance that only ran no-op
        /// methods has nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (_vdsService != null)
            {
                _vdsService.Dispose();
            }
        }
    }
}
