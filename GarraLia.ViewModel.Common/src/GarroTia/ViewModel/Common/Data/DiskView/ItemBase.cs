/*
 * Wraps one disk entry (root drive, folder or file) as a bindable tree/list item with a checkbox
 * state. The constructor copies name, caption, path and the online, hidden, system and long-path
 * flags from an IIOFileSystem; size, modification date and icon paths are read lazily and cached
 * until Refresh clears them. Checking goes through an ItemState object: the IsChecked setter hands
 * the click to the current state, and the CurrentState setter runs LeaveState on the old state and
 * EnterState on the new one, then raises change notifications. Logical exclusion spreads down the
 * loaded children of folder items, and the nested FileFilterable exposes the item's name, size,
 * date and flags to filters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.ViewModel.Common.Data.DiskView.State;

namespace GarroTia.ViewModel.Common.Data.DiskView
{
    public class ItemBase : ViewModelBase
    {
        #region Static class members

        /// <summary>
        /// Static, so the five widths are shared by every item; a change made through one item
        /// shows in all views bound to ColumnWidths.
        /// </summary>
        private static readonly System.Collections.ObjectModel.ObservableCollection<double> _columnWidths =
            new System.Collections.ObjectModel.ObservableCollection<double>() { 25, 300, 75, 150, 50 };

        #endregion Static class members

        #region Auto properties ------------------------------------------------------------------

        /// <summary>
        /// Read by HasError; Error and SelectedError are the two values that count as an error.
        /// </summary>
        public virtual FileState DbState { get; set; }

        public virtual long Time { get; set; }

        /// <summary>
        /// True only while the CurrentState setter is running LeaveState/EnterState, so state code
        /// can tell a transition from a settled state.
        /// </summary>
        public bool IsCurrentStateChanging { get; protected set; }

        public string Name
        {
            get { return _name; }
        }

        #endregion Auto properties ---------------------------------------------------------------

        #region class members

        /// <summary>
        /// Null when the three-argument disk constructor is used, since it passes null here.
        /// </summary>
        protected internal readonly IList<ISelectionItem> _selections;
        protected bool _isVirtual;
        protected IIOFileSystem _itemOnDisk;
        protected Nullable<long> _groupId;
        /// <summary>
        /// Every item starts in the shared UnselectedState instance; states are swapped only
        /// through CurrentState.
        /// </summary>
        protected ItemState _currentState = UnselectedState.Instance;
        /// <summary>
        /// Extra parents besides _parent; GetAllParents merges the two.
        /// </summary>
        private readonly List<FolderItem> _virtualParents = new List<FolderItem>();
        private FolderItem _parent;
        private bool _isUnselectable;
        private string _name;
        private string _caption;
        private string _editingCaption;
        private string _path;
        /// <summary>
        /// Null means not read yet; Size and SizeAsLong fill it, and Refresh resets it to null.
        /// </summary>
        private Nullable<long> _size;
        private Nullable<DateTime> _modificationDate;
        /// <summary>
        /// Null means no override, so VirtualCaption falls back to _caption.
        /// </summary>
        private string _virtualCaption;
        private string _smallIconPath;
        private string _largeIconPath;
        private string _virtualSmallIconPath;
        private string _virtualLargeIconPath;
        private bool _isLogicallyExcluded;
        private bool _isOnline;
        private GarroTiaCommandDelegate _mouseLeftButtonDownCommand;
        private GarroTiaCommandDelegate<MouseButtonEventArgs> _doubleClickCommand;
        private FileFilterable _filterable;
        protected bool _isFilterExcluded;
        private readonly IItemBaseFactory itemBaseFactory;
        private bool _hideTreeChildren;

        #endregion class members

        #region class properties

        /// <summary>
        /// Same as the four-argument constructor with no selection list.
        /// </summary>
        public ItemBase(FolderItem parent, IIOFileSystem itemOnDisk, IItemBaseFactory folderItemFactory)
            : this(parent, itemOnDisk, null, folderItemFactory)
        {
        }

        /// <summary>
        /// itemOnDisk must be non-null and must also implement IFilterable, since it is
        /// dereferenced and cast without checks; a failed cast throws InvalidCastException.
        /// </summary>
        public ItemBase(
            FolderItem parent,
            IIOFileSystem itemOnDisk,
            IList<ISelectionItem> selections,
            IItemBaseFactory folderItemFactory)
        {
            _parent = parent;
            _itemOnDisk = itemOnDisk;

            if (_itemOnDisk.IsRoot)
            {
                _name = _itemOnDisk.RootName;

                // A root with a volume label gets the caption "name (label)"; an empty or null
                // label leaves the caption equal to the name.
                var volumeLabel = _itemOnDisk.RootDrive.VolumeLabel;
                if(!string.IsNullOrEmpty(volumeLabel)){
                    _caption = string.Format("{0} ({1})", _name, _itemOnDisk.RootDrive.VolumeLabel);
                }
                else{
                    _caption = _name;
                }

                // A root counts as online only when its drive reports online and access to it is
                // not denied.
                IsOnline = _itemOnDisk.RootDrive.IsOnline && !((IFilterable)_itemOnDisk).IsAccessDenied;
                IsRoot = true;
                IsHidden = false;
                IsSystem = false;
                IsPathTooLong = false;
            }
            else
            {
                // Items with no name use their full path as name and caption.
                _name = _itemOnDisk.Name ?? _itemOnDisk.Path;
                _caption = _name;

                IsOnline = !((IFilterable)_itemOnDisk).IsAccessDenied;
                IsRoot = false;
                IsHidden = ((IFilterable)_itemOnDisk).IsHidden;
                IsSystem = ((IFilterable)_itemOnDisk).IsSystem;
                IsPathTooLong = ((IFilterable)_itemOnDisk).IsPathTooLong;
            } //if-else !IsRoot

            _path = _itemOnDisk.Path;
            _selections = selections;
            Filters = new List<FileFilter>();
            itemBaseFactory = folderItemFactory;
        }

        /// <summary>
        /// Builds an item with no disk entry: _itemOnDisk stays null, so Size is 0,
        /// ModificationDate is empty, IsFile is false and icon paths are empty; the item is a root
        /// exactly when no parent is given.
        /// </summary>
        public ItemBase(FolderItem parent, string itemName, IItemBaseFactory folderItemFactory)
        {
            _name = itemName;
            _caption = itemName;
            _path = null;
            _parent = parent;
            IsOnline = true;
            itemBaseFactory = folderItemFactory;
            IsRoot = (_parent == null);
            Filters = new List<FileFilter>();
        }

        /// <summary>
        /// Returns only the cached adapter, so it stays null until GetFilterable has been called
        /// once.
        /// </summary>
        public IFilterable Filterable
        {
            get { return _filterable; }
        }

        public virtual bool HasError
        {
            get { return (DbState == FileState.Error) || ( DbState == FileState.SelectedError); }
        }

        public virtual bool HasItemsToRestore
        {
            get { return true; }
        }

        public IItemBaseFactory ItemBaseFactory
        {
            get { return itemBaseFactory; }
        }

        /// <summary>
        /// A non-file item caches 0, so later calls skip the cast; the number is formatted by
        /// FormatHelper.
        /// </summary>
        public string Size
        {
            get
            {
                if (_size == null)
                {
                    var file = _itemOnDisk as IFileFS;
                    _size = file != null ? file.Size : 0;
                }

                return FormatHelper.FormatSizeToString(_size.Value);
            }
        }

        /// <summary>
        /// Unlike Size, a non-file leaves _size null here and returns 0, so the lookup is repeated
        /// on each call.
        /// </summary>
        public virtual long SizeAsLong
        {
            get
            {
                if (_size == null)
                {
                    var file = _itemOnDisk as IFileFS;
                    if (file != null)
                    {
                        _size = file.Size;
                    }
                }
                return _size ?? 0;
            }
        }

        /// <summary>
        /// Shows short date, a space, then short time, or an empty string when no date is known; an
        /// unknown date is looked up again on each call because null is not cached.
        /// </summary>
        public string ModificationDate
        {
            get
            {
                if (_modificationDate == null)
                    _modificationDate = GetModifDate();

                return _modificationDate != null ? _modificationDate.Value.ToShortDateString() + " " +
                    _modificationDate.Value.ToShortTimeString() : string.Empty;
            }
        }

        public DateTime ModificationDateAsDate
        {
            get
            {
                if (_modificationDate == null)
                    _modificationDate = GetModifDate();

                // DateTime.MinValue stands for an unknown date so callers and filters always get a
                // value.
                return (_modificationDate ?? DateTime.MinValue);
            }
        }

        public List<FileFilter> Filters { get; set; }

        /// <summary>
        /// Returns null when the item is offline, has no disk entry, or the disk entry reports -1
        /// ticks.
        /// </summary>
        private Nullable<DateTime> GetModifDate()
        {
            var ticks = -1L;
            if (IsOnline && _itemOnDisk != null)
            {
                ticks = _itemOnDisk.ModificationDate;
            }

            if (ticks != -1)
            {
                // The ticks carry no kind, so ToLocalTime treats them as UTC and converts them
                // with the offset in force at that time.
                var time = new DateTime(ticks).ToLocalTime();

                // On OS major version below 6, the current local offset replaces the one applied:
                // if the offset now is +2h and +1h was applied to the file time, timeOffset is 1h
                // and one hour is added.
                if (Environment.OSVersion.Version.Major < 6)
                {
                    var timeOffset = DateTime.Now.Ticks - DateTime.UtcNow.Ticks - (time.Ticks - ticks);

                    if (timeOffset != 0)
                    {
                        time = time.AddTicks(timeOffset);
                    }
                }

                return time;
            }

            return null;
        }

        public bool IsVirtual
        {
            get { return _isVirtual; }
        }

        public bool IsFile
        {
            // Files are recognised by the ARCHIVE attribute type; items without a disk entry are
            // never files.
            get { return _itemOnDisk != null && _itemOnDisk.Type == FileAttributeType.ARCHIVE; }
        }

        public Nullable<long> GroupId
        {
            get { return _groupId; }
        }

        public virtual bool IsSelected
        {
            get { return _currentState.IsSelected; }
        }

        /// <summary>
        /// Setting does not store the value: any value different from the current one causes one
        /// DoClick on the current state, which decides the resulting state; RefreshFilter then
        /// runs.
        /// </summary>
        public bool? IsChecked
        {
            get { return _currentState.IsChecked; }
            set
            {
                // Unselectable covers both the explicit flag and offline items, so clicks on
                // either are dropped.
                if (IsUnselectable)
                {
                    return;
                }
                if (value == _currentState.IsChecked)
                {
                    return;
                }
                _currentState.DoClick(this);
                RefreshFilter();
            }
        }

        public bool IsUnselectable
        {
            // An offline item reports unselectable whatever the stored flag is.
            get { return _isUnselectable || !IsOnline; }
            set
            {
                if (_isUnselectable != value)
                {
                    _isUnselectable = value;
                    OnPropertyChanged("IsUnselectable");
                }
            }
        }

        public virtual bool IsFilterExcluded
        {
            get { return _isFilterExcluded; }
            set
            {
                // Filtering out an item also makes it unselectable, and clearing the filter flag
                // clears the unselectable flag as well.
                if (_isFilterExcluded != value)
                {
                    IsUnselectable = value;
                    _isFilterExcluded = value;
                    OnPropertyChanged("IsFilterExcluded");
                }
            }
        }

        public bool IsExcluded
        {
            get { return _currentState.IsExcluded; }
        }

        public static System.Collections.ObjectModel.ObservableCollection<double> ColumnWidths
        {
            get { return _columnWidths; }
        }

        public bool IsNetworkLocation
        {
            get
            {
                return _itemOnDisk != null && _itemOnDisk.RootDrive != null &&
                       _itemOnDisk.RootDrive.DriveType == DriveType.Network;
            }
        }

        /// <summary>
        /// VirtualCaption and EditingCaption fall back to the caption, so their notifications are
        /// raised too.
        /// </summary>
        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                OnPropertyChanged("Caption");
                OnPropertyChanged("VirtualCaption");
                OnPropertyChanged("EditingCaption");
            }
        }

        public string EditingCaption
        {
            // Null editing text falls back to the current caption.
            get { return _editingCaption ?? _caption; }
            set
            {
                _editingCaption = value;
                OnPropertyChanged("EditingCaption");
            }
        }

        public virtual string SortCaption
        {
            // A caption "abc" sorts as "1_abc"; overrides can return another prefix to place their
            // items before or after this group.
            get { return "1_" + Caption; }
        }

        public string VirtualCaption
        {
            get { return _virtualCaption ?? _caption; }
            set
            {
                _virtualCaption = value;
                OnPropertyChanged("VirtualCaption");
            }
        }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// The computed path is cached even when empty, so GetIconPath runs once until the setter
        /// replaces it.
        /// </summary>
        public string SmallIconPath
        {
            get
            {
                if (_smallIconPath == null)
                {
                    _smallIconPath = GetIconPath(false);
                }

                return _smallIconPath;
            }
            set
            {
                _smallIconPath = value;
                OnPropertyChanged("SmallIconPath");
                // The virtual path and both icon images derive from this path, so their bindings
                // are told to reload.
                OnPropertyChanged("VirtualSmallIconPath");
                OnPropertyChanged("SmallIcon");
                OnPropertyChanged("VirtualSmallIcon");
            }
        }

        /// <summary>
        /// The image is fetched from IFileIconService on every read; only the path is cached.
        /// </summary>
        public ImageSource SmallIcon
        {
            get
            {
                if (!string.IsNullOrEmpty(SmallIconPath))
                {
                    var fileIcon = GetService<IFileIconService>();
                    return fileIcon.GetSmallIcon(SmallIconPath);
                }
                else
                {
                    return null;
                }
            }
        }

        public string LargeIconPath
        {
            get
            {
                if (_largeIconPath == null)
                {
                    _largeIconPath = GetIconPath(true);
                }

                return _largeIconPath;
            }
            set
            {
                _largeIconPath = value;
                OnPropertyChanged("LargeIconPath");
                OnPropertyChanged("VirtualLargeIconPath");
                OnPropertyChanged("LargeIcon");
                OnPropertyChanged("VirtualLargeIcon");
            }
        }

        public ImageSource LargeIcon
        {
            get
            {
                if (!string.IsNullOrEmpty(LargeIconPath))
                {
                    var fileIcon = GetService<IFileIconService>();
                    return fileIcon.GetLargeIcon(LargeIconPath);
                }
                else
                {
                    return null;
                }
            }
        }

        public string VirtualSmallIconPath
        {
            // Without an override the virtual icon is the item's own small icon.
            get { return _virtualSmallIconPath ?? SmallIconPath; }
            set
            {
                _virtualSmallIconPath = value;
                OnPropertyChanged("VirtualSmallIconPath");
                OnPropertyChanged("VirtualSmallIcon");
            }
        }

        public ImageSource VirtualSmallIcon
        {
            get
            {
                if (!string.IsNullOrEmpty(VirtualSmallIconPath))
                {
                    var fileIcon = GetService<IFileIconService>();
                    return fileIcon.GetSmallIcon(VirtualSmallIconPath);
                }
                else
                {
                    return null;
                }
            }
        }

        public string VirtualLargeIconPath
        {
            // Without an override the virtual icon is the item's own large icon.
            get { return _virtualLargeIconPath ?? LargeIconPath; }
            set
            {
                _virtualLargeIconPath = value;
                OnPropertyChanged("VirtualLargeIconPath");
                OnPropertyChanged("VirtualLargeIcon");
            }
        }

        public ImageSource VirtualLargeIcon
        {
            get
            {
                if (!string.IsNullOrEmpty(VirtualLargeIconPath))
                {
                    var fileIcon = GetService<IFileIconService>();
                    return fileIcon.GetLargeIcon(VirtualLargeIconPath);
                }
                else
                {
                    return null;
                }
            }
        }

        public FolderItem Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Setting the same state object does nothing. Otherwise OldState and NewState are
        /// published before LeaveState runs, and the field changes between LeaveState and
        /// EnterState, so each state sees the item as belonging to it. If LeaveState throws, the
        /// field keeps the old state.
        /// </summary>
        public virtual ItemState CurrentState
        {
            get { return _currentState; }
            set
            {
                if (_currentState != value)
                {
                    try
                    {
                        OldState = _currentState; 
                        NewState = value;
                        IsCurrentStateChanging = true;
                        _currentState.LeaveState(this);
                        _currentState = value;
                        _currentState.EnterState(this);
                    }
                    finally
                    {
                        IsCurrentStateChanging = false;
                        NewState = null;
                        OldState = null;
                        OnPropertyChanged("IsChecked");
                        OnPropertyChanged("IsExcluded");
                        OnPropertyChanged("Versions");
                        OnPropertyChanged("SelectedVersion");
                    }
                }
            }
        }

        /// <summary>
        /// Non-null only during a CurrentState transition.
        /// </summary>
        public ItemState OldState { get; set; }

        public ItemState NewState { get; set; }

        public IIOFileSystem ItemOnDisk
        {
            get { return _itemOnDisk; }
            // Only the path is refreshed from the new entry; name, caption and flags keep the
            // values taken in the constructor. The value must be non-null because its Path is
            // read.
            set
            {
                _itemOnDisk = value;
                OnPropertyChanged("ItemOnDisk");
                _path = _itemOnDisk.Path;
            }
        }

        internal IList<ISelectionItem> Selection
        {
            get { return _selections; }
        }

        public bool IsLogicallyExcluded
        {
            get { return _isLogicallyExcluded; }
            // Runs the cascade on every set, even when the value is unchanged.
            set
            {
                _isLogicallyExcluded = value;

                //also do related exclusion processing
                DoExclusion(this, value);

                OnPropertyChanged("IsLogicallyExcluded");
            }
        }

        public bool IsHidden { get; set; }

        public bool IsSystem { get; set; }

        public bool IsPathTooLong { get; set; }

        public bool IsRoot { get; set; }

        /// <summary>
        /// Reads the global exclusion switch on each call.
        /// </summary>
        public bool DisableExclusion
        {
            get { return !ConditionSource.GetInstance.EnableExclusions; }
        }

        public bool IsOnline
        {
            // An item under a non-virtual parent takes the parent's state, walking up until a
            // virtual parent or a root, so its own flag is used only there.
            get 
            {
                if (Parent != null && !Parent.IsVirtual)
                {
                    return Parent.IsOnline;
                } 
                return _isOnline;
            }
            set
            {
                _isOnline = value;

                OnPropertyChanged("IsOnline");
                // IsUnselectable depends on IsOnline, so both are announced.
                OnPropertyChanged("IsUnselectable");
            }
        }

        public IList<FolderItem> VirtualParents
        {
            get { return _virtualParents; }
        }

        #endregion class properties

        #region class methods

        public ICommand MouseLeftButtonDownCommand
        {
            get
            {
                if (_mouseLeftButtonDownCommand == null)
                {
                    // Wired to the parameterless FolderDoubleClicked overload, picked by the
                    // delegate type.
                    _mouseLeftButtonDownCommand = new GarroTiaCommandDelegate();
                    _mouseLeftButtonDownCommand.ExecuteTargets += FolderDoubleClicked;
                }
                return _mouseLeftButtonDownCommand;
            }
        }

        public ICommand DoubleClickCommand
        {
            get
            {
                if (_doubleClickCommand == null)
                {
                    _doubleClickCommand = new GarroTiaCommandDelegate<MouseButtonEventArgs>();
                    // Wired to the overload taking the mouse event arguments.
                    _doubleClickCommand.ExecuteTargets += FolderDoubleClicked;
                }
                return _doubleClickCommand;
            }
        }

        /// <summary>
        /// Empty hooks for derived items to react to clicks.
        /// </summary>
        public virtual void FolderDoubleClicked()
        {
        }

        public virtual void FolderDoubleClicked(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Acts on the item passed in, not necessarily on this one.
        /// </summary>
        public void DoExclusion(ItemBase item, bool isLogicalExcluded)
        {
            UpdateChildrenIsLogicallyExcludedState(item, isLogicalExcluded);
        }

        /// <summary>
        /// Nothing happens when exclusions are globally disabled, for non-folder items, or when the
        /// folder's children are not loaded yet. Each child's IsLogicallyExcluded setter calls back
        /// here, so the value spreads through the whole loaded subtree.
        /// </summary>
        protected static void UpdateChildrenIsLogicallyExcludedState(ItemBase item, bool isLogicallyExcluded)
        {
            if (item.DisableExclusion)
            {
                return;
            }
            var folderItem = item as FolderItem;

            if (folderItem == null)
            {
                return;
            }

            if (folderItem.ChildrenLoaded)
            {
                foreach (ItemBase treeItem in folderItem.Children)
                {
                    treeItem.IsLogicallyExcluded = isLogicallyExcluded;
                }
            }
        }

        public virtual bool HasChildren()
        {
            return false;
        }

        /// <summary>
        /// Returns whether the path still exists according to the factory. If it is gone while
        /// selected, the opposite check value is passed to IsChecked to trigger one click; when
        /// IsChecked is null, null is passed, which equals the current value, so the setter makes
        /// no change.
        /// </summary>
        public virtual bool ReloadChildren()
        {
            var result = itemBaseFactory.DBFileFSExists(Path);

            if (!result && IsSelected)
            {
                var neg = (IsChecked != null) ? !IsChecked.Value : new Nullable<bool>();
                IsChecked = neg;
            }

            return result;
        }

        /// <summary>
        /// Matches by exact, case-sensitive comparison of Path with the selection's path; a match
        /// that is not yet selected gets one click through IsChecked.
        /// </summary>
        public virtual bool ReloadSelectedItem(ISelectionItem selectionItem)
        {
            var result = Path == selectionItem.ItemPath;

            if (result && !IsSelected)
            {
                var neg = (IsChecked != null) ? !IsChecked.Value : new Nullable<bool>();
                IsChecked = neg;
            }

            return result;
        }

        public override string ToString()
        {
            return string.Format("File Name: {0} {1} ", Name, CurrentState);
        }

        public bool HideTreeChildren
        {
            get { return _hideTreeChildren; }
            set
            {
                _hideTreeChildren = value;
                OnPropertyChanged("HideTreeChildren");
            }
        }

        public virtual void RefreshFilter()
        {
        }

        /// <summary>
        /// Works on a copy, so VirtualParents is not changed; a non-virtual real parent not already
        /// in the list is put first.
        /// </summary>
        public IEnumerable<FolderItem> GetAllParents()
        {
            var result = VirtualParents.ToList();

            if (_parent != null && !_parent.IsVirtual && !result.Contains(_parent))
            {
                result.Insert(0, _parent);
            }

            return result;
        }

        /// <summary>
        /// Clears the size and date caches so the next reads go back to the disk entry; the icon
        /// path cache is kept and only announced.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            _modificationDate = null;
            _size = null;

            OnPropertyChanged("Size");
            OnPropertyChanged("SizeAsLong");
            OnPropertyChanged("ModificationDate");
            OnPropertyChanged("ModificationDateAsDate");
            OnPropertyChanged("SmallIconPath");
        }

        /// <summary>
        /// With a DB factory the file extension is returned instead of the full path; non-files and
        /// files without a path get an empty string.
        /// </summary>
        protected virtual string GetIconPath(bool large)
        {
            var file = _itemOnDisk as IFileFS;

            if (file != null && file.Path != null)
            {
                var isDbFactory = (itemBaseFactory.FactoryType == FileSystemFactoryType.DB);
                if (isDbFactory)
                {
                    return file.Extension;
                }
                return file.Path;
            }
            return string.Empty;
        }

        #endregion Methdos

        /// <summary>
        /// Created on first call and reused afterwards, which also fills the Filterable property.
        /// </summary>
        public virtual IFilterable GetFilterable()
        {
            return _filterable ?? (_filterable = new FileFilterable(this));
        }

        /// <summary>
        /// Reads the item's values on each access instead of copying them; size and date go through
        /// the item's lazy getters, so a file with no date reports DateTime.MinValue. IsFilterable
        /// is always true and IsAccessDenied always false.
        /// </summary>
        public class FileFilterable : IFilterableFile, IFilterable
        {
            private readonly ItemBase _item;

            public FileFilterable(ItemBase item)
            {
                _item = item;
            }

            public bool IsFilterable
            {
                get { return true; }
            }

            public string FileName
            {
                get { return Item.Name; }
            }

            public DateTime ModificationDate
            {
                get { return Item.ModificationDateAsDate; }
            }

            public long Size
            {
                get { return Item.SizeAsLong; }
            }

            public ItemBase Item
            {
                get { return _item; }
            }

            public bool IsSystem
            {
                get { return _item.IsSystem; }
            }

            public bool IsPathTooLong
            {
                get { return _item.IsPathTooLong; }
            }

            public bool IsAccessDenied
            {
                get { return false; }
            }

            public bool IsHidden
            {
                get { return _item.IsHidden; }
            }
        }
    }
}
