using System.Linq;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.PlanningModel
{
    /// <summary>
    /// Runs every ticked day of the week at the schedule time; all days are ticked at first. The
    /// span lists the ticked days, e.g. "1,2,3,4,5" for Monday to Friday.
    /// </summary>
    public class DailyOptionsViewModel : WithDaysOptionsViewModel
    {
        public DailyOptionsViewModel()
            : base(TaskFrequency.Daily)
        {
            AddWeekDays();
            foreach (var day in Days)
            {
                day.IsChecked = true;
            }
        }

        [ReloadParameters("ScheduleSpan")]
        public override string ScheduleSpan
        {
            get { return GetCheckedDays(); }
            set
            {
                SetCheckedDays(value);
                OnPropertyChanged("ScheduleSpan");
            }
        }

        public override bool IsValid => Days.Any(d => d.IsChecked);
    }
}
