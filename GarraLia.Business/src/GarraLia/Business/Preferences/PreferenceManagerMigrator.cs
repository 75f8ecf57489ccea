/*
 * Upgrades a loaded Configuration and local application preferences from older configuration
 * versions to version 18. MigrateConfiguration is the entry point: it first reworks common
 * preferences, then checks each save set against the product version and runs the version-gated
 * steps on it in ascending order. Only after every save set has been handled is the configuration
 * stamped with 18. The group step walks the group browser tree and replaces individually selected
 * paths by their enclosing groups. The schedule steps first turn legacy tasks into ScheduleTask
 * objects, then split weekly tasks and renumber them.
 */
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;

namespace GarraLia.Business.Preferences
{
    /// <summary>
    /// Migrade different kind of preferences for program progression
    /// </summary>
    public class PreferenceManagerMigrator
    {
        readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Services that are not injected as properties are resolved from this container when a
        /// step needs them.
        /// </summary>
        [Dependency]
        public Unity.IUnityContainer Container { get; set; }
        [Dependency]
        public IFileSystem FileSystem { get; set; }
        [Dependency]
        public IGroupBrowserManager GroupBrowserManager { get; set; }

        /// <summary>
        /// Virtual path of the one group whose Selection entries are matched through their parent
        /// directories instead of their own paths.
        /// </summary>
        private const string OutlookVirtualpath = @"Email\Microsoft Outlook";

        /// <summary>
        /// Migrates the last user SID from legacy 'last.sid' file, to the 'LocalApplicationPref.LastUserSID' property
        /// </summary>
        public void MigrateLocalApplicationPreferences(int configurationVersion, LocalApplicationPref localAppPref)
        {
            // The legacy file is only consulted for configurations below version 7; for newer
            // versions it is ignored even if it exists.
            if (configurationVersion < 7)
            {
                var userSidFile = Path.Combine(FileSystem.CommonApplicationData, "last.sid");
                if (File.Exists(userSidFile))
                {
                    // Only the first line is kept, and an empty file gives null. The SID is stored
                    // before the delete, so a failed delete is only logged and the value is still
                    // migrated.
                    localAppPref.LastUserSID = File.ReadAllLines(userSidFile).FirstOrDefault();
                    try
                    {
                        File.Delete(userSidFile);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Cannot delete last sid file");
                    }
                }
            }
        }

        // Migrates common application preferences 
        private void MigrateCommonAppPreferences(Configuration configuration)
        {
            // MigrateConfiguration already checks this, but the method also guards itself.
            if (configuration.CommunApplicationPref == null)
                return;
				
            if (configuration.ConfigurationVersion < 8)
            {
                // For versions below 8 the stored flag is inverted once. The final stamp to 18
                // stops this branch from running, and flipping the flag, a second time.
                configuration.CommunApplicationPref.ExecuteBackupInForeground = !configuration.CommunApplicationPref.ExecuteBackupInForeground;
            }

            // The VMware password rework is not version-gated. It runs whenever a local user
            // password is still stored.
            var localPref = Container.Resolve<IPreferencesManager>().LocalPref;
            if (!string.IsNullOrEmpty(localPref.UserPassword))
            {
                var hypervisors =
                    configuration.CustomApplications.Where(app => app.Type == GroupApplicationType.VMware);
                foreach (var hypervisor in hypervisors)
                {
                    var parameters = hypervisor.GetParameters<VMwareHypervisorItem>();
                    var pwdManager = Container.Resolve<PasswordManager>();
                    // Each stored password is decrypted with the locally decrypted user password
                    // as key, then encrypted again with PasswordManager's own Encrypt and written
                    // back through SetParameters.
                    parameters.Password = pwdManager.Encrypt(pwdManager.DecryptWithKey(parameters.Password,
                        Container.Resolve<IServicePlatformFactory>().Crypto.LocalDecrypt(localPref.UserPassword)));
                    hypervisor.SetParameters(parameters);
                }

                // Clearing the stored user password afterwards keeps the rework above from running
                // again on passwords that are already re-encrypted.
                Container.Resolve<IPreferencesManager>().SetLocalPrefUserPassword("");
            }
        }

        // Migrates configuration 
        public bool MigrateConfiguration(Configuration configuration)
        {
            // A failure here is wrapped in MigrationException and stops the migration before any
            // save set is touched.
            try
            {
                // common
                if (configuration.CommunApplicationPref != null)
                {
                    MigrateCommonAppPreferences(configuration);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Migration failed for common application preferences");
                throw new MigrationException("Migration failed for common application preferences", ex);
            }
            // savesets
            bool anyMigration = false;
            if (configuration.SaveSetConfigurationList != null)
            {
                foreach (var saveSetConfig in configuration.SaveSetConfigurationList.Values)
                {
                    try
                    {
                        // A save set written by a newer product version aborts the whole
                        // migration, for example product 6.0 with save set "6.1". An empty Version
                        // skips the check. A malformed string makes the Version constructor throw,
                        // and that error is wrapped below.
                        if (!string.IsNullOrEmpty(saveSetConfig.Version) && SoftwareInfo.Version < new Version(saveSetConfig.Version))
                        {
                            _logger.Error($"Saveset '{saveSetConfig.SaveSetName}' has a version '{saveSetConfig.Version}' > of product version {SoftwareInfo.Version}");
                            throw new SoftVersionException();
                        }

                        // The flag only accumulates, so once one save set has migrated the info
                        // line below is written for every later save set too.
                        anyMigration |= MigrateConfiguration(configuration, saveSetConfig);
                        if (anyMigration)
                        {
                            _logger.Info("Saveset migrated '{0}'", saveSetConfig.SaveSetName);
                        }
                    }
                    catch (SoftVersionException)
                    {
                        // Rethrown unwrapped so callers can tell a too-new save set from an
                        // ordinary migration failure.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, "Migration failed for saveset '" + saveSetConfig.SaveSetName + "' , " + ex.Message);
                        throw new MigrationException(ex.Message, saveSetConfig.SaveSetName, saveSetConfig.Version, SoftwareInfo.Version.ToString(), ex);
                    }
                }
            }
            // The stamp must come after the loop because the per-save-set overload reads
            // ConfigurationVersion. It is applied even when there is no save set list, but not
            // when an exception escaped.
            configuration.ConfigurationVersion = 18;
            return anyMigration;
        }

        // Migrates a SaveSet configuration
        private bool MigrateConfiguration(Configuration configuration,
            SaveSetConfiguration saveSet)
        {
            // The steps are cumulative. Version 6 runs steps 3, 4, 5 and 6; version 10 runs only 5
            // and 6; version 18 or higher returns false with nothing changed.
            if (configuration.ConfigurationVersion >= 18)
                return false;

            if (configuration.ConfigurationVersion < 2)
            {
                // < v4.0.5
                MigrateConfiguration2(saveSet);
            }

            if (configuration.ConfigurationVersion < 7)
            {
                // < v5.4.0.5
                // avoid groups
                MigrateConfiguration3(saveSet);
            }

            if (configuration.ConfigurationVersion < 8)
            {
                // < v5.4.0.5
                // schedules
                MigrateConfiguration4(saveSet);
            }

            if (configuration.ConfigurationVersion < 11)
            {
                // < v5.4.4
                //schedules
                MigrateConfiguration5(saveSet);
            }

			// Always true at this point, because the early return above already handles 18 and
			// higher, so step 6 runs for every save set that migrates.
			if (configuration.ConfigurationVersion < 18)
            {
                // < v6.0.0.6697
                MigrateConfiguration6(saveSet);
            }
			
            _logger.Info("Configuration Migration successfull for saveset '{0}' ", saveSet.SaveSetId);

            return true;
        }

        /// <summary>
        /// Uses the same threshold as the early return in the per-save-set overload and the final
        /// stamp.
        /// </summary>
        public bool MigrationNeeded(Configuration configuration)
        {
            return configuration.ConfigurationVersion < 18;
        }

        /// <summary>
        /// Runs the group step on every save set with no version check and no MigrationException
        /// wrapping. The save set list is dereferenced without a null check.
        /// </summary>
        public void MigrateGroups(PreferencesManager pref)
        {
            foreach (var saveSetConfig in pref.Configuration.SaveSetConfigurationList.Values)
            {
                MigrateConfiguration3(saveSetConfig);
                _logger.Info("Groups migrated for saveset '{0}'", saveSetConfig.SaveSetName);
            }
        }

        /// <summary>
        /// Create default snapshoot deletion time
        /// </summary>
        private void MigrateConfiguration2(SaveSetConfiguration saveSet)
        {
            // Overwrites any existing value. Steps 4 and 5 later copy this delay into each task's
            // MaxSnapshot.
            saveSet.SnapshotDeletionDelay = 7;
        }

        /// <summary>
        /// Migrate "avoid services group" as selection
        /// </summary>
        private void MigrateConfiguration3(SaveSetConfiguration saveSet)
        {
            // Entries already removed from a group are dropped up front, so they are neither
            // matched against groups nor saved again.
            var selectionItems =
                   saveSet.GetBackupSelectionItems(Container.Resolve<IPreferencesManager>(), true)
                       .Where(s => s.State != SelectionItemState.RemovedFromGroup).ToList();
            var filters = saveSet.SelectionFilters;

            var browser = GroupBrowserManager;
            // An empty path opens the root listing. Each top-level group is then walked by
            // GetSelectedGroups, which opens its own browser sessions, and finally stops this
            // session even if the walk throws.
            var sid = browser.StartLoadingGroup(string.Empty);
            try
            {
                foreach (var systemItem in browser.GetNextGroupItems(sid, int.MaxValue))
                {
                    var itemsToSelect = GetSelectedGroups(browser, selectionItems, filters, systemItem);
                    itemsToSelect.ForEach(g => _logger.Info("Group {0} added in selection", g.VirtualPath));
                    // GetSelectedGroups has already removed the individual paths from this same
                    // list, so each group found is added back as one recursive folder selection
                    // keyed by its virtual path.
                    selectionItems.AddRange(itemsToSelect.Select(newGroup => new SelectionItem(newGroup.VirtualPath, FileAttributeType.SnapshotSource | FileAttributeType.Folder | FileAttributeType.Recursive) { State = SelectionItemState.Selected }));
                }
            }
            finally
            {
                browser.StopLoadingGroup(sid);
            }

            // Only Selected and Outdated entries are saved. The filters list was edited in place
            // by RemoveItemFromSelection and is assigned back.
            saveSet.SetSelectionItemConfigurations(selectionItems.Where(s => s.State.In(SelectionItemState.Selected, SelectionItemState.Outdated)));
            saveSet.SelectionFilters = filters;
        }

        /// <summary>
        /// Returns the highest groups under item that count as selected. Example: group A has leaf
        /// children B and C, both selected. The loop yields [B, C], every child is present, so the
        /// result becomes [A]. If C is not selected, only [B] is returned.
        /// </summary>
        private List<GroupItem> GetSelectedGroups(IGroupBrowserManager browser, List<ISelectionItem> selection, List<SelectionFilter> filters, GroupItem item)
        {
            var items = new List<GroupItem>();
            var sid = browser.StartLoadingGroup(item.VirtualPath);
            try
            {
                var childItems = browser.GetNextGroupItems(sid, int.MaxValue);

                if (childItems.Count == 0)
                {
                    // A leaf group counts as selected when at least one of its Selection paths
                    // matches a Selected entry. A null Selection gives false, so nothing is
                    // returned.
                    var allChildOrSubChildSelected = item.Selection != null && item.Selection.Any(s =>
                                                         selection.Any(cs => cs.State == SelectionItemState.Selected && cs.ItemPath.PathEquals(s.ItemPath)));

                    // For the Outlook group this result replaces the one above entirely, because
                    // there the selection holds the parent folders of the group's paths.
                    if (item.Selection != null && item.VirtualPath == OutlookVirtualpath)
                    {
                        // special outlook case
                        // the group has its subfolders selected but not one of its direct file folders
                        allChildOrSubChildSelected = item.Selection.Any(s =>
                             selection.Any(cs => cs.State == SelectionItemState.Selected && cs.ItemPath.PathEquals(s.ItemPath.GetParentDirectory())));
                    }

                    // group was empty, so individually selected
                    if (!allChildOrSubChildSelected)
                        return items;

                    // remove item from selection (replace by group)
                    RemoveItemFromSelection(item, selection, filters);

                    // Returning the leaf itself lets the parent's Contains check see that this
                    // child was fully taken.
                    items.Add(item);
                }
                else
                {
                    bool tmp = false;
                    foreach (var groupItem in childItems)
                    {
                        items.AddRange(GetSelectedGroups(browser, selection, filters, groupItem));
                        // Becomes true as soon as one child is not returned as itself. A child
                        // only partly covered by deeper groups therefore also blocks the parent
                        // from replacing it.
                        tmp |= !items.Contains(groupItem);
                    }

                    if (!tmp)
                    {
                        // Every child came back whole. Their individual paths were already removed
                        // during the recursion, so the parent simply replaces them without another
                        // removal pass.
                        items.Clear();
                        items.Add(item);
                    }
                }
            }
            finally
            {
                browser.StopLoadingGroup(sid);
            }
            return items;
        }

        private void RemoveItemFromSelection(GroupItem item, List<ISelectionItem> selection, List<SelectionFilter> filters)
        {
            _logger.Info("Group {0} detected, following items removed from selection/filters", item.VirtualPath);
            // Iterating over a copy allows entries to be removed from the live list inside the
            // loop. item.Selection is non-null here, because the caller only gets this far after a
            // non-null match.
            var removeItems = selection.ToArray();
            for (int i = 0; i < removeItems.Length; i++)
            {
                var testRemove = removeItems[i];
                bool testExists;
                if (item.VirtualPath == OutlookVirtualpath)
                {
                    // For Outlook, selection entries are compared with the parent directories of
                    // the group's paths. Filters below are always compared with the paths
                    // themselves.
                    testExists = item.Selection.Any(s => s.ItemPath.GetParentDirectory().PathEquals(testRemove.ItemPath));
                }
                else
                {
                    testExists = item.Selection.Any(s => s.ItemPath.PathEquals(testRemove.ItemPath));
                }

                if (testExists)
                {
                    selection.Remove(testRemove);
                    _logger.Info("    - {0}", testRemove.ItemPath);
                }
            }

            var filtersArray = filters.ToArray();
            for (int i = 0; i < filtersArray.Length; i++)
            {
                var testRemove = filtersArray[i];
                if (item.Selection.Any(s => s.ItemPath.PathEquals(testRemove.ItemPath)))
                {
                    filters.Remove(testRemove);
                    _logger.Info("    - {0} ({1})", testRemove.Filter, testRemove.ItemPath);
                }
            }
        }


        /// <summary>
        /// Migrate schedule into max 1 scheduletask by save
        /// </summary>
        private void MigrateConfiguration4(SaveSetConfiguration saveSet)
        {
            // ScheduledTasks holds the legacy entries and ScheduleTasks the new list. When the
            // legacy list is null, the new list is left as it was.
            if (saveSet.ScheduledTasks != null)
            {
                var newTasks = new List<ScheduleTask>();
                // Tasks whose action is DoNotExecuteBackup are dropped and not converted.
                foreach (var task in saveSet.ScheduledTasks.Where(t => t.Action != ScheduleTaskActions.DoNotExecuteBackup))
                {
                    if (task.IsMainTask)
                    {
                        // The main task only sets the planification type. Other frequencies switch
                        // it to Manual only when the task has sub-tasks; otherwise the current
                        // type is kept.
                        switch (task.Frequency)
                        {
                            case ScheduleTaskFrequency.Realtime:
                                saveSet.PlanificationType = PlanificationType.Realtime;
                                break;
                            case ScheduleTaskFrequency.CDP:
                                saveSet.PlanificationType = PlanificationType.Cdp;
                                break;
                            case ScheduleTaskFrequency.Manual:
                                saveSet.PlanificationType = PlanificationType.Manual;
                                break;
                            default:
                                if (task.SubTasks != null && task.SubTasks.Any())
                                    saveSet.PlanificationType = PlanificationType.Manual;
                                break;
                        }
                    }
                    else
                    {
                        // not main task
                        var newTask = saveSet.ScheduleTaskConfigurationToScheduleTask(task);
                        newTask.MaxSnapshot = saveSet.SnapshotDeletionDelay;
                        if (newTask.Frequency == TaskFrequency.Weekly)
                        {
                            // The "D," prefix marks weekly spans so that MigrateTasks can split
                            // them later, for example "1,3" becomes "D,1,3".
                            newTask.ScheduleSpan = "D," + newTask.ScheduleSpan;
                        }
                        newTasks.Add(newTask);
                    }
                }
                saveSet.ScheduleTasks = newTasks;
            }

            // remove legacy exclude mode selection items
            saveSet.SelectionItems.RemoveAll(
                p => p.LegacySelectionMode == 1);
        }

        /// <summary>
        /// Migrate scheduling into general schedule (not per saveset)
        /// migrate outdated snapshots deletion parameter into tasks new parameter
        /// </summary>
        private void MigrateConfiguration5(SaveSetConfiguration saveSet)
        {
            if (saveSet.ScheduleTasks == null)
            {
                // Guarantees a list for the loop below and for MigrateTasks.
                saveSet.ScheduleTasks = new List<ScheduleTask>();
            }

            // suspend all tasks unless planification is manual
            foreach (var scheduledTask in saveSet.ScheduleTasks)
            {
                // Tasks stay active only under manual planification. For any other planification
                // type they are suspended.
                scheduledTask.Suspended = saveSet.PlanificationType != PlanificationType.Manual;
                scheduledTask.MaxSnapshot = saveSet.SnapshotDeletionDelay;
            }

            // A CDP save set gets one extra daily task at 00:01 that is not suspended. Its Order
            // is count + 1, so it sorts after the existing tasks.
            if (saveSet.PlanificationType == PlanificationType.Cdp)
            {
                // add a full backup task
                saveSet.ScheduleTasks.Add(
                    new ScheduleTask
                    {
                        CreationDate = DateTime.Now,
                        MaxSnapshot = saveSet.SnapshotDeletionDelay,
                        Frequency = TaskFrequency.Daily,
                        Id = Guid.NewGuid(),
                        Order = saveSet.ScheduleTasks.Count + 1,
                        ScheduleTime = new TimeSpan(0, 1, 0),
                        ScheduleSpan = "1,2,3,4,5",
                        Suspended = false
                    });
            }

            MigrateTasks(saveSet);
        }

        private void MigrateTasks(SaveSetConfiguration saveSet)
        {
            // Works on a copy, so the saved list only changes if the replacement below happens.
            var tasks = saveSet.ScheduleTasks.ToList();
            var newTasks = new List<ScheduleTask>();

            foreach (var task in tasks.OrderBy(s => s.Order))
            {
                // max value = 60
                task.MaxSnapshot = Math.Min(task.MaxSnapshot, 60);

                if (task.Frequency == TaskFrequency.Weekly)
                {
                    var asTime = task.ScheduleSpan.Split(',');
                    Queue<string> liste = new Queue<string>(asTime);

                    switch (liste.Dequeue())
                    {
                        case "D":
                            // Only "D" spans with two or more tokens are split. "D,1,3" becomes
                            // two copies with "D,1" and "D,3", while "D,1" is kept as it is. An
                            // empty span splits to [""] and falls to the default branch.
                            if (liste.Count > 1)
                            {
                                while (liste.Any())
                                {
                                    var newTask = new ScheduleTask(task)
                                    {
                                        ScheduleSpan = "D," + liste.Dequeue()
                                    };
                                    newTasks.Add(newTask);
                                }
                            }
                            else
                            {
                                newTasks.Add(task);
                            }
                            break;
                        default:
                            newTasks.Add(task);
                            break;
                    }
                }
                else
                {
                    newTasks.Add(task);
                }
            }

            // Orders are renumbered from 1 and the list replaced only when splitting changed the
            // count. Otherwise the original list, and its original order, is kept.
            if (tasks.Count != newTasks.Count)
            {
                int order = 1;
                newTasks.ForEach(s => s.Order = order++);
                saveSet.ScheduleTasks = newTasks;
            }
        }

        /// <summary>
        /// Migrate last automatic analysis date from save set configuration to the protocol provider
        /// </summary>
        private void MigrateConfiguration6(SaveSetConfiguration saveSet)
        {
            var preferencesManager = Container.Resolve<IPreferencesManager>();
            // The date is only pushed for save sets that the preferences manager still knows
            // about.
            if (preferencesManager.GetSaveSetInfo(saveSet.SaveSetId, false) != null)
            {
                DateTime lastAnalysisDate = DateTime.Now;
                // The stored value is read as ticks. A zero value falls back to the current time.
                if (saveSet.LastAutomaticAnalysisDate != default(long))
                {
                    lastAnalysisDate = new DateTime(saveSet.LastAutomaticAnalysisDate);
                }
                Container.Resolve<IHttpProtocolProvider>().SetLastAnalysisDate(saveSet.SaveSetId, lastAnalysisDate);
            }
        }
    }
}
