/*
 * Flat record of a scanned directory. Name and FileName both derive from Path, and
 * ModificationDate turns the optional time into a plain value.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using System;

namespace GarraLia.RemotingSharedLib.Business.DataAccess
{

    [Serializable]
    public class AnalyserDirectory : IAnalyserDirectory
    {
        public virtual long FolderId { get; set; }
        public virtual string Path { get; set; }
        public virtual string Name
        {
            get { return Path.GetDirectoryName(); }
        }
        public virtual DateTime? ModificationTime { get; set; }
        public virtual bool IsAccessDenied { get; set; }
        public virtual bool IsSystem { get; set; }
        public virtual bool IsHidden { get; set; }
        public virtual bool IsPathTooLong { get; set; }
        public virtual bool IsReparsePoint { get; set; }
        public virtual long FilesCount { get; set; }
        public virtual bool IsFilterable { get { return true; } }

        public virtual string FileName
        {
            get { return Name; }
        }

        public virtual DateTime ModificationDate
        {
            // With no stored time this returns the current local time, so each read of an undated
            // directory gives a new value.
            get { return (ModificationTime.HasValue) ? ModificationTime.Value : DateTime.Now; }
        }
    }
}
