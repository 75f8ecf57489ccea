/*
 * Manages a backup kept on a local drive and keeps its snapshot folder in step with the server's
 * snapshot list. The constructor rejects the drive unless every snapshot the server lists for the
 * save set has a file in the snapshot folder named by its numeric id. After each snapshot send,
 * files the save set no longer lists are deleted. When that rollover removed files and the backup
 * succeeded, an older content folder under the save set's local storage path is also removed. The
 * rollover result then makes FinalizeOperation run a referential cleanup, save the local data
 * file, and only then call the base finalization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.IOSystem.FileSystem;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.SystemIO;

namespace GarroTia.Communication.Protocols
{
    public class BackupLocalCommProvider : BackupOfflineCommProvider
    {
        #region ctors

        public BackupLocalCommProvider(IHttpProtocolProvider proxyProvider, ISaveSetExt saveSet, IUnityContainer container,
                                        string path, ScheduleInfo schedule)
            : base(proxyProvider, saveSet, container, path, schedule)
        {
            // The base constructor has already built the snapshot, content and sequence folders
            // and loaded data.bin, so SnapshotPath is usable by the check below.
            Logger = log4net.LogManager.GetLogger("BackupLocalCommProvider");
            // If any server snapshot has no local file, or reading the folder fails, construction
            // stops with BackupLocalDrivePathNotFoundException.
            if (!CheckSnapshotsExist())
            {
                throw new BackupLocalDrivePathNotFoundException(LocalizedStrings.Instance.BackupLocalDrivePathNotFoundException_msg);
            }
        }

        #endregion

        /// <summary>
        /// Set by each SendSnapshot and read by FinalizeOperation. If RollOverSnapshots throws, it
        /// keeps its previous value.
        /// </summary>
        private bool _hasRollOver ;

        public override SnapshotCreationInfo SendSnapshot(long snapshotDbVersion, Stream dbStream, byte[] snapshotHash, byte[] blockHashRef,
                                                          byte[] sequenceHashRef, BackupsInfo backupsInfo, Stream reportStream,
                                                          ProgressHandler progressHandler)
        {
            // The base call stores the snapshot file before the rollover runs, and its errors
            // propagate. Errors from the rollover and the old-folder delete are only logged, so
            // they never change the returned result.
            var result = base.SendSnapshot(snapshotDbVersion, dbStream, snapshotHash, blockHashRef, sequenceHashRef, backupsInfo,
                                           reportStream, progressHandler);
            try
            {

                _hasRollOver = RollOverSnapshots();

                if (_hasRollOver && backupsInfo.Succeeded)
                {
                    // Built with backslash separators as <LocalStoragePath>\content\<SaveSetID>.
                    string oldVersionPath = string.Format("{0}\\content\\{1}", SaveSet.LocalStoragePath, SaveSet.SaveSetID);
                    if (Filesystem.Directory.Exists(false, oldVersionPath))
                    {
                        Logger.Info(string.Format("Old Backup contents delete for : {0}", oldVersionPath));
                        Filesystem.Directory.Delete(oldVersionPath, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Rollover error", ex);
            }

            return result;
        }

        public override void UpdateSnapshot(long id, long snapshotDbVersion, Stream dbStream, byte[] hash)
        {
            // Named by the bare snapshot id, the same naming that the base class gives stored
            // snapshots and that RollOverSnapshots parses.
            string path = string.Format("{0}\\{1}", SnapshotPath, id);
            try
            {
                using (Stream dest = Filesystem.File.Create(path))
                {
                    dbStream.Seek(0, SeekOrigin.Begin);
                    dbStream.CopyTo(dest, 32768);
                }
                // Rewound again because the copy leaves the stream at its end, and the base call
                // reads it next.
                dbStream.Seek(0, SeekOrigin.Begin);
                            
                base.UpdateSnapshot(id, snapshotDbVersion, dbStream, hash);
            }
            catch (Exception)
            {
                // Deletes whatever is at this id's path, including an earlier copy that Create
                // overwrote, and then rethrows.
                if (Filesystem.File.Exists(false, path)) Filesystem.File.Delete(path);
                throw;
            }
        }

        #region ICommProvider

        public override void FinalizeOperation()
        {
            // Cleanup runs when the last send rolled over snapshots or when an earlier cleanup did
            // not finish, since IsClean is saved in data.bin.
            if (_hasRollOver || !IsClean)
            {
                try
                {
                    var time = System.Diagnostics.Stopwatch.StartNew();
                    
                    // Set before the cleaner runs and reset to false on failure, so the saved flag
                    // tells whether cleanup completed and the next operation retries it.
                    IsClean = true;
                    using (var cleaner = new BackupLocalCleaner(MainContainer, SaveSet, this))
                    {
                        cleaner.CleanupReferential();
                    }

                    Logger.InfoFormat("Local saveset cleanup done in {0}", time.Elapsed);
                }
                catch (Exception ex)
                {
                    Logger.Error("Local saveset cleanup has failed", ex);
                    IsClean = false;
                }
                finally
                {
                    // Runs whether cleanup succeeded or failed, so the indexes, the hash
                    // references and the clean flag are always written.
                    SaveData();
                
                    Logger.Info("Local backup data saved :");
                    Logger.Info(string.Format("    - Block index        : {0}", BlockIndex));
                    Logger.Info(string.Format("    - Sequence index     : {0}", SequenceIndex));
                    Logger.Info(string.Format("    - Block ref. hash    : {0}", BlockHashRef.ToHex()));
                    Logger.Info(string.Format("    - Sequence ref. hash : {0}", SequenceHashRef.ToHex()));
                    Logger.Info(string.Format("    - Is clean           : {0}", IsClean));
                }
            }

            base.FinalizeOperation();
        }

        #endregion

        #region Data Manipulation

        /// <summary>
        /// Cleanup Snapshots
        /// </summary>
        private bool RollOverSnapshots()
        {
            // The snapshot folder files that will not be deleted are those whose name parses as an
            // integer equal to a listed snapshot id. All other files are deleted, including
            // non-numeric names. Example: files 5, 7 and temp with listed ids {7} delete 5 and
            // temp and return true.
            var dbSnapshots = SaveSet.GetSnapshotList(null);
            var snapshots = Filesystem.Directory.GetFiles(SnapshotPath).ToList();

            snapshots.RemoveAll(p =>
            {
                int snapid;
                return Int32.TryParse(Path.GetFileName(p), out snapid) &&
                       dbSnapshots.Any(v => v.Id == snapid);
            });

            if (snapshots.Any())
            {
                foreach (string file in snapshots)
                    Filesystem.File.Delete(file);
                return true;
            }
            return false;
        }

        private bool CheckSnapshotsExist()
        {
            // The server's snapshot list for this save set. This call is outside the try, so its
            // errors reach the constructor unchanged.
            var snapshots = ProtocolProvider.GetSnapshotsList(SavesetId).OrderByDescending(p => p.CreationDate).ToList();
             
            try
            {
                var localSnapshots = Filesystem.Directory.GetFiles(SnapshotPath).ToList();
                // True when every server snapshot id has a local file with exactly that numeric
                // name. Extra local files are ignored, and an empty server list gives true.
                // Example: server ids {3,4} with files 3, 4 and 9 gives true, but with file 3
                // alone gives false.
                return snapshots.All(o => localSnapshots.Any(p => { int b; return Int32.TryParse(Path.GetFileName(p), out b) && o.Id == b; }));
            }
            catch (Exception error)
            {
                // A failure reading the folder counts as missing snapshots, which the constructor
                // turns into an exception.
                Logger.Error("Error in Check local Snapshots", error);
                return false;
            }
        }

        #endregion
    }
} 
