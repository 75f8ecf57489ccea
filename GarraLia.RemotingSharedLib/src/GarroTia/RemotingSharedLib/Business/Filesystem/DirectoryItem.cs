/*
 * Describes a directory entry that can be serialized and filtered. The path is normalized once
 * when the object is built, and the directory's name is derived from that stored path each time it
 * is read.
 */
using System;
using System.IO;
using GarroTia.Utils.Extensions.Core;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public class DirectoryItem : FileSystemItem, IFilterableDirectory
    {
        private readonly string _fullName;

        public DirectoryItem(string fullname, FileAttributes attributes, long lastModifiedUTC = 0) : base(attributes, lastModifiedUTC)
        {
            // Normalizing here means FullName and FileName both work from the same stored form,
            // whatever form the caller passed in.
            _fullName = fullname.NormalizePath();
        }

        public string FullName
        {
            get { return _fullName; }
        }

        public override string FileName
        {
            // This is computed on every read rather than cached.
            get { return _fullName.GetDirectoryName(); }
        }

        public override bool IsFilterable
        {
            get { return true; }
        }
    }
}
