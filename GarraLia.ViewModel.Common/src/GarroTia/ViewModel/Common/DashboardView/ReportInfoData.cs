/*
 * Wraps one backup or restore report for the dashboard and turns its raw fields into localized
 * status text. Times are stored on the report as ticks and converted to DateTime on each read. The
 * status strings are chosen from the operation type plus the Succeeded, Warning and Error flags.
 * The selector is used only to open the full report by its UUID.
 */
using System;
using System.Net.Mime;
using System.Windows.Input;
using GarroTia.Common;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Utils.Serialization;

namespace GarroTia.ViewModel.Common.DashboardView
{
	public class ReportInfoData : ViewModelBase
	{
		private readonly IViewModelSelector _modelSelector;
		private IReportInfo _reportInfo;
		private SaveSetType _saveSetType;
		private SaveSetStorageType _storageType;
		private GarroTiaCommandDelegate _showFullReportCommand;

		public ReportInfoData(IViewModelSelector model)
		{
			_modelSelector = model;
		}

		public string SaveSetName { get; set; }

		/// <summary>
		/// BeginTime and EndTime are tick counts; StatusShort reads a BeginTime of 0 as an
		/// operation that never ran.
		/// </summary>
		public DateTime BeginTime { get { return new DateTime(ReportInfo.BeginTime); } }
		public DateTime EndTime { get { return new DateTime(ReportInfo.EndTime); } }
		public TimeSpan Duration { get { return ReportInfo.Duration; } }
		public ReportOperationType InfoType { get { return ReportInfo.ReportOperationType; } }
		public string AppVersion { get {return ReportInfo.AppVersion;} }
		public SaveSetType SaveSetType { get { return _saveSetType; } set { SetProperty(ref _saveSetType, value, "SaveSetType"); } }
		/// <summary>
		/// Checks in order: never run, succeeded, warning, then error as the fallback. For example,
		/// a restore with Succeeded false and Warning true yields restore_doWithWarning.
		/// </summary>
		public string StatusShort
		{
			get
			{
				if (ReportInfo.BeginTime == 0)
				{
					return InfoName + " " + Strings.backup_NotDone;
				}
				if (Succeeded)
				{
					return InfoType == ReportOperationType.Backup ? Strings.backup_doWithSuccess : Strings.restore_doWithSuccess;
				}
				if (Warning)
				{
					return InfoType == ReportOperationType.Backup ? Strings.backup_doWithWarning : Strings.restore_doWithWarning;
				}
				return InfoType == ReportOperationType.Backup ? Strings.backup_doWithError : Strings.restore_doWithError;
			}
		}

		public string ProblemCode
		{
			get
			{
				// Any operation type other than Restore is reported as a backup result.
				var reportType = ReportType.Backup;
				if (InfoType == ReportOperationType.Restore)
					reportType = ReportType.Restore;
				return FormatHelper.GetReportResult(reportType, _reportInfo.Result);
			}
		}

		public string InfoName
		{
			get
			{
				// Types other than Backup and Restore keep the backup label.
				var res = Strings.backup_save;
				switch (InfoType)
				{
					case ReportOperationType.Backup:
						res = Strings.backup_save;
						break;
					case ReportOperationType.Restore:
						res = Strings.backup_restore;
						break;
				}
				return res;
			}
		}

		public string ReportStateString
		{
			get
			{
				// Error takes priority over Warning, so a backup with both flags set gives
				// backup_error; unknown types give an empty string.
				switch (InfoType)
				{
					case ReportOperationType.Backup:
						return !ReportInfo.Error ? !ReportInfo.Warning ? Strings.backup_complete : Strings.backup_warning : Strings.backup_error;
					case ReportOperationType.Restore:
						return !ReportInfo.Error ? !ReportInfo.Warning ? Strings.restore_complete : Strings.restore_warning : Strings.restore_error;
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Succeeded, Warning and Error return false while no report is set, instead of reading a
		/// null report.
		/// </summary>
		public bool Succeeded
		{
			get { return ReportInfo != null && ReportInfo.Succeeded; }
		}

		public bool Warning
		{
			get { return ReportInfo != null && ReportInfo.Warning; }
		}

		public bool Error
		{
			get { return ReportInfo != null && ReportInfo.Error; }
		}


		public IReportInfo ReportInfo
		{
			get { return _reportInfo; }
			// The names of the derived flags are passed along, so bindings on Succeeded, Warning
			// and Error refresh when the report is replaced.
			set { SetProperty(ref _reportInfo, value, "ReportInfo", "Succeeded", "Warning", "Error"); }
		}

		public SaveSetStorageType StorageType { get { return _storageType; } set { SetProperty(ref _storageType, value, "StorageType"); } }

		public ICommand ShowFullReportCommand
		{
			get
			{
				if (_showFullReportCommand == null)
				{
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
}
