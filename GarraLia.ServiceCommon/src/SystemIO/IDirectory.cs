namespace GarraLia.ServiceCommon.SystemIO
{
    /// <summary>
    /// Directory interface
    /// </summary>
    public interface IDirectory
    {
        /// <summary>
        /// Create directory
        /// </summary>
        /// <param name="path">Directory path</param>
        void CreateDirectory(string path);
		
        /// <summary>
        /// Delete directory
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="recursive">Delete recursively</param>
        /// <param name="ignoreReadOnly">Ignore read only attribute</param>
        void Delete(string path, bool recursive, bool ignoreReadOnly = true);

        /// <summary>
        /// Move directory
        /// </summary>
        /// <param name="source">Current path</param>
        /// <param name="destination">Destination path</param>
        void Move(string source, string destination);

        /// <summary>
        /// Get files
        /// </summary>
        /// <param name="path">Files parent directory</param>
        /// <returns>Files</returns>
        string[] GetFiles(string path);

		/// <summary>
        /// Get files
        /// </summary>
        /// <param name="path">Files parent directory</param>
        /// <returns>Files</returns>
        string[] GetFiles(string path, string filter);
        /// <summary>
        /// Get files
        /// </summary>
        /// <param name="path">Files parent directory</param>
		/// <param name="filter">Filter</param>
        /// <param name="option">Files option</param>
        /// <returns>Files</returns>
        string[] GetFiles(string path, string filter, System.IO.SearchOption option);

        /// <summary>
        /// Check if a directory exists
        /// </summary>
        /// <param name="path">Directory path</param>
        /// <param name="useVss">Translate path for vss usage</param>
        /// <returns></returns>
        bool Exists(bool useVss, string path);
		
		/// <summary>
		/// Get directory size recursively
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		long GetDirectorySize(string path);

		/// <summary>
		/// Get directories
		/// </summary>
		/// <param name="useVss"></param>
		/// <param name="path"></param>
		/// <param name="filter"></param>
		/// <returns></returns>
		string[] GetDirectories(bool useVss, string path, string filter);
	}
}
