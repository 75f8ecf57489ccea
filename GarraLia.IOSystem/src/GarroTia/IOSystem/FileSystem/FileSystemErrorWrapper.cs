/*
 * Stands in for a file or directory whose details could not be read, implementing both the file
 * and directory info contracts from a path and the exception that was raised. Only the constructor
 * fills in values; the other read-only properties keep their defaults, such as false and zero.
 */
using System;
using System.IO;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.IOSystem.FileSystem
{
    internal class FileSystemErrorWrapper : IFileInfo, IDirectoryInfo
    {
        public bool IsFilterable
        {
            get;
            private set;
        }
        public string FileName
        {
            get;
            private set;
        }
        public DateTime ModificationDate
        {
            get;
            private set;
        }
        public bool IsSystem
        {
            get;
            private set;
        }
        public bool IsPathTooLong
        {
            get;
            private set;
        }
        public bool IsAccessDenied
        {
            get;
            private set;
        }
        public bool IsHidden
        {
            get;
            private set;
        }        

        public long? ParentId
        {
            get;
            set;
        }
        
        public bool IsDirectory
        {
            get;
            private set;
        }
        public bool IsRoot
        {
            get;
            private set;
        }
        public bool Exists
        {
            get;
            private set;
        }
        public string FullName
        {
            get;
            private set;
        }

        public FileSystemErrorWrapper(string path, bool isDirectory, Exception ex)
        {
            FullName = path;
            IsDirectory = isDirectory;
            // Each exception type is checked on its own; any other exception, such as a plain
            // IOException, leaves both flags false.
            IsAccessDenied = ex is UnauthorizedAccessException;
            IsPathTooLong = ex is PathTooLongException;
        }

        public long Size
        {
            get;
            private set;
        }

        /// <summary>
        /// The explicit implementations give the file and directory views separate Id values, so
        /// setting one leaves the other unchanged.
        /// </summary>
        long IFileInfo.Id { get; set; }

        public byte[] Hash { get; set; }

        public FileState State { get; set; }

        public bool Processed { get; set; }

        /// <summary>
        /// Does nothing, so ModificationDate keeps default(DateTime) after the call.
        /// </summary>
        public void SetModificationDate(DateTime modificationDate)
        {
            
        }

        /// <summary>
        /// Likewise ignored, so Size stays 0.
        /// </summary>
        public void SetSize(long value)
        {
            
        }

        long IDirectoryInfo.Id { get; set; }
    }
}
