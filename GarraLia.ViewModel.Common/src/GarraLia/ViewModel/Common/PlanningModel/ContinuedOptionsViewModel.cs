/*
 * Backs the frequency choice of a continued planning task with a fixed list of hourly
 * PlanificationFrequency entries, one selected entry and a ScheduleSpan string kept in step with
 * it. Writing ScheduleSpan parses the text and selects a matching or newly built entry. Reading it
 * rebuilds the text from the selected entry, so after any write the selection decides what is read
 * back. The constructor must fill the list before it first sets ScheduleSpan, because parsing
 * looks entries up in that list.
 */
using System.Collections.Generic;
using System.Linq;

using GarraLia.Utils.Extensions.Core;
using GarraLia.RemotingSharedLib.Business;
// ReSharper disable InconsistentNaming

namespace GarraLia.ViewModel.Common.PlanningModel
{
    public class PlanificationFrequency : ViewModelBase
    {
        #region Constructors and destructors

        public PlanificationFrequency(int frequency, FrequencyMode mode)
        {
            Frequency = frequency;
            FrequencyMode = mode;
        }

        #endregion
        public int Frequency { get; set; }

        public string FrequencyDescription
        {
            get
            {
                // Any mode other than Hour gets the minute wording; for example, Frequency 6 with
                // Hour gives "6 " followed by the localized hour text.
                return FrequencyMode == FrequencyMode.Hour ? $"{Frequency} {Strings.Continued_planification_Hour}" : $"{Frequency} {Strings.Continued_planification_Minute}";
            }
        }

        public FrequencyMode FrequencyMode { get; set; }
    }

    public class ContinuedOptionsViewModel : WithDaysOptionsViewModel
    {
        PlanificationFrequency _planificationFrequency;

        #region Constructors and destructors

        public ContinuedOptionsViewModel()
            : base(TaskFrequency.Continued)
        {
            // These seven hourly choices are the only entries ParseScheduleSpan can match, and it
            // matches on Frequency alone.
            PlanificationFrequencys = new List<PlanificationFrequency>
                                 {
                                     new PlanificationFrequency(1, FrequencyMode.Hour),
                                     new PlanificationFrequency(2, FrequencyMode.Hour),
                                     new PlanificationFrequency(3, FrequencyMode.Hour),
                                     new PlanificationFrequency(4, FrequencyMode.Hour),
                                     new PlanificationFrequency(6, FrequencyMode.Hour),
                                     new PlanificationFrequency(8, FrequencyMode.Hour),
                                     new PlanificationFrequency(12, FrequencyMode.Hour),
                                 };
            // Selecting an entry before setting ScheduleSpan keeps the getter from reading a null
            // selection.
            PlanificationFrequency = PlanificationFrequencys[0];
            ScheduleSpan = "H,1";
        }
        #endregion

        #region PlanificationFrequency
        [ReloadParameters("ScheduleSpan")]
        public sealed override string ScheduleSpan
        {
            get
            {
                // The text is rebuilt and written back to the field on every read; for example, a
                // 6-hour entry gives "H,6" and a 30-minute entry gives "30".
                this._scheduleSpan = PlanificationFrequency.FrequencyMode == FrequencyMode.Hour ? $"H,{PlanificationFrequency.Frequency}" : $"{PlanificationFrequency.Frequency}";
                return this._scheduleSpan;
            }
            set
            {
                // The text is parsed only when SetProperty reports a change, so writing the same
                // text again leaves the selection as it is.
                if (SetProperty(ref _scheduleSpan, value, "ScheduleSpan"))
                {
                    ParseScheduleSpan(value);
                }
            }
        }
        /// <summary>
        /// Null or empty text leaves the selection unchanged; for example, "H,4" selects the 4-hour
        /// entry and "90" selects a new 90-minute entry that is not added to
        /// PlanificationFrequencys.
        /// </summary>
        private void ParseScheduleSpan(string scheduleSpan)
        {
            if (string.IsNullOrEmpty(scheduleSpan))
            {
                return;
            }
            if (scheduleSpan.StartsWith("H"))
            {
                var parameters = this._scheduleSpan.Split(',');
                // When nothing matches, an entry for the stored value is used; a missing or
                // non-numeric second field throws while parsing.
                int hours = int.Parse(parameters[1]);
                PlanificationFrequency = this.PlanificationFrequencys.FirstOrDefault(planif => (planif.Frequency == hours))
                                         ?? new PlanificationFrequency(hours, FrequencyMode.Hour);
            }
            else
            {
                // Text without the "H" prefix is parsed whole as minutes, so non-numeric text
                // throws here.
                int minutes = int.Parse(scheduleSpan);
                this.PlanificationFrequency = this.PlanificationFrequencys.FirstOrDefault(planif => (planif.Frequency == minutes))
                                              ?? new PlanificationFrequency(minutes, FrequencyMode.Minute);
            }
        }


        public PlanificationFrequency PlanificationFrequency
        {
            get { return _planificationFrequency; }
            // The change notice is raised under the property's own name.
            set { SetProperty( ref _planificationFrequency, value , "PlanificationFrequency"); }
        }

        public List<PlanificationFrequency> PlanificationFrequencys { get; }

        #endregion
    }
}
