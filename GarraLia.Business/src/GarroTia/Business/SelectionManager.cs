using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using Microsoft.Practices.Unity;
using GarraLia.ServiceCommon.SystemIO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GarroTia.Business
{
    /// <summary>
    /// Represents the selected items in the right panel of the main window. It keeps the selected paths' array and their
    /// selected states (child, grandchild, checked, unchecked or excluded).
    /// </summary>
    public class SelectionManager : ISelectionManager
    {
        /// <summary>
        /// isBackupMode = true for backup set, false for restore set.
        /// </summary>
        public bool IsBackupMode { get; protected set; }

        /// <summary>
        /// Inidicates which save set this object represents.
        /// For restore sets, the Id equals to the save set Id in preferences.
        /// For backup sets, the Id equals 0.
        /// We save and save the selection info for backup sets when changed, re-load when the active backup set changes.
        /// </summary>
        public long SaveSetId { get; protected set; }

        /// <summary>
        /// The parent in the logical tree, the root item of the tree doesn't have parent object.
        /// </summary>
        protected SelectionManager Parent { get; set; }

        /// <summary>
        /// The collection of children selection managers.
        /// </summary>
        protected ConcurrentDictionary<SelectionManager, Object> Children { get; set; }

        /// <summary>
        /// The inner item represented by this object.
        /// </summary>
        protected ISelectionItem Item { get; set; }

        /// <summary>
        /// The state (child, checked, etc.) of this selection manager object.
        /// </summary>
        protected SelectionItemState State
        {
            // The root has no item, so it reads as Child and ignores writes. Every top-level
            // selection therefore toggles as if its parent were Child.
            get { return Item != null ? Item.State : SelectionItemState.Child; }
            set { if (Item != null) Item.State = value; }
        }

        #region Unity (DI)

        /// <summary>
        /// Depends on preferencesManager to save and load the backup selection results. Only leaf node items are saved at present.
        /// </summary>
        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }

        /// <summary>
        /// DI container.
        /// </summary>
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        #endregion

        #region ctors

        /// <summary>
        /// The selection public ctor, creates the root selection manager object.
        /// </summary>
        /// <param name="isBackupMode">true for backup sets.</param>
        /// <param name="saveSetId">The save set Id from preferences or 0.</param>
        public SelectionManager(bool isBackupMode, long saveSetId)
        {
            SaveSetId = saveSetId;
            IsBackupMode = isBackupMode;
            Children = new ConcurrentDictionary<SelectionManager, object>();
        }

        /// <summary>
        /// Protected ctor for creation of selection manager objects with item.
        /// </summary>
        /// <param name="isBackupMode">true for backup sets.</param>
        /// <param name="saveSetId">The save set Id from preferences or 0.</param>
        /// <param name="parent">The parent of the new selection manager object.</param>
        /// <param name="path">New path which will be passed to the item.</param>
        /// <param name="type">Type of the last one.</param>
        protected SelectionManager(bool isBackupMode, long saveSetId, SelectionManager parent, String path, FileAttributeType type)
            : this(isBackupMode, saveSetId, parent, new SelectionItem(path, type))
        {
            // New items start as Child so that the ToggleState call in AddChild moves them to
            // Checked or Unchecked relative to their parent.
            Item.State = SelectionItemState.Child;
        }

        /// <summary>
        /// Protected ctor for creation of selection manager objects with existing item.
        /// </summary>
        /// <param name="isBackupMode">true for backup sets.</param>
        /// <param name="saveSetId">The save set Id from preferences or 0.</param>
        /// <param name="parent">The parent of the new selection manager object.</param>
        /// <param name="item">Existing selection item.</param>
        protected SelectionManager(bool isBackupMode, long saveSetId, SelectionManager parent, ISelectionItem item)
            : this(isBackupMode, saveSetId)
        {
            Parent = parent;
            Item = item;
        }
        #endregion

        /// <summary>
        /// Adds a selection item to the manager. The item MUST have non null and non-empty ItemPath property.
        /// </summary>
        /// <param name="item">A new item to be added.</param>
        /// <returns>true if succeeded, false otherwise.</returns>
        public bool AddSelectionItem(ISelectionItem item)
        {
            // An exact match gets its item swapped in place. Its node and any children below it
            // stay where they are in the tree.
            var existing = FindItem(item.ItemPath, item.Type);
            if (existing != null)
            {
                existing.Item = item;
                return true;
            }

            // With no exact match, the item is nested under the deepest node whose path prefixes
            // it and whose type accepts it. This falls back to this node.
            var parent = FindParent(item.ItemPath, item.Type);
            if (parent != null)
            {
                parent.AddChild(item);
                return true;
            }

            AddChild(item);
            return true;
        }

        /// <summary>
        /// Changes the state of the item with the given path from checked/unchecked to child, or from child to un-/checked.
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <param name="type">The type of the item.</param>
        /// <returns>New state of the item.</returns>
        public SelectionItemState ToggleState(String path, FileAttributeType type)
        {
            var found = FindItem(path, type);

            if (IsBackupMode)
            {
                // This probe only runs for a volume-level path with no node yet. The result of
                // Exists is not used; the call is there for its exception.
                if (found == null && type == FileAttributeType.Any)
                {
                    // It's a volume so we restrict any opaths that might throw if not accessible.

                    var fileSystem = UnityContainer.Resolve<IFileSystem>();

                    try { fileSystem.Directory.Exists(false, path); }
                    catch (UnauthorizedAccessException)
                    {
                        // An inaccessible volume is reported as Child and nothing is added to the
                        // tree.
                        return SelectionItemState.Child;
                    }
                }
            }

            if (found != null)
            {
                return found.ToggleState();
            }

            var parent = FindParent(path, type);
            // A new node goes under the deepest accepting ancestor, so toggling relates to that
            // ancestor's state.
            return parent != null ? parent.AddChild(path, type) : AddChild(path, type);
        }

        /// <summary>
        /// Gets the state of the item with the given path.
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <param name="type">The type of the item.</param>
        /// <returns>The state of the item.</returns>
        public SelectionItemState GetState(String path, FileAttributeType type)
        {
            var item = FindItem(path, type);
            if (item != null)
            {
                return item.State;
            }

            var parent = FindParent(path, type);
            // A path with no node of its own inherits the state of the nearest ancestor that holds
            // an item. The root has no item and is skipped here.
            if (parent?.Item != null)
            {
                return parent.State;
            }
            // Only when no ancestor applies does a selection somewhere below the path mark it as
            // Parent.
            if (HasChildren(path, type))
            {
                return SelectionItemState.Parent;
            }
            return this.State;
        }

        /// <summary>
        /// Determines, if there are any children items for the given path and type (directories containing any item type, volumes, aggregated directories).
        /// </summary>
        /// <param name="path">The path of the item.</param>
        /// <param name="type">The type of item.</param>
        /// <returns>true if there are children, false otherwise.</returns>
        public bool HasChildren(String path, FileAttributeType type)
        {
            // Only directories and aggregated directories can contain selections. Any other type
            // always answers false.
            if (type.NotIn(FileAttributeType.Any, FileAttributeType.Directory))
            {
                return false;
            }

            if (Item != null)
            {
                switch (type)
                {
                    case FileAttributeType.Directory:
                        if (Item.Type != FileAttributeType.Directory)
                        {
                            // Any selection doesn't include agg. directories.
                            return false;
                        }
                        // An empty path with an aggregated directory here counts as having
                        // children.
                        if (String.IsNullOrEmpty(path))
                        {
                            return true;
                        }
                        break;
                    case FileAttributeType.Any:
                        if (Item.Type == FileAttributeType.Directory)
                        {
                            // Agg. directories don't include any selection items.
                            return false;
                        }
                        break;
                }

                // This is a case-insensitive prefix test against the normalised query path. For
                // example, "C:\Data" matches an item at "C:\Data\a.txt".
                return Item.ItemPath.StartsWith(path.NormalizePath(), StringComparison.OrdinalIgnoreCase);
            }

            // The root has no item, so it answers through its children.
            return Children.Any(child => child.Key.HasChildren(path, type));
        }

        public bool HasChildrenWithState(String path, FileAttributeType type, SelectionItemState state)
        {
            if (type.NotIn(FileAttributeType.Any, FileAttributeType.Directory))
            {
                return false;
            }

            if (Item != null)
            {
                // A node whose own state differs is rejected outright, before the type and path
                // checks.
                if (Item.State != state)
                {
                    return false;
                }

                switch (type)
                {
                    case FileAttributeType.Directory:
                        if (Item.Type != FileAttributeType.Directory)
                        {
                            // Any selection doesn't include agg. directories.
                            return false;
                        }
                        break;
                    case FileAttributeType.Any:
                        if (Item.Type == FileAttributeType.Directory)
                        {
                            // Agg. directories don't include any selection items.
                            return false;
                        }
                        break;
                }

                return Item.ItemPath.StartsWith(path.NormalizePath(), StringComparison.OrdinalIgnoreCase);
            }

            return Children.Any(child => child.Key.HasChildrenWithState(path, type, state));
        }

        /// <summary>
        /// Returns the logical tree pruned to the flat file system and agg. directories only.
        /// </summary>
        /// <param name="items">The array with accumulated selection items.</param>
        /// <returns>The result array with accumulated selection items after this call.</returns>
        public IList<ISelectionItem> GetSelectionsItems(IList<ISelectionItem> items = null)
        {
            if (items == null)
            {
                items = new List<ISelectionItem>();
            }
            if (Item != null)
            {
                items.Add(Item);
            }
            foreach (var child in Children.Keys)
            {
                child.GetSelectionsItems(items);
            }

            return items;
        }

        /// <summary>
        /// Finds a selection manager by the given path and type, used to change the state and determine the children states.
        /// </summary>
        /// <param name="path">path of the selection item.</param>
        /// <param name="type">The selection item's type.</param>
        /// <returns>Selection manager with the given path and type.</returns>
        protected SelectionManager FindItem(String path, FileAttributeType type)
        {
            if (Item != null)
            {
                // An exact match of type and path is tested before the type rules, so a node can
                // always find itself.
                if (Item.Type == type && path.IsIdenticalPath(Item.ItemPath))
                {
                    return this;
                }

                // File-system items and aggregated directories live in separate branches, so a
                // search never crosses from one kind into the other.
                switch (Item.Type)
                {
                    case FileAttributeType.Directory:
                        if (type != FileAttributeType.Directory)
                        {
                            // Aggregated directories accept only other aggregated directories for children.
                            return null;
                        }
                        break;
                    case FileAttributeType.Any:
                        if (type == FileAttributeType.Directory)
                        {
                            // Directories accept only files and aggregated directories for children.
                            return null;
                        }
                        break;

                    default:
                        return null;
                }

                // A path outside this node's prefix cannot be below it, so the subtree is skipped.
                if (!path.StartsWith(Item.ItemPath.NormalizePath(), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            foreach (var child in Children.Keys)
            {
                var found = child.FindItem(path, type);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a parent (upstream) to set a new selection, used to add new selection items to the appropriate parent in the logical tree.
        /// </summary>
        /// <param name="path">The path of the selection item.</param>
        /// <param name="type">The type of the selection item.</param>
        /// <returns>The nearest parent in the logical tree for this item's path and type.</returns>
        protected SelectionManager FindParent(String path, FileAttributeType type)
        {
            if (Item != null)
            {
                switch (Item.Type)
                {
                    case FileAttributeType.Directory:
                        if (type != FileAttributeType.Directory)
                        {
                            // Aggregated directories accept only other aggregated directories for children.
                            return null;
                        }
                        break;
                    case FileAttributeType.Any:
                        if (type == FileAttributeType.Directory)
                        {
                            // Directories accept only files and aggregated directories for children.
                            return null;
                        }
                        break;

                    default:
                        return null;
                }

                // The same type and prefix rules as FindItem apply. The difference is that an
                // accepting node with no deeper match returns itself.
                if (!path.StartsWith(Item.ItemPath.NormalizePath(), StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            foreach (var child in Children)
            {
                var found = child.Key.FindParent(path, type);
                if (found != null)
                {
                    return found;
                }
            }

            // With no accepting child, this node is the nearest parent. On the root this always
            // yields the root when nothing deeper accepts.
            return this;
        }

        /// <summary>
        /// Toggles the state of this selection manager object.
        /// </summary>
        /// <returns>The new state of this selection manager object.</returns>
        protected SelectionItemState ToggleState()
        {
            // Toggling a node discards every finer selection below it, so the new state covers the
            // whole subtree.
            Children.Clear();
            switch (State)
            {
                case SelectionItemState.Child:
                    // A Child node takes the opposite of its parent's effective state. Under a
                    // checked folder a click gives Unchecked; under the root, which reads as
                    // Child, it gives Checked.
                    switch (Parent.State)
                    {
                        case SelectionItemState.Checked:
                            State = SelectionItemState.Unchecked;
                            break;
                        case SelectionItemState.Unchecked:
                            State = SelectionItemState.Checked;
                            break;
                        case SelectionItemState.Child:
                            State = SelectionItemState.Checked;
                            break;
                    }
                    break;
                case SelectionItemState.Checked:
                    // A checked or unchecked node is detached, so the path goes back to
                    // inheriting. The parent's state is returned because that is now what the path
                    // shows.
                    return Parent.RemoveChild(this);
                case SelectionItemState.Unchecked:
                    return Parent.RemoveChild(this);
            }

            return State;
        }

        /// <summary>
        /// Removes a child object.
        /// </summary>
        /// <param name="child">A selection manager instance to remove.</param>
        /// <returns>State of a current node after child removal.</returns>
        private SelectionItemState RemoveChild(SelectionManager child)
        {
            object obj;
            // Children is a concurrent dictionary used as a set, keyed by node instance with a
            // null value. Removal only matches that exact instance.
            Children.TryRemove(child, out obj);
            return State;
        }

        /// <summary>
        /// Adds a child selection item to this selection manager, keeping the item's state.
        /// </summary>
        /// <param name="item">A selection item to add as a child.</param>
        /// <returns>The state of the newly added child object.</returns>
        private SelectionItemState AddChild(ISelectionItem item)
        {
            var child = new SelectionManager(IsBackupMode, SaveSetId, this, item);
            Children.TryAdd(child, null);
            return child.State;
        }

        /// <summary>
        /// Creates a child selection item and adds it to this selection manager's children, then toggles its state (essentially creates a tree pruned to the flat file system and the aggregated directories).
        /// </summary>
        /// <param name="path">The path, as per selection.</param>
        /// <param name="type">The type of the item.</param>
        /// <returns>The state of the newly added child object.</returns>
        private SelectionItemState AddChild(String path, FileAttributeType type)
        {
            // A new file or directory selection replaces every existing child under its path. For
            // example, selecting "C:\Data" drops a child at "C:\Data\a.txt". Volumes keep their
            // existing children.
            if (type != FileAttributeType.Volume)
            {
                // the new selection replaces the selections below its path.

                Children.RemoveAll(p => p.Key.Item.ItemPath.StartsWith(path.NormalizePath(), StringComparison.OrdinalIgnoreCase));
            }

            // The parent is passed in before toggling because ToggleState reads Parent.State to
            // choose Checked or Unchecked.
            var child = new SelectionManager(IsBackupMode, SaveSetId, this, path, type);
            // The node is toggled before it is added to Children, so it is never visible while
            // still in the Child state.
            child.ToggleState();
            Children.TryAdd(child, null);
            return child.State;
        }

        #region ISelectionManager Members

        public void Save()
        {
            // Only backup sets are persisted. A save set Id of 0 writes nothing.
            if (IsBackupMode && SaveSetId != 0)
            {
                // Stored items are deleted first so the saved list matches the current tree
                // exactly, with no leftovers from removed selections.
                PreferencesManager.DeleteBackupSelectionItems(SaveSetId);
                // The whole tree is flattened, including nodes in the Child state;
                // ReloadSelections filters those out again.
                PreferencesManager.SaveBackupSelection(SaveSetId, GetSelectionsItems());
                PreferencesManager.SaveConfiguration(true);
            }
        }

        public void ReloadSelections()
        {
            Children.Clear();
            if (IsBackupMode)
            {
                // Only explicit Checked or Unchecked items come back. Child entries carry no
                // selection of their own.
                var items =
                    PreferencesManager.GetBackupSelectionItems(SaveSetId, false)
                        .Where(p => p.State != SelectionItemState.Child)
                            .OrderBy(p => p.ItemPath)
                                .ToList();
                // SetSelections clears the tree again. The clear above still empties the tree when
                // the set is in restore mode.
                SetSelections(items);
            }
        }

        public void SetSelections(IList<ISelectionItem> selections)
        {
            Children.Clear();
            // Items are sorted by path so that ancestors are added before descendants. For
            // example, "C:\Data" comes before "C:\Data\a.txt", so FindParent can nest the file
            // under the folder instead of leaving it flat under the root.
            foreach (var item in selections.OrderBy(p => p.ItemPath))
            {
                AddSelectionItem(item);
            }
        }

        public FileSystemState GetFileSystemState(String path, FileAttributeType type, IList<FileFilter> fileFilters, IEnumerable<FileGroup> fileGroups)
        {
            // With no filters the predicate stays null, and the browser is asked without
            // filtering.
            var predicate = fileFilters.IsNullOrEmpty() ? null : FileFilterHelper.MakePredicate(fileFilters, fileGroups);
            var state = FileSystemState.Nothing;
            switch (type)
            {
                // Aggregated directories are queried through the group browser, while volumes and
                // plain paths use the volume browser. Each client is disposed after a single call.
                case FileAttributeType.Directory:
                    using (var pipeClient = UnityContainer.Resolve<GarroTia.IOSystem.GroupSystem.RemotingApplicationBrowser>())
                    {
                        state = pipeClient.GetState(path, type, predicate);
                    }
                    break;
                case FileAttributeType.Volume:
                case FileAttributeType.Any:
                    using (var pipeClient = UnityContainer.Resolve<RemotingVolumeBrowser>())
                    {
                        state = pipeClient.GetState(path, type, predicate);
                    }
                    break;
            }

            // Any other type is never queried and reports Nothing.
            return state;
        }

        #endregion
    }
}
