using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Utils;
using Unity;

namespace GarraLia.ViewModel.Common.Explorer
{
    /// <summary>
    /// File explorer dialog of one save set. Without a snapshot it edits the backup selection and
    /// its filters, which OK saves; with a snapshot it picks what to restore from that snapshot
    /// (Selection, FilterEditor.GetValidFilters()). The tree nodes find their services in a
    /// container of their own (selection browser, preferences, snapshot, offline drive letter,
    /// backup mode, cancel token, filter editor); every selection or filter change updates
    /// Selection and restarts the file count.
    /// </summary>
    public class ExplorerViewModelBase : ViewModelBase, IDialogViewModel, IDisposable
    {
        private readonly IRemotingSaveSet _remotingSaveSet;
        private readonly IViewModelSelector _modelSelector;
        private readonly bool _isBackupMode;
        private readonly IUnityContainer _container;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private ObservableCollection<ISelectionItem> _selection;
        private ObservableCollection<DirectoryViewModel> _roots;
        private string _dialogTitle;

        public ExplorerViewModelBase(IRemotingSaveSet remotingSaveSet, IViewModelSelector modelSelector, SnapshotElement snapshot = null, string offlineDriveLetter = null)
        {
            _remotingSaveSet = remotingSaveSet;
            _modelSelector = modelSelector;
            _isBackupMode = snapshot == null;

            _container = new UnityContainer();
            _container.RegisterInstance<ISelectionBrowser>(remotingSaveSet);
            _container.RegisterInstance<ISaveSetPreferences>(remotingSaveSet.SaveSetPreferences);
            _container.RegisterInstance<IViewModelSelector>(modelSelector);
            _container.RegisterInstance<NLog.ILogger>(NLog.LogManager.GetLogger(nameof(ExplorerViewModelBase)));
            _container.RegisterFactory<IDialogService>(c => GetService<IDialogService>());
            _container.RegisterInstance("ExplorerIsBackupMode", _isBackupMode);
            _container.RegisterInstance("ExplorerCancelToken", _cancellation.Token);
            _container.RegisterInstance("ExplorerQuickAccessList", new List<DirectoryViewModel>());
            if (snapshot != null)
            {
                _container.RegisterInstance(snapshot);
            }
            if (offlineDriveLetter != null)
            {
                _container.RegisterInstance("OfflineDriveLetter", offlineDriveLetter);
            }
            // The nodes announce selection changes through their SelectionChanged event; this
            // dialog listens to every node the tree creates.
            _container.RegisterFactory<DirectoryViewModel>(c => Watch(new DirectoryViewModel(c)));
            _container.RegisterFactory<GroupDirectoryViewModel>(c => Watch(new GroupDirectoryViewModel(c)));
            _container.RegisterFactory<FileViewModel>(c => Watch(new FileViewModel(c)));
            _container.RegisterSingleton<FilterEditorViewModelBase>();

            // Starts from the stored backup selection, or from an empty restore selection.
            remotingSaveSet.ResetSelectionManager(_isBackupMode);

            FilterEditor = _container.Resolve<FilterEditorViewModelBase>();
            FilterEditor.FilterChangedEvent += OnFilterChanged;
            FileStatistics = new FileStatisticsModel(_container);

            Buttons = new[] { DialogButton.OK, DialogButton.Cancel };

            LoadRoots();
            RefreshSelection();
        }

        public FilterEditorViewModelBase FilterEditor { get; }

        public FileStatisticsModel FileStatistics { get; }

        public ScanOptions ScanOptions => FilterEditor.ScanOptions;

        /// <summary>
        /// Top of the tree: the computer, whose children are the quick access folders (backup
        /// mode) and the volumes.
        /// </summary>
        public ObservableCollection<DirectoryViewModel> Roots
        {
            get { return _roots; }
            private set { SetProperty(ref _roots, value, "Roots"); }
        }

        /// <summary>
        /// The items selected so far, as the selection browser holds them.
        /// </summary>
        public ObservableCollection<ISelectionItem> Selection
        {
            get { return _selection; }
            set { SetProperty(ref _selection, value, "Selection"); }
        }

        public FileViewModel CreateFileViewModel(FileItem item)
        {
            return FileViewModel.Create(_container, null, item);
        }

        public GroupDirectoryViewModel CreateGroupViewModel(GroupItem item)
        {
            return GroupDirectoryViewModel.Create(_container, null, item);
        }

        /// <summary>
        /// Browses only the given group (a virtual machine of the snapshot), or everything again
        /// with null; the tree is rebuilt.
        /// </summary>
        public void SetGranularMode(long? granularGroupId)
        {
            ScanOptions.GranularGroupId = granularGroupId;
            LoadRoots();
            RefreshSelection();
        }

        private void LoadRoots()
        {
            var computer = DirectoryViewModel.Create(_container, null, string.Empty);
            if (_isBackupMode && ScanOptions.GranularGroupId == null)
            {
                foreach (var folder in _remotingSaveSet.GetQuickAccessFolders())
                {
                    computer.Add(DirectoryViewModel.Create(_container, computer, folder.Value, folder.Key));
                }
            }
            Roots = new ObservableCollection<DirectoryViewModel> { computer };
        }

        private T Watch<T>(T node) where T : FileSystemViewModel
        {
            node.SelectionChanged += OnSelectionChanged;
            return node;
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            RefreshSelection();
        }

        private void OnFilterChanged(object sender, EventArgs e)
        {
            foreach (var root in Roots)
            {
                ThreadHelper.IgnoreResult(root.RefreshStatus());
            }
            RefreshSelection();
        }

        private void RefreshSelection()
        {
            Selection = new ObservableCollection<ISelectionItem>(_remotingSaveSet.GetSelectionItems());
            FileStatistics.StartCounting(Selection, FilterEditor.GetValidFilters(), ScanOptions);
        }

        #region IDialogViewModel

        public string DialogTitle
        {
            get { return _dialogTitle; }
            set { SetProperty(ref _dialogTitle, value, "DialogTitle"); }
        }

        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        /// <summary>
        /// OK in backup mode needs valid filters, then saves the selection and the filters; Cancel
        /// in backup mode brings the stored selection back.
        /// </summary>
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (!_isBackupMode)
            {
                return;
            }
            if (result == true)
            {
                if (!FilterEditor.AllFiltersValid())
                {
                    e.Cancel = true;
                    return;
                }
                _remotingSaveSet.SetBackupFileFilters(FilterEditor.GetValidFilters());
                _remotingSaveSet.SaveSelectionManager();
            }
            else
            {
                _remotingSaveSet.ResetSelectionManager(_isBackupMode);
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion

        public void Dispose()
        {
            _cancellation.Cancel();
            FilterEditor.FilterChangedEvent -= OnFilterChanged;
            FileStatistics.Dispose();
            _container.Dispose();
        }
    }
}
