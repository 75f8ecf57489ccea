namespace GarraLia.ServiceCommon.VDS
{
    /// <summary>
    /// Partition type
    /// </summary>
    public enum PartitionType
    {
        /// <summary>
        /// Values are MBR partition type bytes, so they must not be renumbered.
        /// </summary>
        Unused = 0,
        FAT12 = 0x01,
        Xenix1 = 0x02,
        Xenix2 = 0x03,
        FAT16 = 0x04,
        Extended = 0x05,
        Huge = 0x06,
        /// <summary>
        /// 0x07 is shared by NTFS and exFAT, so this byte alone does not tell which file system the
        /// partition holds.
        /// </summary>
        IFS = 0x07,
        OS2BootMgr = 0x0A,
        FAT32 = 0x0B,
        FAT32_XINT13 = 0x0C,
        XINT13 = 0x0E,
        XINT13_EXTENDED = 0x0F,
        PREP = 0x41,
        /// <summary>
        /// 0x42 marks a partition of a dynamic disk.
        /// </summary>
        LDM = 0x42,
        UNIX = 0x63,
        NTFT = 0x80
    }

    /// <summary>
    /// GPT Disk driver hardware device icon
    /// </summary>
    public enum DeviceType
    {
        CDROM = 0x02,
        Disk = 0x07,
        DVD = 0x33,
    }

    /// <summary>
    /// Virtual disk health
    /// </summary>
    public enum Health
    {
        UnknownHealth = 0,
        Healthy = 1,
        Rebuilding = 2,
        Stale = 3,
        Failing = 4,
        FailingRedundancy = 5,
        FailedRedundancy = 6,
        FailedRedundancyFailing = 7,
        Failed = 8,
        Replaced = 9,
        PendingFailure = 10,
        Degraded = 11,
    }

	/// <summary>
	/// The product type of an operating system
	/// </summary>
    public enum ProductType
    {
        Generic = 0x00,
        Workstation = 0x01,
        Server = 0x02,
    }

	/// <summary>
	/// Drivers platform
	/// </summary>
    public enum DriverPlatform
    {
        Generic = 0x00,
        NTx86 = 0x01,
        NTamd64 = 0x02,
        NTia64 = 0x03,
    }
}
