/*
 * Wraps one schedule task for display and editing; with a null task it stands for the save set's
 * preference entry that PlanificationViewModel places first. IsCustomTask, fixed at construction,
 * decides whether MaxSnapshot, Order and Status work on the task or fall back to local values. For
 * the preference entry the descriptions give a fixed manual text and an empty summary.
 * OldMaxSnapshot keeps the count the entry was created with, so the owner can detect a reduced
 * snapshot count.
 */
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using System.Windows;


namespace GarroTia.ViewModel.Common.PlanningModel
{
    public class ScheduleTaskViewModel : ViewModelBase
    {
        private RemotingSharedLib.Business.SaveSetContent.IScheduleTask _task;
        private int _maxSnapshot;
        private int _order;
        private bool _hasError;

        public ScheduleTaskViewModel(RemotingSharedLib.Business.SaveSetContent.IScheduleTask task, int maxSnapshots)
        {
            _task = task;
            IsCustomTask = _task != null;

            // OldMaxSnapshot records the starting count. Only the preference entry stores that
            // count in _maxSnapshot, because a custom task's count is read from the task.
            OldMaxSnapshot = maxSnapshots;
            if (!IsCustomTask)
                _maxSnapshot = maxSnapshots;
        }

        public string ScheduleTypeDescription
        {
            get
            {
                if (!IsCustomTask)
                {
                    return Resources.Strings.schedule_Manually;
                }
                string scheduleType = Resources.Strings.schedule_allDays;
                // Any frequency not listed keeps the all-days text.
                switch (_task.Frequency)
                {
                    case TaskFrequency.Daily:
                        scheduleType = Resources.Strings.schedule_allDays;
                        break;
                    case TaskFrequency.Weekly:
                        scheduleType = Resources.Strings.schedule_allWeek;
                        break;
                    case TaskFrequency.Monthly:
                        scheduleType = Resources.Strings.schedule_allMonth;
                        break;
                    case TaskFrequency.Continued:
                        scheduleType = Resources.Strings.schedule_continuously;
                        break;
                    default:
                        break;
                }
                return scheduleType;
            }
        }

        public string ScheduleSpanDescription
        {
            get
            {
                return GetSummary();
            }
        }

        public bool IsCustomTask { get; }

        public int MaxSnapshot
        {
            get { return IsCustomTask ? _task.MaxSnapshot : _maxSnapshot; }
            set
            {
                // The value is written through to the task only for a custom task, and only when
                // SetProperty reports that the local field changed.
                if(SetProperty(ref _maxSnapshot, value) && IsCustomTask)
                    _task.MaxSnapshot = value;
            }
        }

        public int OldMaxSnapshot { get; set; }
        
        public string MaxSnapshotText
        {
            get
            {
                // The snapshot count is inserted into the resource text, so the text follows
                // MaxSnapshot.
                return string.Format(Resources.Strings.stateform_conservefiles, MaxSnapshot);
            }
        }

        /// <summary>
        /// Enable or disable scheduleTask
        /// </summary>
        public bool Status
        {
            get
            {
                // The preference entry always reads as enabled.
                return !IsCustomTask || _task.Suspended == false;
            }
            set
            {
                // Disabling asks for confirmation, and No returns before the task or the
                // notification changes; enabling needs no confirmation.
                if (value == false)
                {
                    // si tache existante, demande confirmation de la désactivation
                    if (GetService<IDialogService>().ShowMessage(Resources.Strings.planification_task_disable_confirm, Resources.Strings.planification_disable, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                // Suspended is stored as the inverse of Status.
                _task.Suspended = value == false;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Execution time priority. Zero is priority
        /// </summary>
        public int Order
        {
            get
            {
                return IsCustomTask ? _task.Order : _order;
            }
            set
            {
                if (IsCustomTask)
                    _task.Order = value;
                else
                    _order = value;
                OnPropertyChanged("Order");
            }
        }

        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public RemotingSharedLib.Business.SaveSetContent.IScheduleTask ScheduleTask
        {
            get { return _task; }
            set
            {
                // Replacing the task also raises change for every property derived from it, so
                // bound descriptions and snapshot text update.
                _task = value;
                OnPropertyChanged("ScheduleTask");
                OnPropertyChanged("ScheduleSpanDescription");
                OnPropertyChanged("ScheduleTypeDescription");
                OnPropertyChanged("MaxSnapshot");
                OnPropertyChanged("MaxSnapshotText");
            }
        }

        public bool ExecuteTaskImmediately { get; set; }

        private string GetSummary()
        {
            string summary = string.Empty;
            if (!IsCustomTask)
            {
                return summary;
            }

            // The summary text comes entirely from the task itself.
            return _task.GetSummary();
        }
        
        /// <summary>
        /// Get action context for elements to display in log file
        /// </summary>
        /// <returns></returns>
        public override object GetActionContext()
        {
            // Reads ScheduleTask directly, so this needs a custom task; PlanificationViewModel
            // calls it only for custom entries.
            return new 
            {
                Order,
                ScheduleSpanDescription,
                ScheduleTask.CreationDate,
                ScheduleTask.Frequency,
                ScheduleTask.Suspended
            };
        }
    }
}
