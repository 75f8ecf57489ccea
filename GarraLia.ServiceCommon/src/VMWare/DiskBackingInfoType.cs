namespace GarraLia.ServiceCommon.VMWare
{
    /// <summary>
    /// Refers to an underlying storage for a virtual disk
    /// Mirror of the VMware enumeration
    /// </summary>
    public enum DiskBackingInfoType
    {
        /// <summary>
        /// Unknown is the zero default for backing types not listed below.
        /// </summary>
        Unknown,
        VirtualDiskFlatVer1BackingInfo,
        VirtualDiskFlatVer2BackingInfo,
        VirtualDiskRawDiskMappingVer1BackingInfo,
        VirtualDiskSparseVer1BackingInfo,
        VirtualDiskSparseVer2BackingInfo
    }
}
