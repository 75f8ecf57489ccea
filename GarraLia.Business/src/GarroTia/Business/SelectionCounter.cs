/*
 * Counts the files and total size of backup selection items on background delegates and streams
 * progress to a remote client through IMessage. Each count uses a helper that is registered in
 * _countHelpers under its item path, so a cancel call can find it and set its stop flag. Directory
 * and group trees are read through browser objects kept in two token-keyed dictionaries.
 * StartLoading* creates a browser and returns a token, GetNext* fetches items, and StopLoading*
 * disposes it. Group counts walk a group hierarchy, either live or inside a snapshot, and send a
 * final report with ContinueRunning false when they finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using GarroTia.IOSystem.DiscUtils;
using GarroTia.IOSystem.GroupSystem;
using GarroTia.IOSystem.Impersonation;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Collections;
using log4net;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;

namespace GarroTia.Business
{
    public class SelectionCounter
    {
        /// <summary>
        /// Shared by this class and its nested helpers, which log errors raised by progress
        /// handlers.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("SelectionCounter");

        /// <summary>
        /// Helpers under count, keyed by selection item path; a new count for the same path
        /// replaces the entry. It is a plain Dictionary, so every access is made under
        /// LockCancelCounter.
        /// </summary>
        private readonly Dictionary<string, DirectoryFileCountHelper> _countHelpers =
            new Dictionary<string, DirectoryFileCountHelper>(new GenericCompare<string>());

        /// <summary>
        /// Volume, snapshot and BMR browsers, keyed by tokens from StartLoadingBranch and disposed
        /// by StopLoadingBranch.
        /// </summary>
        private readonly ConcurrentDictionary<long, IVolumeBrowser> _browserList =
            new ConcurrentDictionary<long, IVolumeBrowser>();

        /// <summary>
        /// Group browsers, keyed by tokens from StartLoadingGroup and disposed by StopLoadingGroup.
        /// </summary>
        private readonly ConcurrentDictionary<long, IGroupBrowser> _groupBrowserList =
            new ConcurrentDictionary<long, IGroupBrowser>();

        private readonly GarraLia.ServiceCommon.Repositories.ISaveSetRepository _saveSetRepository;
        private readonly SaveSetElement _saveSetElement;
        /// <summary>
        /// One counter feeds both kinds of token through Interlocked.Increment, so a group token
        /// and a branch token never share a value: a first group load returns 1 and a following
        /// branch load returns 2.
        /// </summary>
        private long _token;
        /// <summary>
        /// Static, so it is shared by every SelectionCounter instance and guards _countHelpers
        /// together with the remove-then-report steps.
        /// </summary>
        private static readonly object LockCancelCounter = new object();
        /// <summary>
        /// Child container created on first use by StartLoadingBranch for BMR or granular
        /// snapshots. FileCount reads snapshot files through it while it exists, and
        /// EndApplicationsBrowsing disposes it and sets it back to null.
        /// </summary>
        private IUnityContainer _granularContainer;

        public SelectionCounter(
            IUnityContainer container,
            GarraLia.ServiceCommon.Repositories.ISaveSetRepository saveSetRepository,
            SaveSetElement saveSetElement)
        {
            _saveSetRepository = saveSetRepository;
            _saveSetElement = saveSetElement;
            UnityContainer = container;
        }

        public IUnityContainer UnityContainer { get; }

        /// <summary>
        /// Sets the helper's StopCounting flag, then spins until HasStopped reads true. The lock
        /// stays held throughout, so no worker can remove the helper or send its final report
        /// meanwhile. An unknown path does nothing.
        /// </summary>
        public void CancelSelectionCounter(string path)
        {
            lock (LockCancelCounter)
            {
                if (_countHelpers.TryGetValue(path, out var countHelper))
                {
                    countHelper.StopCounting = true;

                    while (!countHelper.HasStopped)
                    {
                        Thread.SpinWait(1);
                    }
                }
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant, so the nested lock taken by CancelSelectionCounter does
        /// not block here. Cancelling only sets flags and never removes entries, so enumerating the
        /// dictionary stays valid.
        /// </summary>
        public void CancelSelectionCounters()
        {
            lock (LockCancelCounter)
            {
                foreach (var pair in _countHelpers)
                {
                    CancelSelectionCounter(pair.Key);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: the count runs on a delegate thread, and EndInvoke is passed as the
        /// completion callback. CountSelection catches and logs its own exceptions.
        /// </summary>
        public void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem,
            string id, IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null,
            string letterDrive = null)
        {
            Action action = () => CountSelection(selectionItem, client, id, fileFilters,
                scanOptions, snapshot, letterDrive);
            action.BeginInvoke(action.EndInvoke, null);
        }

        /// <summary>
        /// The helper is built without filters or file groups, so every item is accepted. It is
        /// registered before any work starts so that cancellation can reach it. One of three paths
        /// follows: a snapshot count, a live count when the group is found, or an immediate zero
        /// report.
        /// </summary>
        public void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem,
            string id, SnapshotElement snapshot = null, string letterDrive = null)
        {
            var countHelper =
                new SimpleDirectoryFileCountHelper(null, null)
                {
                    OnProgressHandler = OnSelectionCounterProgress, TargetName = selectionItem.ItemPath,
                    FileCount = 0, FileSize = 0, Id = id, Client = client, StopCounting = false, HasStopped = true
                };

            lock (LockCancelCounter)
            {
                _countHelpers[selectionItem.ItemPath] = countHelper;
            }

            if (snapshot != null)
            {
                // CountSnapshotSelectionFilesForGroup has no handler of its own, so failures are
                // logged here on the worker thread.
                Action action = () =>
                {
                    try
                    {
                        CountSnapshotSelectionFilesForGroup(client, selectionItem.ItemPath, countHelper,
                            snapshot, letterDrive);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Count selection failed", ex);
                    }
                };
                action.BeginInvoke(action.EndInvoke, null);
                return;
            }

            // The group lookup runs on the caller's thread; only the counting is moved to the
            // background.
            var groupItem = GetGroup(selectionItem.ItemPath);

            if (groupItem != null)
            {
                Action action = () => CountBackupSelectionFilesForGroup(client, groupItem, selectionItem.ItemPath,
                    countHelper);
                action.BeginInvoke(action.EndInvoke, null);
                return;
            }

            // No group matches the path, so the client gets the zero totals with ContinueRunning
            // false.
            RaiseScanProgressEvent(OnSelectionCounterProgress,
                selectionItem.ItemPath, countHelper.FileCount, countHelper.FileSize,
                false, countHelper.Id, client);
        }

        /// <summary>
        /// FileCount here counts groups, not files. Each group with at least one restorable file
        /// adds 1, plus its restorable size. Example: a parent holding 3 files of 100 bytes in all
        /// and an empty child gives FileCount 1 and FileSize 100. The snapshot stays open for the
        /// whole walk and is disposed before the final report.
        /// </summary>
        private void CountSnapshotSelectionFilesForGroup(IMessage client, string selectionItemPath,
            DirectoryFileCountHelper helper,
            SnapshotElement snapshot, string letterDrive = null)
        {
            long groupSize;
            using (
                var snapdata = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive)
            )
            {
                int filesCount;
                // Depth-first recursion over the snapshot's group tree; filesCount and groupSize
                // are shared out variables that are overwritten at each node. The stop check at
                // each node ends only that call, so the caller checks the flag again afterwards.
                void CountSnapshotFiles(long? id)
                {
                    if (helper.StopCounting)
                    {
                        helper.HasStopped = true;
                        return;
                    }

                    snapdata.GetRestorableCountforGroup(id, out filesCount, out groupSize);

                    if (filesCount > 0)
                    {
                        helper.FileCount++;
                        helper.FileSize += groupSize;
                    }

                    var childGroupIds = snapdata.GetGroupsIdByParentId(id);
                    foreach (long childGroupId in childGroupIds)
                    {
                        CountSnapshotFiles(childGroupId);
                    }
                }

                // A path unknown to the snapshot gives null and skips the walk.
                long? parentGroupId = snapdata.GetGroupIdByPath(selectionItemPath);

                // If the path is unknown in the snapshot, the helper is removed and a final report
                // with the zero totals is sent, unless cancelled.
                if (parentGroupId == null)
                {
                    lock (LockCancelCounter)
                    {
                        _countHelpers.Remove(selectionItemPath);

                        if (helper.StopCounting)
                            return;
                    }

                    RaiseScanProgressEvent(OnSelectionCounterProgress,
                        selectionItemPath, helper.FileCount, helper.FileSize,
                        false, helper.Id, client);
                    return;
                }

                CountSnapshotFiles(parentGroupId);

                // Recursive returns do not carry the stop signal, so it is read again here before
                // any report is sent.
                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                // A forced report with ContinueRunning true goes out first. The helper is then
                // removed under the lock, and only an uncancelled count sends the final report
                // with ContinueRunning false.
                helper.RaiseScanProgressEvent(true, true);

                lock (LockCancelCounter)
                {
                    _countHelpers.Remove(selectionItemPath);

                    if (helper.StopCounting)
                        return;
                }
            }

            RaiseScanProgressEvent(OnSelectionCounterProgress,
                selectionItemPath, helper.FileCount, helper.FileSize,
                false, helper.Id, client);
        }

        /// <summary>
        /// The finally sends a final report and unregisters the helper even if CountGroupFiles
        /// throws, with whatever partial totals were reached. The exception still propagates
        /// afterwards.
        /// </summary>
        private void CountBackupSelectionFilesForGroup(IMessage client, GroupItem groupItem, string selectionItemPath,
            DirectoryFileCountHelper helper)
        {
            try
            {
                CountGroupFiles(client, groupItem, selectionItemPath, helper);
            }
            finally
            {
                RaiseScanProgressEvent(OnSelectionCounterProgress,
                    selectionItemPath, helper.FileCount, helper.FileSize, false, helper.Id, client);

                lock (LockCancelCounter)
                {
                    _countHelpers.Remove(selectionItemPath);
                }
            }
        }

        /// <summary>
        /// A group with a Selection is a leaf. Its selection items are sized with throwaway
        /// helpers, and the group adds 1 to FileCount plus their combined size. Any other group
        /// opens a group browser and recurses into its children.
        /// </summary>
        private void CountGroupFiles(IMessage client, GroupItem groupItem, string selectionItemPath,
            DirectoryFileCountHelper helper)
        {
            if (groupItem.Selection != null)
            {
                foreach (ISelectionItem selectionItem in groupItem.Selection)
                {
                    // This helper has no handler, filters or Options, so it accepts every item and
                    // its progress calls send nothing; only its FileSize is read back.
                    var countHelper = new SimpleDirectoryFileCountHelper(null, null) { HasStopped = true };
                    // CountGroupSelection registers this helper under the selection item's own
                    // path for the duration, so cancelling that path targets it.
                    CountGroupSelection(selectionItem, groupItem.VirtualPath, countHelper);
                    helper.FileSize += countHelper.FileSize;
                }

                helper.FileCount++;

                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                // Two forced reports go out per leaf group: one through the helper's handler and
                // one sent directly, both with ContinueRunning true.
                helper.RaiseScanProgressEvent(true, true);

                RaiseScanProgressEvent(OnSelectionCounterProgress,
                    selectionItemPath, helper.FileCount, helper.FileSize, true, helper.Id, client);
            }
            else
            {
                // A single fetch with timeout 0 is made. An empty result already disposes the
                // browser inside GetNextGroupItems, and the later StopLoadingGroup is then a
                // no-op.
                long branchToken = StartLoadingGroup(groupItem.VirtualPath);

                try
                {
                    var child = GetNextGroupItems(branchToken, 0);

                    foreach (GroupItem groupChild in child)
                    {
                        CountGroupFiles(client, groupChild, selectionItemPath, helper);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one subtree is logged and swallowed, so the parent keeps
                    // counting its other children with partial totals.
                    Logger.Error("Count selection failed", ex);
                }
                finally
                {
                    StopLoadingGroup(branchToken);
                }
            }
        }

        /// <summary>
        /// Descends from the root, at each level taking the first child whose VirtualPath is a
        /// prefix of itemPath. It returns when an exact match is found, or null when no child
        /// matches. The match is case-sensitive and requires a separator after the group path, so a
        /// path like "A\\B2" does not match the group "A\\B".
        /// </summary>
        private GroupItem GetGroup(string itemPath)
        {
            long branchToken = StartLoadingGroup("");

            try
            {
                GroupItem group;
                do
                {
                    // Each level is read in one batch with an int.MaxValue timeout.
                    group = GetNextGroupItems(branchToken, int.MaxValue).FirstOrDefault(g =>
                        g.VirtualPath == itemPath || itemPath.StartsWith(g.VirtualPath + "\\"));

                    if (group != null)
                    {
                        // The previous level's browser is disposed before the next one opens, so
                        // one browser is live at a time; the finally disposes the last one,
                        // including the one opened for the matched group.
                        StopLoadingGroup(branchToken);
                        branchToken = StartLoadingGroup(group.VirtualPath);
                    }
                } while (group != null && group.VirtualPath != itemPath);

                return group;
            }
            finally
            {
                StopLoadingGroup(branchToken);
            }
        }

        /// <summary>
        /// Sizes one selection item of a group into the given helper, choosing a directory walk, a
        /// VMware disk size query or a single-file lookup by item type and path prefix. Errors are
        /// logged, a thread abort is swallowed, and the helper is unregistered in the finally.
        /// </summary>
        private void CountGroupSelection(ISelectionItem selectionItem, string groupItemVirtualPath,
            DirectoryFileCountHelper helper)
        {
            try
            {
                using (ImpersonationProxy.SuppressPromptCredentials())
                {
                    lock (LockCancelCounter)
                    {
                        _countHelpers[selectionItem.ItemPath] = helper;
                    }

                    if (selectionItem.Type == FileAttributeType.DirectoryItem)
                    {
                        // A null Filters list becomes empty, so StartLoadingBranch builds no
                        // predicate and the walk accepts every item.
                        GetDirectoryFileCount(helper, selectionItem.Filters ?? Enumerable.Empty<FileFilter>(),
                            new DirectoryItem(selectionItem.ItemPath, FileAttributes.Directory));
                    }
                    else if (selectionItem.Type == FileAttributeType.CustomApplicationItem &&
                             selectionItem.ItemPath.StartsWith(@"\\?\VMWARE"))
                    {
                        VmWareFileCount(helper, groupItemVirtualPath, selectionItem.ItemPath);
                    }
                    else
                    {
                        FileCount(helper, selectionItem.ItemPath);
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error($"Count selection failed", ex);
            }
            finally
            {
                lock (LockCancelCounter)
                {
                    _countHelpers.Remove(selectionItem.ItemPath);
                }
            }
        }

        /// <summary>
        /// Runs on the background delegate for StartCountBackupSelectionFiles. The helper filters
        /// with fileFilters and the preference file groups and excludes by scanOptions. After the
        /// walk, an uncancelled count sends a forced ContinueRunning-true report, unregisters the
        /// helper under the lock, and sends the final report with ContinueRunning false.
        /// </summary>
        private void CountSelection(ISelectionItem selectionItem, IMessage client, string id,
            IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null,
            string letterDrive = null)
        {
            try
            {
                int count = 0;
                long fileSize = 0;

                using (ImpersonationProxy.SuppressPromptCredentials())
                {
                    string path = selectionItem.ItemPath;

                    var fileGroups = ServiceLocator.Current.GetInstance<IPreferencesManager>().FileGroups;
                    var countHelper =
                        new SimpleDirectoryFileCountHelper(fileFilters, fileGroups)
                        {
                            OnProgressHandler = OnSelectionCounterProgress, TargetName = path, FileCount = count,
                            FileSize = fileSize, Id = id, Client = client, StopCounting = false, HasStopped = true,
                            Options = scanOptions
                        };

                    lock (LockCancelCounter)
                    {
                        _countHelpers[path] = countHelper;
                    }

                    if (selectionItem.Type == FileAttributeType.DirectoryItem)
                    {
                        GetDirectoryFileCount(countHelper, fileFilters,
                            new DirectoryItem(selectionItem.ItemPath, FileAttributes.Directory),
                            snapshot, letterDrive);
                    }
                    else
                    {
                        FileCount(countHelper, selectionItem.ItemPath, snapshot, letterDrive);
                    }

                    // A cancelled count sends no further reports and leaves removal of the entry
                    // to the path that started the cancel.
                    if (countHelper.StopCounting)
                    {
                        countHelper.HasStopped = true;
                        return;
                    }

                    count = countHelper.FileCount;
                    fileSize = countHelper.FileSize;

                    countHelper.RaiseScanProgressEvent(true, true);

                    // Removal and the stop check share one lock, so a cancel that arrives before
                    // this point suppresses the final report.
                    lock (LockCancelCounter)
                    {
                        _countHelpers.Remove(path);

                        if (countHelper.StopCounting)
                            return;
                    }

                    RaiseScanProgressEvent(OnSelectionCounterProgress,
                            selectionItem.ItemPath, count, fileSize,
                            false, id, client);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error($"Count selection failed", ex);
            }
        }

        /// <summary>
        /// Recursive walk. Directories rejected by IsFiltred are skipped with their whole subtree,
        /// and accepted directories are listed through a branch browser in one batch (timeout 0).
        /// Files go through helper.Count; those counted send a throttled report. An
        /// UnauthorizedAccessException drops only that item or subtree, and the finally disposes
        /// the branch browser.
        /// </summary>
        private void GetDirectoryFileCount(DirectoryFileCountHelper helper,
            IEnumerable<FileFilter> fileFilters, FileSystemItem item,
            SnapshotElement snapshot = null, string letterDrive = null)
        {
            long? branchToken = null;

            try
            {
                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                if (item.IsDirectory)
                {
                    if (helper.IsFiltred(item))
                        return;
                    // The browser gets the same filters as a predicate, so items are filtered both
                    // by the browser and again by helper.Count.
                    branchToken = StartLoadingBranch(((DirectoryItem)item).FullName, helper.Options, fileFilters,
                        snapshot,
                        letterDrive);

                    foreach (var child in GetNextBranchItems(branchToken.Value, 0))
                    {
                        GetDirectoryFileCount(helper, fileFilters, child, snapshot, letterDrive);
                    }
                }
                else
                {
                    // Returning inside try skips the forced report at the end, so a rejected file
                    // sends no report; an accepted file falls through to it.
                    if (!helper.Count(item))
                        return;

                    helper.RaiseScanProgressEvent(true, false);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                if (branchToken != null)
                {
                    StopLoadingBranch(branchToken.Value);
                }
            }

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        /// <summary>
        /// Counts one path as a single file whenever it passes the helper's filters. If no file
        /// info is found, the size and time fall back to 0: a missing file gives FileCount +1 and
        /// FileSize +0.
        /// </summary>
        private void FileCount(DirectoryFileCountHelper helper, string itemPath,
            SnapshotElement snapshot = null,
            string letterDrive = null)
        {
            try
            {
                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                IFileInfo fileInfo;
                if (snapshot == null)
                {
                    var fileSystem = UnityContainer.Resolve<IFileSystem>();
                    fileInfo = fileSystem.GetFileInfo(false, itemPath);
                }
                else
                {
                    using (
                        var snapdata = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive)
                    )
                    {
                        // The granular container exists only after a BMR or granular
                        // StartLoadingBranch call, and until EndApplicationsBrowsing; otherwise
                        // the snapshot repository is asked directly.
                        if (_granularContainer != null)
                        {
                            fileInfo = VirtualDiskExplorer.GetFromPath(itemPath, _granularContainer, snapdata)?.GetFileInfo(itemPath);
                        }
                        else
                        {
                            fileInfo = snapdata.GetRestorableFileByPath(itemPath);
                        }
                    }
                }

                var fileItem = new FileItem(itemPath, FileAttributes.Normal,
                    fileInfo?.ModificationDate.Ticks ?? 0, fileInfo?.Size ?? 0);

                if (!helper.Count(fileItem))
                    return;

                helper.RaiseScanProgressEvent(true, false);
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        /// <summary>
        /// Builds a host connection from the custom application registered under the group's
        /// virtual path and finds the VM by the name derived from that path. The size comes from
        /// the host, and the modification time is the current UTC time.
        /// </summary>
        private void VmWareFileCount(DirectoryFileCountHelper helper, string groupVirtualPath, string itemPath)
        {
            if (helper.StopCounting)
            {
                helper.HasStopped = true;

                return;
            }

            var applicationsManager = UnityContainer.Resolve<IPreferencesManager>();
            var hyperVItem = applicationsManager.GetCustomApplication(groupVirtualPath).GetParameters<VMwareHypervisorItem>();
            var host = UnityContainer.Resolve<IVmHost>();
            host.Connect(hyperVItem.Server, hyperVItem.User, hyperVItem.Password, hyperVItem.Port, hyperVItem.NfcHostPort);
            var vm = host.GetVmMachine(CustomApplicationPathHelper.GetVMwareVmName(groupVirtualPath));
            var fileItem = new FileItem(itemPath, FileAttributes.Normal, TimeService.UtcNow.Ticks, host.GetFileSize(vm, itemPath));
           
            if (!helper.Count(fileItem))
                return;

            helper.RaiseScanProgressEvent(true, false);

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        /// <summary>
        /// Counts the path as one item of size 0 and time 0 if the filters accept it.
        /// </summary>
        private void CustomAppCount(DirectoryFileCountHelper helper, string itemPath)
        {
            if (helper.StopCounting)
            {
                helper.HasStopped = true;

                return;
            }

            var fileItem = new FileItem(itemPath, FileAttributes.Normal, 0, 0);

            if (!helper.Count(fileItem))
                return;

            helper.RaiseScanProgressEvent(true, false);

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        /// <summary>
        /// Sends one report with a null sender; CounterTag is left unset. Handler exceptions are
        /// logged, so a failed report never ends a count.
        /// </summary>
        private void RaiseScanProgressEvent(ProgressScanHandler handler, string targetName,
            int fileCount, long fileSize, bool continueRunning, string id, IMessage client)
        {
            var eventargs = new ProgressDirectoryScanArgs(targetName, fileCount, fileSize)
            {
                SourceID = id,
                ContinueRunning = continueRunning,
                Client = client
            };

            try
            {
                handler(null, eventargs);
            }
            catch (Exception ex)
            {
                Logger.Error("Raise scan progress event failed", ex);
            }
        }

        /// <summary>
        /// The snapshot repository opened here is passed to the browser and not disposed in this
        /// method. The returned token must be passed to StopLoadingGroup, or to GetNextGroupItems
        /// until it returns empty, to dispose the browser.
        /// </summary>
        public long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null)
        {
            long branchToken = Interlocked.Increment(ref _token);

            if (snapshot != null)
            {
                var snapRepository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive);

                var browser = UnityContainer.Resolve<RemotingSnapshotBrowser>();
                browser.Initialise(path, UnityContainer.Resolve<SelectionManager>(), snapRepository);

                _groupBrowserList.TryAdd(branchToken, browser);
            }
            else
            {
                var browser = UnityContainer.Resolve<RemotingApplicationBrowser>();

                browser.Initialise(path, UnityContainer.Resolve<SelectionManager>());

                _groupBrowserList.TryAdd(branchToken, browser);
            }

            return branchToken;
        }

        /// <summary>
        /// An unknown or already stopped token returns an empty list. An empty batch also disposes
        /// the browser, so callers treat empty as the end.
        /// </summary>
        public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
        {
            var result = new List<GroupItem>();

            if (_groupBrowserList.TryGetValue(branchToken, out IGroupBrowser browser))
            {
                result = browser.GetGroupItems(timeout);
                if (!result.Any())
                    StopLoadingGroup(branchToken);
            }

            return result;
        }

        /// <summary>
        /// Same end-of-data rule as GetNextGroupItems: an empty batch disposes the group browser.
        /// </summary>
        public List<FileItem> GetGroupFileItems(long branchToken, int timeout)
        {
            var result = new List<FileItem>();

            if (_groupBrowserList.TryGetValue(branchToken, out IGroupBrowser browser))
            {
                result = browser.GetGroupFileItems(timeout);
                if (!result.Any())
                    StopLoadingGroup(branchToken);
            }

            return result;
        }

        /// <summary>
        /// TryRemove lets only one caller get the browser, so each one is disposed at most once
        /// even when stops overlap.
        /// </summary>
        public void StopLoadingGroup(long groupToken)
        {
            if (_groupBrowserList.TryRemove(groupToken, out IGroupBrowser browser))
                browser.Dispose();
        }

        /// <summary>
        /// ToArray takes a copy so that entries can be removed while looping.
        /// </summary>
        public void StopLoadingGroups()
        {
            foreach (var pair in _groupBrowserList.ToArray())
            {
                StopLoadingGroup(pair.Key);
            }
        }

        private IEnumerable<FileGroup> GetFileGroups()
        {
            return ServiceLocator.Current.GetInstance<IPreferencesManager>().FileGroups;
        }

        /// <summary>
        /// Filters become a browser predicate only when the list is non-empty. Snapshots of BMR
        /// savesets, or scans with a GranularGroupId, use a BMR browser from the granular
        /// container. Other snapshots use a snapshot browser, and no snapshot means a live volume
        /// browser.
        /// </summary>
        public long StartLoadingBranch(string path, ScanOptions scanOptions,
            IEnumerable<FileFilter> fileFilters = null, SnapshotElement snapshot = null, string letterDrive = null, string localStoragePath = null)
        {
            long branchToken = Interlocked.Increment(ref _token);
            Predicate<IFilterable> predicate = fileFilters.IsNullOrEmpty()
                ? null
                : FileFilterHelper.MakePredicate(fileFilters, GetFileGroups());

            if (snapshot != null)
            {
                var snapRepository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive);

                if (_saveSetElement.SaveSetType == SaveSetType.BareMachineRecovery
                    || scanOptions.GranularGroupId.HasValue)
                {
                    // The container is built once and reused; while it exists, the
                    // localStoragePath of later calls is not used. IProcessControl is registered
                    // as one shared instance so that EndApplicationsBrowsing can cancel it.
                    if (_granularContainer == null)
                    {
                        _granularContainer = UnityContainer.CreateChildContainer();
                        var cp = UnityContainer.Resolve<IHttpProtocolProvider>();
                        _granularContainer.RegisterInstance<IRestoreCommProvider>(cp.CreateRestoreProvider(cp, UnityContainer, _saveSetElement, localStoragePath, false, false, string.Empty));
                        _granularContainer.RegisterType<IProcessControl, ProcessControl>(new ContainerControlledLifetimeManager());
                    }

                    var browser = _granularContainer.Resolve<RemotingBmrBrowser>();

                    browser.Initialize(path, 
                        snapRepository, predicate, scanOptions.GranularGroupId);

                    _browserList.TryAdd(branchToken, browser);
                }
                else
                {
                    var browser = UnityContainer.Resolve<RemotingSnapshotBrowser>();

                    browser.Initialise(path, UnityContainer.Resolve<SelectionManager>(), snapRepository, predicate);

                    _browserList.TryAdd(branchToken, browser);
                }
            }
            else
            {
                var browser = UnityContainer.Resolve<RemotingVolumeBrowser>();

                browser.Initialise(path, UnityContainer.Resolve<SelectionManager>(), predicate, scanOptions);

                _browserList.TryAdd(branchToken, browser);
            }

            return branchToken;
        }

        /// <summary>
        /// Same token and end-of-data rules as GetNextGroupItems, for file system browsers.
        /// </summary>
        public List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout)
        {
            var result = new List<FileSystemItem>();

            if (_browserList.TryGetValue(branchToken, out IVolumeBrowser browser))
            {
                result = browser.GetChildItems(timeout);
                if (!result.Any())
                    StopLoadingBranch(branchToken);
            }

            return result;
        }

        public void StopLoadingBranch(long branchToken)
        {
            if (_browserList.TryRemove(branchToken, out IVolumeBrowser browser))
                browser.Dispose();
        }

        public void StopLoadingBranches()
        {
            foreach (var pair in _browserList.ToArray())
            {
                StopLoadingBranch(pair.Key);
            }
        }

        /// <summary>
        /// Forwards every report to the client that started the count. Remoting failures are logged
        /// as warnings; other exceptions reach the catch of whichever raiser invoked this.
        /// </summary>
        private void OnSelectionCounterProgress(object sender, ProgressEventArgs e)
        {
            try
            {
                e.Client.RaiseCountBackupSelectionProgress(null, e);
            }
            catch (RemotingException re)
            {
                Logger.Warn(re);
            }
        }

        /// <summary>
        /// ToList builds the list before the snapshot is disposed.
        /// </summary>
        public List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive)
        {
            using (var snapdata = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive))
            {
                return snapdata.GetRestorableVirtualMachines().ToList();
            }
        }

        /// <summary>
        /// Cancels the shared process control before disposing the granular container and clears
        /// the field, so the next granular load builds a new one. VSS components are released
        /// whether or not a container existed.
        /// </summary>
        public void EndApplicationsBrowsing()
        {
            if (_granularContainer != null)
            {
                _granularContainer.Resolve<IProcessControl>().Cancel(true);
                _granularContainer.Dispose();
                _granularContainer = null;
            }
            UnityContainer.Resolve<IVssHelper>().ReleaseVssComponents();
        }


        /// <summary>
        /// Holds a count's running totals, its cancel flags (StopCounting set by a canceller,
        /// HasStopped read by its spin loop) and the route for progress reports.
        /// </summary>
        private abstract class DirectoryFileCountHelper
        {
            protected void RaiseScanProgressEvent(string counterTag,
                int count, long size, bool continueRunning, bool force)
            {
                // Unforced reports are throttled to counts that are multiples of 541, such as 541
                // or 1082; a count of 0 also passes, since 0 % 541 is 0.
                if (!force && count % 541 != 0)
                    return;

                var eventargs =
                    new ProgressDirectoryScanArgs(TargetName, count, size)
                    {
                        SourceID = Id,
                        ContinueRunning = continueRunning,
                        Client = Client
                    };

                eventargs.CounterTag = counterTag;

                try
                {
                    // Helpers without a handler, such as the throwaway ones in CountGroupFiles,
                    // send nothing.
                    OnProgressHandler?.Invoke(this, eventargs);
                }

                catch (Exception ex)
                {
                    Logger.Error("Raise scan progress event", ex);
                }
            }

            public abstract bool Count(FileSystemItem file);

            public abstract void RaiseScanProgressEvent(bool continueRunning, bool force);

            public abstract bool IsFiltred(FileSystemItem file);

            public ProgressScanHandler OnProgressHandler { get; set; }

            public string TargetName { get; set; }

            public string Id { get; set; }

            public IMessage Client { get; set; }

            public bool StopCounting { get; set; }

            public bool HasStopped { get; set; }

            public int FileCount { get; set; }

            public long FileSize { get; set; }

            public ScanOptions Options { get; set; }
        }

        private class SimpleDirectoryFileCountHelper : DirectoryFileCountHelper
        {
            private readonly Predicate<IFilterable> _predicate;

            public SimpleDirectoryFileCountHelper(
                IEnumerable<FileFilter> fileFilters,
                IEnumerable<FileGroup> fileGroups)
            {
                // With no filters the predicate stays null, which accepts every item.
                if (!fileFilters.IsNullOrEmpty())
                {
                    _predicate = FileFilterHelper.MakePredicate(fileFilters, fileGroups);
                }
            }

            /// <summary>
            /// Only a FileItem adds to the totals. An accepted 2048-byte file adds 1 and 2048,
            /// while an accepted directory adds nothing but still returns true.
            /// </summary>
            public override bool Count(FileSystemItem file)
            {
                int count = 0;
                long fileSize = 0;

                if (file is FileItem fileItem)
                {
                    count = 1;
                    fileSize = fileItem.Size;
                }

                if ((_predicate == null || _predicate(file)) && !IsExcluded(file))
                {
                    FileCount += count;
                    FileSize += fileSize;
                    return true;
                }

                return false;
            }

            public override void RaiseScanProgressEvent(bool continueRunning, bool force)
            {
                base.RaiseScanProgressEvent(null, FileCount, FileSize, continueRunning, force);
            }

            public override bool IsFiltred(FileSystemItem file)
            {
                // The exact negation of the acceptance test in Count, so both methods agree on
                // every item.
                return !((_predicate == null || _predicate(file)) && !IsExcluded(file));
            }

            private bool IsExcluded(FileSystemItem file)
            {
                // Without options nothing is excluded.
                if (Options == null)
                {
                    return false;
                }

                // Each attribute excludes the item unless its Include flag is set: a hidden file
                // is excluded when IncludeHiddenFiles is false, whatever the other flags say.
                return !((Options.IncludeHiddenFiles || !file.IsHidden) &&
                         (Options.IncludeSystemFiles || !file.IsSystem) &&
                         (Options.IncludePathTooLongFiles || !file.IsPathTooLong) &&
                         (Options.IncludeAccessDeniedFiles || !file.IsAccessDenied));
            }
        }
    }
}
