/*
 * Tracks the file count and total size of a backup selection. It starts one count per selected or
 * excluded path and sums the progress reports as they arrive. StartCounting hooks the remoting
 * client's scan-progress event once, starts counters for new paths, cancels counters for paths
 * that left the selection, and rebuilds the included and excluded lists. When there is no remoting
 * client, the model passes itself as the message sink and receives progress through
 * RaiseCountBackupSelectionProgress instead. Both progress paths check the per-instance source id,
 * update the matching CountItem under a lock on the dictionary, and post the totals to the UI
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using GarraLia.Common.Utils.Extensions;
using GarraLia.Localization;
using GarraLia.Logger;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using GarraLia.ViewModel.Common.Data;
using Unity;

namespace GarraLia.ViewModel.Common.Explorer {
    //---------------------------------------------------------------
    public class FileStatisticsModel : ViewModelBase, IDisposable, IMessage {
        /// <summary>
        /// Set on the first StartCounting so the progress handler is attached only once; Dispose
        /// checks it before detaching.
        /// </summary>
        private bool _registered;
        private int _totalCount;
        private long _totalSize;
        private long _percentUsed;
        private bool _isCountComplete;
        private bool _isManualCount;
        /// <summary>
        /// Unique per instance, so progress events tagged with another id belong to other counters
        /// on the same service and are ignored.
        /// </summary>
        private string _sourceId = Guid.NewGuid().ToString();
        private readonly SnapshotElement _snapshot;
        private readonly IUnityContainer _container;
        private readonly IRemotingClient _remotingClient;
        /// <summary>
        /// One entry per counted selection path, keyed by ItemPath. It is also the lock that guards
        /// all count state, because progress arrives on other threads.
        /// </summary>
        private readonly Dictionary<string, CountItem> _countItems;
        private bool _isVisible = true;
        /// <summary>
        /// Rebuilt on every StartCounting call; the totals are the sums for selected items minus
        /// the sums for excluded items.
        /// </summary>
        private List<CountItem> _selectedCountItems = new List<CountItem>();
        private List<CountItem> _excludedCountItems = new List<CountItem>();


        public int TotalCount {
            get { return _totalCount; }
            set { SetProperty(ref _totalCount, value, "TotalCount"); }
        }

        public long TotalSize {
            get { return _totalSize; }
            set { SetProperty(ref _totalSize, value, "TotalSize"); }
        }

        public long PercentUsed {
            get { return _percentUsed; }
            set { SetProperty(ref _percentUsed, value, "PercentUsed"); }
        }

        public string FileCounterFormat { get; set; }

        public bool IsCountComplete {
            get { return _isCountComplete; }
            set { SetProperty(ref _isCountComplete, value, "IsCountComplete"); }
        }

        public bool IsManualCount {
            get { return _isManualCount; }
            set { SetProperty(ref _isManualCount, value, "IsManualCount"); }
        }

        public bool IsVisible {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value, "IsVisible"); }
        }

        /// <summary>
        /// Clears only the displayed totals; the running counters and their CountItems are kept.
        /// </summary>
        public void Reset() {
            TotalSize = 0L;
            TotalCount = 0;
        }

        [Dependency]
        public NLog.ILogger Log { get; set; }

        public ISelectionBrowser SelectionBrowser {
            get {
                return Container.Resolve<ISelectionBrowser>();
            }
        }

        public IUnityContainer Container {
            get {
                return _container;
            }
        }

        /// <summary>
        /// Returns null when no drive letter has been registered under that name.
        /// </summary>
        public string GetOfflineDriveLetter() {
            return !Container.IsRegistered<string>("OfflineDriveLetter") ? null : Container.Resolve<string>("OfflineDriveLetter");
        }

        //---------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the FileStatisticsModel class.
        /// </summary>
        public FileStatisticsModel(IUnityContainer container)
            : this() {
            // The real client is used only when an IViewModelSelector is registered; otherwise
            // this stays null and the model itself receives progress as an IMessage.
            _remotingClient = container.IsRegistered<IViewModelSelector>() ? this.GetService<IRemotingClient>("real") : null;
            _container = container;
            _snapshot = (container.IsRegistered<SnapshotElement>()) ? container.Resolve<SnapshotElement>() : null;
        }

        public FileStatisticsModel() {
            _countItems = new Dictionary<string, CountItem>();
        }
        //---------------------------------------------------------------
        public void StartCounting(IList<ISelectionItem> selection, List<FileFilter> filters, ScanOptions scanOptions) {
            if (!_registered) {
                _registered = true;

                if (_remotingClient != null) {
                    _remotingClient.onUISelectionFilesSizeScanProgress +=
                        OnScanProgress;
                }
            }

            // Only Excluded and Unchanged items are counted; items in any other state get no
            // counter, and any earlier counter for them is cancelled below.
            var selectionItems = selection.Where(i => i.State.In(SelectionItemState.Excluded, SelectionItemState.Unchanged)).ToArray();
            foreach( var s in selectionItems ) {
                lock (_countItems) {
                    CountItem cItem;
                    var key = s.ItemPath;
                    // An existing key means a counter is already running, so it is not restarted,
                    // even if the filters or scan options changed.
                    if(!_countItems.TryGetValue(key, out cItem)) {
                        // The entry is added before the counter starts; because the lock is held,
                        // early progress for this key waits and then finds it.
                        cItem = new CountItem(null);
                        _countItems.Add(key, cItem);
                        // Protection items are counted as a group, and the filters and scan
                        // options are not passed.
                        if(s.Type == FileAttributeType.Protection) {
                            SelectionBrowser.StartCountBackupSelectionFilesForGroup(_remotingClient ?? (IMessage)this, s, _sourceId, _snapshot, GetOfflineDriveLetter());
                        } else {
                            SelectionBrowser.StartCountBackupSelectionFiles(_remotingClient ?? (IMessage)this, s, _sourceId, filters, scanOptions, _snapshot, GetOfflineDriveLetter());
                        }
                    }
                }
            }

            lock (_countItems) {
                // remove all items that are no more in selection
                foreach (var c in _countItems.Where(c => selectionItems.All(s => !s.ItemPath.PathEquals(c.Key))).ToArray()) {
                    _countItems.Remove(c.Key);
                    SelectionBrowser.CancelSelectionCounter(c.Key);
                }

                // Join uses ordinary string equality, so an item enters a list only when its
                // ItemPath matches the dictionary key exactly.
                var s1 = selection.Where(i => i.State == SelectionItemState.Unchanged);
                var joined = _countItems.Join(s1, c => c.Key, s => s.ItemPath, (c, s) => c.Value);
                _selectedCountItems = joined.ToList();

                var s2 = selection.Where(i => i.State == SelectionItemState.Excluded);
                var joined2 = _countItems.Join(s2, c => c.Key, s => s.ItemPath, (c, s) => c.Value);
                _excludedCountItems = joined2.ToList();

                // Called inside the lock, but the actual summing is queued onto the dispatcher.
                UpdateCounters();
            }
        }

        public void CancelCounting() {
            lock(_countItems) {
                // With the dictionary empty, late progress events find no entry and are dropped.
                _countItems.Clear();
            }
            // A failure to cancel on the service is only logged, so Dispose still finishes.
            try {
                SelectionBrowser.CancelSelectionCounters();
            } catch(Exception ex) {
                Log.Error(ex, "Cannot cancel counters on service");
            }
        }

        private void OnScanProgress(ProgressDirectoryScanArgs e) {
            // Same filtering as RaiseCountBackupSelectionProgress; this path is used when the
            // remoting client delivers the events.
            if(e.SourceID == _sourceId) {
                lock(_countItems) {
                    CountItem cItem;
                    if(_countItems.TryGetValue(e.Name, out cItem)) {
                        cItem.UpdateCount(e);
                        UpdateCounters();
                    }
                }
            }
        }

        private void UpdateCounters() {
            Application.Current.Dispatcher.BeginInvokeIfNeeded(() => {
                // For example, 100 selected files and 30 excluded files give 70. If excluded
                // counts get ahead of selected ones while scanning, the result is clamped to 0.
                TotalCount = Math.Max(0, _selectedCountItems.Sum(c => c.Count) - _excludedCountItems.Sum(c => c.Count));
                TotalSize = Math.Max(0, _selectedCountItems.Sum(c => c.Size) - _excludedCountItems.Sum(c => c.Size));
                // True only when every entry has finished; with an empty dictionary, All returns
                // true.
                IsCountComplete = _countItems.Values.All(c => c.IsCountComplete);
                // Makes WPF commands re-evaluate CanExecute now that the counts have changed.
                CommandManager.InvalidateRequerySuggested();
            });
        }

        /// <summary>
        /// The handler is detached first, so no further progress is applied while the counters are
        /// being cancelled.
        /// </summary>
        public void Dispose() {
            if(_registered && _remotingClient != null) {
                _remotingClient.onUISelectionFilesSizeScanProgress -= OnScanProgress;
            }
            CancelCounting();
        }

        /// <summary>
        /// Every IMessage member except RaiseCountBackupSelectionProgress has an empty body; this
        /// model reacts only to count progress.
        /// </summary>
        public void RaiseMessageEvent(MessageEventArgs e) {
        }

        public void RaiseBackupProgress(ProgressEventArgs e) {
        }

        public void RaiseRestoreProgress(ProgressEventArgs e) {
        }

        public void RaiseUpdateProgress(ProgressEventArgs e) {
        }

        /// <summary>
        /// Reached when the model was passed as its own sink. Arguments that are not
        /// ProgressDirectoryScanArgs are ignored, even for a known path.
        /// </summary>
        public void RaiseCountBackupSelectionProgress(ProgressEventArgs e) {
            if(e.SourceID == _sourceId) {
                lock(_countItems) {
                    CountItem cItem;
                    if(_countItems.TryGetValue(e.Name, out cItem)) {
                        var localScanEvent = e as GarraLia.RemotingSharedLib.ProgressDirectoryScanArgs;
                        if(localScanEvent != null) {
                            cItem.UpdateCount(localScanEvent);
                            UpdateCounters();
                        }
                    }
                }
            }
        }

        public void RaiseEventAdded(EventArgs e) {
        }

        public void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs e) {
        }

        public void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e) {
        }

        public void RaiseCSUpdated(CSUpdatedEventArgs e) {
        }

        public void RaiseCSSynchroConnected(CSSynchroConnectedArgs e) {
        }

        public void RaiseOnFileChanged(FileChangedEventArgs e) {
        }

        public void RaiseDisconnected() {
        }

        public void RaiseSynchroProgress(ProgressEventArgs e) {
        }
    }
}
