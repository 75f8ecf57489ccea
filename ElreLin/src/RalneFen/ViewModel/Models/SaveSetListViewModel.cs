/*
 * Backs a sorted, filterable list of save sets and the commands that act on them, with derived
 * classes supplying the operation type. The constructor wraps the save set collection in a
 * CollectionViewSource sorted by BackupOrder and filtered by SaveSetFilter; the three Show flags
 * feed that filter. The view's current item is the selection, and the current item's
 * SelectedBackup changes are forwarded to OnSelectedBackupChanged. Deleting and reprioritising
 * change BackupOrder values locally, then UpdatePriorities pushes every order to the remote save
 * set objects and a user action is logged.
 */
namespace RalneFen.ViewModel.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;

    using GarroTia.Common.ViewModel;
    using GarroTia.Common.Service;
    using GarroTia.RemotingSharedLib.Business;
    using GarroTia.ViewModel.Common;
    using GarroTia.ViewModel.Common.Data.SaveSets;
    using System.Threading.Tasks;
    using GarroTia.RemotingSharedLib.Exceptions;
    using GarroTia.Utils.Extensions.ComponentModel;
    using GarroTia.Common.Utils.Collections;
    using GarroTia.RemotingSharedLib;

    /// <summary>
    /// Has two constructors: the parameterless one leaves SaveSetsView null, and CurrentSaveSet and
    /// RefreshFilters check for that, while the priority commands, CanProcessSaveSet and CancelView
    /// do not.
    /// </summary>
    public abstract class SaveSetListViewModel : ViewModelBase
    {
        private SaveSets _saveSets;
        /// <summary>
        /// Gives access to the remoting client, the shared SaveSetList and view navigation; the
        /// parameterless constructor leaves it null.
        /// </summary>
        protected IViewModelSelector _modelSelector = null;

        /// <summary>
        /// Set by each derived class; IsBackup is true only when it returns OperationType.Backup.
        /// </summary>
        public abstract OperationType Operation
        {
            get;
        }

        private GarroTiaCommandDelegate _cancelCommand;
        private GarroTiaCommandDelegate<string> _deleteCommand;
        private GarroTiaCommandDelegate<string> _saveSetPriorityUpCommand;
        private GarroTiaCommandDelegate<string> _saveSetPriorityDownCommand;
        private GarroTiaCommandDelegate _completedCommand;
        private GarroTiaCommandDelegate _notCompletedCommand;
        private GarroTiaCommandDelegate _notDoneCommand;


        protected SaveSetListViewModel()
        {
        }

        protected SaveSetListViewModel(IViewModelSelector modelselector, SaveSets savesets)
        {
            _modelSelector = modelselector;
            _saveSets = savesets;

            // The view is created over the same collection object held in _saveSets, so items
            // added to or removed from it show up in the view.
            SaveSetsView = new CollectionViewSource { Source = savesets };
            // Sorting ascending on BackupOrder puts order 1 at the top, which is the order the
            // priority up and down commands edit.
            SaveSetsView.SortDescriptions.Add(new SortDescription("BackupOrder", ListSortDirection.Ascending));
            SaveSetsView.View.Filter = new Predicate<object>(SaveSetFilter);
            // The first Planned save set becomes the initial selection, and none is selected if no
            // set is Planned; the explicit cast throws if that item is not a SaveSetViewModel.
            CurrentSaveSet = (SaveSetViewModel)savesets.FirstOrDefault(saveset => saveset.Status == SaveSetStatus.Planned);
        }

        public bool IsBackup
        {
            get
            {
                return (Operation == OperationType.Backup);
            }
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

        public virtual CollectionViewSource SaveSetsView
        {
            get; set;
        }

        /// <summary>
        /// All three filter flags start true, so every SaveSetViewModel is shown until a flag is
        /// cleared.
        /// </summary>
        private bool _showCompleted = true;

        /// <summary>
        /// Each Show setter reapplies the filter before raising PropertyChanged, so bindings see
        /// the list already refiltered.
        /// </summary>
        public bool ShowCompleted
        {
            get { return _showCompleted; }
            set 
            { 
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
                _showNotDone = value;
                RefreshFilters();
                OnPropertyChanged("ShowNotDone");
            }
        }

        /// <summary>
        /// The selection lives in the view's current item, not in a field, so moving the view's
        /// cursor elsewhere changes this property too; with no view the getter returns null and the
        /// setter does nothing.
        /// </summary>
        public virtual SaveSetViewModel CurrentSaveSet
        {
            get
            {
                if (SaveSetsView == null)
                {
                    return null;
                }

                return SaveSetsView.View.CurrentItem as SaveSetViewModel;
            }
            set
            {
                if (SaveSetsView != null)
                {
                    // The handler is moved from the old current item to the new one, so only the
                    // selected save set can trigger OnSelectedBackupChanged.
                    SaveSetViewModel ss = SaveSetsView.View.CurrentItem as SaveSetViewModel;

                    if (ss != null)
                    {
                        ss.PropertyChanged -= CurrentSaveSet_PropertyChanged;
                    }

                    // PropertyChanged is raised after the move, so listeners reading
                    // CurrentSaveSet get the new item.
                    SaveSetsView.View.MoveCurrentTo(value);
                    this.OnPropertyChanged("CurrentSaveSet");

                    if (value != null)
                    {
                        value.PropertyChanged += CurrentSaveSet_PropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a SelectedBackup change on the current save set into a call to the overridable
        /// hook; other property changes are ignored.
        /// </summary>
        private void CurrentSaveSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedBackup")
            {
                OnSelectedBackupChanged();
            }
        }

        /// <summary>
        /// Each command property builds its delegate on the first get and returns that same
        /// instance afterwards, so handlers are attached once.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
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

        /// <summary>
        /// Moves the named save set one place earlier in the backup order, showing a wait cursor
        /// while it runs.
        /// </summary>
        public ICommand SaveSetPriorityUpCommand
        {
            get
            {
                if (_saveSetPriorityUpCommand == null)
                {
                    _saveSetPriorityUpCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.SaveSetPriorityUp.ToString());
                    _saveSetPriorityUpCommand.ShowWaitCursor = true;
                    _saveSetPriorityUpCommand.ExecuteTargets += SaveSetPriorityUp;
                    // Enabled only when the name matches a set whose BackupOrder is above 1; for
                    // example a set at order 1 is already first and cannot move up.
                    _saveSetPriorityUpCommand.CanExecuteTargets += (string saveSetname) =>
                    {
                        SaveSetViewModelBase saveSet = SaveSets.FirstOrDefault(s => s.SaveSetName == saveSetname);
                        if (saveSet == null)
                        {
                            return false;
                        }
                        return (saveSet.BackupOrder > 1);
                    };
                }

                return _saveSetPriorityUpCommand;
            }
        }

        /// <summary>
        /// Moves the named save set one place later in the backup order.
        /// </summary>
        public ICommand SaveSetPriorityDownCommand
        {
            get
            {
                if (_saveSetPriorityDownCommand == null)
                {
                    _saveSetPriorityDownCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.SaveSetPriorityUp.ToString());
                    _saveSetPriorityDownCommand.ShowWaitCursor = true;
                    _saveSetPriorityDownCommand.ExecuteTargets += SaveSetPriorityDown;
                    _saveSetPriorityDownCommand.CanExecuteTargets += (string saveSetname) =>
                    {
                        SaveSetViewModelBase saveSet = SaveSets.FirstOrDefault(s => s.SaveSetName == saveSetname);
                        if (saveSet == null)
                        {
                            return false;
                        }

                        // Enabled only when the set's order is below the number of save sets; with
                        // three sets, a set at order 3 is last and cannot move down.
                        return (saveSet.BackupOrder < SaveSets.Count && saveSet.BackupOrder != SaveSets.Count);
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
                    _completedCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.SaveSetStatusCompleted.ToString());
                    _completedCommand.ExecuteTargets += () => 
                    {

                    };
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
                    _notCompletedCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.SaveSetStatusNotCompleted.ToString());
                    _notCompletedCommand.ExecuteTargets += () =>
                    {

                    };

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
                    _notDoneCommand = new GarroTiaCommandDelegate<string>(HistoryCommand.SaveSetStatusNotDone.ToString());
                    _notDoneCommand.ExecuteTargets += () =>
                    {

                    };

                }

                return _notDoneCommand;
            }
        }


        /// <summary>
        /// Lets derived classes change the selection through the CurrentSaveSet setter, so the
        /// PropertyChanged handler is moved as well.
        /// </summary>
        protected void SelectSaveSet(SaveSetViewModel saveSet)
        {
            CurrentSaveSet = saveSet;
        }

        /// <summary>
        /// Called whenever the selected save set raises a SelectedBackup change; derived classes
        /// override it to react.
        /// </summary>
        protected virtual void OnSelectedBackupChanged()
        {

        }

        /// <summary>
        /// Deletes the named save set after two Yes answers, runs the remote delete on a background
        /// task, then closes the gap in BackupOrder, pushes the new orders, logs the deletion and
        /// disposes the view model.
        /// </summary>
        private async void DeleteSaveSet(string saveSetName)
        {
            // If no save set has that name, nothing is asked and nothing is deleted.
            SaveSetViewModelBase saveSetToDelete = SaveSets.FirstOrDefault(s => s.SaveSetName == saveSetName);

            if (saveSetToDelete != null)
            {
                // Demande de confirmation
                IDialogService dialogService = GetService<IDialogService>();

                string message = String.Format(Strings.msg_deletesaveset_confirm, saveSetToDelete.SaveSetName);

                // Both dialogs must return Yes; a No at either one ends the method with no change.
                if (dialogService.ShowMessage(message, Strings.msg_deletesaveset_confirm_title, 
                    MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes)
                {
                    // Demande de confirmation supplémentaire
                    if (dialogService.ShowMessage(Strings.msg_deletesaveset_reconfirm, Strings.msg_deletesaveset_confirm_title,
                    MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes)
                    {
                        ICursorService cursorService = GetService<ICursorService>();

                        using (cursorService.ShowWaitCursor())
                        {
                            try
                            {
                                // Suppression déplacée dans le serveur
                                await Task.Factory.StartNew(() => 
                                {
                                    // Only this remote call runs off the calling thread; the list
                                    // updates after the await continue on the awaiting context.
                                    _modelSelector.RemotingClientInstance.DeleteSaveSet(saveSetToDelete.SaveSetId, saveSetToDelete.SaveSetName);
                                });

                                // Suppression dans la liste des sauvegardes dans la vue
                                _modelSelector.SaveSetList.Remove(saveSetToDelete);

                                // Every set after the deleted one moves up by one to close the
                                // gap; deleting order 2 of 4 turns orders 3 and 4 into 2 and 3.
                                foreach (var ss in _modelSelector.SaveSetList.Where(s => s.BackupOrder > saveSetToDelete.BackupOrder))
                                {
                                    ss.BackupOrder--;
                                }
                                // Sends the renumbered orders of all save sets to their remote
                                // objects.
                                UpdatePriorities();

                                // Records a Status event of Information severity for the deleted
                                // save set.
                                _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                                {
                                    ReportId = String.Empty,
                                    EventType = ApplicationEventType.Status,
                                    Timestamp = DateTime.Now,
                                    SaveSetName = saveSetToDelete.SaveSetName,
                                    SaveSetId = saveSetToDelete.SaveSetId,
                                    Severity = ApplicationEventSeverity.Information,
                                    Message = String.Empty
                                });

                                UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.DeleteSaveSet, new { name = saveSetToDelete.SaveSetName, id = saveSetToDelete.SaveSetId });
                                _modelSelector.RemotingClientInstance.SendUserLog();

                                // Destruction du modèle devenu inutile
                                saveSetToDelete.DisposeIfNotNull();
                                // From here saveSetToDelete is null, so a failure in the remaining
                                // steps skips the error event in the catch block but still shows
                                // the error dialog.
                                saveSetToDelete = null;

                                // When the last save set is gone, the view switches to the new
                                // save set wizard.
                                if (_modelSelector.SaveSetList.Count == 0)
                                {
                                    _modelSelector.GotoView(_modelSelector.CreateSaveSetWizardViewModel(), MenuItems.NewSaveSet);
                                }

                                // saveSetToDelete is null at this point, so the view's current
                                // item is moved to null.
                                CurrentSaveSet = (SaveSetViewModel)saveSetToDelete;
                            }
                            catch (Exception ex)
                            {
                                // Logs an Error event carrying the exception message, but only
                                // while the reference has not yet been cleared.
                                if (saveSetToDelete != null)
                                {
                                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                                    {
                                        ReportId = String.Empty,
                                        EventType = ApplicationEventType.Status,
                                        Timestamp = DateTime.Now,
                                        SaveSetName = saveSetToDelete.SaveSetName,
                                        SaveSetId = saveSetToDelete.SaveSetId,
                                        Severity = ApplicationEventSeverity.Error,
                                        Message = ex.Message
                                    });
                                }

                                dialogService.ShowError(ex, Strings.msg_deletesaveset_Error, Strings.msg_deletesaveset_Error_title);

                                // On a suspended save set error the statuses are refreshed through
                                // _saveSets.UpdateSaveSetsStatus(false).
                                if (ex is SuspendedSaveSetException)
                                {
                                    _saveSets.UpdateSaveSetsStatus(false);
                                }
                            }
                            finally
                            {
                                try
                                {
                                // Runs whether the delete succeeded or failed: if the server no
                                // longer lists a save set with this name outside the Deleting
                                // status, any view model still holding that name is removed from
                                // SaveSetList.
                                if (_modelSelector.RemotingClientInstance.SaveSetServerManager.GetRemotingSaveSets()
                                    .FirstOrDefault(r => r.Value.SaveSetName == saveSetName && r.Value.Status != SaveSetStatus.Deleting).Value == null)
                                {
                                    // Check if viewmodel existe still (it happens)
                                    var saveSetVM = _modelSelector.SaveSetList.Where(s => s.SaveSetName == saveSetName).FirstOrDefault();

                                    if (saveSetVM != null)
                                    {
                                        _modelSelector.SaveSetList.Remove(saveSetVM);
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
            }
        }

        /// <summary>
        /// Decides from the current selection, not from the name passed in: it needs a non-empty
        /// view, a selected set that is not Suspended and no active or pending transfer.
        /// </summary>
        private bool CanProcessSaveSet(string saveSetName)
        {
            return (!SaveSetsView.View.IsEmpty && CurrentSaveSet != null && CurrentSaveSet.Status != SaveSetStatus.Suspended && !_modelSelector.CheckActiveOrPendingTransfer());
        }

        /// <summary>
        /// Reloads the selected set's planning parameters, so unsaved edits are dropped, then
        /// returns to the dashboard.
        /// </summary>
        private void CancelView()
        {
            // Replacer les paramètres de l'ancien backupSaveSet
            if (CurrentSaveSet != null && CurrentSaveSet.BackupPlanification != null)
            {
                CurrentSaveSet.BackupPlanification.ReloadParams();
            }

            _modelSelector.GotoDashboard();
        }

        /// <summary>
        /// Returns false for anything that is not a SaveSetViewModel; the outcome flags are checked
        /// against LastBackupInfo.
        /// </summary>
        protected virtual bool SaveSetFilter(object o)
        {
            SaveSetViewModel ssVM = o as SaveSetViewModel;

            if (ssVM == null)
            {
                return false;
            }
     
            // Sets that have never run count as not completed, so clearing ShowNotCompleted hides
            // both them and sets whose last backup raised a warning.
            if (!_showNotCompleted && ssVM.LastBackupInfo == null)
            {
                return false;
            }

            // Each flag hides only its own outcome: with ShowCompleted false, a set whose last
            // backup Succeeded is hidden while one with an Error stays visible.
            if (ssVM.LastBackupInfo != null)
            {
                if (!_showNotCompleted && ssVM.LastBackupInfo.Warning)
                {
                    return false;
                }
                if (!_showCompleted && ssVM.LastBackupInfo.Succeeded)
                {
                    return false;
                }
                if (!_showNotDone && ssVM.LastBackupInfo.Error)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Setting Filter again makes the view run SaveSetFilter over every item with the current
        /// flag values.
        /// </summary>
        private void RefreshFilters()
        {
            if (SaveSetsView != null)
            {
                SaveSetsView.View.Filter = new System.Predicate<object>(this.SaveSetFilter);
            }
        }

        /// <summary>
        /// Removes this instance's filter delegate from the view when the view model is left.
        /// </summary>
        public override void OnExit()
        {
            if (SaveSetsView != null && SaveSetsView.View != null)
            {
                SaveSetsView.View.Filter = null;
            }
        }

        /// <summary>
        /// Swaps the named set with the one just before it; a set at order 3 goes to 2 and the set
        /// at 2 goes to 3.
        /// </summary>
        private void SaveSetPriorityUp(string saveSetName)
        {
            // Nothing changes while any save set has a pending transfer.
            if (SaveSets.Any(saveSet => saveSet.CheckPendingTransfer()))
            {
                return;
            }

            SaveSetViewModelBase currentSaveSet = SaveSets.FirstOrDefault(s => s.SaveSetName == saveSetName);

            if (currentSaveSet == null)
            {
                return;
            }

            // The neighbour is shifted before the current set is decremented; in the other order
            // both sets would share the new value and the loop would shift the current set back.
            foreach (var saveSet in SaveSets.Where(s => s.BackupOrder == currentSaveSet.BackupOrder - 1))
            {
                saveSet.BackupOrder++;
            }
            currentSaveSet.BackupOrder--;

            // The view sorts again on the changed BackupOrder values.
            SaveSetsView.View.Refresh();

            UpdatePriorities();
            // Logs the full order of every save set after the change.
            LogPriority();
        }

        /// <summary>
        /// Writes each save set's BackupOrder and StorageType back to its remote object, both in
        /// its SaveSetInfo and in its BackupOrder property.
        /// </summary>
        protected void UpdatePriorities()
        {
            foreach (var saveset in SaveSets)
            {
                // Save sets with no remote object for their id are skipped.
                IRemotingSaveSet remoteSaveSetServer = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(saveset.SaveSetId);

                if (remoteSaveSetServer != null)
                {
                    SaveSetInfo ssInfo = remoteSaveSetServer.GetSaveSetInfo();
                    ssInfo.BackupOrder = saveset.BackupOrder;
                    ssInfo.StorageType = saveset.StorageType;
                    remoteSaveSetServer.BackupOrder = saveset.BackupOrder;
                    remoteSaveSetServer.SetSaveSetInfo(ssInfo);
                }
            }
        }

        /// <summary>
        /// Swaps the named set with the one just after it, with the same pending transfer guard as
        /// SaveSetPriorityUp.
        /// </summary>
        private void SaveSetPriorityDown(string saveSetName)
        {
            if (SaveSets.Any(saveSet => saveSet.CheckPendingTransfer()))
            {
                return; // Saveset update while executing a save set is not allowed
            }

            SaveSetViewModelBase currentSaveSet = SaveSets.FirstOrDefault(s => s.SaveSetName == saveSetName);

            if (currentSaveSet == null)
            {
                return;
            }

            // As in SaveSetPriorityUp, the neighbour at order + 1 is shifted before the current
            // set is incremented.
            foreach (var saveSet in SaveSets.Where(s => s.BackupOrder == currentSaveSet.BackupOrder + 1))
            {
                saveSet.BackupOrder--;
            }
            currentSaveSet.BackupOrder++;

            SaveSetsView.View.Refresh();

            UpdatePriorities();
            LogPriority();
        }

        private void LogPriority()
        {
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance,
                UserActionType.ChangeSaveSetPriority, GetPriorityContext());
        }

        /// <summary>
        /// Builds an object whose savesets array lists each name and its BackupOrder, sorted from
        /// order 1 upward.
        /// </summary>
        private object GetPriorityContext()
        {
            return new
            {
                savesets= SaveSets.OrderBy(s => s.BackupOrder).Select(s => new 
                { 
                    name = s.SaveSetName, 
                    priority = s.BackupOrder 
                }).ToArray()
            };
        }

    }

    /// <summary>
    /// Ties the item's expanded state to its check state.
    /// </summary>
    class SearchResultItemViewModel : SearchResultItemViewModelBase
    {
        public SearchResultItemViewModel(SearchViewModelBase parent, string saveSetName, SearchResultItem item)
            : base(parent, saveSetName, item)
        {
            
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Checking an item expands it and unchecking collapses it, after the base class has
            // raised the change.
            if (propertyName == "IsChecked")
            {
                IsExpanded = IsChecked;
            }
        }
    }
}
