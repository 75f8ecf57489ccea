/*
 * Carries one backup, restore, deletion or sync report: identifiers, timing, many processed,
 * warning, error and removed counters, and the schedule that triggered it. Succeeded, Warning and
 * Error sort Result into the outcome lists of FileStateHelper. ScheduleDescription builds
 * localized text from BackupMethod, ScheduleFrequency and ScheduleTime through LocalizedStrings.
 */
using System;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business.Communication;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ReportItem : IReportInfo
    {
        public long Id { get; set; }
        public long CreationDate { get; set; }
        public ReportResult Result { get; set; }
        public BackupMethod BackupMethod { get; set; }
        public ReportType Type { get; set; }
        public string UUID { get; set; }
        public long BeginTime { get; set; }
        public long EndTime { get; set; }
        /// <summary>
        /// The TimeSpan(long) constructor reads its argument as 100-nanosecond ticks. For example,
        /// EndTime - BeginTime = 10,000,000 gives a duration of one second.
        /// </summary>
        public TimeSpan Duration => new TimeSpan(EndTime - BeginTime);
        public ReportOperationType ReportOperationType { get; set; }

        public long SaveSetId { get; set; }

        public string AppVersion { get; set; }

        public long FilesProcessedCount { get; set; }
        public long FilesWarningCount { get; set; }
        public long FilesErrorCount { get; set; }
        public long FilesRemovedCount { get; set; }
        public long FoldersWarningCount { get; set; }
        public long FoldersErrorCount { get; set; }
        public long GroupsProcessedCount { get; set; }
        public long GroupsWarningCount { get; set; }
        public long GroupsErrorCount { get; set; }
        public long GroupsRemovedCount { get; set; }
        public long VolumesProcessedCount { get; set; }
        public long VolumesWarningCount { get; set; }
        public long VolumesErrorCount { get; set; }
        public long VolumesRemovedCount { get; set; }
        public long BytesTransferred { get; set; }

        public string ScheduleUuid { get; set; }
        public string ScheduleCron { get; set; }
        public TaskFrequency? ScheduleFrequency { get; set; }
        public TimeSpan? ScheduleTime { get; set; }

        /// <summary>
        /// Only BackupSuccessful, RestoreSuccessful, DeletionSuccessful and SynchroSuccessful count
        /// as success. A Result in none of the three FileStateHelper lists makes Succeeded, Warning
        /// and Error all false.
        /// </summary>
        public bool Succeeded
        {
            get { return FileStateHelper.IsSucceeded(Result); }
        }

        public bool Warning
        {
            get { return FileStateHelper.IsWarning(Result); }
        }

        public bool Error
        {
            get { return FileStateHelper.IsError(Result); }
        }

        /// <summary>
        /// With no frequency, the text is only "manual" or "scheduled" operation. Otherwise that
        /// label is followed by the period and time in parentheses. A frequency that no case
        /// matches returns the bare all-days text, without the operation label.
        /// </summary>
        public string ScheduleDescription
        {
            get
            {
                if (ScheduleFrequency == null)
                {
                    return FormatBackupMethod();
                }

                var scheduleText = Strings.schedule_allDays;
                if (this.ScheduleFrequency != null)
                {
                    switch (this.ScheduleFrequency.Value)
                    {
                        case TaskFrequency.Daily:
                            // For example, a scheduled daily task at 14:05 becomes the
                            // scheduled-operation text followed by the day summary format, filled
                            // with the lowercased all-days text and "14:05", in parentheses.
                            scheduleText = FormatBackupMethod() + " (" + FormatTime(Strings.schedule_allDays) + ")";
                            break;
                        case TaskFrequency.Weekly:
                            scheduleText = FormatBackupMethod() + " (" + FormatTime(Strings.schedule_allWeek) + ")";
                            break;
                        case TaskFrequency.Monthly:
                            scheduleText = FormatBackupMethod() + " (" + FormatTime(Strings.schedule_allMonth) + ")";
                            break;
                        case TaskFrequency.Continued:
                            scheduleText = FormatBackupMethod() + " (" + Strings.schedule_continuously + ")";
                            break;
                    }
                }
                return scheduleText;
            }
        }

        private string FormatBackupMethod()
        {
            return this.BackupMethod == BackupMethod.Manual ? Strings.Manual_Operation : Strings.Scheduled_Operation;
        }

        /// <summary>
        /// "hh" in a TimeSpan format is the hours part from 0 to 23, and any days are dropped.
        /// Without a ScheduleTime, only the frequency text is returned.
        /// </summary>
        private string FormatTime(string frequency)
        {
            if (this.ScheduleTime != null)
            {
                return string.Format(Strings.schedule_day_summary_format, frequency.ToLower(), string.Format("{0:hh\\:mm}", this.ScheduleTime));
            }

            return frequency;
        }

        #region Protected rigth section

        /// <summary>
        /// A shortcut to the shared LocalizedStrings instance. Its strings follow the current
        /// culture at the time they are read.
        /// </summary>
        public LocalizedStrings Strings => LocalizedStrings.Instance;

        #endregion
    }
}
