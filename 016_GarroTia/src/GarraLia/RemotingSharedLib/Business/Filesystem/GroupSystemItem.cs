using System;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public abstract partial class GroupSystemItem : FileSystemItem
    {
        /// <summary>
        /// Groups are never files and are never filterable, whatever their attributes say.
        /// </summary>
        public abstract GroupApplicationType GroupType { get; }

        public override string FileName { get; }
        public string VirtualPath { get; }

        public override bool IsFilterable
        {
            get { return false; }
        }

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
