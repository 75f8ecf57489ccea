namespace GarraLia.ServiceCommon.VDS
{
    /// <summary>
    /// Disk flags
    /// </summary>
    public enum DiskFlag : long
    {
        /// <summary>
        /// Disk used for audio (should be CDROM type)
        /// </summary>
		AudioCD = 0x00000001L,

        /// <summary>
        /// Disk used ad hotspare (ie spare member of a ondemand hardware raid)
        /// </summary>
		Hotspare = 0x00000002L,
		/// <summary>
		/// Each value is a distinct bit from 0x1 to 0x8000, so several can be set at once and
		/// tested with a bitwise AND.
		/// </summary>
		ReserveCapable = 0x00000004L,
		Masked = 0x00000008L,
		StyleConvertible = 0x00000010L,
		Clustered = 0x00000020L,
		ReadOnly = 0x00000040L,
		SystemDisk = 0x00000080L,
		BootDisk = 0x00000100L,
		PageFileDisk = 0x00000200L,
		HibernationFileDisk = 0x00000400L,
		CrashDumpDisk = 0x00000800L,
		HasArcPath = 0x00001000L,
        Dynamic = 0x00002000L,
		BootFromDisk = 0x00004000L,
		CurrentReadOnly = 0x00008000L,
    }
}
