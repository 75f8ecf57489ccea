namespace GarraLia.ServiceCommon.VDS
{
	using System;
	using System.Collections.Generic;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// A volume of a disk pack as the disk service reports it and as the catalogue stores it.
	/// </summary>
	[Serializable]
	public class VolumeInfo : IVolumeInfo
	{
		public Guid Guid { get; set; }
		public string VolumeName { get; set; }
		public string FriendlyName { get; set; }
		public Health Health { get; set; }
		public VolumeType Type { get; set; }
		public ulong? Offset { get; set; }
		public ulong Size { get; set; }
		public ulong UsedSpace { get; set; }
		public VolumeFlag Flags { get; set; }
		public FileSystemType FileSystemType { get; set; }
		public uint AllocationUnit { get; set; }
		public bool CompressionSupported { get; set; }
		public string DriveLetter { get; set; }
		public Guid GptType { get; set; }
		public long Id { get; set; }

		/// <summary>
		/// Ids of the catalogue files that hold the volume's data; starts empty.
		/// </summary>
		public List<Int64> Files { get; set; } = new List<Int64>();

		public FileState State { get; set; }

		/// <summary>
		/// The volume holds the startup environment (VolumeFlag.SystemVolume).
		/// </summary>
		public bool IsSystem => (Flags & VolumeFlag.SystemVolume) != 0;

		/// <summary>
		/// The volume holds the operating system (VolumeFlag.BootVolume).
		/// </summary>
		public bool IsBoot => (Flags & VolumeFlag.BootVolume) != 0;

		/// <summary>
		/// The label, or the volume name when there is none, followed by the drive letter when the
		/// volume has one, e.g. "Windows (C:)".
		/// </summary>
		public string GetDisplayName()
		{
			var name = string.IsNullOrEmpty(FriendlyName) ? VolumeName : FriendlyName;
			return string.IsNullOrEmpty(DriveLetter) ? name : $"{name} ({DriveLetter})";
		}
	}
}
