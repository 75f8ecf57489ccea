/*
 * Old-format scheduled task record, marked obsolete and used as the input to
 * SaveSetConfiguration.ScheduleTaskConfigurationToScheduleTask. That conversion reads Frequency,
 * ScheduleTime, ScheduleSpan, SuspendAutomaticLaunchTemporarily, CreationDate and Order, and reads
 * none of the other properties.
 */
using System;
using System.Collections.Generic;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;

namespace GarroTia.Business.Preferences
{
    /// <summary>
    ///     For configuration compatibility. This is how tasks were created until 6.2.0.
    /// </summary>
    [Serializable]
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public class ScheduleTaskConfiguration : IScheduleTaskConfiguration
    {
        public long Id { get; set; }
        public long MainTaskId { get; set; }

        public DateTime CreationDate { get; set; }

        public bool IsMainTask { get; set; }

        public ScheduleTaskFrequency Frequency { get; set; }

        public TimeSpan? ScheduleTime { get; set; }

        public string ScheduleSpan { get; set; }

        public bool SuspendAutomaticLaunchTemporarily { get; set; }

        public DateTime? FirstRunDate { get; set; }

        /// <summary>
        /// SubTasks has no initializer, so it is null unless it is set.
        /// </summary>
        public List<long> SubTasks { get; set; }

        public int Order { get; set; }

        public ScheduleTaskActions Action { get; set; }
    }
}
