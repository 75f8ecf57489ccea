using System;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.DataAccess.Repositories
{
    /// <summary>
    /// Base for file and directory items; the IFilterable members let filters match an item by
    /// name, date and size without knowing its concrete type.
    /// </summary>
    [Serializable]
    public abstract class AItem : IItem, IFilterable
    {
        /// <summary>
        /// Set only by the constructors taking an IIOFileSystem; the IsSystem, IsPathTooLong,
        /// IsAccessDenied and IsHidden getters read it, so on an item built from a path or a
        /// database row they fail.
        /// </summary>
        protected IIOFileSystem _file;

        public virtual long Id { get; set; }

        public virtual string Path { get; set; }

        public virtual IDirectoryItem Parent { get; set; }

        public virtual long? ParentId { get; set; }

        public virtual FileState State { get; set; }

        /// <summary>
        /// Gets a string to identify the item
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Path;
        }

        /// <summary>
        /// Gets the parent directory item
        /// </summary>
        /// <returns></returns>
        public virtual IDirectoryItem GetParent(IClientItemsRepository itemsRepository)
        {
            // A null ParentId marks a root item, so no repository lookup is made.
            if (ParentId == null)
            {
                return null;
            }
            return itemsRepository.GetById<IDirectoryItem>(ParentId.Value);
        }

        /// <summary>
        /// Indicates whether the item can be filtered or not
        /// </summary>
        public abstract bool IsFilterable { get; }

        /// <summary>
        /// Gets the name of the item (only the last part of the path)
        /// </summary>
        protected abstract string FilterableFileName { get; }

        /// <summary>
        /// Gets the modification date of the item
        /// </summary>
        protected abstract DateTime FilterableModificationDate { get; }

        /// <summary>
        /// Gets the size of the item
        /// </summary>
        protected abstract Int64 FilterableSize { get; }

        /// <summary>
        /// Implemented explicitly so callers reach the name only through IFilterable, while
        /// subclasses supply it through the protected abstract member.
        /// </summary>
        string IFilterable.FileName
        {
            get { return FilterableFileName; }
        }

        DateTime IFilterable.ModificationDate
        {
            get { return FilterableModificationDate; }
        }

        public virtual bool IsSystem
        {
            get { return ((IFilterable)_file).IsSystem; }
        }

        public virtual bool IsPathTooLong
        {
            get { return ((IFilterable)_file).IsPathTooLong; }
        }

        public virtual bool IsAccessDenied
        {
            get { return ((IFilterable)_file).IsAccessDenied; }
        }

        public virtual bool IsHidden
        {
            get { return ((IFilterable)_file).IsHidden; }
        }
    }
}
