/*
 * Runs a folder-tree selection editor. It keeps the tree's check boxes in step with a list of
 * selected and excluded paths, applies file filters to the tree, and keeps running file counts and
 * sizes for the selection by way of remote counters. Each edit is bracketed: Init or
 * InitForCounting takes a snapshot of selections, filters and count items, and Cleanup either
 * keeps the edit or rolls back to that snapshot. Changes to the selection or filter collections
 * start or cancel counters tagged with this instance's id. Progress events update per-path
 * CountItem objects, and RefreshCount sums them into the shared FileStatisticsModel, subtracting
 * excluded paths. Subclasses decide how a progress event updates a CountItem and which filter tags
 * are summed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml.Linq;
using GarroTia.Utils;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Options;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.ViewModel.Common.Data.DiskView;
using GarroTia.Common;
using GarroTia.Common.Utils.Collections;
using GarroTia.Common.Service;
using GarroTia.Localization;

namespace GarroTia.ViewModel.Common
{
    public abstract class FoldersViewModelBase : ViewModelBase, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// Guards _handlesEvents so that subscribing and unsubscribing cannot run twice or
        /// interleave.
        /// </summary>
        private readonly object _eventsLock = new object();
        private bool _handlesEvents = false;

        /// <summary>
        /// Guards _countItems, _savedCountItems and _countSelections. Progress events, collection
        /// changes and RefreshCount all read or replace these.
        /// </summary>
        private readonly object _countLock = new object();
        /// <summary>
        /// A unique id passed with every counter this instance starts. The progress handler drops
        /// events whose SourceID differs, so counters started by other instances on the same
        /// remoting client are ignored.
        /// </summary>
        private readonly string _sourceId = Guid.NewGuid().ToString();

        private SelectionAnalyserViewModel _selectionAnlyserViewModel;

        private readonly IViewModelSelector _modelSelector = null;
        private readonly IRemotingClient _remotingClient = null;

        private readonly FileStatisticsModel _fileStatisticsModel = null;
        private readonly RangeObservableCollection<ISelectionItem> _selections = null;
        private readonly IItemBaseFactory _itemBaseFactory = null;

        private readonly ObservableCollection<FilterViewModel> _fileFilters = null;
        private readonly IRemotingSaveSet _remotingSaveSet = null;

        /// <summary>
        /// Set once AnalyseSelection has run. CheckSelectionIsAnalysed reads it to decide whether
        /// to ask before closing a backup selection. Init resets it.
        /// </summary>
        private bool _selectionAnalyse = false;

        /// <summary>
        /// Working map from selection path to its CountItem. BeginEditSelections replaces it with a
        /// copy, and CancelEditSelections swaps the snapshot back in.
        /// </summary>
        private Dictionary<string, CountItem> _countItems = null;
        /// <summary>
        /// Snapshot of the count map taken at the start of an edit. It holds the CountItem objects
        /// as they were, so a cancelled edit can restore them and removed paths keep their counters
        /// until the edit is confirmed.
        /// </summary>
        private Dictionary<string, CountItem> _savedCountItems = null;
        /// <summary>
        /// Copy of _selections, rebuilt on every collection change. RefreshCount loops over this
        /// copy rather than the live collection.
        /// </summary>
        private List<ISelectionItem> _countSelections = null;

        private IList<ISelectionItem> _savedSelections = null;
        private IList<FilterViewModel> _savedFileFilters = null;

        /// <summary>
        /// Last sort applied to a folder's children view. It carries over when the selected folder
        /// changes, and defaults to SortCaption ascending.
        /// </summary>
        private SortDescription _currentSort;

        #endregion

        #region Abstract Methods

        public abstract void Close(bool? dialogResult);

        #endregion

        #region Protected Methods

        /// <summary>
        /// Update total count for particular file filter
        /// </summary>
        protected abstract void UpdateCountItem(CountItem countItem, ProgressDirectoryScanArgs e);

        /// <summary>
        /// Tags for current file filters. Used in order to update total count.
        /// </summary>
        protected abstract IEnumerable<string> GetCurrentCounterTags();

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters here. Tree check states are set from the selections before the
        /// handlers are attached, so those changes fire no counting through this class. Excluded
        /// items are flagged as logically excluded, and a null filter collection becomes an empty
        /// one. _isBackup is true only for the IO factory type.
        /// </summary>
        protected FoldersViewModelBase(IViewModelSelector modelSelector,
                                    ObservableCollection<FolderItem> roots,
                                    ICollection<ItemBase> excludedItems,
                                    FileStatisticsModel fileStatisticsModel,
                                    IItemBaseFactory itemBaseFactory,
                                    RangeObservableCollection<ISelectionItem> selections,
                                    ObservableCollection<FilterViewModel> fileFilters,
                                    IRemotingSaveSet remotingSaveSet)
        {
            Roots = roots;
            CanSelectFiles = true;

            _modelSelector = modelSelector;
            _remotingClient = _modelSelector.RemotingClientInstance;

            _fileStatisticsModel = fileStatisticsModel;

            _itemBaseFactory = itemBaseFactory;

            _isBackup = (itemBaseFactory.FactoryType == FileSystemFactoryType.IO);

            _selections = selections;
            _countSelections = _selections.ToList();
            _remotingSaveSet = remotingSaveSet;

            InitItemsStateFromSelection(selections, itemBaseFactory);

            _countItems = new Dictionary<string, CountItem>(new GenericCompare<string>());

            _fileFilters = fileFilters ?? new ObservableCollection<FilterViewModel>();

            // Mark excluded items
            foreach (var exclude in excludedItems)
            {
                exclude.IsLogicallyExcluded = true;
            }

            SubscribeToEvents();
        }

        #endregion

        #region Public Properties

        private ObservableCollection<FolderItem> _roots;
        public ObservableCollection<FolderItem> Roots
        {
            get { return _roots; }
            set
            {
                _roots = value;
                OnPropertyChanged("Roots");
            }
        }

        public FileStatisticsModel FileStatistics
        {
            get { return _fileStatisticsModel; }
        }

        public IViewModelSelector ModelSelector
        {
            get { return _modelSelector; }
        }

        public static ConditionSource Condition { get; set; } = ConditionSource.GetInstance;

        public ObservableCollection<ISelectionItem> Selections
        {
            get { return _selections; }
        }

        public ObservableCollection<FilterViewModel> FileFilters
        {
            get { return _fileFilters; }
        }

        /// <summary>
        /// True when no filter is visible or being edited, that is, when every filter is hidden and
        /// not in edit mode. It is also true for an empty filter list.
        /// </summary>
        public bool EmptyFilters
        {
            get
            {
                return !_fileFilters.Any(f =>
                {
                    return !f.IsHidden || f.IsInEditMode;
                });
            }
        }

        private object _selectedItem = null;
        /// <summary>
        /// Moves the sort listener from the old folder's children view to the new one, so a sort
        /// the user picks in one folder is reused in the next. The new item's filter is refreshed
        /// before its view is attached.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                DetachFromChildrenView(GetChildrenView(_selectedItem));
                _selectedItem = value;
                var itembase = _selectedItem as ItemBase;
                if (itembase != null)
                {
                    itembase.RefreshFilter();
                }
                AttachToChildrenView(GetChildrenView(_selectedItem));
                OnPropertyChanged("SelectedItem");
            }
        }

        private readonly bool _isBackup = false;
        public bool IsBackup
        {
            get { return _isBackup; }
        }

        public bool CanAddNetworkLocation
        {
            get { return _isBackup; }
        }

        /// <summary>
        /// The analysis command is enabled only when at least one selection exists.
        /// </summary>
        public bool CanLaunchSelectionAnalysis()
        {
            return _selections.Count > 0;
        }

        public bool CanSelectFiles { get; set; }

        public bool CountByFilter { get; set; }

        #endregion

        #region ICommands

        private GarroTiaCommandDelegate _dummyCommand = null;
        public ICommand DummyCommand
        {
            get
            {
                if (_dummyCommand == null)
                {
                    _dummyCommand = new GarroTiaCommandDelegate();
                }
                return _dummyCommand;
            }
        }

        private GarroTiaCommandDelegate _addFileFilterCommand = null;
        public ICommand AddFileFilterCommand
        {
            get
            {
                if (_addFileFilterCommand == null)
                {
                    _addFileFilterCommand = new GarroTiaCommandDelegate();
                    _addFileFilterCommand.ExecuteTargets += new Action(AddFileFilter);
                }
                return _addFileFilterCommand;
            }
        }

        private GarroTiaCommandDelegate _analyseSelectionCommand = null;
        public ICommand AnalyseSelectionCommand
        {
            get
            {
                if (_analyseSelectionCommand == null)
                {
                    _analyseSelectionCommand = new GarroTiaCommandDelegate();
                    _analyseSelectionCommand.CanExecuteTargets += CanLaunchSelectionAnalysis;
                    _analyseSelectionCommand.ExecuteTargets += new Action(AnalyseSelection);
                    _analyseSelectionCommand.ShowWaitCursor = true;
                }
                return _analyseSelectionCommand;
            }
        }

        /// <summary>
        /// Runs the selection analyser over a copy of the selections, using only the valid,
        /// error-free, visible filters. If the dialog is confirmed, its exclusions, inclusions and
        /// filters are merged in. The finally block restarts a full recount on every exit path,
        /// including a cancelled dialog, an empty result, an analysis still running, or an
        /// exception. This balances the StopCounting call made at the start.
        /// </summary>
        public void AnalyseSelection()
        {
            try
            {
                // Set before anything else, so even a cancelled analysis counts as done when
                // CheckSelectionIsAnalysed runs.
                _selectionAnalyse = true;
                StopCounting();

                var filters = (from f in _fileFilters
                               where (f.IsFilterValid && !f.HasError && !f.IsHidden)
                               select f.GetFilter()).ToArray();

                _selectionAnlyserViewModel = new SelectionAnalyserViewModel(_modelSelector, _remotingSaveSet, _selections, filters);

                _selectionAnlyserViewModel.StartSelectionAnalysis(new List<ISelectionItem>(_selections), filters);

                bool? dialogResult = GetService<IDialogService>().Show(_selectionAnlyserViewModel);
                if (!(dialogResult ?? false))
                {
                    _selectionAnlyserViewModel = null;
                    return;
                }

                if (_selectionAnlyserViewModel.Exclusions.IsNullOrEmpty()
                     && _selectionAnlyserViewModel.Inclusions.IsNullOrEmpty()
                     && _selectionAnlyserViewModel.AnalyserFilters.IsNullOrEmpty())
                {
                    return;
                }

                if (_selectionAnlyserViewModel.IsAnalyzing)
                {
                    return;
                }

                var excludedItems = _selectionAnlyserViewModel.Exclusions;
                var includedItems = _selectionAnlyserViewModel.Inclusions;
                var analyserFilters = _selectionAnlyserViewModel.AnalyserFilters;

                // Update file filters in current SaveSetProperty page
                RefreshFileFiltersFromAnalyser(analyserFilters);

                //Add new excluded items to collection
                var newExcluded = new ObservableCollection<ISelectionItem>();
                // An exclusion not already in the list is queued and then added in one AddRange.
                // An exclusion that is already present is found by path and marked Excluded
                // instead, so it is not added twice.
                foreach (var item in excludedItems)
                {
                    if (!_selections.Contains(item))
                    {
                        newExcluded.Add(item);
                        continue;
                    }
                    var path = item.ItemPath;
                    var existed = _selections.FirstOrDefault(s => s.ItemPath == path);
                    if (existed != null)
                    {
                        existed.Excluded = true;
                    }
                }
                if (newExcluded.Count > 0)
                {
                    _selections.AddRange(newExcluded);
                }
                //Remove "include rule" if it's already excluded one.
                var itemExcluded = from selectionItem in includedItems
                                   from item in _selections
                                   where selectionItem.ItemPath == item.ItemPath && item.Excluded
                                   select item;
                foreach (var item in itemExcluded)
                {
                    item.Excluded = false;
                }

                // Re-applies the check states to the tree, because the loops above changed
                // Excluded flags directly on the selection items.
                InitItemsStateFromSelection(_selections, _itemBaseFactory);
            }
            finally
            {
                StartFullCount(true);
            }
        }

        /// <summary>
        /// Turns analyser filters into editable file filters. The four criteria listed are skipped;
        /// the three flag criteria are handled as save-set preferences in
        /// RefreshSaveSetOptionsFromAnalyser. Each filter that is added raises
        /// _fileFilters_CollectionChanged, which may start a recount.
        /// </summary>
        private void RefreshFileFiltersFromAnalyser(IEnumerable<FileFilter> analyserFilters)
        {
            foreach (var filter in analyserFilters)
            {
                var criteria = filter.Criteria;
                switch (criteria)
                {
                    case "IsPathTooLong":
                    case "IsAccessDenied":
                    case "IsSystem":
                    case "FilesCount":
                        break;
                    default:
                        _fileFilters.Add(new FilterViewModel(filter, _remotingClient, _fileFilters, FileFilterValidated));
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the path-too-long, access-denied and system-file criteria onto save-set preferences
        /// by switching off saving of those files. Other criteria, including FilesCount, leave the
        /// preferences unchanged. The preferences are written back and saved once, after the loop.
        /// </summary>
        private void RefreshSaveSetOptionsFromAnalyser(IEnumerable<FileFilter> analyserFilters)
        {
            ISaveSetPreferences ssPerf = _remotingSaveSet.SaveSetPreferences;
            foreach (FileFilter filter in analyserFilters)
            {
                switch (filter.Criteria)
                {
                    case "IsPathTooLong":
                        ssPerf.SavePathTooLongFiles = false;
                        break;
                    case "IsAccessDenied":
                        ssPerf.SaveAccessDeniedFiles = false;
                        break;
                    case "IsSystem":
                        ssPerf.SaveSystemFiles = false;
                        break;
                }
            }
            _remotingSaveSet.SaveSetPreferences = ssPerf;
            _remotingSaveSet.SavePreferences();
        }

        private GarroTiaCommandDelegate _addNetworkLocationCommand = null;
        public ICommand AddNetworkLocationCommand
        {
            get
            {
                if (_addNetworkLocationCommand == null)
                {
                    _addNetworkLocationCommand = new GarroTiaCommandDelegate();
                    _addNetworkLocationCommand.ExecuteTargets += new Action(AddNetworkLocation);
                }
                return _addNetworkLocationCommand;
            }
        }

        #endregion

        /// <summary>
        /// With forceRecount, every selection gets a fresh CountItem and a new counter. Without it,
        /// only paths that have no entry yet are counted. Because the Where is lazy and sees
        /// entries added inside the loop, a path repeated in _selections is queued only once when
        /// not forcing. RefreshCount runs outside the lock so the totals show the reset items
        /// straight away.
        /// </summary>
        public void StartFullCount(bool forceRecount)
        {
            IEnumerable<ISelectionItem> selections;
            List<string> pathsToCount;
            lock (_countLock)
            {
                selections = _selections;
                if (!forceRecount)
                {
                    selections = selections.Where(item => !_countItems.ContainsKey(item.ItemPath));
                }
                pathsToCount = new List<string>();
                foreach (ISelectionItem item in selections)
                {
                    pathsToCount.Add(item.ItemPath);
                    _countItems[item.ItemPath] = new CountItem(item.ItemPath);
                }
                StartCounting(pathsToCount);
            }
            RefreshCount();
        }

        /// <summary>
        /// Opens an edit session. The analysed flag is cleared, a snapshot is taken, any missing
        /// paths are counted, and tree filters are applied without a recount, since the counting
        /// has just started.
        /// </summary>
        public void Init()
        {
            _selectionAnalyse = false;
            BeginEditSelections();
            StartFullCount(false);
            ApplyFileFilters(false);
        }

        /// <summary>
        /// Ends an edit session. On OK, counters are cancelled for paths that were in the snapshot
        /// but were removed during the edit; their counters had been kept alive in case the edit
        /// was cancelled. Otherwise the selections, filters and counts roll back to the snapshot.
        /// </summary>
        public void Cleanup(bool? dialogResult)
        {
            if (dialogResult ?? false)
            {
                /* DialogResult == OK -> keep new count items from save and cancel all counters for previous conditions */
                foreach (string path in _savedCountItems.Keys.Except(_countItems.Keys))
                {
                    StopCounting(path);
                }
            }
            else
            {
                /* DialogResult == NOT OK -> return count items and selections from saved snapshot */
                CancelEditSelections();
            }
        }

        /// <summary>
        /// Runs only for a positive result. The first invalid or erroring filter cancels the close
        /// and returns at once. After that come the unreachable-path prompt and the analysis
        /// prompt, and finally the analyser's flag filters are written to the save-set preferences.
        /// </summary>
        public void ConfirmClose(CancelEventArgs e, bool? result)
        {
            if (result ?? false)
            {
                foreach (var item in _fileFilters)
                {
                    item.ValidateFilter();
                    if (item.IsFilterValid && !item.HasError)
                    {
                        continue;
                    }
                    e.Cancel = true;
                    return;
                }

                CheckUnreachablePaths();

                if (!CheckSelectionIsAnalysed())
                {
                    e.Cancel = true;
                    // No return follows, so after this analysis runs, the preferences step below
                    // still runs with the analyser that was just shown.
                    this.AnalyseSelection();
                }

                if (_selectionAnlyserViewModel != null && !_selectionAnlyserViewModel.AnalyserFilters.IsNullOrEmpty())
                {
                    this.RefreshSaveSetOptionsFromAnalyser(_selectionAnlyserViewModel.AnalyserFilters);
                }
            }
            // Reached on every path except an invalid filter, so each close attempt starts without
            // the analyser from the last one.
            _selectionAnlyserViewModel = null;
        }

        /// <summary>
        /// Starts an edit session, so a cancel can restore the state, then flips the check of each
        /// selection's cached tree item. OrderBy on !Excluded puts excluded selections first,
        /// because false sorts before true. ToArray takes the order up front, so the loop does not
        /// walk _selections itself while checks change.
        /// </summary>
        public void ClearSelection()
        {
            InitForCounting();

            var selections = _selections.OrderBy(s => !s.Excluded).ToArray();

            foreach (var selection in selections)
            {
                var item = _itemBaseFactory.GetItemFromCache(selection.ItemPath);
                if (item != null)
                {
                    item.IsChecked = !item.IsChecked;
                }
            }
        }

        public void InitForCounting()
        {
            BeginEditSelections();
            StartFullCount(false);
        }

        #region Private Methods

        /// <summary>
        /// Asks for confirmation only when the factory is the backup (IO) type and no analysis has
        /// run. It returns false only when the user answers No.
        /// </summary>
        private bool CheckSelectionIsAnalysed()
        {
            if (_isBackup && !_selectionAnalyse)
            {
                IDialogService dialogService = GetService<IDialogService>();
                if (dialogService.ShowMessage(Strings.analyse_warning, Strings.backup_select_files, System.Windows.MessageBoxButton.YesNo, MessageType.Question) == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the IO factory type is probed. Credential prompts are suppressed while each
        /// selection is loaded, so probing does not open login dialogs. The user picks which
        /// unreachable selections to drop. Each one is unchecked in the tree, removed from
        /// _selections (which stops its count through the collection handler), and has filters
        /// bound to its path removed. The result is then logged as a user action.
        /// </summary>
        private void CheckUnreachablePaths()
        {
            if (_itemBaseFactory.FactoryType == FileSystemFactoryType.IO)
            {
                ISelectionItem[] unreachableSelections;
                using (_remotingClient.SuppressPromptCredentials())
                {
                    unreachableSelections = _selections.Where(IsUnreachable).ToArray();
                }
                if (unreachableSelections.Any())
                {
                    var vmodel = new UnreachableSelectionViewModel(unreachableSelections);
                    if (GetService<IDialogService>().Show(vmodel) ?? false)
                    {
                        ISelectionItem[] selectionsToRemove = vmodel.GetSelectionsToRemove().ToArray();
                        foreach (var selectionItem in selectionsToRemove)
                        {
                            var itemBase = _itemBaseFactory.GetItemFromCache(selectionItem.ItemPath);
                            if (itemBase != null)
                            {
                                itemBase.IsChecked = false;
                            }
                            _selections.Remove(selectionItem);
                            if (_fileFilters != null)
                            {
                                _fileFilters.RemoveAll(f =>
                                    !string.IsNullOrEmpty(f.ItemPath)
                                    && f.ItemPath == selectionItem.ItemPath);
                            }
                        }

                        var userAction = new
                        {
                            SaveSetName = _remotingSaveSet?.SaveSetName,
                            Operation = OperationType.Backup,
                            Selections = _selections.Select(s => new { s.Excluded, s.ItemPath }).ToArray(),
                            Filters = _fileFilters.Select(f => new { Filter = f.GetFilter().ToString() }).ToArray(),
                            Removed = selectionsToRemove.Select(s => new { s.Excluded, s.ItemPath, Reason = "Unreachable" }).ToArray()
                        };
                        UserActionSerializer.AddUserAction(_remotingClient,
                                                    UserActionType.SavesetSelection,
                                                    userAction);
                    }
                }
            }
        }

        /// <summary>
        /// A path is unreachable when it cannot be loaded, does not exist, is marked access denied,
        /// or raises UnauthorizedAccessException. Any other exception reaches the caller.
        /// </summary>
        private bool IsUnreachable(ISelectionItem selectionItem)
        {
            try
            {
                IIOFileSystem fileObject = LoadFileObject(selectionItem.ItemPath, selectionItem.Type);
                if (fileObject == null)
                {
                    // e.g. "Z:\" is removed/unmounted.
                    return true;
                }
                bool isAccessDenied = fileObject.IsAccessDenied;
                bool exists = fileObject.Exists();
                return (!exists || isAccessDenied);
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// Progress events for this instance update the matching CountItem under the lock. The item
        /// is looked up in the working map first and then in the snapshot, so a counter started
        /// before the edit began can still report. Totals are refreshed only when the item's
        /// nearest counted parent is complete, or when it has none, and that refresh is queued to
        /// the UI dispatcher after the lock is released.
        /// </summary>
        void _remotingClient_onUISelectionFilesSizeScanProgress(object sender, ProgressDirectoryScanArgs e)
        {
            bool refreshCount = false;
            if (e.SourceID != _sourceId)
            {
                return;
            }
            lock (_countLock)
            {
                CountItem countItem;
                if (!_countItems.TryGetValue(e.Name, out countItem))
                {
                    _savedCountItems.TryGetValue(e.Name, out countItem);
                }
                if (countItem != null)
                {
                    UpdateCountItem(countItem, e);
                    refreshCount = ParentFinishedCounting(countItem);
                }
            }
            if (refreshCount)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(RefreshCount));
            }
        }

        /// <summary>
        /// Keeps the count map in step with the selection list. Replace is handled as a remove
        /// followed by an add. A Reset action, as raised by Clear, changes only _countSelections.
        /// </summary>
        private void _selections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (_countLock)
            {
                _countSelections = _selections.ToList();
                bool refreshCount = false;
                if (e.Action == NotifyCollectionChangedAction.Remove
                    || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    foreach (object item in e.OldItems)
                    {
                        ISelectionItem selectionItem = (ISelectionItem)item;
                        _countItems.Remove(selectionItem.ItemPath);
                        // A removed path keeps its counter when the snapshot still owns it, so a
                        // cancelled edit can restore that count without counting again.
                        if (!_savedCountItems.ContainsKey(selectionItem.ItemPath))
                        {
                            StopCounting(selectionItem.ItemPath);
                        }
                        refreshCount = true;
                    }
                }
                if (e.Action == NotifyCollectionChangedAction.Add
                    || e.Action == NotifyCollectionChangedAction.Replace)
                {
                    List<string> newPathsToCount = new List<string>();
                    foreach (object item in e.NewItems)
                    {
                        ISelectionItem selectionItem = (ISelectionItem)item;
                        CountItem countItem;
                        // A path re-added during an edit reuses its CountItem from the snapshot
                        // and is not counted again. Only paths unknown to the snapshot start new
                        // counters.
                        if (!_savedCountItems.TryGetValue(selectionItem.ItemPath, out countItem))
                        {
                            countItem = new CountItem(selectionItem.ItemPath);
                            newPathsToCount.Add(selectionItem.ItemPath);
                        }
                        _countItems[selectionItem.ItemPath] = countItem;
                        refreshCount = true;
                    }
                    StartCounting(newPathsToCount);
                }
                if (refreshCount)
                {
                    RefreshCount();
                }
            }
        }

        private void StartCounting(string path)
        {
            StartCounting(new string[] { path });
        }

        /// <summary>
        /// Uses every valid, error-free filter, hidden ones included. This differs from the tree
        /// filters and the analyser, which use only visible ones.
        /// </summary>
        private void StartCounting(IEnumerable<string> pathsToCount)
        {
            FileFilter[] filters = (from f in _fileFilters
                                    where (f.IsFilterValid && !f.HasError)
                                    select f.GetFilter()).ToArray();
            StartCounting(pathsToCount.ToList(), filters);
        }

        /// <summary>
        /// The DB type sends all paths to one restore counter. The IO type starts one backup
        /// counter per path, using filters picked per path. A selection with no filters of its own
        /// uses the global filters, those with an empty ItemPath. A selection with its own filters
        /// uses those alone. A path that matches no selection gets the full list. An empty list
        /// returns before the completion flag is cleared.
        /// </summary>
        protected virtual void StartCounting(List<string> pathsToCount, IEnumerable<FileFilter> fileFilters)
        {
            if (pathsToCount.Count == 0)
            {
                return;
            }
            switch (_itemBaseFactory.FactoryType)
            {
                case FileSystemFactoryType.DB:
                    _fileStatisticsModel.IsCountComplete = false;
                    _itemBaseFactory.StartCountRestoreSelectionFiles(_modelSelector.RemotingClientRealInstance,
                                                                     _remotingSaveSet, pathsToCount, _sourceId, fileFilters, this.CountByFilter);
                    break;
                case FileSystemFactoryType.IO:
                    IEnumerable<FileFilter> filtersAsIEnumerable;
                    _fileStatisticsModel.IsCountComplete = false;
                    foreach (string path in pathsToCount)
                    {
                        filtersAsIEnumerable = new List<FileFilter>(fileFilters);
                        ISelectionItem selectionItem = _selections.Where(s => s.ItemPath.Equals(path, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
                        if (selectionItem != null)
                        {
                            if (selectionItem.Filters == null || selectionItem.Filters.Count == 0)
                            {
                                filtersAsIEnumerable = fileFilters.Where(f => string.IsNullOrEmpty(f.ItemPath)).ToList();
                            }
                            else
                            {
                                filtersAsIEnumerable = selectionItem.Filters;
                            }
                        }
                        _remotingSaveSet.StartCountBackupSelectionFiles(_modelSelector.RemotingClientRealInstance,
                                                                        path, _sourceId, filtersAsIEnumerable, this.CountByFilter);
                    }
                    break;
            }
        }

        /// <summary>
        /// Sums all counted selections into the statistics model. Excluded paths subtract their
        /// values. For example, C:\Data with 100 files and 5000 bytes, plus an excluded C:\Data\Tmp
        /// with 30 files and 1200 bytes, gives 70 files and 3800 bytes. In CountByFilter mode, only
        /// the tags from GetCurrentCounterTags are summed. The per-tag maps add the raw values
        /// without the sign.
        /// </summary>
        private void RefreshCount()
        {
            lock (_countLock)
            {
                bool isCountComplete = true;
                int totalCount = 0;
                long totalSize = 0;

                Dictionary<string, int> byFilterCount = new Dictionary<string, int>();
                Dictionary<string, long> byFilterSize = new Dictionary<string, long>();
                IEnumerable<string> filterTags = GetCurrentCounterTags();

                foreach (ISelectionItem item in _countSelections)
                {
                    CountItem countItem;
                    if (!_countItems.TryGetValue(item.ItemPath, out countItem))
                    {
                        continue;
                    }
                    if (item.Excluded && !ParentFinishedCounting(countItem))
                    {
                        // Wait for parent directory even if its count is already complete.
                        // The file might not exist and is simply marked as included.
                        continue;
                    }
                    int multiplier = item.Excluded ? -1 : 1;
                    if (this.CountByFilter)
                    {
                        foreach (string tag in filterTags)
                        {
                            totalCount += multiplier * countItem.FilterCount[tag];
                            totalSize += multiplier * countItem.FilterSize[tag];
                            byFilterCount[tag] = byFilterCount.GetValueOrDefault(tag) + countItem.FilterCount[tag];
                            byFilterSize[tag] = byFilterSize.GetValueOrDefault(tag) + countItem.FilterSize[tag];
                        }
                    }
                    else
                    {
                        totalCount += multiplier * countItem.Count;
                        totalSize += multiplier * countItem.Size;
                    }
                    // The total is complete only when every summed item is complete. Items that
                    // are skipped do not affect the flag.
                    isCountComplete &= countItem.IsCountComplete;
                }
                _fileStatisticsModel.TotalCount = totalCount;
                _fileStatisticsModel.TotalSize = totalSize;
                _fileStatisticsModel.UpdateFilterStats(byFilterCount, byFilterSize);
                _fileStatisticsModel.IsCountComplete = isCountComplete;
            }
        }

        /// <summary>
        /// Finds the nearest enclosing counted path: the longest other key that this path starts
        /// with, ignoring case. For C:\Data\Tmp with keys C:\ and C:\Data, the parent is C:\Data. A
        /// path with no such key counts as having a finished parent.
        /// </summary>
        private bool ParentFinishedCounting(CountItem countItem)
        {
            string parentPath = _countItems.Keys.Where(s => s != countItem.Path
                                                        && countItem.Path.StartsWith(s, StringComparison.CurrentCultureIgnoreCase)
                                               ).OrderByDescending(s => s.Length)
                                               .FirstOrDefault();
            if (parentPath == null)
            {
                return true;
            }
            CountItem parent = _countItems[parentPath];
            return parent.IsCountComplete;
        }

        /// <summary>
        /// Cancels one remote counter and marks the statistics complete. The next RefreshCount
        /// recomputes the real flag from the items.
        /// </summary>
        private void StopCounting(string path)
        {
            _remotingSaveSet.CancelSelectionCounter(path);
            _fileStatisticsModel.IsCountComplete = true;
        }

        private void StopCounting()
        {
            _remotingSaveSet.CancelSelectionCounters();
            _fileStatisticsModel.IsCountComplete = true;
        }

        /// <summary>
        /// When access to a path changes, each selection under it gets a CountItem if it lacks one
        /// and is counted again. The StartsWith match here is case-sensitive, and it runs outside
        /// _countLock.
        /// </summary>
        private void _itemBaseFactory_PathAccessibilityChanged(object sender, PathEventArgs e)
        {
            var selections = _selections.Where(s => s.ItemPath.StartsWith(e.Path)).ToList();
            foreach (var selection in selections)
            {
                CountItem countItem;
                if (!_countItems.TryGetValue(selection.ItemPath, out countItem))
                {
                    countItem = new CountItem(selection.ItemPath);
                    _countItems[selection.ItemPath] = countItem;
                }
                StartCounting(selection.ItemPath);
            }
        }

        /// <summary>
        /// Only the first new or old item is checked. A change involving an invalid or erroring
        /// filter triggers nothing. FileFilterValidated, which is handed to each FilterViewModel,
        /// is the other route that applies filters. Adding a valid filter always reapplies and
        /// recounts. Removing one reapplies when counts are not split by filter. When they are, it
        /// only resums, because per-tag counts already exist and the tags come from
        /// GetCurrentCounterTags. Clear raises Reset with no items, so it reapplies unless
        /// CountByFilter is set.
        /// </summary>
        private void _fileFilters_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool recount = false;
            OnPropertyChanged("EmptyFilters");
            if (e.NewItems != null)
            {
                FilterViewModel newVM = (FilterViewModel)e.NewItems[0];
                if (!newVM.IsFilterValid || newVM.HasError)
                {
                    return;
                }
                else
                {
                    recount = true;
                }
            }

            if (e.OldItems != null)
            {
                FilterViewModel oldVM = (FilterViewModel)e.OldItems[0];
                if (!oldVM.IsFilterValid || oldVM.HasError)
                {
                    return;
                }
            }

            if (recount || !CountByFilter)
            {
                ApplyFileFilters(true);
            }
            else
            {
                RefreshCount();
            }
        }

        /// <summary>
        /// Visible filters become the factory's FileFilter predicate, and hidden ones become its
        /// ItemFileFilter. Either one is null when no filter applies. The tree roots and the
        /// selected item are then refreshed. With recount, all counters are cancelled, the
        /// statistics are reset under the lock, and every path in the count map is counted again
        /// with the current filters.
        /// </summary>
        private void ApplyFileFilters(bool recount)
        {
            FileFilter[] filters = (from f in _fileFilters
                                    where (f.IsFilterValid && !f.HasError && !f.IsHidden)
                                    select f.GetFilter()).ToArray();

            _itemBaseFactory.FileFilter = filters.IsNullOrEmpty() ? (Func<FileStat, bool>)null : FileFilterHelper.MakePredicate(filters, _remotingClient.GetFileGroups());

            FileFilter[] itemfilters = (from f in _fileFilters
                                        where (f.IsFilterValid && !f.HasError && f.IsHidden)
                                        select f.GetFilter()).ToArray();

            _itemBaseFactory.ItemFileFilter = itemfilters.IsNullOrEmpty() ? (Func<FileStat, bool>)null : FileFilterHelper.MakePredicate(itemfilters, _remotingClient.GetFileGroups());

            foreach (var folder in Roots)
            {
                folder.RefreshChildFilter();
            }

            {
                ItemBase itembase = SelectedItem as ItemBase;

                if (itembase != null)
                {
                    itembase.RefreshFilter();
                }
            }

            if (recount)
            {
                // Recount
                StopCounting();
                List<string> pathsToCount;
                lock (_countLock)
                {
                    pathsToCount = _countItems.Select(kvp => kvp.Value.Path).ToList();
                    _fileStatisticsModel.Reset();
                }
                if (pathsToCount.Count > 0)
                {
                    StartCounting(pathsToCount);
                }
            }
        }

        /// <summary>
        /// The new filter is added straight away. Whether it starts a recount depends on its
        /// validity in _fileFilters_CollectionChanged, or on the FileFilterValidated callback
        /// passed to it.
        /// </summary>
        private void AddFileFilter()
        {
            FilterViewModel vm = new FilterViewModel(_remotingClient, _fileFilters, FileFilterValidated);
            _fileFilters.Add(vm);
        }

        /// <summary>
        /// Reapplies filters with a full recount. For the IO factory type it also records a
        /// filter-add command in the client's history.
        /// </summary>
        public void FileFilterValidated(FilterViewModel filter)
        {
            ApplyFileFilters(true);

            if (_itemBaseFactory.FactoryType == FileSystemFactoryType.IO)
            {
                ModelSelector.RemotingClientInstance.AddUserCommand(new UserCommand()
                {
                    CommandName = HistoryCommand.FilterAdd.ToString(),
                });
            }
        }

        /// <summary>
        /// The DB type loads through the item factory, and the IO type loads through the remoting
        /// client's file system factory. Any other type throws.
        /// </summary>
        private IIOFileSystem LoadFileObject(string path, FileAttributeType type)
        {
            switch (_itemBaseFactory.FactoryType)
            {
                case FileSystemFactoryType.DB:
                    return _itemBaseFactory.LoadFileObject(path, type);
                case FileSystemFactoryType.IO:
                    return _remotingClient.FileSystemFactory.LoadFileObject(path, type);
                default:
                    throw new InvalidOperationException("Unknown FileSystemFactoryType");
            }
        }

        #endregion

        /// <summary>
        /// Safe to call more than once: the flag under _eventsLock makes a second call do nothing,
        /// so handlers are never attached twice.
        /// </summary>
        private void SubscribeToEvents()
        {
            lock (_eventsLock)
            {
                if (_handlesEvents) { return; }

                _remotingClient.onUISelectionFilesSizeScanProgress += _remotingClient_onUISelectionFilesSizeScanProgress;
                _selections.CollectionChanged += _selections_CollectionChanged;
                _fileFilters.CollectionChanged += _fileFilters_CollectionChanged;

                _itemBaseFactory.PathAccessibilityChanged += _itemBaseFactory_PathAccessibilityChanged;

                _handlesEvents = true;
            }
        }

        /// <summary>
        /// The counterpart of SubscribeToEvents. It does nothing when the handlers are not
        /// attached.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            lock (_eventsLock)
            {
                if (_handlesEvents == false) { return; }

                _remotingClient.onUISelectionFilesSizeScanProgress -= _remotingClient_onUISelectionFilesSizeScanProgress;
                _selections.CollectionChanged -= _selections_CollectionChanged;
                _fileFilters.CollectionChanged -= _fileFilters_CollectionChanged;

                _itemBaseFactory.PathAccessibilityChanged -= _itemBaseFactory_PathAccessibilityChanged;

                _handlesEvents = false;
            }
        }

        #region Tree GUI code

        public void RefreshSelectionState()
        {
            InitItemsStateFromSelection(_selections, _itemBaseFactory);
        }

        /// <summary>
        /// Works from a copy of the list. The first pass checks every included path and the second
        /// unchecks every excluded one, so an exclusion under an included folder overrides it.
        /// Credential prompts are suppressed while paths are loaded.
        /// </summary>
        protected void InitItemsStateFromSelection(IList<ISelectionItem> selections, IItemBaseFactory itemBaseFactory)
        {
            using (_remotingClient.SuppressPromptCredentials())
            {
                IList<ISelectionItem> enumSelections = new List<ISelectionItem>(selections);
                foreach (ISelectionItem selectionItem in enumSelections)
                {
                    if (selectionItem.Excluded == false)
                    {
                        IIOFileSystem file = LoadFileObject(selectionItem.ItemPath, selectionItem.Type);
                        ItemBase item = itemBaseFactory.GetItem(file, selections);
                        item.IsChecked = true;
                    }
                }
                foreach (ISelectionItem selectionItem in enumSelections)
                {
                    if (selectionItem.Excluded)
                    {
                        ItemBase item = itemBaseFactory.GetItem(LoadFileObject(selectionItem.ItemPath, selectionItem.Type), selections);
                        item.IsChecked = false;
                    }
                }
            }
        }

        /// <summary>
        /// The selections are cloned. The filter list is copied, but it holds the same
        /// FilterViewModel objects. The saved count map keeps the current dictionary, and the
        /// working map becomes a new dictionary holding the same CountItem objects, so updates to
        /// an item show up in both.
        /// </summary>
        protected void BeginEditSelections()
        {
            _savedSelections = _selections.Clone().ToList();
            _savedFileFilters = _fileFilters.ToList();

            lock (_countLock)
            {
                _savedCountItems = _countItems;
                _countItems = new Dictionary<string, CountItem>(_countItems, new GenericCompare<string>());
            }
        }

        /// <summary>
        /// Does nothing if no snapshot was ever taken. Tree items for selections added since the
        /// snapshot have their checks flipped. Snapshot selections that are now missing get their
        /// check state back from their Excluded flag. Then the filter list is rebuilt, counters for
        /// paths unknown to the snapshot are cancelled, and the snapshot count map becomes the
        /// working map again.
        /// </summary>
        private void CancelEditSelections()
        {
            if (_savedSelections == null) { return; }

            /* Make list of saved selections similar as it was at the Cancel-moment */
            var selections = _selections.ToList();
            foreach (ISelectionItem selectionItem in selections)
            {
                var path = selectionItem.ItemPath;
                if (!_savedSelections.Any(p => p.ItemPath == path))
                {
                    ItemBase item = _itemBaseFactory.GetItemFromCache(selectionItem.ItemPath);
                    if (item != null)
                    {
                        item.IsChecked = !item.IsChecked;
                    }
                }
            }
            foreach (ISelectionItem selectionItem in _savedSelections)
            {
                var path = selectionItem.ItemPath;
                if (!selections.Any(s => s.ItemPath == path))
                {
                    ItemBase item = _itemBaseFactory.GetItemFromCache(selectionItem.ItemPath);
                    if (item != null)
                    {
                        item.IsChecked = !selectionItem.Excluded;
                    }
                }
            }

            /* Make list of saved file filters similar as it was at the Cancel-moment */
            if (_fileFilters.Any())
            {
                _fileFilters.Clear();
            }
            if (_savedFileFilters.Any())
            {
                _fileFilters.AddRange(_savedFileFilters);
            }

            lock (_countLock)
            {
                foreach (string path in _countItems.Keys.Except(_savedCountItems.Keys))
                {
                    /* CountItem key which does not exists in saved snapshot -> cancel the counter */
                    StopCounting(path);
                }
                /* Use count items from saved snapshot */
                _countItems = _savedCountItems;
            }
            RefreshCount();
        }

        /// <summary>
        /// Repeats the folder dialog until the user cancels or picks a path that exists, showing an
        /// error after each empty or missing path. The directory is added under the NetworkPlaces
        /// root, which the factory creates if it is missing. Its ancestors are expanded, the
        /// topmost one is attached to the root, and selecting the new item is queued at Background
        /// priority so it runs after the tree has been updated.
        /// </summary>
        private void AddNetworkLocation()
        {
            IFolderDialogService dialogService = GetService<IFolderDialogService>();
            string computerPath = null;
            IDirectoryFS directory = null;
            while (true)
            {
                // The cast SpecialFolder value is passed to the dialog as it stands.
                bool? dialogResult = dialogService.Show(ref computerPath, string.Empty, Strings.select_network_location, (Environment.SpecialFolder)18, false, true);
                if (!(dialogResult ?? false))
                {
                    return;
                }
                bool isValidPath = true;
                directory = null;
                if (string.IsNullOrEmpty(computerPath))
                {
                    isValidPath = false;
                }
                else
                {
                    directory = _remotingClient.GetDirectoryFS(computerPath);
                    if (!directory.Exists())
                    {
                        isValidPath = false;
                    }
                }
                if (isValidPath)
                {
                    break;
                }
                GetService<IDialogService>().ShowMessage(Strings.invalid_network_location, Strings.invalid_network_location_title, MessageBoxButton.OK, MessageType.Error);
            }

            var selectedItem = Roots.FirstOrDefault(f => f.VirtualFolderId == "NetworkPlaces");
            if (selectedItem == null)
            {
                selectedItem = _itemBaseFactory.AddNetworkFolderItems(_selections, Roots);
            }

            var folderItem = (FolderItem)_itemBaseFactory.GetItem(directory, _selections);
            _itemBaseFactory.AddToCache(directory, folderItem);

            FolderItem temp = folderItem;
            while (temp.Parent != null)
            {
                temp = temp.Parent;
                temp.IsExpanded = true;
            }

            // add it to Model
            selectedItem.AddChild(temp);
            Application.Current.Dispatcher.BeginInvoke(() => { folderItem.IsTreeItemSelected = true; }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Stops tracking sort changes on the view that is being left. A null view, as for a
        /// non-folder item, is ignored.
        /// </summary>
        private void DetachFromChildrenView(ICollectionView view)
        {
            if (view == null) { return; }
            ((INotifyCollectionChanged)view.SortDescriptions).CollectionChanged -= childrenView_CollectionChanged;
        }

        /// <summary>
        /// The sort is applied before the handler is attached, so the Add done here is not recorded
        /// as a user choice.
        /// </summary>
        private void AttachToChildrenView(ICollectionView view)
        {
            if (view == null) { return; }
            if (string.IsNullOrEmpty(_currentSort.PropertyName))
            {
                _currentSort = new SortDescription("SortCaption", ListSortDirection.Ascending);
            }

            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(_currentSort);
            ((INotifyCollectionChanged)view.SortDescriptions).CollectionChanged += childrenView_CollectionChanged;
        }


        /// <summary>
        /// Only Add actions are recorded, so the last sort description added to the view becomes
        /// the one reused for the next folder.
        /// </summary>
        void childrenView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _currentSort = (SortDescription)e.NewItems[0];
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Only a FolderItem with a Children collection has a view; anything else returns null, and
        /// the attach and detach calls then do nothing.
        /// </summary>
        private static ICollectionView GetChildrenView(object item)
        {
            FolderItem f = item as FolderItem;
            if (f != null && f.Children != null)
            {
                return CollectionViewSource.GetDefaultView(f.Children);
            }
            return null;
        }

        /// <summary>
        /// Detaches the event handlers, so the remoting client and the collections stop calling
        /// into this instance.
        /// </summary>
        public void Dispose()
        {
            this.UnsubscribeFromEvents();
        }

        #region Debugging

        public bool DebugMode
        {
            get { return false; }
        }

        /// <summary>
        /// Formats the selection counts. For example, 5 selections with 2 excluded give "Total = 5,
        /// Excluded = 2". The value is re-read only when UpdateDebugSelectionInfoCommand raises the
        /// change.
        /// </summary>
        public string DebugSelectionInfo
        {
            get
            {
                return String.Format("Total = {0}, Excluded = {1}",
                    _selections.Count,
                    _selections.Count(s => s.Excluded));
            }
        }

        private GarroTiaCommandDelegate _updateDebugSelectionInfoCommand = null;
        public ICommand UpdateDebugSelectionInfoCommand
        {
            get
            {
                if (_updateDebugSelectionInfoCommand == null)
                {
                    _updateDebugSelectionInfoCommand = new GarroTiaCommandDelegate();
                    _updateDebugSelectionInfoCommand.ExecuteTargets += () => { OnPropertyChanged("DebugSelectionInfo"); };
                }
                return _updateDebugSelectionInfoCommand;
            }
        }

        #endregion

        /// <summary>
        /// Holds the running count for one selection path. Count and Size hold unfiltered totals.
        /// The tagged maps hold per-filter totals, which are exposed read-only through the Indexer
        /// wrappers. One completion flag is shared by all of them.
        /// </summary>
        public class CountItem
        {
            private readonly Dictionary<string, int> _filterCount;
            private readonly Dictionary<string, long> _filterSize;

            public CountItem(string path)
            {
                this.Path = path;
                this.FilterTags = new HashSet<string>();
                this._filterCount = new Dictionary<string, int>();
                this._filterSize = new Dictionary<string, long>();
                this.FilterCount = new Indexer<string, int>(this._filterCount);
                this.FilterSize = new Indexer<string, long>(this._filterSize);
            }

            public string Path { get; private set; }
            public int Count { get; private set; }
            public long Size { get; private set; }

            public HashSet<string> FilterTags { get; private set; }
            public Indexer<string, int> FilterCount { get; private set; }
            public Indexer<string, long> FilterSize { get; private set; }

            public bool IsCountComplete { get; private set; }

            /// <summary>
            /// A non-null tag stores the event's totals under that tag; a null tag stores them as
            /// the unfiltered totals. Values are replaced, not added. The item is marked complete
            /// once the event says the scan is no longer running.
            /// </summary>
            public void UpdateCount(ProgressDirectoryScanArgs e, string counterTag)
            {
                if (counterTag != null)
                {
                    this.FilterTags.Add(counterTag);
                    this._filterCount[counterTag] = e.FilesCount;
                    this._filterSize[counterTag] = e.FilesSize;
                }
                else
                {
                    this.Count = e.FilesCount;
                    this.Size = e.FilesSize;
                }
                this.IsCountComplete = !e.ContinueRunning;
            }

            public override string ToString()
            {
                return String.Format("[{0}] {1} files{2}", this.Path, this.Count, (this.IsCountComplete ? " (complete)" : String.Empty));
            }
        }
    }
}
