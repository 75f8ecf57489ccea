namespace GarraLia.ServiceCommon.VDS
{
	/// <summary>
	/// A plug and play device of the restored system, with the ids its driver is matched on.
	/// </summary>
	public class PnpDevice
	{
		public string Name { get; set; }
		public string DeviceID { get; set; }
		public string[] HardwareId { get; set; }
		public string[] CompatibleID { get; set; }
	}
}
