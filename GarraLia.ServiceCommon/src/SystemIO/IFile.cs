namespace GarraLia.ServiceCommon.SystemIO
{
	using System;
	using System.IO;

	/// <summary>
	/// File access behind the service. On OpenRead, OpenBackupRead and Exists, the boolean useVss
	/// comes first and switches the path to its shadow-copy form. Plain Open without a FileShare
	/// argument leaves sharing to the implementation; pass one when other handles must stay usable.
	/// OpenBackupWrite needs isFolder set for directories and restoreAcl to bring back permissions.
	/// Replace keeps the former destination under destinationBackupFilename. Copy defaults
	/// overwrite to false, so callers replacing an existing destination pass true.
	/// FindHeaderChecker returns a checker whose IsValid expects the first 512 bytes of the file.
	/// </summary>
	public interface IFile
    {
        /// <summary>
		/// Create file
		/// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Stream Create(string path);
		
        /// <summary>
		/// Open file
		/// </summary>
        Stream Open(string path, FileMode mode, FileAccess access);

        /// <summary>
        /// Open file
        /// </summary>
        Stream Open(string path, FileMode mode, FileAccess access, FileShare share);
		
        /// <summary>
        /// Open a file containing backup data
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>File stream</returns>
        Stream OpenRead(bool useVss, string path);

		/// <summary>
		/// Open a file containing backup data
		/// </summary>
		/// <param name="path">File path</param>
		/// <returns>File stream</returns>
		Stream OpenBackupRead(bool useVss, string path);

        /// <summary>
        /// Open a file to write backup data
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="isFolder">The file is a directory</param>
        /// <param name="restoreAcl"></param>
        /// <returns>File stream</returns>
        Stream OpenBackupWrite(string path, bool isFolder, bool restoreAcl);
	
		/// <summary>
		/// Read all the file content
		/// </summary>
		/// <param name="path">File path</param>
		/// <returns>File content</returns>
		byte[] ReadAllBytes(string path);
		
		/// <summary>
		/// Delete file
		/// </summary>
		/// <param name="path"></param>
		void Delete(string path);

        /// <summary>
        /// Check if a file exists
        /// </summary>
        /// <param name="indexFilename">File path</param>
        /// <param name="useVss">Translate path for vss usage</param>
        /// <returns></returns>
        bool Exists(bool useVss, string indexFilename);

	    /// <summary>
	    /// Move the specified file to a new destination.
	    /// </summary>
	    /// <param name="sourceFilename"></param>
	    /// <param name="destinationFilename"></param>
	    void Move(string sourceFilename, string destinationFilename);

		/// <summary>
		/// Replace a file by another, using destination filename as a backup name
		/// </summary>
        void Replace(string sourceFilename, string destinationFilename, string destinationBackupFilename);

	    /// <summary>
	    /// Sets the date and time, in coordinated universal time (UTC), that the specified file was last written to.
	    /// </summary>
	    void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc);

		/// <summary>
		/// Sets the specified FileAttributes of the file on the specified path.
		/// </summary>
		void SetFileAttributes(string path, FileAttributes attributes);

		/// <summary>
		/// Copies an existing file to a new file. Overwriting a file of the same name is allowed.
		/// </summary>
		void Copy(string source, string destination, bool overwrite = false);

		/// <summary>
		/// Returns the date and time that the specified file or directory was last written to.
		/// </summary>
		/// <returns></returns>
		DateTime GetLastWriteTimeUtc(string path);

		/// <summary>
		/// Find file header checker
		/// </summary>
		IFileHeaderChecker FindHeaderChecker(string fileName);
    }
}
