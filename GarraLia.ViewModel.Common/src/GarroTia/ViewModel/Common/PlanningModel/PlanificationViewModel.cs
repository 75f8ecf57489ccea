/*
 * Edits the scheduled tasks of a save set in a dialog with OK and Cancel buttons. TasksList begins
 * with one non-custom entry that holds the save set's snapshot deletion delay, followed by the
 * custom tasks read from the remoting save set. The commands add, modify or delete entries through
 * the collection's default view, whose current item is the selection and which is sorted by Order.
 * On OK, OnClosing calls Save, which validates with CheckData, writes the delay to the save set
 * preferences and then sends the custom tasks with their run-now flags; a failed save keeps the
 * dialog open. On Cancel, ReloadParams rebuilds the list from the server and discards the edits.
 */
using GarroTia.Common.Service;
using GarroTia.RemotingClient;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
namespace GarroTia.ViewModel.Common.PlanningModel
{
    public class PlanificationViewModel : OptionsViewModel, IDialogViewModel
    {
        private bool _isStandByDate;
        private bool _isStandByTime;
        private readonly IViewModelSelector _modelSelector;
        private SaveSetViewModelBase _linkedSaveSet;
        /// <summary>
        /// Remoting handle of the linked save set, fetched by id in ReloadParams and the
        /// LinkedSaveSet setter. Save, SetSaveSetPreferencesValues and GetActionContext work
        /// through it, and it stays null when there is no linked save set.
        /// </summary>
        private IRemotingSaveSet _remotingSaveSet;
        private ScheduleTaskViewModel _selectedTask;
        private ObservableCollection<ScheduleTaskViewModel> _tasksList;

        #region Commands

        private GarroTiaCommandDelegate _addTaskCommand;
        public ICommand AddTaskCommand
        {
            get
            {
                // The command is created on first read and reused afterwards, named after its
                // history command; CanAddTask decides whether it can run.
                if (_addTaskCommand == null)
                {
                    _addTaskCommand = new GarroTiaCommandDelegate(HistoryCommand.AddSubTask.ToString());
                    _addTaskCommand.CanExecuteTargets += CanAddTask;
                    _addTaskCommand.ExecuteTargets += AddTask;
                }
                return _addTaskCommand;
            }
        }

        private bool CanAddTask()
        {
            // The count includes the non-custom preference entry, so adding stops once the list
            // holds ten entries, that is nine custom tasks.
            return TasksList.Count < 10;
        }

        private GarroTiaCommandDelegate _modifyTaskCommand;
        public ICommand ModifyTaskCommand
        {
            get
            {
                if (_modifyTaskCommand == null)
                {
                    _modifyTaskCommand = new GarroTiaCommandDelegate(HistoryCommand.ModifySubTask.ToString());
                    _modifyTaskCommand.ExecuteTargets += ModifyTask;
                }
                return _modifyTaskCommand;
            }
        }

        private GarroTiaCommandDelegate _deleteTaskCommand;
        public ICommand DeleteTaskCommand
        {
            get
            {
                if (_deleteTaskCommand == null)
                {
                    _deleteTaskCommand = new GarroTiaCommandDelegate(HistoryCommand.DeleteSubTask.ToString());
                    _deleteTaskCommand.ExecuteTargets += DeleteTask;
                }
                return _deleteTaskCommand;
            }
        }


        private void AddTask()
        {
            // Opens the task editor in Add mode with no task; only a true dialog result commits
            // anything.
            ScheduleViewModel scheduleViewModel = new ScheduleViewModel(_modelSelector, null, ScheduleTaskEditMode.Add);
            bool? result = GetService<IDialogService>().Show(scheduleViewModel);
            if (result == true)
            {
                // Order is the current count, which places the new task after all others: with the
                // preference entry and two custom tasks (orders 0 to 2) the new one gets 3. Its
                // old snapshot count is 0, so CheckData's reduction warning cannot fire for it.
                ScheduleTaskViewModel tsk = new ScheduleTaskViewModel(scheduleViewModel.ScheduleTask, 0)
                {
                    ScheduleTask = { Order = TasksList.Count },
                    ExecuteTaskImmediately = scheduleViewModel.ExecuteTaskImmediately
                };
                TasksList.Add(tsk);
                // Making the new entry the view's current item selects it, and the current item is
                // what ModifyTask and DeleteTask act on.
                CollectionViewSource.GetDefaultView(TasksList).MoveCurrentTo(tsk);
            }
        }

        private void ModifyTask()
        {
            // The selection comes from the default view's current item rather than SelectedTask;
            // with nothing selected the command does nothing.
            ScheduleTaskViewModel tsk = CollectionViewSource.GetDefaultView(TasksList).CurrentItem as ScheduleTaskViewModel;
            if (tsk == null)
            {
                return;
            }
            ScheduleViewModel scheduleViewModel = new ScheduleViewModel(_modelSelector, tsk.ScheduleTask, ScheduleTaskEditMode.Modify);
            scheduleViewModel.ExecuteTaskImmediately = tsk.ExecuteTaskImmediately;
            bool? result = GetService<IDialogService>().Show(scheduleViewModel);
            // Only a true result copies back the edited task and run-now flag; the ScheduleTask
            // setter then raises change for the dependent descriptions.
            if (result == true)
            {
                tsk.ScheduleTask = scheduleViewModel.ScheduleTask;
                tsk.ExecuteTaskImmediately = scheduleViewModel.ExecuteTaskImmediately;
            }
        }

        private void DeleteTask()
        {
            ScheduleTaskViewModel currentSubTask = CollectionViewSource.GetDefaultView(TasksList).CurrentItem as ScheduleTaskViewModel;
            // The preference entry is not custom, so it can never be deleted here.
            if (currentSubTask == null || !currentSubTask.IsCustomTask)
            {
                return;
            }

            // With a linked save set, deletion needs two Yes answers in a row, and a No to either
            // leaves the list untouched; without one no confirmation is asked.
            if (_linkedSaveSet != null)
            {
                IDialogService dialogService = GetService<IDialogService>();
                if (dialogService.ShowMessage(Resources.Strings.planification_task_delete_confirm, Resources.Strings.delete, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
                {
                    return;
                }
                if (dialogService.ShowMessage(Resources.Strings.planification_task_delete_confirm2, Resources.Strings.delete, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            TasksList.Remove(currentSubTask);

            // Later tasks shift down by one to keep orders contiguous: deleting order 2 from 0, 1,
            // 2, 3 turns 3 into 2. Refresh then re-applies the Order sort to the view.
            foreach (ScheduleTaskViewModel tsk in TasksList.Where(tsk => tsk.Order > currentSubTask.Order))
            {
                tsk.Order--;
            }
            CollectionViewSource.GetDefaultView(TasksList).Refresh();
        }

        #endregion

        public ObservableCollection<ScheduleTaskViewModel> TasksList
        {
            get { return _tasksList; }
            private set
            {
                SetProperty(ref _tasksList, value);
            }
        }

        public ScheduleTaskViewModel SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                SetProperty(ref _selectedTask, value);
            }
        }

        public bool IsStandByDate
        {
            get
            {
                return _isStandByDate;
            }
            set
            {
                _isStandByDate = value;
                OnPropertyChanged("IsStandByDate");
            }
        }

        public bool IsStandByTime
        {
            get
            {
                return _isStandByTime;
            }
            set
            {
                _isStandByTime = value;
                OnPropertyChanged("IsStandByTime");
            }
        }

        public SaveSetViewModelBase LinkedSaveSet
        {
            get { return _linkedSaveSet; }
            set
            {
                // The setter reads SaveSetId, so the value must not be null; the remoting save set
                // is fetched again so later saves go to the new save set.
                _linkedSaveSet = value;
                // Keep remoting instance of level
                _remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(_linkedSaveSet.SaveSetId);
            }
        }

        public bool HasTaskToExecuteImmediately
        {
            get
            {
                // True when any entry, custom or not, has its run-now flag set.
                return TasksList.Any(tskModel => tskModel.ExecuteTaskImmediately);
            }
        }

        public PlanificationViewModel(IViewModelSelector modelSelector, SaveSetViewModelBase linkedSaveSet)
            : base(modelSelector)
        {
            _modelSelector = modelSelector;
            _linkedSaveSet = linkedSaveSet;

            // OK returns true and is the default button, Cancel returns false; OnClosing acts on
            // that result.
            Buttons = new[]
                      {
                          new DialogButton { Text = Resources.Strings.messageBox_ok, DialogResult = true, IsDefault = true },
                          new DialogButton { Text = Resources.Strings.messageBox_cancel, DialogResult = false, IsCancel = true }
                      };

            // Runs after _modelSelector and _linkedSaveSet are set, because loading reads both.
            ReloadParams();
        }

        public void ReloadParams()
        {
            List<IScheduleTask> scheduleTasksList = new List<IScheduleTask>();
            // Without a linked save set the task list stays empty, so only the preference entry is
            // shown.
            if (_linkedSaveSet != null)
            {
                _remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(_linkedSaveSet.SaveSetId);
                scheduleTasksList = _remotingSaveSet.GetScheduleTasks().ToList();
            }
            InitValues(scheduleTasksList);
        }

        private bool _isValid = true;

        /// <summary>
        /// Save planification parameters to the linked saveSet.
        /// Returns true when saved.
        /// </summary>
        public bool Save()
        {
            IDialogService dialogService = GetService<IDialogService>();
            // Validation runs first and may show dialogs; a false result stops before anything is
            // written.
            _isValid = CheckData();
            if (!_isValid)
            {
                return false;
            }
            // Set linked saveSet settings
            SetSaveSetPreferencesValues();

            // Only custom tasks are sent, keyed by their task object with the run-now flag as
            // value. The preference entry has already been stored by SetSaveSetPreferencesValues,
            // outside the try.
            Dictionary<IScheduleTask, bool> tskExecuteNow = TasksList.Where(task => task.IsCustomTask).ToDictionary(tskModel => tskModel.ScheduleTask,
                tskModel => tskModel.ExecuteTaskImmediately);

            // A lost connection shows an information message and any other exception the error
            // dialog; both paths return false, so OnClosing keeps the dialog open.
            try
            {
                _remotingSaveSet.SetScheduleTasks(tskExecuteNow);
                _linkedSaveSet.Refresh();
                _modelSelector.DashBoardViewModel?.Refresh();
                return true;
            }
            catch (CommunicationLostException)
            {
                dialogService.ShowMessage(Resources.Strings.wait_connectionLost, Resources.Strings.schedule_options, MessageBoxButton.OK, MessageType.Information);
            }
            catch (Exception ex)
            {
                dialogService.ShowError(ex);
            }

            return false;
        }

        private bool CheckScheduleTime(IScheduleTask task, IServerApplicationPref pref)
        {
            // A task passes when the server has no stand-by window or the task has no schedule
            // time; otherwise IsOutOfRange against the server's stand-by start and finish decides.
            if (!pref.IsStandByTime)
            {
                return true;
            }
            if (task.ScheduleTime != null)
            {
                return task.ScheduleTime.Value.IsOutOfRange(pref.StandByStartTime, pref.StandByFinishTime);
            }
            return true;
        }

        public bool CheckData()
        {
            IDialogService dialogService = GetService<IDialogService>();
            IServerApplicationPref pref = _modelSelector.RemotingClientInstance.ApplicationPreferences.Server;
            bool displayMessage = false;

            // Error marks from an earlier check are cleared before validating again.
            foreach (ScheduleTaskViewModel tsk in TasksList)
            {
                tsk.HasError = false;
            }

            // Schedule periods
            IScheduleTask invalidTask = TasksList.Where(task => task.IsCustomTask).Select(tskModel => tskModel.ScheduleTask).FirstOrDefault(t => !this.CheckScheduleTime(t, pref));
            // Only the first custom task that fails the stand-by check is marked. It is then found
            // by Id among the custom entries so its row can show HasError.
            if (invalidTask != null)
            {
                ScheduleTaskViewModel tskModelInError =
                    TasksList.First(tskModel => tskModel.IsCustomTask && tskModel.ScheduleTask.Id == invalidTask.Id);
                if (tskModelInError != null)
                {
                    tskModelInError.HasError = true;
                    displayMessage = true;
                }
            }

            if (displayMessage)
            {
                // The message shows the stand-by window with both bounds formatted with "c", and
                // validation fails.
                dialogService.ShowMessage(string.Format(Resources.Strings.planification_task_time_error, pref.StandByStartTime.ToString("c"), pref.StandByFinishTime.ToString("c")),
                    Resources.Strings.planification_task_time_error_title, MessageBoxButton.OK, MessageType.Information);
                return false;
            }

            // Snapshot changes after saveset creation. Warn the user to adapt his choices
            if (_linkedSaveSet != null)
            {
                // Any entry whose snapshot count is now lower than when it was loaded triggers a
                // Yes/No warning, and any answer but Yes fails validation. For example, an entry
                // loaded with 30 and set to 14 raises it. This check runs only with a linked save
                // set.
                if (TasksList.Any(task => task.OldMaxSnapshot > task.MaxSnapshot)
                    && dialogService.ShowMessage(Resources.Strings.planification_task_snapshotMax_warning, Resources.Strings.warning, MessageBoxButton.YesNo, MessageType.Question) != MessageBoxResult.Yes
                )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Get action context for elements to display in log file
        /// </summary>
        /// <returns></returns>
        public override object GetActionContext()
        {
            // Without a remoting save set there is nothing to log, and null is returned.
            if (_remotingSaveSet == null)
            {
                return null;
            }
            IApplicationPreferences applicationPreferences = _remotingSaveSet.ApplicationPreferences;
            // The log context combines the save set name, this view model's IsStandByTime, the
            // server's stand-by window and shutdown flag from the save set's preferences, and each
            // custom task's own context.
            return new
            {
                SaveSetName = LinkedSaveSet?.SaveSetName,
                IsStandByTime,
                applicationPreferences.Server.StandByStartTime,
                applicationPreferences.Server.StandByFinishTime,
                applicationPreferences.Server.ShutdownComputerPostTasks,
                Tasks = TasksList.Where(task => task.IsCustomTask).Select(s => s.GetActionContext()).ToArray(),
            };
        }

        public void InitValues(List<IScheduleTask> scheduleTasksList)
        {
            // A new collection gets a new default view, so MoveFirstTask sets up selection and
            // sort on it afresh.
            TasksList = new ObservableCollection<ScheduleTaskViewModel>();

            // First task = Save preferences
            int maxSnapshots = LinkedSaveSet?.RemotingSaveSet.SaveSetPreferences.SnapshotDeletionDelay ?? 7;
            // The preference entry has no task, so its snapshot count and Order of 0 live in its
            // own fields. The count is the linked save set's SnapshotDeletionDelay, or 7 without a
            // linked save set. Each custom task uses its own MaxSnapshot as the old value for
            // CheckData's comparison.
            ScheduleTaskViewModel tskGlobal = new ScheduleTaskViewModel(null, maxSnapshots)
            {
                MaxSnapshot = maxSnapshots
            };
            TasksList.Add(tskGlobal);
            // Custom tasks
            foreach (IScheduleTask task in scheduleTasksList)
            {
                // Add to list 
                TasksList.Add(new ScheduleTaskViewModel(task, task.MaxSnapshot));
            }
            // Move first task = scheduler general preferences
            MoveFirstTask();
        }

        /// <summary>
        /// Change Max snapshot value if necessary
        /// </summary>
        /// <returns></returns>
        public bool TestMaxSnapshots()
        {
            IDialogService dialogService = GetService<IDialogService>();
            try
            {
                // Only the preference entry is checked. Above 60 the user is asked: OK lowers both
                // its old and current counts to 60 and returns true, Cancel returns false. At or
                // below 60, with no such entry, or after an exception shown as an error, the
                // result is true.
                ScheduleTaskViewModel tskStandard = TasksList.FirstOrDefault(t => !t.IsCustomTask);
                if (tskStandard?.OldMaxSnapshot > 60)
                {
                    if (dialogService.ShowMessage(string.Format(Resources.Strings.planification_task_oldsnapshotMax_warning, 60), Resources.Strings.warning, MessageBoxButton.OKCancel, MessageType.Question) == MessageBoxResult.OK)
                    {
                        // Change max snapshot value in linked SaveSet
                        tskStandard.OldMaxSnapshot = 60;
                        tskStandard.MaxSnapshot = 60;
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                dialogService.ShowError(ex);
            }
            return true;
        }

        private void MoveFirstTask()
        {
            // Collection views are bound to the UI thread, so a call from another thread is run
            // again there synchronously through the dispatcher.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(MoveFirstTask);
                return;
            }
            ICollectionView view = CollectionViewSource.GetDefaultView(TasksList);
            if (TasksList.Count > 0)
            {
                // The preference entry is added first with Order 0, so it is the entry selected
                // here.
                view.MoveCurrentTo(TasksList.FirstOrDefault(t => t.Order == 0));
            }
            // This sort is why Refresh after a deletion and OnShow's first item follow the
            // execution order.
            view.SortDescriptions.Add(new SortDescription("Order", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Update save set planification parameters
        /// </summary>
        private void SetSaveSetPreferencesValues()
        {
            ISaveSetPreferences prefSaveSet = _remotingSaveSet.SaveSetPreferences;
            // The delay comes from the preference entry's MaxSnapshot. The preferences are then
            // assigned back to the save set and persisted with SavePreferences.
            prefSaveSet.SnapshotDeletionDelay = TasksList.First(task => !task.IsCustomTask).MaxSnapshot;

            _remotingSaveSet.SaveSetPreferences = prefSaveSet;
            _remotingSaveSet.SavePreferences();
        }


        #region IDialogViewModel

        public string DialogTitle { get; set; }
        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
            // Select first element
            if (TasksList.Count > 0)
            {
                // With the Order sort in place, the first item is the one with the lowest Order.
                CollectionViewSource.GetDefaultView(TasksList).MoveCurrentToFirst();
            }
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // On close, save pending scheduleTask
            if (result == true)
            {
                // A failed save sets e.Cancel, which leaves the dialog open with the user's edits.
                if (!Save())
                {
                    e.Cancel = true;
                }
                else
                {
                    // After a successful save, the change is logged as a user action with
                    // GetActionContext, and an information event for the task is added.
                    UserActionSerializer.AddUserAction(ModelSelector.RemotingClientInstance, UserActionType.EditScheduleTasks, GetActionContext());
                    // Add to application events
                    _modelSelector.RemotingClientInstance.AddEvent(new ApplicationEvent()
                    {
                        ReportId = string.Empty,
                        EventType = ApplicationEventType.Task,
                        Timestamp = DateTime.Now,
                        SaveSetName = LinkedSaveSet != null ? LinkedSaveSet.SaveSetName : string.Empty,
                        SaveSetId = LinkedSaveSet?.SaveSetId,
                        Severity = ApplicationEventSeverity.Information,
                        Message = string.Empty,
                    });
                }

                // Runs on every OK, whether or not the save succeeded.
                _linkedSaveSet?.RefreshSchedulerConfig();
            }
            else
            {
                // If cancelled, restore saved user informations
                ReloadParams();
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // Raises CloseRequested with the given result for any subscriber.
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        #endregion // IDialogViewModel
    }
}
