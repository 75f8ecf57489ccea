/*
 * Backs a WPF list of save sets: a CollectionViewSource over the SaveSets collection sorts by
 * BackupOrder, filters through three Show* flags and holds the current selection. Commands built
 * on first use delete a save set or swap its BackupOrder with a neighbour. Each delete or reorder
 * changes BackupOrder values locally, then UpdatePriorities writes every order back through the
 * remoting client and a user action is logged. Only the current item's SelectedBackup changes
 * reach OnSelectedBackupChanged. The constructor taking a selector and collection creates the
 * view, filter and selection; the parameterless one leaves SaveSetsView null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Common.Utils.Collections;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.Utils.Extensions.ComponentModel;
using GarraLia.ViewModel.Common;

namespace ElreLin.ViewModel.Models
{
    public abstract class SaveSetListViewModel: ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Holds the same collection the view was built over in the constructor; the setter
        /// replaces this field and raises a change but does not rebuild SaveSetsView.
        /// </summary>
        private SaveSets _saveSets;
        /// <summary>
        /// Supplies the remoting client, the application-wide SaveSetList and navigation, which
        /// deletion, priority updates and CanProcessSaveSet all depend on.
        /// </summary>
        protected IViewModelSelector _modelSelector;

        /// <summary>
        /// Each command field is filled on first access of its property and reused afterwards, so
        /// its handlers are attached once.
        /// </summary>
        private GarroTiaCommandDelegate _cancelCommand;
        private GarroTiaCommandDelegate<string> _deleteCommand;
        private GarroTiaCommandDelegate<string> _saveSetPriorityUpCommand;
        private GarroTiaCommandDelegate<string> _saveSetPriorityDownCommand;
        private GarroTiaCommandDelegate _completedCommand;
        private GarroTiaCommandDelegate _notCompletedCommand;
        private GarroTiaCommandDelegate _notDoneCommand;

        #endregion

        #region Properties

        public bool IsBackup
        {
            // True only when the subclass's Operation is Backup.
            get { return Operation == OperationType.Backup; }
        }
        public SaveSets SaveSets
        {
            get { return _saveSets; }
            set
            {
                _saveSets = value;
                OnPropertyChanged("SaveSets");
            }
        }

        public abstract OperationType Operation { get; }

        /// <summary>
        /// Null after the parameterless constructor; CanProcessSaveSet, the priority handlers and
        /// OnExit dereference it directly, so they need the view to exist.
        /// </summary>
        public virtual CollectionViewSource SaveSetsView { get; set; }

        /// <summary>
        /// Reads and writes the view's current item instead of a field, so the selection follows
        /// the sorted, filtered view; a current item that is not a SaveSetViewModel reads as null.
        /// </summary>
        public virtual SaveSetViewModel CurrentSaveSet
        {
            get { 
                if (SaveSetsView != null)
                    return SaveSetsView.View.CurrentItem as SaveSetViewModel;
                return null;
            }
            set
            {
                if (SaveSetsView != null)
                {
                    var saveset = SaveSetsView.View.CurrentItem as SaveSetViewModel;
                    if (saveset != null)
                    {
                        // Unhooks the outgoing item before moving, so only the current save set
                        // reports SelectedBackup; otherwise earlier selections would keep
                        // triggering OnSelectedBackupChanged.
                        saveset.PropertyChanged -= CurrentSaveSet_PropertyChanged;
                    }
                    SaveSetsView.View.MoveCurrentTo(value);
                    OnPropertyChanged("CurrentSaveSet");
                    if (value != null)
                        value.PropertyChanged += CurrentSaveSet_PropertyChanged;
                }
            }
        }

        void CurrentSaveSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedBackup is forwarded; any other property change of the current save set
            // is ignored here.
            if (e.PropertyName == "SelectedBackup")
            {
                OnSelectedBackupChanged();
            }
        }

        private bool _showCompleted = true;
        public bool ShowCompleted
        {
            get { return _showCompleted; }
            set
            {
                // The flag is stored before RefreshFilters so the filter sees the new value;
                // reassigning Filter makes the view re-evaluate every item.
                _showCompleted = value;
                RefreshFilters();
                OnPropertyChanged("ShowCompleted");
            }
        }
        private bool _showNotCompleted = true;
        public bool ShowNotCompleted
        {
            get { return _showNotCompleted; }
            set
            {
                // Same order as ShowCompleted: store, refilter, then notify.
                _showNotCompleted = value;
                RefreshFilters();
                OnPropertyChanged("ShowNotCompleted");
            }
        }
        private bool _showNotDone = true;
        public bool ShowNotDone
        {
            get { return _showNotDone; }
            set
            {
                // Same order as ShowCompleted: store, refilter, then notify.
                _showNotDone = value;
                RefreshFilters();
                OnPropertyChanged("ShowNotDone");
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    // Enabled through CanProcessSaveSet, which looks at the current selection and
                    // not at the name passed to the command.
                    _deleteCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.DeleteSaveSet.ToString());
                    _deleteCommand.ExecuteTargets += DeleteSaveSet;
                    _deleteCommand.CanExecuteTargets += CanProcessSaveSet;
                }

                return _deleteCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new GarroTiaCommandDelegate();
                    _cancelCommand.ExecuteTargets += CancelView;
                }
                return _cancelCommand;
            }
        }
        public ICommand SaveSetPriorityUpCommand
        {
            get
            {
                if (_saveSetPriorityUpCommand == null)
                {
                    _saveSetPriorityUpCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.MoveSaveSetUp.ToString());
                    _saveSetPriorityUpCommand.ShowWaitCursor = true;
                    _saveSetPriorityUpCommand.ExecuteTargets += SaveSetPriorityUp;
                    _saveSetPriorityUpCommand.CanExecuteTargets +=
                        delegate(string saveSetname)
                        {
                            // Enabled only for a known name whose BackupOrder is above 1; with
                            // orders 1 to 3, the save set at 1 cannot move up.
                            SaveSetViewModelBase saveset = SaveSets.FirstOrDefault(s => (s.SaveSetName == saveSetname));
                            if (saveset == null)
                                return false;
                            return saveset.BackupOrder > 1;
                        };
                }
                return _saveSetPriorityUpCommand;
            }
        }
        public ICommand SaveSetPriorityDownCommand
        {
            get
            {
                if (_saveSetPriorityDownCommand == null)
                {
                    _saveSetPriorityDownCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.MoveSaveSetUp.ToString());
                    _saveSetPriorityDownCommand.ShowWaitCursor = true;
                    _saveSetPriorityDownCommand.ExecuteTargets += SaveSetPriorityDown;
                    _saveSetPriorityDownCommand.CanExecuteTargets +=
                        delegate(string saveSetname)
                        {
                            SaveSetViewModelBase saveset = SaveSets.FirstOrDefault(s => (s.SaveSetName == saveSetname));
                            if (saveset == null)
                                return false;
                            // BackupOrder must be below the number of save sets; with three save
                            // sets ordered 1 to 3, only orders 1 and 2 can move down, and unknown
                            // names disable the command.
                            return (saveset.BackupOrder < SaveSets.Count && saveset.BackupOrder != SaveSets.Count);
                        };
                }
                return _saveSetPriorityDownCommand;
            }
        }
        public ICommand SaveSetCompletedCommand
        {
            get
            {
                if (_completedCommand == null)
                {
                    _completedCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.DisplayCompleted.ToString());
                    // Execute is empty; the command carries a history command name and no action.
                    _completedCommand.ExecuteTargets += () => { };
                }
                return _completedCommand;
            }
        }

        public ICommand SaveSetNotCompletedCommand
        {
            get
            {
                if (_notCompletedCommand == null)
                {
                    _notCompletedCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.DisplayUncompleted.ToString());
                    _notCompletedCommand.ExecuteTargets += () => { };
                }
                return _notCompletedCommand;
            }
        }
        public ICommand SaveSetNotDoneCommand
        {
            get
            {
                if (_notDoneCommand == null)
                {
                    _notDoneCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.DisplayNotDone.ToString());
                    _notDoneCommand.ExecuteTargets += () => { };
                }
                return _notDoneCommand;
            }
        }

        #endregion

        #region ctor

        protected SaveSetListViewModel() { }

        /// <summary>
        /// Sorts by BackupOrder ascending and attaches SaveSetFilter before choosing a selection,
        /// so the selection is made in the sorted, filtered view.
        /// </summary>
        protected SaveSetListViewModel(IViewModelSelector modelselector, SaveSets savesets)
        {
            _modelSelector = modelselector;
            _saveSets = savesets;
            SaveSetsView = new CollectionViewSource { Source = savesets };
            SaveSetsView.SortDescriptions.Add(new SortDescription("BackupOrder", ListSortDirection.Ascending));
            SaveSetsView.View.Filter = SaveSetFilter;
            // Selects the first save set whose status is Running, or nothing if none runs; going
            // through the CurrentSaveSet setter also attaches the SelectedBackup hook.
            CurrentSaveSet = (SaveSetViewModel)savesets.FirstOrDefault(saveset => saveset.Status == SaveSetStatus.Running);
        }

        protected void SelectSaveSet(SaveSetViewModel saveSet)
        {
            CurrentSaveSet = saveSet;
        }

        /// <summary>
        /// Called each time the current save set raises SelectedBackup; empty here so subclasses
        /// override it only when they need it.
        /// </summary>
        protected virtual void OnSelectedBackupChanged() { }

        #endregion

        #region Actions

        /// <summary>
        /// Asks twice for confirmation, then deletes on the server on a worker thread behind a wait
        /// cursor. Afterwards it removes the entry locally and renumbers later save sets; deleting
        /// order 2 of 4 turns orders 3 and 4 into 2 and 3 before UpdatePriorities sends them. An
        /// information event, a user action and the user log follow. If no save set remains,
        /// navigation opens the save set wizard. Unknown names do nothing.
        /// </summary>
        private async void DeleteSaveSet(string saveSetName)
        {
            var saveSetToDelete = SaveSets.FirstOrDefault(s => s.SaveSetName == saveSetName);
            if (saveSetToDelete != null)
            {
                var dialogService = GetService<IDialogService>();
                var msg = string.Format(Strings.msg_deletesaveset_confirm, saveSetToDelete.SaveSetName);
                // Any answer other than Yes to either dialog stops before any server call.
                if (dialogService.ShowMessage(msg, 
                                              Strings.msg_deletesaveset_confirm_title, 
                                              MessageBoxButton.YesNo, 
                                              MessageType.Question)
                    != MessageBoxResult.Yes)
                    return;
                if (dialogService.ShowMessage(Strings.msg_deletesaveset_reconfirm, 
                                              Strings.msg_deletesaveset_confirm_title,
                                              MessageBoxButton.YesNo, 
                                              MessageType.Question)
                    != MessageBoxResult.Yes)
                    return;

                var cursorService = GetService<ICursorService>();
                using (cursorService.ShowWaitCursor())
                {
                    try
                    {
                        // The remote delete runs off the UI thread; after the await, execution
                        // resumes on the captured context, so the list updates below happen where
                        // the WPF bindings expect them.
                        await Task.Factory.StartNew(() => _modelSelector.RemotingClientInstance.DeleteSaveSet(saveSetToDelete.SaveSetId, saveSetToDelete.SaveSetName));
                        _modelSelector.SaveSetList.Remove(saveSetToDelete);

                        // Runs after Remove and compares against the deleted item's order, so
                        // every later save set moves up one place and the order sequence keeps no
                        // gap.
                        foreach (var s in _modelSelector.SaveSetList.Where(s => s.BackupOrder > saveSetToDelete.BackupOrder))
                            s.BackupOrder--;
                        UpdatePriorities();

                        _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                            {
                                ReportId = string.Empty,
                                EventType = ApplicationEventType.Backup,
                                Timestamp = DateTime.Now,
                                SaveSetName = saveSetToDelete.SaveSetName,
                                SaveSetId = saveSetToDelete.SaveSetId,
                                Severity = ApplicationEventSeverity.Information,
                                Message = string.Empty
                            });

                        UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.SaveSetDeleted, 
                            new{SaveSetName = saveSetToDelete.SaveSetName, SaveSetId = saveSetToDelete.SaveSetId});

                        _modelSelector.RemotingClientInstance.SendUserLog();
                        saveSetToDelete.DisposeIfNotNull();
                        // Once this is null, an exception from the remaining steps skips the error
                        // event in the catch block, and the assignment below clears the selection.
                        saveSetToDelete = null;

                        if (_modelSelector.SaveSetList.Count == 0)
                            _modelSelector.GotoView(_modelSelector.CreateSaveSetWizardViewModel(SaveSetType.DEFAULT, null), MenuItems.None);

                        CurrentSaveSet = (SaveSetViewModel)saveSetToDelete;
                    }
                    catch (Exception ex)
                    {
                        // An error event is logged only when the failure happened before the local
                        // cleanup finished.
                        if (saveSetToDelete != null)
                        {
                            _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent() 
                                          {
                                              ReportId = string.Empty,
                                              EventType = ApplicationEventType.Backup,
                                              Timestamp = DateTime.Now,
                                              SaveSetName = saveSetToDelete.SaveSetName,
                                              SaveSetId = saveSetToDelete.SaveSetId,
                                              Severity = ApplicationEventSeverity.Error, 
                                              Message = ex.Message
                                          });
                        }

                        dialogService.ShowError(ex, Strings.msg_deletesaveset_Error, Strings.msg_deletesaveset_Error_title);

                        // Only a SuspendedSaveSetException triggers a status update of the whole
                        // collection.
                        if (ex is SuspendedSaveSetException)
                            _saveSets.UpdateSaveSetsStatus(false);
                    }
                    finally
                    {
                        try
                        {
                            // Runs after success or failure. If the server no longer lists the
                            // name, or lists it only as Deleting, the local entry is removed, so a
                            // delete that reached the server before an error still leaves the
                            // list. Uses saveSetName because saveSetToDelete may already be null.
                            if (_modelSelector.RemotingClientInstance.SaveSetServerManager.GetSaveSetList().FirstOrDefault(r => r.SaveSetName == saveSetName && r.Status != SaveSetStatus.Deleting) == null)
                            {
                                var saveSetViewModel = _modelSelector.SaveSetList.FirstOrDefault(s => (s.SaveSetName == saveSetName));
                                if (saveSetViewModel != null)
                                {
                                    _modelSelector.SaveSetList.Remove(saveSetViewModel);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // The list is left as it is if the service cannot be reached.
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores its argument and checks the current state: the filtered view must have items, a
        /// save set must be selected and not Suspended, and no transfer may be active or pending.
        /// </summary>
        bool CanProcessSaveSet(string saveSetName)
        {
            return !SaveSetsView.View.IsEmpty && CurrentSaveSet != null && CurrentSaveSet.Status != SaveSetStatus.Suspended && !_modelSelector.CheckActiveOrPendingTransfer();
        }

        private void CancelView()
        {
            // Reloading the planning parameters discards unsaved edits on the selected save set
            // before leaving for the dashboard.
            if (CurrentSaveSet != null && CurrentSaveSet.BackupPlanification != null)
            {
                CurrentSaveSet.BackupPlanification.ReloadParams();
            }

            // To reset all edits
            _modelSelector.GotoDashboard();
        }

        /// <summary>
        /// Items that are not SaveSetViewModel are hidden. With ShowNotCompleted off, save sets
        /// without a last backup and those whose last backup has a warning are hidden;
        /// ShowCompleted off hides succeeded last backups and ShowNotDone off hides ones with an
        /// error. Example: with only ShowCompleted false, just save sets whose last backup
        /// succeeded disappear.
        /// </summary>
        protected virtual bool SaveSetFilter(object o)
        {
            var saveset = o as SaveSetViewModel;
            if (saveset == null)
                return false;

            if (!_showNotCompleted)
            {
                if (saveset.LastBackupInfo == null)
                    return false;
            }

            if (saveset.LastBackupInfo != null)
            {
                if (!_showNotCompleted && saveset.LastBackupInfo.Warning)
                    return false;
                if (!_showCompleted && saveset.LastBackupInfo.Succeeded)
                    return false;
                if (!_showNotDone && saveset.LastBackupInfo.Error)
                    return false;
            }

            return true;
        }

        private void RefreshFilters()
        {
            // Without a view only the flag changes.
            if (SaveSetsView != null)
                SaveSetsView.View.Filter = SaveSetFilter;
        }

        /// <summary>
        /// Modifier l'ordre des JDD dans la liste.
        /// </summary>
        /// <param name="saveSetName">Nom du jdd a remonter.</param>
        private void SaveSetPriorityUp(string saveSetName)
        {
            // Nothing is reordered while any save set reports a pending transfer.
            if (SaveSets.Any(saveSet => saveSet.CheckPendingTransfer()))
                return;

            var currentSaveSet = SaveSets.FirstOrDefault(s => (s.SaveSetName == saveSetName));
            if (currentSaveSet == null)
                return;

            // Swaps with the neighbour one place higher: with the current save set at 3, the item
            // at 2 becomes 3, then the current one becomes 2. The loop must run first because its
            // filter reads currentSaveSet.BackupOrder lazily while iterating.
            foreach (var s in SaveSets.Where(s => s.BackupOrder == currentSaveSet.BackupOrder - 1))
                s.BackupOrder++;
            currentSaveSet.BackupOrder--;

            SaveSetsView.View.Refresh();
            UpdatePriorities();
            LogPriority();
        }

        /// <summary>
        /// Modifier l'ordre des JDD dans la liste.
        /// </summary>
        /// <param name="saveSetName">Nom du jdd a redescendre.</param>
        private void SaveSetPriorityDown(string saveSetName)
        {
            if (SaveSets.Any(saveSet => saveSet.CheckPendingTransfer()))
                return;

            var currentSaveSet = SaveSets.FirstOrDefault(s => (s.SaveSetName == saveSetName));
            if (currentSaveSet == null)
                return;

            // Mirror of SaveSetPriorityUp: at order 2, the item at 3 moves to 2 and this one to 3;
            // Refresh re-sorts the view before the new orders are sent and logged.
            foreach (var s in SaveSets.Where(s => s.BackupOrder == currentSaveSet.BackupOrder + 1))
                s.BackupOrder--;
            currentSaveSet.BackupOrder++;

            SaveSetsView.View.Refresh();
            UpdatePriorities();
            LogPriority();
        }

        /// <summary>
        /// Pushes every local BackupOrder, plus StorageType, to the matching remote save set, both
        /// on its info object and on the remote object; save sets the client cannot find are
        /// skipped. Covers all save sets, not only the ones that moved.
        /// </summary>
        protected void UpdatePriorities()
        {
            foreach (var savesetViewModel in SaveSets)
            {
                var remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(savesetViewModel.SaveSetId);
                if (remotingSaveSet != null)
                {
                    var ssInfo = remotingSaveSet.GetSaveSetInfo();
                    ssInfo.BackupOrder = savesetViewModel.BackupOrder;
                    ssInfo.StorageType = savesetViewModel.StorageType;
                    remotingSaveSet.BackupOrder = savesetViewModel.BackupOrder;
                    remotingSaveSet.SetSaveSetInfo(ssInfo);
                }
            }
        }

        private void LogPriority()
        {
            // Logs the whole priority list after each move, for example SaveSets = [{A, 1}, {B,
            // 2}], sorted by BackupOrder.
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.SaveSetsPrioritiesChanged, GetPriorityContext());
        }

        private object GetPriorityContext()
        {
            return
                new
                {
                    SaveSets = SaveSets
                        .OrderBy(s => s.BackupOrder)
                        .Select(s => new{SaveSetName = s.SaveSetName, Priority = s.BackupOrder}).ToArray()
                };
        }

        #endregion

        #region Overrides of ViewModelBase

        public override void OnExit()
        {
            // Detaching the filter stops the view from calling this model's SaveSetFilter after
            // the screen is left; a later RefreshFilters would attach it again.
            if (SaveSetsView.View != null)
                SaveSetsView.View.Filter = null;
        }

        #endregion
    }
}
