/*
 * A dialog view model that lists the snapshots of one save set day by day and lets the user delete
 * or browse them. Setting CurrentSaveSet picks a starting day. Changing SelectedDate is passed to
 * SetProperty together with SelectedDateSnapshots and SelectedDateHeader. The
 * SelectedDateSnapshots getter refilters the snapshots for that day and moves the save set's
 * selected snapshot to the latest one. Delete asks for confirmation twice, then logs the result as
 * an application event. Browse downloads the snapshot, opens a browser on it, and then asks to
 * close the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models
{
    public class SnapshotListViewModel : ViewModelBase, IDialogViewModel, IDialogWindowController
    {
        private readonly IViewModelSelector _modelSelector;
        private DateTime? _selectedDate;
        /// <summary>
        /// Cache of the last list computed by SelectedDateSnapshots. SelectedDateHeader reads this
        /// cache rather than recomputing the list.
        /// </summary>
        private List<SnapshotElement> _selectedDateSnapshots;
        private readonly bool _isOffline;
        private readonly string _driveLetter;
        private SaveSetViewModel _currentSaveSet;
        private GarroTiaCommandDelegate<SnapshotElement> _deleteSnapshotCommand;
        private GarroTiaCommandDelegate<SnapshotElement> _browseSnapshotCommand;
        private bool _isCalendarMode;

        /// <summary>
        /// saveSetViewModel must not be null, because both the CurrentSaveSet setter and the title
        /// read it.
        /// </summary>
        public SnapshotListViewModel(IViewModelSelector modelselector, SaveSetViewModel saveSetViewModel, bool isOffline = false, string driveLetter = null)
        {
            _modelSelector = modelselector;
            _isOffline = isOffline;
            _driveLetter = driveLetter;
            CurrentSaveSet = saveSetViewModel;

            // Copied once at construction. Later changes on the selector are not followed.
            ShowBrowserButton = _modelSelector.ShowBrowseSnapshot;

            // A single Close button marked as both default and cancel, with result true.
            Buttons = new List<object>
            {
                new DialogButton {DialogResult = true, IsDefault = true, IsCancel = true, Text = Strings.close, Style = DialogButtonStyle.Default}
            }.ToArray();

            DialogTitle = string.Format(Strings.SnapshotList_DialogTitle, saveSetViewModel.SaveSetName);
            IsCalendarMode = true;
        }

        public SaveSetViewModel CurrentSaveSet
        {
            [DebuggerStepThrough]
            get { return _currentSaveSet; }
            set
            {
                if (SetProperty(ref _currentSaveSet, value, () => CurrentSaveSet))
                {
                    OnPropertyChanged("SnapshotDates");
                    // Uses the date of the first entry in SnapshotsInfos as stored, which is not
                    // necessarily the earliest. The result is null when the list is empty.
                    SelectedDate = CurrentSaveSet.SnapshotsInfos.Any() ? 
                        CurrentSaveSet.SnapshotsInfos.Select(s => s.CreationDate.Date).FirstOrDefault() : (DateTime?)null;
                }
            }
        }

        /// <summary>
        /// Stored on the save set itself, not in this view model.
        /// </summary>
        public SnapshotElement SelectedSnapshot
        {
            [DebuggerStepThrough]
            get { return CurrentSaveSet.SelectedSnapshot; }
            set
            {
                CurrentSaveSet.SelectedSnapshot = value;
                OnPropertyChanged("SelectedSnapshot");
                // Moves the calendar to the chosen snapshot's day. For example, picking a 17:00
                // snapshot selects that day at midnight.
                if (value != null) SelectedDate = value.CreationDate.Date;
            }
        }

        public bool ShowDeleteSnapshotButton
        {
            get
            {
                // True only with more than one snapshot, an idle save set, and both selector flags
                // on. With one snapshot this is false, so the last snapshot cannot be deleted from
                // here.
                return ShowBrowserButton && CurrentSaveSet.SnapshotsInfos.Count > 1 &&
                       CurrentSaveSet.SynchronizationState == SynchronizationState.Idle &&
                       _modelSelector.ShowDeleteSnapshot;
            }
        }

        public bool EnableDeleteSnapshotButton
        {
            get { return CurrentSaveSet.SynchronizationState == SynchronizationState.Idle; }
        }

        /// <summary>
        /// Keeps full timestamps, while SelectedDate and the limits use day values.
        /// </summary>
        public IEnumerable<DateTime> SnapshotDates { get { return CurrentSaveSet.SnapshotsInfos.Select(s => s.CreationDate); } }

        public DateTime? SelectedDate
        {
            get { return _selectedDate; }
            set { SetProperty(ref _selectedDate, value, () => SelectedDate, () => SelectedDateSnapshots, () => SelectedDateHeader); }
        }

        public bool IsCalendarMode
        {
            [DebuggerStepThrough]
            get { return _isCalendarMode; }
            set { SetProperty(ref _isCalendarMode, value, () => IsCalendarMode); }
        }

        public string SelectedDateHeader
        {
            get
            {
                // An empty cached list gives the "no date" text; otherwise the header is formatted
                // from SelectedDate. Both are upper-cased.
                if (!_selectedDateSnapshots.Any()) return Strings.longDate_no.ToUpper();
                return string.Format(Strings.snapshot_header, SelectedDate).ToUpper();
            }
        }

        public List<SnapshotElement> SelectedDateSnapshots
        {
            get
            {
                // Keeps only snapshots from the selected day and sorts them by time. For example,
                // snapshots at 17:00 and 09:00 become 09:00 then 17:00, and 17:00 becomes selected
                // below.
                if (SelectedDate != null)
                    _selectedDateSnapshots =
                        CurrentSaveSet.SnapshotsInfos.Where(s => s.CreationDate.Date == SelectedDate.Value.Date)
                            .OrderBy(s => s.CreationDate)
                            .ToList();
                else
                    _selectedDateSnapshots = new List<SnapshotElement>();
                // Reading this property has side effects. It reselects the day's latest snapshot
                // (or null on an empty day) and raises change notices for both limits and
                // SelectedSnapshot.
                CurrentSaveSet.SelectedSnapshot = _selectedDateSnapshots.LastOrDefault();
                OnPropertyChanged("LimitDateStart");
                OnPropertyChanged("LimitDateEnd");
                OnPropertyChanged("SelectedSnapshot");
                return _selectedDateSnapshots;
            }
        }

        public DateTime? LimitDateStart
        {
            get
            {
                // Calendar bounds are the earliest and latest snapshot days. Both are null when
                // there are no snapshots.
                return CurrentSaveSet.SnapshotsInfos.Any()
                    ? CurrentSaveSet.SnapshotsInfos.Select(s => s.CreationDate.Date).Min()
                    : (DateTime?)null;
            }
        }

        public DateTime? LimitDateEnd
        {
            get
            {
                return CurrentSaveSet.SnapshotsInfos.Any()
                    ? CurrentSaveSet.SnapshotsInfos.Select(s => s.CreationDate.Date).Max()
                    : (DateTime?)null;
            }
        }

        public bool ShowBrowserButton { get; set; }
        public long BrowseColumnWidth
        {
            // A width of 28 shows the browse column and 0 collapses it.
            get { return ShowBrowserButton ? 28 : 0; }
        }

        #region IDialogViewModel Implementation

        public string DialogTitle { get; private set; }

        public IEnumerable<object> Buttons { get; private set; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        #endregion

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #region ICommand Properties
        public ICommand DeleteSnapshotCommand
        {
            get
            {
                // Created on first read and reused afterwards. The command parameter is the
                // SnapshotElement to delete.
                if (_deleteSnapshotCommand == null)
                {
                    _deleteSnapshotCommand = new GarroTiaCommandDelegate<SnapshotElement>(HistoryCommand.DeleteSnapshot.ToString());
                    _deleteSnapshotCommand.ExecuteTargets += (DeleteSnapshot);
                    // Allowed only when a save set is present and idle, which matches
                    // EnableDeleteSnapshotButton.
                    _deleteSnapshotCommand.CanExecuteTargets += ((snapshot) => (CurrentSaveSet != null && CurrentSaveSet.SynchronizationState == SynchronizationState.Idle));
                }
                return _deleteSnapshotCommand;
            }
        }

        public ICommand BrowseSnapshotCommand
        {
            get
            {
                // Created on first read. It has no CanExecute target, so availability is up to the
                // view.
                if (_browseSnapshotCommand == null)
                {
                    _browseSnapshotCommand = new GarroTiaCommandDelegate<SnapshotElement>(HistoryCommand.BrowseSnapshot.ToString());
                    _browseSnapshotCommand.ExecuteTargets += (BrowseSnapshot);
                }
                return _browseSnapshotCommand;
            }
        }
        #endregion

        private void DeleteSnapshot(SnapshotElement snapshot)
        {
            if (snapshot == null) return;

            var svc = GetService<IDialogService>();
            // Two Yes/No prompts in a row. Any answer other than Yes on either one stops before
            // anything is deleted.
            if (svc.ShowMessage(Strings.msg_deletesnapshot_confirm, Strings.msg_deletesnapshot_title, MessageBoxButton.YesNo, MessageType.Question) != MessageBoxResult.Yes) { return; };

            if (svc.ShowMessage(Strings.msg_deletesnapshot_reconfirm, Strings.msg_deletesnapshot_title, MessageBoxButton.YesNo, MessageType.Question) != MessageBoxResult.Yes) { return; };

            // The wait cursor is disposed when the using block ends, whether the deletion succeeds
            // or fails.
            using (GetService<ICursorService>().ShowWaitCursor())
            {
                try
                {
                    CurrentSaveSet.DeleteSnapshot(snapshot);
                    // Records an Info event carrying the snapshot id and creation time, then
                    // records the user action.
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                    {
                        ReportId = snapshot.Id.ToString(),
                        EventType = ApplicationEventType.DeleteSnapshot,
                        Timestamp = DateTime.Now,
                        SaveSetName = CurrentSaveSet.SaveSetName,
                        SaveSetId = CurrentSaveSet.SaveSetId,
                        Severity = ApplicationEventSeverity.Info,
                        Message = snapshot.CreationDate.ToString()
                    });
                    UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.DeleteSnapshot, new { a = CurrentSaveSet.SaveSetName, b = CurrentSaveSet.SaveSetId, c = snapshot.Id, d = snapshot.CreationDate });

                    // Reading SelectedDateSnapshots recomputes the day's list after the deletion.
                    // If the day is now empty, the calendar dates are refreshed and the selection
                    // moves to the first remaining snapshot's day. Otherwise only the day's list
                    // is refreshed.
                    if (SelectedDateSnapshots.Count == 0)
                    {
                        OnPropertyChanged("SnapshotDates");
                        SelectedDate = CurrentSaveSet.SnapshotsInfos.Select(s => s.CreationDate.Date).FirstOrDefault();
                    }
                    else
                    {
                        OnPropertyChanged("SelectedDateSnapshots");
                    }
                }
                catch (Exception exn)
                {
                    svc.ShowError(exn, Strings.msg_deletesnapshot_Error, Strings.msg_deletesnapshot_title);
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                    {
                        ReportId = snapshot.Id.ToString(),
                        EventType = ApplicationEventType.DeleteSnapshot,
                        Timestamp = DateTime.Now,
                        SaveSetName = CurrentSaveSet.SaveSetName,
                        SaveSetId = CurrentSaveSet.SaveSetId,
                        Severity = ApplicationEventSeverity.Error,
                        Message = snapshot.CreationDate.ToString()
                    });
                }
            }
        }
        /// <summary>
        /// Requires the download (with false as its second argument) to succeed before the browser
        /// is opened. The dialog asks to close with result true only when both calls return true.
        /// </summary>
        private void BrowseSnapshot(SnapshotElement snapshotElement)
        {
            if (snapshotElement == null) return;
            // ReSharper disable once InvertIf
            if (CurrentSaveSet.DownloadSnapshot(snapshotElement, false))
                if (CurrentSaveSet.OpenSnapshotBrowser(snapshotElement))
                    OnCloseRequested(true);
        }

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        #region IDialogWindowController Implementation

        /// <summary>
        /// The window has a fixed layout: no resize or maximize, a minimum width of 850 and a
        /// maximum height of 550.
        /// </summary>
        public bool CanResize
        {
            get { return false; }
        }

        public bool CanClose
        {
            get { return true; }
        }

        public bool CanMaximize
        {
            get { return false; }
        }

        public bool CanMinimize { get; }

        public double Width { get; set; }

        public double MinWidth
        {
            get { return 850; }
        }

        public double MaxWidth { get; }

        public double Height { get; set; }

        public double MinHeight { get; }

        public double MaxHeight
        {
            get { return 550; }
        }

        #endregion
    }
}
