/*
 * Directory node of a file tree. The path is normalized once at construction, and both FullName
 * and FileName read that stored form.
 */
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils.Extensions.Core;
using System;
using System.IO;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public class DirectoryItem : FileSystemItem, IFilterableDirectory
    {
        private readonly string _fullName;

        /// <summary>
        /// The default of 0 ticks makes ModificationDate the minimum DateTime.
        /// </summary>
        public DirectoryItem(string fullname, FileAttributes attributes, Int64 lastModifiedUtc = 0)
            : base(attributes, lastModifiedUtc)
        {
            _fullName = fullname.NormalizePath();
        }

        public string FullName
        {
            get { return _fullName; }
        }

        public override string FileName
        {
            get { return _fullName.GetDirectoryName(); }
        }

        public override bool IsFilterable
        {
            get { return true; }
        }

        /// <summary>
        /// This value is fixed by the class, whereas IsDirectory reads the attributes passed in, so
        /// the two can disagree.
        /// </summary>
        public override FileAttributeType ItemType
        {
            get { return FileAttributeType.Directory; }
        }
    }
}
