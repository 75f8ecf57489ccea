/*
 * Carries one report's identity, timing, result, backup method, per-level counters and schedule
 * data, and derives from them a duration, success, warning and error flags, and a localized
 * schedule description. The flags pass Result to FileStateHelper, and the description joins the
 * BackupMethod label with the frequency and time through LocalizedStrings.Instance.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;
using GarroTia.Localization;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ReportItem : IReportInfo
    {
        public long Id { get; set; }

        public long CreationDate { get; set; }

        public Communication.ReportResult Result { get; set; }

        public Communication.BackupMethod BackupMethod { get; set; }

        public Communication.ReportType Type { get; set; }

        public string UUID { get; set; }

        public long BeginTime { get; set; }
       
        public long EndTime { get; set; }

        /// <summary>
        /// The difference is read as ticks of 100 nanoseconds, so BeginTime 0 and EndTime
        /// 10,000,000 give one second; an EndTime before BeginTime gives a negative span.
        /// </summary>
        public TimeSpan Duration { get { return new TimeSpan(EndTime - BeginTime); } }
        
        public Communication.ReportOperationType ReportOperationType { get; set; }
       
        public long SaveSetId { get; set; }

        public string AppVersion { get; set; }

        public long FilesProcessedCount { get; set; }       
        public long FilesWarningCount { get; set; }
        public long FilesErrorCount { get; set; }

        public long FilesRemovedCount { get; set; }
      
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
        /// Succeeded, Warning and Error are recomputed from Result on every read and hold no state
        /// of their own.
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

        public string ScheduleDescription
        {
            get
            {
                // With no frequency, only the manual or scheduled label is returned, with no time
                // part.
                if (ScheduleFrequency == null) return FormatBackupMethod();
                // This starting value is what comes back for a frequency none of the cases below
                // handles, without the backup-method prefix.
                string frequencyName = Strings.schedule_allDays;

                switch (ScheduleFrequency)
                {
                    // Example: a scheduled Daily task at 08:30 gives the scheduled label, then in
                    // brackets the all-days text and time as built by FormatTime.
                    case (TaskFrequency.Daily):
                        frequencyName = string.Format("{0} ({1})", FormatBackupMethod(),
                                                       FormatTime(Strings.schedule_allDays));
                        break;
                    case (TaskFrequency.Weekly):
                        frequencyName = string.Format("{0} ({1})", FormatBackupMethod(),
                                                       FormatTime(Strings.schedule_allWeek));
                        break;
                    case (TaskFrequency.Monthly):
                        frequencyName = string.Format("{0} ({1})", FormatBackupMethod(),
                                                       FormatTime(Strings.schedule_allMonth));
                        break;
                    // The continuous case passes its text directly, so ScheduleTime is not shown.
                    case (TaskFrequency.Continued):
                        frequencyName = string.Format("{0} ({1})", FormatBackupMethod(),
                                                       Strings.schedule_continuously);
                        break;
                }
                return frequencyName;
            }
        }

        private string FormatBackupMethod()
        {
            // Every method other than Manually is labelled as a scheduled operation.
            return BackupMethod == Communication.BackupMethod.Manually
                       ? Strings.Manual_Operation
                       : Strings.Scheduled_Operation;
        }

        private string FormatTime(string frequency)
        {
            // A missing time leaves the frequency text unchanged; otherwise it is lower-cased and
            // combined with the time as two-digit hours and minutes, such as 08:30.
            if (ScheduleTime == null) return frequency;
            return string.Format(Strings.schedule_day_summary_format, frequency.ToLower(),
                                 string.Format("{0:hh\\:mm}", ScheduleTime));
        }

        public LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }
    }

}
