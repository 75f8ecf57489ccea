/*
 * Report-side repository that trims and fills the report database through the connection and
 * transactions supplied by its base repository class. It deletes unprocessed files and, in
 * repeated passes, empty stateless folders; it copies volume rows and their file links from a
 * client repository when that client database is below user version 19; and it runs report
 * preparation inside one committed transaction. Methods taking an optional transaction run inside
 * it when one is given and otherwise as single statements.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using NLog;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.VDS;

namespace GarraLia.DataAccess.Repositories
{
    internal class ServiceReportItemsRepository : ServiceItemsRepository,
                                                  IServiceReportItemsRepository
    {
        #region Fields

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region constructor/destructor

        public ServiceReportItemsRepository(SqliteBaseRepository sqliteRepository)
            : base(sqliteRepository)
        {
        }

        #endregion

        #region Interface implementations

        public void RemoveUnprocessedFiles(IDbTransaction transaction = null)
        {
            // Only rows with Processed equal to 0 go; rows whose Processed is NULL fail the
            // comparison and stay.
            GetDbConnection()
                .Execute(@"DELETE FROM Files WHERE Processed = 0", transaction);
        }

        public void RemoveAllEmptyStatelessFolders(IDbTransaction transaction = null)
        {
            var rowsAffected = 0L;
            // Deletes State 0 folders that have no child folders and no files, then counts the
            // State 0 folders that became such leaves after that delete.
            string sqlExec =
                      @"DELETE FROM Folders
WHERE State = 0
AND Id IN(SELECT Id
FROM Folders AS fldr 
WHERE NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) 
AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id)); 
SELECT COUNT() FROM Folders AS fldr
WHERE State = 0
AND NOT EXISTS (SELECT ParentId FROM Folders WHERE ParentId = fldr.Id) 
AND NOT EXISTS (SELECT ParentId FROM Files WHERE ParentId = fldr.Id); ";
            // Removing a leaf can leave its parent empty, so passes repeat until the count is 0;
            // for an empty State 0 chain A > B > C, pass one removes C and counts B, pass two
            // removes B and counts A, pass three removes A and counts 0.
            do
            {
                rowsAffected = GetDbConnection().Query<long>(sqlExec, transaction, null, true).Single();
            }
            while (rowsAffected > 0);
        }

        public void MigrateVolumes(IClientItemsRepository itemRepository)
        {
            // Only client databases below user version 19 are copied from; newer ones leave this
            // repository untouched.
            if (itemRepository.GetDbUserVersion() < 19)
            {
                //update volumes and files in volumes from client database
                using (var transaction = CreateDbTransaction())
                {
                    foreach (var diskPackInfo in itemRepository.GetRestorableDiskPackInfos())
                        foreach (var volume in diskPackInfo.VolumeInfos)
                        {
                            // A returned id that differs from the requested one is logged, not
                            // thrown, and the file links still use volume.Id.
                            var returnVal = AddVolumeWithId(volume, diskPackInfo.Id, transaction.Transaction);
                            if (returnVal != volume.Id)
                                _logger.Error($"Added volume with Id : {volume.Id} and Returned Id {returnVal}");
                            foreach (var fileId in volume.Files)
                            {
                                AddVolumeFile(volume.Id, fileId, transaction.Transaction);
                            }
                        }
                    // All volumes and links commit together; an exception before this line skips
                    // the commit.
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// Inserts with the caller's Id, a null Processed and an empty FriendlyName in place of
        /// null, and returns last_insert_rowid() from the same connection.
        /// </summary>
        private long AddVolumeWithId(VolumeInfo volume, long diskPackId, IDbTransaction transaction = null)
        {
            return
                GetDbConnection()
                    .Query<long>(
                        @"INSERT INTO Volumes (Id,VolumeName,DiskPackId,FriendlyName,Type,Size,Flags,FileSystemType,AllocationUnit,CompressionSupported,DriveLetter,GptType,State,Processed) VALUES (@Id,@VolumeName,@DiskPackId,@FriendlyName,@Type,@Size,@Flags,@FileSystemType,@AllocationUnit,@CompressionSupported,@DriveLetter,@GptType,@State,null); SELECT last_insert_rowid();",
                        new
                        {
                            volume.Id,
                            volume.VolumeName,
                            DiskPackId = diskPackId,
                            FriendlyName = volume.FriendlyName ?? string.Empty,
                            volume.Type,
                            volume.Size,
                            volume.Flags,
                            volume.FileSystemType,
                            volume.AllocationUnit,
                            volume.CompressionSupported,
                            volume.DriveLetter,
                            volume.GptType,
                            volume.State
                        },
                        transaction, true).Single();
        }

        #region Report

        public void PrepareReport()
        {
            using (var transaction = CreateDbTransaction())
            {
                _logger.Info("Remove deleted files, folders groups, diskpacks, disks and volumes");
                CleanRemovedItems(transaction.Transaction);
                RemoveAllEmptyFoldersGroupsDiskPacksAndDisks(true, transaction.Transaction);
                transaction.Commit();
            }
        }

        #endregion
        #endregion
    }
}
