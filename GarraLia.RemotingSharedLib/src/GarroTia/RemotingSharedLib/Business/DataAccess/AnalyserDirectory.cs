/*
 * Directory record from disk analysis that also serves as a filterable item. FileName mirrors
 * Name, which the GetDirectoryName string extension derives from Path. Every member is virtual, so
 * subclasses can override it.
 */
using System;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;

namespace GarroTia.RemotingSharedLib.Business.DataAccess
{
    [Serializable]
    public class AnalyserDirectory : IAnalyserDirectory, IFilterableDirectory
    {
        public virtual long FolderId { get; set; }

        public virtual string Path { get; set; }

        public virtual string Name { get { return Path.GetDirectoryName(); } }

        public virtual DateTime? ModificationTime { get; set; }

        public virtual bool IsAccessDenied { get; set; }

        public virtual bool IsSystem { get; set; }

        public virtual bool IsHidden { get; set; }

        public virtual long FilesCount { get; set; }

        #region IFilterable

        public virtual bool IsFilterable { get { return true; } }

        public virtual string FileName { get { return Name; } }

        /// <summary>
        /// With no ModificationTime, the current local time is returned, so two reads of an undated
        /// folder can give different values.
        /// </summary>
        public virtual DateTime ModificationDate { get { return ModificationTime != null ? ModificationTime.Value : DateTime.Now; } }

        public virtual bool IsPathTooLong { get; set; }

        #endregion
    }
}
