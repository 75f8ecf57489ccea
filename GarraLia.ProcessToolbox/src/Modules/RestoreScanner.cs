/*
 * Turns a restore request into work items for the restore pipeline. Start either walks the
 * selection, with per-item filters, or resolves explicit item ids. Folders are recursed, files are
 * queued singly, each group component and volume is packed with its files into one work item, and
 * every queued item is marked RestoreMarked on the restore queue. Volumes without files go instead
 * to the database queue as RestoreExcluded. CountingService accumulates counts and sizes, and
 * PrepareGroupsForRestore must run before the selection loop because it sets the flag that
 * ProcessGroup reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.WorkItems;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using Unity;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.ProcessToolbox.Modules
{
    /// <summary>
    /// Scans the selection specified by a server restore job, search for files which can be restored and queues them for processing
    /// </summary>
    public class RestoreScanner : IItemProducer, IProcessItem
    {
        /// <summary>
        /// Logging interface instance
        /// </summary>
        [Dependency]
        public ILogger Log { get; set; }

        /// <summary>
        /// File system interface instance
        /// </summary>
        [Dependency]
        public IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Database persistence interface instance
        /// </summary>
        [Dependency]
        public IClientItemsRepository ItemsRepository { get; set; }

        /// <summary>
        /// Access to dto instance parameters
        /// </summary>
        [Dependency]
        public RestoreParameters RestoreParameters { get; set; }

        /// <summary>
        /// Access to counting service
        /// </summary>
        [Dependency]
        public ICountingService CountingService { get; set; }

        /// <summary>
        /// Access to File Groups
        /// </summary>
        [Dependency]
        public IEnumerable<FileGroup> FileGroups { get; set; }

        /// <summary>
        /// Access to process control interface to check for local interruptions
        /// </summary>
        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        /// <summary>
        /// Provider of events to notify client modules about scan progress
        /// </summary>
        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        /// <summary>
        /// Supplies ToIgnore, which decides from the filter matcher whether a repository folder or
        /// file is skipped.
        /// </summary>
        [Dependency]
        public RestoreHelper RestoreHelper { get; set; }

        /// <summary>
        /// Receives every folder, file, group and volume work item that is marked for restore.
        /// </summary>
        private readonly IItemSink<IWorkItem> _restoreQueue;
        /// <summary>
        /// Set by PrepareGroupsForRestore; true only when VSS preparation threw, which makes
        /// ProcessGroup skip groups whose first path segment is VSS-restorable.
        /// </summary>
        private bool _ignorerestoreGroups;
        /// <summary>
        /// Used only for volumes that have no files; they are recorded as RestoreExcluded instead
        /// of being restored.
        /// </summary>
        private IItemSink<IWorkItem> _databaseQueue;

        /// <summary>
        /// Used only by PrepareGroupsForRestore to hand VSS the list of components to restore.
        /// </summary>
        [Dependency]
        public IVssHelper VssHelper { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreScanner"/> class.
        /// </summary>
        /// <param name="restoreQueue">Queue for work items to be restored</param>
        /// <param name="databaseQueue">queue for items to be inserted into db</param>
        public RestoreScanner(IItemSink<IWorkItem> restoreQueue, IItemSink<IWorkItem> databaseQueue)
        {
            _restoreQueue = restoreQueue;
            _databaseQueue = databaseQueue;
        }

        /// <summary>
        /// Build list of work items, depending on selection, saveset type, dump type
        /// </summary>
        public void Start()
        {
            // Times the whole scan for the elements-per-minute figure in the final log line.
            var timer = Stopwatch.StartNew();
            Log.Info("Start scanning selection");

            try
            {
                // Selection mode applies filters and group preparation; the item-id branch uses
                // neither.
                if (RestoreParameters.IsRestoreSelection)
                {
                    PrepareGroupsForRestore();

                    // Excluded entries produce no work here, but PrepareGroupsForRestore and
                    // ProcessGroup still read excluded groups to subtract their components.
                    foreach (var selectionItem in RestoreParameters.Options.Selection
                        .Where(s => !s.Excluded))
                    {
                        Log.Info("Processing selected {0} : {1}", selectionItem.Type, selectionItem.ItemPath);
                        ProcessControl.CheckStopEvents();
                        var itemPath = selectionItem.ItemPath;
                        // A filter applies when its ItemPath is null (global) or equals this
                        // selection's path. Example: filters with paths null and "C:\a" both apply
                        // to selection "C:\a", while selection "C:\b" gets only the null one.
                        var filterMatcher = FileFilterHelper.MakeFilterMatcher(
                            RestoreParameters.Options.Filters.Where(sf => (sf.ItemPath ?? itemPath) == itemPath)
                                .ToList(), FileGroups.ToList());
                        switch (selectionItem.Type)
                        {
                            case FileAttributeType.Folder:
                                var dir = ItemsRepository.GetFolderByPath(selectionItem.ItemPath);
                                // continue moves on to the next selection item, skipping the whole
                                // folder subtree.
                                if (RestoreHelper.ToIgnore(dir, filterMatcher)) continue;
                                ProcessFolder(dir, filterMatcher);
                                break;

                            case FileAttributeType.File:
                                var file = ItemsRepository.GetRestorableFileByPath(selectionItem.ItemPath);
                                if (RestoreHelper.ToIgnore(file, filterMatcher)) continue;
                                ProcessFile(file);
                                break;

                            case FileAttributeType.Group:
                                ProcessGroup(selectionItem.ItemPath);
                                break;

                            case FileAttributeType.Volume:
                                ProcessVolume(selectionItem.ItemPath);
                                break;

                            default:
                                // An unknown selection type aborts the scan; the general catch
                                // below logs it and rethrows.
                                throw new ArgumentOutOfRangeException();
                        }

                    }
                }
                else
                {
                    // Ids are queued without filtering; ProcessFile skips any id whose lookup
                    // yields null.
                    foreach (var itemId in RestoreParameters.Options.ItemIds)
                    {
                        ProcessControl.CheckStopEvents();
                        var restorableFile = ItemsRepository.GetRestorableFileById(itemId);
                        ProcessFile(restorableFile);
                    }
                }
                timer.Stop();

                // Rate is count divided by elapsed minutes, truncated: 300 elements in 2 minutes
                // logs 150 elements/min.
                var count = CountingService.GetCounter(FileState.RestoreMarked);
                Log.Info("Scan ended : {0} elements in {1} ({2} elements/min)", count, timer.Elapsed, (long)(count / timer.Elapsed.TotalMinutes));
            }
            catch (OperationCanceledException)
            {
                // Cancellation propagates without being logged as an error.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is logged and rethrown to the caller.
                Log.Error(e, "scan operation failed: {0}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Does nothing; stopping relies on the CheckStopEvents calls made between items.
        /// </summary>
        public void Cancel()
        {
        }

        private void PrepareGroupsForRestore()
        {
            try
            {
                // Reset on every start so that a failure from an earlier run does not carry over.
                _ignorerestoreGroups = false;
                // Databases with user version below 14 skip VSS preparation, and groups are then
                // processed without the skip flag.
                if (ItemsRepository.GetDbUserVersion() < 14)
                    return;

                var includedGroups = RestoreParameters.Options.Selection.Where(selection => selection.Type == FileAttributeType.Group && !selection.Excluded).EmptyIfNull().ToList();
                // VSS preparation runs only for non-manual paths where at least one included
                // group's top path segment is a VSS-restorable group.
                if (!RestoreParameters.Options.IsManualPath &&
                    includedGroups.Any(group => OoConstants.VssRestorableGroups.Contains(group.ItemPath.SplitDirectorySeparatorChar()[0])))
                {
                    var excludedGroups = RestoreParameters.Options.Selection.Where(selection => selection.Type == FileAttributeType.Group && selection.Excluded).EmptyIfNull().ToList();
                    List<string> componentSelected = new List<string>();
                    foreach (var group in includedGroups.Select(group => ItemsRepository.GetRestorableGroupComponentsByPath(group.ItemPath)))
                    {
                        componentSelected.AddRange(group.Select(gr => gr.Item2.ComponentFullPath));
                    }
                    List<string> componentExcluded = new List<string>();
                    foreach (var group in excludedGroups.Select(group => ItemsRepository.GetRestorableGroupComponentsByPath(group.ItemPath)))
                    {
                        componentExcluded.AddRange(group.Select(gr => gr.Item2.ComponentFullPath));
                    }
                    // Compared by ComponentFullPath; Except also drops duplicates. Example:
                    // selected {A, B, A, C} minus excluded {B} gives {A, C}.
                    var componentsToRestore = componentSelected.Except(componentExcluded);
                    var backupInfoList = ItemsRepository.GetBackupInfos().ToList();
                    VssHelper.PrepareRestoreComponents(backupInfoList, componentsToRestore.ToList());
                }
            }
            catch (Exception e)
            {
                // The failure does not stop the scan; the flag makes ProcessGroup skip
                // VSS-restorable groups instead.
                Log.Error(e, "prepare groups to restore with VSS failed: {0}", e.Message);
                _ignorerestoreGroups = true;
            }
        }

        /// <summary>
        /// Depth-first walk: queue the folder itself, then its files, then recurse into its
        /// subfolders with the same matcher.
        /// </summary>
        private void ProcessFolder(IDirectoryInfo rootFolder, FilterMatcher filterMatcher)
        {
            // Updated on entering each folder, so the counting service holds the folder currently
            // being walked.
            CountingService.CurrentScannedDirectory = rootFolder.FullName;

            if (rootFolder.State != FileState.StorageExcluded)
            {
                // A folder with no parent is not queued itself, nor is a StorageExcluded one, but
                // its children are still walked.
                if (rootFolder.ParentId != null)
                {                    
                    _restoreQueue.Process(new DirectoryWorkItem { ItemId = rootFolder.Id, State = FileState.RestoreMarked });
                }
            }
            // Files are handled before subfolders, and each file and subfolder is checked against
            // the filter individually.
            foreach (var file in ItemsRepository.GetRestorableFilesByParentId(rootFolder.Id))
            {
                ProcessControl.CheckStopEvents();
                if (RestoreHelper.ToIgnore(file, filterMatcher)) continue;
                ProcessFile(file);
            }
            foreach (var folder in ItemsRepository.GetRestorableFoldersByParentId(rootFolder.Id))
            {
                ProcessControl.CheckStopEvents();
                if (RestoreHelper.ToIgnore(folder, filterMatcher)) continue;
                ProcessFolder(folder, filterMatcher);
            }
        }

        private void ProcessFile(IFileInfo file)
        {
            // A null file is skipped without being counted or queued.
            if (file == null) return;
            // Each queued file adds one to the count and its size to the RestoreMarked total.
            CountingService.IncrementFileCounter(FileState.RestoreMarked);
            CountingService.AddSize(FileState.RestoreMarked, file.Size);
            _restoreQueue.Process(new FileWorkItem { ItemId = file.Id, State = FileState.RestoreMarked });
        }

        private void ProcessGroup(string groupPath)
        {
            // Only VSS-restorable groups are skipped after a preparation failure; other groups
            // continue normally.
            if (_ignorerestoreGroups && OoConstants.VssRestorableGroups.Contains(groupPath.SplitDirectorySeparatorChar()[0]))
                return;
            // Excluded groups are recomputed on every call and their components matched by
            // VirtualPath, unlike PrepareGroupsForRestore, which matches by ComponentFullPath.
            var excludedGroups = RestoreParameters.Options.Selection.Where(selection => selection.Type == FileAttributeType.Group && selection.Excluded).EmptyIfNull().ToList();
            var excludedComponents = new List<string>();
            foreach (var group in excludedGroups.Select(group => ItemsRepository.GetRestorableGroupComponentsByPath(group.ItemPath)))
            {
                excludedComponents.AddRange(group.Select(gr => gr.Item2.VirtualPath));
            }

            // Item1 is the group id used to fetch files, and Item2 is the component whose
            // VirtualPath is tested against exclusions.
            foreach (var groupComponent in ItemsRepository.GetRestorableGroupComponentsByPath(groupPath).Where(gpItem => !excludedComponents.Contains(gpItem.Item2.VirtualPath)))
            {
                // One work item per component carries all of its files; the group count rises once
                // per component, and the size rises once per file.
                var componentWorkItem = new GroupWorkItem(groupComponent.Item1, groupComponent.Item2);
                CountingService.IncrementGroupCounter(FileState.RestoreMarked);
                foreach (var fi in ItemsRepository.GetRestorableFilesForGroupId(groupComponent.Item1))
                {
                    CountingService.AddSize(FileState.RestoreMarked, fi.Size);
                    componentWorkItem.Files.Add(new FileWorkItem { ItemId = fi.Id, State = FileState.RestoreMarked, GroupId = groupComponent.Item1 });
                }
                _restoreQueue.Process(componentWorkItem);
            }
        }

        private void ProcessVolume(string volumePath)
        {
            // Disk packs are searched in order, and the first volume whose name path-equals the
            // selection is used.
            foreach (var diskPackInfo in ItemsRepository.GetRestorableDiskPackInfos())
            {
                Log.Info("Start Processing Volume " + volumePath);
                var volume = diskPackInfo.VolumeInfos.FirstOrDefault(p => p.VolumeName != null && volumePath.PathEquals(p.VolumeName));
                if (volume != null)
                {
                    Log.Info("Processing Volume " + volumePath);
                  
                    // The volume counter counts only volumes that have files.
                    if (volume.Files.Any()) CountingService.IncrementVolumeCounter(FileState.RestoreMarked);
                    var volWorkItem = new VolumeWorkItem(volume.Id, volume);
                    if (volume.Files.Any())
                    {

                        foreach (var fi in volume.Files)
                        {
                            var file = ItemsRepository.GetFileById(fi);
                            CountingService.AddSize(FileState.RestoreMarked, file.Size);
                            volWorkItem.Files.Add(new FileWorkItem { ItemId = file.Id, State = FileState.RestoreMarked, VolumeId = volume.Id });
                        }
                        _restoreQueue.Process(volWorkItem);
                    }
                    else
                    {
                        // An empty volume bypasses restore and is sent to the database queue
                        // marked RestoreExcluded.
                        volWorkItem.State = FileState.RestoreExcluded;
                        _databaseQueue.Process(volWorkItem);
                    }                  
                    // Returning here stops the search, so later disk packs are never checked for
                    // the same volume.
                    return;
                }
            }
            // Reached only when no disk pack holds a volume with this name.
            Log.Error("Volume {0} not found", volumePath);
        }
    }
}
