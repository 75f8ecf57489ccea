// Stand-in for GarraLia.Native.Vds.VdsService, the wrapper over the Windows Virtual Disk Service
// (VDS, a COM service) that lists disks, partitions and volumes. VDS does not exist on Linux, so
// this stand-in sees no Windows disk: every list is empty, a volume or boot sector is not found
// (null), and no free drive letter exists (null). Only the members ReadOnlyDiskService calls.
using System;
using System.Collections.Generic;
using GarraLia.ServiceCommon.VDS;

namespace GarraLia.Native.Vds
{
    public class VdsService : IDisposable
    {
        public List<DiskPackInfo> GetDiskPackInfo() => new List<DiskPackInfo>();

        public List<ExtentInfo> GetExtents(Guid diskGuid) => new List<ExtentInfo>();

        public List<ExtentInfo> GetFreeExtents(Guid diskGuid, uint align) => new List<ExtentInfo>();

        public List<PartitionInfo> GetPartitions(Guid diskGuid) => new List<PartitionInfo>();

        public VolumeInfo GetVolumeInfo(Guid volumeGuid) => null;

        public VolumeInfo GetVolumeInfo(Guid diskGuid, ulong offset) => null;

        public PartitionBootSector GetPartitionBootSector(Guid volumeGuid) => null;

        public string GetFreeDriveletter(char start) => null;

        public void Dispose()
        {
        }
    }
}
