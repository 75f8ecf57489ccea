/*
 * File record from disk analysis, linked to its AnalyserDirectory and also usable as a filterable
 * file. ModificationDate passes ModificationTime straight through.
 */
using System;
using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.DataAccess
{
    [Serializable]
    public class AnalyserFile : IAnalyserFile, IFilterableFile
    {
        /// <summary>
        /// Directory and FolderId are set independently; nothing in this class keeps them in step.
        /// </summary>
        public virtual AnalyserDirectory Directory { get; set; }

        public virtual long FileId { get; set; }

        public virtual long FolderId { get; set; }

        public virtual long Size { get; set; }

        public virtual string FileName { get; set; }

        public virtual DateTime ModificationTime { get; set; }

        public virtual bool IsAccessDenied { get; set; }

        public virtual bool IsSystem { get; set; }

        public virtual bool IsHidden { get; set; }

        /// <summary>
        /// System.IO.Path takes the suffix from the last dot: "a.tar.gz" gives ".gz", a name with
        /// no dot gives an empty string, and a null name gives null.
        /// </summary>
        public virtual string Extension { get { return Path.GetExtension(FileName); } }

        public virtual string FileType { get; set; }

        #region IFilterable

        public virtual bool IsFilterable { get { return true; } }

        public virtual DateTime ModificationDate { get { return ModificationTime; } }

        public virtual bool IsPathTooLong { get; set; }

        #endregion
    }
}
