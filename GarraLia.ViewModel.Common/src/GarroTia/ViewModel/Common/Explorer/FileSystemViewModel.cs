/*
 * Wraps one file-system item for an explorer tree, exposing its state flags, date, icon and
 * selection state, and resolving shared services from a Unity container each time they are read.
 * SetItem must run after construction and before any item-based property is read, because those
 * properties dereference the stored item. Toggling selection asks the selection browser for the
 * new state on a background task. That state is applied to this node and to its children through
 * the overridable SetChildsState. Each ancestor is then refreshed by walking the Parent chain, and
 * SelectionChanged is raised last. Derived types supply Name, FullName and double-click handling.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Practices.Unity;
using GarroTia.Common.Service;
using GarroTia.Common.Utils;
using GarroTia.Common.ViewModel;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Unity;
using GarroTia.RemotingSharedLib.Utils;
using FileItem = GarroTia.RemotingSharedLib.Business.Filesystem.FileItem;
using FileSystemItem = GarroTia.RemotingSharedLib.Business.Filesystem.FileSystemItem;

namespace GarroTia.ViewModel.Common.Explorer
{
    public abstract class FileSystemViewModel : ViewModelCore
    {
        /// <summary>
        /// Shared with derived types through Container. The service properties below call Resolve
        /// on every read instead of caching the result.
        /// </summary>
        private readonly IUnityContainer _container;
        private FileSystemItem _item;
        private DirectoryViewModel _parent;

        protected FileSystemViewModel(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// A null parent makes this node a root, which is what IsRoot reports and what
        /// ToggleSelectionCommand refuses to act on.
        /// </summary>
        protected virtual void SetItem(DirectoryViewModel parent, FileSystemItem item)
        {
            _item = item;
            _parent = parent;
        }

        public ISelectionBrowser SelectionBrowser
        {
            get { return _container.Resolve<ISelectionBrowser>(); }
        }

        public ILogService Log
        {
            get { return _container.Resolve<ILogService>(); }
        }

        public IDialogService DialogService
        {
            get { return _container.Resolve<IDialogService>(); }
        }

        /// <summary>
        /// Returns null when no SnapshotElement is registered, so every caller must handle null.
        /// </summary>
        public SnapshotElement GetSnapshot()
        {
            if (!_container.IsRegistered<SnapshotElement>())
            {
                return null;
            }

            return _container.Resolve<SnapshotElement>();
        }

        /// <summary>
        /// Looks up the named string registration "OfflineDriveLetter" and yields null when it is
        /// absent.
        /// </summary>
        public string GetOfflineDriveLetter()
        {
            if (!_container.IsRegistered<string>("OfflineDriveLetter"))
            {
                return null;
            }

            return _container.Resolve<string>("OfflineDriveLetter");
        }

        public FilterEditorViewModelBase FilterEditor
        {
            get { return Container.Resolve<FilterEditorViewModelBase>(); }
        }

        [Publishes("SelectionChangedEvent")]
        public event EventHandler SelectionChanged;

        public DirectoryViewModel Parent
        {
            get { return _parent; }
            protected set { _parent = value; }
        }

        public abstract string Name { get; }
        public abstract string FullName { get; }

        public FileSystemItem Item
        {
            get { return _item; }
        }

        public IUnityContainer Container
        {
            get { return _container; }
        }

        /// <summary>
        /// DateTime.MinValue is treated as "no date" and shown as null; any other value is
        /// converted to local time.
        /// </summary>
        public DateTime? ModificationDate
        {
            get
            {
                if (_item.ModificationDate != DateTime.MinValue)
                {
                    return _item.ModificationDate.ToLocalTime();
                }
                return null;
            }
        }

        public bool IsHidden
        {
            get { return _item.IsHidden; }
        }

        public bool IsFile
        {
            get { return !_item.IsDirectory; }
        }

        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            // Kept only in this view model; unlike SelectionState, it is not written to the
            // underlying item.
            set { SetProperty(ref _isChecked, value, () => IsChecked); }
        }

        public virtual ImageSource Icon
        {
            get
            {
                // The real shell icon is used only in backup mode with a valid path; otherwise a
                // generic file or folder image is used. Both are 16 pixels. This needs a bool
                // registered under "ExplorerIsBackupMode".
                if (!IsInvalidPath && _container.Resolve<bool>("ExplorerIsBackupMode"))
                {
                    return FileToIconConverter.Instance.GetImage(FullName, 16);
                }
                return FileToIconConverter.Instance.GetDefaultImage(_item.IsDirectory, FullName, 16);
            }
        }

        public SelectionItemState SelectionState
        {
            get { return _item.SelectionState; }
            // Writes through to the item, so the selection state lives on the FileSystemItem
            // rather than in this view model.
            set { SetProperty(_item, x => x.SelectionState, value, () => SelectionState); }
        }

        public FileSystemState FileSystemState
        {
            get { return _item.FileSystemState; }
            // One change also notifies IsEnabled, IsFiltered and IsNotAccessible, because all
            // three are computed from this same flags value.
            set { SetProperty(_item, i => i.FileSystemState, value, () => FileSystemState, () => IsEnabled, () => IsFiltered, () => IsNotAccessible); }
        }

        public bool IsFiltered
        {
            // FileSystemState is a bit set, and each flag property tests a single bit, so several
            // can be true at once.
            get { return (_item.FileSystemState & FileSystemState.Filtered) == FileSystemState.Filtered; }
        }

        public bool IsNotAccessible
        {
            get { return (_item.FileSystemState & FileSystemState.NotAccessible) == FileSystemState.NotAccessible; }
        }

        public bool IsInvalidPath
        {
            get { return (_item.FileSystemState & FileSystemState.InvalidPath) == FileSystemState.InvalidPath; }
        }

        public bool IsEnabled
        {
            // Enabled unless the Inactive or Filtered bit is set. For example,
            // Filtered|NotAccessible gives false, while NotAccessible alone gives true.
            get { return ((_item.FileSystemState & FileSystemState.Inactive) != FileSystemState.Inactive) && ((_item.FileSystemState & FileSystemState.Filtered) != FileSystemState.Filtered); }
        }

        public bool IsRoot
        {
            get { return _parent == null; }
        }

        #region commands

        #region Double-Click

        private GarroTiaCommandDelegate<MouseButtonEventArgs> _doubleClickCommand;

        public ICommand DoubleClickCommand
        {
            get
            {
                // Built on first access; later reads return the same instance, so the handler is
                // attached only once.
                if (_doubleClickCommand == null)
                {
                    _doubleClickCommand = new GarroTiaCommandDelegate<MouseButtonEventArgs>();
                    _doubleClickCommand.ExecuteTargets += OnDoubleClick;
                }
                return _doubleClickCommand;
            }
        }

        #endregion Double-Click
        #region Toggle Selection

        private GarroTiaCommandDelegate _toggleSelectionCommand;

        public ICommand ToggleSelectionCommand
        {
            get
            {
                if (_toggleSelectionCommand == null)
                {
                    _toggleSelectionCommand = new GarroTiaCommandDelegate();
                    _toggleSelectionCommand.ExecuteTargets += OnToggleSelection;
                    // Toggling is blocked on disabled items and on the root.
                    _toggleSelectionCommand.CanExecuteTargets += () => IsEnabled && !IsRoot;
                }
                return _toggleSelectionCommand;
            }
        }

        /// <summary>
        /// The selection browser call runs on a thread-pool task. After the await, the code resumes
        /// on the captured WPF context, so the property sets and the event that follow run there.
        /// </summary>
        private async void OnToggleSelection()
        {
            SelectionItemState state = SelectionItemState.Unselected;
            state = await Task<SelectionItemState>.Factory.StartNew(() => state = SelectionBrowser.ToggleSelectionState(FullName, GetFileAttributeType(_item)));
            SelectionState = state;
            SetChildsState(state);
            SetParentState();
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Base version does nothing; derived types that have children override it to push the new
        /// state down.
        /// </summary>
        public virtual void SetChildsState(SelectionItemState state)
        {
        }

        private void SetParentState()
        {
            // Climbs from the immediate parent to the root. A virtual directory recomputes its own
            // state; any other directory asks the selection browser for its path's current state.
            DirectoryViewModel parent = Parent;
            while (parent != null)
            {
                if (parent.IsVirtual)
                {
                    parent.UpdateSelectionState();
                }
                else
                {
                    parent.SelectionState = SelectionBrowser.GetSelectionState(parent.FullName, GetFileAttributeType(parent.Item));
                }
                parent = parent.Parent;
            }
        }

        private FileAttributeType GetFileAttributeType(FileSystemItem item)
        {
            // Checks directory first, then file. An item that is neither is treated as a directory
            // symlink.
            return item.IsDirectory
                ? FileAttributeType.Directory
                : item.IsFile
                    ? FileAttributeType.File
                    : FileAttributeType.DirectorySymLink;
        }

        #endregion Toggle Selection
        #endregion commands

        /// <summary>
        /// In the toggle flow, this fires only after this node, its children and its ancestors have
        /// all been updated.
        /// </summary>
        protected virtual void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        protected virtual void OnDoubleClick(MouseButtonEventArgs e)
        {
        }

        public override string ToString()
        {
            // Produces just the full path.
            return string.Format("{0}", FullName);
        }
    }
}
