/*
 * Abstract base class for group nodes. A group carries a name and a virtual path but no attributes
 * and no time; it is never filterable, never a file, and reports the Group item type.
 */
using System;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public abstract partial class GroupSystemItem : FileSystemItem
    {
        /// <summary>
        /// A group has no file attributes and no modification date.
        /// </summary>
        protected GroupSystemItem(string name, string virtualPath, SelectionItemState selectionState)
            : base(0, 0)
        {
            FileName = name;
            VirtualPath = virtualPath;
            SelectionState = selectionState;
        }

        public abstract GroupApplicationType GroupType { get; }

        public override string FileName { get; }
        public string VirtualPath { get; }

        public override bool IsFilterable
        {
            get { return false; }
        }

        /// <summary>
        /// This override is needed because the base test treats zero attributes as not a directory
        /// and would return true.
        /// </summary>
        public override bool IsFile
        {
            get { return false; }
        }

        public override FileAttributeType ItemType
        {
            get { return FileAttributeType.Group; }
        }
    }
}
