/*
 * Turns a flat database row of raw long values into a file or directory record exposed as
 * IFileSystemInfo. The file constructors chain down to the twelve-argument one, which converts the
 * raw numbers into typed fields. Missing arguments are filled as backupAttribute 0, no group and
 * no volume. GetItem returns the record built once at construction.
 */
using System;
using GarroTia.DataAccess.FileSystem;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;
using Alphaleonis.Win32.Filesystem;
using GarraLia.ServiceCommon.SystemIO;



namespace GarroTia.DataAccess
{
    public class DapperItemWrapper
    {
        /// <summary>
        /// Set once by whichever constructor ran; holds either a FileInfoDbWrapper or a
        /// DirectoryInfoDbWrapper.
        /// </summary>
        private readonly IFileSystemInfo _item;
       
        /// <summary>
        /// Filled only by the file constructors that take a group or volume; the directory
        /// constructors leave GroupId and VolumeId null.
        /// </summary>
        public long? GroupId { get; set; }
        public long? VolumeId { get; set; }

        public DapperItemWrapper(long Id, long? ParentId, string ParentFullName, string FileName, long Size, long State
            , long ModificationDate, byte[] hash, long processed)
            : this(Id,ParentId,ParentFullName,FileName,Size,State,ModificationDate,hash,processed,0)
        {
           
        }

        public DapperItemWrapper(long Id, long? ParentId, string ParentFullName, string FileName, long Size, long State, long ModificationDate, byte[] hash, long processed, long backupAttribute)
            :this(Id,ParentId,ParentFullName,FileName,Size,State,ModificationDate,hash,processed,backupAttribute,null)
        {

        }

        public DapperItemWrapper(long Id, long? ParentId, string ParentFullName, string FileName, long Size, long State
           , long ModificationDate, byte[] hash, long processed,long? groupId)
            : this(Id, ParentId, ParentFullName, FileName, Size, State, ModificationDate, hash, processed, 0,groupId)
        {
         

        }

        public DapperItemWrapper(long Id, long? ParentId, string ParentFullName, string FileName, long Size, long State, long ModificationDate, byte[] hash, long processed, long backupAttribute,long? groupId)
            : this(Id,ParentId,ParentFullName,FileName,Size,State,ModificationDate,hash,processed,backupAttribute,groupId,null)
        {
        }

        public DapperItemWrapper(long Id, long? ParentId, string ParentFullName, string FileName, long Size, long State, long ModificationDate, byte[] hash, long processed, long backupAttribute, long? groupId,long? volumeId)
        {
            _item = new FileInfoDbWrapper()
            {
                Id = Id,
                ParentId = ParentId,
                FullName = (ParentFullName?.NormalizePath()) + FileName,
                State = (FileState)State,
                ModificationDate = new DateTime(ModificationDate),
                Size = Size,
                Hash = hash,
                Processed = (processed != 0),
                BackupAttribute=(BackupFileAttribute)backupAttribute
            };
            GroupId = groupId;
            VolumeId = volumeId;
        }

       
        /// <summary>
        /// Always marks the directory as Existing; the overload taking State keeps a stored state
        /// instead.
        /// </summary>
        public DapperItemWrapper(long Id, long? ParentId, string FullName)
        {
            _item = new DirectoryInfoDbWrapper()
            {
                Id = Id,
                ParentId = ParentId,
                FullName = FullName,
                State = FileState.Existing,
                FileName = FullName.TrimEnd(Path.DirectorySeparatorChar.ToCharArray()).GetFileName()
            };

        }

        public DapperItemWrapper(long Id, long? ParentId, string FullName,long State)
        {
            _item = new DirectoryInfoDbWrapper()
            {
                Id = Id,
                ParentId = ParentId,
                FullName = FullName,
                State = (FileState)State,
                FileName = FullName.TrimEnd(Path.DirectorySeparatorChar.ToCharArray()).GetFileName()
            };

        }

        public IFileSystemInfo GetItem()
        {
            return _item;
        }


    }
}
