/*
 * Decides which mail alerts to send after a backup and hands the filled AlertInfo to the
 * communication transport. Start bails out for offline, sync-only or failed backups, runs each
 * check, and sends only when at least one produced an item. The checks compare the pre-backup
 * storage size and file count given to the constructor with the snapshot figures in BackupsInfo.
 * They also read the server preferences, and for the automatic analysis alert they ask the
 * protocol provider for the last analysis date.
 */
using System;
using GarraLia.ProcessToolbox.Interfaces;
using System.Linq;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.Reports;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Exceptions;
using Unity;
using NLog;

namespace GarraLia.Business
{
    public class CheckAlerts : IProcessTask
    {
        /// <summary>
        /// Folders found empty in the selection, supplied by the caller; only read when the empty
        /// selection alert is enabled.
        /// </summary>
        private readonly List<string> _emptySelection;
        private readonly SaveSet _saveset;
        /// <summary>
        /// Size and file count from before the backup, compared with BackupsInfo's snapshot values
        /// after it, so the caller must capture them before the backup runs.
        /// </summary>
        private readonly long _storageBeforeBackup;
        private readonly long _fileCountBeforeBackup;

        /// <summary>
        /// Unity sets these [Dependency] properties after the constructor runs, so Start must only
        /// be called on an instance resolved through the container.
        /// </summary>
        [Dependency]
        public ServiceCommon.DTO.BackupParameters BackupParameters { get; set; }

        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        [Dependency]
        public ReportInfo BackupsInfo { get; set; }

        [Dependency]
        public IPreferencesManager ApplicationPreferences { get; set; }

        [Dependency]
        public RemotingSharedLib.Business.Preferences.ISaveSetPreferences SaveSetPreferences { get; set; }
        
        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IHttpProtocolProvider ProtocolProvider { get; set; }

        public CheckAlerts(SaveSet saveset, List<string> emptySelection, long storageBeforeBackup, long fileCountBeforeBackup)
        {
            _saveset = saveset;
            _emptySelection = emptySelection;
            _storageBeforeBackup = storageBeforeBackup;
            _fileCountBeforeBackup = fileCountBeforeBackup;
        }

        public void Start()
        {
            try
            {
                AlertInfo alertInfo = new AlertInfo { ReportUniqueId = BackupsInfo.UUID };

                //If offline, sync only or error, do nothing
                if (_saveset.IsBackupOffline || BackupsInfo == null || BackupsInfo.Error || _saveset.SaveSetType == RemotingSharedLib.Business.SaveSetType.SyncOnly)
                    return;

                // Each check returns null when its alert is disabled or not triggered. An
                // exception from any of them skips the send for all alerts.
                alertInfo.Retention = CheckRetentionAlert();
                alertInfo.Storage = CheckStorageGainAlert();
                alertInfo.HardDiskProblem = CheckCorruptedDiskAlert();
                alertInfo.EmptySelection = CheckEmptySelectionAlert();
                alertInfo.Analyze = CheckAutomaticAnalysisAlert();

                // HasElements decides whether anything is worth sending; otherwise no message goes
                // out.
                if (!alertInfo.HasElements)
                    return;

                BackupParameters.CommunicationTransport.SendAlerts(alertInfo);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so Start does not throw to its caller.
                Log.Error(ex, "Cannot send mail alerts");
            }
        }

        /// <summary>
        /// Returns null when the alert is off or the list is empty; otherwise copies every folder
        /// path, in order, into the alert.
        /// </summary>
        private EmptySelection CheckEmptySelectionAlert()
        {
            if (ApplicationPreferences.ServerPref.IsEmptySelectionAlert && _emptySelection.Any())
            {
                EmptySelection emptySelection = new EmptySelection();
                foreach (string folders in _emptySelection)
                {
                    emptySelection.Directories.Add(folders);
                }
                return emptySelection;
            }

            return null;
        }

        private AlertItem CheckRetentionAlert()
        {
            // Skips when the alert is off or the backup scanned no files at all.
            if (!ApplicationPreferences.ServerPref.IsRetentionAlert || BackupsInfo.FilesScanned == 0)
                return null;

            // Fires when the share of files gone reaches the threshold, e.g. 1000 files before and
            // 700 after gives 300 / 1000 = 0.3, which fires at 30%. The share is computed from the
            // difference, as 1 - 0.7 in floating point can fall just short of the threshold. The
            // test on the count before backup avoids a division by zero.
            if (_fileCountBeforeBackup > 0 && (double)(_fileCountBeforeBackup - BackupsInfo.SnapshotFilesCount) / _fileCountBeforeBackup >= ApplicationPreferences.ServerPref.RetentionAlertPercentage / 100)
            {
                Log.Info("Deleted file mail alert send, {0} files before, {1} after backup", _fileCountBeforeBackup, BackupsInfo.SnapshotFilesCount);
                return new AlertItem { Percentage = ApplicationPreferences.ServerPref.RetentionAlertPercentage };
            }

            return null;
        }

        private AlertItem CheckStorageGainAlert()
        {
            // Only a shrinking snapshot can fire: an equal or larger size returns null here,
            // before the ratio below is computed.
            if (!ApplicationPreferences.ServerPref.IsStorageGainAlert || BackupsInfo.SnapshotFilesSize >= _storageBeforeBackup)
                return null;
            
            // For example 10 GB before and 8 GB after gives 2 / 10 = 0.2, which fires at 20% or
            // less (1 - 0.8 in floating point would give 0.19999..., just short of it).
            if ((double)(_storageBeforeBackup - BackupsInfo.SnapshotFilesSize) / _storageBeforeBackup >= ApplicationPreferences.ServerPref.StorageGainAlertPercentage / 100)
            {
                Log.Info("Storage mail alert send, {0} before, {1} after", FormatHelper.FormatSizeToString(_storageBeforeBackup), FormatHelper.FormatSizeToString(BackupsInfo.SnapshotFilesSize));
                return new AlertItem { Percentage = ApplicationPreferences.ServerPref.StorageGainAlertPercentage };
            }

            return null;
        }

        private object CheckCorruptedDiskAlert()
        {
            // Fires on a shadow copy creation error or on any file counted in the CorruptedDisk
            // state.
            if (ApplicationPreferences.ServerPref.IsCorruptedDiskAlert && (BackupsInfo.Result == RemotingSharedLib.Business.Communication.ReportResult.ERROR_BACKUP_CREATE_SHADOW || BackupsInfo.GetCounter(RemotingSharedLib.Business.SaveSetContent.FileState.CorruptedDisk) > 0))
            {
                Log.Info("Corrupted disk mail alert send");
                // A bare object is enough, since only whether HardDiskProblem is null or not
                // carries meaning.
                return new object();
            }

            return null;
        }

        /// <summary>
        /// Runs a fresh count of the backup selection, by file type, once the configured number of
        /// days has passed since the last analysis; otherwise returns null.
        /// </summary>
        private AnalyzeInfo CheckAutomaticAnalysisAlert()
        {
            if (!ApplicationPreferences.ServerPref.IsAutomaticAnalysisAlert)
                return null;

            try
            {
                DateTime lastAnalysisDate = ProtocolProvider.GetLastAnalysisDate(_saveset.SaveSetID);
                TimeSpan span = DateTime.Now - lastAnalysisDate;
                // Days is truncated, e.g. 6 days 23 hours gives 6, which is still below an
                // interval of 7 and returns null.
                if (span.Days < ApplicationPreferences.ServerPref.AutomaticAnalysisIntervall)
                    return null;

                // ToList makes a new list, so the exclusions added below go into it.
                List<RemotingSharedLib.Business.SaveSetContent.FileFilter> selectionFilters = _saveset.GetBackupFileFilters().ToList();
                // Each of the four save preferences that is turned off adds a matching exclusion
                // filter, so the count leaves out system, hidden, too-long-path or access-denied
                // files.
                if (!SaveSetPreferences.SaveSystemFiles)
                    selectionFilters.Add(new RemotingSharedLib.Business.SaveSetContent.FileFilter
                        {
                            Criteria = "IsSystem",
                            Exclude = true,
                            Operator = "Equal",
                            Operand = "True"
                        });
                
                if (!SaveSetPreferences.SaveHiddenFiles)
                    selectionFilters.Add(new RemotingSharedLib.Business.SaveSetContent.FileFilter
                        {
                            Criteria = "IsHidden",
                            Exclude = true,
                            Operator = "Equal",
                            Operand = "True"
                        });
                
                if (!SaveSetPreferences.SavePathTooLongFiles)
                    selectionFilters.Add(new RemotingSharedLib.Business.SaveSetContent.FileFilter
                        {
                            Criteria = "IsPathTooLong",
                            Exclude = true,
                            Operator = "Equal",
                            Operand = "True"
                        });
                
                if (!SaveSetPreferences.SaveAccessDeniedFiles)
                    selectionFilters.Add(new RemotingSharedLib.Business.SaveSetContent.FileFilter
                        {
                            Criteria = "IsAccessDenied",
                            Exclude = true,
                            Operator = "Equal",
                            Operand = "True"
                        });

                // The per-type filters from DiskAnalyserHelper, with the FilesCount criterion
                // dropped.
                List<RemotingSharedLib.Business.SaveSetContent.FileFilter> fileFilters =
                    DiskAnalyserHelper.GetFileFilters().Where(f => f.Criteria != "FilesCount").ToList();

                var selections = _saveset.GetBackupSelections();
                //Count file and folder count
                var filesTypeCounter = _saveset.AnalyzeSelection(selections, selectionFilters, fileFilters);

                AnalyzeInfo analyzeInfo = new AnalyzeInfo();
                foreach (var keyValuePair in filesTypeCounter)
                {
                    // The file type key is stored as its int value in the alert.
                    analyzeInfo.FilesTypeCounter.Add(new FileTypeCounter { FileType = (int)keyValuePair.Key, FileCount = keyValuePair.Value });
                }

                Log.Info("Automatic selection analysis mail send");
                return analyzeInfo;
            }
            catch (CommunicationLostException)
            {
                // Lost communication drops only this alert, so the others still go out. Any other
                // exception reaches Start's handler and cancels the whole send.
                return null;
            }
        }
    }
}
