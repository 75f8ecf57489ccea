/*
 * Presents a file stored in the database as an IFileInfo. It always reports an existing,
 * filterable, non-directory entry with every special flag false. Beyond the interface it carries
 * backup data (Hash, BackupAttribute, State, Processed, BackupDate, Label).
 */
using System;
using System.IO;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;
using CommonServiceLocator;

namespace GarraLia.DataAccess.FileSystem
{
    [Serializable]
    public class FileInfoDbWrapper : IFileInfo
    {
        /// <summary>
        /// Resolved once, when the type is first initialized, so a service locator must be
        /// configured before this class is first used; it serves only to take the file name out of
        /// FullName.
        /// </summary>
        private static readonly IFileSystem _filesystem = ServiceLocator.Current.GetInstance<IFileSystem>();

        public virtual long Id { get; set; }
        public FileAttributes Attributes { get; set; }
        public virtual byte[] Hash { get; set; }
        public virtual BackupFileAttribute BackupAttribute { get; set; }
        public virtual FileState State { get; set; }
        public virtual bool Processed { get; set; }
        public DateTime BackupDate { get; set; }

        /// <summary>
        /// Size has a protected internal setter, so this is the way for code outside the assembly
        /// to set it.
        /// </summary>
        public void SetSize(long value)
        {
            Size = value;
        }

        public string Label { get; set; }
        public virtual long? ParentId { get; set; }
        public virtual bool IsDirectory => false;
        public virtual bool IsRoot { get; private set; }
        public bool IsReparsePoint => false;
        public virtual bool Exists => true;
        public virtual string FullName { get; protected internal set; }
        public virtual bool IsFilterable => true;
        /// <summary>
        /// Computed from FullName on each read and never stored, so it always follows the current
        /// FullName.
        /// </summary>
        public virtual string FileName => _filesystem.Path.GetFileName(FullName);

        public virtual DateTime ModificationDate { get; protected internal set; }

        public virtual bool IsSystem => false;
        public virtual bool IsPathTooLong => false;
        public virtual bool IsAccessDenied => false;
        public virtual bool IsHidden => false;
        public virtual long Size { get; protected internal set; }
    }
}
