/*
 * Models one folder node of a disk or saved-data tree: it loads child items lazily from the item
 * factory when the node is expanded or selected, and it caches them twice, as _children with
 * folders and files and as _subFolders with folders only. Virtual folders instead hold a fixed
 * child list given at construction and register themselves as virtual parents of those children.
 * Selecting or expanding first refreshes the online status, and an offline or access-denied result
 * clears both caches; Refresh clears them as well. Filtering runs through the default WPF
 * collection views of both caches, where FilterChildren sets each child's IsFilterExcluded flag.
 * New-folder and rename edits end in EditDirectory, which changes the disk through the factory,
 * records a user action and restores the old caption when that fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GarroTia.Common.Service;
using GarroTia.Common.Util;
using GarroTia.Common.Utils;
using GarroTia.Localization.Code;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils;
using GarroTia.Utils.Configuration;
using GarroTia.ViewModel.Common.Data.DiskView.State;

namespace GarroTia.ViewModel.Common.Data.DiskView
{
    public class FolderItem : ItemBase
    {
        #region members
        /// <summary>
        /// Shared placeholder holding one empty virtual folder. Children returns it, and SubFolders
        /// returns a copy of it, while nothing is loaded, so HasChildren reports true for a folder
        /// that has never been loaded.
        /// </summary>
        private static readonly FolderItem[] _unknownSubFolders = new[] { new FolderItem(String.Empty, null, null, Enumerable.Empty<ItemBase>(), null) };

        /// <summary>
        /// Both caches are null until loaded, and LoadChildren, Refresh, TryLoadSubFolders and the
        /// offline path reset them to null together; ChildrenLoaded reports only whether _children
        /// is non-null.
        /// </summary>
        private ObservableCollection<FolderItem> _subFolders;      // folderitem children only
        private IList<ItemBase> _children;         // contains folders and files

        private readonly IItemBaseFactory _folderItemFactory;

        private bool _isExpanded;
        private FolderItemEditMode _editMode;
        /// <summary>
        /// Fixed child list of a virtual folder. RemoveChild replaces it with a filtered sequence,
        /// so it is not always the list passed to a constructor.
        /// </summary>
        private IEnumerable<ItemBase> _virtualChildren;
        private bool _isTreeItemSelected;
        private bool _isEditable;

        private GarroTiaCommandDelegate _commandNew;
        private GarroTiaCommandDelegate _commandRename;
        private GarroTiaCommandDelegate _validateNewFolderCommand;
        private GarroTiaCommandDelegate<KeyEventArgs> _onPreviewKeyDownCommand;
        private FolderFilterable _filterable;

        #endregion

        #region ctor

        public FolderItem(FolderItem parent, IIOFileSystem directoryFS, IItemBaseFactory folderItemFactory, IList<ISelectionItem> selections)
            : base(parent, directoryFS, selections, folderItemFactory)
        {
            _virtualChildren = new List<ItemBase>();
            _folderItemFactory = folderItemFactory;
        }

        public FolderItem(FolderItem parent, IIOFileSystem directoryFS, IItemBaseFactory folderItemFactory)
            : base(parent, directoryFS, folderItemFactory)
        {
            _virtualChildren = new List<ItemBase>();
            _folderItemFactory = folderItemFactory;
        }

        /// <summary>
        /// Virtual constructor: virtualChildren must be non-null here, because
        /// SetVirtualParentOnVirtualChildren enumerates it at once to register this folder as a
        /// parent of each child.
        /// </summary>
        public FolderItem(FolderItem parent, IIOFileSystem directoryFS, IItemBaseFactory folderItemFactory, IEnumerable<ItemBase> virtualChildren)
          : base(parent, directoryFS, folderItemFactory)
        {
            _virtualChildren = virtualChildren;
            SetVirtualParentOnVirtualChildren();
            _folderItemFactory = folderItemFactory;
            _isVirtual = true;
        }

        /// <summary>
        /// Name-based virtual constructor. A null child list becomes an empty list, which is how
        /// AddNewFolder and the static placeholder create items with no children.
        /// </summary>
        public FolderItem(string folderName, FolderItem parent, IItemBaseFactory folderItemFactory, IEnumerable<ItemBase> virtualChildren, long? groupId)
          : base(parent, folderName, folderItemFactory)
        {
            if (virtualChildren == null)
            {
                _virtualChildren = new List<ItemBase>();
            }
            else
            {
                _virtualChildren = virtualChildren;
            }
            SetVirtualParentOnVirtualChildren();
            _folderItemFactory = folderItemFactory;
            _isVirtual = true;
            _groupId = groupId;  // used for virtual vss folders for filtering file sets with the same name
        }
        #endregion

        #region props
        public string VirtualFolderId { get; set; }
        
        public IEnumerable<ItemBase> VirtualChildren
        {
            get { return _virtualChildren; }
        }

        /// <summary>
        /// Returns null when tree children are hidden, and may trigger a lazy load first. When
        /// nothing is loaded it returns a new collection wrapping the placeholder, so items added
        /// to that result never reach this folder.
        /// </summary>
        public ICollection<FolderItem> SubFolders
        {
            get
            {
                if (this.HideTreeChildren == true)
                {
                    return null;
                }

                if (LoadChildrenIfSelectedOrExpanded())
                {
                    // notify child folder Items 
                    OnPropertyChanged("Children");
                }

                var result = _subFolders as ICollection<FolderItem>;
                return result ?? new ObservableCollection<FolderItem>(_unknownSubFolders);
            }
        }

        /// <summary>
        /// Changing the flag also sets IsUnselectable and pushes the same value down to every
        /// child. The push goes through the Children getter, so it can start a lazy load when this
        /// node is selected or expanded.
        /// </summary>
        public override bool IsFilterExcluded
        {
            get { return _isFilterExcluded; }
            set
            {
                if (_isFilterExcluded != value)
                {
                    IsUnselectable = value;
                    _isFilterExcluded = value;

                    if (this.Children != null)
                    {
                        foreach (var childItem in this.Children)
                        {
                            childItem.IsFilterExcluded = value;

                        }
                    }

                    OnPropertyChanged("IsFilterExcluded");
                }
            }
        }

        /// <summary>
        /// Loads only when nothing is cached and the node is selected or expanded; the filter is
        /// then applied to the new collections. A null result from ShowWaitCursor is allowed in the
        /// using block, so loading still runs without a cursor service.
        /// </summary>
        private bool LoadChildrenIfSelectedOrExpanded()
        {
            if (_children == null)
            {
                if (IsTreeItemSelected || IsExpanded)
                {
                    using (ShowWaitCursor())
                    {
                        LoadChildren();
                        RefreshFilter();

                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Collection-view filter predicate. It returns true on every path, so no item is hidden
        /// from the view; its work is to set each item's IsFilterExcluded. The checks run in order:
        /// excluded parent, save preferences, this folder's check state, then the factory filters.
        /// </summary>
        private bool FilterChildren(object obj)
        {
            var item = (ItemBase)obj;

            if (item.IsFilterExcluded && item.Parent != null && item.Parent.IsFilterExcluded)
            {
                return true;
            }

            if (item.Parent != null && item.Parent.IsFilterExcluded)
            {
                item.IsFilterExcluded = true;
                return true;
            }

            // Without factory preferences, all four save flags default to true, so the next check
            // can never exclude an item.
            var savePreferences = _folderItemFactory.SaveSetPreferences ?? new SaveSetPreferences
                                                                          {
                                                                              SaveSystemFiles = true,
                                                                              SaveHiddenFiles = true,
                                                                              SaveAccessDeniedFiles = true,
                                                                              SavePathTooLongFiles = true
                                                                          };

            if ((item.IsHidden && !savePreferences.SaveHiddenFiles) ||
                (item.IsSystem && !savePreferences.SaveSystemFiles) ||
                ((item.ItemOnDisk != null && ((IFilterable)item.ItemOnDisk).IsAccessDenied && !savePreferences.SaveAccessDeniedFiles) ||
                (item.IsPathTooLong && !savePreferences.SavePathTooLongFiles)))
            {
                item.IsFilterExcluded = true;
                return true;
            }

            // Under a folder that is unchecked or only partly checked (IsChecked null), children
            // are never marked excluded by the file filters.
            if (IsChecked == null || !IsChecked.Value)
            {
                item.IsFilterExcluded = false;
                return true;
            }

            if (_folderItemFactory.FileFilter == null && _folderItemFactory.ItemFileFilter == null)
            {
                item.IsFilterExcluded = false;
                return true;
            }

            // FileFilter applies when this folder has no Filters and ItemFileFilter applies
            // otherwise; a missing delegate counts as a pass. Example: no Filters and FileFilter
            // returns false, so the item becomes excluded.
            var filterResult = Filters.Count == 0
              ? (_folderItemFactory.FileFilter != null ? _folderItemFactory.FileFilter(item.GetFilterable()) : true)
              : (_folderItemFactory.ItemFileFilter != null ? _folderItemFactory.ItemFileFilter(item.GetFilterable()) : true);

            item.IsFilterExcluded = !filterResult;

            return true;
        }

        /// <summary>
        /// Selecting re-reads the online status before loading. RefreshOnlineStatus may clear
        /// _subFolders, so the null check has to come after it. A change in IsOnline raises the
        /// accessibility notifications.
        /// </summary>
        public bool IsTreeItemSelected // means only that the tree item is selected
        {
            get { return _isTreeItemSelected; }
            set
            {
                if (_isTreeItemSelected != value)
                {
                    _isTreeItemSelected = value;
                    if (_isTreeItemSelected)
                    {
                        var oldOnline = IsOnline;
                        RefreshOnlineStatus();
                        if (_subFolders == null)
                            TryLoadSubFolders();

                        if (IsOnline != oldOnline)
                            OnAccessibilityChanged();
                    }

                    OnPropertyChanged("IsTreeItemSelected");

                }
            }
        }

        public bool IsEditable
        {
            get { return _isEditable; }
            set { _isEditable = value; OnPropertyChanged("IsEditable"); }
        }

        /// <summary>
        /// Expanding re-reads the online status. It then re-expands loaded subfolders or lazily
        /// loads them, and raises accessibility notifications when IsOnline changed. Collapsing
        /// only raises the property change.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    if (_isExpanded)
                    {
                        var oldOnline = IsOnline;
                        RefreshOnlineStatus();
                        if (_subFolders != null)
                            ExpandSubFolders(); // reexpand if have children loaded in tree item
                        else
                            TryLoadSubFolders(); // lazy load of child folders

                        if (IsOnline != oldOnline)
                            OnAccessibilityChanged();
                    }

                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Returns null when tree children are hidden, may lazy-load, and otherwise returns the
        /// single-item placeholder array until the children are loaded.
        /// </summary>
        public IEnumerable<ItemBase> Children
        {
            get
            {
                if (this.HideTreeChildren == true)
                {
                    return null;
                }

                if (LoadChildrenIfSelectedOrExpanded())
                {
                    // notify child folder Items 
                    OnPropertyChanged("SubFolders");
                }
                return _children ?? _unknownSubFolders;
            }
        }

        /// <summary>
        /// Direct cast of the disk item, so a null disk item gives null.
        /// </summary>
        public IDirectoryFS DirectoryFS
        {
            get { return (IDirectoryFS)_itemOnDisk; }
        }

        public bool ChildrenLoaded
        {
            get { return (_children != null) ? true : false; }
        }

        /// <summary>
        /// Each command is created on first access, wired to its handler once, and cached for later
        /// reads.
        /// </summary>
        public ICommand CommandNew
        {
            get
            {
                if (_commandNew != null) return _commandNew;
                _commandNew = new GarroTiaCommandDelegate();
                _commandNew.ExecuteTargets += AddNewFolder;
                return _commandNew;
            }
        }

        public ICommand CommandRename
        {
            get
            {
                if (_commandRename != null) return _commandRename;
                _commandRename = new GarroTiaCommandDelegate();
                _commandRename.ExecuteTargets += RenameFolder;
                return _commandRename;
            }
        }

        // NOTE: this is the command for new folder validation (on pressing Enter) - happens only very rarely
        // usually - clicking away causes the command to be fired with RelativeSources
        public ICommand ValidateNewFolderCommand
        {
            get
            {
                if (_validateNewFolderCommand != null) return _validateNewFolderCommand;
                _validateNewFolderCommand = new GarroTiaCommandDelegate();
                _validateNewFolderCommand.ExecuteTargets += ValidateNewFolder;
                return _validateNewFolderCommand;
            }
        }

        public ICommand OnPreviewKeyDownCommand
        {
            get
            {
                if (_onPreviewKeyDownCommand != null)
                    return _onPreviewKeyDownCommand;

                _onPreviewKeyDownCommand = new GarroTiaCommandDelegate<KeyEventArgs>();
                _onPreviewKeyDownCommand.ExecuteTargets += OnPreviewKeyDown;
                return _onPreviewKeyDownCommand;
            }
        }

        #endregion

        #region public

        /// <summary>
        /// Sets the edit mode, then queues the work on the UI dispatcher: load the children if
        /// needed, pick an unused caption, add an editable and selected child, and expand. Example
        /// with default name D where D and D (1) exist: the loop tries D (1), then D (2), and stops
        /// at D (2) with folderSuffix at 3.
        /// </summary>
        public void AddNewFolder()
        {
            _editMode = FolderItemEditMode.New;

            Application.Current.Dispatcher.BeginInvoke(() =>
                                                         {
                                                             // 1. add proper (uniqueId) folder name
                                                             if (_children == null)
                                                             {
                                                                 LoadChildren();
                                                                 RefreshFilter();
                                                             }
                                                             var defaultFolderName = Strings.default_new_folder_name;
                                                             var folderSuffix = 1;
                                                             var folderCaption = defaultFolderName;
                                                             while (SubFolders.Any(f => f.Caption == folderCaption))
                                                             {
                                                                 folderCaption = String.Format("{0} ({1})", defaultFolderName, folderSuffix);
                                                                 folderSuffix++;
                                                             }
                                                             // 2. create new folder
                                                             var newFolderItem = new FolderItem(folderCaption, this, _folderItemFactory, null, null) { IsEditable = true, IsTreeItemSelected = true };
                                                             // 3. add new folder item to the list
                                                             SubFolders.Add(newFolderItem);

                                                             // After the child is added, expanding takes the
                                                             // ExpandSubFolders path if this node was collapsed,
                                                             // because _subFolders is loaded by now.
                                                             IsExpanded = true;

                                                         });
        }

        /// <summary>
        /// Only opens the caption for editing; the disk rename happens later in EditDirectory,
        /// reached through OnPreviewKeyDown or ValidateNewFolder.
        /// </summary>
        public void RenameFolder()
        {
            IsEditable = true;
            _editMode = FolderItemEditMode.Rename;
        }
        
        #endregion

        #region private

        /// <summary>
        /// Only Escape and Return end an edit. Caption must still hold the old name while
        /// EditDirectory runs, because it builds the old path from it; that is why Return copies
        /// EditingCaption afterwards. Escape resets the edited text but still calls EditDirectory,
        /// so in New mode the folder is created with the original caption.
        /// </summary>
        private void OnPreviewKeyDown(KeyEventArgs key)
        {
            if (key.Key != Key.Escape && key.Key != Key.Return) return;
            
            if (key.Key == Key.Escape)
            {
                EditingCaption = Caption;
            }

            EditDirectory();

            if (key.Key == Key.Return)
            {
                Caption = EditingCaption;
            }
            key.Handled = true; // only to stop beep
        }

        /// <summary>
        /// Applies the new-folder or rename edit on disk. With no parent path, it only leaves edit
        /// mode. An IOFileSystemException, including one converted from access denial, shows an
        /// error, restores the old caption and keeps the item editable; any other exception
        /// propagates.
        /// </summary>
        private void EditDirectory()
        {
            var oldCaption = Caption;
            try
            {
                if (Parent == null || Parent.Path == null)
                {
                    IsEditable = false;

                    return;
                }

                var newPath = System.IO.Path.Combine(Parent.Path, EditingCaption);
                var oldPath = System.IO.Path.Combine(Parent.Path, Caption);
                // The existence check is skipped for renames that differ only in case. Example:
                // Docs to docs compares equal ignoring case, so the existing directory is not
                // reported as a clash.
                if ((_editMode == FolderItemEditMode.New) ||
                    (_editMode == FolderItemEditMode.Rename && String.Compare(oldPath, newPath, StringComparison.CurrentCultureIgnoreCase) != 0))
                {
                    if (Directory.Exists(newPath))
                        throw new IOFileSystemException(Strings.directory_already_exists_error);
                }
                // Edit mode closes before the disk call, and the catch below reopens it on
                // failure.
                IsEditable = false;
                try
                {
                    var itemOnDisk = _editMode == FolderItemEditMode.New ? _folderItemFactory.CreateNewFolderItem(newPath) : _folderItemFactory.RenameFolderItem(oldPath, newPath);
                    
                    // User action parameters are ordered new path first, old path second.
                    var userActionParam = new Tuple<string, string>(newPath, oldPath);
                    UserActionSerializer.AddUserAction(_folderItemFactory.RemotingClient, _editMode == FolderItemEditMode.New ? UserActionType.FolderNew : UserActionType.FolderRename, userActionParam);

                    ItemOnDisk = itemOnDisk;

                }
                catch (UnauthorizedAccessException)
                {
                    throw new IOFileSystemException(Strings.directory_access_denied_error);
                }

            }
            catch (IOFileSystemException ioEx)
            {
                var dialogService = this.GetService<IDialogService>();
                dialogService.ShowError(ioEx);

                EditingCaption = oldCaption;
                Caption = oldCaption;
                IsEditable = true;
            }
        }


        /// <summary>
        /// Commits like the Return key: the disk change first, then the caption update.
        /// </summary>
        private void ValidateNewFolder()
        {
            EditDirectory();
            Caption = EditingCaption;
        }

        /// <summary>
        /// Clears both caches and notifies the bindings when offline. The collapse is queued on the
        /// dispatcher, so it does not run inside the IsExpanded or IsTreeItemSelected setter that
        /// called RefreshOnlineStatus.
        /// </summary>
        private void HideChildrenIfOffline()
        {
            // this invalidates the permanent caching of the folderItem children
            if (!IsOnline)
            {
                _subFolders = null;
                _children = null;
                OnPropertyChanged("SubFolders");                
                OnPropertyChanged("Children");
                // make sure the treeitem gets collapsed - resulting in isexpanded=false
                Application.Current.Dispatcher.BeginInvoke(()=>
                                                                 {
                                                                     IsExpanded = false;
                                                                 });
                
            }
        }


        /// <summary>
        /// When online, loading happens indirectly: the notifications make bindings re-read
        /// SubFolders and Children, whose getters do the load. When offline, both caches are
        /// dropped.
        /// </summary>
        private void TryLoadSubFolders()
        {
            if (IsOnline)
            {
                OnPropertyChanged("SubFolders");
                // following call will cause the processing of Children property -> expanded creation of all Children
                OnPropertyChanged("Children");

            }
            else
            {
                _subFolders = null;
                _children = null;
            }
        }

        /// <summary>
        /// Only partly checked subfolders (IsChecked null) are expanded, and each of their
        /// IsExpanded setters can cascade the same step further down.
        /// </summary>
        private void ExpandSubFolders()
        {
            if (IsOnline)
            {
                if (IsExpanded)
                {
                    foreach (var subFolder in _subFolders)
                    {
                        if(subFolder.IsChecked == null)
                            subFolder.IsExpanded = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies only to the IO factory with a known root drive. Access is retried when the drive
        /// is online but the folder is denied. Example: drive online and the retry still denied
        /// gives IsOnline false, and HideChildrenIfOffline clears the caches. The cached small icon
        /// is dropped so it is fetched again.
        /// </summary>
        public void RefreshOnlineStatus()
        {
            if (ItemBaseFactory.FactoryType == FileSystemFactoryType.IO && _itemOnDisk != null && _itemOnDisk.RootDrive != null)
            {
                using (ShowWaitCursor())
                {
                    _itemOnDisk.RootDrive.RefreshOnlineStatus();

                    if (_itemOnDisk.RootDrive.IsOnline && ((IFilterable)_itemOnDisk).IsAccessDenied)
                    {
                        _itemOnDisk.RetryAccess();
                    }

                    var isOnline = _itemOnDisk.RootDrive.IsOnline;
                    var isDenied = ((IFilterable)_itemOnDisk).IsAccessDenied;

                    IsOnline = isOnline && !isDenied;

                    FileToIconConverter.RemoveIconFromCache(Path, FileToIconConverter.IconSize.small);
                    OnPropertyChanged("SmallIconPath");

                    HideChildrenIfOffline();
                }

            }
        }

        /// <summary>
        /// When children are loaded, it fetches a fresh list with the current selections and
        /// reloads each child recursively. _children then becomes exactly the fetched list, and
        /// _subFolders is made to hold exactly its folder items. A virtual folder with nothing
        /// loaded reloads its virtual children instead.
        /// </summary>
        public override bool ReloadChildren()
        {
            if (_children != null && _children.Count > 0)
            {
                var children = new List<ItemBase>(_folderItemFactory.GetChildren(this, _selections));
                // remove not matched but leave matched
                var toRemove = new List<ItemBase>();
                foreach (var child in _children)
                {
                    if (!children.Contains(child))
                    {
                        if (!child.ReloadChildren())
                        {
                            toRemove.Add(child);
                        }
                    }
                }

                foreach (var child in children)
                {
                    if (!child.ReloadChildren())
                    {
                        toRemove.Add(child);
                    }
                }

                // Here isDifferent means some fetched children survived the reload.
                bool isDifferent = toRemove.Count != children.Count &&
                                   children.Count > 0;

                // remove all deleted
                foreach (var remItem in toRemove)
                {
                    _children.Remove(remItem);
                    if (remItem is FolderItem)
                    {
                        _subFolders.Remove(remItem as FolderItem);
                    }
                }

                // A new collection gets its own default view, so FilterChildren is attached to it
                // only by the next RefreshFilter.
                _children = new ObservableCollection<ItemBase>(children);
                foreach (var child in _children)
                {
                    if (child is FolderItem)
                    {
                        var childFolder = (child as FolderItem);
                        if (!_subFolders.Contains(childFolder))
                        {
                            _subFolders.Add(childFolder);
                        }
                    }
                }

                var subFoldersToRemove = new List<FolderItem>();
                foreach (var subFolder in _subFolders)
                {
                    if (!_children.Contains(subFolder))
                    {
                        subFoldersToRemove.Add(subFolder);
                    }
                }

                foreach (var subToRem in subFoldersToRemove)
                {
                    _subFolders.Remove(subToRem);
                }
                subFoldersToRemove.Clear();

                // Only non-virtual folders raise the Children change here.
                if (!IsVirtual)
                {
                    OnPropertyChanged("Children");
                }
                toRemove.Clear();
                return isDifferent;
            }

            if (IsVirtual)
            {
                foreach (var virtualChild in VirtualChildren)
                {
                    virtualChild.ReloadChildren();
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Offline or hidden folders keep both caches null. Otherwise each fetched child is linked
        /// as needed: virtual parent registration, shared Filters, and folder collection. A child
        /// still unselected in a non-virtual folder takes the state that _currentState implies for
        /// children. Every child inherits this folder's filter exclusion.
        /// </summary>
        public virtual void LoadChildren()
        {
            if (!IsOnline)
            {
                _children = null;
                _subFolders = null;
                return;
            }

            if (this.HideTreeChildren)
            {
                _children = null;
                _subFolders = null;
                return;
            }

            var subFolders = new ObservableCollection<FolderItem>();
            _children = new ObservableCollection<ItemBase>(_folderItemFactory.GetChildren(this, _selections));
            foreach (var child in _children)
            {
                if (IsVirtual)
                {
                   if (!child.VirtualParents.Contains(this))
                    {
                        child.VirtualParents.Add(this);
                    }
                }
                if (Filters != null && Filters.Count > 0)
                {
                    child.Filters = this.Filters;
                }
                var childAsFolderItem = child as FolderItem;
                if (childAsFolderItem != null)
                {
                    subFolders.Add(childAsFolderItem);
                }

                if (!IsVirtual && child.CurrentState == UnselectedState.Instance)
                {
                    child.CurrentState = _currentState.ImpliedStateForChildren();
                }

                // Expanding a partly checked child makes its setter load that child's own
                // children, so loading cascades down partly checked branches.
                if (!child.IsChecked.HasValue)
                {
                    ((FolderItem)child).IsExpanded = true;
                }

                child.IsFilterExcluded = IsFilterExcluded; // filter inherits
            }
            _subFolders = subFolders;
            OnPropertyChanged("SubFolders");

            // Exclusion is applied after _subFolders is assigned, so it covers the children that
            // were just loaded.
            DoExclusion(this, IsLogicallyExcluded);
        }

        /// <summary>
        /// Goes through the Children getter, so it may lazy-load. An unloaded folder that is
        /// neither selected nor expanded returns the one-item placeholder, so the result is true.
        /// </summary>
        public sealed override bool HasChildren()
        {
            if (Children == null)
            {
                return false;
            }

            return Children.Any();      
        }

        public override string ToString()
        {
            return String.Format("Folder Name: {0} {1} ", Name, CurrentState);
        }

        /// <summary>
        /// Example: Docs sorts as 0_Docs.
        /// </summary>
        public override string SortCaption
        {
            get
            {
                return "0_" + Caption;
            }
        }

        protected override string GetIconPath(bool large)
        {
            return GetIconPathForFolder(large);
        }

        /// <summary>
        /// Created on first request and reused afterwards.
        /// </summary>
        public override IFilterable GetFilterable()
        {
            return _filterable ?? (_filterable = new FolderFilterable(this));
        }

        /// <summary>
        /// Returns a path whose shell icon serves as the folder icon, not an icon file itself,
        /// except for the shared-folder image. Without a factory it returns an empty string. A
        /// DB-backed root maps to the shared-folder image or the system drive root, and an IO root
        /// uses its own path. Other folders use their own path only when desktop.ini names an
        /// IconFile; otherwise, and whenever reading the ini fails, the temp folder path is used.
        /// </summary>
        public string GetIconPathForFolder(bool large)
        {
            if (_folderItemFactory == null)
            {
                return String.Empty;
            }

            var isDBRead = (_folderItemFactory.FactoryType == FileSystemFactoryType.DB);

            if (IsRoot)
            {
                if (isDBRead)
                {
                    if (Path != null && (Path.StartsWith(@"\\")))
                    {
                        return GetSharedFolderIconPath(large);
                    }
                    return System.IO.Path.GetPathRoot(Environment.SystemDirectory);
                }
                return Path;
            }

            //load the icon from the desktop.ini file (if exists)
            try
            {
                if (!isDBRead && Path != null)
                {
                    var desktopIniFilePath = System.IO.Path.Combine(Path, "desktop.ini");
                    if (File.Exists(desktopIniFilePath))
                    {
                        GarroTia.Utils.Configuration.IniFile desktopIniFile = new IniFile(desktopIniFilePath);
                        string iconFile = desktopIniFile.GetValue(".ShellClassInfo", "IconFile");
                        if (iconFile != null)
                        {
                            return Path;
                        }
                    }
                }
            }
            catch
            {

            }

            return System.IO.Path.GetTempPath();
        }

       

        /// <summary>
        /// Example: large gives Images_SharedFolder_large.png in the temp folder. The image is
        /// extracted only when that file is missing, and later calls reuse it.
        /// </summary>
        private static string GetSharedFolderIconPath(bool large)
        {
            const string fileName = "Images_{0}_{1}.png";
            const string sharedFolderName = "SharedFolder";
            var sizeStr = large ? "large" : "small";

            var filename = string.Format(fileName, sharedFolderName, sizeStr);
            var fullname = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filename);
            if (!File.Exists(fullname))
            {
                var image = IconExtractor.Extract(85, large);
                image.Save(fullname);
            }
            return fullname;
        }

        /// <summary>
        /// Expanding the parent first keeps this node reachable in the tree before it expands
        /// itself and is selected.
        /// </summary>
        public override void FolderDoubleClicked()
        {
            if (Parent != null)
            {
                Parent.IsExpanded = true;
            }
            IsExpanded = true;
            IsTreeItemSelected = true;
        }

        /// <summary>
        /// Only the left button goes on to expand and select.
        /// </summary>
        public override void FolderDoubleClicked(MouseButtonEventArgs e)
        {
            base.FolderDoubleClicked(e);
            if (e.ChangedButton == MouseButton.Left)
            {
                FolderDoubleClicked();
            }
        }

        /// <summary>
        /// Searches only where the selection path contains this path as a substring. On an exact
        /// match the check state is flipped unless the item is selected, and a partial (null) state
        /// stays null. Example: selection C:\a\b under C:\a descends into loaded children, and
        /// returns false if none are loaded. A null Path becomes empty, which every selection path
        /// contains.
        /// </summary>
        public override bool ReloadSelectedItem(ISelectionItem selectionItem)
        {
            var itemPath = Path ?? string.Empty;
            if (selectionItem.ItemPath.Contains((string)Convert.ToString(itemPath)))
            {
                if (selectionItem.ItemPath == Path)
                {
                    if (!IsSelected)
                        IsChecked = (IsChecked == null) ? (bool?)null : !(bool)IsChecked;

                    return true;
                }

                if (_children == null)
                {
                    return false;
                }

                foreach (var item in _children)
                {
                    var res = item.ReloadSelectedItem(selectionItem);

                    if (res)
                    {
                        return true;
                    }

                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Recurses into virtual folder children, and the Contains check keeps repeated calls from
        /// adding the same parent twice.
        /// </summary>
        public void SetVirtualParentOnVirtualChildren()
        {
            foreach (var child in _virtualChildren)
            {
                if (!child.VirtualParents.Contains(this))
                {
                    child.VirtualParents.Add(this);
                }

                if (child.IsVirtual)
                {
                    var childAsFolderItem = child as FolderItem;
                    if (childAsFolderItem != null)
                    {
                        childAsFolderItem.SetVirtualParentOnVirtualChildren();
                    }
                }
            }
        }

        // used to set filter on empty folders: modifies also the realtime showing of the child
        public void RefreshChildFilter()
        {
            if (_children != null)
            {
                foreach (var child in _children)
                {
                    var childAsFolderItem = child as FolderItem;
                    if (childAsFolderItem != null)
                    {
                        childAsFolderItem.RefreshChildFilter();
                    }
                }
            }

            // Children are refreshed depth first, then this folder's own views, but only when it
            // is fully checked.
            if (IsChecked.GetValueOrDefault(false))
            {
                RefreshFilter();
            }
        }

        public override void RefreshFilter()
        {
            RefreshCollectionFilter(_children);
            RefreshCollectionFilter(_subFolders);
        }

        /// <summary>
        /// The default view belongs to the collection instance. The filter is attached once per
        /// instance, and Refresh reruns FilterChildren over every item, which updates their
        /// IsFilterExcluded flags.
        /// </summary>
        private void RefreshCollectionFilter(object collection)
        {
            if (collection == null) return;
            var subfolderview = CollectionViewSource.GetDefaultView(collection);

            if (subfolderview.Filter == null)
                subfolderview.Filter = FilterChildren;

            subfolderview.Refresh();
                        
        }

        /// <summary>
        /// Returns null when no cursor service is registered; callers use the result in a using
        /// block.
        /// </summary>
        private IDisposable ShowWaitCursor()
        {
            var cursorService = this.GetService<ICursorService>();
            if (cursorService != null)
            {
                return cursorService.ShowWaitCursor();
            }
            return null;
        }

        /// <summary>
        /// Removes the item from every list that exists. Except yields a lazy set difference, so
        /// duplicates in the virtual list also collapse.
        /// </summary>
        public void RemoveChild(ItemBase item)
        {
            if (_children != null)
            {
                _children.Remove(item);
            }
            if (_subFolders != null && item is FolderItem)
            {
                _subFolders.Remove(item as FolderItem);
            }

            if (_virtualChildren != null)
            {
                _virtualChildren = _virtualChildren.Except(new List<ItemBase> { item });
            }
        }


        /// <summary>
        /// Adds only to caches that are already loaded, and never to the virtual list. An unloaded
        /// folder picks up the item on its next fetch.
        /// </summary>
        public void AddChild(ItemBase newItem)
        {
            if (_children != null)
            {
                //NOTE: since the _children is an IEnumerable - in some case it produces (like with multiple selection rename) the collection already containing the folderitem makeing the Duplicate folder item error. So we's check if the item being added is already added into the collection or not.

                if (!_children.Contains(newItem)) {
                    _children.Add(newItem);
            }
            }

            if (_subFolders != null)
            {
                if (newItem is FolderItem)
                {
                    var folderItem = newItem as FolderItem;

                    if (!_subFolders.Contains(folderItem)) {
                        _subFolders.Add(folderItem);
                    }
                }

            }
        }

        /// <summary>
        /// Invalidating the factory's cache for this path makes the next load fetch fresh children
        /// instead of cached ones.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            if (!string.IsNullOrEmpty(Path))
            {
                ItemBaseFactory.InvalidateChildrenCache(Path);
            }

            _children = null;
            _subFolders = null;
            OnPropertyChanged("SubFolders");
        }

        /// <summary>
        /// Refreshes the selections and then reports this path's accessibility change through the
        /// factory.
        /// </summary>
        private void OnAccessibilityChanged()
        {
            ItemBaseFactory.RefreshSelection(_selections);
            ItemBaseFactory.RaisePathAccessibilityChanged(Path);
        }

        #endregion

        #region FolderFilterable

        /// <summary>
        /// Exposes a folder to file filters. Virtual folders report themselves as not filterable,
        /// and access denial is read from the disk item when one exists.
        /// </summary>
        public class FolderFilterable : IFilterableDirectory
        {
            private readonly FolderItem _item;

            public FolderFilterable(FolderItem item)
            {
                _item = item;
            }

            public bool IsFilterable
            {
                get { return !Item.IsVirtual; }
            }

            public string FileName
            {
                get { return Item.Name; }
            }

            public DateTime ModificationDate
            {
                get { return Item.ModificationDateAsDate; }
            }

            public FolderItem Item
            {
                get { return _item; }
            }

            public bool IsSystem
            {
                get { return Item.IsSystem; }
            }
            public bool IsPathTooLong
            {
                get { return Item.IsPathTooLong; }
            }
            public bool IsAccessDenied
            {
                get { return _item.ItemOnDisk != null && ((IFilterable)_item.ItemOnDisk).IsAccessDenied; }
            }

            public bool IsHidden
            {
                get { return _item.IsHidden; }
            }
        }
        #endregion

        /// <summary>
        /// The IO factory, or scan options that leave out not-saved files, always give false. A
        /// virtual folder has an error when any virtual child does; otherwise the database is
        /// queried for directory not-saved states under Path.
        /// </summary>
        public override bool HasError
        {
            get
            {
                if (ItemBaseFactory.FactoryType == FileSystemFactoryType.IO)
                {
                    return false;
                }

                if (ItemBaseFactory.ScanOptions != null)
                {
                    if (!ItemBaseFactory.ScanOptions.IncludeNotSavedFiles)
                    {
                        return false;
                    }
                }

                if (IsVirtual)
                {
                    if (VirtualChildren.Any(item => item.HasError))
                    {
                        return true;
                    }
                    return false;
                }

                return _folderItemFactory.DBContainsItemsByState(Path, new[] { FileState.Backuped_Directory_Not_Saved, FileState.Directory_Not_Saved });
            }
        }

        /// <summary>
        /// The same gates as HasError apply; a non-virtual folder has items to restore whenever it
        /// has a directory disk item.
        /// </summary>
        public override bool HasItemsToRestore
        {
            get
            {
                if (ItemBaseFactory.FactoryType == FileSystemFactoryType.IO)
                {
                    return false;
                }

                if (ItemBaseFactory.ScanOptions != null)
                {
                    if (!ItemBaseFactory.ScanOptions.IncludeNotSavedFiles)
                    {
                        return false;
                    }
                }

                if (IsVirtual)
                {
                    return VirtualChildren.Any(item => item.HasItemsToRestore) ? true : false;
                }

                return (DirectoryFS != null);
            }
        }

        /// <summary>
        /// Folders report -1 here instead of a computed size.
        /// </summary>
        public override long SizeAsLong
        {
            get { return -1; }
        }

    }
}
