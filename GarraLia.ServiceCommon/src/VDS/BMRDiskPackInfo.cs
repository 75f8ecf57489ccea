namespace GarraLia.ServiceCommon.VDS
{
	using System;
	using Newtonsoft.Json;

	/// <summary>
	/// A disk pack to restore in a bare metal restore: the backed-up disk (SourceDisk) and the
	/// disk it is restored on (TargetDisk).
	/// </summary>
	[Serializable]
	public class BMRDiskPackInfo : DiskPackInfo, ICloneable
	{
		public DiskInfo SourceDisk { get; set; }
		public DiskInfo TargetDisk { get; set; }

		/// <summary>
		/// A deep copy: disks, volume list and volumes are new objects, so changing the copy
		/// leaves this one as it was.
		/// </summary>
		public object Clone()
		{
			return JsonConvert.DeserializeObject<BMRDiskPackInfo>(JsonConvert.SerializeObject(this));
		}
	}
}
