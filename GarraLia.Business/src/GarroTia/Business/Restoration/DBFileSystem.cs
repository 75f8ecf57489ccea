/*
 * Abstract base for file-system entries backed by an IClientItemsRepository. It keeps the path,
 * name, existence flag and parent in protected fields that derived classes fill. It gives fixed
 * answers for attributes a repository entry lacks: not hidden, not system, never access-denied.
 * Id, modification date, type, filterability and path opening or creation are left to subclasses.
 * It also carries the database state and time required by IFileSystemDbState.
 */
using System;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.Business.Restoration
{
    public abstract class DBFileSystem : MarshalByRefObject, IIOFileSystem, IFilterable, IFileSystemDbState
    {
        protected string _path;
        protected string _name;
        protected bool _exists;
        protected readonly IClientItemsRepository ItemsRepository;

        public DBFileSystem(IClientItemsRepository itemsRepository)
        {
            ItemsRepository = itemsRepository;
            // Starting from "" keeps Path non-null, so IsPathTooLong does not throw before a
            // subclass sets a path.
            _path = "";
        }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Returns the stored flag without checking storage; this class never sets it, so it stays
        /// false until a subclass does.
        /// </summary>
        public bool Exists()
        {
            return _exists;
        }

        public bool IsPathValid()
        {
            // Null, empty and whitespace-only paths are invalid; "  " trims to "" and gives false.
            if (_path == null || "" == _path.Trim())
            {
                return false;
            }
            return true;
        }

        public string Name
        {
            get { return _name; }
        }

        public abstract long Id { get; }

        public abstract long ModificationDate { get; set; }

        public abstract FileAttributeType Type { get; }

        public IDirectoryFS Parent
        {
            get { return _parent; }
        }

        public IDriveFS RootDrive
        {
            get;
            protected set;
        }

        public bool IsHidden
        {
            get { return false; }
        }

        public bool IsSystem
        {
            get { return false; }
        }

        public bool IsPathTooLong
        {
            get { return Path.Length > 256; }
        }

        public void SetRootDrive(IDriveFS rootDrive)
        {
            RootDrive = rootDrive;
        }

        public bool IsAccessDenied
        {
            get { return false; }
        }

        public void RetryAccess()
        {
        }

        public bool IsRoot
        {
            // Requires a RootDrive and uses exact, case-sensitive string equality, so "c:\" does
            // not match "C:\".
            get { return RootDrive != null && Path == RootDrive.RootDirectory.Path; }
        }

        public string RootName
        {
            get
            {
                if (RootDrive != null)
                {
                    return RootDrive.Name;
                }
                // Without a RootDrive, the root is derived from this entry's own path instead of a
                // drive name.
                return SystemIOHelper.GetPathRoot(Path);
            }
        }

        public abstract IIOFileSystem toBeOpenedAt(string path);

        public abstract IIOFileSystem toBeOpenedAt(string path, IDirectoryFS parent);

        public abstract IIOFileSystem toBeCreatedAt(string path);

        public abstract bool IsFilterable { get; }

        string IFilterable.FileName
        {
            get { return Name; }
        }

        protected IDirectoryFS _parent;

        #region IFilterable Membres

        DateTime IFilterable.ModificationDate
        {
            get
            {
                // Treats the stored long as ticks: 0 gives DateTime.MinValue, and a negative or
                // too-large value throws ArgumentOutOfRangeException.
                return new DateTime(ModificationDate);
            }
        }

        #endregion

        #region IFileSystemDbState Membres

        public FileState DbState { get; set; }
        public long Time { get; set; }

        #endregion
    }
}
