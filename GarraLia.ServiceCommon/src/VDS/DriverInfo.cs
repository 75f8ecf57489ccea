namespace GarraLia.ServiceCommon.VDS
{
	/// <summary>
	/// The driver service a driver package installs.
	/// </summary>
	public class DriverInfo
	{
		public string ServiceName { get; set; }
	}
}
