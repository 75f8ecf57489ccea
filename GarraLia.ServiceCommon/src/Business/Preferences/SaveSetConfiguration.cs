/*
 * Serializable, JSON-mapped configuration for one save set that flattens its info, preferences,
 * schedule tasks, selection items and filters into one object. Two pairs of methods copy fields
 * between this object and SaveSetInfo or SaveSetPreferences, so a new property must be added to
 * both methods of its pair to round-trip. Obsolete members keep older configurations readable, and
 * ScheduleTaskConfigurationToScheduleTask converts a legacy task into a current ScheduleTask. The
 * selection setters replace their lists wholesale. GetBackupSelectionItems prunes legacy entries
 * and can expand placeholders in special paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.Utils;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ServiceCommon.Business.Preferences
{
   [Serializable]
    public class SaveSetConfiguration
    {
        

        /// <summary>
        /// Creates the three current lists so a new object can be filled without null checks. The
        /// obsolete ScheduledTasks list is not created and stays null unless set.
        /// </summary>
        public SaveSetConfiguration()
        {
            ScheduleTasks=new List<ScheduleTask>();
            SelectionItems = new List<SelectionItemConfiguration>();
            SelectionFilters=new List<SelectionFilter>();
        }
        #region properties
        //-SaveSetInfo-
        public long SaveSetId { get; set; }
        public string SaveSetName { get; set; }
        public string ComputerId { get; set; }
        public string Version { get; set; }
        public bool IsBackupOffline { get; set; }
        public int BackupOrder { get; set; }
        public SaveSetStorageType StorageType { get; set; }
        public string LocalStoragePath { get; set; }
        public SaveSetType SaveSetType { get; set; }

        //-SaveSetPreferences-
        public int SnapshotDeletionDelay { get; set; }

        public bool SaveOpenFiles { get; set; }

        public bool SaveHiddenFiles { get; set; }

        public bool SaveSystemFiles { get; set; }

        public bool SavePathTooLongFiles { get; set; }

        public bool SaveAccessDeniedFiles { get; set; }

        public bool RunScriptBefore { get; set; }

        public string ScriptBefore { get; set; }

        public Guid CredentialIdScriptBefore { get; set; }

        public bool RunScriptAfter { get; set; }

        public string ScriptAfter { get; set; }

        public Guid CredentialIdScriptAfter { get; set; }

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public long LastAutomaticAnalysisDate { get; set; }

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public PlanificationType PlanificationType { get; set; }

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public DateTime? PlanificationFirstRunDate { get; set; }

        [Obsolete("Utilisé seulement pour la migration de la configuration")]
        public List<ScheduleTaskConfiguration> ScheduledTasks { get; set; }

        /// <summary>
        /// The current task list. It differs by one letter from the legacy ScheduledTasks property
        /// above.
        /// </summary>
        public List<ScheduleTask> ScheduleTasks { get; set; }

        /// <summary>
        /// The explicit name fixes the JSON key, so renaming the property does not change how
        /// stored configurations are read.
        /// </summary>
        [JsonProperty("SelectionItems")] public List<SelectionItemConfiguration> SelectionItems
        {
            get;
            set;
        }

        public List<SelectionFilter> SelectionFilters { get; set; }

        public bool IsDisconnectable { get; set; }

        public string AutoconfigVersion { get; set; }

        public bool SavePermissions { get; set; }

        #endregion

        #region SaveSetInfo
        /// <summary>
        /// Builds a new SaveSetInfo on each call by copying the nine save-set fields.
        /// </summary>
        public SaveSetInfo GetSaveSetInfo()
        {
            var info = new SaveSetInfo();
            info.SaveSetID = SaveSetId;
            info.SaveSetName = SaveSetName;
            info.ComputerID = ComputerId;
            info.Version = Version;
            info.IsBackupOffline = IsBackupOffline;
            info.BackupOrder = BackupOrder;
            info.StorageType = StorageType;
            info.LocalStoragePath = LocalStoragePath;
            info.SaveSetType = SaveSetType;
            return info;
        }

        /// <summary>
        /// Overwrites the same nine fields. A null argument throws NullReferenceException before
        /// any field changes.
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
        #endregion

        #region SaveSetPreferences
        /// <summary>
        /// Copies fifteen preference fields into a new SaveSetPreferences. Schedule tasks and
        /// selections are not part of it.
        /// </summary>
        public SaveSetPreferences GetSaveSetPreferences()
        {
            var preferences = new SaveSetPreferences();
            preferences.SnapshotDeletionDelay = SnapshotDeletionDelay;
            preferences.SaveOpenFiles = SaveOpenFiles;
            preferences.SaveHiddenFiles = SaveHiddenFiles;
            preferences.SaveSystemFiles = SaveSystemFiles;
            preferences.SavePathTooLongFiles = SavePathTooLongFiles;
            preferences.SaveAccessDeniedFiles = SaveAccessDeniedFiles;
            preferences.RunScriptBefore = RunScriptBefore;
            preferences.ScriptBefore = ScriptBefore;
            preferences.CredentialIdScriptBefore = CredentialIdScriptBefore;
            preferences.RunScriptAfter = RunScriptAfter;
            preferences.ScriptAfter = ScriptAfter;
            preferences.CredentialIdScriptAfter = CredentialIdScriptAfter;
            preferences.IsDisconnectable = IsDisconnectable;
            preferences.AutoconfigVersion = AutoconfigVersion;
            preferences.SavePermissions = SavePermissions;
            return preferences;
        }

        /// <summary>
        /// The exact inverse of GetSaveSetPreferences, field for field.
        /// </summary>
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
            CredentialIdScriptBefore = saveSetPreferences.CredentialIdScriptBefore;
            RunScriptAfter = saveSetPreferences.RunScriptAfter;
            ScriptAfter = saveSetPreferences.ScriptAfter;
            CredentialIdScriptAfter = saveSetPreferences.CredentialIdScriptAfter;
            IsDisconnectable = saveSetPreferences.IsDisconnectable;
            AutoconfigVersion = saveSetPreferences.AutoconfigVersion;
            SavePermissions = saveSetPreferences.SavePermissions;
        }
        #endregion
        /// <summary>
        /// Copies time, span, creation date and order, and maps SuspendAutomaticLaunchTemporarily
        /// to Suspended. Id, MainTaskId, IsMainTask, SubTasks and Action are not carried over. The
        /// result is not added to ScheduleTasks; callers use AddTask for that.
        /// </summary>
        public ScheduleTask ScheduleTaskConfigurationToScheduleTask(ScheduleTaskConfiguration sheduleTaskConfiguration)
        {
            var scheduleTask = new ScheduleTask();
            scheduleTask.ScheduleTime = sheduleTaskConfiguration.ScheduleTime;
            scheduleTask.ScheduleSpan = sheduleTaskConfiguration.ScheduleSpan;
            scheduleTask.Suspended = sheduleTaskConfiguration.SuspendAutomaticLaunchTemporarily;
            scheduleTask.CreationDate = sheduleTaskConfiguration.CreationDate;
            scheduleTask.Order = sheduleTaskConfiguration.Order;
            // Only Daily, Weekly and Monthly are mapped. Any other value leaves Frequency at
            // ScheduleTask's default.
            switch (sheduleTaskConfiguration.Frequency)
            {
                case ScheduleTaskFrequency.Daily:
                    scheduleTask.Frequency = TaskFrequency.Daily;
                    break;
                case ScheduleTaskFrequency.Weekly:
                    scheduleTask.Frequency = TaskFrequency.Weekly;
                    break;
                case ScheduleTaskFrequency.Monthly:
                    scheduleTask.Frequency = TaskFrequency.Monthly;
                    break;
            }
            return scheduleTask;
        }

        /// <summary>
        /// Appends without a duplicate check. It throws if ScheduleTasks was set to null, for
        /// example by deserializing a null value.
        /// </summary>
        public void AddTask(ScheduleTask scheduleTask)
        {
            ScheduleTasks.Add(scheduleTask);
        }

        /// <summary>
        /// Replaces all filters, copying Filter and ItemPath into new SelectionFilter objects.
        /// Clear runs before the argument is read, so a null argument empties the list and then
        /// throws.
        /// </summary>
        public void SetSelectionFilters(IEnumerable<ISelectionFilter> selectionFilters)
        {
            if (SelectionFilters == null)
            {
                SelectionFilters = new List<SelectionFilter>();
            }

            SelectionFilters.Clear();
            SelectionFilters
                .AddRange(selectionFilters.Select(p => new SelectionFilter { Filter = p.Filter, ItemPath = p.ItemPath }));
        }
        /// <summary>
        /// Replaces all items, mapping ItemPath to FullName. LegacySelectionMode stays 0, so these
        /// items survive the pruning in GetBackupSelectionItems.
        /// </summary>
        public void SetSelectionItemConfigurations(IEnumerable<ISelectionItem> selectionItems)
        {
            if (SelectionItems == null)
            {
                SelectionItems = new List<SelectionItemConfiguration>();
            }

            SelectionItems.Clear();

            SelectionItems.AddRange(
                selectionItems.Select(
                    s => new SelectionItemConfiguration { State = s.State, Type = s.Type, FullName = s.ItemPath }));
        }

        /// <summary>
        /// Expects SelectionItems to be non-null. ClearBackupSelectionItems is the variant that
        /// tolerates null.
        /// </summary>
        public void ClearSelectionItems()
        {
            SelectionItems.Clear();
        }

        /// <summary>
        /// Has side effects on the stored configuration: it creates the list if missing and
        /// permanently removes items whose LegacySelectionMode (JSON key "SelectionId") is 1. The
        /// returned sequence is lazy, so each enumeration builds new SelectionItem objects and
        /// reflects any later changes to SelectionItems.
        /// </summary>
        public IEnumerable<ISelectionItem> GetBackupSelectionItems(IPreferencesManager applicationPreferences, bool expand = true)
        {
            if (SelectionItems == null)
            {
                SelectionItems = new List<SelectionItemConfiguration>();
            }
            SelectionItems.RemoveAll(p => p.LegacySelectionMode == 1);
            return SelectionItems.Select(
                c =>
                {
                    var item = new SelectionItem();
                    // Only SPECIAL_FILE and SPECIAL_FOLDER items are expanded, and only when
                    // expand is true, using '%', '{' and '}' as placeholder delimiters. Any other
                    // type, or expand set to false, returns FullName unchanged.
                    item.ItemPath =
                        expand &&
                        (c.Type.In(
                            FileAttributeType.SPECIAL_FILE,
                            FileAttributeType.SPECIAL_FOLDER))
                            ? EnvironmentVariableHelper.ExpandPlaceHolderVariables(
                                c.FullName,
                                applicationPreferences,
                                new[] { '%', '{', '}' })
                            : c.FullName;
                    item.State = c.State;
                    item.Type = c.Type;

                    return item;
                });
        }

        public void ClearBackupSelectionItems()
        {
            SelectionItems?.Clear();
        }


        /// <summary>
        /// The JSON keys differ from the property names: LegacySelectionMode is stored as
        /// "SelectionId" and FullName as "Fullname". Changing an attribute would stop existing
        /// configurations from loading into that property.
        /// </summary>
        [Serializable]
        public class SelectionItemConfiguration
        {
            [JsonProperty("SelectionId")] public int LegacySelectionMode { get; set; }

            [JsonProperty("State")] public SelectionItemState State { get; set; }

            [JsonProperty("Type")] public FileAttributeType Type { get; set; }

            [JsonProperty("Fullname")] public string FullName { get; set; }

            public override string ToString()
            {
                return $"{State} {Type} {FullName}";
            }
        }
    }
}
