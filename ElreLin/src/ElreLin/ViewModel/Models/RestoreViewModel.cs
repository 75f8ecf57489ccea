/*
 * Drives a step-by-step restore wizard over a list of save sets, either online or for offline save
 * sets read from a drive letter. The user moves through the RestoreStep values: choosing a save
 * set and snapshot, choosing files (all, manual or granular per virtual machine), choosing a
 * location, and then launching the restore. CurrentSaveSet is the shared state that almost every
 * property reads, and accepting a save set creates the explorer model that later steps take their
 * selection, filters and statistics from. NextStep and PreviousStep move CurrentStep by one enum
 * value, and IsCurrentStepValid gates forward moves. DoRestore turns the collected choices into
 * RestoreOptions and hands them to the current save set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.Explorer;

namespace ElreLin.ViewModel.Models
{
    /// <summary>
    /// Wizard view model for restoring a save set; extends the shared save set list model with
    /// restore steps, selection modes and commands.
    /// </summary>
    public class RestoreViewModel : SaveSetListViewModel
    {
        /// <summary>
        /// Remoting client taken from the service locator; used for custom application lookups,
        /// snapshot hashes, VSS group names and logging user actions.
        /// </summary>
        readonly IRemotingClient _remotingClient;

        /// <summary>
        /// Created by SetFolderViewModel when a save set is accepted; null until then, so the
        /// selection, filter and granular members depend on the first step having succeeded.
        /// </summary>
        ExplorerViewModelBase _explorerViewModel;

        /// <summary>
        /// Highest step reached so far; it only grows, and it enables jumping back to steps that
        /// were already visited.
        /// </summary>
        RestoreStep _lastStepReached;
        /// <summary>
        /// Fixed per constructor: true only for the offline overload, which also sets the drive
        /// letter and id list.
        /// </summary>
        readonly bool _isOffline;
        readonly string _driveLetter;
        /// <summary>
        /// Ids of the save sets found offline; only these are shown in the offline view.
        /// </summary>
        readonly List<long> _offlineSaveSetIds;
        bool _isGranularSelection;
        bool _isAclChecked;
        List<VirtualMachineInfo> _virtualMachineInfos;
        /// <summary>
        /// Separate view used in offline mode instead of the base view; returned by the
        /// SaveSetsView override.
        /// </summary>
        CollectionViewSource _saveSetsView;
        SnapshotListViewModel _snapshotListViewModel;

        /// <summary>
        /// Online mode: the first save set whose status is CompletedBackup becomes current, or none
        /// if no save set has that status.
        /// </summary>
        public RestoreViewModel(IViewModelSelector modelselector, SaveSets savesets)
            : base(modelselector, savesets)
        {
            _remotingClient = GetService<IRemotingClient>();
            CurrentSaveSet = (SaveSetViewModel)savesets.FirstOrDefault(saveset => saveset.Status == SaveSetStatus.CompletedBackup);
            Init();
        }

        /// <summary>
        /// Offline mode: _isOffline is set before the filter is installed, so SaveSetFilter accepts
        /// only save sets with Offline status.
        /// </summary>
        public RestoreViewModel(IViewModelSelector modelselector, SaveSets savesets, List<long> offlineSaveSetIds, string driveLetter)
            : base(modelselector, savesets)
        {
            _isOffline = true;
            _driveLetter = driveLetter;
            _offlineSaveSetIds = offlineSaveSetIds;
            base.SaveSetsView.View.Filter = SaveSetFilter;

            if (_isOffline)
            {
                // Keeps the base view's filtered items whose SaveSetId is in the offline list and
                // wraps them in a new source; the base view itself stays as it was.
                var filter = base.SaveSetsView.View.Cast<Object>().Where(saveSet => _offlineSaveSetIds.Contains((saveSet as SaveSetViewModel).SaveSetId)).Select(saveSet => saveSet as SaveSetViewModel);
                _saveSetsView = new CollectionViewSource { Source = filter };
            }

            _remotingClient = GetService<IRemotingClient>();
            // This uses the current item of the offline view. When no offline save set matches,
            // CurrentItem is null and no save set becomes current.
            CurrentSaveSet = (SaveSetViewModel)savesets.FirstOrDefault(saveSet => (_saveSetsView.View.CurrentItem as SaveSetViewModel)?.SaveSetId == saveSet.SaveSetId);
            Init();
        }

        /// <summary>
        /// Shared setup for both constructors; it does nothing when no save set could be made
        /// current.
        /// </summary>
        void Init()
        {
            if (CurrentSaveSet == null)
                return;

            // Each restore starts with the CreateAllLocations rule, which the user may change
            // later in the wizard.
            CurrentSaveSet.RestoreRulesModel.SelectedRestoreRule = RestoreRule.CreateAllLocations;
            if (SaveSetsView.View != null)
            {
                // Subscribes to current-item changes of the active view so that picking a row
                // switches CurrentSaveSet; OnExit removes the same handler.
                CollectionViewSource.GetDefaultView(SaveSetsView.View).CurrentChanged += SaveSetViewCurrentChanged;
                CurrentSaveSet.LogarroTias();
            }
        }

        /// <summary>
        /// In offline mode reads return the local offline view. Writes store the value locally when
        /// offline and always pass it on to the base.
        /// </summary>
        public sealed override CollectionViewSource SaveSetsView
        {
            get { return _isOffline ? _saveSetsView : base.SaveSetsView; }
            set
            {
                if (_isOffline)
                    _saveSetsView = value;

                base.SaveSetsView = value;
            }
        }

        public override OperationType Operation
        {
            get { return OperationType.Restore; }
        }

        /// <summary>
        /// Permet d'indiquer dans IU si nous sommes en version standard
        /// </summary>
        public bool ShowAllButtons
        {
            get
            {
                return _modelSelector.IsProVersion;
            }
        }

        /// <summary>
        /// The setter also prepares the save set for this wizard: it refreshes snapshots (with the
        /// drive letter only offline), reuses one SnapshotListViewModel, and resets the ACL
        /// checkbox from the save set's SavePermissions. Assigning null only updates the base.
        /// </summary>
        public sealed override SaveSetViewModel CurrentSaveSet
        {
            get { return base.CurrentSaveSet; }
            set
            {
                base.CurrentSaveSet = value;
                if (CurrentSaveSet != null)
                {
                    CurrentSaveSet.RefreshSnapshotList(_isOffline ? _driveLetter : null);

                    // The snapshot list model is created once, from the first non-null save set,
                    // and is then only retargeted.
                    if (SnapshotListViewModel == null)
                        SnapshotListViewModel = new SnapshotListViewModel(_modelSelector, value, false) { ShowBrowserButton = false };

                    SnapshotListViewModel.CurrentSaveSet = value;
                    IsAclChecked = CurrentSaveSet.SavePermissions;
                    // These two properties derive from the current save set, so they are raised by
                    // hand.
                    OnPropertyChanged("IsSelectionEnabled");
                    OnPropertyChanged("IsAclEnabled");
                }
            }
        }

        public SnapshotListViewModel SnapshotListViewModel
        {
            get { return _snapshotListViewModel; }
            set { SetProperty(ref _snapshotListViewModel, value, "SnapshotListViewModel"); }
        }

        bool _isManualSelection;
        /// <summary>
        /// SetProperty returns true only when the value changed, and it also raises
        /// IsCompleteSelection because that depends on this flag. Turning manual mode on clears
        /// granular mode by passing null to the explorer.
        /// </summary>
        public bool IsManualSelection
        {
            get { return _isManualSelection; }
            set
            {
                if (SetProperty(ref _isManualSelection, value, "IsManualSelection", "IsCompleteSelection"))
                {
                    if (value)
                        _explorerViewModel.SetGranularMode(null);
                }
            }
        }

        /// <summary>
        /// Like IsManualSelection, but turning it on scopes the explorer to the current virtual
        /// machine's id. The save set's location model is updated on every set, even when the value
        /// is unchanged.
        /// </summary>
        public bool IsGranularSelection
        {
            get { return _isGranularSelection; }
            set
            {
                if (SetProperty(ref _isGranularSelection, value, "IsGranularSelection", "IsCompleteSelection"))
                {
                    if (value)
                        _explorerViewModel.SetGranularMode(_currentVirtualMachine?.Id);
                }
                CurrentSaveSet.RestoreLocationModel.IsGranularSelection = value;
            }
        }

        public List<VirtualMachineInfo> VirtualMachineInfos
        {
            get { return _virtualMachineInfos; }
            set { SetProperty(ref _virtualMachineInfos, value, "VirtualMachineInfos", "IsGranularEnabled"); }
        }

        VirtualMachineInfo _currentVirtualMachine;
        /// <summary>
        /// Changing the machine re-applies granular mode only when the explorer already exists and
        /// the new value is not null.
        /// </summary>
        public VirtualMachineInfo CurrentVirtualMachine
        {
            get { return _currentVirtualMachine; }
            set
            {
                if (SetProperty(ref _currentVirtualMachine, value, "CurrentVirtualMachine") && _explorerViewModel != null && _currentVirtualMachine != null)
                {
                    _explorerViewModel.SetGranularMode(_currentVirtualMachine.Id);
                }
            }
        }

        /// <summary>
        /// Granular restore is offered when the snapshot exposes at least one restorable virtual
        /// machine, or always for VmwareEsx save sets.
        /// </summary>
        public bool IsGranularEnabled
        {
            get { return _virtualMachineInfos?.Count > 0 || CurrentSaveSet.SaveSetType == SaveSetType.VmwareEsx; }
        }

        /// <summary>
        /// Free file selection is turned off only for VmwareEsx save sets, which AcceptSaveSet
        /// always puts into granular mode.
        /// </summary>
        public bool IsSelectionEnabled
        {
            get { return CurrentSaveSet == null || CurrentSaveSet.SaveSetType != SaveSetType.VmwareEsx; }
        }

        /// <summary>
        /// True when neither manual nor granular mode is on; this is the "restore everything" case
        /// used by GetRestoreSelection and IsCustomApplicationDeleted.
        /// </summary>
        public bool IsCompleteSelection
        {
            get { return !_isManualSelection && !_isGranularSelection; }
        }

        /// <summary>
        /// Uses the begin time of the selected backup when there is one, and otherwise the chosen
        /// specific-version date converted to UTC.
        /// </summary>
        public DateTime LimitDate
        {
            get
            {
                return CurrentSaveSet.SelectedBackup != null
                   ? CurrentSaveSet.SelectedBackup.BeginTime
                   : CurrentSaveSet.SpecificVersionSelectedDate.ToUniversalTime();
            }
        }

        RestoreStep _currentStep;
        /// <summary>
        /// Setting a step also raises a step's maximum and the dependent navigation properties.
        /// Example: going to RestoreLocation and then back to FileSelection leaves _lastStepReached
        /// at RestoreLocation, so IsLocationSelectionEnable stays true.
        /// </summary>
        public RestoreStep CurrentStep
        {
            get { return _currentStep; }
            set
            {
                _currentStep = value;
                if (_currentStep > _lastStepReached)
                    _lastStepReached = _currentStep;
                
                OnPropertyChanged("CurrentStep");
                OnPropertyChanged("CanGoForward");
                OnPropertyChanged("CanGoBackward");
                OnPropertyChanged("HasSnapshots");
                OnPropertyChanged("IsFileSelectionEnable");
                OnPropertyChanged("IsLocationSelectionEnable");
            }
        }

        /// <summary>
        /// Relies on the RestoreStep order: Complete is the last value, so forward moves stop
        /// there.
        /// </summary>
        public bool CanGoForward
        {
            get { return CurrentStep < RestoreStep.Complete; }
        }

        public bool CanGoBackward
        {
            get { return CurrentStep > RestoreStep.SaveSetSelection; }
        }

        /// <summary>
        /// Enabled once the wizard has ever reached this step, not just while it is current.
        /// </summary>
        public bool IsFileSelectionEnable
        {
            get { return _lastStepReached >= RestoreStep.FileSelection; }
        }

        public bool IsLocationSelectionEnable
        {
            get { return _lastStepReached >= RestoreStep.RestoreLocation; }
        }

        public bool IsAclEnabled
        {
            // ACL restore is possible only when the save set stored permissions; IsAclChecked
            // starts from the same value in the CurrentSaveSet setter.
            get { return CurrentSaveSet != null && CurrentSaveSet.SavePermissions; }
        }

        public bool IsAclChecked
        {
            get { return _isAclChecked; }
            set
            {
                SetProperty(ref _isAclChecked, value, "IsAclChecked");
            }
        }

        bool _saveSetSelected;
        /// <summary>
        /// Becomes true after a snapshot has been downloaded and the explorer built; it gates the
        /// restore and file selection commands and the exit confirmation.
        /// </summary>
        public bool SaveSetSelected
        {
            get { return _saveSetSelected; }
            set
            {
                _saveSetSelected = value;
                OnPropertyChanged("SaveSetSelected");
            }
        }

        bool _fileSelectionExpanded;
        public bool FileSelectionExpanded
        {
            get { return _fileSelectionExpanded; }
            set
            {
                _fileSelectionExpanded = value;
                OnPropertyChanged("FileSelectionExpanded");
            }
        }

        FileStatisticsModel _selectionStats;
        public FileStatisticsModel SelectionStats
        {
            get { return _selectionStats; }
            set
            {
                _selectionStats = value;
                OnPropertyChanged("SelectionStats");
            }
        }

        /// <summary>
        /// Returns zero when no save set is current.
        /// </summary>
        public long TotalSaveSetSize
        {
            get { return CurrentSaveSet != null ? CurrentSaveSet.TotalSize : 0; }
        }

        bool _backupSelectionExpanded;
        public bool BackupSelectionExpanded
        {
            get { return _backupSelectionExpanded; }
            set
            {
                _backupSelectionExpanded = value;
                OnPropertyChanged("BackupSelectionExpanded");
            }
        }

        bool _restoreLocationExpanded;
        public bool RestoreLocationExpanded
        {
            get { return _restoreLocationExpanded; }
            set
            {
                _restoreLocationExpanded = value;
                OnPropertyChanged("RestoreLocationExpanded");
            }
        }

        bool _restoreRuleSelectionExpanded;
        public bool RestoreRuleSelectionExpanded
        {
            get { return _restoreRuleSelectionExpanded; }
            set
            {
                _restoreRuleSelectionExpanded = value;
                OnPropertyChanged("RestoreRuleSelectionExpanded");
            }
        }

        GarroTiaCommandDelegate _restoreNowCommand;
        /// <summary>
        /// Created lazily once. Each time it runs, the command checks the connection, with
        /// IgnoreCheckConnetion passed as the callback, and it can run only after a save set was
        /// accepted and the save set allows a restore in the current online/offline mode.
        /// </summary>
        public ICommand RestoreNowCommand
        {
            get
            {
                if (_restoreNowCommand == null)
                {
                    _restoreNowCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreNow.ToString(), IgnoreCheckConnetion);
                    _restoreNowCommand.CheckConnection = true;

                    _restoreNowCommand.CanExecuteTargets += () => SaveSetSelected && CurrentSaveSet.CanModify(UserActionType.Restore, _isOffline);

                    _restoreNowCommand.ExecuteTargets += DoRestore;
                }
                return _restoreNowCommand;
            }
        }

        /// <summary>
        /// Returns false when there is no current save set, and otherwise the save set's own
        /// answer.
        /// </summary>
        bool IgnoreCheckConnetion()
        {
            return CurrentSaveSet?.IgnoreCheckConnetion() == true;
        }

        GarroTiaCommandDelegate _selectFilesCommand;
        /// <summary>
        /// Opens the explorer dialog, which exists only once SaveSetSelected is true; the
        /// CanExecute check uses the same flag.
        /// </summary>
        public ICommand SelectFilesCommand
        {
            get
            {
                if (_selectFilesCommand == null)
                {
                    _selectFilesCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreSelectFiles.ToString());

                    _selectFilesCommand.CanExecuteTargets += () => SaveSetSelected;

                    _selectFilesCommand.ExecuteTargets += SelectFiles;
                }
                return _selectFilesCommand;
            }
        }

        GarroTiaCommandDelegate _restoreOlderBackupCommand;
        public ICommand RestoreOlderBackupCommand
        {
            get
            {
                if (_restoreOlderBackupCommand == null)
                {
                    _restoreOlderBackupCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreOlderBackup.ToString());
                    _restoreOlderBackupCommand.ExecuteTargets += () => { };
                }
                return _restoreOlderBackupCommand;
            }
        }

        GarroTiaCommandDelegate _restoreLastBackupCommand;
        public ICommand RestoreLastBackupCommand
        {
            get
            {
                if (_restoreLastBackupCommand == null)
                {
                    _restoreLastBackupCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreLastBackup.ToString());
                    _restoreLastBackupCommand.ExecuteTargets += () => { };
                }
                return _restoreLastBackupCommand;
            }
        }

        GarroTiaCommandDelegate _restoreSelectAllFilesCommand;
        public ICommand RestoreSelectAllFilesCommand
        {
            get
            {
                if (_restoreSelectAllFilesCommand == null)
                {
                    _restoreSelectAllFilesCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreSelectAllFiles.ToString());
                    _restoreSelectAllFilesCommand.ExecuteTargets += () => { };
                }
                return _restoreSelectAllFilesCommand;
            }
        }

        GarroTiaCommandDelegate _restoreSelectManualCommand;
        public ICommand RestoreSelectManualCommand
        {
            get
            {
                if (_restoreSelectManualCommand == null)
                {
                    _restoreSelectManualCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreSelectManual.ToString());
                    _restoreSelectManualCommand.ExecuteTargets += () => { };
                }
                return _restoreSelectManualCommand;
            }
        }

        GarroTiaCommandDelegate _restoreSelectGranularCommand;
        public ICommand RestoreSelectGranularCommand
        {
            get
            {
                if (_restoreSelectGranularCommand == null)
                {
                    _restoreSelectGranularCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreSelectGranular.ToString());
                    _restoreSelectGranularCommand.ExecuteTargets += () => { };
                }
                return _restoreSelectGranularCommand;
            }
        }

        GarroTiaCommandDelegate _nextStep;
        /// <summary>
        /// Forward moves need both a later step to exist and the current step's inputs to be valid;
        /// NextStep may still stay put when accepting the save set fails.
        /// </summary>
        public ICommand NextStepCommand
        {
            get
            {
                if (_nextStep == null)
                {
                    _nextStep = new GarroTiaCommandDelegate();

                    _nextStep.CanExecuteTargets += () => CanGoForward && IsCurrentStepValid();

                    _nextStep.ExecuteTargets += NextStep;
                }
                return _nextStep;
            }
        }

        GarroTiaCommandDelegate _previousStep;
        /// <summary>
        /// Backward moves have no validation; PreviousStep just lowers CurrentStep by one value.
        /// </summary>
        public ICommand PreviousStepCommand
        {
            get
            {
                if (_previousStep == null)
                {
                    _previousStep = new GarroTiaCommandDelegate();

                    _previousStep.CanExecuteTargets += () => CanGoBackward;

                    _previousStep.ExecuteTargets += PreviousStep;
                }
                return _previousStep;
            }
        }

        /// <summary>
        /// Runs when leaving the save set step. With snapshots, it downloads the selected one and,
        /// on success, builds the explorer and turns on granular mode for VmwareEsx save sets. A
        /// failed download returns false with no message here. With no snapshots an error dialog is
        /// shown.
        /// </summary>
        bool AcceptSaveSet()
        {
            if (CurrentSaveSet.HasSnapshots)
            {
                if (CurrentSaveSet.DownloadSnapshot(CurrentSaveSet.SelectedSnapshot, false))
                {
                    // Must run before the granular flag is set: it creates _explorerViewModel,
                    // which the IsGranularSelection setter and the next line call into.
                    DownloadSnapshotCompleted();
                    IsGranularSelection = (CurrentSaveSet.SaveSetType == SaveSetType.VmwareEsx);
                    if (IsGranularSelection)
                        _explorerViewModel.SetGranularMode(_currentVirtualMachine?.Id);
                    return true;
                }
            }
            else
            {
                GetService<IDialogService>().ShowMessage(Strings.restore_no_backup, Strings.restore_no_backup_title, MessageBoxButton.OK, MessageType.Error);
            }
            return false;
        }

        /// <summary>
        /// Loads the restorable virtual machines of the selected snapshot and picks the first as
        /// current, or null when there are none. It then rebuilds the explorer and marks the save
        /// set as accepted.
        /// </summary>
        void DownloadSnapshotCompleted()
        {
            VirtualMachineInfos = CurrentSaveSet.RemotingSaveSet.GetRestorableVirtualMachine(CurrentSaveSet.SelectedSnapshot, _driveLetter);
            // On the first acceptance the explorer does not exist yet, so this assignment only
            // stores the machine; granular mode is applied later by AcceptSaveSet.
            CurrentVirtualMachine = VirtualMachineInfos.FirstOrDefault();
            
            OnPropertyChanged("SelectionStats");
            OnPropertyChanged("SelectedFolderCount");
            OnPropertyChanged("TotalSaveSetSize");
            // The explorer is built before SaveSetSelected becomes true, so commands enabled by
            // that flag always find an explorer.
            SetFolderViewModel();
            SaveSetSelected = true;
            FileSelectionExpanded = true;
        }

        /// <summary>
        /// Builds a new explorer over the save set's remoting object for the selected snapshot and
        /// drive letter. SelectionStats then points at the explorer's own statistics object, which
        /// IsCurrentStepValid reads.
        /// </summary>
        void SetFolderViewModel()
        {
            var folderViewModel = new ExplorerViewModelBase(_modelSelector.RemotingClientInstance.GetRemotingSaveSet(CurrentSaveSet.SaveSetId), _modelSelector, CurrentSaveSet.SelectedSnapshot, _driveLetter)
            {
                DialogTitle = Strings.restore_select_files
            };

            SelectionStats = folderViewModel.FileStatistics;
            _explorerViewModel = folderViewModel;
        }

        /// <summary>
        /// Follows the user's row choice in the save set list. It is ignored while no save set is
        /// current, and it ends by asking WPF to re-check every command's CanExecute.
        /// </summary>
        void SaveSetViewCurrentChanged(object sender, EventArgs e)
        {
            if (CurrentSaveSet == null)
            {
                return;
            }

            CurrentSaveSet.LogarroTias();

            var collectionView = sender as CollectionView;

            if (collectionView != null)
                CurrentSaveSet = collectionView.CurrentItem as SaveSetViewModel;

            CommandManager.InvalidateRequerySuggested();
        }

        void SelectFiles()
        {
            GetService<IDialogService>().Show(_explorerViewModel);
        }

        /// <summary>
        /// Starts a branch load at the root (empty path) with restore scan options, reads the first
        /// batch (index 0), keeps only directory items, and stops the loading task in the finally
        /// block.
        /// </summary>
        IEnumerable<DirectoryItem> GetDriveRoots()
        {
            var remotingSaveSet = CurrentSaveSet.RemotingSaveSet;
            long taskId = remotingSaveSet.StartLoadingBranch(string.Empty, ScanOptions.RestoreOptions, null, CurrentSaveSet.SelectedSnapshot, _driveLetter);

            try
            {
                return remotingSaveSet.GetNextBranchItems(taskId, 0).OfType<DirectoryItem>();
            }
            finally
            {
                remotingSaveSet.StopLoadingBranch(taskId);
            }
        }

        /// <summary>
        /// Last checks before a restore, each showing a message on failure: a save set must be
        /// current, and manual mode needs a non-empty selection.
        /// </summary>
        bool CanSave()
        {
            if (CurrentSaveSet == null)
            {
                GetService<IDialogService>().ShowMessage(Strings.restore_no_saveset_selected);
                return false;
            }

            if (_isManualSelection && GetSelection().IsNullOrEmpty())
            {
                GetService<IDialogService>().ShowMessage(Strings.restore_no_files_selected);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both helpers read the explorer, so they need a save set to have been accepted first.
        /// </summary>
        IList<ISelectionItem> GetSelection()
        {
            return _explorerViewModel.Selection;
        }

        IList<FileFilter> GetFilters()
        {
            return _explorerViewModel.FilterEditor.GetValidFilters();
        }

        /// <summary>
        /// Manual and granular modes use the explorer's selection as it is. For a complete restore,
        /// the list is built from what the snapshot holds: each drive root as Selected, each
        /// top-level group as Selected, and each file inside that group as Inherited from it.
        /// </summary>
        IList<ISelectionItem> GetRestoreSelection()
        {
            if (!IsCompleteSelection)
                return GetSelection();

            var items = GetDriveRoots().Select(r => new SelectionItem { ItemPath = r.FullName, Type = r.IsDirectory ? FileAttributeType.Directory : FileAttributeType.File, State = SelectionItemState.Selected }).ToList<ISelectionItem>();

            foreach (var group in GetGroups(string.Empty))
            {
                items.Add(new SelectionItem { ItemPath = group.VirtualPath, Type = FileAttributeType.Group, State = SelectionItemState.Selected });
                foreach (var file in GetGroupFiles(group.VirtualPath))
                {
                    items.Add(new SelectionItem { ItemPath = file.FileName, Type = FileAttributeType.File, State = SelectionItemState.Inherited });
                }
            }

            return items;
        }

        /// <summary>
        /// Collects the custom application groups with their selection state. When a group has
        /// subgroups, the subgroups are listed instead of the group itself.
        /// </summary>
        IList<ISelectionItem> GetCustomAppliSelection()
        {
            var items = new List<ISelectionItem>();
            foreach (var group in GetGroups("Custom Applications"))
            {
                var subGroup = GetGroups(group.VirtualPath).ToArray();
                if (subGroup.Any())
                {
                    foreach (var subsubGroup in subGroup)
                    {
                        items.Add(new SelectionItem { ItemPath = subsubGroup.VirtualPath, Type = FileAttributeType.Group, State = subsubGroup.SelectionState });
                    }
                }
                else
                {
                    items.Add(new SelectionItem { ItemPath = group.VirtualPath, Type = FileAttributeType.Group, State = group.SelectionState });
                }
            }

            return items;
        }

        /// <summary>
        /// True when at least one listed custom application is no longer known to the remoting
        /// client and would be restored: in complete mode any missing one counts, otherwise only
        /// ones whose state is Selected.
        /// </summary>
        bool IsCustomApplicationDeleted()
        {
            foreach (var item in GetCustomAppliSelection())
            {
                if (_remotingClient.GetCustomApplication(item.ItemPath) == null)
                {
                    if (IsCompleteSelection || item.State == SelectionItemState.Selected)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same start/read/stop pattern as GetDriveRoots: opens a group loading task for the path,
        /// reads batch 0, and always stops the task.
        /// </summary>
        IEnumerable<GroupItem> GetGroups(string path)
        {
            var rmSaveSet = CurrentSaveSet.RemotingSaveSet;
            long taskId = rmSaveSet.StartLoadingGroup(path, CurrentSaveSet.SelectedSnapshot, _driveLetter);

            try
            {
                return rmSaveSet.GetNextGroupItems(taskId, 0);
            }
            finally
            {
                rmSaveSet.StopLoadingGroup(taskId);
            }
        }

        /// <summary>
        /// Opens a group task like GetGroups but reads the group's file items instead of its
        /// subgroups.
        /// </summary>
        IEnumerable<FileItem> GetGroupFiles(string virtualPath)
        {
            var rmSaveSet = CurrentSaveSet.RemotingSaveSet;
            long taskId = rmSaveSet.StartLoadingGroup(virtualPath, CurrentSaveSet.SelectedSnapshot, _driveLetter);

            try
            {
                return rmSaveSet.GetGroupFileItems(taskId, 0);
            }
            finally
            {
                rmSaveSet.StopLoadingGroup(taskId);
            }
        }

        /// <summary>
        /// Turns each valid explorer filter into a SelectionFilter holding its string form.
        /// </summary>
        IList<ISelectionFilter> GetRestoreFilters()
        {
            return (from f in GetFilters() select new SelectionFilter { Filter = f.ToString() }).ToList<ISelectionFilter>();
        }

        /// <summary>
        /// Launches the restore after guard checks in a fixed order: configuration sync, no active
        /// or pending transfer, then CanSave. It then builds the options and asks for confirmation
        /// when VSS groups would be overwritten in place. The user action is logged before launch,
        /// and the wizard moves to Complete only when the launch reports success.
        /// </summary>
        void DoRestore()
        {
            if (!_modelSelector.SynchronizeConfiguration())
                return;

            if (_modelSelector.CheckActiveOrPendingTransfer())
            {
                GetService<IDialogService>()
                    .ShowMessage(Strings.unavailable_during_transfer);
                return;
            }

            if (!CanSave())
                return;

            // Stays null unless a custom path is chosen, so other location types are not given a
            // path here.
            string location = null;

            switch (CurrentSaveSet.RestoreLocationModel.RestoreLocationType)
            {
                case RestoreLocationType.CustomPath:
                    location = CurrentSaveSet.RestoreLocationModel.CustomRestoreLocation;
                    break;
            }

            // When the selected snapshot has no hash yet, it is copied from the matching entry
            // (same Id) of the server's snapshot list.
            if (CurrentSaveSet.SelectedSnapshot.Hash == null)
            {
                var snap = _remotingClient.GetRemotingSaveSet(CurrentSaveSet.SaveSetId).GetSnapshotList()
                    .FirstOrDefault(s => s.Id == CurrentSaveSet.SelectedSnapshot.Id);
                CurrentSaveSet.SelectedSnapshot.Hash = snap.Hash;
            }

            var restoreOption = new RestoreOptions()
            {
                RestoreRule = CurrentSaveSet.RestoreRulesModel.SelectedRestoreRule,
                IsManualPath = CurrentSaveSet.RestoreLocationModel.RestoreLocationType == RestoreLocationType.CustomPath,
                SnapshotId = CurrentSaveSet.SelectedSnapshot.Id,
                IsDisconnected = CurrentSaveSet.SelectedSnapshot.IsDisconnected,
                SnapshotHash = CurrentSaveSet.SelectedSnapshot.Hash,
                DriveLetter = _driveLetter,
                Selection = GetRestoreSelection(),
                Filters = GetRestoreFilters(),
                SavePermissions = CurrentSaveSet.SavePermissions,
                RestorePermissions = IsAclChecked
            };

            // Granular restores pass the explorer's granular group id as custom parameters and
            // skip reparse point files.
            if (IsGranularSelection)
            {
                restoreOption.SetCustomParameters(new GranularOptions
                {
                    GranularGroupId = _explorerViewModel.ScanOptions.GranularGroupId
                });
                restoreOption.ExcludeReparsePointFiles = true;
            }

            // The confirmation dialog appears only for restores to the original location whose
            // selection has a Selected group whose path starts with one of the client's VSS
            // restorable groups. Answering No cancels before anything is logged or launched;
            // answering Yes continues.
            if (!restoreOption.IsManualPath &&
                restoreOption.Selection.Any(s =>
                    s.Type == FileAttributeType.Group &&
                    s.State == SelectionItemState.Selected &&
                    _remotingClient.VssRestorableGroups.Any(g => s.ItemPath.PathStartsWith(g))) &&
                GetService<IDialogService>()
                    .ShowMessage(Strings.restore_overwrite_warning, Strings.restoration, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
                    return;

            UserActionSerializer.AddUserAction(_remotingClient, UserActionType.Restore, GetActionContext());

            if (CurrentSaveSet.LaunchRestore(location, restoreOption))
            {
                CurrentStep = RestoreStep.Complete;
            }
        }

        /// <summary>
        /// Runs the step's side effects and then moves to the next enum value. A failed save set
        /// acceptance keeps the wizard on the first step. Leaving file selection records on the
        /// location model whether a selected custom application has been deleted.
        /// </summary>
        void NextStep()
        {
            switch (CurrentStep)
            {
                case RestoreStep.SaveSetSelection:
                    if (!AcceptSaveSet())
                        return;
                    break;
                case RestoreStep.FileSelection:
                    CurrentSaveSet.RestoreLocationModel.IsCustomApplicationDeleted = IsCustomApplicationDeleted();
                    break;
            }
            CurrentStep++;
        }

        void PreviousStep()
        {
            CurrentStep--;
        }

        /// <summary>
        /// Example for file selection: with granular mode on and SelectionStats.TotalSize equal to
        /// 0, the step is invalid. In complete mode the size is not checked. Steps without a case,
        /// such as Complete, are never valid.
        /// </summary>
        bool IsCurrentStepValid()
        {
            switch (CurrentStep)
            {
                case RestoreStep.SaveSetSelection:
                    return SaveSetsView.View.CurrentItem != null && CurrentSaveSet.HasSnapshots;
                case RestoreStep.FileSelection:
                    return (SaveSetSelected && !(_isManualSelection && GetSelection().IsNullOrEmpty()) && (IsCompleteSelection || SelectionStats.TotalSize > 0));
                case RestoreStep.RestoreLocation:
                    return CurrentSaveSet.RestoreLocationModel.ValidateInput();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Releases the explorer and removes the CurrentChanged handler that Init added. The
        /// dashboard's offline-restore flag is cleared after the base exit runs.
        /// </summary>
        public override void OnExit()
        {
            if (_explorerViewModel != null)
                _explorerViewModel.Dispose();

            if (SaveSetsView.View != null)
                CollectionViewSource.GetDefaultView(SaveSetsView.View).CurrentChanged -= SaveSetViewCurrentChanged;

            base.OnExit();
            _modelSelector.DashBoardViewModel.IsOfflineRestore = false;
        }

        /// <summary>
        /// Asks for confirmation only after a save set was accepted and the restore has not
        /// completed; answering No keeps the wizard open.
        /// </summary>
        public override bool CanExit()
        {
            if (SaveSetSelected && CurrentStep != RestoreStep.Complete &&
               GetService<IDialogService>().ShowMessage(Strings.confirm_operation_not_complete, Strings.confirmation, MessageBoxButton.YesNo) == MessageBoxResult.No)
                return false;

            return true;
        }

        /// <summary>
        /// Anonymous snapshot of the user's choices that DoRestore logs with the restore action.
        /// The selection list is included only in manual mode, and the filters are always included.
        /// </summary>
        public override object GetActionContext()
        {
            return new
            {
                SaveSetName = CurrentSaveSet.SaveSetName,
                BackupSelectionType = CurrentSaveSet.BackupSelectionType,
                ManuelSelection = IsManualSelection,
                IsGranularSelection = IsGranularSelection,
                LimitDate = LimitDate,
                RestoreRule = CurrentSaveSet.RestoreRulesModel.SelectedRestoreRule,
                RestoreLocation = CurrentSaveSet.RestoreLocationModel.GetActionContext(),
                Selection = IsManualSelection ? GetSelection().Select(s => new { excluded = s.Excluded, s.ItemPath }).ToArray() : null,
                Filters = GetFilters().Select(f => new { Filter = f.ToString() }).ToArray()
            };
        }

        /// <summary>
        /// Keeps only items the base filter accepts that are SaveSetViewModel instances. Offline
        /// mode shows Offline save sets; online mode shows save sets with a CompletedBackup status.
        /// </summary>
        protected override bool SaveSetFilter(object o)
        {
            if (base.SaveSetFilter(o))
            {
                var saveset = o as SaveSetViewModel;
                if (saveset == null)
                    return false;

                if (Operation == OperationType.Backup)
                    return false;

                if (_isOffline)
                {
                    return saveset.Status == SaveSetStatus.Offline;
                }
                return saveset.Status == SaveSetStatus.CompletedBackup;
            }
            return false;
        }
    }
}
