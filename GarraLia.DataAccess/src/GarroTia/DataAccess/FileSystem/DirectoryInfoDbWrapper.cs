/*
 * Presents a stored folder as a directory entry for the shared file-system and filter interfaces,
 * without touching the disk. Its key, parent key, path, name and modification time come from the
 * database, while the directory, existence and filterable answers are fixed at true.
 */
using System;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.DataAccess.FileSystem
{
    public class DirectoryInfoDbWrapper : IDirectoryInfo, IFileSystemInfo, IFilterable, IFilterableDirectory
    {
        public virtual long Id { get; set; }           
        public virtual FileState State { get; set; }
        /// <summary>
        /// Not virtual, unlike the other members, so derived types cannot change this answer.
        /// </summary>
        public bool IsReparsePoint { get { return false; }}

        public virtual long? ParentId { get; set; }
        public virtual bool IsDirectory { get { return true; } }
        public virtual bool IsRoot { get; private set; }

        public virtual bool Exists { get { return true; } }
        public virtual string FullName { get; protected internal set; }

        public virtual bool IsFilterable { get { return true; } }
        public virtual string FileName { get; protected internal set; }
        public virtual DateTime ModificationDate { get; protected internal set; }

        /// <summary>
        /// These four flags stay false whatever the stored folder row records.
        /// </summary>
        public virtual bool IsSystem { get { return false; } }
        public virtual bool IsPathTooLong { get { return false; } }
        public virtual bool IsAccessDenied { get { return false; } }
        public virtual bool IsHidden { get { return false; } }
    }
}
