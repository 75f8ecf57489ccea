/*
 * Shows the backup and restore history of every save set as one sorted, filterable list. The
 * constructor merges each set's BackupsInfos into ReportDatas and wraps the list in a
 * CollectionViewSource sorted newest EndTime first, with ReportFilter as its filter. The selection
 * and each Show flag call RefreshFilters when set, which re-applies ReportFilter to hide reports
 * of other sets or of operation and storage types that are switched off. ShowSaveSetBrowserCommand
 * opens the browser of the set that a backup or restore report belongs to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows.Data;
using System.Windows.Input;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.DashboardView;

namespace ElreLin.ViewModel.Models
{
	public class ReportsViewModel : SaveSetListViewModel
	{
		ObservableCollection<ReportInfoData> _reportDatas = new ObservableCollection<ReportInfoData>(); 

		GarroTiaCommandDelegate<ReportInfoData> _showSaveSetBrowserCommand;

		public ReportsViewModel(IViewModelSelector modelSelector, SaveSets savesets)
			: base(modelSelector, savesets)
		{
			var saveSets = savesets.ToList();
			var list = new List<ReportInfoData>();
			// Starts from the empty list and unions in each set's BackupsInfos, so a report equal
			// to one already gathered is added only once; sets holding 3 and 2 distinct reports
			// give a list of 5.
			list = saveSets.Aggregate(list, (current, s) => current.ToList().Union(s.BackupsInfos.ToList()).ToList());
			foreach (ReportInfoData reportInfoData in list)
				ReportDatas.Add(reportInfoData);
			ReportInfoView = new CollectionViewSource() {Source = ReportDatas};
			// The property path sorts on the nested ReportInfo.EndTime, so the most recent report
			// comes first.
			ReportInfoView.SortDescriptions.Add(new SortDescription("ReportInfo.EndTime", ListSortDirection.Descending));
			ReportInfoView.View.Filter = ReportFilter;
			_modelSelector = modelSelector;
			SelectedSaveSetIndex = 0;
		}

		CollectionViewSource _reportInfoView;
		public CollectionViewSource ReportInfoView
		{
			get { return _reportInfoView; }
			set
			{
				_reportInfoView = value;
				OnPropertyChanged("ReportInfoView");
			}
		}

		public ObservableCollection<ReportInfoData> ReportDatas
		{
			get { return _reportDatas; }
			set
			{
				_reportDatas = value;
				OnPropertyChanged("ReportDatas");
			}
		}

		object _selectedSaveSet;
		/// <summary>
		/// Holds whatever the selector chose; ReportFilter narrows the list to one set only when
		/// the value is a SaveSetViewModel, so any other value shows reports of all sets.
		/// </summary>
		public object SelectedSaveSet
		{
			get { return _selectedSaveSet; }
			set
			{
				_selectedSaveSet = value;
				RefreshFilters();
				OnPropertyChanged("SelectedSaveSet");
			}
		}

		int _selectedSaveSetIndex;
		public int SelectedSaveSetIndex
		{
			get { return _selectedSaveSetIndex; }
			set
			{
				_selectedSaveSetIndex = value;
				OnPropertyChanged("SelectedSaveSetIndex");
			}
		}

		bool _showBackup = true;
		public bool ShowBackup
		{
			get { return _showBackup; }
			set
			{
				_showBackup = value;
				RefreshFilters();
				OnPropertyChanged("ShowBackup");
			}
		}

		bool _showRestore = true;
		public bool ShowRestore
		{
			get { return _showRestore; }
			set
			{
				_showRestore = value;
				RefreshFilters();
				OnPropertyChanged("ShowRestore");
			}
		}

		bool _showOnline = true;
		public bool ShowOnline
		{
			get { return _showOnline; }
			set
			{
				_showOnline = value;
				RefreshFilters();
				OnPropertyChanged("ShowOnline");
			}
		}

		bool _showLocal = true;
		public bool ShowLocal
		{
			get { return _showLocal; }
			set
			{
				_showLocal = value;
				RefreshFilters();
				OnPropertyChanged("ShowLocal");
			}
		}

		/// <summary>
		/// Follows the selector's IsProVersion flag.
		/// </summary>
		public bool ShowAllButtons
		{
			get { return _modelSelector.IsProVersion; }
		}


		public ICommand ShowSaveSetBrowserCommand
		{
			get
			{
				if (_showSaveSetBrowserCommand == null)
				{
					_showSaveSetBrowserCommand = new GarroTiaCommandDelegate<ReportInfoData>(HistoryCommand.ShowSaveSetBrowser.ToString());
					_showSaveSetBrowserCommand.CanExecuteTargets += CanBrowseReport;
					_showSaveSetBrowserCommand.ExecuteTargets += ShowSaveSetBrowser;
				}
				return _showSaveSetBrowserCommand;
			}
		}

		/// <summary>
		/// Only backup and restore reports can open the browser; any other InfoType makes the
		/// command unavailable for that report.
		/// </summary>
		private static bool CanBrowseReport(ReportInfoData report)
		{
			return report.InfoType.In(ReportOperationType.Backup, ReportOperationType.Restore);
		}

		private void ShowSaveSetBrowser(ReportInfoData report)
		{
			// If the report's set was removed from the list, FirstOrDefault returns null and
			// no browser is shown.
			SaveSetViewModel s = (SaveSetViewModel)SaveSets.FirstOrDefault(saveSet => saveSet.SaveSetId == report.ReportInfo.SaveSetId);
			if (s != null)
				s.ShowSaveSetBrowser();
		}

		GarroTiaCommandDelegate _showbackupCommand;
		public ICommand ShowBackupCommand
		{
			get
			{
				if (_showbackupCommand == null)
				{
					_showbackupCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowLocalBackupReports.ToString());
					// The execute handler is empty; the visible reports change only through the
					// ShowBackup setter, not by running this command.
					_showbackupCommand.ExecuteTargets += () => { };
				}
				return _showbackupCommand;
			}
		}

		GarroTiaCommandDelegate _showRestoreCommand;
		public ICommand ShowRestoreCommand
		{
			get
			{
				if (_showRestoreCommand == null)
				{
					_showRestoreCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowLocalRestoreReports.ToString());
					_showRestoreCommand.ExecuteTargets += () => { };
				}
				return _showRestoreCommand;
			}
		}

		GarroTiaCommandDelegate _showOnlineSaveSetsCommand;
		public ICommand ShowOnlineSaveSetCommand
		{
			get
			{
				if (_showOnlineSaveSetsCommand == null)
				{
					_showOnlineSaveSetsCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowOnlineReports.ToString());
					_showOnlineSaveSetsCommand.ExecuteTargets += () => { };
				}
				return _showOnlineSaveSetsCommand;
			}
		}

		GarroTiaCommandDelegate _showLocalSaveSetsCommand;
		public ICommand ShowLocalSaveSetCommand
		{
			get
			{
				if (_showLocalSaveSetsCommand == null)
				{
					_showLocalSaveSetsCommand = new GarroTiaCommandDelegate(HistoryCommand.ShowLocalReports.ToString());
					_showLocalSaveSetsCommand.ExecuteTargets += () => { };
				}
				return _showLocalSaveSetsCommand;
			}
		}

		/// <summary>
		/// Assigning Filter again, even to the same method, makes the WPF view run it over every
		/// item again; before the constructor creates the view there is nothing to refresh.
		/// </summary>
		void RefreshFilters()
		{
			if (_reportInfoView != null)
				_reportInfoView.View.Filter = ReportFilter;
		}

		/// <summary>
		/// Hides communication-error reports first, then reports of another save set, then applies
		/// the type flags. Operation types other than Backup and Restore, and storage types other
		/// than Online and Local, pass the switches untouched. For example, with ShowRestore false
		/// a local restore report is hidden while a local backup report stays.
		/// </summary>
		bool ReportFilter(object o)
		{
			ReportInfoData report = (ReportInfoData)o;
			if (report.ReportInfo.Result == ReportResult.CommunicationError)
				return false;
			if (_selectedSaveSet is SaveSetViewModel)
			{
				if (((SaveSetViewModel) _selectedSaveSet).SaveSetId != report.ReportInfo.SaveSetId)
					return false;
			}
			switch (report.ReportInfo.ReportOperationType)
			{
				case ReportOperationType.Backup:
					if (!_showBackup)
						return false;
					break;

				case ReportOperationType.Restore:
					if (!_showRestore)
						return false;
					break;
			}
			switch (report.StorageType)
			{
				case SaveSetStorageType.Online:
					if (!ShowOnline)
						return false;
					break;

				case SaveSetStorageType.Local:
					if (!ShowLocal)
						return false;
					break;
			}
			return true;
		}

		/// <summary>
		/// Reports this view as having no operation command.
		/// </summary>
		public override OperationType Operation
		{
			get { return OperationType.NoCommand; }
		}
	}
}
