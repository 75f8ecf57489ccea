/*
 * Holds per save set state for each scheduled task: NTFS USN data, VMware CBT machine data and the
 * last snapshot hash. The indexer keys these records by task id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.IOSystem;

namespace GarraLia.Business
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

        public ScheduleTaskInfos this[Guid taskId]
        {
            get
            {
                // Reading an unknown id creates an empty record and adds it to the list, so a get
                // can grow ScheduleTasksInfos.
                ScheduleTaskInfos taskInfos = ScheduleTasksInfos.FirstOrDefault(scheduleTaskInfos => scheduleTaskInfos.TaskId == taskId);
                if (taskInfos == null)
                {
                    taskInfos = new ScheduleTaskInfos(taskId);
                    ScheduleTasksInfos.Add(taskInfos);
                }

                return taskInfos;
            }

            set
            {
                // Replaces the first entry whose TaskId matches the key; if none matches, appends
                // value as is.
                for (int i = 0; i < ScheduleTasksInfos.Count; i++)
                {
                    if (ScheduleTasksInfos[i].TaskId == taskId)
                    {
                        ScheduleTasksInfos[i] = value;
                        return;
                    }
                }

                ScheduleTasksInfos.Add(value);
            }
        }

        public class ScheduleTaskInfos
        {
            public List<NtfsUsnInfo> NtfsUsnInfos { get; set; }
            public List<VMwareCbtMachineInfo> VMwareMachineInfos { get; set; }
            public string LastSnapshotHash { get; set; }
            public Guid TaskId { get; }

            /// <summary>
            /// Both lists start empty and LastSnapshotHash starts null.
            /// </summary>
            public ScheduleTaskInfos(Guid taskId)
            {
                TaskId = taskId;
                NtfsUsnInfos = new List<NtfsUsnInfo>();
                VMwareMachineInfos = new List<VMwareCbtMachineInfo>();
            }


        }
    }
}
