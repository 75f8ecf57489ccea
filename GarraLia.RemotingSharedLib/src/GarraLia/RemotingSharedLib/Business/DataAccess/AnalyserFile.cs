/*
 * Flat record of a scanned file, linked to its directory both by the Directory reference and by
 * FolderId; Extension and ModificationDate are computed from the stored fields.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using System;
using System.IO;

namespace GarraLia.RemotingSharedLib.Business.DataAccess
{
    [Serializable]
    public class AnalyserFile : IAnalyserFile
    {
        public virtual AnalyserDirectory Directory { get; set; }
        public virtual long FileId { get; set; }
        public virtual long FolderId { get; set; }
        public virtual long Size { get; set; }
        public virtual string FileName { get; set; }
        public virtual DateTime ModificationTime { get; set; }
        public virtual bool IsAccessDenied { get; set; }
        public virtual bool IsSystem { get; set; }
        public virtual bool IsHidden { get; set; }
        public virtual bool IsReparsePoint { get; set; }
        /// <summary>
        /// Path.GetExtension keeps the dot: "report.pdf" gives ".pdf", and a name with no dot gives
        /// an empty string.
        /// </summary>
        public virtual string Extension { get { return Path.GetExtension(FileName); } }
        public virtual string FileType { get; set; }
        public virtual bool IsPathTooLong { get; set; }
        public virtual bool IsFilterable { get { return true; } }

        public virtual DateTime ModificationDate
        {
            // Unlike the directory record, the stored time is not optional, so no fallback is
            // needed.
            get { return ModificationTime; }
        }
    }
}
