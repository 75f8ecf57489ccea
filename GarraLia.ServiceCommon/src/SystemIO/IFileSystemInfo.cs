namespace GarraLia.ServiceCommon.SystemIO
{
	using System;
	using System.IO;
	using RemotingSharedLib.Business.SaveSetContent;

	/// <summary>
	/// Represents a file or a directory in the client machine
	/// </summary>
	public interface IFileSystemInfo : IFilterable
	{
		/// <summary>
		/// Gets or sets the file's identifier
		/// </summary>
		long Id { get; set; }

		/// <summary>
		/// Gets or sets the file's parent identifier
		/// </summary>
        long? ParentId { get; set; }

		/// <summary>
		/// Gets whether this element is a directory
		/// </summary>
		bool IsDirectory { get; }

        /// <summary>
        /// Determine system info is root (ie drive for file or root directory)
        /// </summary>
        /// <remarks>
        /// If IFileSystemInfo is for a directory, it may not be a volume path
        /// </remarks>
        bool IsRoot { get; }

        /// <summary>
        /// Gets whether the item is a reparse point or symlink
        /// </summary>
        bool IsReparsePoint { get; }

        /// <summary>
        /// Determines whether the file or directory exists.
        /// </summary>
        bool Exists { get; }

		/// <summary>
		/// Gets the fully qualified name of the file/directory
		/// </summary>
		string FullName { get; }

        /// <summary>
        /// Gets the attributes for the file or directory.
        /// </summary>
        FileAttributes Attributes { get; }

		/// <summary>
		/// Gets the file state
		/// </summary>
        FileState State { get; }

		/// <summary>
		/// Gets or sets the file content hash code
		/// </summary>
		byte[] Hash { get; set; }

            /// <summary>
            /// Gets a the backup date of the transferred file 
            /// </summary>
            DateTime BackupDate { get; }
	}
}
