namespace GarraLia.ServiceCommon.VDS
{
    /// <summary>
    /// Volume type
    /// </summary>
    /// <remarks>
    /// Values are default layout flags value and are not defined by VDS (but order MUST NOT be changed either).
    /// Values are used in a UI combobox.
    /// </remarks>
    public enum VolumeType
    {
        Unknown = 0,
        /// <summary>
        /// Simple to Parity run 10 to 14, leaving 1 to 9 unused.
        /// </summary>
        Simple = 10,
        Span = 11,
        Stripe = 12,
        Mirror = 13,
        Parity = 14,
        // The spelling RestorationProcessBMR uses for Stripe.
        Striped = Stripe
    }

    /// <summary>
    /// Basic disk partition style
    /// </summary>
	/// <remarks>
	/// Values are default layout flags value and are not defined by VDS (but order MUST NOT be changed either).
	/// Values are used in a UI combobox.
	/// </remarks>
    public enum PartitionStyle
    {
        Unknown = 0,
        MBR = 1,
        GPT = 2
    }

    /// <summary>
    /// Disk status
    /// </summary>
    public enum DiskStatus
    {
        /// <summary>
        /// Zero reads as UnknownStatus, so an unset field is never taken for Online.
        /// </summary>
        UnknownStatus = 0,
        Online = 1,
        NotReady = 2,
        NoMedia = 3,
        Offline = 4,
        Failed = 5,
        Missing = 6
    }

	/// <summary>
	/// File system supported
	/// </summary>
	public enum FileSystemType
	{
		Unknown = 0,
		Raw = 1,
		FAT = 2,
		FAT32 = 3,
		NTFS = 4,
		CDFS = 5,
		UDF = 6,
		ExFAT = 7,
		NONE = 8
	}

	/// <summary>
	/// Disk controller bus
	/// </summary>
	public enum StorageBusType
	{
		Unknown = 0,
		Scsi = 1,
		Atapi = 2,
		Ata = 3,
		Ieee1394 = 4,
		Ssa = 5,
		Fibre = 6,
		Usb = 7,
		RAID = 8,
		iScsi = 9,
		/// <summary>
		/// Marks the top of the range, not a bus; new bus values go below 127.
		/// </summary>
		MaxReserved = 127
	}
}
