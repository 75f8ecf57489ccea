/*
 * Base class for file, directory and group nodes. It keeps raw attributes, a tick count for the
 * modification time, a selection state and a set of access-state flags, and it derives its boolean
 * flags from these with bit masks. Subclasses supply the name, the item type and whether the item
 * can be filtered.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System;
using System.IO;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public abstract class FileSystemItem : IFilterable
    {
        private readonly long _modificationDate;

        protected FileSystemItem(FileAttributes attributes, long lastModifiedUtc)
        {
            Attributes = attributes;
            _modificationDate = lastModifiedUtc;
            // New items start unselected; GroupSystemItem then overwrites this with its own state.
            SelectionState = SelectionItemState.Unselected;
        }

        public abstract string FileName { get; }

        public FileAttributes Attributes { get; set; }

        public DateTime ModificationDate
        {
            // Ticks are converted on each read, so an out-of-range value throws
            // ArgumentOutOfRangeException here rather than in the constructor.
            get { return new DateTime(_modificationDate, DateTimeKind.Utc); }
        }

        public SelectionItemState SelectionState { get; set; }

        public FileSystemState FileSystemState { get; set; }

        public bool IsDirectory
        {
            get { return (Attributes & FileAttributes.Directory) == FileAttributes.Directory; }
        }

        /// <summary>
        /// With Attributes 0 this returns true, which is why groups override it.
        /// </summary>
        public virtual bool IsFile
        {
            get { return (Attributes & FileAttributes.Directory) != FileAttributes.Directory; }
        }

        public bool IsHidden
        {
            get { return (Attributes & FileAttributes.Hidden) == FileAttributes.Hidden; }
        }

        public bool IsSystem
        {
            get { return (Attributes & FileAttributes.System) == FileAttributes.System; }
        }

        public bool IsPathTooLong
        {
            get { return (FileSystemState & FileSystemState.PathTooLong) == FileSystemState.PathTooLong; }
        }

        public bool IsAccessDenied
        {
            get { return (FileSystemState & FileSystemState.AccessDenied) == FileSystemState.AccessDenied; }
        }

        public abstract bool IsFilterable { get; }

        public abstract FileAttributeType ItemType { get; }
    }
}
