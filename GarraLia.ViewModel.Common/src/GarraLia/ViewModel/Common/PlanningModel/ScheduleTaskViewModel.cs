/*
 * Wraps one IScheduleTask as a row of the planning list. A null task makes the row the manual
 * entry: IsCustomTask is false, MaxSnapshot and Order live in local fields, and descriptions,
 * Status and OptimiseStorageSpace return fixed values. For a custom row the same properties read
 * and write the task itself. OldMaxSnapshot keeps the count given at creation so
 * PlanificationViewModel can detect reductions.
 */
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ViewModel.Common.PlanningModel
{
  public class ScheduleTaskViewModel : ViewModelBase
  {
    private IScheduleTask _task;
    private int _maxSnapshot;
    private int _order;
    private bool _hasError;

    public ScheduleTaskViewModel(IScheduleTask task, int maxSnapshots)
    {
      _task = task;
      // Fixed here; assigning ScheduleTask later does not change it.
      IsCustomTask = _task != null;
      OldMaxSnapshot = maxSnapshots;
      if (!IsCustomTask)
      {
        // Custom rows leave this field at 0 and read the count from the task.
        _maxSnapshot = maxSnapshots;
      }
    }

    public string ScheduleTypeDescription
    {
      get
      {
        if (!IsCustomTask)
        {
          return Strings.schedule_Manually;
        }

        // Frequencies not listed keep the every-day text.
        var result = Strings.schedule_allDays;
        switch (_task.Frequency)
        {
          case TaskFrequency.Daily:
            result = Strings.schedule_allDays;
            break;
          case TaskFrequency.Weekly:
            result = Strings.schedule_allWeek;
            break;
          case TaskFrequency.Monthly:
            result = Strings.schedule_allMonth;
            break;
          case TaskFrequency.Continued:
            result = Strings.schedule_continuously;
            break;
        }

        return result;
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
      get
      {
        if (IsCustomTask)
        {
          return _task.MaxSnapshot;
        }

        return _maxSnapshot;
      }
      set
      {
        // SetProperty compares with the local field, and a custom row copies the value to its task
        // only when that reports a change.
        if (SetProperty(ref _maxSnapshot, value, "MaxSnapshot"))
        {
          if (IsCustomTask)
          {
            _task.MaxSnapshot = value;
          }
        }
      }
    }

    public int OldMaxSnapshot { get; set; }

    public string MaxSnapshotText
    {
      get
      {
        return string.Format(Strings.stateform_conservefiles, MaxSnapshot);
      }
    }

    public bool Status
    {
      get
      {
        return !IsCustomTask || !_task.Suspended;
      }
      set
      {
        // Turning a task off asks first, and No keeps it active; turning it on needs no prompt.
        if (!value && GetService<IDialogService>().ShowMessage(Strings.planification_task_disable_confirm, Strings.planification_disable, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.No)
        {
          return;
        }

        _task.Suspended = !value;
        OnPropertyChanged("Status");
      }
    }

    public bool OptimiseStorageSpace
    {
      get
      {
        return IsCustomTask && _task.OptimiseStorageSpace;
      }
      set
      {
        _task.OptimiseStorageSpace = value;
        OnPropertyChanged("OptimiseStorageSpace");
      }
    }

    public int Order
    {
      get
      {
        if (IsCustomTask)
        {
          return _task.Order;
        }

        return _order;
      }
      set
      {
        if (IsCustomTask)
        {
          _task.Order = value;
        }
        else
        {
          _order = value;
        }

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

    public IScheduleTask ScheduleTask
    {
      get
      {
        return _task;
      }

      set
      {
        // The descriptions, MaxSnapshot and its text all read the task, so each is announced
        // again.
        _task = value;
        OnPropertyChanged("ScheduleTask");
        OnPropertyChanged("ScheduleSpanDescription");
        OnPropertyChanged("ScheduleTypeDescription");
        OnPropertyChanged("MaxSnapshot");
        OnPropertyChanged("MaxSnapshotText");
      }
    }

    private string GetSummary()
    {
      string summary = string.Empty;
      if (!IsCustomTask)
      {
        return summary;
      }

      return _task.GetSummary();
    }

    ///<summary>Return the associated data</summary>
    public override object GetActionContext()
    {
      // Values recorded with the user action, with CreationDate, Frequency and both flags read
      // straight from the task.
      return new {
                   Order,
                   ScheduleSpanDescription,
                   _task.CreationDate,
                   TaskType = _task.Frequency,
                   _task.Suspended,
                   _task.OptimiseStorageSpace };
    }
  }
}
