using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// One kind of schedule offered by ScheduleViewModel. It turns its choices into the task's
    /// ScheduleSpan and back: days as comma separated numbers (week days 1 = Monday to 7 = Sunday,
    /// month days 1 to 31 and 32 for the last day).
    /// </summary>
    public abstract class WithDaysOptionsViewModel : ViewModelBase
    {
        protected string _scheduleSpan;

        protected WithDaysOptionsViewModel(TaskFrequency frequency)
        {
            Frequency = frequency;
            Days = new ObservableCollection<ScheduleDay>();
        }

        public TaskFrequency Frequency { get; }

        public string DisplayName
        {
            get
            {
                switch (Frequency)
                {
                    case TaskFrequency.Weekly:
                        return Strings.schedule_allWeek;
                    case TaskFrequency.Monthly:
                        return Strings.schedule_allMonth;
                    case TaskFrequency.Continued:
                        return Strings.schedule_continuously;
                    default:
                        return Strings.schedule_allDays;
                }
            }
        }

        /// <summary>
        /// The days that can be ticked, placed in a grid by Row and Column.
        /// </summary>
        public ObservableCollection<ScheduleDay> Days { get; }

        public abstract string ScheduleSpan { get; set; }

        /// <summary>
        /// False when the choices do not make a schedule (no day ticked).
        /// </summary>
        public virtual bool IsValid => true;

        /// <summary>
        /// Adds the seven week days, Monday (1) first, in one row.
        /// </summary>
        protected void AddWeekDays()
        {
            for (int day = 1; day <= 7; day++)
            {
                Days.Add(new ScheduleDay
                {
                    DayNumber = day,
                    // AbbreviatedDayNames starts at Sunday, so day 7 maps to index 0.
                    DisplayName = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[day % 7].TrimEnd('.'),
                    Row = 0,
                    Column = day - 1,
                    RowSpan = 1,
                    ColumnSpan = 1
                });
            }
        }

        protected string GetCheckedDays()
        {
            return string.Join(",", Days.Where(d => d.IsChecked).Select(d => d.DayNumber));
        }

        /// <summary>
        /// Ticks exactly the days listed; numbers may be separated by commas or spaces.
        /// </summary>
        protected void SetCheckedDays(string days)
        {
            var numbers = (days ?? string.Empty)
                .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(int.Parse)
                .ToList();
            foreach (var day in Days)
            {
                day.IsChecked = numbers.Contains(day.DayNumber);
            }
        }
    }
}
