/*
 * Stores one saveset's settings in a flat serializable form and converts them to and from two
 * shared transfer objects. GetSaveSetInfo and SetSaveSetInfo copy the identity and storage fields,
 * while GetSaveSetPreferences and SetSaveSetPreferences copy the file-handling, script and
 * analysis options. Schedules exist in two shapes: the obsolete PlanificationType,
 * PlanificationFirstRunDate and ScheduledTasks are marked for migration, and ScheduleTasks can be
 * filled from the old shape through ScheduleTaskConfigurationToScheduleTask and AddTask.
 * Selections are stored as SelectionItemConfiguration and SelectionFilter entries. The setters
 * rebuild these entries wholesale, and GetBackupSelectionItems hands them back as ISelectionItem
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using Microsoft.Practices.ObjectBuilder2;
using Newtonsoft.Json;

namespace GarroTia.Business.Preferences
{
    [Serializable]
    public class SaveSetConfiguration
    {
        /// <summary>
        /// The obsolete ScheduledTasks list is not created here, so it stays null unless
        /// deserialization fills it.
        /// </summary>
        public SaveSetConfiguration()
        {
            ScheduleTasks = new List<ScheduleTask>();
            SelectionItems = new List<SelectionItemConfiguration>();
            SelectionFilters = new List<SelectionFilter>();
        }

        public long SaveSetId { get; set; }

        public string SaveSetName { get; set; }

        public string ComputerId { get; set; }

        public string Version { get; set; }

        public bool IsBackupOffline { get; set; }

        public int BackupOrder { get; set; }

        public SaveSetStorageType StorageType { get; set; }

        public string LocalStoragePath { get; set; }

        public SaveSetType SaveSetType { get; set; }

        public int SnapshotDeletionDelay { get; set; }

        public bool SaveOpenFiles { get; set; }

        public bool SaveHiddenFiles { get; set; }

        public bool SaveSystemFiles { get; set; }

        public bool SavePathTooLongFiles { get; set; }

        public bool SaveAccessDeniedFiles { get; set; }

        public bool RunScriptBefore { get; set; }

        public string ScriptBefore { get; set; }

        public bool RunScriptAfter { get; set; }

        public string ScriptAfter { get; set; }

        public long LastAutomaticAnalysisDate { get; set; }

        //Differences between plannification configuration

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public PlanificationType PlanificationType { get; set; }

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public DateTime? PlanificationFirstRunDate { get; set; }

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public List<ScheduleTaskConfiguration> ScheduledTasks { get; set; }

        public List<ScheduleTask> ScheduleTasks { get; set; }
        //End Differencies

        [SerializableAttribute]
        public class SelectionItemConfiguration
        {
            /// <summary>
            /// legacy code from when selection contained the SelectionMode and no FileAttributeType.
            /// </summary>
            [JsonProperty(PropertyName = "SelectionId")]
            public int LegacySelectionMode { get; set; }
            /// <summary>
            /// Entries built by SetSelectionItemConfigurations leave LegacySelectionMode at 0. The
            /// removal of value 1 in GetBackupSelectionItems therefore only hits entries that got
            /// that value another way, such as from the "SelectionId" JSON property.
            /// </summary>
            [JsonProperty("State")]
            public SelectionItemState State { get; set; }
            [JsonProperty("Type")]
            public FileAttributeType Type { get; set; }
            /// <summary>
            /// Serialized as "Fullname". SetSelectionItemConfigurations fills it from
            /// ISelectionItem.ItemPath, and GetBackupSelectionItems maps it back to ItemPath.
            /// </summary>
            [JsonProperty("Fullname")]
            public string FullName { get; set; }
            /// <summary>
            /// Formats the entry as "{State} {Type} {FullName}", with single spaces between the
            /// parts.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} {1} {2}", State, Type, FullName);
            }
        }

        [JsonProperty(PropertyName = "SelectionItems")]
        public List<SelectionItemConfiguration> SelectionItems { get; set; }

        public List<SelectionFilter> SelectionFilters { get; set; }

        /// <summary>
        ///     Allow saveset to be backup on remote server without being connected to main server
        /// </summary>
        /// <remarks>
        ///     For retro compatibility, please use a private set method
        /// </remarks>
        public bool IsDisconnectable { get; set; }

        public string AutoconfigVersion { get; set; }

        /// <summary>
        /// Builds a new SaveSetInfo from nine identity and storage fields. SetSaveSetInfo copies
        /// the same nine back, so a field added to one side needs adding to the other for a round
        /// trip to keep it.
        /// </summary>
        public SaveSetInfo GetSaveSetInfo()
        {
            return new SaveSetInfo
                {
                    SaveSetID = SaveSetId,
                    SaveSetName = SaveSetName,
                    ComputerID = ComputerId,
                    Version = Version,
                    IsBackupOffline = IsBackupOffline,
                    BackupOrder = BackupOrder,
                    StorageType = StorageType,
                    LocalStoragePath = LocalStoragePath,
                    SaveSetType = SaveSetType
                };
        }
        
        /// <summary>
        /// Overwrites the nine fields read by GetSaveSetInfo. A null argument throws
        /// NullReferenceException on the first read, before any field has changed.
        /// </summary>
        public void SetSaveSetInfo(SaveSetInfo saveSetInfo)
        {
            SaveSetId = saveSetInfo.SaveSetID;
            SaveSetName = saveSetInfo.SaveSetName;
            ComputerId = saveSetInfo.ComputerID;
            Version = saveSetInfo.Version;
            IsBackupOffline = saveSetInfo.IsBackupOffline;
            BackupOrder = saveSetInfo.BackupOrder;
            StorageType = saveSetInfo.StorageType;
            LocalStoragePath = saveSetInfo.LocalStoragePath;
            SaveSetType = saveSetInfo.SaveSetType;
        }

        /// <summary>
        /// Copies thirteen option fields into a new SaveSetPreferences, and SetSaveSetPreferences
        /// reads back exactly the same thirteen. IsDisconnectable and AutoconfigVersion travel
        /// here, not with SaveSetInfo.
        /// </summary>
        public SaveSetPreferences GetSaveSetPreferences()
        {
            return new SaveSetPreferences
                {
                    SnapshotDeletionDelay = SnapshotDeletionDelay,
                    SaveOpenFiles = SaveOpenFiles,
                    SaveHiddenFiles = SaveHiddenFiles,
                    SaveSystemFiles = SaveSystemFiles,
                    SavePathTooLongFiles = SavePathTooLongFiles,
                    SaveAccessDeniedFiles = SaveAccessDeniedFiles,
                    RunScriptBefore = RunScriptBefore,
                    ScriptBefore = ScriptBefore,
                    RunScriptAfter = RunScriptAfter,
                    ScriptAfter = ScriptAfter,
                    LastAutomaticAnalysisDate = LastAutomaticAnalysisDate,
                    IsDisconnectable = IsDisconnectable,
                    AutoconfigVersion = AutoconfigVersion
                };
        }

        public void SetSaveSetPreferences(SaveSetPreferences saveSetPreferences)
        {
            SnapshotDeletionDelay = saveSetPreferences.SnapshotDeletionDelay;
            SaveOpenFiles = saveSetPreferences.SaveOpenFiles;
            SaveHiddenFiles = saveSetPreferences.SaveHiddenFiles;
            SaveSystemFiles = saveSetPreferences.SaveSystemFiles;
            SavePathTooLongFiles = saveSetPreferences.SavePathTooLongFiles;
            SaveAccessDeniedFiles = saveSetPreferences.SaveAccessDeniedFiles;
            RunScriptBefore = saveSetPreferences.RunScriptBefore;
            ScriptBefore = saveSetPreferences.ScriptBefore;
            RunScriptAfter = saveSetPreferences.RunScriptAfter;
            ScriptAfter = saveSetPreferences.ScriptAfter;
            LastAutomaticAnalysisDate = saveSetPreferences.LastAutomaticAnalysisDate;
            IsDisconnectable = saveSetPreferences.IsDisconnectable;
            AutoconfigVersion = saveSetPreferences.AutoconfigVersion;
        }

        /// <summary>
        /// Converts one old-format task into a ScheduleTask, carrying over time, span, order and
        /// creation date, with SuspendAutomaticLaunchTemporarily becoming Suspended. Id,
        /// MainTaskId, IsMainTask, FirstRunDate, SubTasks and Action are not carried over. The
        /// result is only returned; a caller appends it with AddTask.
        /// </summary>
        public ScheduleTask ScheduleTaskConfigurationToScheduleTask(ScheduleTaskConfiguration sheduleTaskConfiguration)
        {
            var scheduleTask = new ScheduleTask
            {
                ScheduleTime = sheduleTaskConfiguration.ScheduleTime,
                ScheduleSpan = sheduleTaskConfiguration.ScheduleSpan,
                Suspended = sheduleTaskConfiguration.SuspendAutomaticLaunchTemporarily,
                CreationDate = sheduleTaskConfiguration.CreationDate,
                Order = sheduleTaskConfiguration.Order,
            };

            // Maps the three handled old frequencies one to one. Any other Frequency value matches
            // no case, so the task keeps whatever Frequency ScheduleTask starts with.
            switch (sheduleTaskConfiguration.Frequency)
            {
                case ScheduleTaskFrequency.OneTime:
                    scheduleTask.Frequency = TaskFrequency.OneTime;
                    break;
                case ScheduleTaskFrequency.Daily:
                    scheduleTask.Frequency = TaskFrequency.Daily;
                    break;
                case ScheduleTaskFrequency.Hourly:
                    scheduleTask.Frequency = TaskFrequency.Hourly;
                    break;
            }

            return scheduleTask;
        }

        /// <summary>
        /// Appends without a duplicate check. This relies on ScheduleTasks being non-null, as the
        /// constructor leaves it.
        /// </summary>
        public void AddTask(ScheduleTask scheduleTask)
        {
            ScheduleTasks.Add(scheduleTask);
        }

        #region Selections management

        /// <summary>
        ///     Called by searching backup saveset
        /// </summary>
        public void SetSelectionFilters(IEnumerable<ISelectionFilter> selectionFilters)
        {
            // Recreates the list if deserialization or a caller left it null, then empties it so
            // the result holds exactly the given filters, in input order.
            if (SelectionFilters == null)
            {
                SelectionFilters = new List<SelectionFilter>();
            }
            SelectionFilters.Clear();

            // Only Filter and ItemPath are copied, into new SelectionFilter objects, so
            // reassigning properties on the inputs afterwards does not change the stored entries.
            selectionFilters.ForEach(
                p =>
                    SelectionFilters.Add(new SelectionFilter
                    {
                        Filter = p.Filter,
                        ItemPath = p.ItemPath
                    }));
        }

        /// <summary>
        ///     Called by normal backup saveset (to save in config the selected items with its state)
        /// </summary>
        public void SetSelectionItemConfigurations(IEnumerable<ISelectionItem> selectionItems)
        {
            // Follows the same rebuild as SetSelectionFilters: it makes sure a list exists, clears
            // it, then adds one entry per input in order, mapping ItemPath to FullName.
            if (SelectionItems == null)
            {
                SelectionItems = new List<SelectionItemConfiguration>();
            }
            SelectionItems.Clear();

            selectionItems.ForEach(
                s =>
                    SelectionItems.Add(new SelectionItemConfiguration
                    {
                        State = s.State,
                        Type = s.Type,
                        FullName = s.ItemPath,
                    }));
        }

        /// <summary>
        /// Requires SelectionItems to be non-null, unlike ClearBackupSelectionItems, which checks
        /// first.
        /// </summary>
        public void ClearSelectionItems()
        {
            SelectionItems.Clear();
        }

        public IEnumerable<ISelectionItem> GetBackupSelectionItems()
        {
            // Besides reading, this method permanently drops the legacy entries from
            // SelectionItems, so the removal persists in this object.
            if (SelectionItems == null)
            {
                SelectionItems = new List<SelectionItemConfiguration>();
            }
            // removes all item from a regular backup run if they were not in the new selection model
            SelectionItems.RemoveAll(p => p.LegacySelectionMode == 1);

            // The query is deferred. It walks SelectionItems each time the result is iterated, so
            // a later ClearBackupSelectionItems or SetSelectionItemConfigurations changes what an
            // unenumerated result yields, and each iteration creates new SelectionItem objects.
            return from c in SelectionItems
                select new SelectionItem {ItemPath = c.FullName, State = c.State, Type = c.Type};
        }

        /// <summary>
        /// Does nothing when SelectionItems is null.
        /// </summary>
        public void ClearBackupSelectionItems()
        {
            // freeing memory as this object is a cache that is accessed by the service and written in file
            if (SelectionItems!=null)
            SelectionItems.Clear();
        }
        #endregion
    }
}
