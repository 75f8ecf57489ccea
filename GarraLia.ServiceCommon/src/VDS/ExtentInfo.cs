namespace GarraLia.ServiceCommon.VDS
{
	/// <summary>
	/// A contiguous area of a disk, in bytes from the start of the disk.
	/// </summary>
	public class ExtentInfo
	{
		public ulong Offset { get; set; }
		public ulong Size { get; set; }
	}
}
