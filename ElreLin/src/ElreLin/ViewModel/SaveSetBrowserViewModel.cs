/*
 * Drives a resizable dialog that browses one snapshot of a save set and restores chosen files.
 * Initialization builds an explorer over the remoting save set and snapshot, then loads the
 * excluded and not-saved item lists through that explorer. The Restore button runs a command
 * enabled only when files are selected and the save set allows restoring. Restoring shows a
 * parameters dialog, packs its answers with the snapshot and current selection into restore
 * options, hands them to the save set and closes. The explorer is disposed when rebuilt and when
 * the dialog closes.
 */
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Explorer;
using GarraLia.Common.Service;
using System;
using ElreLin.ViewModel.Models;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace ElreLin.ViewModel
{
    public class SaveSetBrowserViewModel : ViewModelBase, IDialogViewModel, IDialogWindowController
    {
        ExplorerViewModelBase _explorerViewModel;

        private readonly SaveSetViewModel _saveSet;
        private SnapshotElement _selectedSnapshot;

        readonly IViewModelSelector _modelSelector;

        GarroTiaCommandDelegate _restoreNowCommand;
        GarroTiaCommandDelegate _cancelCommand;
        bool _isFileSelected;
        /// <summary>
        /// Static, so every browser instance sees the same collection of six initial column widths.
        /// </summary>
        public static ObservableCollection<double> ColumnWidths { get; } = new ObservableCollection<double>
        {
            25, 200, 75, 150, 50, 150
        };

        public SaveSetBrowserViewModel(IViewModelSelector modelSelector, SaveSetViewModel saveSet, SnapshotElement selectedSnapshot)
        {
            _modelSelector = modelSelector;
            _saveSet = saveSet;
            _selectedSnapshot = selectedSnapshot;
            InitSaveSetBrowserViewModel();
            // Buttons are built after initialization; Restore is bound to RestoreNowCommand and
            // its enabled state, while Cancel closes through dialog result false rather than
            // through CancelCommand.
            this.Buttons = new[] { new DialogButton { Text = this.Strings.restore, IsDefault = true, Command = this.RestoreNowCommand }, new DialogButton { Text = this.Strings.messageBox_cancel, DialogResult = false, IsCancel = true } };
        }
        /// <summary>
        /// Also serves ReloadItems. The previous explorer is disposed before a new one replaces it,
        /// and both item lists must be built afterwards because their view models are created
        /// through the new explorer.
        /// </summary>
        private void InitSaveSetBrowserViewModel()
        {
            ExplorerView?.Dispose();
            ExplorerView = new ExplorerViewModelBase(_saveSet.RemotingSaveSet, _modelSelector, SelectedSnapshot, null);
            Exclusions = GetExclusionItems();
            ErrorItems = GetNotSavedItems();
            ClearSelection();
            ExplorerView.FileStatistics.IsVisible = false;
            ExplorerView.FilterEditor.IsVisible = false;
        }

        public ICommand RestoreNowCommand
        {
            get
            {
                // Created on first access and cached, so every binding shares one instance and the
                // CanExecute and Execute handlers are attached only once.
                if (_restoreNowCommand == null)
                {
                    _restoreNowCommand = new GarroTiaCommandDelegate(HistoryCommand.Restore.ToString(),
                            IgnoreCheckConnetion);
                    _restoreNowCommand.CanExecuteTargets += () =>
                        {
                            // Restore needs a file selected, the save set to allow restore, the
                            // explorer to report at least one file and a selection that is not
                            // empty; a null Selection passes the last check because null compares
                            // unequal to 0.
                            if (IsFileSelected && _saveSet.CanModify(UserActionType.Restore, false))
                            {
                                if (ExplorerView?.FileStatistics?.TotalCount > 0 && ExplorerView?.Selection?.Count != 0)
                                {
                                    return true;
                                }
                            }
                            return false;
                        };
                    _restoreNowCommand.ExecuteTargets += DoRestore;
                }
                return _restoreNowCommand;
            }
        }
        /// <summary>
        /// Handed to the command delegate as a check; it forwards to the save set's method of the
        /// same name.
        /// </summary>
        private bool IgnoreCheckConnetion()
        {
            return _saveSet.IgnoreCheckConnetion();
        }
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // No CanExecute target is attached here, unlike the Restore command.
                    _cancelCommand = new GarroTiaCommandDelegate();
                    _cancelCommand.ExecuteTargets += CancelView;
                }
                return _cancelCommand;
            }
        }

        public List<FileSystemViewModel> Exclusions { get; private set; }

        public List<FileSystemViewModel> ErrorItems { get; private set; }

        public SnapshotElement SelectedSnapshot
        {
            get { return _selectedSnapshot; }
            set
            {
                if (_selectedSnapshot != value)
                {
                    var oldSelection = _selectedSnapshot;
                    _selectedSnapshot = value;

                    // A null snapshot is accepted without a download. Otherwise the snapshot is
                    // downloaded; on failure the old value is put back later on the UI dispatcher
                    // and then announced, so a bound selector that already moved snaps back, and
                    // the rejected value is never announced.
                    if (value != null && !this.CurrentSaveSet.DownloadSnapshot(_selectedSnapshot, true))
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(() => { _selectedSnapshot = oldSelection; OnPropertyChanged(nameof(SelectedSnapshot)); }));
                        return;
                    }

                    OnPropertyChanged(nameof(SelectedSnapshot));
                }
            }
        }

        public bool IsFileSelected
        {
            get { return _isFileSelected; }
            set { SetProperty(ref _isFileSelected, value, nameof(IsFileSelected)); }
        }

        public ExplorerViewModelBase ExplorerView
        {
            get { return _explorerViewModel; }
            set { SetProperty(ref _explorerViewModel, value, nameof(ExplorerView)); }
        }

        public SaveSetViewModel CurrentSaveSet { get { return _saveSet; } }

        private List<FileSystemViewModel> GetExclusionItems()
        {
            // File and group view models are created through the current explorer and merged with
            // Union, which also drops duplicates by default equality.
            IEnumerable<FileViewModel> fileSettings =
                _saveSet.RemotingSaveSet.GetExcludedItems().Select(item => _explorerViewModel.CreateFileViewModel(item));
            IEnumerable<GroupDirectoryViewModel> groupSettings =
                _saveSet.RemotingSaveSet.GetExcludedGroups().Select(item => _explorerViewModel.CreateGroupViewModel(item));

            return new List<FileSystemViewModel>(fileSettings.Union<FileSystemViewModel>(groupSettings));
        }

        private List<FileSystemViewModel> GetNotSavedItems()
        {
            // Same merge as the exclusions, but asks for items not saved in the selected snapshot,
            // so it must run after that snapshot is set.
            IEnumerable<FileViewModel> fileSettings =
                _saveSet.RemotingSaveSet.GetNotSavedItems(SelectedSnapshot).Select(item => _explorerViewModel.CreateFileViewModel(item));
            IEnumerable<GroupDirectoryViewModel> groupSettings =
                _saveSet.RemotingSaveSet.GetNotSavedGroups(SelectedSnapshot).Select(item => _explorerViewModel.CreateGroupViewModel(item));

            return new List<FileSystemViewModel>(fileSettings.Union<FileSystemViewModel>(groupSettings));
        }

        private void ClearSelection()
        {
            // A null selection is left as is; an existing one is replaced by a fresh empty
            // collection.
            if (ExplorerView.Selection == null)
            {
                return;
            }

            ExplorerView.Selection = new ObservableCollection<ISelectionItem>();
        }

        private void DoRestore()
        {
            // Refused while a transfer is active or pending: a message is shown and no parameters
            // dialog opens.
            if (_modelSelector.CheckActiveOrPendingTransfer())
            {
                GetService<IDialogService>().ShowMessage(this.Strings.unavailable_during_transfer);
                return;
            }

            IDialogService dialogService = this.GetService<IDialogService>();
            RestoreParamsViewModel restoreParams = new RestoreParamsViewModel(_modelSelector, this.CurrentSaveSet.SaveSetType == SaveSetType.Server, this.IsCustomApplicationDeleted(), this.CurrentSaveSet.SavePermissions);
            bool? dialogResult = dialogService.Show(restoreParams);
            bool flag = false;

            // Only an explicit false result cancels; a true or null result from the parameters
            // dialog continues into the restore.
            if (dialogResult.GetValueOrDefault() == flag && (dialogResult != null))
            {
                return;
            }

            // Assumes a snapshot is selected: its id, hash and disconnected flag say which
            // snapshot to restore, and the explorer's current selection says which items.
            RestoreOptions restoreOptions = new RestoreOptions
            {
                IsManualPath = restoreParams.RestoreLocationType == RestoreLocationType.OtherLocation,
                RestoreRule = restoreParams.RestoreRule,
                SnapshotId = SelectedSnapshot.Id,
                IsDisconnected = SelectedSnapshot.IsDisconnected,
                SnapshotHash = SelectedSnapshot.Hash,
                Selection = ExplorerView.Selection,
                SavePermissions = this.CurrentSaveSet.SavePermissions,
                RestorePermissions = restoreParams.IsRestoreACL,
                ExcludeReparsePointFiles = restoreParams.IsBMR,
            };

            // The custom location from the parameters dialog goes in separately; OtherLocation is
            // the only location type that marks the path as manual in the options.
            this._saveSet.LaunchRestore(true, restoreParams.CustomRestoreLocation, restoreOptions);
            OnCloseRequested(true);
        }

        private IEnumerable<GroupItem> GetGroups(string path)
        {
            IRemotingSaveSet rms = CurrentSaveSet.RemotingSaveSet;

            // One loading session is opened per call, read from index 0, and closed in the finally
            // block even if fetching the items throws.
            long guid = rms.StartLoadingGroup(path, SelectedSnapshot, null);

            try
            {
                return rms.GetNextGroupItems(guid, 0);
            }
            finally
            {
                rms.StopLoadingGroup(guid);
            }
        }

        private bool IsCustomApplicationDeleted()
        {
            // True as soon as any selected entry has no custom application on the client: X
            // selected and found plus Y selected and missing gives true; a missing entry that is
            // not selected is ignored.
            IList<ISelectionItem> selections = GetCustomAppliSelection();

            foreach (ISelectionItem groupItem in selections)
            {

                if (this._modelSelector.RemotingClientInstance.GetCustomApplication(groupItem.ItemPath) == null &&
                    groupItem.State == SelectionItemState.Selected)
                    return true;
            }

            return false;
        }

        private IList<ISelectionItem> GetCustomAppliSelection()
        {
            IList<ISelectionItem> customAppliSelection = new List<ISelectionItem>();
            // Walks two levels under the Custom Applications group. A group A with children A1 and
            // A2 yields entries for A1 and A2; a group B with no children yields one entry for B
            // itself. Each entry keeps the item's virtual path and selection state.
            foreach (GroupItem groupItem in this.GetGroups("Custom Applications"))
            {
                IEnumerable<GroupItem> customApplications = this.GetGroups(groupItem.VirtualPath);
                // Materializes the sequence once unless it is already an array, so Any and the
                // loop do not enumerate the source twice.
                var groupItems = customApplications as GroupItem[] ?? customApplications.ToArray();
                if (groupItems.Any())
                {
                    foreach (GroupItem item in groupItems)
                    {
                        customAppliSelection.Add(new SelectionItem
                        {
                            ItemPath = item.VirtualPath,
                            Type = FileAttributeType.CustomApplication,
                            State = item.SelectionState
                        });
                    }
                }
                else
                {
                    customAppliSelection.Add(new SelectionItem
                    {
                        ItemPath = groupItem.VirtualPath,
                        Type = FileAttributeType.CustomApplication,
                        State = groupItem.SelectionState
                    });
                }
            }

            return customAppliSelection;
        }


        public bool CanShowExclusions
        {
            // Exclusions is assigned during initialization in the constructor, so it is set by the
            // time this is read.
            get { return Exclusions.Any(); }
        }

        public void ReloadItems()
        {
            // Rebuilds the explorer and both item lists for the current snapshot and clears the
            // selection.
            InitSaveSetBrowserViewModel();
        }

        private void CancelView()
        {
            OnCloseRequested(false);
        }
        #region IDialogViewModel

        public string DialogTitle
        {
            get
            {
                return string.Format("{0} - {1}", this.Strings.browseSaveSet_title, _saveSet.SaveSetName);
            }
        }

        public IEnumerable<object> Buttons { get; private set; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
            // Releases the explorer created by the most recent initialization.
            _explorerViewModel.Dispose();
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // lead to invoking null.
            EventHandler<CloseRequestedEventArgs> closeRequested = CloseRequested;
            if (closeRequested != null)
            {
                closeRequested(this, new CloseRequestedEventArgs(dialogResult));
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        public bool CanResize
        {
            get { return true; }
        }

        public bool CanClose
        {
            get { return true; }
        }

        public bool CanMaximize
        {
            get { return true; }
        }

        public bool CanMinimize
        {
            get { return false; }
        }

        /// <summary>
        /// Opens at 840 by 600; width may shrink to 800 and height to 600, and neither has an upper
        /// bound.
        /// </summary>
        double _width = 840;
        public double Width
        {
            get {
                return _width; }
            set
            {
                this._width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public double MinWidth
        {
            get { return 800; }
        }

        public double MaxWidth
        {
            get { return Double.PositiveInfinity; }
        }

        double _height = 600;
        public double Height
        {
            get { return _height; }
            set
            {
                this._height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public double MinHeight
        {
            get { return 600; }
        }

        public double MaxHeight
        {
            get { return Double.PositiveInfinity; }
        }
        #endregion
    }
}
