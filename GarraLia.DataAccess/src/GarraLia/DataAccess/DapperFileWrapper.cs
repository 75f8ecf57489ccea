/*
 * Converts a flat row of file data into an IFileInfo. GetItem copies the inherited identity, path,
 * state and hash fields, and adds this class's name, size, attributes and flags.
 */
using System;
using System.IO;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.DataAccess {
    public class DapperFileWrapper : DapperFileSystemInfoWrapper {
        public string FileName { get; set; }
        public long Size { get; set; }
        /// <summary>
        /// Kept as an int; GetItem turns any nonzero value into Processed = true.
        /// </summary>
        public int processed { get; set; }
        public BackupFileAttribute BackupAttribute { get; set; }
        public FileAttributes FileAttributes { get; set; }
        
        public IFileInfo GetItem()
        {
            // ModificationDate and BackupDate are treated as tick counts, so 0 gives
            // DateTime.MinValue. A null FullName leaves just FileName, because concatenating with
            // null gives the other operand.
            return new FileSystem.FileInfoDbWrapper
            {
                Id = Id,
                ParentId = ParentId,
                FullName = FullName?.NormalizePath() + FileName,
                State = State,
                ModificationDate = new DateTime(ModificationDate),
                Attributes = FileAttributes,
                Size = Size,
                Hash = Hash,
                Processed = processed != 0,
                BackupAttribute = BackupAttribute,
                BackupDate = new DateTime(BackupDate)
            };
        }
    }
}
