/*
 * Runs the dashboard: it shows storage stats and a filterable list of application events, and
 * drives an offline restore from a removable drive. File-change notifications from the remoting
 * client decide whether a drive with a fixed volume label is present, which sets
 * CanRunOfflineRestore and RestoreDrive. RunOfflineRestore reads the save set ids on that drive,
 * suspends those save sets and opens the restore view. EndOfflineRestore later hands the same id
 * list back to the client and clears the restore state, so it relies on RunOfflineRestore having
 * filled that list first. Refresh rebuilds the event list and re-attaches EventsFilter to its
 * default collection view.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Common.Utils;
using GarroTia.Common.Utils.Collections;
using GarroTia.ViewModel.Common;

namespace RalneFen.ViewModel.Models
{
    #region Public class DashboardViewModel

    public partial class DashboardViewModel : DashboardViewModelBase
    {
        #region fields
        GarroTiaCommandDelegate _addSaveSet;
        EventFilter _selectedEventItem;
        ICollectionView _applicationEventsView;

        GarroTiaCommandDelegate _offlineRestoreCommand;
        GarroTiaCommandDelegate _endOfflineRestoreCommand;
        bool _canRunOfflineRestore;

        IList<EventFilter> _eventFilters;

        /// <summary>
        /// Ids of the save sets taken from the restore drive; RunOfflineRestore fills it,
        /// EndOfflineRestore passes it to the client and then resets it to null.
        /// </summary>
        List<long> _offlineRestoSaveSetList;
        #endregion

        #region Public Properties
        /// <summary>
        /// OnFileChanged sets this when the drive appears or disappears, and RunOfflineRestore sets
        /// it to whether the drive listed any save sets; RunOfflineRestore does nothing while it is
        /// false.
        /// </summary>
        public bool CanRunOfflineRestore
        {
            get { return _canRunOfflineRestore; }
            set
            {
                SetProperty(ref _canRunOfflineRestore, value, "CanRunOfflineRestore");
            }
        }

        public EventFilter SelectedEventItem
        {
            get { return _selectedEventItem; }
            set
            {
                _selectedEventItem = value;
                if (this._applicationEventsView != null)
                {
                    // Assigning Filter again makes the view re-run EventsFilter with the new
                    // selection; before the first Refresh the view is null, so only the field
                    // changes.
                    this._applicationEventsView.Filter = EventsFilter;
                }
                OnPropertyChanged("SelectedEventItem");
            }
        }

        public IList<EventFilter> EventFilters
        {
            get { return _eventFilters; }
            set
            {
                _eventFilters = value;
                OnPropertyChanged("EventFilters");
            }
        }

        public DashboardViewModel(IViewModelSelector modelSelector)
            : base(modelSelector)
        {
            this._modelSelector.RemotingClientInstance.onFileChanged += OnFileChanged;
            // The handler is attached before the drive watchers are set up.
            _modelSelector.RemotingClientInstance.SetDriveWatchers();
        }

        /// <summary>
        /// A null selection, or a type with no case here, keeps every event. With Type SaveSet and
        /// Value "Docs", only events whose SaveSetName equals "Docs" pass. Value must hold a string
        /// for SaveSet and an ApplicationEventType for EventType, or the cast throws.
        /// </summary>
        bool EventsFilter(object obj)
        {
            var item = (ApplicationEventViewModel)obj;
            if (this._selectedEventItem != null)
            {
                switch (_selectedEventItem.Type)
                {
                    case EventFilterType.All:
                        return true;
                    case EventFilterType.SaveSet:
                        var s = (string)_selectedEventItem.Value;
                        return item.Event.SaveSetName == s;
                    case EventFilterType.EventType:
                        var e = (ApplicationEventType)_selectedEventItem.Value;
                        return item.Event.EventType == e;
                }
            }
            return true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// One entry of the event filter list; Value is read according to Type, and Caption is the
        /// display text.
        /// </summary>
        public class EventFilter
        {
            public string Caption { get; set; }
            public object Value { get; set; }
            public EventFilterType Type { get; set; }
        }

        public enum EventFilterType
        {
            All,
            SaveSet,
            EventType
        }

        public ICommand AddSaveSetCommand
        {
            get
            {
                if (_addSaveSet == null)
                {
                    _addSaveSet = new GarroTiaCommandDelegate(HistoryCommand.SaveSetsAdd.ToString());
                    // Enabled only when the selector and its access list are both non-null and
                    // EnableSaveSetWizardView is true.
                    _addSaveSet.CanExecuteTargets += () => _modelSelector?.UserAccessList?.EnableSaveSetWizardView == true;
                    _addSaveSet.ExecuteTargets += AddSaveSet;
                }
                return _addSaveSet;
            }
        }

        public ICommand OfflineRestoreCommand
        {
            get
            {
                if (_offlineRestoreCommand == null)
                {
                    _offlineRestoreCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreOffline.ToString());
                    // This command has no can-execute check; RunOfflineRestore checks
                    // CanRunOfflineRestore itself.
                    _offlineRestoreCommand.ExecuteTargets += RunOfflineRestore;
                }
                return _offlineRestoreCommand;
            }
        }

        public ICommand EndOfflineRestoreCommand
        {
            get
            {
                if (_endOfflineRestoreCommand == null)
                {
                    _endOfflineRestoreCommand = new GarroTiaCommandDelegate(HistoryCommand.EndRestoreOffline.ToString());
                    _endOfflineRestoreCommand.ExecuteTargets += EndOfflineRestore;
                }
                return _endOfflineRestoreCommand;
            }
        }

        void EndOfflineRestore()
        {
            // Any answer other than Yes leaves the restore state untouched.
            if (GetService<IDialogService>().ShowMessage(Strings.end_offline_restoration_Message, Strings.restore, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            _modelSelector.RemotingClientInstance.EndOfflineRestore(_offlineRestoSaveSetList, RestoreDrive);
            // After the client ends the restore, the save set statuses are refreshed and the flags
            // and id list are cleared, so the next restore starts from scratch.
            _modelSelector.SaveSetList.UpdateSaveSetsStatus(true);
            CanRunOfflineRestore = false;
            IsOfflineRestore = false;
            _offlineRestoSaveSetList = null;
        }

        void RunOfflineRestore()
        {
            if (!CanRunOfflineRestore)
                return;

            var service = GetService<IDialogService>();

            // When the restore directory is missing on RestoreDrive, an error is shown and no
            // state changes.
            if (!Directory.Exists(BackupOfflineHelper.GetRestoreOfflineDirectory(RestoreDrive)))
            {
                service.ShowMessage(Strings.offline_restoration_error_Path, Strings.backup_restore, MessageBoxButton.OK, MessageType.Error);
                return;
            }

            try
            {
                _offlineRestoSaveSetList = _modelSelector.RemotingClientInstance.GetRestoreOfflineSaveSets(RestoreDrive).ToList();
                // An empty list turns CanRunOfflineRestore off, but the method still goes on to
                // the restore view with that empty list.
                CanRunOfflineRestore = _offlineRestoSaveSetList.Any();
                _modelSelector.SaveSetList.SuspendSaveSets(_offlineRestoSaveSetList);
            }
            catch (Exception ex)
            {
                // A WebException gets the demand-id message; any other exception gets the
                // backup-list message.
                if (ex is System.Net.WebException)
                    service.ShowError(ex, Strings.offline_restoration_error_demand_id);
                else
                    service.ShowError(ex, Strings.offline_restoration_error_backup_list);
            }

            // When the fetch throws before assigning, the list keeps its earlier value; on a first
            // run that is null, so a second error is shown and the restore view is not opened.
            if (_offlineRestoSaveSetList == null)
            {
                service.ShowMessage(Strings.offline_restoration_error_demand_id, Strings.backup_restore, MessageBoxButton.OK, MessageType.Error);
                return;
            }

            IsOfflineRestore = true;
            _modelSelector.GotoView(new RestoreViewModel(_modelSelector, _modelSelector.SaveSetList , _offlineRestoSaveSetList, RestoreDrive), MenuItems.History);
        }

        void OnFileChanged(object sender, FileChangedEventArgs e)
        { 
            // Only changes on the drive with this volume label count. Deleted disables offline
            // restore and clears RestoreDrive; any other change type enables it and uses e.Path as
            // the drive.
            if( e.VolumeLabel == "6036A6EF-B49B-403c-8124-D8FC070E")
            {
                CanRunOfflineRestore = (e.ChangeType != System.IO.WatcherChangeTypes.Deleted);
                RestoreDrive = CanRunOfflineRestore ? e.Path : string.Empty;                 
            }
        }

        /// <summary>
        /// ApplicationEvents is replaced before its default view is taken, so the view and its
        /// filter always belong to the new collection; the filter has to be set again on every
        /// Refresh for that reason.
        /// </summary>
        public sealed override void Refresh()
        {
            MaxStorageSpace = _modelSelector.RemotingClientInstance.UserInfo.StorageSpace.MaximumStorageSpace;
            RefreshStats();
            ApplicationEvents = GetEvents();
            _applicationEventsView = CollectionViewSource.GetDefaultView(ApplicationEvents);
            _applicationEventsView.Filter = new Predicate<object>(EventsFilter);
            RefreshEventFilters();
            _modelSelector.CheckLicence();
            OnPropertyChanged("SaveSets");
        }

        void AddSaveSet()
        {
            _modelSelector.GotoView(_modelSelector.CreateSaveSetWizardViewModel(SaveSetType.File, null), MenuItems.SaveSet);
        }

        /// <summary>
        /// Null when there are no save sets.
        /// </summary>
        public SaveSetViewModelBase FirstSaveSet
        {
            get { return SaveSets.FirstOrDefault(); }
        }
        #endregion
    }
    #endregion
}
