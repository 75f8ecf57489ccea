/*
 * Backs the dashboard. Refresh loads the storage limit, stats and application events, wraps the
 * events in their default collection view, and rebuilds the filter list whose selected entry
 * drives that view's predicate. A drive watcher, started in the constructor, reports changes on a
 * volume with one fixed label, and those reports arm offline restore and record the drive. Running
 * offline restore fetches save set ids from that drive, suspends them and opens the restore view.
 * Ending it hands the same list and drive back and clears the state.
 */
using GarraLia.Common;
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Collections;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.FeaturePermission;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ElreLin.ViewModel.Models
{
    public class DashboardViewModel : DashboardViewModelBase
    {
        /// <summary>
        /// The order matters. ApplicationEvents is reassigned first, so the view is taken from the
        /// new collection, and RefreshEventFilters, which reads ApplicationEvents, sees the current
        /// events.
        /// </summary>
        public sealed override void Refresh()
        {
            this.MaxStorageSpace = this._modelSelector.RemotingClientInstance.UserInfo.Storage.MaximumSpace;
            this.RefreshStats();
            this.ApplicationEvents = this.GetEvents();
            this._applicationEventsView = CollectionViewSource.GetDefaultView(this.ApplicationEvents);
            // The predicate reads _selectedEventItem, which can still hold an entry from the
            // previous filter list until the user picks a new one.
            this._applicationEventsView.Filter = new Predicate<object>(this.EventsFilter);
            this.RefreshEventFilters();
            this._modelSelector.CheckLicence();
            this.OnPropertyChanged("SaveSets");

        }

        #region "Fields"
        private ICollectionView _applicationEventsView;
        private GarroTiaCommandDelegate _offlineRestoreCommand;
        private GarroTiaCommandDelegate _endOfflineRestoreCommand;
        private bool _canRunOfflineRestore;
        private IList<EventFilter> _eventFilters;
        private GarroTiaCommandDelegate _addSaveSet;
        /// <summary>
        /// Ids of the save sets suspended by an offline restore. RunOfflineRestore sets it, and
        /// EndOfflineRestore passes it back and resets it to null.
        /// </summary>
        private List<long> _offlineRestoSaveSetList;
        private EventFilter _selectedEventItem;
        #endregion

        public bool CanRunOfflineRestore
        {
            get
            {
                return this._canRunOfflineRestore;
            }
            set
            {
                this.SetProperty(ref this._canRunOfflineRestore, value, "CanRunOfflineRestore");
            }
        }

        public EventFilter SelectedEventItem
        {
            get
            {
                return this._selectedEventItem;
            }
            set
            {
                this._selectedEventItem = value;
                if (this._applicationEventsView != null)
                {
                    // Setting the predicate again, even to the same method, makes the view test
                    // every event against the new selection.
                    this._applicationEventsView.Filter = new Predicate<object>(this.EventsFilter);
                }
                this.OnPropertyChanged("SelectedEventItem");
            }
        }

        public IList<EventFilter> EventFilters
        {
            get
            {
                return this._eventFilters;
            }
            set
            {
                this._eventFilters = value;
                this.OnPropertyChanged("EventFilters");
            }
        }

        #region Constructor
        public DashboardViewModel(IViewModelSelector modelSelector)
            : base(modelSelector)
        {
            // The handler is attached before the watchers start, so it is in place when they
            // report a change.
            this._modelSelector.RemotingClientInstance.onFileChanged += OnFileChanged;
            this._modelSelector.RemotingClientInstance.SetDriveWatchers();
        }
        #endregion

        #region Event

        /// <summary>
        /// Keeps every event when nothing is selected or the type is All. Otherwise Value is cast
        /// to the type RefreshEventFilters stored for that filter kind: a string for SaveSet and an
        /// ApplicationEventType for EventType.
        /// </summary>
        private bool EventsFilter(object obj)
        {
            ApplicationEventViewModel app = (ApplicationEventViewModel)obj;
            if (this._selectedEventItem != null)
            {
                switch (this._selectedEventItem.Type)
                {
                    case EventFilterType.All:
                        return true;
                    case EventFilterType.SaveSet:
                        var saveSetName = (string)_selectedEventItem.Value;
                        // An exact, case-sensitive match. With the filter "Docs", an event from
                        // save set "docs" is hidden.
                        return app.Event.SaveSetName == saveSetName;
                    case EventFilterType.EventType:
                        var eventType = (ApplicationEventType)_selectedEventItem.Value;
                        return app.Event.EventType == eventType;
                }
            }
            return true;
        }

        /// <summary>
        /// The filters EventsFilter reads: "all", then each save set name and each event type found
        /// in the current events, in order of first appearance.
        /// </summary>
        protected override void RefreshEventFilters()
        {
            // "All" is always the first entry, so the list is never empty, even with no events.
            var filters = new List<EventFilter> { new EventFilter { Caption = this.Strings.All_SaveSets, Type = EventFilterType.All } };
            // Events with a null or empty save set name add no save set filter.
            filters.AddRange(this.ApplicationEvents.Select(e => e.Event.SaveSetName).Where(name => !string.IsNullOrEmpty(name)).Distinct()
                .Select(name => new EventFilter { Caption = name, Value = name, Type = EventFilterType.SaveSet }));
            // Event types A, B, A across three events give two filters, A then B.
            filters.AddRange(this.ApplicationEvents.Select(e => e.Event.EventType).Distinct()
                .Select(type =>
                {
                    // A type that goes under several names is captioned under the first one declared.
                    var name = typeof(ApplicationEventType).GetFields().First(f => f.IsLiteral && type.Equals(f.GetValue(null))).Name;
                    // Falls back to the enum field name when the resources hold no
                    // "ApplicationEventType_" string for it.
                    return new EventFilter { Caption = this.Strings.ResourceManager.GetString("ApplicationEventType_" + name) ?? name, Value = type, Type = EventFilterType.EventType };
                }));
            this.EventFilters = filters;
        }
        #endregion Event

        #region Commands

        public ICommand AddSaveSetCommand
        {

            get
            {
                // Built on first read and then reused, so each binding gets the same command
                // instance.
                if (this._addSaveSet == null)
                {
                    this._addSaveSet = new GarroTiaCommandDelegate(HistoryCommand.GenerateReport.ToString());
                    // The command is enabled only while the user holds the AddBackupPlan
                    // permission.
                    this._addSaveSet.CanExecuteTargets += () => PermissionProvider.Has(PermissionFeature.AddBackupPlan);
                    this._addSaveSet.ExecuteTargets += this.AddSaveSet;
                }

                return this._addSaveSet;
            }
        }

        public ICommand OfflineRestoreCommand
        {
            get
            {
                if (this._offlineRestoreCommand == null)
                {
                    this._offlineRestoreCommand = new GarroTiaCommandDelegate(HistoryCommand.StartOfflineRestore.ToString());
                    // No CanExecute target is added, so RunOfflineRestore checks
                    // CanRunOfflineRestore itself.
                    this._offlineRestoreCommand.ExecuteTargets += this.RunOfflineRestore;
                }
                return this._offlineRestoreCommand;
            }
        }

        public ICommand EndOfflineRestoreCommand
        {
            get
            {
                if (this._endOfflineRestoreCommand == null)
                {
                    this._endOfflineRestoreCommand = new GarroTiaCommandDelegate(HistoryCommand.EndOfflineRestore.ToString());
                    this._endOfflineRestoreCommand.ExecuteTargets += this.EndOfflineRestore;
                }
                return this._endOfflineRestoreCommand;
            }
        }
        #endregion

        /// <summary>
        /// Null when there are no save sets.
        /// </summary>
        public SaveSetViewModelBase FirstSaveSet
        {
            get { return SaveSets.FirstOrDefault(); }
        }

        private void EndOfflineRestore()
        {
            // If the user answers anything but Yes, it returns with nothing changed.
            if (this.GetService<IDialogService>().ShowMessage(this.Strings.end_offline_restoration_Message,
                    this.Strings.restore, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            // Uses the list and drive stored by RunOfflineRestore, so it expects a restore to have
            // been started first.
            this._modelSelector.RemotingClientInstance.EndOfflineRestore(this._offlineRestoSaveSetList, this.RestoreDrive);
            this._modelSelector.SaveSetList.UpdateSaveSetsStatus(true);
            this.CanRunOfflineRestore = false;
            this.IsOfflineRestore = false;
            this._offlineRestoSaveSetList = null;

        }

        private void RunOfflineRestore()
        {
            // Set by OnFileChanged when the marked drive appears, and cleared when it is deleted
            // or when an earlier run found no save sets.
            if (!this.CanRunOfflineRestore)
                return;
            var dialogService = this.GetService<IDialogService>();
            // Shows an error and stops if the drive has no offline restore directory.
            if (!Directory.Exists(this._modelSelector.RemotingClientInstance.GetRestoreOfflineDirectory(this.RestoreDrive)))
            {
                dialogService.ShowMessage(this.Strings.offline_restoration_error_Path, this.Strings.backup_restore, MessageBoxButton.OK, MessageType.Error);
                return;
            }

            try
            {

                this._offlineRestoSaveSetList = this._modelSelector.RemotingClientInstance.GetRestoreOfflineSaveSets(this.RestoreDrive).ToList();
                // An empty result still leads to the restore view below, but it blocks another run
                // until the drive is reported again.
                this.CanRunOfflineRestore = this._offlineRestoSaveSetList.Any();
                _modelSelector.SaveSetList.SuspendSaveSets(_offlineRestoSaveSetList);
            }
            catch (Exception ex)
            {

                // A WebException gets the same message text that the null check below shows.
                if (ex is WebException)
                {
                    dialogService.ShowError(ex, this.Strings.offline_restoration_error_demand_id);
                }
                else
                {
                    dialogService.ShowError(ex, this.Strings.offline_restoration_error_backup_list);
                }

            }
            // Still null when fetching the list threw, so no view is opened.
            if (this._offlineRestoSaveSetList == null)
            {
                dialogService.ShowMessage(this.Strings.offline_restoration_error_demand_id, this.Strings.backup_restore, MessageBoxButton.OK, MessageType.Error);
                return;
            }
            this.IsOfflineRestore = true;
            this._modelSelector.GotoView(new RestoreViewModel(this._modelSelector, this._modelSelector.SaveSetList, this._offlineRestoSaveSetList, this.RestoreDrive), MenuItems.Restore);

        }

        private void OnFileChanged(object sender, FileChangedEventArgs e)
        {
            // Only changes on the drive whose volume label equals this fixed string are handled.
            if (e.VolumeLabel == "05974C55-1B80-4b9a-B1B3-E765C2F4E400")
            {
                this.CanRunOfflineRestore = e.ChangeType != WatcherChangeTypes.Deleted;
                // A deletion clears both the flag and the drive. Any other change type arms the
                // restore and records the reported path.
                this.RestoreDrive = this.CanRunOfflineRestore ? e.Path : string.Empty;
            }
        }

        private void AddSaveSet()
        {


            // Opens the wizard for a default-type save set with no initial data.
            this._modelSelector.GotoView(this._modelSelector.CreateSaveSetWizardViewModel(SaveSetType.DEFAULT, null), MenuItems.SaveSets);
        }

        /// <summary>
        /// One entry of the event filter list. Value is unused for All, holds the save set name for
        /// SaveSet, and holds the ApplicationEventType for EventType.
        /// </summary>
        public class EventFilter
        {
            public string Caption { get; set; }

            public object Value { get; set; }

            public EventFilterType Type { get; set; }
        }

        public enum EventFilterType
        {
            All = 0,
            SaveSet = 1,
            EventType = 2,
        }
    }
}
