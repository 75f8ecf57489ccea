/*
 * Supplies the building blocks of the schedule editor: a checkable day cell with grid placement,
 * an observable collection of frequency option view models, and a factory that returns a fresh
 * collection with the daily, weekly, monthly and continued options in that order.
 */
using System.Collections.ObjectModel;
namespace GarroTia.ViewModel.Common.PlanningModel
{
    public class ScheduleDay : ViewModelBase
    {
        private bool _isChecked;

        public int DayNumber { get; set; }
        public string DisplayName { get; set; }

        public int Row { get; set; }
        public int RowSpan { get; set; }

        public int Column { get; set; }
        public int ColumnSpan { get; set; }

        public bool IsLastDay { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                // Raising change here lets bound check boxes follow updates made in code.
                OnPropertyChanged("IsChecked");
            }
        }
    }

    public class ScheduleItemCollection : ObservableCollection<WithDaysOptionsViewModel>
    {
        public ScheduleItemCollection() { }

        public ScheduleItemCollection(WithDaysOptionsViewModel scheduleType)
        {
            // Starts the collection with the single given option.
            Add(scheduleType);
        }
    }

    public class ScheduleItemFactory
    {
        public static ScheduleItemCollection ScheduleTypeData()
        {
            return new ScheduleItemCollection
            {
                new DailyOptionsViewModel(),
                new WeeklyOptionsViewModel(),
                new MonthlyOptionsViewModel(),
                new ContinuedOptionsViewModel()
            };
        }
    }
}
