/*
 * Defines the work items for files, directories, groups and volumes that a worker handles. Each
 * item's Process and Abort call back into the IItemWorker with the item itself, so the worker's
 * overload for the concrete type is chosen. AWorkItemBase holds the item id, state, error code and
 * deletion reason, copied from a file or directory description or from another item.
 * ABlockItemBase adds hash, full name and size access, which the file and directory items forward
 * to their wrapped info objects. Group and volume items keep a list of the file items that belong
 * to them.
 */
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VDS;
using System.Collections.Generic;
using GarraLia.ProcessToolbox.Interfaces;

namespace GarraLia.ProcessToolbox.WorkItems
{

    /// <summary>
    /// Shared identity and status of every work item; the copy constructor also carries over error
    /// and deletion details, so a copy keeps the outcome of earlier processing.
    /// </summary>
    public abstract class AWorkItemBase : WorkItem
    {
        protected AWorkItemBase()
        {
            
        }
        
        protected AWorkItemBase(IDirectoryInfo item)
        {
            ItemId = item.Id;
            State = item.State;
        }

        protected AWorkItemBase(IFileInfo item)
        {
            ItemId = item.Id;
            State = item.State;
        }

        protected AWorkItemBase(AWorkItemBase item)
        {
            ItemId = item.ItemId;
            State = item.State;
            ErrorCode = item.ErrorCode;
            ErrorMessage = item.ErrorMessage;
            DeletionReason = item.DeletionReason;
        }

        public long ItemId { get; set; }
        public FileState State { get; set; }
        public int ErrorCode { get; set; }
        public FileDeletionReason DeletionReason { get; set; }

    }

    public abstract class ABlockItemBase : AWorkItemBase
    {
        /// <summary>
        /// Content hash of the wrapped item; the file and directory subclasses read it from their
        /// info object, so that object must be set first.
        /// </summary>
        public abstract byte[] Hash { get; }
        public abstract string FullName { get; }

        protected ABlockItemBase()
        {

        }

        protected ABlockItemBase(IDirectoryInfo item) : base(item)
        {

        }

        protected ABlockItemBase(IFileInfo item) : base(item)
        {

        }

        protected ABlockItemBase(AWorkItemBase item) : base(item)
        {

        }

        public string HashFilePath { get; set; }

        /// <summary>
        /// Does nothing by default; only file items pass the new size on to their file info.
        /// </summary>
        public virtual void SetSize(long size)
        {
        }

    }

    public class FileWorkItem : ABlockItemBase
    {
        public IFileInfo FileInfo { get; set; }

        public string Label { get; set; }

        public long? GroupId { get; set; }
        public long? VolumeId { get; set; }

        /// <summary>
        /// Leaves FileInfo null, so Hash, FullName and SetSize fail until it is assigned.
        /// </summary>
        public FileWorkItem()
        {

        }

        public FileWorkItem(IFileInfo fi) : base(fi)
        {
            FileInfo = fi;
        }

        public FileWorkItem(FileWorkItem item) : base(item)
        {
            FileInfo = item.FileInfo;
            GroupId = item.GroupId;
            VolumeId = item.VolumeId;
        }

        /// <summary>
        /// Passing this, typed as FileWorkItem, selects the worker's file overload.
        /// </summary>
        public override void Process(IItemWorker worker)
        {
            worker.ProcessItem(this);
        }

        public override void Abort(IItemWorker worker)
        {
            worker.AbortItem(this);
        }

        public override byte[] Hash => FileInfo.Hash;

        public override string FullName => FileInfo.FullName;

        public override void SetSize(long size)
        {
            FileInfo.SetSize(size);
        }
    }

    public class DirectoryWorkItem : ABlockItemBase
    {
        public IDirectoryInfo DirectoryInfo { get; set; }

        public DirectoryWorkItem()
        {

        }

        public DirectoryWorkItem(IDirectoryInfo di) : base(di)
        {
            DirectoryInfo = di;
        }

        public DirectoryWorkItem(DirectoryWorkItem item) : base(item)
        {
            DirectoryInfo = item.DirectoryInfo;
        }

        public override void Process(IItemWorker worker)
        {
            worker.ProcessItem(this);
        }

        public override void Abort(IItemWorker worker)
        {
            worker.AbortItem(this);
        }

        public override byte[] Hash => DirectoryInfo.Hash;

        public override string FullName => DirectoryInfo.FullName;

    }

    public class GroupWorkItem : AWorkItemBase
    {
        public IGroupItem GroupItem { get; set; }

        public List<FileWorkItem> Files { get; set; } = new List<FileWorkItem>();

        /// <summary>
        /// Groups start in the Stored state, the group id becomes the item id, and Files starts
        /// empty for member file items to be added.
        /// </summary>
        public GroupWorkItem(long groupId, IGroupItem item)
        {
            ItemId = groupId;
            State = FileState.Stored;
            GroupItem = item;
        }

        public override void Process(IItemWorker worker)
        {
            worker.ProcessItem(this);
        }

        public override void Abort(IItemWorker worker)
        {
            worker.AbortItem(this);
        }
    }

    public class VolumeWorkItem : AWorkItemBase
    {
        public IVolumeInfo VolumeItem { get; set; }

        public List<FileWorkItem> Files { get; set; } = new List<FileWorkItem>();

        /// <summary>
        /// Works like the group item: the volume id is the item id, the state starts as Stored, and
        /// Files collects the volume's file items.
        /// </summary>
        public VolumeWorkItem(long volumeId, IVolumeInfo item)
        {
            ItemId = volumeId;
            State = FileState.Stored;
            VolumeItem = item;
        }

        public override void Process(IItemWorker worker)
        {
            worker.ProcessItem(this);
        }

        public override void Abort(IItemWorker worker)
        {
            worker.AbortItem(this);
        }
    }
}
