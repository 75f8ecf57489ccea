namespace GarraLia.ServiceCommon.VDS
{
	using System;

	/// <summary>
	/// A driver package (.inf file) found for a device.
	/// </summary>
	public class InfFileInfo
	{
		public string Path { get; set; }
		public string Version { get; set; }
		public Guid ClassGuid { get; set; }
	}
}
