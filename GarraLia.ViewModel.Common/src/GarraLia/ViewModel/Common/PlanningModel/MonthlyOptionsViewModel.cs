using System;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// Runs every month, either on the ticked days of the month (span "D,1,15"; day 32 is the last
    /// day of the month) or on one week day of one week (span "N,week,day": week 1 to 4, 5 for the
    /// last one, day 1 = Monday to 7 = Sunday). The first day of the month is ticked at first.
    /// </summary>
    public class MonthlyOptionsViewModel : WithDaysOptionsViewModel
    {
        private const int LastDayOfMonth = 32;
        private bool _isDayOfWeek;
        private int _weekNumber = 1;
        private int _weekDay = 1;

        public MonthlyOptionsViewModel()
            : base(TaskFrequency.Monthly)
        {
            // Seven days a row; the last-day entry fills the rest of the fifth row.
            for (int day = 1; day <= 31; day++)
            {
                Days.Add(new ScheduleDay { DayNumber = day, DisplayName = day.ToString(), Row = (day - 1) / 7, Column = (day - 1) % 7, RowSpan = 1, ColumnSpan = 1 });
            }
            Days.Add(new ScheduleDay { DayNumber = LastDayOfMonth, DisplayName = Strings.lastdayofmonth, IsLastDay = true, Row = 4, Column = 3, RowSpan = 1, ColumnSpan = 4 });
            Days[0].IsChecked = true;
        }

        /// <summary>
        /// True to run on WeekDay of week WeekNumber, false to run on the ticked days.
        /// </summary>
        public bool IsDayOfWeek
        {
            get { return _isDayOfWeek; }
            set { SetProperty(ref _isDayOfWeek, value, "IsDayOfWeek", "ScheduleSpan"); }
        }

        /// <summary>
        /// 1 to 4, or 5 for the last week of the month.
        /// </summary>
        public int WeekNumber
        {
            get { return _weekNumber; }
            set { SetProperty(ref _weekNumber, value, "WeekNumber", "ScheduleSpan"); }
        }

        /// <summary>
        /// 1 = Monday to 7 = Sunday.
        /// </summary>
        public int WeekDay
        {
            get { return _weekDay; }
            set { SetProperty(ref _weekDay, value, "WeekDay", "ScheduleSpan"); }
        }

        [ReloadParameters("ScheduleSpan")]
        public override string ScheduleSpan
        {
            get { return IsDayOfWeek ? $"N,{WeekNumber},{WeekDay}" : "D," + GetCheckedDays(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    var values = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (values[0] == "N")
                    {
                        _weekNumber = int.Parse(values[1]);
                        _weekDay = int.Parse(values[2]);
                        _isDayOfWeek = true;
                    }
                    else
                    {
                        SetCheckedDays(string.Join(",", values.Skip(1)));
                        _isDayOfWeek = false;
                    }
                }
                OnPropertyChanged("IsDayOfWeek");
                OnPropertyChanged("WeekNumber");
                OnPropertyChanged("WeekDay");
                OnPropertyChanged("ScheduleSpan");
            }
        }

        public override bool IsValid => IsDayOfWeek || Days.Any(d => d.IsChecked);
    }
}
