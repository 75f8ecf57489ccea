/*
 * Backs the screen for one backup or restore report. Header figures come from the report info and
 * the save set, warning totals are counted once at construction, and the file list is a paged
 * ReportDetailViewModelCollection. Filter rows live in an observable collection. Adding or
 * removing a valid row, validating a row, or picking a state from the summary rebuilds the filter
 * array from the valid rows and hands it to the collection, which reloads. Column clicks go
 * through SortBy, which toggles or sets the collection's sort and reports the direction back to
 * the view.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using GarroTia.Common.Behaviors;
    using GarroTia.Common.Service;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Communication;
    using RemotingSharedLib.Business.SaveSetContent;
    using RemotingSharedLib.Utils;
    using Utils.Extensions.Core;

    public class ReportViewModel : ViewModelBase
    {
        #region Fields

        private readonly IRemotingSaveSet _saveset;
        private readonly DashboardView.ReportInfoData _report;
        private readonly IViewModelSelector _modelSelector;
        private readonly MenuItems _comingFromMenu;
        private readonly ReportDetailViewModelCollection _details;
        private readonly List<WarningInformation> _warnings;
        /// <summary>
        /// States that occur in this report, fetched once and shared with every filter row as its
        /// Status choices; when empty, ShowFilteredDetail does nothing.
        /// </summary>
        private readonly FileState[] _distinctStates;

        private ObservableCollection<FilterViewModel> _fileFilters;
        private bool _isDetailVisible;

        #endregion

        #region Constructor

        public ReportViewModel(IRemotingSaveSet saveset, DashboardView.ReportInfoData report, IViewModelSelector modelSelector, ViewModelBase comingFrom, MenuItems comingFromMenu)
        {
            _saveset = saveset;
            _report = report;
            _modelSelector = modelSelector;
            _comingFromMenu = comingFromMenu;
            _distinctStates = saveset.GetDistinctStates(report.ReportInfo.Id).ToArray();
            _details = new ReportDetailViewModelCollection(saveset, report.ReportInfo.Id, modelSelector);
            ComingFrom = comingFrom;
            _fileFilters = new ObservableCollection<FilterViewModel>();
            // Subscribed before any row is added, so the very first row also goes through the
            // handler.
            _fileFilters.CollectionChanged += _fileFilters_CollectionChanged;
            _warnings = GetWarnings(report);
        }

        #endregion

        #region Private methods

        private List<WarningInformation> GetWarnings(DashboardView.ReportInfoData report)
        {
            var warnings = new List<WarningInformation>();
            // Walks every FileState value and keeps only warning states with a positive count.
            // Example: if the report counts 2 for one warning state and 0 for another, only the
            // first gets an entry, with Counter 2. The list is built once here and not recomputed.
            foreach (FileState state in Enum.GetValues(typeof(FileState)))
            {
                if (FileStateHelper.IsWarning(state))
                {
                    long warningCount = report.GetCounter(state);
                    if (warningCount > 0)
                    {
                        warnings.Add(new WarningInformation
                        {
                            Name = FormatHelper.GetFormattedFileState(state),
                            Counter = warningCount,
                            FileTransactionState = state
                        });
                    }
                }
            }

            return warnings;
        }

        #endregion

        #region Properties

        public string Title
        {
            get
            {
                // Operation types other than Backup and Restore fall back to the generic title.
                switch (_report.InfoType)
                {
                    case ReportOperationType.Backup: return Strings.report_title_backup;
                    case ReportOperationType.Restore: return Strings.report_title_restore;
                }

                return Strings.report_title;
            }
        }

        public IList<ReportDetailViewModel> Details
        {
            get { return _details; }
        }

        public IList<WarningInformation> Warnings
        {
            get { return _warnings; }
        }

        public DashboardView.ReportInfoData Report
        {
            get { return _report; }
        }

        public string AccountName
        {
            get
            {
                // Read from the remoting client service on each get, so it reflects the current
                // preferences.
                var remotingClient = GetService<IRemotingClient>();
                return remotingClient.ApplicationPreferences.UserName;
            }
        }

        public string SaveSetName
        {
            get { return _report.ReportInfo.SaveSetName; }
        }

        public string StorageType
        {
            get { return _report.StorageType.ToString(); }
        }

        public string Method
        {
            get
            {
                // Starts as manual so that a BackupMethod other than Manual or Auto still shows
                // the manual text.
                string method = Strings.method_manual;
                switch (_report.ReportInfo.BackupMethod)
                {
                    case BackupMethod.Manual: method = Strings.method_manual; break;
                    case BackupMethod.Auto: method = Strings.method_auto; break;
                }

                return method;
            }
        }

        public string AppVersion
        {
            // Example: version 2 and revision 5 display as "2.5".
            get { return String.Format("{0}.{1}", SoftwareInfo.SoftwareVersion, SoftwareInfo.SoftwareRevision); }
        }

        public long SaveSetTotalFiles
        {
            get { return _saveset.SaveSetElement.FileCount; }
        }

        public long SaveSetTotalSize
        {
            get { return _saveset.SaveSetElement.TotalSize; }
        }

        public long BytesTransferred
        {
            get { return _report.ReportInfo.BytesTransferred; }
        }

        public DateTime? BeginTime
        {
            get
            {
                // Zero or negative ticks mean no begin time. A DateTime built from ticks alone has
                // an unspecified kind, which ToLocalTime treats as UTC.
                if (_report.ReportInfo.BeginTime > 0)
                {
                    return new DateTime(_report.ReportInfo.BeginTime).ToLocalTime();
                }

                return null;
            }
        }


        public DateTime? EndTime
        {
            get
            {
                if (_report.ReportInfo.EndTime > 0)
                {
                    return new DateTime(_report.ReportInfo.EndTime).ToLocalTime();
                }

                return null;
            }
        }

        public string Duration
        {
            get
            {
                var b = BeginTime;
                var e = EndTime;
                // Null if either end is missing or the end is before the start, so a reversed pair
                // never shows a negative duration.
                if (b != null && e != null && e >= b)
                {
                    var duration = (e.Value - b.Value);
                    return duration.Format("g");
                }

                return null;
            }
        }

        public ObservableCollection<FilterViewModel> FileFilters
        {
            get { return _fileFilters; }
        }

        public bool IsDetailVisible
        {
            get { return _isDetailVisible; }
            set { SetProperty(ref _isDetailVisible, value, "IsDetailVisible"); }
        }

        #endregion

        #region Commands

        private GarroTiaCommandDelegate<ColumnSortEventArgs> _sortCommand;
        public System.Windows.Input.ICommand SortCommand
        {
            get
            {
                if (_sortCommand == null)
                {
                    // Created on first read and reused, like the other commands below.
                    _sortCommand = new GarroTiaCommandDelegate<ColumnSortEventArgs>(HistoryCommand.ClickSortButton.ToString());
                    _sortCommand.ExecuteTargets += SortBy;
                }

                return _sortCommand;
            }
        }

        private GarroTiaCommandDelegate _addFileFilterCommand;
        public System.Windows.Input.ICommand AddFileFilterCommand
        {
            get
            {
                if (_addFileFilterCommand == null)
                {
                    _addFileFilterCommand = new GarroTiaCommandDelegate();
                    _addFileFilterCommand.ExecuteTargets += AddFileFilter;
                }

                return _addFileFilterCommand;
            }
        }

        private GarroTiaCommandDelegate _closeCommand;
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new GarroTiaCommandDelegate();
                    _closeCommand.ExecuteTargets += Close;
                }

                return _closeCommand;
            }
        }

        private GarroTiaCommandDelegate<FileState> _showFilteredDetailCommand;
        public System.Windows.Input.ICommand ShowFilteredDetailCommand
        {
            get
            {
                if (_showFilteredDetailCommand == null)
                {
                    _showFilteredDetailCommand = new GarroTiaCommandDelegate<FileState>();
                    _showFilteredDetailCommand.ExecuteTargets += ShowFilteredDetail;
                }

                return _showFilteredDetailCommand;
            }
        }

        private GarroTiaCommandDelegate _showReportResultFaqCommand;
        public System.Windows.Input.ICommand ShowReportResultFaqCommand
        {
            get
            {
                if (_showReportResultFaqCommand == null)
                {
                    _showReportResultFaqCommand = new GarroTiaCommandDelegate();
                    // CanShowReportResultFaq gates execution, so the help link is active only for
                    // reports that did not succeed.
                    _showReportResultFaqCommand.CanExecuteTargets += CanShowReportResultFaq;
                    _showReportResultFaqCommand.ExecuteTargets += ShowReportResultFaq;
                }

                return _showReportResultFaqCommand;
            }
        }

        #endregion

        #region Private methods

        private void Close()
        {
            // Goes back to the screen this report was opened from, with its menu item, or to the
            // dashboard if none was given.
            if (ComingFrom != null)
            {
                _modelSelector.GotoView(ComingFrom, _comingFromMenu);
            }
            else
            {
                _modelSelector.GotoDashboard();
            }
        }

        private void ShowFilteredDetail(FileState fileTransaction)
        {
            // With no distinct states there are no Status choices, so the request is ignored.
            if (_distinctStates.Count() > 0)
            {
                // Clearing first makes the chosen state the only filter. The clear raises
                // CollectionChanged with no new or old items, so the handler applies an empty
                // filter array.
                _fileFilters.Clear();

                // Example: a state with value 4 gives the text "And Status Equal '4'", which the
                // row's constructor parses back into the matching state.
                var filter = FileFilter.Parse(
                            new SelectionFilter { Filter = String.Format("{0} {1} {2} '{3}'", FilterType.And, FilterCriteria.Status, FilterOperator.Equal, (int)fileTransaction) }
                            );
                var filterViewModel = new ReportDetailFilterViewModel(filter, GetService<IRemotingClient>(), _fileFilters, FileFilterValidated, _distinctStates);
                _fileFilters.Add(filterViewModel);
                // ApplyFileFilters runs after validation, so the new row counts even if the add
                // handler skipped it because it was not yet valid.
                filterViewModel.ValidateFilter();
                ApplyFileFilters();
                // Opens the detail list so the filtered entries are shown.
                IsDetailVisible = true;
            }
        }

        private bool CanShowReportResultFaq()
        {
            return (_report != null && _report.ReportInfo != null && !_report.Succeeded);
        }

        private void ShowReportResultFaq()
        {
            _modelSelector.OpenFaqUrl(_report.ReportInfo.Result);
        }

        private void AddFileFilter()
        {
            // The row gets the shared collection and FileFilterValidated as its callback, so
            // validating it later reapplies all filters.
            _fileFilters.Add(new ReportDetailFilterViewModel(GetService<IRemotingClient>(), _fileFilters, FileFilterValidated, _distinctStates));
        }

        public void FileFilterValidated(FilterViewModel filter)
        {
            ApplyFileFilters();
            var remotingClient = _modelSelector.RemotingClientInstance;
            // Besides reapplying the filters, logs a FilterFiles user command tagged with this
            // screen's type name.
            remotingClient.AddUserCommand(new UserCommand { CommandName = HistoryCommand.FilterFiles.ToString(), ScreenName = GetType().Name });
        }

        private void ApplyFileFilters()
        {
            // Only valid rows contribute; when none are valid, the collection receives an empty
            // array.
            FileFilter[] filters = _fileFilters.Where(f => f.IsFilterValid).Select(f => f.GetFilter()).ToArray();
            _details.SetFilters(filters);
        }

        void _fileFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first new or old item is checked. When a row that is not valid is added or
            // removed, nothing is reapplied, because such a row was not part of the current filter
            // array.
            if (e.NewItems != null)
            {
                var filter = (FilterViewModel)e.NewItems[0];
                if (!filter.IsFilterValid)
                {
                    return;
                }
            }
            if (e.OldItems != null)
            {
                var filter = (FilterViewModel)e.OldItems[0];
                if (!filter.IsFilterValid)
                {
                    return;
                }
            }
            ApplyFileFilters();
        }

        private void SortBy(ColumnSortEventArgs e)
        {
            // Clicking the current sort column flips its direction, and a different column starts
            // ascending. Either way, the resulting direction is written back to the event, which
            // is then marked handled.
            if (e.PropertyName == _details.SortProperty)
            {
                _details.InvertOrder();
            }
            else
            {
                _details.SetSortOrder(e.PropertyName, ListSortDirection.Ascending);
            }
             
            e.SortDirection = _details.SortDirection;
            e.Handled = true;
        }

        #endregion
    }
}
