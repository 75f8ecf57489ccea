/*
 * Presents a stored file as a file entry for the shared file-system and filter interfaces, adding
 * hash, backup attribute, state, label and processed marks. Its name is never stored but cut from
 * FullName through a file-system service resolved once for the whole type. Date and size have
 * protected internal setters, so code outside the assembly changes them through the two public Set
 * methods.
 */
using System;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Microsoft.Practices.ServiceLocation;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.DataAccess.FileSystem
{
    [Serializable]
    public class FileInfoDbWrapper : IFileInfo, IFileSystemInfo, IFilterable, IFilterableFile
    {
        /// <summary>
        /// Static, so it is shared by all instances and is not part of serialized data.
        /// </summary>
        private static IFileSystem _filesystem;

        public virtual long Id { get; set; }
        public virtual byte[] Hash { get; set; }
        public virtual BackupFileAttribute BackupAttribute { get; set; }
        public virtual FileState State { get; set; }
        public virtual bool Processed { get; set; }

        public virtual void SetModificationDate(DateTime modificationDate)
        {
            ModificationDate = modificationDate;
        }
        
        public void SetSize(long value)
        {
            Size = value;
        }

        /// <summary>
        /// Runs before the type is first used, so the service locator must already be set up by
        /// then.
        /// </summary>
        static FileInfoDbWrapper()
        {
            _filesystem = ServiceLocator.Current.GetInstance<IFileSystem>();
        }
        
        public string Label { get; set; }


        public virtual long? ParentId { get; set; }
        public virtual bool IsDirectory { get { return false; } }
        public virtual bool IsRoot { get; private set; }

        public virtual bool Exists { get { return true; } }
        public virtual string FullName { get; protected internal set; }

        public virtual bool IsFilterable { get { return true; } }

        public virtual string FileName
        {
            get
            {
                // Takes the last path part, e.g. a FullName of C:\data\a.txt gives a.txt.
                return _filesystem.Path.GetFileName(FullName);
            }
        }

        public virtual DateTime ModificationDate { get; protected internal set; }

        public virtual long Size { get; protected internal set; }

        /// <summary>
        /// These four flags stay false whatever is stored for the file.
        /// </summary>
        public virtual bool IsSystem { get { return false; } }
        public virtual bool IsPathTooLong { get { return false; } }
        public virtual bool IsAccessDenied { get { return false; } }
        public virtual bool IsHidden { get { return false; } }
    }    
}
