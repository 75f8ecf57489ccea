/*
 * Abstract base for filesystem entries that derives each flag from two bit sets: the
 * FileAttributes given at construction and a FileSystemState assigned later. The modification time
 * arrives as a UTC tick count and becomes a DateTime only when read. Subclasses supply FileName
 * and IsFilterable, and new items start Unselected.
 */
using System;
using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public abstract class FileSystemItem : IFilterable
    {
        #region constructor
        protected FileSystemItem(FileAttributes attributes, long lastModifiedUTC)
        {
            Attributes = attributes;
            _modificationDate = lastModifiedUTC;
            SelectionState = SelectionItemState.Unselected;
        }
        #endregion

        #region Properties
        public FileAttributes Attributes
        {
            get;
            set;
        }

        public DateTime ModificationDate
        {
            get
            {
                // The ticks are converted to a UTC DateTime on each read. A negative count, or one
                // above the largest DateTime tick value, makes this constructor throw
                // ArgumentOutOfRangeException here rather than when the item is constructed.
                return new DateTime(_modificationDate, DateTimeKind.Utc);
            }
        }

        public SelectionItemState SelectionState
        { get; set; }

        public FileSystemState FileSystemState
        { get; set; }

        public bool IsDirectory
        {
            // Masking tests a single bit, so a directory that is also hidden and system still
            // reports true for all three flags.
            get { return (Attributes & FileAttributes.Directory) == FileAttributes.Directory; }
        }

        public virtual bool IsFile
        {
            // IsFile is the inverse of IsDirectory unless a subclass overrides it.
            get { return !((Attributes & FileAttributes.Directory) == FileAttributes.Directory); }
        }

        public bool IsHidden
        {
            get { return (Attributes & FileAttributes.Hidden) == FileAttributes.Hidden; }
        }

        public bool IsSystem
        {
            get { return (Attributes & FileAttributes.System) == FileAttributes.System; }
        }

        public abstract string FileName { get; }
        public abstract bool IsFilterable { get; }
        public bool IsPathTooLong
        {
            get { return (FileSystemState & FileSystemState.PathTooLong) == FileSystemState.PathTooLong; }
        }
        public bool IsAccessDenied
        {
            get { return (FileSystemState & FileSystemState.AccessDenied) == FileSystemState.AccessDenied; }
        }
        #endregion

        #region Members
        private long _modificationDate;

        #endregion
    }
}
