/*
 * Legacy serializable schedule task record that SaveSetConfiguration reads when migrating
 * configuration. ScheduleTaskConfigurationToScheduleTask carries over time, span, suspension flag,
 * creation date, order and frequency. It drops the ids, the main-task and subtask links, and
 * Action.
 */
using System;
using System.Collections.Generic;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;

namespace GarraLia.ServiceCommon.Business.Preferences
{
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
        public List<long> SubTasks { get; set; }
        public int Order { get; set; }
        public ScheduleTaskActions Action { get; set; }
    }
}
