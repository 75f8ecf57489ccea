/*
 * Describes a group node by identifier, optional parent identifier, virtual path and component
 * path, with file count, separate error, warning and overall states, and a processed mark;
 * ToGroupItem converts it.
 */
namespace GarraLia.ServiceCommon.SystemIO
{
	using RemotingSharedLib.Business.Filesystem;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// Represent groups in file system
	/// </summary>
	public interface IGroupInfo
	{
		long Id { get; set; }
		long? ParentId { get; set; }
		string VirtualPath { get; set; }
		string Name { get; set; }
		string ComponentFullPath { get; set; }
		long FileCount { get; set; }
		FileState ErrorState { get; set; }
		FileState WarningState { get; set; }
		FileState State { get; set; }
		bool Processed { get; set; }
		GroupItem ToGroupItem();
	}
}
