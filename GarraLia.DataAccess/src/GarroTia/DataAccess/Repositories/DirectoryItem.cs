/*
 * Represents a directory in the item tree and normalizes its Path to end with the directory
 * separator. The IIOFileSystem constructor also stores the file object, which AItem's IsSystem,
 * IsHidden and related flags read. Filtering data comes from the live directory on disk, and
 * children are listed through the repository. A directory has no size, so the size member throws.
 */
using System;
using System.Collections.Generic;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.DataAccess.Repositories
{
    [Serializable]
    public class DirectoryItem : AItem, IDirectoryItem
    {
        public DirectoryItem(IIOFileSystem file)
            : this(file.Path)
        {
            // The chained path constructor runs first, so Path is already normalized when _file is
            // assigned.
            _file = file;
        }

        public DirectoryItem() {}

        public DirectoryItem(string path)
        {
            Path = path;
        }

        public virtual string Caption { get; set; }

        /// <summary>
        /// The getter and setter apply the same check, so a path read back always ends with a
        /// separator. Example: C:\data becomes C:\data\, while C:\data\ is unchanged because its
        /// last separator sits at Length-1. An empty string also stays empty, because -1 is not
        /// less than -1.
        /// </summary>
        public override string Path
        {
            get
            {
                var path = base.Path;
                if (path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) < path.Length - 1)
                {
                    path = path + System.IO.Path.DirectorySeparatorChar;
                }
                return path;
            }
            set
            {
                var path = Convert.ToString(value);
                if (path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) < path.Length - 1)
                {
                    path = path + System.IO.Path.DirectorySeparatorChar;
                }

                base.Path = path;
            }
        }

        /// <summary>
        /// The repository does the enumeration, given this item as the parent.
        /// </summary>
        public virtual IEnumerable<IItem> EnumChildren(GarraLia.ServiceCommon.Repositories.IClientItemsRepository itemsRepository)
        {
            return itemsRepository.EnumItems(this);
        }

        public override bool IsFilterable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the name of the directory
        /// </summary>
        protected override string FilterableFileName
        {
            get
            {
                // Looked up from disk on every read, not cached. A null lookup result returns an
                // empty name instead of throwing.
                var directory = SystemIOHelper.GetDirectoryInfo(Path);
                if (directory == null)
                {
                    return String.Empty;
                }
                return directory.Name;
            }
        }

        /// <summary>
        /// Gets the modification date of the directory
        /// </summary>
        protected override DateTime FilterableModificationDate
        {
            get
            {
                // A null lookup result yields DateTime.MinValue.
                var directory = SystemIOHelper.GetDirectoryInfo(Path);
                if (directory == null)
                {
                    return DateTime.MinValue;
                }
                return directory.LastWriteTime;
            }
        }

        protected override Int64 FilterableSize
        {
            // Directories carry no size, so callers must not ask for it.
            get { throw new NotSupportedException(); }
        }
    }
}
