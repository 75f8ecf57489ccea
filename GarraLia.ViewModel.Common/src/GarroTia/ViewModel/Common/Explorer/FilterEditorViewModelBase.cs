/*
 * Holds the filter settings being edited: scan options seeded from the saved preferences, and a
 * list of file-filter view models. In backup mode the list starts with the filters already
 * attached to the current selection; otherwise it starts empty. Some scan-option changes raise
 * FilterChangedEvent, as do list changes and each filter's validation callback. GetValidFilters
 * and AllFiltersValid are the read side, used to collect usable filters or to check them all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Practices.Unity;
using GarroTia.Common.ViewModel;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Communication;
using GarroTia.RemotingSharedLib.Unity;
using System.Windows.Input;
using GarroTia.RemotingSharedLib.Proxies;

namespace GarroTia.ViewModel.Common.Explorer
{
    public class FilterEditorViewModelBase : ViewModelBase
    {
        private readonly ISelectionBrowser _selectionBrowser;
        private readonly IViewModelSelector _modelSelector;
        private ObservableCollection<FilterViewModel> _filters;
        /// <summary>
        /// Starts visible.
        /// </summary>
        private bool _isVisible = true;

        #region Properties

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value, () => IsVisible); }
        }

        public ObservableCollection<FilterViewModel> Filters
        {
            get { return _filters; }
            private set { SetProperty(ref _filters, value, () => Filters); }
        }

        public FilterViewModel EditedFilter
        {
            get
            {
                // Null when no filter is in edit mode. Because the value is computed,
                // PropertyChanged for it is raised by hand after list changes.
                return Filters.FirstOrDefault(f => f.IsInEditMode);
            }
        }

        public bool DontSaveOpenFiles
        {
            // Each Dont* property is the inverse of its Include* scan option, so true means the
            // files are excluded. This one and DontSaveAccessDeniedFiles only notify the property
            // change and do not raise FilterChangedEvent.
            get { return !ScanOptions.IncludeOpenFiles; }
            set
            {
                SetProperty(ScanOptions, p => p.IncludeOpenFiles, !value, () => DontSaveOpenFiles);
            }
        }

        public bool DontSaveHiddenFiles
        {
            get { return !ScanOptions.IncludeHiddenFiles; }
            set
            {
                // SetProperty reports whether the value actually changed, so setting the same
                // value again raises no filter event.
                bool changed = SetProperty(ScanOptions, p => p.IncludeHiddenFiles, !value, () => DontSaveHiddenFiles);
                if (changed) RaiseFilterChangedEvent();
            }
        }

        public bool DontSaveSystemFiles
        {
            get { return !ScanOptions.IncludeSystemFiles; }
            set
            {
                bool changed = SetProperty(ScanOptions, p => p.IncludeSystemFiles, !value, () => DontSaveSystemFiles);
                if (changed) RaiseFilterChangedEvent();
            }
        }

        public bool DontSavePathTooLongFiles
        {
            get { return !ScanOptions.IncludePathTooLongFiles; }
            set
            {
                bool changed = SetProperty(ScanOptions, p => p.IncludePathTooLongFiles, !value, () => DontSavePathTooLongFiles);
                if (changed) RaiseFilterChangedEvent();
            }
        }

        public bool DontSaveAccessDeniedFiles
        {
            get { return !ScanOptions.IncludeAccessDeniedFiles; }
            set
            {
                SetProperty(ScanOptions, p => p.IncludeAccessDeniedFiles, !value, () => DontSaveAccessDeniedFiles);
            }
        }

        public bool IsBackupMode { get; private set; }

        public ScanOptions ScanOptions { get; private set; }

        #endregion Properties

        public FilterEditorViewModelBase(IUnityContainer container)
        {
            // Preference values are copied into a new ScanOptions, and later edits here change
            // only that object.
            var preferences = container.Resolve<ISaveSetPreferences>();

            ScanOptions = new ScanOptions
            {
                IncludeOpenFiles = preferences.SaveOpenFiles,
                IncludeHiddenFiles = preferences.SaveHiddenFiles,
                IncludeSystemFiles = preferences.SaveSystemFiles,
                IncludePathTooLongFiles = preferences.SavePathTooLongFiles,
                IncludeAccessDeniedFiles = preferences.SaveAccessDeniedFiles
            };

            _selectionBrowser = container.Resolve<ISelectionBrowser>();
            // The model selector is optional and may be null. Every use of it checks for null.
            _modelSelector = container.IsRegistered<IViewModelSelector>() ? container.Resolve<IViewModelSelector>() : null;

            // Read once here, so this needs a bool registered under "ExplorerIsBackupMode".
            IsBackupMode = container.Resolve<bool>("ExplorerIsBackupMode");

            Filters = CreateFilters();
            // The handler is attached after the initial filters are built, so loading them raises
            // no FilterChangedEvent.
            Filters.CollectionChanged += OnFiltersCollectionChanged;
        }

        [Publishes("FilterChangedEvent")]
        public event EventHandler FilterChangedEvent;

        #region commands

        #region Add Filter

        private GarroTiaCommandDelegate _addFilterCommand;

        public ICommand AddFilterCommand
        {
            get
            {
                if (_addFilterCommand == null)
                {
                    _addFilterCommand = new GarroTiaCommandDelegate(HistoryCommand.AddFilter.ToString());
                    _addFilterCommand.ExecuteTargets += AddFileFilter;
                }
                return _addFilterCommand;
            }
        }

        #endregion Add Filter
        #endregion commands

        public void AddFilter(FileFilter filter)
        {
            // The remoting client is passed only when a model selector exists, otherwise null.
            // Each filter also receives the list it belongs to and the validation callback.
            var vm = new FilterViewModel(filter, _modelSelector == null ? null : _modelSelector.RemotingClientInstance, Filters, FileFilterValidated);
            Filters.Add(vm);
            OnPropertyChanged("EditedFilter");
        }

        private ObservableCollection<FilterViewModel> CreateFilters()
        {
            var filters = new ObservableCollection<FilterViewModel>();

            // The filters are only from the current selection.
            if (IsBackupMode)
            {
                var selectionFilters = _selectionBrowser.GetFileFiltersForSelection();
                foreach (var filter in selectionFilters)
                {
                    // Adds to the local list, because the Filters property is not assigned yet
                    // during construction.
                    var vm = new FilterViewModel(filter, _modelSelector == null ? null : _modelSelector.RemotingClientInstance, filters, FileFilterValidated);
                    filters.Add(vm);
                }
            }

            return filters;
        }

        public List<FileFilter> GetValidFilters()
        {
            // A filter counts only if it is valid, error-free and not hidden. For example, three
            // valid filters with one hidden give a two-item list.
            return Filters.Where(f => f.IsFilterValid && !f.HasError && !f.IsHidden).Select(f => f.GetFilter()).ToList();
        }

        #region private methods

        private void AddFileFilter()
        {
            // A new blank filter is usually not yet valid, so the collection handler raises no
            // event for it. The event comes later through FileFilterValidated.
            Filters.Add(new FilterViewModel(_modelSelector == null ? null: _modelSelector.RemotingClientInstance, Filters, FileFilterValidated));
            OnPropertyChanged("EditedFilter");
        }

        /// <summary>
        /// Passed to every filter, so any filter's validation report raises FilterChangedEvent.
        /// </summary>
        public void FileFilterValidated(FilterViewModel filter)
        {
            RaiseFilterChangedEvent();
        }

        private void OnFiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first new or old item is inspected. An invalid addition returns before the
            // removal branch is checked, and a removal always raises the event and refreshes
            // EditedFilter.
            if (e.NewItems != null)
            {
                var fnew = (FilterViewModel)e.NewItems[0];
                if (!fnew.IsFilterValid || fnew.HasError)
                {
                    return;
                }
                RaiseFilterChangedEvent();
            }
            if (e.OldItems != null)
            {
                var fold = (FilterViewModel)e.OldItems[0];
                RaiseFilterChangedEvent();
                OnPropertyChanged("EditedFilter");
            }
        }

        protected virtual void RaiseFilterChangedEvent()
        {
            // Null when nothing has subscribed.
            if (FilterChangedEvent != null)
            {
                FilterChangedEvent(this, EventArgs.Empty);
            }
        }

        #endregion private methods

        public bool AllFiltersValid()
        {
            // Filters are validated in order, and checking stops at the first failure, so later
            // filters are not validated. An empty list returns true.
            foreach (var f in Filters)
            {
                f.ValidateFilter();
                if (!f.IsFilterValid || f.HasError)
                    return false;
            }

            return true;
        }
    }
}
