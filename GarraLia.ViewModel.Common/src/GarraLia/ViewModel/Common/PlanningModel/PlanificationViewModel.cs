/*
 * Drives the scheduling dialog for one save set. It loads the set's schedule tasks from the
 * remoting server into TasksList, and lets the user add, modify and delete them through
 * ScheduleViewModel dialogs. TasksList begins with a row built from no task, standing for manual
 * runs, whose MaxSnapshot mirrors the save set's SnapshotDeletionDelay preference; the rows after
 * it wrap server tasks. Closing with OK calls Save, which runs CheckData, stores the preference,
 * removes the manual task when its snapshot count dropped to zero, and sends the custom tasks. Any
 * other close calls ReloadParams, which rebuilds TasksList from the server and drops unsaved
 * edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.Utils.Extensions.Core;
using GarraLia.RemotingSharedLib.Remoting;


namespace GarraLia.ViewModel.Common.PlanningModel
{
    public class PlanificationViewModel : OptionsViewModel, IDialogViewModel, IDialogWindowController
    {
        #region Properties utilisées

        private bool _isStandByDate;
        private bool _isStandByTime;
        /// <summary>
        /// Gives access to the remoting client and dashboard, and is handed on to every
        /// ScheduleViewModel the commands open.
        /// </summary>
        private readonly IViewModelSelector _modelSelector;
        /// <summary>
        /// Save set being planned; when null, no server read happens, the list holds only the
        /// manual row, and delete and snapshot-reduction prompts are skipped.
        /// </summary>
        private SaveSetViewModelBase _linkedSaveSet;
        /// <summary>
        /// Server handle of the linked save set, fetched by SaveSetId in ReloadParams and the
        /// LinkedSaveSet setter; Save, SetSaveSetPreferencesValues and GetActionContext act on it.
        /// </summary>
        private IRemotingSaveSet _remotingSaveSet;
        private ScheduleTaskViewModel _selectedTask;
        private ObservableCollection<ScheduleTaskViewModel> _tasksList;
        private bool _isBackupOffline;

        /// <summary>
        /// Created on first read and reused afterwards, with CanAddTask deciding whether it is
        /// enabled and AddTask as its action.
        /// </summary>
        public ICommand AddTaskCommand
        {
            get
            {
                if (_addTaskCommand == null)
                {
                    _addTaskCommand = new GarroTiaCommandDelegate(HistoryCommand.AddSchedule.ToString());
                    _addTaskCommand.CanExecuteTargets += CanAddTask;
                    _addTaskCommand.ExecuteTargets += AddTask;
                }
                return _addTaskCommand;
            }
        }

        /// <summary>
        /// The manual row added by InitValues counts too, so with it present at most nine custom
        /// tasks can exist; at ten rows the command is disabled.
        /// </summary>
        private bool CanAddTask()
        {
            return TasksList.Count < 10;
        }

        /// <summary>
        /// No CanExecute handler is attached, so the command stays enabled; ModifyTask returns on
        /// its own when no row is current.
        /// </summary>
        public ICommand ModifyTaskCommand
        {
            get
            {
                if (_modifyTaskCommand == null)
                {
                    _modifyTaskCommand = new GarroTiaCommandDelegate(HistoryCommand.ModifySchedule.ToString());
                    _modifyTaskCommand.ExecuteTargets += ModifyTask;
                }
                return _modifyTaskCommand;
            }
        }

        public ICommand DeleteTaskCommand
        {
            get
            {
                if (_deleteTaskCommand == null)
                {
                    _deleteTaskCommand = new GarroTiaCommandDelegate(HistoryCommand.DeleteSchedule.ToString());
                    _deleteTaskCommand.CanExecuteTargets += CanDeleteTask;
                    _deleteTaskCommand.ExecuteTargets += DeleteTask;
                }
                return _deleteTaskCommand;
            }
        }

        /// <summary>
        /// Only a selected custom task can go, and never so that zero custom tasks remain beside a
        /// manual row keeping 0 snapshots. E.g. one custom task with manual MaxSnapshot 0 gives
        /// false, two give true, and one with manual MaxSnapshot 5 gives true. With no manual row
        /// both lifted comparisons are false, so the result is false.
        /// </summary>
        private bool CanDeleteTask()
        {
            if (SelectedTask != null && SelectedTask.IsCustomTask)
            {
                if (TasksList.Count(t => t.IsCustomTask) > 1 && TasksList.FirstOrDefault(t => !t.IsCustomTask)?.MaxSnapshot == 0)
                {
                    return true;
                }
                if (TasksList.Count(t => t.IsCustomTask) >= 1 && TasksList.FirstOrDefault(t => !t.IsCustomTask)?.MaxSnapshot > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Opens ScheduleViewModel in Add mode with no task; only a true dialog result adds a row,
        /// which then becomes the view's current item.
        /// </summary>
        private void AddTask()
        {
            var task = new ScheduleViewModel(_modelSelector, null, ScheduleTaskEditMode.Add);

            if (GetService<IDialogService>().Show(task) == true)
            {
                // OldMaxSnapshot starts at 0, so CheckData never treats the new row as reduced.
                // Order takes the count before insertion, e.g. 3 with the manual row and two
                // custom tasks listed, placing it last under the Order sort.
                var taskModel = new ScheduleTaskViewModel(task.ScheduleTask, 0) { ScheduleTask = { Order = TasksList.Count } };
                TasksList.Add(taskModel);
                CollectionViewSource.GetDefaultView(TasksList).MoveCurrentTo(taskModel);
            }
        }

        /// <summary>
        /// Edits the current item of the default view, not SelectedTask. On OK the dialog's task is
        /// assigned back through the ScheduleTask setter so the row's descriptions and snapshot
        /// text refresh.
        /// </summary>
        private void ModifyTask()
        {
            var taskModel = CollectionViewSource.GetDefaultView(TasksList).CurrentItem as ScheduleTaskViewModel;
            if (taskModel == null)
            {
                return;
            }

            var vmToBeModified = new ScheduleViewModel(_modelSelector, taskModel.ScheduleTask, ScheduleTaskEditMode.Modify);
            if (GetService<IDialogService>().Show(vmToBeModified) == true)
            {
                taskModel.ScheduleTask = vmToBeModified.ScheduleTask;
            }
        }

        /// <summary>
        /// Removes the view's current row; with a linked save set the user must answer Yes twice,
        /// and a No at either prompt leaves the list unchanged.
        /// </summary>
        private void DeleteTask()
        {
            var currentSubTask = CollectionViewSource.GetDefaultView(TasksList).CurrentItem as ScheduleTaskViewModel;
            if (currentSubTask == null)
            {
                return;
            }

            if (_linkedSaveSet != null)
            {
                var dialogService = GetService<IDialogService>();
                if (dialogService.ShowMessage(Strings.planification_task_delete_confirm, Strings.delete, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
                {
                    return;
                }
                if (dialogService.ShowMessage(Strings.planification_task_delete_confirm2, Strings.delete, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Closes the gap in Order: with orders 0,1,2,3 and row 1 removed, 2 and 3 become 1 and
            // 2, keeping AddTask's count-based order last. Refresh re-applies the Order sort.
            TasksList.Remove(currentSubTask);
            foreach (ScheduleTaskViewModel task in TasksList.Where(tsk => tsk.Order > currentSubTask.Order))
            {
                task.Order--;
            }
            CollectionViewSource.GetDefaultView(TasksList).Refresh();
        }

        #endregion

        #region Properties servant à l'affichage dans la fenêtre

        /// <summary>
        /// Replaced only by InitValues, which gives each load a new collection and therefore a new
        /// default view.
        /// </summary>
        public ObservableCollection<ScheduleTaskViewModel> TasksList
        {
            get
            {
                return _tasksList;
            }

            private set
            {
                SetProperty(ref _tasksList, value, "TasksList");
            }
        }

        public ScheduleTaskViewModel SelectedTask
        {
            get
            {
                return _selectedTask;
            }

            set
            {
                SetProperty(ref _selectedTask, value, "SelectedTask");
            }
        }

        /// <summary>
        /// This setter and the IsStandByTime setter raise PropertyChanged on every assignment, even
        /// when the value is unchanged.
        /// </summary>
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
            get
            {
                return _linkedSaveSet;
            }

            // Refetches the server handle by SaveSetId but leaves TasksList as it is; ReloadParams
            // is what rebuilds the list.
            set
            {
                _linkedSaveSet = value;
                _remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(_linkedSaveSet.SaveSetId);
            }
        }

        public bool IsBackupOffline
        {
            get
            {
                return _isBackupOffline;
            }

            set
            {
                SetProperty(ref _isBackupOffline, value, "IsBackupOffline");
            }
        }
        #endregion

        private bool _isValid = true;
        private GarroTiaCommandDelegate _addTaskCommand;
        private GarroTiaCommandDelegate _modifyTaskCommand;
        private GarroTiaCommandDelegate _deleteTaskCommand;

        /// <summary>
        /// The save set is stored in the field directly, not through LinkedSaveSet; ReloadParams
        /// then fetches the server handle and fills the list. The OK button returns true and is the
        /// default, Cancel returns false.
        /// </summary>
        public PlanificationViewModel(IViewModelSelector modelSelector, SaveSetViewModelBase linkedSaveSet) : base(modelSelector)
        {
            _modelSelector = modelSelector;
            _linkedSaveSet = linkedSaveSet;

            Buttons = new[]
            {
                new DialogButton { Text = Strings.messageBox_ok, DialogResult = true, IsDefault = true },
                new DialogButton { Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true }
            };

            ReloadParams();
        }

        #region Methodes génériques chargées du chargement de la View
        /// <summary>
        /// Without a linked save set the list stays empty, so InitValues leaves only the manual
        /// row. Also called when the dialog closes without OK, discarding unsaved edits.
        /// </summary>
        public void ReloadParams()
        {
            var taskList = new List<IScheduleTask>();
            if (_linkedSaveSet != null)
            {
                _remotingSaveSet = _modelSelector.RemotingClientInstance.GetRemotingSaveSet(_linkedSaveSet.SaveSetId);
                taskList = _remotingSaveSet.GetScheduleTasks().ToList();
            }

            InitValues(taskList);
        }

        /// <summary>
        /// Enregistre les temps de planification
        /// </summary>
        public bool Save()
        {
            var dialogService = GetService<IDialogService>();
            // CheckData may show prompts; a failed check or a declined prompt returns false before
            // anything is written.
            _isValid = CheckData();

            if (!_isValid)
            {
                return false;
            }

            // The manual row's snapshot count is stored in the save set preferences before the
            // task list is sent.
            SetSaveSetPreferencesValues();
            var scheduleTasks = TasksList.Where(task => task.IsCustomTask).Select(tskModel => tskModel.ScheduleTask).ToList();
            // Matches the manual row only when its count was lowered all the way to 0, e.g.
            // OldMaxSnapshot 7 to 0; 7 to 3 does not match. That case removes the server's manual
            // task by its shared id.
            ScheduleTaskViewModel manualTask = TasksList.FirstOrDefault(task => (task.OldMaxSnapshot > task.MaxSnapshot && !task.IsCustomTask) && task.MaxSnapshot == 0);

            try
            {
                if (manualTask != null)
                {
                    _remotingSaveSet.DeleteScheduledTask(SharedConstants.ManualTaskId);
                }

                // Only custom tasks are sent, possibly none; the save set view and, when present,
                // the dashboard are then refreshed.
                _remotingSaveSet.SetScheduleTasks(scheduleTasks);
                _linkedSaveSet.Refresh();
                _modelSelector.DashBoardViewModel?.Refresh();

                return true;
            }
            catch (CommunicationLostException)
            {
                // A lost connection gets a warning and other failures an error dialog; both fall
                // through to false, which makes OnClosing keep the dialog open.
                dialogService.ShowMessage(Strings.wait_connectionLost, Strings.schedule_options, MessageBoxButton.OK, MessageType.Warning);
            }
            catch (Exception ex)
            {
                dialogService.ShowError(ex);
            }

            return false;
        }
        #endregion

        #region Methodes utilisées par les fonctions Save Option / Save / Close Error

        /// <summary>
        /// Passes every task while stand-by is off. Otherwise a task without a time passes, and one
        /// with a time passes only when IsOutOfRange returns true for the stand-by start and
        /// finish.
        /// </summary>
        private bool CheckScheduleTime(IScheduleTask task, IRemotingServerApplicationPref pref)
        {
            if (!pref.IsStandByTime)
            {
                return true;
            }
            return task.ScheduleTime == null || task.ScheduleTime.Value.IsOutOfRange(pref.StandByStartTime, pref.StandByFinishTime);
        }

        public bool CheckData()
        {
            var dialogService = GetService<IDialogService>();
            var pref = _modelSelector.RemotingClientInstance.ServerApplicationPref;
            // Here returnValue marks a found error, so its being true leads to a false result.
            var returnValue = false;

            // Reset Error
            foreach (var di in TasksList)
            {
                // Clears flags left by a previous attempt so only the current error is
                // highlighted.
                di.HasError = false;
            }

            // Only the first failing custom task is flagged, even when several fail.
            IScheduleTask invalidTask =
                TasksList.Where(task => task.IsCustomTask).Select(tskModel => tskModel.ScheduleTask).FirstOrDefault(t => !CheckScheduleTime(t, pref));
            if (invalidTask != null)
            {
                ScheduleTaskViewModel taskModel = TasksList.First(tskModel => tskModel.IsCustomTask && tskModel.ScheduleTask.Id == invalidTask.Id);
                if (taskModel != null)
                {
                    taskModel.HasError = true;
                    returnValue = true;
                }
            }

            if (returnValue)
            {
                // Shows the stand-by window in the constant "c" format and stops the save.
                dialogService.ShowMessage(string.Format(Strings.planification_task_time_error, pref.StandByStartTime.ToString("c"), pref.StandByFinishTime.ToString("c")),
                Strings.planification_task_time_error_title, MessageBoxButton.OK, MessageType.Warning);
                return false;
            }

            if (_linkedSaveSet != null)
            {
                // Rows whose count was lowered since loading; rows added in this session start at
                // OldMaxSnapshot 0 and never appear. The query is re-evaluated by each Any.
                IEnumerable<ScheduleTaskViewModel> tasks = TasksList.Where(task => task.OldMaxSnapshot > task.MaxSnapshot);
                if (tasks.Any())
                {
                    // One prompt covers reductions to 0, another reductions that stay above 0;
                    // both can appear, and anything but Yes at either cancels saving.
                    if (tasks.Any(task => task.MaxSnapshot == 0) &&
                        dialogService.ShowMessage(Strings.planification_custom_task_snapshotMin_warning, Strings.warning, MessageBoxButton.YesNo, MessageType.Question) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                    if (tasks.Any(task => task.MaxSnapshot > 0) &&
                        dialogService.ShowMessage(Strings.planification_task_snapshotMax_warning, Strings.warning, MessageBoxButton.YesNo, MessageType.Question) != MessageBoxResult.Yes)
                    {
                        return false;
                    }
                }

            }

            return true;
        }

        ///<summary>Return a context containing the associated data</summary>
        public override object GetActionContext()
        {
            // Without a server handle there is no context; OnClosing passes the result to
            // UserActionSerializer.
            if (_remotingSaveSet == null)
            {
                return null;
            }

            IRemotingServerApplicationPref pref = _modelSelector.RemotingClientInstance.ServerApplicationPref;
            // Stand-by times and the shutdown flag come from the server preferences, IsStandByTime
            // from this view model, and Tasks holds each custom row's own context, leaving out the
            // manual row.
            return new
            {
                SaveSetName = LinkedSaveSet?.SaveSetName,
                IsStandByTime,
                StandByStartTime = pref.StandByStartTime,
                StandByFinishTime = pref.StandByFinishTime,
                ShutDown = pref.ShutdownComputerPostTasks,
                Tasks = TasksList.Where(task => task.IsCustomTask).Select(s => s.GetActionContext()).ToArray()
            };
        }

        /// <summary>
        /// Initialise les valeurs affichées dans la vue à partir
        /// </summary>
        public void InitValues(List<IScheduleTask> scheduleTasksList)
        {
            TasksList = new ObservableCollection<ScheduleTaskViewModel>();
            int maxSnapshot = LinkedSaveSet?.RemotingSaveSet.SaveSetPreferences.SnapshotDeletionDelay ?? 0;
            // The manual row goes first. Its OldMaxSnapshot is the save set's
            // SnapshotDeletionDelay, or 0 with no save set; its MaxSnapshot equals that when
            // linked and is 7 otherwise, e.g. no save set gives old 0 and current 7.
            var firstTask = new ScheduleTaskViewModel(null, maxSnapshot) { MaxSnapshot = LinkedSaveSet != null ? maxSnapshot : 7 };
            TasksList.Add(firstTask);

            foreach (IScheduleTask task in scheduleTasksList)
            {
                // Each server task's own MaxSnapshot becomes its OldMaxSnapshot baseline for
                // CheckData.
                TasksList.Add(new ScheduleTaskViewModel(task, task.MaxSnapshot));
            }

            MoveFirstTask();
        }

        /// <summary>
        /// Caps the manual row at 60 snapshots: above that the user is asked, OK sets both old and
        /// current counts to 60 and returns true, Cancel returns false. E.g. 90 becomes 60, and
        /// since OldMaxSnapshot drops too, CheckData asks nothing about a reduction. An exception
        /// is shown and still yields true.
        /// </summary>
        public bool TestMaxSnapshots()
        {
            var dialogService = GetService<IDialogService>();
            try
            {
                ScheduleTaskViewModel task = TasksList.FirstOrDefault(t => !t.IsCustomTask);
                if (task?.OldMaxSnapshot > 60)
                {
                    if (dialogService.ShowMessage(string.Format(Strings.planification_task_oldsnapshotMax_warning, 60), Strings.warning, MessageBoxButton.OKCancel, MessageType.Question)
                        == MessageBoxResult.OK)
                    {
                        task.OldMaxSnapshot = 60;
                        task.MaxSnapshot = 60;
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
            // Added for Unit Test
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Calls from another thread are re-run synchronously on the application
                // dispatcher.
                Application.Current.Dispatcher.Invoke(() => MoveFirstTask());
                return;
            }

            // The manual row is inserted first with the default Order 0, so the search stops on
            // it.
            ICollectionView view = CollectionViewSource.GetDefaultView(TasksList);

            // bug en cours de chargement des sauvegardes : TasksList.Count == 0
            if (TasksList.Count > 0)
            {
                // Il y a forcément un élément d'ordre = 0 
                // le Count inclus la tâche manuelle
                view.MoveCurrentTo(TasksList.FirstOrDefault(t => t.Order == 0));
            }

            // Each InitValues call creates a new collection, so this sort lands on a fresh default
            // view instead of stacking on an old one.
            view.SortDescriptions.Add(new SortDescription("Order", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Copies the manual row's MaxSnapshot into SnapshotDeletionDelay, assigns the preferences
        /// back and persists them with SavePreferences.
        /// </summary>
        private void SetSaveSetPreferencesValues()
        {
            ISaveSetPreferences prefs = _remotingSaveSet.SaveSetPreferences;
            prefs.SnapshotDeletionDelay = TasksList.First(task => !task.IsCustomTask).MaxSnapshot;
            _remotingSaveSet.SaveSetPreferences = prefs;
            _remotingSaveSet.SavePreferences();
        }

        #endregion

        #region IDialogViewModel Members

        public string DialogTitle { get; set; }
        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
            // Selectionne la premiere ligne avant affichage du tableau, afin de montrer la selection à l'utilisateur
            if (TasksList.Count > 0)
            {
                // Selectionne le premier élément de la list si il y en a un 
                CollectionViewSource.GetDefaultView(TasksList).MoveCurrentToFirst();
            }
        }
        public void OnClose(bool? result)
        {
        }

        /// <summary>
        /// OK runs Save, and a false result sets Cancel so the dialog stays open with the user's
        /// edits. On success the change is recorded as a PlanifyBackup user action and a
        /// SaveSetSchedulerUpdated information event, with empty name and no id when unlinked.
        /// RefreshSchedulerConfig runs on the OK path whether or not saving worked.
        /// </summary>
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result == true)
            {
                if (!Save())
                {
                    e.Cancel = true;
                }
                else
                {
                    // Add Event
                    UserActionSerializer.AddUserAction(ModelSelector.RemotingClientInstance, UserActionType.PlanifyBackup, GetActionContext());

                    var evt = new ApplicationEvent
                    {
                        ReportId = string.Empty,
                        EventType = ApplicationEventType.SaveSetSchedulerUpdated,
                        Timestamp = DateTime.Now,
                        SaveSetName = _linkedSaveSet != null ? _linkedSaveSet.SaveSetName : string.Empty,
                        SaveSetId = _linkedSaveSet?.SaveSetId,
                        Severity = ApplicationEventSeverity.Information,
                        Message = string.Empty
                    };
                    _modelSelector.RemotingClientInstance.AddEvent(evt);
                }

                _linkedSaveSet?.RefreshSchedulerConfig();
            }
            else
            {
                ReloadParams();
            }
        }

        #endregion

        #region IDialogWindowController Members

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        /// <summary>
        /// Window sizing is fixed here: no resizing or maximizing, a minimum width of 850 and a
        /// maximum height of 550.
        /// </summary>
        public bool CanResize => false;

        public bool CanClose => true;

        public bool CanMaximize => false;

        public bool CanMinimize { get; }

        public double Width { get; set; }
        public double MinWidth => 850;
        public double MaxWidth { get; }
        public double Height { get; set; }
        public double MinHeight { get; }
        public double MaxHeight => 550;
        #endregion
    }
}
