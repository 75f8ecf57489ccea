using System.ComponentModel;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// Runs once a week, on one day (Monday at first). Ticking a day unticks the others; the span
    /// is that day's number, e.g. "5" for Friday.
    /// </summary>
    public class WeeklyOptionsViewModel : WithDaysOptionsViewModel
    {
        public WeeklyOptionsViewModel()
            : base(TaskFrequency.Weekly)
        {
            AddWeekDays();
            Days[0].IsChecked = true;
            foreach (var day in Days)
            {
                day.PropertyChanged += DayPropertyChanged;
            }
        }

        [ReloadParameters("ScheduleSpan")]
        public override string ScheduleSpan
        {
            get { return GetCheckedDays(); }
            set
            {
                // Only the first listed day is kept, since a weekly task runs on one day.
                SetCheckedDays(value?.Split(',', ' ').FirstOrDefault(s => s.Length > 0));
                OnPropertyChanged("ScheduleSpan");
            }
        }

        public override bool IsValid => Days.Count(d => d.IsChecked) == 1;

        private void DayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var checkedDay = sender as ScheduleDay;
            if (e.PropertyName != "IsChecked" || checkedDay == null || !checkedDay.IsChecked)
            {
                return;
            }
            foreach (var day in Days.Where(d => d != checkedDay))
            {
                day.IsChecked = false;
            }
        }
    }
}
