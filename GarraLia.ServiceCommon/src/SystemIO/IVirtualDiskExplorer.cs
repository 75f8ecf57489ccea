namespace GarraLia.ServiceCommon.SystemIO
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Virtual disk manipulation object
	/// </summary>
	public interface IVirtualDiskExplorer : IDisposable
	{
		/// <summary>
		/// Iterate over specified path files and directories
		/// </summary>
        /// <param name="path">Directory path</param>
		/// <returns>Directory content</returns>
		IEnumerable<IFileSystemInfo> EnumerateChildren(string path);

		/// <summary>
		/// Gets directory metadata
		/// </summary>
        /// <param name="path">Directory path</param>
		/// <returns>Directory metadata</returns>
		IDirectoryInfo GetDirectoryInfo(string path);

        /// <summary>
        /// Gets file metadata
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>File metadata</returns>
        IFileInfo GetFileInfo(string path);

		/// <summary>
		/// Opens file
		/// </summary>
        /// <param name="path">File path</param>
		/// <returns>File content</returns>
		Stream OpenFile(string path);
	}
}
