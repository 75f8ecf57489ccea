/*
 * Per-save-set state kept locally: the save set element, its synchronization state, and
 * per-schedule-task change-tracking data (NTFS USN entries, VMware CBT entries and the last
 * snapshot hash). Entries are reached through the Guid indexer, which matches on each stored
 * entry's TaskId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;

namespace GarroTia.RemotingServer
{
    public class LocalSaveSetInfo
    {
        public SaveSetElement SaveSetElement { get; set; }
        public List<ScheduleTaskInfos> ScheduleTasksInfos { get; set; }
        public SynchronizationState SynchronizationState { get; set; }

        public LocalSaveSetInfo(SaveSetElement saveSetElement)
        {
            SaveSetElement = saveSetElement;
            ScheduleTasksInfos = new List<ScheduleTaskInfos>();
        }

        public class ScheduleTaskInfos
        {
            public List<NtfsUsnInfo> NtfsUsnInfos { get; set; }
            public List<VMwareCbtMachineInfo> VMwareMachineInfos { get; set; }
            public string LastSnapshotHash { get; set; }
            public Guid TaskId { get; }

            public ScheduleTaskInfos(Guid taskId)
            {
                TaskId = taskId;
                NtfsUsnInfos = new List<NtfsUsnInfo>();
                VMwareMachineInfos = new List<VMwareCbtMachineInfo>();
            }
        }

        public ScheduleTaskInfos this[Guid taskId]
        {
            get
            {
                // Reading creates and stores an empty entry when none has the id, so a lookup
                // never returns null but does grow the list.
                var info = ScheduleTasksInfos.FirstOrDefault(scheduleTaskInfos => scheduleTaskInfos.TaskId == taskId);
                if (info == null)
                {
                    info = new ScheduleTaskInfos(taskId);
                    ScheduleTasksInfos.Add(info);
                }
                return info;
            }
            // Replaces the first entry with the id, or appends otherwise; the stored value keeps
            // its own TaskId, and later lookups match on that.
            set
            {
                // update it or create, doesn't matter
                var n = ScheduleTasksInfos.Count;
                for (var i = 0; i < n; i++)
                {
                    if (ScheduleTasksInfos[i].TaskId == taskId)
                    {
                        ScheduleTasksInfos[i] = value;
                        return;
                    }
                }
                ScheduleTasksInfos.Add(value);
                return;
            }
        }
    }
}
