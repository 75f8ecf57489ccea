namespace GarraLia.ServiceCommon.VDS
{
	using System;
	using System.Collections.Generic;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// VolumeName can be a \\?\Volume{guid} path or a mounting path, so compare volumes by Guid
	/// rather than by name. A null or zero Offset means a regular volume; otherwise it is the byte
	/// position of a raw volume on its disk.
	/// </summary>
	public interface IVolumeInfo
	{
		#region ---------------- Properties

		/// <summary>
		/// Gets or sets volume guid
		/// </summary>
        Guid Guid { get; set; }

		/// <summary>
		/// Gets or sets volume name
		/// </summary>
		/// <remarks>
		/// Volume name may be \\?\Volume{guid} or the mounting path
		/// </remarks>
		string VolumeName { get; set; }

		/// <summary>
		/// Gets or sets volume friendly name
		/// </summary>
		/// <remarks>
		/// Volume label
		/// </remarks>
		string FriendlyName { get; set; }

		/// <summary>
		/// Gets or sets volume health
		/// </summary>
		Health Health { get; set; }

		/// <summary>
		/// Volume type
		/// </summary>
		VolumeType Type { get; set; }

		/// <summary>
		/// Raw volume.
		/// </summary>
		/// <remarks>Set to 0 for regular volume.</remarks>
		ulong? Offset { get; set; }

		/// <summary>
		/// Gets volume size
		/// </summary>
		ulong Size { get; set; }

		/// <summary>
		/// Gets or sets volume used size
		/// </summary>
		ulong UsedSpace { get; set; }

		/// <summary>
		/// Gets or sets volume options
		/// </summary>
		VolumeFlag Flags { get; set; }

		/// <summary>
		/// Gets or sets volume file system
		/// </summary>
		FileSystemType FileSystemType { get;set; }

		/// <summary>
		/// Gets or sets volume allocation unit
		/// </summary>
		uint AllocationUnit { get; set; }

		/// <summary>
		/// Gets or sets volume compression support
		/// </summary>
		bool CompressionSupported { get; set; }

		/// <summary>
		/// Gets or sets volume drive letter
		/// </summary>
		string DriveLetter { get; set; }

		/// <summary>
		/// Gets or sets GPT type
		/// </summary>
		Guid GptType { get; set; }
		long Id { get; set; }
		List<Int64> Files { get; set; }

		FileState State { get; set; }

		#endregion

		#region ---------------- Others

		/// <summary>
		/// Read-only, unlike the properties above; no setter is given for IsSystem or IsBoot.
		/// </summary>
		bool IsSystem { get; }
		bool IsBoot { get; }
		/// <summary>
		/// For display only; match volumes by Guid.
		/// </summary>
		string GetDisplayName();
    
		#endregion
	}
}
