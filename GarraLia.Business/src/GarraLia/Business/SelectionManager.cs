/*
 * Keeps an in-memory tree of backup selections. Each node wraps one selection item (path, type and
 * state), and the root wraps none. Public calls on the root use FindItem to find the node for a
 * path, or FindParent to find the deepest enclosing folder or volume node, and then toggle, insert
 * or read state there. A path with no node of its own takes the state of that enclosing node. The
 * tree is loaded from and saved to the preferences store for one save set, and file-system states
 * are read through browsers resolved from the container.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.Business
{
    public class SelectionManager : ISelectionManager
    {
        /// <summary>
        /// Unity sets these only on an instance the container builds. Child nodes are created with
        /// new and never receive them, so only the calling instance uses them: in Save,
        /// ReloadSelections, the volume probe in ToggleState and GetFileSystemState.
        /// </summary>
        [Dependency]
        public IPreferencesManager PreferencesManager { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFileSystem FileSystem { get; set; }

        /// <summary>
        /// Every child node gets the creating node's mode and save set, so the whole tree shares
        /// them.
        /// </summary>
        public bool IsBackupMode { get; protected set; }
        public long SaveSetId { get; protected set; }
        /// <summary>
        /// Null only on the root. A node's ToggleState reads its parent's state and removes itself
        /// through the parent.
        /// </summary>
        protected SelectionManager Parent { get; set; }
        /// <summary>
        /// Used as a set: keys are child nodes compared by reference, and values are always null.
        /// </summary>
        protected ConcurrentDictionary<SelectionManager, object> Children { get; set; }
        /// <summary>
        /// Null on the root, so the root always reports Deselected and ignores state writes.
        /// </summary>
        protected ISelectionItem Item { get; set; }

        protected SelectionItemState State
        {
            get => Item != null ? Item.State : SelectionItemState.Deselected;
            set
            {
                if (Item != null)
                {
                    Item.State = value;
                }
            }
        }

        public SelectionManager(bool isBackupMode, long saveSetId)
        {
            SaveSetId = saveSetId;
            IsBackupMode = isBackupMode;
            Children = new ConcurrentDictionary<SelectionManager, object>();
        }

        /// <summary>
        /// Builds a fresh item for a path being toggled. It starts Deselected, so the following
        /// ToggleState turns it into Selected or Excluded depending on the parent's state.
        /// </summary>
        protected SelectionManager(bool isBackupMode, long saveSetId, SelectionManager parent, string path,
            FileAttributeType type) : this(isBackupMode, saveSetId, parent, new SelectionItem(path, type))
        {
            Item.State = SelectionItemState.Deselected;
        }

        protected SelectionManager(bool isBackupMode, long saveSetId, SelectionManager parent, ISelectionItem item)
            : this(isBackupMode, saveSetId)
        {
            Parent = parent;
            Item = item;
        }

        /// <summary>
        /// Inserts a stored item without toggling it, keeping its saved state. An existing node
        /// with the same path and type gets the new item but keeps its children. Otherwise the item
        /// goes under the deepest enclosing folder or volume node. Always returns true.
        /// </summary>
        public bool AddSelectionItem(ISelectionItem item)
        {
            var node = FindItem(item.ItemPath, item.Type);
            if (node != null)
            {
                node.Item = item;
            }
            else
            {
                node = FindParent(item.ItemPath, item.Type);
                if (node != null)
                {
                    node.AddChild(item);
                }
                else
                {
                    AddChild(item);
                }
            }

            return true;
        }

        /// <summary>
        /// Flips the state of one path. If a node exists, it is toggled. Otherwise a node is
        /// created under the deepest enclosing container and toggled once, so it becomes Excluded
        /// under a Selected parent and Selected otherwise.
        /// </summary>
        public SelectionItemState ToggleState(string path, FileAttributeType type)
        {
            var node = FindItem(path, type);
            if (IsBackupMode)
            {
                // In backup mode an unknown volume is probed first. The Exists result is ignored;
                // only an UnauthorizedAccessException matters, and then the tree is left
                // unchanged.
                if (node == null && type == FileAttributeType.Volume)
                {
                    try
                    {
                        FileSystem.Directory.Exists(false, path);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        //skip if Disk is unreachable
                        return SelectionItemState.Deselected;
                    }
                }
            }

            if (node != null)
            {
                return node.ToggleState();
            }

            node = FindParent(path, type);
            if (node != null)
            {
                return node.AddChild(path, type);
            }

            return AddChild(path, type);
        }

        /// <summary>
        /// Example: Folder C:\Data is Selected and holds Folder C:\Data\Tmp, which is Excluded.
        /// GetState for folder C:\Data\Tmp\x finds no exact node, FindParent descends to Tmp, and
        /// the result is Excluded.
        /// </summary>
        public SelectionItemState GetState(string path, FileAttributeType type)
        {
            var node = FindItem(path, type);
            if (node != null)
            {
                return node.State;
            }

            node = FindParent(path, type);
            if (node?.Item != null)
            {
                return node.State;
            }

            // With no enclosing node, the result is MixedSelection if some node lies at or below
            // the path, else the root state, which is always Deselected.
            return HasChildren(path, type)
                ? SelectionItemState.MixedSelection
                : State;
        }

        /// <summary>
        /// Each node answers from its own item without visiting its children; only the root, which
        /// has no item, asks its children. Only Volume and Folder queries can be true. Folder
        /// queries match folder nodes only, and an empty path matches any of them; Volume queries
        /// never match folder nodes.
        /// </summary>
        public bool HasChildren(string path, FileAttributeType type)
        {
            if (type.NotIn(FileAttributeType.Volume, FileAttributeType.Folder))
            {
                return false;
            }

            if (Item != null)
            {
                switch (type)
                {
                    case FileAttributeType.Folder when Item.Type != FileAttributeType.Folder:
                        return false;
                    case FileAttributeType.Folder when string.IsNullOrEmpty(path):
                        return true;
                    case FileAttributeType.Volume when Item.Type == FileAttributeType.Folder:
                        return false;
                }

                // True when this node's path begins with the queried path, meaning the node sits
                // at or beneath it.
                return Item.ItemPath.PathStartsWith(path.NormalizePath());
            }

            return Children.Any(child => child.Key.HasChildren(path, type));
        }

        /// <summary>
        /// Same walk as HasChildren, but a node counts only if its state equals state, and an empty
        /// Folder path gets no special case.
        /// </summary>
        public bool HasChildrenWithState(string path, FileAttributeType type, SelectionItemState state)
        {
            if (type.NotIn(FileAttributeType.Volume, FileAttributeType.Folder))
            {
                return false;
            }

            if (Item != null)
            {
                if (Item.State != state)
                {
                    return false;
                }

                switch (type)
                {
                    case FileAttributeType.Folder when Item.Type != FileAttributeType.Folder:
                        return false;
                    case FileAttributeType.Volume when Item.Type == FileAttributeType.Folder:
                        return false;
                }

                return Item.ItemPath.PathStartsWith(path.NormalizePath());
            }

            return Children.Any(child => child.Key.HasChildrenWithState(path, type, state));
        }

        /// <summary>
        /// Flattens the tree depth first into one list, each parent before its children. The root
        /// contributes no item, and sibling order is whatever the dictionary enumerates.
        /// </summary>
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
        /// Returns the node with exactly this type and path, or null. Descent only enters folder or
        /// volume nodes whose path prefixes the query. A folder node is searched only for folders,
        /// a volume node never for folders, and other item types are leaves. It never returns the
        /// root.
        /// </summary>
        protected SelectionManager FindItem(string path, FileAttributeType type)
        {
            if (Item != null)
            {
                if (Item.Type == type && path.PathEquals(Item.ItemPath))
                {
                    return this;
                }

                switch (Item.Type)
                {
                    case FileAttributeType.Folder when type != FileAttributeType.Folder:
                    case FileAttributeType.Volume when type == FileAttributeType.Folder:
                        return null;
                    case FileAttributeType.Folder:
                    case FileAttributeType.Volume:
                        if (!path.PathStartsWith(Item.ItemPath.NormalizePath()))
                        {
                            return null;
                        }

                        break;
                    default:
                        return null;
                }
            }

            foreach (var child in Children.Keys)
            {
                var result = child.FindItem(path, type);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same pruning as FindItem, but returns the deepest node whose subtree admits the
        /// path, falling back to this. Called on the root it never returns null and may return the
        /// root itself.
        /// </summary>
        protected SelectionManager FindParent(string path, FileAttributeType type)
        {
            if (Item != null)
            {
                switch (Item.Type)
                {
                    case FileAttributeType.Folder when type != FileAttributeType.Folder:
                    case FileAttributeType.Volume when type == FileAttributeType.Folder:
                        return null;
                    case FileAttributeType.Folder:
                    case FileAttributeType.Volume:
                        if (!path.PathStartsWith(Item.ItemPath.NormalizePath()))
                        {
                            return null;
                        }

                        break;
                    default:
                        return null;
                }
            }

            foreach (var child in Children)
            {
                var result = child.Key.FindParent(path, type);
                if (result != null)
                {
                    return result;
                }
            }

            return this;
        }

        /// <summary>
        /// Clearing the children first makes the new state apply to the whole subtree. A Deselected
        /// node becomes Excluded under a Selected parent and Selected under an Excluded or
        /// Deselected one. A Selected or Excluded node removes itself from its parent and returns
        /// the parent's state, which the path then inherits.
        /// </summary>
        protected SelectionItemState ToggleState()
        {
            Children.Clear();
            switch (State)
            {
                case SelectionItemState.Deselected:
                    switch (Parent.State)
                    {
                        case SelectionItemState.Selected:
                            State = SelectionItemState.Excluded;
                            break;
                        case SelectionItemState.Excluded:
                            State = SelectionItemState.Selected;
                            break;
                        case SelectionItemState.Deselected:
                            State = SelectionItemState.Selected;
                            break;
                    }

                    break;
                case SelectionItemState.Selected:
                    return Parent.RemoveChild(this);
                case SelectionItemState.Excluded:
                    return Parent.RemoveChild(this);
            }

            return State;
        }

        /// <summary>
        /// Returns this node's state, which is what the removed child's path now shows.
        /// </summary>
        private SelectionItemState RemoveChild(SelectionManager child)
        {
            Children.TryRemove(child, out _);
            return State;
        }

        /// <summary>
        /// Wraps a stored item as-is: no toggle and no pruning of existing children.
        /// </summary>
        private SelectionItemState AddChild(ISelectionItem item)
        {
            var node = new SelectionManager(IsBackupMode, SaveSetId, this, item);
            Children.TryAdd(node, null);
            return node.State;
        }

        private SelectionItemState AddChild(string path, FileAttributeType type)
        {
            // A new folder or volume node replaces any child whose path lies under it, dropping
            // nested choices. Files hold no nodes and skip this.
            if (type != FileAttributeType.File)
            {
                Children.RemoveAll(p => p.Key.Item.ItemPath.PathStartsWith(path.NormalizePath()));
            }

            var node = new SelectionManager(IsBackupMode, SaveSetId, this, path, type);
            // The node is toggled before it is added, so it enters the tree already Selected or
            // Excluded.
            node.ToggleState();
            Children.TryAdd(node, null);
            return node.State;
        }

        /// <summary>
        /// Writes nothing outside backup mode or when the save set id is zero. Deleting the stored
        /// items first makes the saved list replace the previous one rather than add to it.
        /// </summary>
        public void Save()
        {
            if (!IsBackupMode || SaveSetId == 0)
            {
                return;
            }

            PreferencesManager.DeleteBackupSelectionItems(SaveSetId);
            PreferencesManager.SaveBackupSelection(SaveSetId, GetSelectionsItems());
            PreferencesManager.SaveConfiguration(true);
        }

        public void ReloadSelections()
        {
            Children.Clear();
            if (IsBackupMode)
            {
                // Deselected entries carry no selection and are dropped.
                var items = PreferencesManager.GetBackupSelectionItems(SaveSetId, false)
                    .Where(p => p.State != SelectionItemState.Deselected)
                    .OrderBy(p => p.ItemPath)
                    .ToList();
                SetSelections(items);
            }
        }

        /// <summary>
        /// Sorting puts each path before the paths that extend it, so containers exist before their
        /// contents and FindParent can place the contents under them.
        /// </summary>
        public void SetSelections(IList<ISelectionItem> selections)
        {
            Children.Clear();
            foreach (var selectionItem in selections.OrderBy(p => p.ItemPath))
            {
                AddSelectionItem(selectionItem);
            }
        }

        public FileSystemState GetFileSystemState(string path, FileAttributeType type,
            IList<FileFilter> fileFilters, IEnumerable<FileGroup> fileGroups)
        {
            // A null predicate is passed when there are no filters.
            var predicate = fileFilters.IsNullOrEmpty()
                ? null
                : FileFilterHelper.MakePredicate(fileFilters, fileGroups);
            var state = FileSystemState.Undefined;
            // Folders go through an application browser, and volumes and files through a volume
            // browser. Other types stay Undefined. Each browser is disposed after a single
            // GetState call.
            switch (type)
            {
                case FileAttributeType.Folder:
                    using (var browser =
                        Container.Resolve<IBrowserFactory>().CreateApplicationBrowser())
                    {
                        state = browser.GetState(path, type, predicate);
                    }

                    break;
                case FileAttributeType.Volume:
                case FileAttributeType.File:
                    using (var browser =
                        Container.Resolve<IBrowserFactory>().CreateVolumeBrowser())
                    {
                        state = browser.GetState(path, type, predicate);
                    }

                    break;
            }

            return state;
        }
    }
}
