namespace GarraLia.ServiceCommon.VDS
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A group of disks with the volumes that lie on them.
	/// </summary>
	[Serializable]
	public class DiskPackInfo
	{
		public long Id { get; set; }
		public string Name { get; set; }
		public List<DiskInfo> DiskInfos { get; set; } = new List<DiskInfo>();
		public List<VolumeInfo> VolumeInfos { get; set; } = new List<VolumeInfo>();
	}
}
