/*
 * Describes a file entry that can be serialized and filtered. It keeps the name exactly as given,
 * and the size is stored at construction but can still be changed.
 */
using System;
using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.RemotingSharedLib.Business.Filesystem
{
    [Serializable]
    public class FileItem : FileSystemItem, IFilterableFile
    {
        private readonly string _fileName;

        public FileItem(String fileName, FileAttributes attributes, long lastModifiedUTC, long fileSize) : base(attributes, lastModifiedUTC)
        {
            // The name is not normalized here, unlike the path in DirectoryItem, so it keeps
            // whatever form the caller passed.
            _fileName = fileName;
            Size = fileSize;
        }

        public override string FileName
        {
            get { return _fileName; }
        }

        /// <summary>
        /// This has a public setter, so the size can be updated after construction while the name
        /// stays fixed.
        /// </summary>
        public long Size { get; set; }

        public override bool IsFilterable
        {
            get { return true; }
        }
    }
}
