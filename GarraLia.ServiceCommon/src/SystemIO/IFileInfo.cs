/*
 * Adds backup attributes, a processed mark and a writable label to a filterable file-system item,
 * whose size is written through SetSize.
 */
namespace GarraLia.ServiceCommon.SystemIO
{
	using RemotingSharedLib.Business;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// Represent file in file system
	/// </summary>
	public interface IFileInfo : IFileSystemInfo, IFilterable, IFilterableFile
	{
		BackupFileAttribute BackupAttribute { get; }
		bool Processed { get; }
		void SetSize(long value);
		string Label { get; set; }
	}
}
