/*
 * Locates offline data by checking, in order, a test override path, a directory saved in the local
 * config, and, for backups, a ready drive with a fixed volume label. Save-set directories are
 * built by appending the id under "backup" or "restore". The request id is kept as a single line
 * of decimal text in backup.info or restore.info.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using GarraLia.ServiceCommon.Services;
using Unity;

namespace GarraLia.ServiceCommon.Utils
{
    /// <summary>
    /// Finds where offline backup and restore data live and reads or writes the request number
    /// files kept there. Resolved through the container, which supplies the service's registry
    /// settings as ILocalConfig.
    /// </summary>
    public class BackupOfflineHelper
    {
        /// <summary>
        /// Volume label compared exactly against each ready drive when no backup path is
        /// configured.
        /// </summary>
        public const string BackupOfflineDriveLabel = "6036A6EF-B49B-403c-8124-D8FC070E";

        private const string BackupOfflineDirectory = "backup";

        /// <summary>
        /// The service's registry settings (RegistryHelper), where PSSPDirectory and RODirectory
        /// are read.
        /// </summary>
        [Dependency]
        public ILocalConfig LocalConfig { get; set; }

        /// <summary>
        /// When non-empty, every path lookup below uses it instead of the config or the drives.
        /// </summary>
        public string TestUnitPath { get; set; }

        public string GetBackupOfflineDirectory(long savesetId)
        {
            // E.g. offline path "E:\" and id 42 give "E:\backup\42"; the id uses the invariant
            // culture, so no group separators appear.
            return Path.Combine(GetOfflinePath(), BackupOfflineDirectory, savesetId.ToString(CultureInfo.InvariantCulture));
        }

        public string GetOfflinePath()
        {
            if (!String.IsNullOrEmpty(TestUnitPath)) return Path.Combine(TestUnitPath, BackupOfflineDirectory);

            // Search backup mode saved path from registry.
            string backupPath = LocalConfig.GetKeyValue("PSSPDirectory", "");
            if (!String.IsNullOrEmpty(backupPath)) return backupPath;

            try
            {
                //Search in System
                foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
                {
                    try
                    {
                        // IsReady is tested first, and a drive that throws is skipped, so the scan
                        // goes on to the next drive.
                        if (driveInfo.IsReady && driveInfo.VolumeLabel == BackupOfflineDriveLabel)
                        {
                            return driveInfo.RootDirectory.FullName;
                        }
                    }
                    catch (Exception ex)
                    {
                        // This drive has not been mounted or has an issue
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Empty means no location was found; IsBackupOfflineDriveConnected is built on this.
            return String.Empty;
        }

        public bool IsBackupOfflineDriveConnected
        {
            get { return !String.IsNullOrEmpty(GetOfflinePath()); }
        }

        private const string RestoreOfflineDirectory = "restore";

        public string GetRestoreOfflineSaveSetDirectory(string letterDrive, long saveSetId)
        {
            return Path.Combine(GetRestoreOfflineDirectory(letterDrive),
                                saveSetId.ToString(CultureInfo.InvariantCulture));
        }

        public string GetRestoreOfflineDirectory(string driveLetter)
        {
            // driveLetter is used only when neither override is set; e.g. "F:\" gives
            // "F:\restore".
            if (!String.IsNullOrEmpty(TestUnitPath)) return Path.Combine(TestUnitPath, RestoreOfflineDirectory);

            // Search restore mode saved path from registry.
            string restorePath = LocalConfig.GetKeyValue("RODirectory", "");
            if (!String.IsNullOrEmpty(restorePath)) return restorePath;

            string dir;
            try
            {
                dir = Path.Combine(driveLetter, RestoreOfflineDirectory);
            }
            catch (Exception e)
            {
                throw;
            }
            return dir;
        }

        private const string RestoreInfoFilename = "restore.info";

        public long GetRestoreDemandId(string driveLetter)
        {
            using (
                var streamReader =
                    new StreamReader(Path.Combine(GetRestoreOfflineDirectory(driveLetter), RestoreInfoFilename)))
            {
                // Only the first line is read; a missing file, an empty file or non-numeric text
                // throws.
                return long.Parse(streamReader.ReadLine());
            }
        }

        private const string BackupInfoFilename = "backup.info";

        public long GetBackupDemandId()
        {
            // Reads from the same backup folder and file name that SetBackupDemandId writes.
            using (var streamReader = new StreamReader(Path.Combine(GetOfflinePath(), BackupOfflineDirectory, BackupInfoFilename)))
            {
                return long.Parse(streamReader.ReadLine());
            }
        }

        public void SetBackupDemandId(long demandId)
        {
            string dir = Path.Combine(GetOfflinePath(), BackupOfflineDirectory);

            // The directory is created if needed, so the first write on a fresh location succeeds.
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // Passing false overwrites any earlier backup.info, leaving a single id.
            using (var streamWriter = new StreamWriter(Path.Combine(dir, BackupInfoFilename), false))
            {
                streamWriter.WriteLine(demandId);
            }
        }
    }
}
