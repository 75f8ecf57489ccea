/*
 * Maps NTFS boot-sector parameters field by field; Pack = 1 removes padding, so the fields total
 * 71 bytes. For example, TotalSectors sits 29 bytes in and MftStartLcn 37 bytes in.
 */
namespace GarraLia.ServiceCommon.VDS
{
  	using System.Runtime.InteropServices;

	/// <summary>
	/// Ntfs boot sector format
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BIOSParametersBlock
	{
		public ushort BytesPerSector;
		public byte SectorsPerCluster;
		public ushort ReservedSectors;
		/// <summary>
		/// ByValArray with SizeConst 3 marshals exactly three inline bytes, keeping later field
		/// offsets fixed.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] AlwaysZero1;
		public ushort NotUsedByNTFS1;
		public byte MediaDescriptor;
		public ushort AlwaysZero2;
		public ushort SectorsPerTrack;
		public ushort HeadNumber;
		public uint HiddenSectors;
		public uint NotUsedByNTFS2;
		public uint NotUsedByNTFS3;
		public ulong TotalSectors;
		public ulong MftStartLcn;
		public ulong Mft2StartLcn;
		public uint ClusterPerFileRecordSegment;
		public byte ClustersPerIndexBuffer;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public byte[] NotUsedByNTFS4;
		public ulong VolumeSerialNumber;
		public ushort Checksum;
	}
}
