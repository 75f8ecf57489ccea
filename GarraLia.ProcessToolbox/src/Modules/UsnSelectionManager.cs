/*
 * Keeps NTFS USN state per save set. After a backup, SaveNtfsUsnInfos stores the last USN of each
 * drive that has a scanner. When there are no scanners, it stores the last USN of each selected
 * volume or drive that is ready, NTFS and fixed. A failed backup resets the stored USN information
 * for the save set instead. GetScanner maps a selection item to the scanner for its drive.
 * CheckDrive sets the rules for which drives qualify.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public class UsnSelectionManager : IUsnSelectionManager
    {
        #region Dependencies

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        [Dependency]
        public SaveSetElement SaveSetElement { get; set; }

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public ScanParametersBackup ScanParameters { get; set; }

        [Dependency]
        public IEnumerable<FileGroup> FileGroups { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IServiceConfig ServiceConfig { get; set; }

        #endregion

        #region IUsnSelectionManager members

        /// <summary>
        /// SaveNtfsUsnInfos and GetScanner treat null and an empty list the same way: there are no
        /// scanners.
        /// </summary>
        private List<IUsnScanner> _usnSelectionScanners;

        public void CreateScanners(IList<ISelectionItem> selectionItems, Guid taskId)
        {
        }

        /// <summary>
        /// Only selected items of type Volume or Drive are looked at. A drive that fails CheckDrive
        /// or throws while its info is read is skipped, with the exception message logged as a
        /// warning. Only one entry is kept per drive name.
        /// </summary>
        private List<NtfsUsnInfo> InitUsnForSelection(IList<ISelectionItem> selectionItems)
        {
            var usnInfos = new List<NtfsUsnInfo>();
            foreach (var item in selectionItems.Where(s =>
                s.State == SelectionItemState.Selected &&
                s.Type.In(FileAttributeType.Volume, FileAttributeType.Drive)))
            {
                var driveLetter = string.Empty;
                try
                {
                    var info = FileSystem.GetDriveInfo(item.ItemPath);
                    if (CheckDrive(info))
                    {
                        // The drive's Name, such as C:\, is what GetLastUsn and the duplicate
                        // check use.
                        driveLetter = info?.Name;
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(ex.Message);
                }
                // A fresh IVssHelper is resolved for the null check and again for the value, so
                // GetLastUsn is called twice for each kept drive.
                if (!string.IsNullOrEmpty(driveLetter) && Container.Resolve<IVssHelper>().GetLastUsn(driveLetter) != null)
                {
                    var usnInfo = Container.Resolve<IVssHelper>().GetLastUsn(driveLetter);
                    // This skips a second item on a drive already listed, as long as the returned
                    // info's DriveName matches the name it was asked for.
                    if (usnInfos.FirstOrDefault(u => u.DriveName.PathEquals(driveLetter)) == null)
                    {
                        usnInfos.Add(usnInfo);
                    }
                }
            }
            return usnInfos;
        }

        /// <summary>
        /// With backupOk false, the USN data for the save set is reset and nothing new is saved.
        /// Otherwise the list is built from the scanners or, when there are none, from the scan
        /// selection, and then saved under the save set id and the task id.
        /// </summary>
        public void SaveNtfsUsnInfos(Guid taskId, bool backupOk)
        {
            if (!backupOk)
            {
                // sauvegarde incomplète. on supprime les infos USN correspondant au saveset.
                ServiceConfig.InitNtfsUsnInfos(SaveSetElement.Id);
                return;
            }
            var usnInfos = new List<NtfsUsnInfo>();
            if (_usnSelectionScanners != null && _usnSelectionScanners.Count > 0)
            {
                // sauvegarde des informations USN pour les volumes de la sélection
                Log.Info($"Save Usn information for task {taskId}");
                foreach (var scanner in _usnSelectionScanners)
                {
                    var info = Container.Resolve<IVssHelper>().GetLastUsn(scanner.DriveLetter);
                    // A drive whose last USN comes back null is left out of the saved list.
                    if (info != null)
                    {
                        Log.Info($" - {scanner.DriveLetter} : next USN is {info.NextUsn}");
                        usnInfos.Add(info);
                    }
                }
            }
            else
            {
                //au cas où le scan classique était utilisé, réinitialiser les infos des volumes de la selection
                usnInfos = InitUsnForSelection(ScanParameters.Selection);
            }
            ServiceConfig.SaveNtfsUsnInfos(SaveSetElement.Id, taskId, usnInfos.ToList());
        }

        /// <summary>
        /// Returns null when there are no scanners, when the item's drive info is null, when no
        /// scanner matches the drive name, or when any exception is thrown.
        /// </summary>
        public IUsnScanner GetScanner(ISelectionItem selectionItem)
        {
            try
            {
                var driveinfo = FileSystem.GetDriveInfo(selectionItem.ItemPath);
                return _usnSelectionScanners != null && driveinfo != null
                           ? _usnSelectionScanners.FirstOrDefault(u => u.DriveLetter.PathEquals(driveinfo.Name))
                           : null;
            }
            catch
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Checks run in order: the drive must exist and be ready, must use NTFS (ignoring case)
        /// and must be fixed. For example, a ready removable NTFS drive passes the format check and
        /// then fails on DriveType, which is logged.
        /// </summary>
        private bool CheckDrive(DriveInfo driveInfo)
        {
            if (driveInfo == null || !driveInfo.IsReady)
            {
                return false;
            }

            if (String.Compare(driveInfo.DriveFormat, "ntfs", StringComparison.OrdinalIgnoreCase) != 0)
            {
                Log.Info("Fast scan is not supported for drive " + driveInfo.Name + " (filesystem is " + driveInfo.DriveFormat);
                return false;
            }
            if (driveInfo.DriveType != DriveType.Fixed)
            {
                Log.Info(string.Format("Fast scan is not supported for {0} drive {1}", driveInfo.DriveType, driveInfo.Name));
                return false;
            }
            return true;
        }
    }
}
