namespace GarraLia.ServiceCommon.VDS
{
	/// <summary>
	/// The boot sector of a partition. BPB is a field, so its members can be changed in place
	/// before the sector is written back.
	/// </summary>
	public class PartitionBootSector
	{
		public BIOSParametersBlock BPB;
	}
}
