using System;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    /// <summary>
    /// Class which represent report details resume.
    /// Is used in report notifications window.
    /// A line of this class is stocked in a sqlite database.
    /// </summary>
    [Serializable]
    public class ReportDetail
    {
        /// <summary>
        /// identifier of report detail. Used in sqlite databse.
        /// </summary>
        public virtual long Id { get; set; }

        /// <summary>
        /// Identifier of report, owner of this item.
        /// </summary>
        public virtual long ReportId { get; set; }

        /// <summary>
        /// The saveset item identifier.
        /// </summary>
        public virtual long ItemId { get; set; }

        /// <summary>
        /// Fullname (folder + filename) of file/folder concerned by this level of log.
        /// </summary>
        public virtual string Path { get; set; }

        /// <summary>
        /// Last modification time to local file system.
        /// </summary>
        public virtual long Time { get; set; }

        /// <summary>
        /// Size of the concerning file.
        /// </summary>
        public virtual long Size { get; set; }

        /// <summary>
        /// State of backup concerning the file.
        /// </summary>
        public virtual FileState State { get; set; }

        /// <summary>
        /// Message concerning report.
        /// It can be an exception
        /// </summary>
        public virtual string Memo { get; set; }

        /// <summary>
        /// To precise wheter file is deleted because of old version, or if it's shrink version of directory.
        /// </summary>
        public virtual FileDeletionReason DeletionReason { get; set; }

        /// <summary>
        /// File name
        /// </summary>
        public virtual string FileName { get; set; }

        /// <summary>
        /// Directory name
        /// </summary>
        public virtual string DirectoryName { get; set; }

        /// <summary>
        /// Gets the 'diagnostics' type error code.
        ///  It is used to differentiate two different errors associated with the same <see cref="State"/>
        /// </summary>
        /// <value>Diagnostics error code</value>
        public virtual int ErrorCode { get; set; }

        /// <summary>
        /// This is derived from State and is not stored separately.
        /// </summary>
        public virtual bool IsError
        {
            get
            {
                return FileStateHelper.IsError(State);
            }
        }
    }
}
