/*
 * Tracks the running file count and total size of a backup selection while a service scans it.
 * StartCounting keeps one CountItem per included selection path, asks the selection browser to
 * start a count for each new path, and cancels counts for paths no longer selected. Progress
 * arrives either through the remoting client's scan-progress event or, when there is no remoting
 * client, through this object acting as IMessage. Both paths drop progress whose source id is not
 * this instance's, update the matching CountItem and recompute the totals on the UI dispatcher.
 * Dispose detaches the handler and cancels all counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GarroTia.Common.Utils.Extensions;
using GarroTia.RemotingSharedLib;
using Microsoft.Practices.Unity;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Core;
using GarroTia.ViewModel.Common.Data;

namespace GarroTia.ViewModel.Common.Explorer
{
    public class FileStatisticsModel : ViewModelBase, IDisposable, IMessage
    {
        /// <summary>
        /// Ensures the progress handler is attached at most once, on the first StartCounting, and
        /// tells Dispose whether there is a handler to detach.
        /// </summary>
        private bool _registered;
        private int _totalCount;
        private long _totalSize;
        private long _percentUsed;
        private bool _isCountComplete;
        private bool _isManualCount;
        private readonly SnapshotElement _snapshot;
        private readonly IUnityContainer _container;
        /// <summary>
        /// Set only when an IViewModelSelector is registered; when null, count requests pass this
        /// instance as the IMessage receiver instead.
        /// </summary>
        private readonly IRemotingClient _remotingClient;
        /// <summary>
        /// Keyed by selection item path and touched by both caller threads and progress callbacks,
        /// so every access takes a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, CountItem> _countItems;

        #region ViewModel properties
        public int TotalCount
        {
            get { return _totalCount; }
            set { SetProperty(ref _totalCount, value, "TotalCount"); }
        }

        public long TotalSize
        {
            get { return _totalSize; }
            set { SetProperty(ref _totalSize, value, "TotalSize"); }
        }

        public long PercentUsed
        {
            get { return _percentUsed; }
            set { SetProperty(ref _percentUsed, value, "PercentUsed"); }
        }

        public string FileCounterFormat { get; set; }

        public bool IsCountComplete
        {
            get { return _isCountComplete; }
            set { SetProperty(ref _isCountComplete, value, "IsCountComplete"); }
        }

        public bool IsManualCount
        {
            get { return _isManualCount; }
            set { SetProperty(ref _isManualCount, value, "IsManualCount"); }
        }

        private bool _isVisible = true;
        public bool IsVisible { get { return _isVisible; } set { SetProperty(ref _isVisible, value, "IsVisible"); } }

        /// <summary>
        /// Clears only the displayed totals; count items and running scans stay, so the next
        /// progress update recomputes the totals from them.
        /// </summary>
        public void Reset()
        {
            TotalSize = 0;
            TotalCount = 0;
        }

        [Dependency]
        public ILogService Log { get; set; }

        /// <summary>
        /// Resolved from the container again on every access.
        /// </summary>
        public ISelectionBrowser SelectionBrowser { get { return Container.Resolve<ISelectionBrowser>(); } }

        /// <summary>
        /// Random per instance and sent with each count request; progress events carrying another
        /// SourceID belong to other counters and are ignored.
        /// </summary>
        private string _sourceId = Guid.NewGuid().ToString();

        /// <summary>
        /// Rebuilt by StartCounting: counts of Include items add to the totals, counts of
        /// IncludeFilter items are subtracted.
        /// </summary>
        private List<CountItem> _selectedCountItems = new List<CountItem>();
        private List<CountItem> _excludedCountItems = new List<CountItem>();

        public IUnityContainer Container { get { return _container; } }

        /// <summary>
        /// Returns null when no drive letter is registered; the value is passed with every count
        /// request.
        /// </summary>
        public string GetOfflineDriveLetter()
        {
            return Container.IsRegistered<string>("OfflineDriveLetter")
                ? Container.Resolve<string>("OfflineDriveLetter")
                : null;
        }
        #endregion

        public FileStatisticsModel(IUnityContainer container)
            : this()
        {
            _remotingClient = container.IsRegistered<IViewModelSelector>() ? GetService<IRemotingClient>("real") : null;
            _container = container;
            _snapshot = Container.IsRegistered<SnapshotElement>() ? container.Resolve<SnapshotElement>() : null;
        }

        public FileStatisticsModel()
        {
            _countItems = new Dictionary<string, CountItem>();
        }

        public void StartCounting(IList<ISelectionItem> selection, List<FileFilter> filters, ScanOptions scanOptions)
        {
            if(!_registered)
            {
                _registered = true;
                if (_remotingClient != null)
                    _remotingClient.onUISelectionFilesSizeScanProgress += OnScanProgress;
            }

            // Only Include and IncludeFilter items are counted, so a path whose state changed to
            // anything else has its count cancelled below.
            var selectionItems = selection.Where(i => i.State.In(SelectionItemState.Include, SelectionItemState.IncludeFilter)).ToArray();
            foreach (var item in selectionItems)
            {
                lock(_countItems)
                {
                    CountItem countItem;
                    var key = item.ItemPath;
                    // Only a path not yet tracked starts a scan; passing the same selection again
                    // keeps the existing counts running.
                    if (!_countItems.TryGetValue(key, out countItem))
                    {
                        countItem = new CountItem();
                        _countItems.Add(key, countItem);

                        // Exchange groups use the group count call, which takes no filters or scan
                        // options.
                        if (item.Type == FileAttributeType.ExchangeGroup)
                        {
                            SelectionBrowser.StartCountBackupSelectionFilesForGroup(_remotingClient ?? (IMessage)this, item, _sourceId, _snapshot, GetOfflineDriveLetter());
                        }
                        else
                        {
                            SelectionBrowser.StartCountBackupSelectionFiles(_remotingClient ?? (IMessage)this, item, _sourceId, filters, scanOptions, _snapshot, GetOfflineDriveLetter());
                        }
                    }
                }
            }

            lock (_countItems)
            {
                // Paths are matched with IsIdenticalPath here; ToArray takes a copy because
                // removing entries while enumerating the dictionary would throw.
                foreach (var countItem in _countItems.Where(c => selectionItems.All(s => !s.ItemPath.IsIdenticalPath(c.Key))).ToArray())
                {
                    _countItems.Remove(countItem.Key);
                    SelectionBrowser.CancelSelectionCounter(countItem.Key);
                }

                // Example: Include folder with count 100 and IncludeFilter subfolder with count 30
                // gives TotalCount 70 in UpdateCounters.
                _selectedCountItems = _countItems.Join(selectionItems.Where(s => s.State == SelectionItemState.Include), c => c.Key, s => s.ItemPath, (c, s) => c.Value).ToList();
                _excludedCountItems = _countItems.Join(selectionItems.Where(s => s.State == SelectionItemState.IncludeFilter), c => c.Key, s => s.ItemPath, (c, s) => c.Value).ToList();

                UpdateCounters();
            }
        }

        /// <summary>
        /// Clearing the dictionary first makes any late progress find no item and be dropped; a
        /// service failure is logged rather than thrown. The totals keep their last values.
        /// </summary>
        public void CancelCounting()
        {
            lock (_countItems)
            {
                _countItems.Clear();
            }
            try
            {
                SelectionBrowser.CancelSelectionCounters();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cannot cancel counters on service");
            }
        }

        /// <summary>
        /// Handler for the remoting client's event; mirrors RaiseCountBackupSelectionProgress.
        /// </summary>
        private void OnScanProgress(object sender, ProgressDirectoryScanArgs e)
        {
            if (e.SourceID != _sourceId)
                return;

            lock (_countItems)
            {
                CountItem countItem;
                if(_countItems.TryGetValue(e.Name, out countItem))
                {
                    countItem.UpdateCount(e);
                    UpdateCounters();
                }
            }
        }

        private void UpdateCounters()
        {
            // Progress can arrive off the UI thread, so the bound properties are set through the
            // dispatcher.
            Application.Current.Dispatcher.BeginInvokeIfNeeded(() =>
                            {
                                // Clamped at zero: selected 10 minus excluded 25 shows 0, not -15.
                                TotalCount =
                                    Math.Max(
                                        0,
                                        _selectedCountItems.Sum(c => c.Count) -
                                        _excludedCountItems.Sum(c => c.Count));

                                TotalSize =
                                    Math.Max(
                                        0,
                                        _selectedCountItems.Sum(c => c.Size) -
                                        _excludedCountItems.Sum(c => c.Size));

                                // With no count items All yields true, so an empty selection reads
                                // as complete.
                                IsCountComplete = _countItems.Values.All(c => c.IsCountComplete);

                                // Makes WPF re-query CanExecute so commands that depend on the
                                // totals or completion state refresh.
                                CommandManager.InvalidateRequerySuggested();
                            });
        }

        public void Dispose()
        {
            if(_registered && _remotingClient != null)
                _remotingClient.onUISelectionFilesSizeScanProgress -= OnScanProgress;
            CancelCounting();
        }

        #region IMessage

        /// <summary>
        /// These IMessage members are empty; only count-selection progress is handled.
        /// </summary>
        public void RaiseMessageEvent(MessageEventArgs e)
        {
        }

        public void BackupProgressRaise(object sender, ProgressEventArgs e)
        {
        }

        public void RestoreProgressRaise(object sender, ProgressEventArgs e)
        {
        }

        public void UpdateProgressRaise(object sender, ProgressEventArgs e)
        {

        }

        /// <summary>
        /// Only ProgressDirectoryScanArgs carry count data; other progress types for a known path
        /// are ignored.
        /// </summary>
        public void RaiseCountBackupSelectionProgress(object sender, ProgressEventArgs e)
        {
            if (e.SourceID != _sourceId)
                return;

            lock (_countItems)
            {
                CountItem countItem;
                if (_countItems.TryGetValue(e.Name, out countItem))
                {
                    var args = e as ProgressDirectoryScanArgs;
                    if (args != null)
                    {
                        countItem.UpdateCount(args);
                        UpdateCounters();
                    }
                }
            }
        }

        public void SynchroProgressRaise(object sender, ProgressEventArgs e)
        {
        }

        /// <summary>
        /// Exposes the same source id used to filter progress events.
        /// </summary>
        public string Identifier { get { return _sourceId; } private set { _sourceId = value; } }
        #endregion
    }
}
