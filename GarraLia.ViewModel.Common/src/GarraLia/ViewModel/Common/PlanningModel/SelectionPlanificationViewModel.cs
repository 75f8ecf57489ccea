using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// Asks which schedule a manual backup of a save set runs under: one of its scheduled tasks,
    /// or the manual entry (a null ScheduleTask) when the save set keeps manual snapshots.
    /// </summary>
    public class SelectionPlanificationViewModel : ViewModelBase, IDialogViewModel
    {
        private ScheduleTaskViewModel _selectedTask;

        public SelectionPlanificationViewModel(IViewModelSelector modelSelector, SaveSetViewModelBase saveSet)
        {
            var remotingSaveSet = modelSelector.RemotingClientInstance.GetRemotingSaveSet(saveSet.SaveSetId);
            int manualRetention = remotingSaveSet.SaveSetPreferences.SnapshotDeletionDelay;

            TasksList = new ObservableCollection<ScheduleTaskViewModel>();
            if (manualRetention > 0)
            {
                TasksList.Add(new ScheduleTaskViewModel(null, manualRetention) { MaxSnapshot = manualRetention });
            }
            foreach (IScheduleTask task in remotingSaveSet.GetScheduleTasks().OrderBy(t => t.Order))
            {
                TasksList.Add(new ScheduleTaskViewModel(task, task.MaxSnapshot));
            }
            _selectedTask = TasksList.FirstOrDefault();

            Buttons = new[] { DialogButton.OK, DialogButton.Cancel };
        }

        public ObservableCollection<ScheduleTaskViewModel> TasksList { get; }

        public ScheduleTaskViewModel SelectedTask
        {
            get { return _selectedTask; }
            set { SetProperty(ref _selectedTask, value, "SelectedTask"); }
        }

        #region IDialogViewModel

        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // OK needs a chosen entry.
            if (result == true && SelectedTask == null)
            {
                e.Cancel = true;
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion
    }
}
