/*
 * A WPF multi-binding converter that turns a save set and a task id into that task's schedule
 * description. It looks the id up in the save set's backup planning task list.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using GarraLia.RemotingSharedLib;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.PlanningModel;

namespace ElreLin.ViewModel.Models
{
    /// <summary>
    /// Convert task Id in task name
    /// </summary>
    public class TaskConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns Binding.DoNothing when there are not exactly two values, the first is unset,
            // or the second is not a Guid. The target then keeps its current value.
            if (values.Length != 2 || values[0] == DependencyProperty.UnsetValue || !(values[1] is Guid))
            {
                return Binding.DoNothing;
            }
            var saveSet = values[0] as SaveSetViewModel;
            // The second value is known to be a Guid here.
            var taskId = (Guid)values[1];
            if (saveSet == null) return null;
            // A task without a ScheduleTask is compared as SharedConstants.ManualTaskId, so
            // passing that id matches the manual entry.
            var scheduleTask = saveSet.BackupPlanification.TasksList.FirstOrDefault(p => (p.ScheduleTask?.Id ?? SharedConstants.ManualTaskId) == taskId);
            if(scheduleTask == null) return null;
            return scheduleTask.ScheduleTypeDescription;
        }

        /// <summary>
        /// Conversion is one-way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
