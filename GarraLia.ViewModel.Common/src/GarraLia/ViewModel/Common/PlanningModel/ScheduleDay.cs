/*
 * Defines a checkable day cell with a layout position, an observable list of
 * WithDaysOptionsViewModel entries, and a factory returning the daily, weekly, monthly and
 * continuous option view models in that order.
 */
using System.Collections.ObjectModel;
using GarraLia.Common.Service;

namespace GarraLia.ViewModel.Common.PlanningModel
{
  public class ScheduleDay : ViewModelBase
  {
     public int DayNumber { get; set; }
     public string DisplayName { get; set; }
     /// <summary>
     /// Row, Column and their spans give the day's cell position in a layout.
     /// </summary>
     public int Row { get; set; }
     public int RowSpan { get; set; }
     public int Column { get; set; }
     public int ColumnSpan { get; set; }
     public bool IsLastDay { get; set; } 

     private bool _isChecked;
     public bool IsChecked
     {
      get { return _isChecked; }
      // Raises PropertyChanged on every assignment; the other properties raise nothing when set.
      set
      {
        _isChecked = value;
        OnPropertyChanged("IsChecked");
      }
    }
  };

  public class ScheduleItemCollection : ObservableCollection<WithDaysOptionsViewModel>
  {
    public ScheduleItemCollection() : base() { }
    /// <summary>
    /// Starts the collection holding the one given entry.
    /// </summary>
    public ScheduleItemCollection(WithDaysOptionsViewModel scheduleType): base()
    {
      Add(scheduleType);
    }
  }

 public class ScheduleItemFactory
  {
    #region ScheduleTypeData
    /// <summary>
    /// Génère des données factices pour le type de planification
    /// </summary>
    public static ScheduleItemCollection ScheduleTypeData()
    {
      // Each call builds new instances, so callers never share option state.
      return new ScheduleItemCollection {
                                    new DailyOptionsViewModel(),
                                    new WeeklyOptionsViewModel(),
                                    new MonthlyOptionsViewModel(),
                                    new ContinuedOptionsViewModel()
                                };
    }
    #endregion
  }
}
