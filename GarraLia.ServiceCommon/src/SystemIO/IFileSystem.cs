namespace GarraLia.ServiceCommon.SystemIO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Utils;
    using Business.Preferences;
    using Exceptions;

    /// <summary>
    /// Exception handler
    /// </summary>
    /// <param name="fileSystemInfo">File system information</param>
    /// <param name="e">Encountered exception</param>
    /// <returns></returns>
    public delegate ExceptionDefinition FileSystemInfoExceptionHandler(IFileSystemInfo fileSystemInfo, Exception e);

    /// <summary>
    /// Entry point to file system access: File, Directory, Path, Volume and ShadowCopy hang off
    /// this object. Path arguments that take useVss put that flag first. During enumeration,
    /// exceptionHandler is called per failing item and returns the ExceptionDefinition that decides
    /// how the error is treated. PrepareForBackup and PrepareForRestore return contexts that must
    /// be disposed when the operation ends.
    /// </summary>
    public interface IFileSystem
		{
			/// <summary>
			/// Enumerate directory content
			/// </summary>
			/// <param name="useVss">
			/// Use vss
			/// </param>
			/// <param name="path">
			/// Directory path (for default impl, use IPath.Combine to combine drive with a relative path)
			/// </param>
			/// <param name="exceptionHandler">
			/// Handle error that occured while enumerating directory content
			/// </param>
			/// <returns>
			/// Directory content
			/// </returns>
			IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, string path, FileSystemInfoExceptionHandler exceptionHandler);

			/// <summary>
			/// Enumerate directory content
			/// </summary>
			/// <param name="useVss">
			/// Use vss
			/// </param>
			/// <param name="path">
			/// Directory path (for default impl, use IPath.Combine to combine drive with a relative path)
			/// </param>
			/// <param name="toIgnore">Directory/File to ignore</param>
			/// <param name="exceptionHandler">
			/// Handle error that occured while enumerating directory content
			/// </param>
			/// <returns>
			/// Directory content
			/// </returns>
			IEnumerable<IFileSystemInfo> EnumerateFileSystemInfo(bool useVss, string path, Func<IFileSystemInfo, bool> toIgnore, FileSystemInfoExceptionHandler exceptionHandler);

			/// <summary>
			/// With useVss true the path is read through the shadow copy rather than the live
			/// volume.
			/// </summary>
			IFileInfo GetFileInfo(bool useVss, string path);

			/// <summary>
			/// The parameter takes a directory path; the same useVss rule applies.
			/// </summary>
			IDirectoryInfo GetFolderInfo(bool useVss, string getDirectoryName);

			DriveInfo GetDriveInfo(string path);

			/// <summary>
			/// Gets files manager
			/// </summary>
			IFile File { get; }

			/// <summary>
			/// Gets directories manager
			/// </summary>
			IDirectory Directory { get; }

			/// <summary>
			/// Gets path manager
			/// </summary>
			IPath Path { get; }

			/// <summary>
			/// Gets volume manager
			/// </summary>
			IVolume Volume { get; }

			/// <summary>
			/// Gets vss support
			/// </summary>
			IVssHelper ShadowCopy { get; }

			/// <summary>
			/// Gets data path
			/// </summary>
			string CommonApplicationData { get; }

            /// <summary>
            /// Create a zip stream with single file inside
            /// </summary>
            /// <remarks>
            /// Zip archive store modification date of the file
            /// </remarks>
            Stream CreateZipStream(Stream inputStream, string originalFile, string tempFolder, DateTime modificationDate);

			/// <summary>
			/// Gets the disk usage for the specified path
			/// </summary>
			/// <param name="path">Specified path</param>
			/// <returns>Disk usage</returns>
			DiskUsageInfo GetDiskUsage(string path);
		
			/// <summary>
			/// Gets a unique id
			/// </summary>
			/// <returns>A unique id</returns>
			long GetNextTempId();

			/// <summary>
			/// Dispose the returned context to restore prompting; keep it in a using block around
			/// calls that must not prompt for share credentials.
			/// </summary>
			IDisposable SuppressPromptCredentials();

			/// <summary>
			/// Get quick access folders
			/// </summary>
			Dictionary<QuickAccessFolders, string> GetQuickAccessFolders(IPreferencesManager pref, bool isProVersion);

            /// <summary>
            /// Prepare access to file system for backup
            /// </summary>
            IDisposable PrepareForBackup();

            /// <summary>
            /// Prepare access to file system for restore
            /// </summary>
            IDisposable PrepareForRestore();
        }
}
