namespace GarraLia.ServiceCommon.VDS
{
    /// <summary>
    /// Partition/Volume extent type
    /// </summary>
    /// <remarks>
    /// Values conform to the VDS interface
    /// </remarks>
    public enum ExtentType
    {
        /// <summary>
        /// Unknown partition
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Unpartitionned space within a disk
        /// </summary>
        Free,

        /// <summary>
        /// Standard partition: MBR,EBR,GPT
        /// </summary>
        Data,

        /// <summary>
        /// MBR OEM partition
        /// </summary>
        OEM,

        /// <summary>
        /// GPT EFI System Partition
        /// </summary>
        ESP,

        /// <summary>
        /// GPT MSR partiton (Microsoft Reserved: BioC/(U)EFI/Code Integrity/...)
        /// </summary>
        MSR,

        /// <summary>
        /// LDM Smf3 Partition
        /// </summary>
        LDM,

        /// <summary>
        /// Windows Cluster Partition
        /// </summary>
        Cluster,

        /// <summary>
        /// Unusable partition 
        /// </summary>
        Unusable = 0x7fff
    }

    /// <summary>
    /// Volume states
    /// </summary>
    /// <remarks>
    /// Values are used in a UI combobox.
    /// </remarks>
    [System.Flags]
    public enum VolumeFlag
    {
        /// <summary>
        /// This volume contains the startup environment.
        /// </summary>
        SystemVolume = 0x00000001,

        /// <summary>
        /// This volume contains the operating system.
        /// </summary>
        BootVolume = 0x00000002,

        /// <summary>
        /// This volume contains the boot environment this is set on exactly one volume.
        /// </summary>
        /// <remarks>
        /// Boot virtual disks can only have one active partition.
        /// </remarks>
        Active = 0x00000004,

        /// <summary>
        /// This volume is read only.
        /// </summary>
        ReadOnly = 0x00000008,

        /// <summary>
        /// This volume is hidden from mount manager. It will not be automatically mounted.
        /// </summary>
        Hidden = 0x00000010,

        /// <summary>
        /// The Virtual Disk Service (VDS) will attempt to extend this volume.
        /// </summary>
        CanExtand = 0x00000020,

        /// <summary>
        /// The VDS will attempt to shrink this volume.
        /// </summary>
        CanShrink = 0x00000040,

        /// <summary>
        /// This volume will contain the paging file.
        /// </summary>
        PageFile = 0x00000080,

        /// <summary>
        /// This volume will contain the hibernation file.
        /// </summary>
        Hibernation = 0x00000100,

        /// <summary>
        /// This volume will contain the crash dump (memory dump) file.
        /// </summary>
        CrashDump = 0x00000200,

        /// <summary>
        /// This volume will host the installation of the operating system.
        /// </summary>
        Installable = 0x00000400,

        /// <summary>
        /// Logical block number remapping is enabled on this volume.
        /// </summary>
        LBNRempaEnabled = 0x00000800,

        /// <summary>
        /// This volume is in the process of being formatted.
        /// </summary>
        Formatting = 0x00001000,

        /// <summary>
        /// This volume does not support formatting.
        /// </summary>
        NotFormattalbe = 0x00002000,

        /// <summary>
        /// This volume's file system does not support NTFS.
        /// </summary>
        NTFSNotSupported = 0x00004000,

        /// <summary>
        /// This volume's file system does not support FAT32.
        /// </summary>
        FAT32NotSupported = 0x00008000,

        /// <summary>
        /// This volume's file system does not support the file allocation table (FAT).
        /// </summary>
        FATNotSupported = 0x00010000,

        /// <summary>
        /// A drive letter cannot be assigned to this volume by default.
        /// </summary>
        NoDefaultDriveLetter = 0x00020000,

        /// <summary>
        /// This volume is a permanently dismounted volume.
        /// </summary>
        PermanentlyDismounted = 0x00040000,

        /// <summary>
        /// This volume supports permanent dismounting.
        /// </summary>
        PermanentDismountSupported = 0x00080000,

        /// <summary>
        /// This volume is using volume shadow copy.
        /// </summary>
        ShadowCopy = 0x00100000,

        /// <summary>
        /// Bitlocker (TM) is enabled     
        /// </summary>
        FVEEnabled = 0x00200000,

        /// <summary>
        /// Set this on formatted but not yet mounted partition and remove it afterwards once it has been mounted.        
        /// </summary>
        Dirty = 0x00400000,

    }
}
