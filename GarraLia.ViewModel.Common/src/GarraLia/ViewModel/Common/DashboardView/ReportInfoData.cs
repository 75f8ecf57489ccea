/*
 * Wraps one backup or restore report for the dashboard, turning its tick-based times, result flags
 * and operation type into display values, plus a command that opens the full report through the
 * view-model selector. ReportsInfosDataFactory builds these wrappers from a save set's backup and
 * restoration histories, tags each one with the save set's name, storage type and save set type,
 * and merges them newest first. The factory also lists a drive's snapshots.
 * ReportInfosDataCollection is the observable list that holds the merged reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;
using System.Collections.ObjectModel;

namespace GarraLia.ViewModel.Common.DashboardView
{
    /// <summary>
    /// This class provides access to information contain in a ReportInfo, it's got in .net for performance and for ony contain usefull information in the dashboard
    /// </summary>
    public class ReportInfoData : ViewModelBase
    {
        /// <summary>
        /// Used only by ShowFullReport, to open the report by its UUID.
        /// </summary>
        private readonly IViewModelSelector _modelSelector;
        private IReportInfo _reportInfo;
        private SaveSetType _saveSetType;
        private GarroTiaCommandDelegate _showFullReportCommand;
        private SaveSetStorageType _storageType;

        public ReportInfoData(IViewModelSelector model)
        {
            _modelSelector = model;
        }

        public string SaveSetName { get; set; }


        /// <summary>
        /// Report begin time
        /// </summary>
        public DateTime BeginTime
        {
            // The report stores its times as ticks. A value of 0 marks a report that was never
            // run, which StatusShort tests on the raw value.
            get { return new DateTime(ReportInfo.BeginTime); }
        }


        /// <summary>
        /// Report end time
        /// </summary>
        public DateTime EndTime
        {
            get { return new DateTime(ReportInfo.EndTime); }
        }


        /// <summary>
        /// Report duration
        /// </summary>
        public TimeSpan Duration
        {
            get { return ReportInfo.Duration; }
        }


        /// <summary>
        /// Report type
        /// </summary>
        public ReportOperationType InfoType
        {
            get { return ReportInfo.ReportOperationType; }
        }

        /// <summary>
        /// Get app version
        /// </summary>
        public string AppVersion
        {
            get { return ReportInfo.AppVersion; }
        }

        /// <summary>
        /// Type of the saveset
        /// </summary>
        public SaveSetType SaveSetType
        {
            get { return _saveSetType; }
            set { SetProperty(ref _saveSetType, value, new[] { "SaveSetType" }); }
        }

        /// <summary>
        /// Report status in a general way for the dashboard
        /// </summary>
        public string StatusShort
        {
            get
            {
                // The checks run in order: a zero start time wins, then Succeeded, then Warning,
                // and anything else falls through to the error text. Example: a backup with
                // BeginTime 0 yields InfoName followed by the not-done text, whatever its flags. A
                // restore that is neither succeeded nor warning yields the restore error text.
                if (ReportInfo.BeginTime == 0)
                    return InfoName + " " + Strings.backup_NotDone;

                if (Succeeded)
                {
                    return InfoType == ReportOperationType.BACKUP ? Strings.backup_doWithSuccess : Strings.restore_doWithSuccess;
                }

                if (Warning)
                {
                    return InfoType == ReportOperationType.BACKUP ? Strings.backup_doWithWarning : Strings.restore_doWithWarning;
                }

                return InfoType == ReportOperationType.BACKUP ? Strings.backup_doWithError : Strings.restore_doWithError;
            }
        }

        /// <summary>
        /// Problem code
        /// </summary>
        public string ProblemCode
        {
            get
            {
                // Any operation type other than RESTORE is formatted as a backup result.
                ReportType reportType = ReportType.BACKUP;
                if (InfoType == ReportOperationType.RESTORE)
                    reportType = ReportType.Restauration;
                return FormatHelper.GetReportResult(reportType, _reportInfo.Result);
            }
        }

        /// <summary>
        /// Information name
        /// </summary>
        public string InfoName
        {
            get
            {
                // Operation types other than BACKUP and RESTORE keep this backup label as the
                // default.
                string result = Strings.backup_save;
                switch (InfoType)
                {
                    case ReportOperationType.BACKUP:
                        result = Strings.backup_save;
                        break;
                    case ReportOperationType.RESTORE:
                        result = Strings.backup_restore;
                        break;
                }
                return result;
            }
        }


        /// <summary>
        /// String representing the report
        /// </summary>
        public string ReportStateString
        {
            get
            {
                // Error is tested before Warning, so a report flagged with both shows the error
                // text. Unknown operation types show an empty string.
                switch (InfoType)
                {
                    case ReportOperationType.BACKUP:
                        if (ReportInfo.Error)
                            return Strings.backup_error;

                        return ReportInfo.Warning ? Strings.backup_warning : Strings.backup_complete;
                    case ReportOperationType.RESTORE:
                        if (ReportInfo.Error)
                            return Strings.restore_error;

                        return ReportInfo.Warning ? Strings.restore_warning : Strings.restore_complete;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Indicates if the report succeeded
        /// </summary>
        public bool Succeeded
        {
            get
            {
                // Returns false when no report is set. The display properties above read
                // ReportInfo directly and have no such check.
                return ReportInfo != null && ReportInfo.Succeeded;
            }
        }

        /// <summary>
        /// Indicates yf the report generates a warning
        /// </summary>
        public bool Warning
        {
            get
            {
                return ReportInfo != null && ReportInfo.Warning;
            }
        }

        /// <summary>
        /// Indicates if the report has an error
        /// </summary>
        public bool Error
        {
            get
            {
                return ReportInfo != null && ReportInfo.Error;
            }
        }


        /// <summary>
        /// The underlying ReportInfo
        /// </summary>
        public IReportInfo ReportInfo
        {
            get { return _reportInfo; }
            // Raises notifications for the three flag properties that derive from the report,
            // together with the report itself.
            set { SetProperty(ref _reportInfo, value, new[] { "ReportInfo", "Succeeded", "Warning", "Error" }); }
        }

        public SaveSetStorageType StorageType
        {
            get { return _storageType; }
            set { SetProperty(ref _storageType, value, new[] { "StorageType" }); }
        }


        /// <summary>
        /// Command to show the full report
        /// </summary>
        public System.Windows.Input.ICommand ShowFullReportCommand
        {
            get
            {
                if (_showFullReportCommand == null)
                {
                    // Created on first access and cached, so bindings reuse one command whose
                    // execution calls ShowFullReport.
                    _showFullReportCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowFullReport.ToString());
                    _showFullReportCommand.ExecuteTargets += ShowFullReport;
                }
                return _showFullReportCommand;
            }
        }

        private void ShowFullReport()
        {
            _modelSelector.OpenReport(ReportInfo.UUID);
        }
    }

    /// <summary>
    /// A collection of ReportInfoData
    /// </summary>
    [Serializable]
    public class ReportInfosDataCollection : ObservableCollection<ReportInfoData>
    {
        public ReportInfosDataCollection() { }
        public ReportInfosDataCollection(IEnumerable<ReportInfoData> collection) : base(collection) { }
    }

    /// <summary>
    /// Factory to create ReportInfoData objects
    /// </summary>
    public class ReportsInfosDataFactory
    {
        /// <summary>
        /// Backups are added before restorations, then the merged list is sorted by BeginTime in
        /// descending order. LINQ ordering is stable, so a backup and a restore with the same start
        /// time keep the backup first. Example: backups at 10:00 and 8:00 and a restore at 9:00
        /// give 10:00, 9:00, 8:00. Reports never run, with 0 ticks, sort last.
        /// </summary>
        public static ReportInfosDataCollection GetInfosDataCollection(IViewModelSelector modelSelector, string savesetName, IRemotingSaveSet remotingSaveSet)
        {
            IList<IReportInfo> backupsInfos = remotingSaveSet.GetBackupsInfos();
            IList<IReportInfo> restorationInfos = remotingSaveSet.GetRestorationsInfos();
            var res = new List<ReportInfoData>();
            foreach (var bi in backupsInfos)
            {
                var rid = new ReportInfoData(modelSelector) {ReportInfo = bi, SaveSetName = savesetName};
                // Storage type and save set type come from the save set, so every report of one
                // save set carries the same values.
                rid.StorageType = remotingSaveSet.StorageType;
                rid.SaveSetType = remotingSaveSet.SaveSetType;
                res.Add(rid);
            }
            foreach (var bi in restorationInfos)
            {
                var rid = new ReportInfoData(modelSelector) { ReportInfo = bi, SaveSetName = savesetName };
                rid.StorageType = remotingSaveSet.StorageType;
                rid.SaveSetType = remotingSaveSet.SaveSetType;
                res.Add(rid);
            }
            return new ReportInfosDataCollection(
                from bi in res
                orderby bi.BeginTime descending
                select bi
                );
        }

        public static ObservableCollection<SnapshotElement> GetSnapshotsInfosDataCollection(IViewModelSelector modelSelector, IRemotingSaveSet remotingSaveSet, String letterDrive)
        {
            try
            {
                // The query runs inside the constructor, so fetching and sorting both happen
                // within the try. Snapshots come out with the newest CreationDate first.
                return new ObservableCollection<SnapshotElement>(
                    from bi in remotingSaveSet.GetSnapshotList(letterDrive)
                    orderby bi.CreationDate descending
                    select bi
                );
            }
            catch (Exception)
            {
                // Any exception gives an empty collection, so the dashboard shows no snapshots
                // rather than propagating the error.
                return new ObservableCollection<SnapshotElement>();
            }
        }
  
    }
}
