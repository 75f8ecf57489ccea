/*
 * File node of a file tree. It keeps the name as given, without the normalization DirectoryItem
 * applies, plus a size that can be changed after construction.
 */
using System;
using System.IO;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using Newtonsoft.Json;

namespace GarraLia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public class FileItem : FileSystemItem, IFilterableFile
    {
        private readonly string _fileName;

        /// <summary>
        /// lastModifiedUTC is a count of DateTime ticks, which ModificationDate reads back as UTC.
        /// </summary>
        public FileItem(string fileName, FileAttributes attributes, Int64 lastModifiedUTC, Int64 fileSize)
            : base(attributes, lastModifiedUTC)
        {
            _fileName = fileName;
            Size = fileSize;
        }

        public override string FileName
        {
            get { return _fileName; }
        }

        public Int64 Size { get; set; }

        public override bool IsFilterable
        {
            get { return true; }
        }

        public override FileAttributeType ItemType
        {
            get { return FileAttributeType.File; }
        }
    }
}
