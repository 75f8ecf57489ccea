namespace GarroTia.IOSystem
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using Alphaleonis.Win32.Filesystem;

    using GarroTia.IOSystem.Impersonation;
    using GarroTia.RemotingSharedLib.Business;
    using GarroTia.RemotingSharedLib.Business.Exceptions;
    using GarroTia.RemotingSharedLib.Business.IOSystem;
    using GarroTia.RemotingSharedLib.Business.SaveSetContent;

    using File = Alphaleonis.Win32.Filesystem.File;
    using Path = Alphaleonis.Win32.Filesystem.Path;
    using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
    using FileAccess = Alphaleonis.Win32.Filesystem.FileAccess;
    using FileShare = Alphaleonis.Win32.Filesystem.FileShare;

    /// <summary>
    /// represents a Filesystem File
    /// </summary>
    [Serializable]
    public class FileFS : MarshalByRefObject, IFileFS, IIOFileSystem, IFilterableFile, IFilterable
    {
        #region Fields

        /// <summary>
        /// Set only from the path in the path constructor and in toBeOpenedAt; the empty
        /// constructor leaves it null.
        /// </summary>
        private string _name;
        // protected because it is a definite part of the interface
        protected string _path;
        private IDirectoryFS _parent;

        private bool _UseSharedRead = false;

        #endregion

        #region CTOR

        /// <summary>
        /// Empty CTOR
        /// </summary>
        public FileFS()
        {
            // An empty path rather than null, so members that read _path do not fail on null
            // before a real path is assigned.
            _path = "";
        }

        /// <summary>
        /// Normal CTOR
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="parent">
        /// The parent.
        /// </param>
        public FileFS(string path, IDirectoryFS parent)
        {
            this._path = path;
            this._parent = parent;
            // Uses System.IO here, so a path that System.IO rejects can throw from the constructor
            // before any impersonation retry is tried.
            this._name = System.IO.Path.GetFileName(path);
            if (_parent != null)
            {
                // Throws NullReferenceException if a non-null parent does not implement
                // IIOFileSystem.
                RootDrive = (parent as IIOFileSystem).RootDrive;
            }
        }

        #endregion

        /// <summary>
        /// This might look strange but it should not describe a file or
        /// directory and only used for diff purpose
        /// </summary>
        public static FileFS forFile
        {
            // Every read returns a new empty instance, so callers can chain toBeOpenedAt on it
            // without sharing state.
            get { return new FileFS(); }
        }

        #region Implemenation of IFile

        /// <summary>
        /// returns ID
        /// </summary>
        public long Id
        {
            // Always zero; this object carries no persisted identifier.
            get { return 0; }
        }

        /// <summary>
        /// the millisecond-precision modification timestamp
        /// </summary>
        /// <remarks>
        /// we have to have milisecond precision to find the difference
        /// between old file version and new file versions
        /// </remarks>       
        public long ModificationDate
        {
            get
            {
                // Runs before the first attempt so a mapped network drive is available to this
                // process.
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    return SystemIOHelper.GetLastWriteTimeUtc(Path).Ticks;
                }
                catch (Exception ex)
                {
                    // ForPath decides whether the failure is worth one retry under impersonation;
                    // when it returns false the original exception is rethrown with its stack
                    // intact.
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {
                       throw;
                    }
                    else
                    {
                        // Exactly one retry; an exception here propagates without further retries.
                        return SystemIOHelper.GetLastWriteTimeUtc(Path).Ticks;
                    }
                }
            }
            set
            {                
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                   // The value is taken as UTC ticks, the same unit the getter returns, so a value
                   // read can be written back unchanged.
                   SystemIOHelper.SetLastWriteTimeUtc(_path, new DateTime(value, DateTimeKind.Utc));
                }
                catch (Exception ex)
                {
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {      
                       throw ;
                    }
                    else
                    {                        
                        SystemIOHelper.SetLastWriteTimeUtc(_path, new DateTime(value, DateTimeKind.Utc));
                    }
                }                
            }
        }

        /// <summary>
        /// Name of the file
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// the length in byte of the file
        /// </summary>  
        public long Size
        {
            get
            {
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    // Each read queries the disk again; the length is not cached.
                    return SystemIOHelper.GetFileInfo(_path).Length;
                }
                catch (Exception ex)
                {
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    else
                    {
                       return SystemIOHelper.GetFileInfo(_path).Length;
                    }
                }
            }
        }

        /// <summary>
        /// creates all parent-directories for the current file if they don't exist
        /// </summary>        
        public void createParents()
        {
            ImpersonationProxy.EnsureDriveMapped(_path);
            try
            {
                // Reverts any impersonation first so the folders are created as the service
                // account; only after that fails does ForPath impersonate for the retry.
                ImpersonationProxy.Revert();
                var parent = SystemIOHelper.GetParentDirectory(_path);
                // Creates the whole chain of missing parent folders, as the method summary
                // describes.
                IOExtensions.Create(parent);
            }
            catch(Exception ex)
            {
                if (!ImpersonationProxy.ForPath(_path, ex))
                {
                    throw;
                }
                else
                {
                    var parent = SystemIOHelper.GetParentDirectory(_path);
                    IOExtensions.Create(parent);
                }
            }
        }

        /// <summary>
        /// gets the file extension
        /// </summary>
        public string Extension
        {
            get { return Alphaleonis.Win32.Filesystem.Path.GetExtension(_path); }
        }

        /// <summary>
        /// checks if the file is hidden
        /// </summary>
        public bool IsHidden
        {
            get
            {
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    return SystemIOHelper.GetFileInfo(_path).IsHidden();
                }
                catch (Exception ex)
                {
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    else
                    {
                        return SystemIOHelper.GetFileInfo(_path).IsHidden();
                    }
                }
            }
        }

        /// <summary>
        /// checks wether the file is system
        /// </summary>
        public bool IsSystem
        {
            get
            {
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    return SystemIOHelper.GetFileInfo(_path).IsSystemFile();
                }
                catch (Exception ex)
                {
                    if (!ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    else
                    {
                       return SystemIOHelper.GetFileInfo(_path).IsSystemFile();
                    }
                }
            }
        }

        /// <summary>
        /// determines whether the path is too long
        /// </summary>
        /// <remarks>
        /// When using Path.Length we get the length of the string "Path"
        /// defined in our custom file/directory class
        /// </remarks>
        public bool IsPathTooLong
        {
            // Compares the character count of the full path string; 256 characters passes, 257
            // does not.
            get { return Path.Length > 256; }
        }

        /// <summary>
        /// retrieves the type in regards to the IOSystem
        /// </summary>
        public GarroTia.RemotingSharedLib.Business.FileAttributeType Type
        {
            // Always reported as Archive regardless of the attributes on disk.
            get { return GarroTia.RemotingSharedLib.Business.FileAttributeType.Archive; }
        }

        /// <summary>
        /// the parent directory object
        /// </summary>
        public IDirectoryFS Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// the absolute path of the file
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// determines whether the file exists physically
        /// </summary>
        /// <returns></returns>
        public bool Exists()
        {
            return Exists(Path);
        }

        /// <summary>
        /// determines whether the give file exists physically
        /// </summary>
        /// <returns></returns>
        public static bool Exists(string path)
        {
            ImpersonationProxy.EnsureDriveMapped(path);
            try
            {
                // Compared with true, which also covers a nullable result where null counts as not
                // a file.
                return SystemIOHelper.IsFile(path) == true;
            }
            catch (Exception ex)
            {
                if (!ImpersonationProxy.ForPath(path, ex))
                {
                    throw;
                }
                else
                {
                    return SystemIOHelper.IsFile(path) == true;
                }
            }
        }

        /// <summary>
        /// get the Stream-Object to read (which implements common) 
        /// from the IFileFS
        /// </summary>
        /// <returns></returns>
        public virtual Stream OpenRead()
        {
            // Limits the loop to two attempts: the first failure may lead to one impersonated
            // retry, the second failure always throws.
            bool firstTryFailed = false;
            while (true)
            {
                ImpersonationProxy.EnsureDriveMapped(_path);
                try
                {
                    /**
                    * Workaround   for   Windows   XP   bugs   that   prevents   some   processes   from
                    * getting   read   access   to   files   even   when   the   file   has   common   read   access.                     
                    */
                    if (this._UseSharedRead)
                    {
                        // ReadWrite sharing lets the file be read while another process holds it
                        // open for writing.
                        return SystemIOHelper.OpenFile(_path, Alphaleonis.Win32.Filesystem.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                    else
                    {
                        FileInfo fileInfo =  SystemIOHelper.GetFileInfo(_path);
                        return fileInfo.OpenRead();
                    }
                }
                catch (Exception ex)
                {
                    // Checks firstTryFailed first, so ForPath is not consulted again after the
                    // retry fails.
                    if (firstTryFailed || !ImpersonationProxy.ForPath(_path, ex))
                    {
                        throw;
                    }
                    firstTryFailed = true;
                }
            }
        }

        /// <summary>
        /// Deletes the current file
        /// </summary>
        public void Delete()
        {
            try
            {
                // Unlike the other operations there is no EnsureDriveMapped call before the first
                // attempt.
                SystemIOHelper.DeleteFile(_path);
            }
            catch (Exception ex)
            {
                if (!ImpersonationProxy.ForPath(_path, ex))
                {
                    throw;
                }
                else
                {
                    SystemIOHelper.DeleteFile(_path);
                }
            }
        }                                                                        

        /// <summary>
        /// replaces the given file with current file
        /// and renames the existing file to given file name
        /// </summary>
        /// <param name="file">file to be replaced</param>
        public void ReplaceFile(IFileFS file)
        {
            if (file.Exists())
            {
                try
                {
                    // Replace swaps the target's contents for this file's and removes this file
                    // from its old path.
                    SystemIOHelper.Replace(_path, file.Path);
                }
                catch (PlatformNotSupportedException)
                {
                    // When Replace is unsupported the target is deleted before the move; if the
                    // move then fails, the target content is already gone.
                    file.Delete();
                    SystemIOHelper.Move(_path, file.Path);
                }
            }
            else
            {
                // No target exists, so a plain move renames this file to the target path.
                SystemIOHelper.Move(_path, file.Path);
            }
        }

        /// <summary>
        /// access file atomically, opens it with read and write share permissions 
        /// </summary>
        /// <remarks>
        /// Workaround for Windows XP bugs that prevents some processes from
        /// getting read access to files even when the file has read share flag set.
        /// </remarks>
        public void SetReadShare()
        {
            // Only affects OpenRead calls made after this point; there is no way to turn it back
            // off.
            _UseSharedRead = true;
        }
        #endregion

        #region IOFileSystemOperation Implementation

        /// <summary>
        /// Covered path conversion, because in C# changing a string will create a new string not
        /// an override to the existing one
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IIOFileSystem toBeOpenedAt(string path)
        {
            return toBeOpenedAt(path, null);
        }

        /// <summary>
        /// Convers the current file to new one with given info
        /// </summary>
        /// <param name="path">path of the file</param>
        /// <param name="parent">parent directory</param>
        /// <returns></returns>
        public IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent)
        {
            // The retry bound works the same way as in OpenRead: at most two attempts.
            bool firstTryFailed = false;
            while (true)            
            {
                ImpersonationProxy.EnsureDriveMapped(path);
                try
                {
                    // The path and name are replaced before anything is checked, so this same
                    // object is changed even when a later step throws.
                    this._path = path;
                    this._name = System.IO.Path.GetFileName(path);

                    try
                    {
                        // Called only for its exception; the returned value is discarded.
                        this.Exists();
                        // Only UnauthorizedAccessException marks the object as denied; any other
                        // exception reaches the outer retry handler.
                        this.IsAccessDenied = false;
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // happen with system files like 'hyberfil.com' 
                        // and 'paggefile.sys' 
                        this.IsAccessDenied = true;
                    }


                    if (parent == null)
                    {
                        // Without a parent, one is opened for the containing folder, which may
                        // itself go through impersonation and drive mapping.
                        this._parent = (IDirectoryFS)DirectoryFS.forDirectory.toBeOpenedAt(SystemIOHelper.GetParentDirectory(path).GetRegularPath());
                    }
                    else
                    {
                        this._parent = parent;
                    }


                    if (_parent != null)
                    {
                        // When the parent is itself a drive, it becomes the root drive; otherwise
                        // the parent's root drive is inherited.
                        RootDrive = (_parent as IDriveFS) ?? _parent.RootDrive;
                    }
                    // fluent interface
                    return this;
                }
                catch (Exception ex)
                {
                    if (firstTryFailed || !ImpersonationProxy.ForPath(path, ex))
                    {
                        throw;
                    }
                    firstTryFailed = true;
                }
            }
        }

        /// <summary>
        /// converts the current one to the given path but
        /// also creates the file at the destination
        /// </summary>
        /// <param name="path">the path of the file which should be created</param>
        /// <returns>an instance of IIOFilesystem</returns>
        /// <exception cref="IIOFileSystemException">
        /// the exception will be thrown, if there was a problem during file
        /// creation please take care, that the exception from the framework 
        /// might be already wrapped.
        /// </exception>
        public IIOFileSystem toBeCreatedAt(string path)
        {
            // At most two attempts, as in OpenRead.
            bool firstTryFailed = false;
            while (true)
            {
                ImpersonationProxy.EnsureDriveMapped(path);
                try
                {
                    // An existing file is left unchanged, so its contents are not truncated.
                    if (!File.Exists(path))
                    {
                        FileStream f = File.Create(path);
                        // The stream is closed at once so no handle stays open on the new file.
                        f.Close();
                    }

                    // Returns a new object for the path; this instance is not changed.
                    return forFile.toBeOpenedAt(path);
                }
                catch (Exception ex)
                {
                    if (firstTryFailed || !ImpersonationProxy.ForPath(path, ex))
                    {
                        // The original exception is kept as the inner exception of the wrapper.
                        throw new IOFileSystemException(string.Format("The file info object could not be created for the following path {0}.", path), ex);
                    }
                    firstTryFailed = true;
                }
            }
        }

        public virtual long Write(Stream dataStream, string path)
        {
            // At most two attempts; a retry is only possible when the stream can be rewound.
            bool firstTryFailed = false;
            bool canRetry = dataStream.CanSeek;
            long startPosition = canRetry ? dataStream.Position : 0;
            while (true)
            {
            ImpersonationProxy.EnsureDriveMapped(path);
            try
            {
                // Copies in blocks of 1024 bytes.
                byte[] buffer = new byte[1024];
                long length = 0;

                try
                {
                    if (firstTryFailed)
                    {
                        dataStream.Position = startPosition;
                    }
                    // The caller's stream is disposed on success and on final failure; a
                    // seekable stream stays open after a first failure so it can be retried.
                    using (Stream source = canRetry && !firstTryFailed ? null : dataStream)
                    {
                        // Create truncates an existing file, so no old tail bytes remain after
                        // shorter new data.
                        using (Stream target = SystemIOHelper.OpenFile(path, Alphaleonis.Win32.Filesystem.FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int read;
                            do
                            {
                                // Reads until Read returns zero; the final zero-length write is
                                // harmless.
                                read = dataStream.Read(buffer, 0, buffer.Length);
                                target.Write(buffer, 0, read);
                                // Counts the bytes written, which is the value returned; for
                                // example a 2500-byte stream gives three full or partial blocks
                                // and returns 2500.
                                length += read;
                                //Flush the stream so it gives back the right progress because the putting stream
                                //is cashed
                                target.Flush();

                            } while (0 < read);
                        }
                    }
                }
                catch (Exception writeEx)
                {
                    Trace.WriteLine("Write" + writeEx.Message);
                    // On any failure the partial target is deleted, so no half-written file
                    // remains behind.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                    // Every write failure is wrapped here before the outer handler sees it, so
                    // ForPath decides a retry from the wrapper.
                    throw new IOFileSystemException(writeEx);
                }

                dataStream.Dispose();
                return length;
            }
            catch (Exception ex)
            {
                if (firstTryFailed || !ImpersonationProxy.ForPath(path, ex) || !canRetry)
                {
                   dataStream.Dispose();
                   throw;
                }
                else
                {
                    // The retry rewinds the same stream, which is kept open after the first
                    // failure; a second failure is not retried.
                    firstTryFailed = true;
                }
            }
            }
        }
        #endregion

        #region IFileFS Members

        /// <summary>
        /// Gets the root drive for this file system object.
        /// </summary>
        public IDriveFS RootDrive { get; private set; }

        /// <summary>
        /// Sets the root drive for this file system object.
        /// </summary>
        /// <param name="rootDrive">root drive to be set</param>
        public void SetRootDrive(IDriveFS rootDrive)
        {
            RootDrive = rootDrive;
        }

        /// <summary>
        /// Gets a value indicating whether access is denied for this object.
        /// </summary>
        public bool IsAccessDenied { get; private set; }
        
        /// <summary>
        /// Retries access to the file.
        /// </summary>
        public void RetryAccess()
        {
            try
            {
                // A denied parent is retried first, except when it is a drive, so access is
                // rebuilt from the top down.
                if (this._parent != null &&
                    !(this._parent is IDriveFS) &&
                    this._parent.IsAccessDenied)
                {
                    this._parent.RetryAccess();
                }

                // As in toBeOpenedAt, called only so that an access failure will throw.
                this.Exists();
                this.IsAccessDenied = false;
            }
            catch (UnauthorizedAccessException)
            {
                // happen with system files like 'hyberfil.com' 
                // and 'paggefile.sys' 
                this.IsAccessDenied = true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this file object is actually
        /// the root object.
        /// </summary>
        public bool IsRoot
        {
            get
            {
                // Reference comparison; a different object that has the same path does not count
                // as the root.
                return this.RootDrive != null
                    && this == this.RootDrive.RootDirectory;
            }
        }

        /// <summary>
        /// Gets the name of the root directory.
        /// </summary>
        public string RootName
        {
            get
            {
                if (this.RootDrive != null)
                {
                    return this.RootDrive.Name;
                }
                else
                {
                    // Without a root drive the name comes from the root of the path string.
                    return SystemIOHelper.GetPathRoot(this.Path);
                }
            }
        }

        #endregion

        #region IFilterable implementation

        bool IFilterable.IsFilterable
        {
            get { return true; }
        }

        string IFilterable.FileName
        {
            get { return this.Name; }
        }

        DateTime IFilterable.ModificationDate
        {
            // The ticks are UTC, but the resulting DateTime has an unspecified Kind.
            get { return new DateTime(this.ModificationDate); }
        }      

        #endregion


        public override object InitializeLifetimeService()
        {
            // A null lease keeps this remoted object alive for as long as the AppDomain exists,
            // instead of letting it be collected after the default lease runs out.
            return null;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
