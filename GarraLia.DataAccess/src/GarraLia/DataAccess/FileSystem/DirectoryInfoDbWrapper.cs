/*
 * Presents a directory stored in the database as an IDirectoryInfo. It always reports a directory
 * that exists and is filterable, with the system, hidden, reparse-point, too-long and
 * access-denied flags all false. Id, State, ParentId, Attributes, Hash and BackupDate are freely
 * settable, while FullName, FileName and ModificationDate are set only inside the assembly or by
 * derived types.
 */
using System;
using System.IO;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;

namespace GarraLia.DataAccess.FileSystem
{
    public class DirectoryInfoDbWrapper : IDirectoryInfo
    {
        public virtual long Id { get; set; }
        public virtual FileState State { get; set; }
        public bool IsReparsePoint => false;
        public virtual long? ParentId { get; set; }
        public virtual bool IsDirectory => true;
        public virtual bool IsRoot { get; private set; }
        public virtual bool Exists => true;
        public virtual string FullName { get; protected internal set; }
        public FileAttributes Attributes { get; set; }
        public byte[] Hash { get; set; }
        public DateTime BackupDate { get; set; }
        public virtual bool IsFilterable => true;
        /// <summary>
        /// FileName is stored separately here, not taken from FullName as the file wrapper does, so
        /// the two can disagree if set inconsistently.
        /// </summary>
        public virtual string FileName { get; protected internal set; }
        public virtual DateTime ModificationDate { get; protected internal set; }

        public virtual bool IsSystem => false;
        public virtual bool IsPathTooLong => false;
        public virtual bool IsAccessDenied => false;
        public virtual bool IsHidden => false;
    }
}
