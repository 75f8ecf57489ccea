/*
 * Counts the files and total size of a backup selection (a directory, a single file, a VMware disk
 * path or an application group) on the live system or inside a snapshot, and sends the running
 * totals to a client as progress events. Each count runs asynchronously and keeps its totals and
 * cancel flags in a helper registered in _countHelpers under the selection path, so
 * CancelSelectionCounter can raise that helper's StopCounting flag, which the recursive walkers
 * poll. Walking goes through browsers that are opened with StartLoadingBranch or
 * StartLoadingGroup, read with the matching GetNext method and closed with the matching Stop
 * method, all addressed by a numeric token. Completion is signalled by an event whose
 * ContinueRunning is false, which CountSelection and the snapshot group count skip when the run
 * was stopped.
 */
#region NameSpaces

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.CustomApplications;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.ProcessToolbox.Modules;
using Unity;
using Unity.Lifetime;

#endregion

namespace GarraLia.Business
{
    /// <summary>
    /// Browser maps, the token counter and the child container belong to each instance, but the
    /// lock guarding count registrations is static and so is shared by all instances.
    /// </summary>
    public class SelectionCounter
    {
        #region Nested type

        /// <summary>
        /// Per-run state shared between the recursive walkers, which add to FileCount and FileSize
        /// and poll StopCounting, and the cancel methods, which set StopCounting and wait on
        /// HasStopped. Subclasses decide which items count.
        /// </summary>
        private abstract class DirectoryFileCountHelper
        {
            public abstract bool Count(FileSystemItem file);
            public abstract void RaiseScanProgressEvent(bool continueRunning, bool force);
            public abstract bool IsFiltred(FileSystemItem file);

            #region Properties

            public ProgressScanHandler OnProgressHandler { get; set; }
            public string TargetName { get; set; }
            public string Id { get; set; }
            public IMessage Client { get; set; }
            /// <summary>
            /// Set by CancelSelectionCounter. Walkers check it before each item and set HasStopped
            /// when they see it.
            /// </summary>
            public bool StopCounting { get; set; }
            public bool HasStopped { get; set; }
            public int FileCount { get; set; }
            public long FileSize { get; set; }

            public ScanOptions Options { get; set; }

            #endregion

            #region Implementation

            /// <summary>
            /// Builds a progress event from the given totals and hands it to OnProgressHandler,
            /// tagging it with counterTag.
            /// </summary>
            protected void RaiseScanProgressEvent(string counterTag, int count, long size, bool continueRunning, bool force)
            {
                // Unforced reports go out only when count is a multiple of 541. Counts 540 and 542
                // are skipped, 541 and 1082 are sent, and a count of 0 is also sent because 0 %
                // 541 is 0.
                if (!force && count % 541 != 0) return;
                var eventArgs = new ProgressDirectoryScanArgs(TargetName, count, size)
                {
                    SourceID = Id,
                    ContinueRunning = continueRunning,
                    Client = Client,
                    CounterTag = counterTag
                };

                try
                {
                    // The handler may be unset, as on the temporary helpers built in
                    // CountGroupFiles, and then nothing is sent.
                    OnProgressHandler?.Invoke(eventArgs);
                }
                catch (Exception exception)
                {
                    // A throwing handler is logged and swallowed so it cannot interrupt the walk
                    // that raised the report.
                    _logger.Error(exception, "Raise scan progress event");
                }
            }

            #endregion
        }

        private class SimpleDirectoryFileCountHelper : DirectoryFileCountHelper
        {
            /// <summary>
            /// Null means every item passes the filter step, leaving only the exclusion checks of
            /// IsExcluded.
            /// </summary>
            private readonly Predicate<IFilterable> _predicate;

            public SimpleDirectoryFileCountHelper(IEnumerable<FileFilter> fileFilters, IEnumerable<FileGroup> fileGroups)
            {
                // A predicate is built only when filters are supplied; group definitions are
                // passed so filters can refer to file groups.
                if (!fileFilters.IsNullOrEmpty())
                    _predicate = FileFilterHelper.MakePredicate(fileFilters, fileGroups);
            }

            #region Overrides

            /// <summary>
            /// Adds an accepted item to the totals. Items that are not FileItem, such as
            /// directories, contribute 0 files and 0 bytes but still return true. Example: an
            /// accepted FileItem of 2048 bytes raises FileCount by 1 and FileSize by 2048.
            /// </summary>
            public override bool Count(FileSystemItem file)
            {
                var count = 0;
                var size = 0L;
                if (file is FileItem fileItem)
                {
                    count = 1;
                    size = fileItem.Size;
                }

                // Both the filter predicate and the option-based exclusions must let the item
                // through.
                if ((_predicate == null || _predicate(file)) && !IsExcluded(file))
                {
                    FileCount += count;
                    FileSize += size;
                    return true;
                }

                return false;
            }

            public override void RaiseScanProgressEvent(bool continueRunning, bool force)
            {
                // Sends the helper's own totals with no counter tag.
                RaiseScanProgressEvent(null, FileCount, FileSize, continueRunning, force);
            }

            /// <summary>
            /// Exact negation of the acceptance test in Count. GetDirectoryFileCount uses it on
            /// directories before descending into them.
            /// </summary>
            public override bool IsFiltred(FileSystemItem file)
            {
                if ((_predicate == null || _predicate(file)) && !IsExcluded(file))
                    return false;
                return true;
            }

            #endregion


            /// <summary>
            /// Because &amp;&amp; binds tighter than ||, a NonExisting item is excluded even when
            /// Options is null. With Options null, none of the hidden, system, long-path or
            /// access-denied flags are checked.
            /// </summary>
            private bool IsExcluded(FileSystemItem file)
            {
                return Options != null && ((!Options.IncludeHiddenFiles && file.IsHidden) ||
                                           (!Options.IncludeSystemFiles && file.IsSystem) ||
                                           (!Options.IncludePathTooLongFiles && file.IsPathTooLong) ||
                                           (!Options.IncludeAccessDeniedFiles && file.IsAccessDenied)) ||
                       file.FileSystemState == FileSystemState.NonExisting;
            }
        }

        #endregion


        #region Fields

        /// <summary>
        /// Created on first use by StartLoadingBranch for granular snapshots, reused afterwards,
        /// and disposed and cleared by EndApplicationsBrowsing. FileCount reads files through it
        /// once it exists.
        /// </summary>
        private IUnityContainer _granularContainer;
        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly ISaveSetRepository _saveSetRepository;
        private readonly SaveSetElement _saveSetElement;
        /// <summary>
        /// Guards _countHelpers and the cancel methods. Being static, it serialises these sections
        /// across every SelectionCounter instance.
        /// </summary>
        private static readonly object LockCancelCounter = new object();

        /// <summary>
        /// One helper per selection path. A new registration under the same key replaces the old
        /// helper, which can then no longer be cancelled through the map.
        /// </summary>
        private readonly Dictionary<string, DirectoryFileCountHelper> _countHelpers = new Dictionary<string, DirectoryFileCountHelper>(new GenericCompare<string>());

        /// <summary>
        /// Maps from token to open browser. Entries leave only through StopLoadingBranch and
        /// StopLoadingGroup, which also dispose the browser.
        /// </summary>
        private readonly ConcurrentDictionary<long, IVolumeBrowser> _browserList = new ConcurrentDictionary<long, IVolumeBrowser>();
        private readonly ConcurrentDictionary<long, IGroupBrowser> _groupBrowserList = new ConcurrentDictionary<long, IGroupBrowser>();
        /// <summary>
        /// One counter feeds both maps through Interlocked.Increment, so tokens start at 1 and a
        /// group token never equals a branch token within an instance.
        /// </summary>
        private long _token;
        private IImpersonation _impersonation;

        #endregion


        #region Constructor

        public SelectionCounter(IUnityContainer container, ISaveSetRepository saveSetRepository, SaveSetElement saveSetElement)
        {
            _saveSetRepository = saveSetRepository;
            _saveSetElement = saveSetElement;
            Container = container;
            // Resolved once. Its SuppressPromptCredentials scope wraps the live and selection
            // counts.
            _impersonation = container.Resolve<IImpersonation>();
        }
        #endregion


        #region Properties

        public IUnityContainer Container { get; }

        #endregion

        #region Public methods

        /// <summary>
        ///     Cancel a running selection counter.
        /// </summary>
        /// <param name="path"> The selection item</param>
        public void CancelSelectionCounter(string path)
        {
            // An unknown path is a no-op. The spin ends once HasStopped is true, which the walkers
            // set on seeing StopCounting. The lock is held throughout, so walkers block on their
            // own registration changes until it ends.
            lock (LockCancelCounter)
            {
                if (_countHelpers.TryGetValue(path, out var helper))
                {
                    helper.StopCounting = true;
                    while (!helper.HasStopped) Thread.SpinWait(1);
                }
            }
        }

        /// <summary>
        ///     Cancel all running selection counters.
        /// </summary>
        public void CancelSelectionCounters()
        {
            lock (LockCancelCounter)
            {
                // Monitor locks are re-entrant, so the nested lock in CancelSelectionCounter does
                // not deadlock. Because every removal also takes this lock, the map cannot change
                // during the loop.
                foreach (var helper in _countHelpers) CancelSelectionCounter(helper.Key);
            }
        }

        /// <summary>
        ///     Start a new calculation.
        /// </summary>
        /// <param name="client"> Message calback channel to the client</param>
        /// <param name="selectionItem"> The selected folder</param>
        /// <param name="id"> The calculation id</param>
        /// <param name="fileFilters"> The filer to rise the calculation</param>
        /// <param name="scanOptions"> The scan options (e.g. IncludeHiddenFiles)</param>
        /// <param name="snapshot"> The snapshot root path</param>
        /// <param name="letterDrive"> The disconnected letter drive</param>
        public void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem, string id,
            IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions,
            SnapshotElement snapshot = null, string letterDrive = null)
        {
            // Delegate BeginInvoke runs the count on a thread-pool thread, with EndInvoke passed
            // as the completion callback. CountSelection catches its own exceptions, so nothing is
            // expected to surface there.
            Action asyncCount = () => { CountSelection(selectionItem, client, id, fileFilters, scanOptions, snapshot, letterDrive); };
            asyncCount.BeginInvoke(asyncCount.EndInvoke, null);
        }

        public void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem, string id,
            SnapshotElement snapshot = null, string letterDrive = null)
        {
            // This helper only carries the accumulated totals, the id, the client and the cancel
            // flags for the group count. It has no filters or scan options.
            var helper = new SimpleDirectoryFileCountHelper(null, null)
            {
                OnProgressHandler = OnSelectionCounterProgress,
                TargetName = selectionItem.ItemPath,
                FileCount = 0,
                FileSize = 0,
                Id = id,
                Client = client,
                StopCounting = false,
                HasStopped = true
            };

            lock (LockCancelCounter)
            {
                // Registered before any work starts so the group path can be cancelled at once.
                _countHelpers[selectionItem.ItemPath] = helper;
            }

            // For a snapshot, the group tree stored in the snapshot is walked and no group
            // browsers are used.
            if (snapshot != null)
            {
                Action asyncCount = () =>
                {
                    try
                    {
                        CountSnapshotSelectionFilesForGroup(client, selectionItem.ItemPath, helper, snapshot, letterDrive);
                    }
                    catch (Exception exception)
                    {
                        // On failure the helper is unregistered, and the final totals gathered so
                        // far are still sent unless the run was cancelled.
                        _logger.Error(exception, "Count selection failed");
                        lock (LockCancelCounter)
                        {
                            _countHelpers.Remove(selectionItem.ItemPath);
                            if (helper.StopCounting)
                                return;
                        }

                        RaiseScanProgressEvent(OnSelectionCounterProgress, selectionItem.ItemPath, helper.FileCount, helper.FileSize, false, helper.Id, client);
                    }
                };
                asyncCount.BeginInvoke(asyncCount.EndInvoke, null);
                return;
            }

            // GetGroup runs synchronously on the caller's thread and waits for each group level
            // before the asynchronous part begins.
            var groupItem = GetGroup(selectionItem.ItemPath);
            if (groupItem != null)
            {
                // Count files of group in async mode
                Action asyncCount = () => { CountBackupSelectionFilesForGroup(client, groupItem, selectionItem.ItemPath, helper); };
                asyncCount.BeginInvoke(asyncCount.EndInvoke, null);
            }
            else
            {
                // No matching group: an immediate final event with zero totals tells the client
                // the count is over.
                RaiseScanProgressEvent(OnSelectionCounterProgress, selectionItem.ItemPath, helper.FileCount, helper.FileSize, false, helper.Id, client);
            }
        }

        /// <summary>
        /// Counts groups rather than files: each group with restorable content adds 1 to FileCount,
        /// and its restorable size is added to FileSize. Sends a forced intermediate report
        /// followed by a final one.
        /// </summary>
        private void CountSnapshotSelectionFilesForGroup(IMessage client, string selectionItemPath, DirectoryFileCountHelper helper,
            SnapshotElement snapshot, string letterDrive = null)
        {
            using (var snapdata =
                _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive))
            {
                // Declared null first so the lambda can refer to itself for the recursion over
                // child groups.
                Action<long?> countSnapshotFiles = null;
                countSnapshotFiles = id =>
                {
                    if (helper.StopCounting)
                    {
                        helper.HasStopped = true;
                        return;
                    }

                    snapdata.GetRestorableCountforGroup(id, out var count, out var size);
                    // Example: a group holding 3 restorable files totalling 300 bytes adds 1 to
                    // FileCount and 300 to FileSize. A group with a count of 0 adds nothing, but
                    // its children are still visited.
                    if (count > 0)
                    {
                        helper.FileCount++;
                        helper.FileSize += size;
                    }

                    var childrenIds = snapdata.GetGroupsIdByParentId(id);
                    foreach (var childrenId in childrenIds)
                    {
                        countSnapshotFiles(childrenId);
                    }
                };

                var groupId = snapdata.GetGroupIdByPath(selectionItemPath);
                // If the path is not a group in the snapshot, nothing is counted and the final
                // report carries zero totals.
                if (groupId.HasValue)
                    countSnapshotFiles(groupId);
                
                // A cancelled walk sends no report and leaves unregistration to the canceller.
                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                helper.RaiseScanProgressEvent(true, true);
                lock (LockCancelCounter)
                {
                    // Checking StopCounting again under the lock catches a cancel that arrived
                    // after the check above.
                    _countHelpers.Remove(selectionItemPath);
                    if (helper.StopCounting)
                        return;
                }
            }

            // Sent after the snapshot is disposed, with ContinueRunning false to mark completion.
            RaiseScanProgressEvent(OnSelectionCounterProgress, selectionItemPath, helper.FileCount, helper.FileSize, false, helper.Id, client);
        }

        /// <summary>
        /// The finally block sends the final totals and unregisters the group path even when
        /// counting throws or was cancelled.
        /// </summary>
        private void CountBackupSelectionFilesForGroup(IMessage client, GroupItem groupItem, string selectionItemPath, DirectoryFileCountHelper helper)
        {
            try
            {
                CountGroupFiles(client, groupItem, selectionItemPath, helper);
            }
            finally
            {
                RaiseScanProgressEvent(OnSelectionCounterProgress, selectionItemPath, helper.FileCount, helper.FileSize, false, helper.Id, client);

                lock (LockCancelCounter)
                {
                    _countHelpers.Remove(selectionItemPath);
                }
            }
        }

        /// <summary>
        /// Recursive walk over the application group tree. A group with a Selection is measured
        /// directly and counts as one item. Otherwise its child groups are loaded through a group
        /// browser and walked in turn.
        /// </summary>
        private void CountGroupFiles(IMessage client, GroupItem groupItem, string selectionItemPath, DirectoryFileCountHelper helper)
        {
            if (groupItem.Selection != null)
            {
                foreach (var item in groupItem.Selection)
                {
                    // Each selected item gets a fresh helper so its size is measured on its own.
                    // The helper has no handler and no Options, so its own reports go nowhere and
                    // only the NonExisting exclusion applies. Only its size is added to the outer
                    // helper.
                    var helper1 = new SimpleDirectoryFileCountHelper(null, null) { HasStopped = true };
                    CountGroupSelection(item, groupItem.VirtualPath, helper1);
                    helper.FileSize += helper1.FileSize;
                }
                // FileCount is raised once per group, after the loop, however many items the
                // selection holds.
                helper.FileCount++;

                // Cancellation is checked only after the whole selection of this group has been
                // measured.
                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                helper.RaiseScanProgressEvent(true, true);
                // ContinueRunning true marks this as an intermediate total for the client.
                RaiseScanProgressEvent(OnSelectionCounterProgress, selectionItemPath, helper.FileCount, helper.FileSize, true, helper.Id, client);
                return;
            }

            // A group browser opened at this group's virtual path supplies the child groups, which
            // are read in one call with timeout 0.
            var token = StartLoadingGroup(groupItem.VirtualPath, null);
            try
            {
                var groups = GetNextGroupItems(token, 0);
                foreach (var group in groups)
                {
                    CountGroupFiles(client, group, selectionItemPath, helper);
                }
                return;
            }
            catch (Exception exception)
             {
                _logger.Error(exception, "Count selection failed");
            }
            finally
            {
                // GetNextGroupItems may already have removed the token when no groups were
                // returned. TryRemove makes this second stop a no-op.
                StopLoadingGroup(token);
            }
        }

        /// <summary>
        /// The group tree is walked from the root by following the group with the longest VirtualPath
        /// that is a prefix of itemPath. The walk stops at an exact match or when nothing matches, in which
        /// case the result is null.
        /// </summary>
        private GroupItem GetGroup(string itemPath)
        {
            var token = StartLoadingGroup(string.Empty, null);
            GroupItem result;

            try
            {
                do
                {
                    // int.MaxValue is passed as the timeout to wait for the whole level. Matching
                    // uses a plain StartsWith prefix test, and the longest matching prefix wins.
                    result = GetNextGroupItems(token, int.MaxValue)
                        .Where(g => itemPath.StartsWith(g.VirtualPath))
                        .OrderByDescending(g => g.VirtualPath.Length)
                        .FirstOrDefault();

                    // The browser for the current level is closed, and a new one is opened at the
                    // matched group so the next iteration reads that group's children.
                    if (result != null)
                    {
                        StopLoadingGroup(token);
                        token = StartLoadingGroup(result.VirtualPath, null);
                    }
                } while (result != null && result.VirtualPath != itemPath);
            }
            finally
            {
                StopLoadingGroup(token);
            }

            return result;
        }

        /// <summary>
        /// Measures a single selected item of a group into helper. Failures are logged rather than
        /// thrown, so one failing item does not stop the rest of the group.
        /// </summary>
        private void CountGroupSelection(ISelectionItem selectionItem, string groupItemVirtualPath, DirectoryFileCountHelper helper)
        {
            try
            {
                using (_impersonation.SuppressPromptCredentials())
                {
                    lock (LockCancelCounter)
                    {
                        // Registration under the item's own path lets CancelSelectionCounter reach
                        // this temporary helper, and the finally block always removes it.
                        _countHelpers[selectionItem.ItemPath] = helper;
                    }

                    if (selectionItem.Type == FileAttributeType.Directory)
                    {
                        // A selection without filters is given an empty sequence instead of null.
                        GetDirectoryFileCount(helper, selectionItem.Filters ?? Enumerable.Empty<FileFilter>(),
                            new DirectoryItem(selectionItem.ItemPath, System.IO.FileAttributes.Directory, 0));
                    }
                    else if (selectionItem.Type == FileAttributeType.File && selectionItem.ItemPath.StartsWith(@"\\?\VMWARE"))
                    {
                        VmWareFileCount(helper, groupItemVirtualPath, selectionItem.ItemPath);
                    }
                    else
                    {
                        FileCount(helper, selectionItem.ItemPath);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exception)
            {
                _logger.Error(exception, "Count selection failed");
            }
            finally
            {
                lock (LockCancelCounter)
                {
                    _countHelpers.Remove(selectionItem.ItemPath);
                }
            }
        }

        private void CountSelection(ISelectionItem selectionItem, IMessage client, string id,
            IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null, string letterDrive = null)
        {
            try
            {
                // These locals seed the helper's totals at zero and later hold the final totals
                // sent to the client.
                var fileCount = 0;
                long fileSize = 0;
                using (_impersonation.SuppressPromptCredentials())
                {
                    var selectionItemPath = selectionItem.ItemPath;
                    var fileGroups = Container.Resolve<IPreferencesManager>().FileGroups;
                    var helper = new SimpleDirectoryFileCountHelper(fileFilters, fileGroups)
                    {
                        OnProgressHandler = OnSelectionCounterProgress,
                        TargetName = selectionItemPath,
                        FileCount = fileCount,
                        FileSize = fileSize,
                        Id = id,
                        Client = client,
                        StopCounting = false,
                        HasStopped = true,
                        Options = scanOptions
                    };

                    lock (LockCancelCounter)
                    {
                        _countHelpers[selectionItemPath] = helper;
                    }

                    if (selectionItem.Type == FileAttributeType.Directory)
                    {
                        GetDirectoryFileCount(helper, fileFilters,
                            new DirectoryItem(selectionItem.ItemPath, System.IO.FileAttributes.Directory, 0),
                            snapshot, letterDrive);
                    }
                    else
                    {
                        FileCount(helper, selectionItem.ItemPath, snapshot, letterDrive);
                    }

                    // A cancelled count sends no further events and leaves HasStopped set for the
                    // waiting canceller.
                    if (helper.StopCounting)
                    {
                        helper.HasStopped = true;
                        return;
                    }

                    fileCount = helper.FileCount;
                    fileSize = helper.FileSize;

                    // Forced intermediate report, so the client sees the exact total even if the
                    // last throttled report was skipped.
                    helper.RaiseScanProgressEvent(true, true);

                    lock (LockCancelCounter)
                    {
                        // A second StopCounting check under the lock closes the window in which a
                        // cancel arrives between the check above and the removal.
                        _countHelpers.Remove(selectionItemPath);
                        if (helper.StopCounting)
                            return;
                    }

                    // Final event with ContinueRunning false marks the end of the count for this
                    // id.
                    RaiseScanProgressEvent(OnSelectionCounterProgress, selectionItem.ItemPath, fileCount, fileSize, false, id, client);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception exception)
            {
                _logger.Error(exception, "Count selection failed");
            }
        }


        #region CountBackupSelection for directory

        /// <summary>
        /// Recursive walk: directories are opened with a branch browser and their children walked,
        /// and files are counted through the helper. Access-denied errors are swallowed, so an
        /// unreadable branch simply adds nothing.
        /// </summary>
        private void GetDirectoryFileCount(DirectoryFileCountHelper helper, IEnumerable<FileFilter> fileFilters,
            FileSystemItem item, SnapshotElement snapshot = null, string letterDrive = null)
        {
            long? token = null;
            try
            {
                if (helper.StopCounting)
                {
                    helper.HasStopped = true;
                    return;
                }

                if (item.IsDirectory)
                {
                    // A rejected directory skips its whole subtree. The return inside try also
                    // skips the forced report after the finally block.
                    if (helper.IsFiltred(item)) return;
                    token = StartLoadingBranch(((DirectoryItem)item).FullName, helper.Options, fileFilters, snapshot, letterDrive);
                    // Children are read with one call and timeout 0. An empty result makes
                    // GetNextBranchItems close the browser itself.
                    var children = GetNextBranchItems(token.Value, 0);
                    foreach (var child in children)
                    {
                        GetDirectoryFileCount(helper, fileFilters, child, snapshot, letterDrive);
                    }
                }
                else
                {
                    // Rejected files return without any report.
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
                // Closes this level's browser once its children have been walked, or when an
                // exception leaves the walk early.
                if (token != null) StopLoadingBranch(token.Value);
            }

            // Runs after each walked directory and each accepted file, so those items are followed
            // by a forced report unless the count was cancelled.
            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        /// <summary>
        /// Counts one file whose details come from the live file system or from a snapshot. A
        /// missing or unreadable entry still becomes an item rather than an error.
        /// </summary>
        private void FileCount(DirectoryFileCountHelper helper, string itemPath, SnapshotElement snapshot = null, string letterDrive = null)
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
                    fileInfo = Container.Resolve<IFileSystem>().GetFileInfo(false, itemPath);
                else
                {
                    using (var repository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive))
                    {
                        // The granular container exists only once StartLoadingBranch has opened a
                        // granular snapshot branch. The file is then read from the virtual disk
                        // holding the path, and no reader gives null info.
                        if (_granularContainer != null)
                        {
                            var virtualDisk = _granularContainer.Resolve<IVirtualDisk>();
                            var virtualDiskReader = virtualDisk.GetFromPath(itemPath, _granularContainer, repository);
                            fileInfo = virtualDiskReader?.GetFileInfo(itemPath);
                        }
                        else
                            fileInfo = repository.GetRestorableFileByPath(itemPath);
                    }
                }

                // Null info yields an item with Normal attributes, a time of 0 and a size of 0.
                var file = new FileItem(itemPath, (FileAttributes?)fileInfo?.Attributes ?? FileAttributes.Normal,
                    fileInfo?.ModificationDate.Ticks ?? 0, fileInfo?.Size ?? 0);
                if (!helper.Count(file))
                    return;
                helper.RaiseScanProgressEvent(true, false);
            }
            catch (UnauthorizedAccessException)
            {
            }

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        private void VmWareFileCount(DirectoryFileCountHelper helper, string groupVirtualPath, string itemPath)
        {
            if (helper.StopCounting)
            {
                helper.HasStopped = true;
                return;
            }

            // The hypervisor connection settings come from the custom application registered for
            // the group's virtual path, and the VM is looked up by the UUID taken from that path.
            var vmwareCustomApp = Container.Resolve<IPreferencesManager>().GetCustomApplication(groupVirtualPath)
                .GetParameters<VMwareHypervisorItem>();
            var vmHost = Container.Resolve<IVmHost>();
            vmHost.Connect(vmwareCustomApp.Server, vmwareCustomApp.User, vmwareCustomApp.Password, vmwareCustomApp.Port, vmwareCustomApp.NfcHostPort);
            var vmMachine = vmHost.GetVmMachine(CustomApplicationPathHelper.GetVMwareVmUuid(groupVirtualPath));
            // The modification time is set to the current time, and only the size reported by the
            // host matters to the count.
            var file = new FileItem(itemPath, FileAttributes.Normal, TimeService.UtcNow.Ticks, vmHost.GetFileSize(vmMachine, itemPath));
            if (!helper.Count(file))
                return;
            helper.RaiseScanProgressEvent(true, false);

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }

        /// <summary>
        /// Counts one placeholder item of size 0 through the helper, with the same cancel and
        /// report steps as the other single-item counters.
        /// </summary>
        private void CustomAppCount(DirectoryFileCountHelper helper, string itemPath)
        {
            if (helper.StopCounting)
            {
                helper.HasStopped = true;
                return;
            }

            var file = new FileItem(itemPath, FileAttributes.Normal, 0, 0);
            if (!helper.Count(file))
                return;
            helper.RaiseScanProgressEvent(true, false);

            if (!helper.StopCounting)
                helper.RaiseScanProgressEvent(true, true);
        }
        #endregion

        /// <summary>
        /// Unlike the helper's version, this one has no throttle and no counter tag. It invokes the
        /// handler directly and logs any exception.
        /// </summary>
        private void RaiseScanProgressEvent(ProgressScanHandler handler, string targetName, int fileCount, long fileSize, bool continueRunning, string id, IMessage client)
        {
            var eventArgs =
                new ProgressDirectoryScanArgs(targetName, fileCount, fileSize)
                {
                    SourceID = id,
                    ContinueRunning = continueRunning,
                    Client = client
                };

            try
            {
                handler(eventArgs);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Raise scan progress event failed");
            }
        }

        public long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null)
        {
            // The token is taken before the browser exists, so a failure below leaves the number
            // unused and no map entry.
            var token = Interlocked.Increment(ref _token);

            if (snapshot != null)
            {
                // The opened repository is handed to the snapshot browser and is not disposed
                // here.
                var snapshotRepository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive);
                var snapshotBrowser = Container.Resolve<SnapshotBrowser>();
                snapshotBrowser.Initialise(path, Container.Resolve<SelectionManager>(), snapshotRepository);
                _groupBrowserList.TryAdd(token, snapshotBrowser);
            }
            else
            {
                var browser = Container.Resolve<IBrowserFactory>().CreateApplicationBrowser(path, Container.Resolve<SelectionManager>());
                _groupBrowserList.TryAdd(token, browser);
            }

            return token;
        }

        public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
        {
            var groups = new List<GroupItem>();

            if (_groupBrowserList.TryGetValue(branchToken, out var groupBrowser))
            {
                groups = groupBrowser.GetGroupItems(timeout);

                // An empty read closes the browser automatically, so a later StopLoadingGroup on
                // the same token does nothing.
                if (!groups.Any())
                {
                    StopLoadingGroup(branchToken);
                }
            }

            return groups;
        }

        public List<FileItem> GetGroupFileItems(long branchToken, int timeout)
        {
            var files = new List<FileItem>();

            // Reads files from the same group browser map, and closes the browser on an empty
            // result in the same way.
            if (_groupBrowserList.TryGetValue(branchToken, out var groupBrowser))
            {
                files = groupBrowser.GetGroupFileItems(timeout);

                if (!files.Any())
                {
                    StopLoadingGroup(branchToken);
                }
            }

            return files;
        }

        public void StopLoadingGroup(long groupToken)
        {
            if (_groupBrowserList.TryRemove(groupToken, out var groupBrowser))
            {
                groupBrowser.Dispose();
            }
        }

        public void StopLoadingGroups()
        {
            // ToArray copies the entries first, so removing them while looping is allowed.
            foreach (var browser in _groupBrowserList.ToArray())
            {
                StopLoadingGroup(browser.Key);
            }
        }

        private IEnumerable<FileGroup> GetFileGroups()
        {
            var manager = Container.Resolve<ServiceCommon.Business.Preferences.IPreferencesManager>();
            return manager.FileGroups;
        }

        public long StartLoadingBranch(string path, ScanOptions scanOptions, IEnumerable<FileFilter> fileFilters = null,
            SnapshotElement snapshot = null, string letterDrive = null, string localStoragePath = null)
        {
            var token = Interlocked.Increment(ref _token);
            // Returns a token for a new browser over the children of path, chosen by source: a
            // granular browser or a snapshot browser for a snapshot, otherwise a live volume
            // browser. Null or empty filters give a null predicate, so the browser lists every
            // child.
            var predicate = fileFilters.IsNullOrEmpty()
                ? null
                : FileFilterHelper.MakePredicate(fileFilters, GetFileGroups());

            if (snapshot != null)
            {
                var repository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive);
                // A granular browser is used when the save set is GranularHyperV or the scan
                // options name a granular group. scanOptions must be non-null on the snapshot
                // path.
                if (_saveSetElement.SaveSetType == SaveSetType.GranularHyperV || scanOptions.GranularGroupId.HasValue)
                {
                    if (_granularContainer == null)
                    {
                        // The child container is built once and holds a restore provider instance
                        // and a single ProcessControl for all later granular branches.
                        _granularContainer = Container.CreateChildContainer();
                        var protocolFactory = Container.Resolve<IHttpProtocolProvider>();
                        _granularContainer.RegisterInstance(protocolFactory.CreateRestoreProvider(protocolFactory, Container, _saveSetElement, localStoragePath, false, false, string.Empty));
                        _granularContainer.RegisterType<IProcessControl, ProcessControl>(new ContainerControlledLifetimeManager());
                    }

                    var granularBrowser = _granularContainer.Resolve<BmrBrowser>();
                    granularBrowser.Initialize(path, repository, predicate, scanOptions.GranularGroupId);
                    _browserList.TryAdd(token, granularBrowser);
                }
                else
                {
                    var snapshotBrowser = Container.Resolve<SnapshotBrowser>();
                    snapshotBrowser.Initialise(path, Container.Resolve<SelectionManager>(), repository, predicate);
                    _browserList.TryAdd(token, snapshotBrowser);
                }
            }
            else
            {
                IVolumeBrowser browser;
                browser = Container.Resolve<IBrowserFactory>()
                    .CreateVolumeBrowser(path, Container.Resolve<SelectionManager>(), predicate, scanOptions);

                _browserList.TryAdd(token, browser);
            }

            return token;
        }

        public List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout)
        {
            var files = new List<FileSystemItem>();

            if (_browserList.TryGetValue(branchToken, out var browser))
            {
                files = browser.GetChildItems(timeout);

                // An empty read closes and disposes the branch browser, so callers must not expect
                // the token to stay valid afterwards.
                if (!files.Any())
                {
                    StopLoadingBranch(branchToken);
                }
            }

            return files;
        }


        public void StopLoadingBranch(long branchToken)
        {
            if (_browserList.TryRemove(branchToken, out var browser))
            {
                browser.Dispose();
            }
        }


        public void StopLoadingBranches()
        {
            foreach (var browser in _browserList.ToArray())
            {
                StopLoadingBranch(browser.Key);
            }
        }

        /// <summary>
        /// Forwards a report to the client callback and swallows any failure, so a client that
        /// cannot be reached does not break the count.
        /// </summary>
        private void OnSelectionCounterProgress(ProgressEventArgs e)
        {
            try
            {
                e.Client.RaiseCountBackupSelectionProgress(e);
            }
            catch
            {
            }
        }

        public List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive)
        {
            using (var repository = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive))
            {
                // ToList materialises the results before the repository is disposed by the using
                // block.
                return repository.GetRestorableVirtualMachines().ToList();
            }
        }

        #endregion

        #region GroupViewer

        public void EndApplicationsBrowsing()
        {
            // Cancels any granular process work, then disposes the child container and clears it
            // so the next granular branch builds a fresh one.
            if (_granularContainer != null)
            {
                _granularContainer.Resolve<IProcessControl>().Cancel(true);
                _granularContainer.Dispose(); _granularContainer = null;
            }
            // VSS components are released whether or not a granular container existed.
            Container.Resolve<IVssHelper>().ReleaseVssComponents();
        }

        #endregion
    }
}
