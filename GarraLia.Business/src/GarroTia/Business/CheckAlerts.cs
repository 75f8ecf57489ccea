/*
 * Builds one alert message after a backup from five independent checks and sends it through the
 * backup's communication transport. The constructor takes the save set and the storage and file
 * counts taken before the backup. The injected report info supplies the matching counts after the
 * backup, and the application preferences switch each check on and set its threshold. Each check
 * returns null when it is disabled or not triggered. Any exception raised while building or
 * sending the alert is logged and not rethrown.
 */
namespace GarroTia.Business
{

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GarroTia.RemotingSharedLib;
    using GarroTia.RemotingSharedLib.Business.SaveSetContent;
    using GarroTia.RemotingSharedLib.Utils;
    using Microsoft.Practices.Unity;
    using GarraLia.ProcessToolbox.Interfaces;
    using GarraLia.ServiceCommon.DTO;
    using GarraLia.ServiceCommon.Reports;

    public class CheckAlerts : IProcessTask
    {
        private readonly List<string> _emptySelection;
        private readonly SaveSet _saveset;
        private readonly long _storageBeforeBackup;
        private readonly long _fileCountBeforeBackup;

        [Dependency]
        public BackupParameters BackupParameters { get; set; }

        [Dependency]
        public GarraLia.ServiceCommon.Services.IProgressEvent ProgressEvent { get; set; }

        [Dependency]
        public ReportInfo BackupsInfo { get; set; }

        [Dependency]
        public GarroTia.RemotingSharedLib.Business.Preferences.IApplicationPreferences ApplicationPreferences { get; set; }

        [Dependency]
        public GarroTia.RemotingSharedLib.Business.Preferences.ISaveSetPreferences SaveSetPreferences { get; set; }

        [Dependency]
        public ILogService Log { get; set; }

        public CheckAlerts(SaveSet saveset, List<string> emptySelection,
            long storageBeforeBackup, long fileCountBeforeBackup)
        {
            this._saveset = saveset;
            this._emptySelection = emptySelection;
            this._storageBeforeBackup = storageBeforeBackup;
            this._fileCountBeforeBackup = fileCountBeforeBackup;
        }

        public void Start()
        {
            try
            {
                AlertInfo alert = new AlertInfo(){ReportUniqueId = this.BackupsInfo.UUID};

                // Offline backups, a missing or failed report and the ObProxy save set type all
                // end the task without building any alert.
                if (_saveset.IsBackupOffline || this.BackupsInfo == null || this.BackupsInfo.Error || _saveset.SaveSetType == GarroTia.RemotingSharedLib.Business.SaveSetType.ObProxy)
                    return;

                alert.Retention = CheckRetentionAlert();
                alert.Storage = CheckStorageGainAlert();
                alert.HardDiskProblem = CheckCorruptedDiskAlert();
                alert.EmptySelection = CheckEmptySelectionAlert();
                alert.Analyze = CheckAutomaticAnalysisAlert();

                // Nothing is sent when none of the checks added an element to the alert.
                if (!alert.HasElements)
                    return;

                BackupParameters.CommunicationTransport.SendAlerts(alert);
            }
            catch(Exception exc)
            {
                Log.Error(exc, "Cannot send mail alerts");
            }
        }

        private EmptySelection CheckEmptySelectionAlert()
        {
            // Fires only when the preference is on and the supplied list holds at least one
            // directory. Every directory is then copied into the alert.
            if(ApplicationPreferences.Server.IsEmptySelectionAlert && _emptySelection.Any())
            {
                EmptySelection emptySelection = new EmptySelection();
                _emptySelection.ForEach(d => emptySelection.Directories.Add(d));

                return emptySelection;
            }

            return null;
        }
        
        private AlertItem CheckRetentionAlert()
        {
            // A backup that scanned no files never raises a retention alert.
            if (!ApplicationPreferences.Server.IsRetentionAlert || BackupsInfo.FilesScanned == 0)
                return null;

            // Measures the share of files that disappeared. With 200 files before and 150 in the
            // snapshot, 1 - 150/200 = 0.25, so a 25 percent threshold triggers and 30 percent does
            // not. The greater-than-zero guard avoids dividing by zero.
            if (_fileCountBeforeBackup > 0 && (1.0 - (double)BackupsInfo.SnapshotFilesCount / (double)_fileCountBeforeBackup) >= (double)ApplicationPreferences.Server.RetentionAlertPercentage / 100.0)
            {
                Log.Info("Deleted file mail alert send, {0} files before, {1} after backup", _fileCountBeforeBackup, BackupsInfo.SnapshotFilesCount);

                return new AlertItem(){Percentage = ApplicationPreferences.Server.RetentionAlertPercentage};
            }

            return null;
        }

        private AlertItem CheckStorageGainAlert()
        {
            // Returning early when the snapshot did not shrink also covers a zero size before the
            // backup, so the division below never divides by zero.
            if (!ApplicationPreferences.Server.IsStorageGainAlert || BackupsInfo.SnapshotFilesSize >= _storageBeforeBackup)
                return null;

            // With 10 GB before and 7 GB after, 1 - 7/10 = 0.3, so any threshold up to 30 percent
            // triggers.
            if ((1.0 - (double)BackupsInfo.SnapshotFilesSize / (double)_storageBeforeBackup) >= (double)ApplicationPreferences.Server.StorageGainAlertPercentage / 100.0)
            {
                Log.Info("Storage mail alert send, {0} before, {1} after", FormatHelper.FormatSizeToString(_storageBeforeBackup), FormatHelper.FormatSizeToString(BackupsInfo.SnapshotFilesSize));

                return new AlertItem(){Percentage = ApplicationPreferences.Server.StorageGainAlertPercentage};
            }

            return null;
        }

        private object CheckCorruptedDiskAlert()
        {
            // Triggers when the report counts at least one file in the ErrorDiskScanReadFile
            // state. The returned object carries no data, and only its being non-null marks the
            // alert.
            if (!ApplicationPreferences.Server.IsCorruptedDiskAlert || this.BackupsInfo.GetCounter(FileState.ErrorDiskScanReadFile) == 0)
                return null;

            Log.Info("Corrupted disk mail alert send");
            return new object();
        }

        private AnalyzeInfo CheckAutomaticAnalysisAlert()
        {
            // A stored date of zero means no analysis date has been recorded, and the check is
            // skipped.
            if (!this.ApplicationPreferences.Server.IsAutomaticAnalysisAlert || this.SaveSetPreferences.LastAutomaticAnalysisDate == 0)
                return null;

            // The stored value is read as ticks. The analysis runs only once at least
            // AutomaticAnalysisIntervall whole days have passed since that date.
            if ((DateTime.Now - new DateTime(this.SaveSetPreferences.LastAutomaticAnalysisDate)).Days < this.ApplicationPreferences.Server.AutomaticAnalysisIntervall)
                return null;

            // Copies the save set's backup filters into a list so that exclusion filters can be
            // added to it.
            List<FileFilter> filters = this._saveset.GetBackupFileFilters().ToList();
            // Each save preference that is turned off adds a filter that excludes files whose flag
            // equals true. Here the flag is the system-file flag, and the three blocks below do
            // the same for hidden, too-long-path and access-denied files.
            if (!this.SaveSetPreferences.SaveSystemFiles)
            {
                filters.Add(new FileFilter
                    {
                        Criteria = "IsSystem",
                        Exclude = true,
                        Operator = "Equal",
                        Operand = bool.TrueString
                    });
            }
            if (!this.SaveSetPreferences.SaveHiddenFiles)
            {
                filters.Add(new FileFilter
                {
                    Criteria = "IsHidden",
                    Exclude = true,
                    Operator = "Equal",
                    Operand = bool.TrueString
                });
            }
            if (!this.SaveSetPreferences.SavePathTooLongFiles)
            {
                filters.Add(new FileFilter
                {
                    Criteria = "IsPathTooLong",
                    Exclude = true,
                    Operator = "Equal",
                    Operand = bool.TrueString
                });
            }
            if (!this.SaveSetPreferences.SaveAccessDeniedFiles)
            {
                filters.Add(new FileFilter
                {
                    Criteria = "IsAccessDenied",
                    Exclude = true,
                    Operator = "Equal",
                    Operand = bool.TrueString
                });
            }

            // Union also removes entries that compare equal. The helper's FilesCount filter is
            // left out.
            var fileFilters = filters.Union(DiskAnalyserHelper.GetFileFilters().Where(f => f.Criteria != "FilesCount"));

            var criterias = this._saveset.GetBackupSelections();
            var result = _saveset.AnalyzeSelection(criterias, fileFilters);

            AnalyzeInfo analyze = new AnalyzeInfo();
            // Each result entry becomes one counter, with its key cast to an int as the file type.
            foreach(var item in result)
            {
                analyze.FilesTypeCounter.Add(new FileTypeCounter{ FileType = (int)item.Key, FileCount = item.Value});
            }

            Log.Info("Automatic selection analysis mail send");
            return analyze;
        }
    }
}
