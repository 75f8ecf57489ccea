using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Represents a backup schedule task with a fill properties or a pre-defined one according to the <see cref="TaskType"/> enumeration.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public class ScheduleTask : IExtensibleDataObject
    {
        /// <summary>
        /// Unique identifier (GUID) for each task
        /// </summary>
        [DataMember]
        public Guid Id { get; internal set; }

        /// <summary>
        /// Type of the schedule (Hourly, Daily, Monthly, Manual, Custom)
        /// </summary>
        [DataMember]
        public TaskType Task { get; set; }

        /// <summary>
        /// Launch time, only applicable for the custom task.
        /// </summary>
        [DataMember]
        public TimeSpan? LaunchTime { get; set; }

        /// <summary>
        /// Guideline syntax for specifying the delay between each launch of the task.
        /// </summary>
        [DataMember]
        public String ScheduleSpan { get; set; }

        /// <summary>
        /// How many snapshots to retain for this task
        /// Zero means unlimited retention.
        /// </summary>
        [DataMember]
        public Int32 Retention { get; set; }

        /// <summary>
        /// Unknown data members from newer contract versions are held here and serialized back out.
        /// Id has an internal setter, so outside this assembly it is only assigned through
        /// deserialization. This property keeps the fields around it intact.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }
    }
}
