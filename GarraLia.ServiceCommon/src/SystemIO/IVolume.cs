namespace GarraLia.ServiceCommon.SystemIO
{
	using System.IO;

	/// <summary>
	/// Check if a directory is a volume root
	/// </summary>
	public interface IVolume
	{
		/// <summary>
		/// Read-only. IsVolume and Open take the volume name as an argument.
		/// </summary>
		string RootPath { get; }

		/// <summary>
		/// Is the specified directory a volume root
		/// </summary>
		bool IsVolume(bool useVss, string volumeName);

		/// <summary>
		/// Open raw volume
		/// </summary>
		/// <param name="targetFilename">Volume name</param>
		/// <param name="openOrCreate">File open mode</param>
		/// <param name="readWrite">File access mode</param>
		/// <param name="fileShare">File share mode</param>
		/// <param name="useBackup">Use backup semantic</param>
		/// <returns></returns>
		Stream Open(string targetFilename, FileMode openOrCreate, FileAccess readWrite, FileShare fileShare, bool useBackup);
	}
}
