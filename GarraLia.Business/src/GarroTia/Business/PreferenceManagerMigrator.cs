/*
 * Upgrades a stored configuration to version 12. MigrateConfiguration first adjusts the common
 * application preferences. It then checks each saveset against the running software version and
 * applies cumulative step migrations, chosen by the configuration's current ConfigurationVersion.
 * Only after every saveset is handled does it stamp version 12, so each saveset sees the old
 * version. The group step queries an IGroupBrowserManager from the service locator and rewrites
 * selection items and filters into group entries. The schedule steps rebuild tasks and split
 * multi-day weekly tasks. MigrateLocalApplicationPreferences separately moves the last user SID
 * out of a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.Business.Preferences;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.Utils.Extensions.Core;
using GarraLia.ServiceCommon.SystemIO;
using System.IO;
using Microsoft.Practices.ServiceLocation;

namespace GarroTia.Business
{
    public static class PreferenceManagerMigrator
    {
        #region fields

        private const string OutlookVirtualpath = @"Email\Microsoft Outlook";
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("PreferenceManagerMigrator");

        #endregion

        #region public methods

        /// <summary>
        /// Migrates local application configuration
        /// </summary>
        /// <param name="configurationVersion">current version of configuration</param>
        /// <param name="localAppPref">configuration to migrate</param>
        public static void MigrateLocalApplicationPreferences(int configurationVersion, LocalApplicationPref localAppPref)
        {
            // Versions below 7 kept the last user SID in a file under common application data. Its
            // first line becomes LastUserSID, or null if the file has no lines.
            if (configurationVersion < 7)
            {
                string lastSidPath = Path.Combine(SpecialFolder.CommonApplicationData, "last.sid");

                if (File.Exists(lastSidPath))
                {
                    string[] lines = File.ReadAllLines(lastSidPath);
                    localAppPref.LastUserSID = lines.FirstOrDefault();

                    //Do not write 'last.sid' file anymore
                    try
                    {
                        // A failed delete is only logged, so the SID already read is kept and
                        // migration carries on.
                        File.Delete(lastSidPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Cannot delete last sid file", ex);
                    }
                }
            }
        }

        /// <summary>
        /// For versions below 8 the stored ExecuteBackupInForeground flag is inverted, so true
        /// becomes false. It reads the old version, so it must run before the version is stamped.
        /// </summary>
        private static void MigrateCommonAppPreferences(Configuration configuration)
        {
            if (configuration.CommunApplicationPref == null)
            {
                return;
            }

            if (configuration.ConfigurationVersion < 8)
            {
                configuration.CommunApplicationPref.ExecuteBackupInForeground = !configuration.CommunApplicationPref.ExecuteBackupInForeground;
            }
        }

        /// <summary>
        /// Returns true when at least one saveset went through step migrations. A saveset newer
        /// than the software raises SoftVersionException unchanged; any other failure is wrapped in
        /// MigrationException. The version is set to 12 even when there are no savesets.
        /// </summary>
        public static bool MigrateConfiguration(Configuration configuration)
        {
            try
            {
                if (configuration.CommunApplicationPref != null)
                {
                    MigrateCommonAppPreferences(configuration);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Migration failed for common application preferences", ex);
                throw new MigrationException("Migration failed for common application preferences", ex);
            }

            bool success = false;
            if (configuration.SaveSetConfigurationList != null)
            {
                foreach (SaveSetConfiguration saveSet in configuration.SaveSetConfigurationList.Values)
                {
                    try
                    {
                        // Example: saveset version "13.0" with software version 12.5 stops the
                        // whole migration. A null or empty version skips the check. A malformed
                        // version string throws inside new Version, and that error ends up wrapped
                        // as a MigrationException.
                        if (!string.IsNullOrEmpty(saveSet.Version) && SoftwareInfo.Version < new Version(saveSet.Version))
                        {
                            Logger.Error(string.Format("Saveset '{0}' has a version '{1}' > of product version {2}", saveSet.SaveSetName, saveSet.Version, SoftwareInfo.Version));
                            throw new SoftVersionException();
                        }

                        // The OR keeps success true once any saveset has reported a migration.
                        success |= MigrateConfiguration(configuration, saveSet);

                        if (success)
                            Logger.InfoFormat("Saveset migrated '{0}'", saveSet.SaveSetName);
                    }
                    catch (SoftVersionException)
                    {
                        // It is rethrown as is, so callers can tell a too-new saveset from a
                        // failed migration.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(string.Format("Migration failed for saveset '{0}' , {1}", saveSet.SaveSetName, ex.Message), ex);
                        throw new MigrationException(ex.Message, saveSet.SaveSetName, saveSet.Version, SoftwareInfo.Version.ToString(), ex);
                    }
                }
            }

            // This must stay after the loop, because each per-saveset call decides which steps to
            // run from the version being replaced here.
            configuration.ConfigurationVersion = 12;
            return success;
        }

        /// <summary>
        /// The steps are cumulative thresholds. Version 5 runs steps 3, 4 and 5 but not 2. Version
        /// 9 runs only step 5. Versions 11 and below return true even when no step applies.
        /// </summary>
        private static bool MigrateConfiguration(Configuration configuration, SaveSetConfiguration saveSet)
        {
            if (configuration.ConfigurationVersion >= 12)
            {
                return false;
            }

            if (configuration.ConfigurationVersion < 2)
            {
                MigrateConfiguration2(saveSet);
            }
            //Groups
            if (configuration.ConfigurationVersion < 7)
            {
                MigrateConfiguration3(saveSet);
            }
            if (configuration.ConfigurationVersion < 8)
            {
                MigrateConfiguration4(saveSet);
            }
            if (configuration.ConfigurationVersion < 11)
            {
                MigrateConfiguration5(saveSet);
            }

            Logger.InfoFormat("Configuration Migration successfull for saveset '{0}' ", saveSet.SaveSetId);

            return true;
        }

        /// <summary>
        /// Check if migration is needed
        /// </summary>
        /// <param name="configuration">configuration to test</param>
        /// <returns>true if configuration is older than version 12</returns>
        public static bool MigrationNeeded(Configuration configuration)
        {
            return configuration.ConfigurationVersion < 12;
        }

        /// <summary>
        /// Reruns group detection on every saveset whatever the configuration version.
        /// </summary>
        public static void MigrateGroups(PreferencesManager pref)
        {
            foreach (SaveSetConfiguration saveSetConfig in pref.Configuration.SaveSetConfigurationList.Values)
            {
                MigrateConfiguration3(saveSetConfig);
                Logger.InfoFormat("Groups migrated for saveset '{0}'", saveSetConfig.SaveSetName);
            }
        }

        #endregion
        #region private methods

        private static void MigrateConfiguration2(SaveSetConfiguration saveSet)
        {
            // Set the value to the old static value to keep the old behavior
            saveSet.SnapshotDeletionDelay = 7;
        }

        /// <summary>
        /// Starts from all non-excluded selection items and walks the root groups. For each group
        /// it finds the groups whose content is already selected, removes the matching items and
        /// filters, and adds the groups as Normal group items. Only Normal and Include items are
        /// written back; the filters list is edited in place and then reassigned.
        /// </summary>
        private static void MigrateConfiguration3(SaveSetConfiguration saveSet)
        {
            List<ISelectionItem> selection = saveSet.GetBackupSelectionItems()
                .Where(s => s.State != SelectionItemState.Exclude).ToList();
            List<SelectionFilter> filters = saveSet.SelectionFilters;
            var browser = ServiceLocator.Current.GetInstance<IGroupBrowserManager>();
            // The handle from an empty path lists the top-level groups. The finally block releases
            // it even when walking fails.
            long groupId = browser.StartLoadingGroup(string.Empty);

            try
            {
                // int.MaxValue fetches every item in one call.
                foreach (var item in browser.GetNextGroupItems(groupId, int.MaxValue))
                {
                    List<GroupItem> addedList = GetSelectedGroups(browser, selection, filters, item);

                    addedList.ForEach(g => Logger.InfoFormat("Group {0} added in selection", g.VirtualPath));

                    // The new group items join the selection, so they take part in the matching
                    // for groups handled later.
                    selection.AddRange(addedList.Select(newGroup => new SelectionItem(newGroup.VirtualPath, FileAttributeType.Group)
                    {
                        State = SelectionItemState.Normal
                    }));
                }
            }
            finally
            {
                browser.StopLoadingGroup(groupId);
            }

            // update selection items configuration
            saveSet.SetSelectionItemConfigurations(
                selection.Where(s => s.State.In(SelectionItemState.Normal, SelectionItemState.Include)));
            saveSet.SelectionFilters = filters;
        }

        /// <summary>
        /// A leaf group counts as selected when any path in its Selection matches a Normal
        /// selection item. For an inner group, every migrated descendant is collected. If each
        /// direct child is itself in that list, the list collapses to the parent alone. Example:
        /// group A with leaves B and C, both selected, gives [A]; only B selected gives [B].
        /// </summary>
        private static List<GroupItem> GetSelectedGroups(IGroupBrowserManager browser, List<ISelectionItem> selection, List<SelectionFilter> filters, GroupItem item)
        {
            var migratedGroups = new List<GroupItem>();
            long subId = browser.StartLoadingGroup(item.VirtualPath);
            
            try
            {
                //browser group children
                var subItems = browser.GetNextGroupItems(subId, int.MaxValue);
                // A group with no children is treated as a leaf and matched against the user's
                // selection.
                if (subItems.Count == 0)
                {
                    //group content found in user selection
                    bool selected = item.Selection != null &&
                                    item.Selection.Any(s => selection.Any(cs =>
                                        cs.State == SelectionItemState.Normal &&
                                        cs.ItemPath.IsIdenticalPath(s.ItemPath)));

                    //on outlook: check for parent path match instead
                    if (item.Selection != null && item.VirtualPath == OutlookVirtualpath)
                    {
                        // For the Outlook group this result replaces the first one: it compares
                        // the parent directory of each group path with the selection, rather than
                        // the path itself.
                        selected = item.Selection.Any(s => selection.Any(cs =>
                                        cs.State == SelectionItemState.Normal &&
                                        cs.ItemPath.IsIdenticalPath(s.ItemPath.GetParentDirectory())));
                    }

                    //group contains user selection -> migrate
                    if (selected)
                    {
                        // The matched items are removed before the group is returned, so a parent
                        // that later collapses its children has nothing left to remove.
                        RemoveItemFromSelection(item, selection, filters);
                        migratedGroups.Add(item);
                    }
                }
                else
                {
                    var childrenNotMigrated = false;

                    foreach (GroupItem sub in subItems)
                    {
                        migratedGroups.AddRange(GetSelectedGroups(browser, selection, filters, sub));
                        // A child counts only if it appears itself, either as a selected leaf or
                        // as a collapsed parent; a child with only some of its descendants
                        // migrated keeps the parent from collapsing.
                        childrenNotMigrated |= !migratedGroups.Contains(sub);
                    }

                    if (!childrenNotMigrated)
                    {
                        migratedGroups.Clear();
                        migratedGroups.Add(item);
                    }
                }
            }
            finally
            {
                browser.StopLoadingGroup(subId);
            }

            return migratedGroups;
        }

        /// <summary>
        /// Iterating over array copies lets items be removed from the lists during the loop.
        /// </summary>
        private static void RemoveItemFromSelection(GroupItem item, List<ISelectionItem> selection, List<SelectionFilter> filters)
        {
            Logger.InfoFormat("Group {0} detected, following items removed from selection/filters", item.VirtualPath);
            foreach (var testRemove in selection.ToArray())
            {
                bool toBeRemoved;
                // For the Outlook group, selection items match the parent directory of the group's
                // paths, as in the detection step.
                if (item.VirtualPath == OutlookVirtualpath)
                {
                    toBeRemoved = item.Selection.Any(s => ((string)s.ItemPath).GetParentDirectory().IsIdenticalPath(testRemove.ItemPath));
                }
                else
                {
                    toBeRemoved = item.Selection.Any(s => ((string)s.ItemPath).IsIdenticalPath(testRemove.ItemPath));
                }

                if (toBeRemoved)
                {
                    selection.Remove(testRemove);
                    Logger.InfoFormat("    - {0}", testRemove.ItemPath);
                }
            }

            foreach (var testRemove in filters.ToArray())
            {
                // Filters are matched on the exact path only, even for the Outlook group.
                if (item.Selection.Any(s => s.ItemPath.IsIdenticalPath(testRemove.ItemPath)))
                {
                    filters.Remove(testRemove);
                    Logger.InfoFormat("    - {0} ({1})", testRemove.Filter, testRemove.ItemPath);
                }
            }
        }

        /// <summary>
        /// Converts the old scheduled tasks and drops the ones whose action is Forget. A main task
        /// sets PlanificationType and the first run date; if several exist, the last one wins. The
        /// other tasks are converted to ScheduleTask, and each takes SnapshotDeletionDelay as its
        /// MaxSnapshot.
        /// </summary>
        private static void MigrateConfiguration4(SaveSetConfiguration saveSet)
        {
            //Planification Migration - monthly tasks are not managed
            if (saveSet.ScheduledTasks != null)
            {
                //Get Main Save set config
                var mainTasks = saveSet.ScheduledTasks.Where(t => t.Action != ScheduleTaskActions.Forget);
                var newScheduleTasks = new List<ScheduleTask>();

                foreach (var scheduledTask in mainTasks)
                {
                    if (scheduledTask.IsMainTask)
                    {
                        // The mapping shifts down one unit: Daily becomes Hour, Hourly becomes
                        // Minute, and Weekly becomes Day.
                        switch (scheduledTask.Frequency)
                        {
                            case ScheduleTaskFrequency.Daily:
                                saveSet.PlanificationType = PlanificationType.Hour;
                                break;

                            case ScheduleTaskFrequency.Hourly:
                                saveSet.PlanificationType = PlanificationType.Minute;
                                break;

                            case ScheduleTaskFrequency.Weekly:
                                saveSet.PlanificationType = PlanificationType.Day;
                                break;

                            default:

                                //Test with case old wizard
                                if (scheduledTask.SubTasks != null && scheduledTask.SubTasks.Any())
                                {
                                    // Without subtasks, PlanificationType stays as it was.
                                    saveSet.PlanificationType = PlanificationType.Day;
                                }

                                break;
                        }

                        saveSet.PlanificationFirstRunDate = scheduledTask.FirstRunDate;
                    }
                    else
                    {
                        ScheduleTask newScheduledTask = saveSet.ScheduleTaskConfigurationToScheduleTask(scheduledTask);
                        newScheduledTask.MaxSnapshot = saveSet.SnapshotDeletionDelay;

                        if (newScheduledTask.Frequency == TaskFrequency.Weekly)
                        {
                            // The "D," prefix marks the span as a list of days, which MigrateTasks
                            // later splits. Example: "1,3" becomes "D,1,3".
                            newScheduledTask.ScheduleSpan = "D," + newScheduledTask.ScheduleSpan;
                        }

                        newScheduleTasks.Add(newScheduledTask);
                    }
                }

                // The task list is replaced only when the old scheduled tasks exist.
                saveSet.ScheduleTasks = newScheduleTasks;
            }

            // following code removes file system tree items that migrated to group, group will be recalculated after migration is complete.
            saveSet.SelectionItems.RemoveAll(p => p.LegacySelectionMode == (int)FileSystemMode.Tree);
        }

        /// <summary>
        /// Clears the first run date and makes sure a task list exists. Every existing task is
        /// suspended unless PlanificationType is Day. For Minute, a daily task is added for days 1
        /// to 5 at 00:01; it is added after the loop, so it stays unsuspended. Weekly tasks are
        /// then split.
        /// </summary>
        private static void MigrateConfiguration5(SaveSetConfiguration saveSet)
        {
            // remove action has been migrated to v6 configuration format
            // create v7 schedule tasks for a v6 configuration 

            saveSet.PlanificationFirstRunDate = null;

            // Without this, the loop and the Add below would fail on a missing list.
            if(saveSet.ScheduleTasks == null)
                saveSet.ScheduleTasks = new List<ScheduleTask>();

            // v6 saveset was created with a v7, update scheduled tasks.
            foreach (var scheduleTask in saveSet.ScheduleTasks)
            {
                scheduleTask.Suspended = (saveSet.PlanificationType != PlanificationType.Day);
                scheduleTask.MaxSnapshot = saveSet.SnapshotDeletionDelay; // this value will be repaired by migrategroup
            }

            if (saveSet.PlanificationType == PlanificationType.Minute)
            {
                // create a taks to replace planification minutes.
                saveSet.ScheduleTasks.Add(
                    new ScheduleTask
                        {
                            CreationDate = DateTime.Now,
                            MaxSnapshot = saveSet.SnapshotDeletionDelay, // this value will be repaired by migrategroup
                            Frequency = TaskFrequency.Daily,
                            Id = Guid.NewGuid(),
                            Order = saveSet.ScheduleTasks.Count + 1,
                            ScheduleTime = new TimeSpan(0,1,0),
                            ScheduleSpan = "1,2,3,4,5",
                            Suspended = false
                        }
                    );
            }

            MigrateTasks(saveSet);
        }

        /// <summary>
        /// Caps each task's MaxSnapshot at 60 in place. Each weekly task whose span lists several
        /// days after "D" is split into one task per day: "D,1,3" gives "D,1" and "D,3". A single
        /// day such as "D,2", or a span without "D", is kept as it is.
        /// </summary>
        private static void MigrateTasks(SaveSetConfiguration saveSet)
        {
            var tasks = saveSet.ScheduleTasks.ToList();
            var update = new List<ScheduleTask>();

            // remove weekly or monthly saveset with day number spanned into distinct task

            foreach (var task in tasks.OrderBy(s=>s.Order))
            {
                // vss deletion plan maxsnapshot is limited to 60 days.
                task.MaxSnapshot = Math.Min(task.MaxSnapshot, 60); 

                if (task.Frequency == TaskFrequency.Weekly)
                {
                    // split days in a single task into multiple tasks.
                    var dayspan = new Queue<string>(task.ScheduleSpan.Split(','));
                    // Split always returns at least one element, so this Dequeue has something to
                    // take.
                    var firstFrag = dayspan.Dequeue();

                    if (firstFrag == "D") // and there is more than one day separated by a ','
                    {
                        if (dayspan.Count > 1)
                        {
                            while (dayspan.Any())
                            {
                                // Each new task is built from the original through its
                                // constructor, with only the span set to one day.
                                var newTask = new ScheduleTask(task)
                                    {
                                        ScheduleSpan = String.Format("D,{0}", dayspan.Dequeue())
                                    };
                                update.Add(newTask);
                            }
                        }
                        else
                        {
                            update.Add(task);
                        }
                    }
                    else
                    {
                        update.Add(task);
                    }
                }
                else
                {
                    update.Add(task);
                }
            }

            // tasks have been updated
            if (tasks.Count != update.Count)
            {
                int order=1;
                update.ForEach(s => s.Order = order++);
                saveSet.ScheduleTasks = update;
            }
        }
        #endregion
    }
}
