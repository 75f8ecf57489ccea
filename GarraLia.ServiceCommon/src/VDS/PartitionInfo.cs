namespace GarraLia.ServiceCommon.VDS
{
	/// <summary>
	/// A partition of a disk; callers only count the partitions a disk has.
	/// </summary>
	public class PartitionInfo
	{
	}
}
