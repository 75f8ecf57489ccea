using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GarraLia.RemotingSharedLib.Business;

namespace GarroTia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ExportScheduleTask
    {
        /// <summary>
        /// Gets the task identifier.
        /// </summary>
        /// <value>Task id.</value>
        public long Id { get; set; }

        /// <summary>
        /// Gets the date that this task entity was created.
        /// </summary>
        /// <value>Date at which the task was created.</value>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the action type.
        /// </summary>
        /// <value>Type of action performed.</value>
        public ScheduleTaskActions Action { get; set; }

        /// <summary>
        /// Gets the fact to be a main task. Main task are user tasks which origin persist in BCD. They can be user configured but cannot be added or deleted.
        /// </summary>
        /// <value>True if it is main task, false if not.</value>
        public bool IsMainTask { get; set; }

        /// <summary>
        /// Gets or sets the frequency type.
        /// </summary>
        /// <value>Frequency as <see cref="ScheduleTaskFrequency"/></value>.
        public ScheduleTaskFrequency Frequency { get; set; }

        /// <summary>
        /// Gets or sets the schedule time of the day at which the action must be launched.
        /// </summary>
        /// <value>Time at which the task should be launched.</value>
        /// <exception cref="FormatException">Attempt to seralize an invalid <c>TimeSpan</c></exception>
        /// <remarks>
        /// The set accessor should never be user. Use <see cref="ScheduleTimeAsString"/> instead.
        /// <para>
        /// The create delegate does not work if the TimeSpan passed to the ExportScheduleTask contains an Sub-Second amount
        /// </para>
        /// </remarks>
        [XmlIgnore]
        public TimeSpan? ScheduleTime { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="ScheduleTime"/> as text.
        /// </summary>
        /// <value>Schedule time as a punctual string.</value>
        /// <exception cref="FormatException">The value is not a well formatted string</exception>
        public string ScheduleTimeAsString
        {
            // A null time gives an empty string, which the setter turns back into null.
            get { return ScheduleTime.ToString(); }
            // TimeSpan.Parse throws FormatException on badly formatted text, for example "25:00"
            // parses only in some forms; "01:30:00" gives 1.5 hours.
            set { ScheduleTime = string.IsNullOrEmpty(value) ? (TimeSpan?)null : TimeSpan.Parse(value); }
        }

        /// <summary>
        /// Gets or sets the schedule span. This span represents the time interval within which an action should be re-launched.
        /// </summary>
        /// <value>Schedule span could be <c>null</c></value>
        public string ScheduleSpan { get; set; }

        /// <summary>
        /// Indicates whether the operation is temporarily saspended.
        /// </summary>
        /// <value>False if it should not be run, true if it is temporarily suspended.</value>
        public bool SuspendAutomaticLaunchTemporarily { get; set; }

        /// <summary>
        /// Gets or sets the first run date. The first run date is the 
        /// </summary>
        /// <value>Fist run date as a <see cref="DateTime"/> or <c>null</c>.</value>
        public DateTime? FirstRunDate { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public List<ExportScheduleTaskParam> Parameters { get; set; }

        /// <summary>
        /// Order of the task. Useful to made an custom order of each tasks.
        /// </summary>
        public int Order { get; set; }
    }
}
