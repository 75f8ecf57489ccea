namespace GarraLia.ServiceCommon.SystemIO
{
	using System;
	using System.IO;
	using RemotingSharedLib.Business;
	using RemotingSharedLib.Business.SaveSetContent;
	using GarraLia.Utils.Extensions.Core;

	/// <summary>
	/// A file or folder that is not read from disk: an entry of a custom application, or an item
	/// that could not be read, which carries the error met (the exception passed in). It never
	/// exists on disk, and it is never hidden, system or a reparse point.
	/// </summary>
	public class VirtualFileInfoWrapper : IFileInfo, IDirectoryInfo
	{
		private readonly Exception _exception;

		/// <summary>
		/// Folder paths end with a separator, like the folders of the catalog. The name is the
		/// last part of the path.
		/// </summary>
		public VirtualFileInfoWrapper(string path, bool isDirectory, Exception exception = null)
		{
			IsDirectory = isDirectory;
			FullName = isDirectory ? path.NormalizePath() : path;
			_exception = exception;
			FileName = path.GetDirectoryName() ?? string.Empty;
		}

		public long Id { get; set; }
		public long? ParentId { get; set; }
		public bool IsDirectory { get; }
		public bool IsRoot => false;
		public bool IsReparsePoint => false;
		public bool Exists => false;
		public string FullName { get; }
		public FileAttributes Attributes => IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
		public FileState State { get; set; }
		public byte[] Hash { get; set; }
		public DateTime BackupDate { get; set; }

		public bool IsFilterable => true;
		public string FileName { get; set; }
		public DateTime ModificationDate { get; set; }
		public bool IsSystem => false;
		public bool IsHidden => false;

		/// <summary>
		/// Set by the error the item was met with, so the access-denied and too-long filters apply
		/// to it.
		/// </summary>
		public bool IsPathTooLong => _exception is PathTooLongException;
		public bool IsAccessDenied => _exception is UnauthorizedAccessException;

		public long Size { get; set; }
		public BackupFileAttribute BackupAttribute { get; set; }
		public bool Processed { get; set; }
		public string Label { get; set; }

		public void SetSize(long value)
		{
			Size = value;
		}
	}
}
