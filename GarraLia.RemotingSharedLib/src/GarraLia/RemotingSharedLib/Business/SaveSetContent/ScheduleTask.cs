/*
 * Models one backup schedule entry. ScheduleSpan is a small encoded string whose meaning depends
 * on Frequency. ScheduleToCron turns Frequency, ScheduleSpan and ScheduleTime into a seven-field
 * cron string. GetSummary renders the same inputs as localized text for display, with day names
 * from the current culture. The two methods decode ScheduleSpan in the same way, so a change to
 * the encoding must be made in both.
 */
using System;
using System.Globalization;
using System.Linq;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ScheduleTask : IScheduleTask
    {
        private LocalizedStrings Strings => LocalizedStrings.Instance;

        /// <summary>
        /// A new task gets a fresh Id, its CreationDate from TimeService.UtcNow, and a MaxSnapshot
        /// of 7.
        /// </summary>
        public ScheduleTask()
        {
            CreationDate = TimeService.UtcNow;
            Id = Guid.NewGuid();
            MaxSnapshot = 7;
        }

        /// <summary>
        /// The copy takes the schedule settings from the source but gets a new Id, and a
        /// CreationDate of today's local date at midnight, not the source's values.
        /// </summary>
        public ScheduleTask(ScheduleTask task)
        {
            Id = Guid.NewGuid();
            CreationDate = DateTime.Today;
            Order = task.Order;
            Frequency = task.Frequency;
            ScheduleSpan = task.ScheduleSpan;
            MaxSnapshot = task.MaxSnapshot;
            ScheduleTime = task.ScheduleTime;
            Suspended = task.Suspended;
            OptimiseStorageSpace = task.OptimiseStorageSpace;
        }

        public Guid Id { get; set; }
        public DateTime CreationDate { get; set; }
        public TaskFrequency Frequency { get; set; }
        public TimeSpan? ScheduleTime { get; set; }
        public string ScheduleSpan { get; set; }
        public bool Suspended { get; set; }
        public int Order { get; set; }
        public int MaxSnapshot { get; set; }

        public string CronSchedule
        {
            get { return ScheduleToCron(); }
        }

        public bool OptimiseStorageSpace { get; set; }

        /// <summary>
        /// Returns "0 minute hour dayOfMonth * dayOfWeek *", with seconds first and year last,
        /// using the ?, L and # markers. It returns null for an unknown frequency or an unparsable
        /// monthly weekday span. ScheduleSpan must be non-null for every frequency that has a case.
        /// </summary>
        private string ScheduleToCron()
        {
            string dayOfWeek, dayOfMonth, hour, minute;

            // Without a ScheduleTime the job runs at 00:00.
            minute = (this.ScheduleTime?.Minutes.ToString() ?? "0");
            hour = (this.ScheduleTime?.Hours.ToString() ?? "0");

            switch (Frequency)
            {
                // The span holds day digits separated by spaces, with 1 = Monday through 7 =
                // Sunday. For example "1 3 5" at 08:30 gives "0 30 8 ? * MON,WED,FRI *". The
                // replacements cannot clash, because the inserted day names contain no digits.
                case TaskFrequency.Daily:
                case TaskFrequency.Weekly:
                    dayOfMonth = "?";
                    dayOfWeek = ScheduleSpan;
                    dayOfWeek = dayOfWeek.Replace("1", "MON");
                    dayOfWeek = dayOfWeek.Replace("2", "TUE");
                    dayOfWeek = dayOfWeek.Replace("3", "WED");
                    dayOfWeek = dayOfWeek.Replace("4", "THU");
                    dayOfWeek = dayOfWeek.Replace("5", "FRI");
                    dayOfWeek = dayOfWeek.Replace("6", "SAT");
                    dayOfWeek = dayOfWeek.Replace("7", "SUN");
                    dayOfWeek = dayOfWeek.Replace(" ", ",");
                    break;

                // The "D,..." form lists days of the month, for example "D,1,15" gives "1,15". Any
                // "32" stands for the last day and turns the whole field into "L", dropping the
                // other days in the list.
                case TaskFrequency.Monthly:
                    if (ScheduleSpan.StartsWith("D"))
                    {
                        var monthDays = ScheduleSpan.Replace("D,", "");
                        dayOfMonth = monthDays.Contains("32") ? "L" : monthDays;
                        dayOfWeek = "?";
                    }
                    else
                    {
                        // Any other monthly span is read as "prefix,occurrence,weekday". It needs
                        // at least three entries, or indexing throws.
                        var values = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        int y, x;
                        if (!int.TryParse(values[2], out x))
                        {
                            return null;
                        }
                        // Weekday 7 (Sunday) maps to 1 and every other value moves up by one, so
                        // Monday = 1 becomes 2. For example "N,2,3" gives "4#2", the second
                        // Wednesday.
                        x = x == 7 ? 1 : x + 1;
                        if (!int.TryParse(values[1], out y))
                        {
                            return null;
                        }
                        // Occurrence 5 means the last occurrence, so "N,5,5" gives "6L", the last
                        // Friday.
                        dayOfWeek = y == 5 ? $"{x}L" : $"{x}#{y}";
                        dayOfMonth = "?";
                    }
                    break;

                case TaskFrequency.Continued:
                    dayOfMonth = "*";
                    dayOfWeek = "?";
                    // "H,n" repeats every n hours on the hour, for example "H,2" gives "0 0 0/2 *
                    // * ? *". Any other span is a minute interval, for example "15" gives "0 0/15
                    // * * * ? *".
                    if (ScheduleSpan.StartsWith("H"))
                    {
                        var spans = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        hour = "0/" + spans[1];
                        minute = "0";
                    }
                    else
                    {
                        hour = "*";
                        minute = "0/" + ScheduleSpan;
                    }
                    break;

                default:
                    return null;
            }
            return "0 " + minute + " " + hour + " " + dayOfMonth + " * " + dayOfWeek + " *";
        }
        
        /// <summary>
        /// Builds display text from the same ScheduleSpan encoding that ScheduleToCron reads. The
        /// Daily, Weekly and Monthly branches call ScheduleTime.Value, which throws if ScheduleTime
        /// is null. A frequency that no case matches returns an empty string.
        /// </summary>
        public string GetSummary()
        {
            
            var scheduleSummary = string.Empty;
            switch (Frequency)
            {
                case TaskFrequency.Daily:
                case TaskFrequency.Weekly:
                    // Day numbers index AbbreviatedDayNames modulo 7, and that array starts on
                    // Sunday, so 7 gives Sunday and 1 gives Monday. A trailing '.' is trimmed
                    // because some cultures end abbreviations with it. A non-numeric entry makes
                    // int.Parse throw.
                    scheduleSummary = ScheduleSpan.Split(new[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries).Aggregate(scheduleSummary, (current, item) => current + CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[int.Parse(item) % 7].TrimEnd('.') + ", ");
                    if (scheduleSummary.Length > 1)
                    {
                        scheduleSummary = scheduleSummary.Remove(scheduleSummary.Length - 1, 1);
                    }

                    scheduleSummary = string.Format(Strings.schedule_day_summary_format, scheduleSummary, string.Format("{0:00}:{1:00}", ScheduleTime.Value.Hours, ScheduleTime.Value.Minutes));

                    break;

                // The "N,occurrence,weekday" form is rendered with the repeat label and the
                // weekday name. If that span has fewer than three entries or does not parse, the
                // summary stays empty.
                case TaskFrequency.Monthly:
                    var values = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (values[0] == "N")
                    {
                        int x, y;
                        if (values.Length > 2 && int.TryParse(values[1], out x) && int.TryParse(values[2], out y))
                        {
                            scheduleSummary = string.Format(Strings.schedule_month_summary_dayofweek, 
                                FormatHelper.GetReapeatLabel(x),
                                CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[y % 7], 
                                string.Format("{0:00}:{1:00}", ScheduleTime.Value.Hours, ScheduleTime.Value.Minutes));
                        }
                    }
                    else
                    {
                        // Skip(1) drops the "D" prefix, and 32 is shown as the last-day-of-month
                        // text. For example "D,1,32" lists "1" and then that text.
                        scheduleSummary = values.Skip(1).Aggregate(scheduleSummary, (current, item) => current + ((int.Parse(item) == 32 ? Strings.lastdayofmonth : item) + ","));
                        if (scheduleSummary.Length > 1)
                        {
                            scheduleSummary = scheduleSummary.Remove(scheduleSummary.Length - 1, 1);
                        }
                        scheduleSummary = string.Format(Strings.schedule_month_summary_format, scheduleSummary, string.Format("{0:00}:{1:00}", ScheduleTime.Value.Hours, ScheduleTime.Value.Minutes));
                    }
                    break;

                case TaskFrequency.Continued:
                    // "H,n" shows n with the hour word. Any other span is shown as a number of
                    // minutes.
                    if (ScheduleSpan.StartsWith("H"))
                    {
                        var intervals = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        scheduleSummary = Strings.Continued_planification_text + " " + intervals[1] + " " + Strings.Continued_planification_Hour;
                    }
                    else
                    {
                        scheduleSummary = Strings.Continued_planification_text + " " + ScheduleSpan + " " + Strings.Continued_planification_Minute;
                    }

                    break;
            }
            return scheduleSummary;
        }
    }
}
