/*
 * Represents a directory on a local or UNC path and builds its parent chain up to a DriveFS at the
 * root. The instance is set up by toBeOpenedAt, so it is created through forDirectory and then
 * opened. Disk access follows one pattern throughout: map the drive, try the call, and when it
 * fails let ImpersonationProxy.ForPath decide whether to rethrow or repeat the call once. Listing
 * methods return child ShadowFileFS, FileFS and DirectoryFS objects filtered by ScanOptions.
 * Existence and access-denied state are cached for directories directly under a drive and can be
 * refreshed by SetRootDrive and RetryAccess.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Utils;
using Alphaleonis.Win32.Filesystem;
using Directory=Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo=Alphaleonis.Win32.Filesystem.DirectoryInfo;
using File=Alphaleonis.Win32.Filesystem.File;
using FileInfo=Alphaleonis.Win32.Filesystem.FileInfo;
using FileSystemInfo=Alphaleonis.Win32.Filesystem.FileSystemInfo;

namespace GarroTia.IOSystem
{
	/// <summary>
	/// A MarshalByRefObject is handed across remoting boundaries by reference, and the lease
	/// override below keeps it alive.
	/// </summary>
	[Serializable]
	public class DirectoryFS : MarshalByRefObject, IDirectoryFS, IFilterableDirectory, IFilterable
	{
		/// <summary>
		/// Always ends with a directory separator once toBeOpenedAt has run; the default
		/// constructor leaves a bare separator here.
		/// </summary>
		string _path;
		string _name;
		/// <summary>
		/// Cached result of the last existence check; Exists() and the listing methods rely on it
		/// only when the parent is a drive.
		/// </summary>
		bool _exists;
		bool _hasFiles;
		bool _hasSubDirectories;
		protected IDirectoryFS _parent;
		bool _isSystem;
		bool _isHidden;

        public override object InitializeLifetimeService()
        {
            // This lease will never expire
            return null;
        }

	    public long Id
	    {
	        // Always 0; a directory read from disk has no identifier here.
	        get { return 0L; }
	    }

	    /// <summary>
	    /// Works in UTC ticks both ways, and each direction is repeated once if ForPath allows a
	    /// retry.
	    /// </summary>
	    public long ModificationDate
		{
			get
			{
                ImpersonationProxy.EnsureDriveMapped(_path);
				try
				{
                    // Returns ticks of the last write time.
                    return Directory.GetLastWriteTimeUtc(_path).Ticks;
				}
				catch (Exception ex)
				{
					if (!ImpersonationProxy.ForPath(_path, ex))
					{
						throw;
					}
                    return Directory.GetLastWriteTimeUtc(_path).Ticks;
				}
			}
            set
            {
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    // The value is treated as UTC ticks of the last write time.
                    Directory.SetLastWriteTimeUtc(_path, new DateTime(value, DateTimeKind.Utc));
                }
                catch (Exception ex)
                {
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    Directory.SetLastWriteTimeUtc(_path, new DateTime(value, DateTimeKind.Utc));
                }
            }
		}

		public string Name
		{
			get { return _name; }
		}

		public DirectoryFS()
		{
            // Placeholder values until toBeOpenedAt assigns a real path and name.
            _path = System.IO.Path.DirectorySeparatorChar.ToString();
			_name = string.Empty;
		}

		/// <summary>
		/// Each access returns a fresh, unopened instance, so calls such as
		/// forDirectory.toBeOpenedAt(p) never share state.
		/// </summary>
		public static DirectoryFS forDirectory
		{
			get { return new DirectoryFS(); }
		}

		/// <summary>
		/// Directories directly under a drive answer from the cached flag; all others query the
		/// disk each time.
		/// </summary>
		public bool Exists()
		{
            if (_parent is IDriveFS)
                return _exists;

			return Exists(Path);
		}

		public string Path
		{
			get { return _path; }
		}

        public FileAttributeType Type
        {
            get { return FileAttributeType.Directory; }
        }

        public IDirectoryFS Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// Shared by every instance method that needs a live check; it applies the same map, try
		/// and retry-once pattern.
		/// </summary>
		public static bool Exists(string path)
		{
            ImpersonationProxy.EnsureDriveMapped(path);
			try
			{
                return SystemIOHelper.IsDirectory(path) == true;
			}
			catch (Exception ex)
			{
				if (!ImpersonationProxy.ForPath(path, ex))
				{
					throw;
				}
                return SystemIOHelper.IsDirectory(path) == true;
			}
		}
        /// <summary>
        /// Lists the directory on every call rather than using the _hasSubDirectories value left by
        /// GetAll.
        /// </summary>
        public bool HasSubDirectories
        {
            get
            { 
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    return Directory.GetDirectories(_path).Length > 0;
                }
                catch (Exception ex)
                {
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    return Directory.GetDirectories(_path).Length > 0;
                }
            }
        }

		/// <summary>
		/// Any failure inside is wrapped as IOFileSystemException; the outer handler then either
		/// rethrows it or repeats the whole method by calling itself.
		/// </summary>
		public IIOFileSystem toBeCreatedAt(string path)
		{
            ImpersonationProxy.EnsureDriveMapped(path);
			try
			{
				try
				{
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    return forDirectory.toBeOpenedAt(path);
                }
				catch (Exception ex)
				{
					throw new IOFileSystemException(string.Format("Cannot load the following path {0} for directory creation.", path), ex);
				}
			}
			catch (Exception ex)
			{
				if (!ImpersonationProxy.ForPath(path, ex))
				{
					throw;
				}
				return toBeCreatedAt(path);
			}
		}
		/// <summary>
		/// The retry decision is made with this instance's own path, not the path being created,
		/// and the drive is not mapped beforehand.
		/// </summary>
		public IIOFileSystem CreateDirectory(string path)
		{
			try
			{

                Directory.CreateDirectory(path);
				return forDirectory.toBeOpenedAt(path);
			}
			catch (Exception ex)
			{
				if (!ImpersonationProxy.ForPath(_path, ex))
				{
					throw;
				}
				
                Directory.CreateDirectory(path);
				return forDirectory.toBeOpenedAt(path);
			}
		}

        public void Delete(bool recursive)
	    {
			try
			{ 
                SystemIOHelper.DeleteDirectory(_path,recursive);
	            return;
			}
			catch (Exception ex)
			{
				if (!ImpersonationProxy.ForPath(_path, ex))
				{
					throw;
				}
                SystemIOHelper.DeleteDirectory(_path, recursive);
	            return;
			}
	    }
	    /// <summary>
	    /// The move runs only when the old directory exists and the names differ ignoring case, so
	    /// a rename such as "Data" to "data" is skipped; the new path is opened either way.
	    /// </summary>
	    public IIOFileSystem RenameDirectory(string oldPath, string newPath)
	    {
            if (Directory.Exists(oldPath) && string.Compare(oldPath, newPath, StringComparison.CurrentCultureIgnoreCase) != 0)
                Directory.Move(oldPath, newPath);

	        return forDirectory.toBeOpenedAt(newPath);
	    }
        

		/// <summary>
		/// Opens this instance at path and fills in name, flags, parent and root drive. With a null
		/// parent it walks upward, and each ancestor opens its own parent until GetParentDirectory
		/// returns null and a DriveFS is made. The loop allows at most two attempts, one before and
		/// one after ForPath approves a retry.
		/// </summary>
		public virtual IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent)
		{
		    bool impersonationHasBeenTried = false;
			while (true)
			{
                ImpersonationProxy.EnsureDriveMapped(path);
				try
				{
                    // A network root is a UNC path ("\\...") whose path root equals the path
                    // without trailing separators, and only when there is no parent or the parent
                    // is a drive.
                    bool isNetworkRoot = (parent == null || parent is IDriveFS)  && 
                        path.StartsWith("\\\\") && 
                        SystemIOHelper.GetPathRoot(path) == path.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                                        
					_path = path;
                    // Normalises the stored path, e.g. "C:\Data" becomes "C:\Data\", so Combine
                    // and Length checks see a trailing separator.
                    if (!_path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                        _path += System.IO.Path.DirectorySeparatorChar;

				    try
				    {
				        _exists = Exists(_path);
				        IsAccessDenied = false;
				    }
				    catch (UnauthorizedAccessException)
				    {
				        // A directory that cannot be read is treated as existing but
				        // access-denied, so it still appears in listings unless ScanOptions
				        // excludes it.
				        _exists = true;
                        IsAccessDenied = true;
				    }

				    if (_exists && !IsAccessDenied)
				    {
                        // Uses the path as passed, not the normalised _path.
                        DirectoryInfo dirInfo = SystemIOHelper.GetDirectoryInfo(path);

				        _isHidden = dirInfo.IsHidden();
				        _isSystem = dirInfo.IsSystemFile();

				        if (isNetworkRoot)
				            _name = path.GetRemoteDriveLabel();
				        else
                            _name = dirInfo.Name;

				        if (parent == null)
				        {
                            // Opening the parent starts the same walk for it, so one call here
                            // builds the whole chain up to the drive.
                            var parentDirInfo = SystemIOHelper.GetParentDirectory(dirInfo);
                            if (parentDirInfo != null)
				                _parent = (IDirectoryFS) forDirectory.toBeOpenedAt(parentDirInfo.GetRegularPath());
                            else
				            {
				                try
				                {
				                    if (isNetworkRoot)
				                    {
				                        // A network share has no DriveInfo, so the drive is built
				                        // from the share label with an empty volume label.
				                        _parent = new DriveFS(
                                            _name, 
                                            string.Empty, 
                                            this, 
				                            System.IO.DriveType.Network);
				                    }
				                    else
				                    {
				                        System.IO.DriveInfo parentDriveInfo = new System.IO.DriveInfo(path);
				                        _parent = new DriveFS(
                                            parentDriveInfo.Name,
				                            parentDriveInfo.VolumeLabel,
				                            this,
				                            parentDriveInfo.DriveType);
				                    }
				                }
				                catch
				                {
				                    // If drive details cannot be read, the directory is left
				                    // without a parent and RootDrive stays unset.
				                    _parent = null;
				                }
				            }
				        }
				        else
				        {
				            _parent = parent;
				        }
				    }
				    else
				    {
				        // Without a readable directory, the name comes from the drive when the
				        // parent is one, otherwise from the last path segment, e.g. "C:\Data\Sub\"
				        // gives "Sub"; the given parent is used as is, with no upward walk.
				        _name = parent is IDriveFS ? parent.Name : Alphaleonis.Win32.Filesystem.Path.GetFileName(_path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
				        _parent = parent;
				    }

				    if (_parent != null)
				    {
				        // Either the parent is the drive itself or the drive is inherited from the
				        // parent, so every opened directory with a parent shares one root drive.
				        RootDrive = _parent as IDriveFS ?? _parent.RootDrive;
				    }
				    break;
				}
				catch (Exception ex)
				{
                    // A second failure, or one that ForPath declines, propagates to the caller.
                    if (impersonationHasBeenTried || !ImpersonationProxy.ForPath(path, ex))
					{
						throw;
					}
				    impersonationHasBeenTried = true;
				}
			}
			return this;
		}
		public IIOFileSystem toBeOpenedAt(string path)
		{
			return toBeOpenedAt(path, null);
		}

        /// <summary>
        /// These three checks always report true for a directory.
        /// </summary>
        public bool HasRestorableItems()
        {
            return true;
        }
        public bool ContainsItemsByState(List<FileState> states)
        {
            return true;
        }
        public bool ContainsItems()
		{
			return true;
		}

        /// <summary>
        /// Files are listed before subdirectories. An entry whose attributes read as -1 skips the
        /// system, hidden and reparse-point tests. Reparse points are otherwise always left out.
        /// The path-too-long and access-denied filters are applied to the opened child objects.
        /// </summary>
        public virtual IIOFileSystem[] GetAll(ScanOptions scanOptions)
        {
            // A directory under a drive that was missing when last checked lists as empty without
            // touching the disk.
            if (_parent is IDriveFS && !_exists)
                return new IIOFileSystem[0];

            DirectoryInfo[] subDirectories = new DirectoryInfo[0];
            FileInfo[] files = new FileInfo[0];
			bool impersonationHasBeenTried = false;
			// The flag drives the loop: a first failure approved by ForPath sets it and repeats
			// the body, success clears it and ends the loop, and a second failure rethrows.
			do
			{
                ImpersonationProxy.EnsureDriveMapped(_path);
				try
				{
			        
                    if (!Exists(_path))
                        return new IIOFileSystem[0];
                    files = SystemIOHelper.GetDirectoryInfo(_path).GetFiles();
					_hasFiles = files.Length > 0;
                    subDirectories = SystemIOHelper.GetDirectoryInfo(_path).GetDirectories();
                    impersonationHasBeenTried = false;
				}
                catch (Exception ex)
                {
                    if (impersonationHasBeenTried || !ImpersonationProxy.ForPath(_path, ex))
					{
						throw;
					}
                    impersonationHasBeenTried = true;
                }
			}
			while (impersonationHasBeenTried);
			_hasSubDirectories = subDirectories.Length > 0;

			List<IIOFileSystem> result = new List<IIOFileSystem>(files.Length + subDirectories.Length);
			if (_hasFiles)
				foreach (FileInfo file in files)
				{
                    if ((int)file.Attributes == -1 ||
					    ((scanOptions.IncludeSystemFiles || !file.IsSystemFile()) &&
                            (scanOptions.IncludeHiddenFiles || !file.IsHidden()) &&
                            ((file.Attributes & System.IO.FileAttributes.ReparsePoint) != System.IO.FileAttributes.ReparsePoint)))
				    {
					    // Files are opened as ShadowFileFS objects with this directory as parent,
					    // so they do not walk up the tree again.
					    IIOFileSystem fileFS = ShadowFileFS.forFile.toBeOpenedAt(Alphaleonis.Win32.Filesystem.Path.Combine(_path, file.Name), this);
                        if((scanOptions.IncludePathTooLongFiles || !fileFS.IsPathTooLong) &&
                            (scanOptions.IncludeAccessDeniedFiles || !fileFS.IsAccessDenied))
						    result.Add(fileFS);
				    }
				}
			if (_hasSubDirectories)
				foreach (DirectoryInfo folder in subDirectories)
				{
                    if ((int)folder.Attributes == -1 ||
					    ((scanOptions.IncludeSystemFiles || !folder.IsSystemFile()) &&
					    (scanOptions.IncludeHiddenFiles || !folder.IsHidden()) &&
                            ((folder.Attributes & System.IO.FileAttributes.ReparsePoint) != System.IO.FileAttributes.ReparsePoint)))
				    {
					    // Subdirectories get this instance as parent and therefore share its root
					    // drive.
					    IIOFileSystem directoryFS = forDirectory.toBeOpenedAt(Alphaleonis.Win32.Filesystem.Path.Combine(_path, folder.Name), this);
                        if ((scanOptions.IncludePathTooLongFiles || !directoryFS.IsPathTooLong) &&
                            (scanOptions.IncludeAccessDeniedFiles || !directoryFS.IsAccessDenied))
						    result.Add(directoryFS);
				    }
				}

			return result.ToArray();
		}
        public IDriveFS RootDrive { get; private set; }

        public bool IsHidden
    	{
    		get { return _isHidden; }
    	}
		public bool IsSystem
		{
			get { return _isSystem; }
		}


        public bool IsPathTooLong
        {
            get
            {
                // Counts the stored path including its trailing separator: 256 characters is fine,
                // 257 is too long.
                if (Path.Length <= 256)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Replaces the drive parent and re-checks existence, refreshing the cached flag that
        /// Exists() and the listing methods use for directories under a drive.
        /// </summary>
        public void SetRootDrive(IDriveFS rootDrive)
        {
            RootDrive = rootDrive;
            if (_parent is IDriveFS)
            {
                _parent = rootDrive;
                _exists = Exists(_path);
            }
        }

        public bool IsAccessDenied { get; private set; }

	    /// <summary>
	    /// Retries directory ancestors that are denied first, stopping at the drive level. It
	    /// clears the denied flag when the existence check succeeds and sets it again on
	    /// UnauthorizedAccessException, in which case _exists keeps its previous value.
	    /// </summary>
	    public void RetryAccess()
	    {
	        try
	        {
	            if (_parent != null && !(_parent is IDriveFS) && _parent.IsAccessDenied)
	                _parent.RetryAccess();

                _exists = Exists(_path);
	            IsAccessDenied = false;
	        }
	        catch (UnauthorizedAccessException)
	        {
	            IsAccessDenied = true;
	        }
	    }

	    public bool IsRoot
	    {
            // True only when this is the same instance the root drive holds as its root directory.
            get { return RootDrive != null && this == RootDrive.RootDirectory; }
        }

	    public string RootName
	    {
            get
		{
                // Falls back to the path root when no drive was attached, for example after
                // DriveInfo could not be read.
                return RootDrive != null ? RootDrive.Name : SystemIOHelper.GetPathRoot(Path);
            }
	    }

	    bool IFilterable.IsFilterable
        {
            get { return true; }
        }

        string IFilterable.FileName
        {
            get { return Name; }
        }

        DateTime IFilterable.ModificationDate
        {
            // Builds the DateTime from UTC ticks without a Kind, so the result is Unspecified.
            get { return new DateTime(ModificationDate); }
        }

        /// <summary>
        /// Lazy variant of GetAll: nothing runs and no exception surfaces until enumeration starts.
        /// Files come back as plain FileFS and directories are opened without a parent, so each one
        /// walks up its own parent chain. Filtering goes through ExcludeFromCount, which applies no
        /// access-denied or -1 attribute rule.
        /// </summary>
        public IEnumerable<IIOFileSystem> GetAllForCount(ScanOptions scanOptions)
        {
            if (_parent is IDriveFS && !_exists)
                yield break;

            DirectoryInfo[] subDirectories = new DirectoryInfo[0];
            FileInfo[] files = new FileInfo[0];
            bool impersonationHasBeenTried = false;
            do
            {
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {

                    if (!Exists(_path))
                        yield break;
                    files = SystemIOHelper.GetDirectoryInfo(_path).GetFiles();
                    _hasFiles = files.Length > 0;
                    subDirectories = SystemIOHelper.GetDirectoryInfo(_path).GetDirectories();
                    impersonationHasBeenTried = false;
                }
                catch (Exception ex)
                {
                    if (impersonationHasBeenTried || !ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    impersonationHasBeenTried = true;
                }
            }
            while (impersonationHasBeenTried);
            _hasSubDirectories = subDirectories.Length > 0;

            if (_hasFiles)
                foreach (FileInfo file in files)
                {
                    if (ExcludeFromCount(file, scanOptions))
                        continue;

                    yield return new FileFS(file.GetRegularPath(), this);
                }

            if (_hasSubDirectories)
                foreach (DirectoryInfo folder in subDirectories)
                {
                    if (ExcludeFromCount(folder, scanOptions))
                        continue;

                    yield return forDirectory.toBeOpenedAt(folder.GetRegularPath());
                }
        }

        /// <summary>
        /// Reports whether an entry is left out: system or hidden entries unless allowed, every
        /// reparse point, and paths over 256 characters unless allowed. After ForPath approves a
        /// retry, Refresh reloads the attributes before they are read again.
        /// </summary>
        static bool ExcludeFromCount(FileSystemInfo file, ScanOptions scanOptions)
        {
            bool impersonationHasBeenTried = false;
            do
            {
                try
                {
                    if (impersonationHasBeenTried)
                        file.Refresh();

                    bool skipIt =
                        (!scanOptions.IncludeSystemFiles && file.IsSystemFile()) ||
                        (!scanOptions.IncludeHiddenFiles && file.IsHidden()) ||
                        ((file.Attributes & System.IO.FileAttributes.ReparsePoint) == System.IO.FileAttributes.ReparsePoint);

                    skipIt = skipIt || (!scanOptions.IncludePathTooLongFiles && file.GetRegularPath().Length > 256);

                    return skipIt;
                }
                catch (Exception ex)
                {
                    if (impersonationHasBeenTried || !ImpersonationProxy.ForPath(file.GetRegularPath(), ex))
                    {
                        throw;
                    }
                    impersonationHasBeenTried = true;
                }
            } while (impersonationHasBeenTried);

            return false;
        }
    }
}
