namespace GarraLia.ServiceCommon.VDS
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Low-level disk volume management
	/// </summary>
	public interface IDiskService : IDisposable
	{
		/// <summary>
		/// Initializes an uninitialized disk
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="dynamic">Dynamic disk</param>
		/// <param name="partitionStyle">MBR or GPT style</param>
		void InitializeDisk(Guid diskGuid, bool dynamic, PartitionStyle partitionStyle, Guid diskSignature);

		/// <summary>
		/// Clean narrow the sectors layout at required value
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		void Clean(Guid diskGuid, bool force, bool forceOEM, bool fullClean = true);

		/// <summary>
		/// Creates a MBR partition
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="fileSystem">MBR file system type</param>
		/// <param name="offset">Partition offset in bytes</param>
		/// <param name="size">Partition size in bytes</param>
		/// <param name="bootIndicator">MBR Boot partition</param>
		/// <returns>Partition Guid</returns>
		Guid CreateMbrPartition(Guid diskGuid, FileSystemType fileSystem, ulong offset, ulong size, bool bootIndicator);

		/// <summary>
		/// Creates a GPT partition
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="partitionType">Partition type</param>
		/// <param name="fileSystem">GPT file system type</param>
		/// <param name="offset">Partition offset in bytes</param>
		/// <param name="size">Partition size in bytes</param>
		/// <param name="attributes">Attribute (eg. use platform required attribute for raw/winre volume)</param>
		/// <param name="name">Partition Name</param>
		/// <param name="partitionId">Partition Guid or Guid.Empty to generate a random id</param>
		/// <returns>The created partition identifier</returns>
		Guid CreateGptPartition(Guid diskGuid, Guid partitionType, FileSystemType fileSystem, ulong offset, ulong size, GptAttribute attributes, string name, Guid partitionId = default(Guid));

		/// <summary>
		/// Delete a partition
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="offset">Partition offset in bytes</param>
		/// <param name="force"></param>
		/// <param name="forceProtected">Force protected partition deletion</param>
		void DeletePartition(Guid diskGuid, ulong offset, bool force, bool forceProtected);

		/// <summary>
		/// Set partition active
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="offset">Partition offset in bytes</param>
		void SetActivePartition(Guid diskGuid, ulong offset);

		/// <summary>
		/// Format a volume
		/// </summary>
		/// <param name="volumeId">Volume ID</param>
		/// <param name="fileSystem">File system</param>
		/// <param name="label">Volume label</param>
		/// <param name="unitAllocation">Cluster size (0 for default)</param>
		/// <param name="force"></param>
		/// <param name="quickFormat"></param>
		/// <param name="enableCompression"></param>
		void FormatVolume(Guid volumeId, FileSystemType fileSystem, string label, uint unitAllocation, bool force, bool quickFormat, bool enableCompression);

		/// <summary>
		/// Format a raw volume
		/// </summary>
		/// <param name="volumeId">Volume ID</param>
		/// <param name="offset">Byte offset on the disk</param>
		/// <param name="fileSystem">File system</param>
		/// <param name="label">Volume label</param>
		/// <param name="unitAllocation">Cluster size (0 for default)</param>
		/// <param name="force"></param>
		/// <param name="quickFormat"></param>
		/// <param name="enableCompression"></param>
		void FormatVolume(Guid volumeId, ulong offset, FileSystemType fileSystem, string label, uint unitAllocation, bool force, bool quickFormat, bool enableCompression = false);

		/// <summary>
		/// Sets disk flags
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="flags">Flags</param>
		void SetDiskFlags(Guid diskGuid, DiskFlag flags);

		/// <summary>
		/// Volume flag
		/// </summary>
		/// <param name="volumeGuid">Volume Guid</param>
		/// <param name="flags">Flags</param>
		void SetVolumeFlags(Guid volumeGuid, VolumeFlag flags);

		/// <summary>
		/// Collect client disks information
		/// </summary>
		/// <returns>Collected information</returns>
		List<DiskPackInfo> GetDiskPackInfo();

		/// <summary>
		/// Gets extent from a disk
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <returns>Disk extents</returns>
		List<ExtentInfo> GetExtents(Guid diskGuid);

		/// <summary>
		/// Get free extent
		/// </summary>
		/// <param name="diskGuid"></param>
		/// <param name="align"></param>
		/// <returns></returns>
		List<ExtentInfo> GetFreeExtents(Guid diskGuid, uint align = 0);

		/// <summary>
		/// Gets disk partition(s)
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <returns>Partition(s)</returns>
		List<PartitionInfo> GetPartitions(Guid diskGuid);

		/// <summary>
		/// Get volume information
		/// </summary>
		/// <param name="volumeGuid">Volume Guid</param>
		/// <returns>Volume information</returns>
		VolumeInfo GetVolumeInfo(Guid volumeGuid);

		/// <summary>
		/// Gets raw volume information
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="offset">Volume offset in bytes</param>
		/// <returns>First volume found at the specified offset</returns>
		VolumeInfo GetVolumeInfo(Guid diskGuid, ulong offset);

		/// <summary>
		/// Mount a volume
		/// </summary>
		/// <param name="volumeGuid">Volume Guid</param>
		/// <param name="driveLetter">Mounting path</param>
		void AddDriveLetter(Guid volumeGuid, string driveLetter);

		/// <summary>
		/// Mount a volume
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="driveLetter">Mounting path</param>
		/// <param name="offset">Volume offset in bytes</param>
		void AddDriveLetter(Guid diskGuid, ulong offset, string driveLetter);

		/// <summary>
		/// Unmount a volume
		/// </summary>
		/// <param name="volumeGuid">Volume Guid</param>
		/// <param name="driveLetter">Volume mounting path</param>
		/// <param name="force"></param>
		void RemoveDriveLetter(Guid volumeGuid, string driveLetter, bool force);

		/// <summary>
		/// Unmount a volume
		/// </summary>
		/// <param name="diskGuid">Disk Guid</param>
		/// <param name="driveLetter">Volume mounting path</param>
		/// <param name="offset">Volume offset in bytes</param>
		void RemoveDriveLetter(Guid diskGuid, ulong offset, string driveLetter);

		/// <summary>
		/// Get boot sector from disk
		/// </summary>
		/// <param name="volumeGuid"></param>
		/// <returns></returns>
		PartitionBootSector GetPartitionBootSector(Guid volumeGuid);

		/// <summary>
		/// Write boot sector on disk
		/// </summary>
		/// <param name="volumeGuid"></param>
		/// <param name="partitionBootSector"></param>
		void SetPartitionBootSector(Guid volumeGuid, PartitionBootSector partitionBootSector);

		/// <summary>
		/// Get a free drive letter
		/// </summary>
		/// <param name="start">Starting letter</param>
		/// <returns>Drive letter</returns>
		string GetFreeDriveletter(char start = 'C');
	}
}
