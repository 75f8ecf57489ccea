namespace GarraLia.ServiceCommon.SystemIO
{
	using System.Collections.Generic;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// A folder, read from disk or from the backup catalogue.
	/// </summary>
	public interface IDirectoryInfo : IFileSystemInfo, IFilterableDirectory
	{
	}
}
