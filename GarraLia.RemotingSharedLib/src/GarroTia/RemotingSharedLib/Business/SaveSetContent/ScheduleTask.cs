/*
 * Describes one backup schedule entry: a frequency, an optional time of day, a span string whose
 * format depends on the frequency, a suspended flag, an order and a snapshot limit. CronSchedule
 * turns these into a seven-field cron expression, and GetSummary into localized display text. Both
 * read ScheduleSpan the same way: day numbers 1 to 7 starting Monday for daily or weekly, a day
 * list or an "N,repeat,weekday" triple for monthly, and "H,hours" or a minute count for
 * continuous.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ScheduleTask : IScheduleTask
    {
        private LocalizedStrings Strings
        {
            get{ return LocalizedStrings.Instance;}
        }

        #region IScheduleTask interface

        /// <summary>
        /// A new task gets a fresh Id, the current UTC time as CreationDate and a snapshot limit of
        /// 7; Frequency and ScheduleSpan keep their defaults.
        /// </summary>
        public ScheduleTask()
        {
            CreationDate = TimeService.UtcNow;
            Id = Guid.NewGuid();
            // ReSharper disable DoNotCallOverridableMethodsInConstructor
            MaxSnapshot = 7;
            // ReSharper restore DoNotCallOverridableMethodsInConstructor
        }

        /// <summary>
        /// Copies the schedule settings but not the identity: the copy gets a new Id, and
        /// CreationDate is set to today's local date instead of being taken from the source.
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
        }

        #endregion

        public Guid Id { get; set; }
        public DateTime CreationDate { get; set; }
        public TaskFrequency Frequency { get; set; }
        public TimeSpan? ScheduleTime { get; set; }
        public string ScheduleSpan { get; set; }
        public bool Suspended { get; set; }
        public int Order { get; set; }
        public int MaxSnapshot { get; set; }

        public string CronSchedule {
            get { return ScheduleToCron(); }
        }

        private string ScheduleToCron()
        {
            string day, dayOfWeek, hour, minute;

            // With no time set, hour and minute both fall back to 0, so the task fires at
            // midnight; the Continued branch may replace these values.
            minute = (ScheduleTime == null) ? "0" : ScheduleTime.GetValueOrDefault().Minutes.ToString();
            hour = (ScheduleTime == null) ? "0" : ScheduleTime.GetValueOrDefault().Hours.ToString();

            switch (Frequency)
            {
                case TaskFrequency.Daily:
                case TaskFrequency.Weekly:
                    day = "?";
                    dayOfWeek = ScheduleSpan;
                    // Digits are swapped for day names one at a time, so "1 3 5" becomes
                    // "MON,WED,FRI" once spaces turn into commas; a comma-separated span keeps its
                    // commas.
                    dayOfWeek = dayOfWeek.Replace("1", "MON");
                    dayOfWeek = dayOfWeek.Replace("2", "TUE");
                    dayOfWeek = dayOfWeek.Replace("3", "WED");
                    dayOfWeek = dayOfWeek.Replace("4", "THU");
                    dayOfWeek = dayOfWeek.Replace("5", "FRI");
                    dayOfWeek = dayOfWeek.Replace("6", "SAT");
                    dayOfWeek = dayOfWeek.Replace("7", "SUN");
                    dayOfWeek = dayOfWeek.Replace(" ", ",");
                    break;
                case TaskFrequency.Monthly:
                    if (ScheduleSpan.StartsWith("D")) // Day mode
                    {
                        string dayRaw = ScheduleSpan.Replace("D,", "");
                        // Example: "D,1,15" gives the day field "1,15"; if 32 appears anywhere,
                        // the whole field becomes the last-day marker "L" and the other listed
                        // days are dropped.
                        day = dayRaw.Contains("32") ? "L" : dayRaw;
                        dayOfWeek = "?";
                    }
                    else // Day of the week mode
                    {
                        // Expects at least three parts, as in "N,2,3"; with fewer the index access
                        // throws, and a non-numeric part makes the result null.
                        string[] split = ScheduleSpan.Split(new[]{","}, StringSplitOptions.RemoveEmptyEntries);

                        int weekDay;
                        if (!int.TryParse(split[2], out weekDay)) return null;
                        // Converts Monday-first 1 to 7 into the cron numbering where Sunday is 1:
                        // 7 becomes 1 and 3 becomes 4.
                        weekDay = weekDay == 7 ? 1 : weekDay + 1;

                        int repeat;
                        if (!int.TryParse(split[1], out repeat)) return null;

                        // Repeat 5 is read as the last such weekday of the month: "N,5,3" gives
                        // "4L", while "N,2,3" gives "4#2", the second Wednesday.
                        dayOfWeek = repeat == 5 ? string.Format("{0}L", weekDay) :
                                    string.Format("{0}#{1}", weekDay, repeat);
                        day = "?";
                    }
                    break;
                case TaskFrequency.Continued:
                    day = "*"; dayOfWeek = "?";
                    if (ScheduleSpan.StartsWith("H"))
                    {
                        string[] split = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                        // Example: "H,2" gives hour "0/2" and minute "0", so the result is "0 0
                        // 0/2 * * ? *", every two hours starting at midnight.
                        hour = string.Format("0/{0}", split[1]);
                        minute = "0";
                    }
                    else
                    {
                        hour = "*";
                        // Any other span is taken as a minute step: "15" gives "0 0/15 * * * ? *".
                        minute = string.Format("0/{0}", ScheduleSpan); 
                    }
                    break;
                default:
                    // Unknown frequencies give a null CronSchedule rather than an exception.
                    return null;
            }

            // Field order is seconds, minutes, hours, day of month, month, day of week, year;
            // seconds are always 0, and month and year are "*".
            return string.Format("0 {0} {1} {2} * {3} *", minute, hour, day, dayOfWeek);
        }

        /// <summary>
        /// Builds display text from the same span formats. ScheduleTime must be set for daily,
        /// weekly and monthly tasks because its Value is read there, and every day token must parse
        /// as an int.
        /// </summary>
        public string GetSummary()
        {
            string summmary = string.Empty;

            switch (Frequency)
            {
                case TaskFrequency.Daily:
                case TaskFrequency.Weekly:
                    // Days are joined with ", " and the trailing separator is trimmed. Taking the
                    // number modulo 7 maps 7 to Sunday, index 0. Tokens are split on commas and
                    // spaces, as the cron path accepts both.
                    summmary = ScheduleSpan.Split(new[] {",", " "}, StringSplitOptions.RemoveEmptyEntries).Aggregate(summmary,
                           (current, item) => current + (CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[int.Parse(item) % 7].TrimEnd(new[] { '.' }) + ", "));

                    if (summmary.Length > 2)
                    {
                        summmary =  summmary.Remove(summmary.Length - 2, 2);
                    }

                    // Example: span "1,3" at 08:05 passes the two joined abbreviated day names and
                    // "08:05" into the localized day summary format.
                    summmary = string.Format(Strings.schedule_day_summary_format, summmary, string.Format("{0:00}:{1:00}", ScheduleTime.Value.Hours, ScheduleTime.Value.Minutes));
                    break;

                case (TaskFrequency.Monthly):
                    string[] monthlySchedule = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    if (monthlySchedule[0] == "N")
                    {
                        int repeatRaw;
                        int weekDayRaw;
                        // If the triple is short or not numeric, the summary stays empty rather
                        // than failing.
                        if (monthlySchedule.Length > 2
                            && int.TryParse(monthlySchedule[1], out repeatRaw)
                            && int.TryParse(monthlySchedule[2], out weekDayRaw))
                        {
                            summmary = string.Format(Strings.schedule_month_summary_dayofweek,
                                FormatHelper.GetReapeatLabel(repeatRaw),
                                CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[weekDayRaw % 7],
                                string.Format("{0:00}:{1:00}", ScheduleTime.Value.Hours,
                                              ScheduleTime.Value.Minutes));
                        }
                    }
                    else
                    {
                        // The first token is the mode marker and is skipped; 32 becomes the
                        // localized last-day text, so "D,1,32" yields "1," followed by that text
                        // once the trailing comma is cut.
                        summmary = monthlySchedule.Skip(1).Aggregate(summmary,
                                                                     (current, item) =>
                                                                     current + (int.Parse(item) == 32
                                                                                    ? Strings.lastdayofmonth
                                                                                    : item) + ",");

                        if (summmary.Length > 1)
                        {
                            summmary = summmary.Remove(summmary.Length - 1, 1);
                        }

                        summmary = string.Format(Strings.schedule_month_summary_format, summmary,
                                                 string.Format("{0:00}:{1:00}", ScheduleTime.Value.Hours,
                                                               ScheduleTime.Value.Minutes));
                    }
                    break;
                case (TaskFrequency.Continued):
                    if (ScheduleSpan.StartsWith("H"))
                    {
                        string[] schedule = ScheduleSpan.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                        // Example: "H,2" gives the continuous text, then "2", then the hour label,
                        // separated by spaces.
                        summmary = string.Format("{0} {1} {2}", Strings.Continued_planification_text, schedule[1], Strings.Continued_planification_Hour);
                    }
                    else
                    {
                        summmary = string.Format("{0} {1} {2}", Strings.Continued_planification_text,
                                                 ScheduleSpan, Strings.Continued_planification_Minute);
                    }
                    break;

            }

            return summmary;
        }
    }
}
