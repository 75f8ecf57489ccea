using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// Dialog adding or changing one schedule task: the kind of schedule (daily, weekly, monthly,
    /// continued), its days or frequency and its time. The task given is only changed when the
    /// dialog closes with OK; in Add mode a new task is made then. ScheduleTask gives the result.
    /// </summary>
    public class ScheduleViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly IViewModelSelector _modelSelector;
        private readonly ScheduleTaskEditMode _editMode;
        private WithDaysOptionsViewModel _selectedScheduleItem;
        private TimeSpan _scheduleTime;

        public ScheduleViewModel(IViewModelSelector modelSelector, IScheduleTask task, ScheduleTaskEditMode editMode)
        {
            _modelSelector = modelSelector;
            _editMode = editMode;
            ScheduleTask = task;
            ScheduleItems = ScheduleItemFactory.ScheduleTypeData();

            if (task == null)
            {
                _selectedScheduleItem = ScheduleItems[0];
            }
            else
            {
                _selectedScheduleItem = ScheduleItems.First(item => item.Frequency == task.Frequency);
                Reload(_selectedScheduleItem, task);
                // No time means midnight, as in the task's cron.
                _scheduleTime = task.ScheduleTime ?? TimeSpan.Zero;
            }

            DialogTitle = editMode == ScheduleTaskEditMode.Add ? Strings.newschedule_title : Strings.schedule_modifytask;
            Buttons = new[]
            {
                new DialogButton { Text = Strings.messageBox_ok, DialogResult = true, IsDefault = true },
                new DialogButton { Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true }
            };
        }

        public ScheduleItemCollection ScheduleItems { get; }

        public WithDaysOptionsViewModel SelectedScheduleItem
        {
            get { return _selectedScheduleItem; }
            set { SetProperty(ref _selectedScheduleItem, value, "SelectedScheduleItem"); }
        }

        /// <summary>
        /// Time of day of the run; not used by continued schedules.
        /// </summary>
        public TimeSpan ScheduleTime
        {
            get { return _scheduleTime; }
            set { SetProperty(ref _scheduleTime, value, "ScheduleTime"); }
        }

        public IScheduleTask ScheduleTask { get; private set; }

        /// <summary>
        /// Writes the choices into the task (a new one in Add mode) and returns it.
        /// </summary>
        public IScheduleTask ApplyChanges()
        {
            IScheduleTask task = _editMode == ScheduleTaskEditMode.Add || ScheduleTask == null ? new ScheduleTask() : ScheduleTask;
            task.Frequency = SelectedScheduleItem.Frequency;
            task.ScheduleSpan = SelectedScheduleItem.ScheduleSpan;
            task.ScheduleTime = SelectedScheduleItem.Frequency == TaskFrequency.Continued ? (TimeSpan?)null : ScheduleTime;
            ScheduleTask = task;
            return task;
        }

        /// <summary>
        /// Sets every property marked with ReloadParameters from the task's property it names.
        /// </summary>
        private static void Reload(WithDaysOptionsViewModel item, IScheduleTask task)
        {
            foreach (var property in item.GetType().GetProperties())
            {
                foreach (ReloadParametersAttribute attribute in property.GetCustomAttributes(typeof(ReloadParametersAttribute), true))
                {
                    property.SetValue(item, typeof(IScheduleTask).GetProperty(attribute.TaskPropertyName).GetValue(task));
                }
            }
        }

        #region IDialogViewModel

        public string DialogTitle { get; }

        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result != true)
            {
                return;
            }
            if (!SelectedScheduleItem.IsValid)
            {
                GetService<IDialogService>().ShowMessage(Strings.schedule_plan_error, Strings.schedule_plan_error_title, MessageBoxButton.OK, MessageType.Warning);
                e.Cancel = true;
                return;
            }
            ApplyChanges();
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion
    }
}
