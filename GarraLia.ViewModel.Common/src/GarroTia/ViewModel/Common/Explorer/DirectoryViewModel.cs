/*
 * Tree view model for one directory node in an explorer that loads its children lazily from a
 * selection browser, in chunks of up to 1000 items. Create reuses nodes held in a named
 * quick-access list in the container and otherwise resolves a new instance. Expanding or selecting
 * a node starts LoadChildsAsync, which opens a branch token and pulls chunks until one comes back
 * empty. It merges those chunks with items that Add inserted earlier into the partially loaded
 * list, then stops the branch. RefreshStatus follows the same branch protocol to copy file-system
 * and selection states onto children that are already loaded, and then recurses into
 * subdirectories. All expanded, partially expanded, loaded, loading and selected flags share the
 * single _visualState bit field, so each flag setter raises its own change notifications.
 */
namespace GarroTia.ViewModel.Common.Explorer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    using GarroTia.Common.Utils.Collections;
    using GarroTia.Common.Utils.Extensions;
    using GarroTia.Common.Utils.Win32;
    using GarroTia.ManagementFramework.Localization;
    using GarroTia.ManagementFramework.Logging;
    using GarroTia.RemotingSharedLib;
    using GarroTia.RemotingSharedLib.Business;
    using GarroTia.RemotingSharedLib.Business.Filesystem;
    using GarroTia.RemotingSharedLib.Utils;
    using GarroTia.Utils.Extensions.Core;

    using Microsoft.Practices.ServiceLocation;
    using Microsoft.Practices.Unity;

    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
    public class DirectoryViewModel : FileSystemViewModel
    {
        /// <summary>
        /// Null until a load or Add creates it, and set back to null when a load fails.
        /// </summary>
        private RangeObservableCollection<DirectoryViewModel> _directories;

        private RangeObservableCollection<FileSystemViewModel> _childs;

        /// <summary>
        /// Holds children inserted through Add before the full load. LoadChildsAsync seeds
        /// Directories and Childs from this list, and IsPartiallyExpanded stays true while the list
        /// is non-empty and the node is not loaded.
        /// </summary>
        private readonly List<FileSystemViewModel> _partiallyLoaded;

        /// <summary>
        /// Bit flags for Expanded, PartialExpand, Loaded, Loading and Selected. Every flag property
        /// writes this one field through SetProperty, so a change raises only the notifications
        /// that setter names.
        /// </summary>
        private VisualState _visualState;

        #region Public Methods and Operators

		/// <summary>
		/// Builds a DirectoryItem with the Directory attribute and the given modification date (0
		/// by default) and delegates to the other Create. It then overwrites SelectionState with
		/// what ISelectionBrowser reports for the path as a standard, included directory, even when
		/// a cached quick-access instance was returned.
		/// </summary>
		public static DirectoryViewModel Create(IUnityContainer container, DirectoryViewModel parent, string path, bool isQuickAccess, long modificationDate=0)
        {
            var directory = new DirectoryItem(path, System.IO.FileAttributes.Directory, modificationDate);            
            var directoryViewModel = Create(container, parent, directory, isQuickAccess);
			directoryViewModel.SelectionState = container.Resolve<ISelectionBrowser>().GetSelectionState(path, FileAttributeType.Standard | FileAttributeType.Directory | FileAttributeType.Include);
        	return directoryViewModel;
        }

        /// <summary>
        /// Searches the container's "ExplorerQuickAccessList" before creating anything, so a match
        /// returns the shared instance. A new instance joins that list only when isQuickAccess is
        /// true, so calls without that flag create a fresh view model each time.
        /// </summary>
        public static DirectoryViewModel Create(IUnityContainer container, DirectoryViewModel parent, DirectoryItem item, bool isQuickAccess)
        {
            var list = container.Resolve<List<DirectoryViewModel>>("ExplorerQuickAccessList");
			// The comparison is ordinal and case-insensitive, so "C:\Data" and "c:\data" resolve
			// to the same cached node.
			var viewModel = list.FirstOrDefault(s => String.Compare(s.FullName, item.FullName, StringComparison.OrdinalIgnoreCase) == 0);
            if (viewModel == null)
            {
                viewModel = container.Resolve<DirectoryViewModel>();
                viewModel.SetItem(parent, item);
                if (isQuickAccess)
                {
                    // store the item in a global list, search for existing items in this list before creating new ones
                    // must only be used for parent folders. isQuickAccess cannot be generalized to remove code of similar folders (performance)
                    list.Add(viewModel);
                }
            }
            else if (!viewModel.IsVirtual)
            {
                // A reused non-virtual node is moved under the caller's parent, while a virtual
                // node keeps its existing parent.
                viewModel.Parent = parent;
            }

            return viewModel;
        }

        public DirectoryViewModel(IUnityContainer container)
            : base(container)
        {
            _partiallyLoaded = new List<FileSystemViewModel>();
        }

        public string Size
        {
            get
            {
                // A directory always reports an empty size string.
                return string.Empty;
            }
        }

        public RangeObservableCollection<DirectoryViewModel> Directories
        {
            get 
            { 
                return _directories; 
            }
            set 
            { 
                // HideTreeChildren is raised as well because it reads this collection's count.
                SetProperty(ref _directories, value, "Directories", "HideTreeChildren"); 
            }
        }

        public RangeObservableCollection<FileSystemViewModel> Childs
        {
            get
            {
                return _childs;
            }
            set 
            { 
                SetProperty(ref _childs, value, "Childs"); 
            }
        }

        protected List<FileSystemViewModel> PartiallyLoaded
        {
            get
            {
                return _partiallyLoaded;
            }
        }

        public virtual bool HideTreeChildren
        {
            get 
            {
                // Returns true only after a completed load found no subdirectories, so before
                // loading the expander stays visible.
                return IsLoaded && _directories != null && _directories.Count == 0;
            }
        }

        public virtual bool IsExpanded
        {
            get
            {
                // A partially expanded node counts as expanded.
                return GetVisualState(VisualState.Expanded) || GetVisualState(VisualState.PartialExpand);
            }
            set
            {
                // While PartialExpand is set, any assignment, even false, turns the node fully
                // expanded. For example, PartialExpand|Selected becomes Expanded|Selected.
                if (GetVisualState(VisualState.PartialExpand))
                {
                    // transform (previous) semi expanded state to expanded
                    var newState = CombineVisualState(CombineVisualState(_visualState, false, VisualState.PartialExpand), true, VisualState.Expanded);
                    if (SetProperty(ref _visualState, newState, "IsExpanded"))
                    {
                        // A load starts only when the state actually changed, and its task is
                        // discarded. LoadChildsAsync itself returns early if the node is loading
                        // or already loaded.
                        ThreadHelper.IgnoreResult(LoadChildsAsync());
                    }
                }
                else
                {
                    if (SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Expanded), "IsExpanded"))
                    {
                        ThreadHelper.IgnoreResult(LoadChildsAsync());
                    }
                }
            }
        }

        public virtual bool IsPartiallyExpanded
        {
            get
            {
                // Reads the partially loaded list and the Loaded bit, not the PartialExpand bit
                // that the setter writes.
                return _partiallyLoaded.Count > 0 && !IsLoaded;
            }
            set
            {
                SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.PartialExpand), "IsPartiallyExpanded", "IsExpanded");
            }
        }

        protected bool IsLoaded
        {
            get
            {
                return GetVisualState(VisualState.Loaded);
            }
            set
            {
                // Also raises HideTreeChildren and IsPartiallyExpanded, because both of them read
                // the Loaded bit.
                SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Loaded), "IsLoaded", "HideTreeChildren", "IsPartiallyExpanded");
            }
        }

        public bool IsLoading
        {
            get
            {
                return GetVisualState(VisualState.Loading);
            }
            set
            {
                SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Loading), "IsLoading");
            }
        }

        public bool IsSelected
        {
            get
            {
                return GetVisualState(VisualState.Selected);
            }
            set
            {
                if (SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Selected), "IsSelected"))
                {
                    // Selecting or deselecting a node also starts loading its children when the
                    // flag changes.
                    ThreadHelper.IgnoreResult(LoadChildsAsync());
                }
            }
        }

        #endregion

        #region Implementation of IFilesystemItemViewModel

        public override string Name
        {
            get
            {
                // A root node shows its directory name in upper case.
                if (IsRoot)
                {
                    return FullName.GetDirectoryName().ToUpper(); // special directory, e.g. C: or ::{20D04FE0-3AEA-1069-A2D8-08002B30309D}
                }

                // In backup mode, a bool registered in the container, the name comes from
                // FileUtil.GetDisplayName and falls back to the directory name when that returns
                // null.
                if (Container.Resolve<bool>("ExplorerIsBackupMode"))
                {
                    var name = FileUtil.GetDisplayName(FullName); // virtual special folder
                    return name ?? FullName.GetDirectoryName();
                }

                return FullName.GetDirectoryName(); // filesystem directory
            }
        }

        public override string FullName
        {
            get
            {
                // The cast throws InvalidCastException if Item is not a DirectoryItem.
                return ((DirectoryItem)Item).FullName;
            }
        }

        #endregion

        #region Public Methods and Operators

        public virtual bool IsVirtual
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// An empty hook that derived classes may override.
        /// </summary>
        public virtual void UpdateSelectionState() 
        {
        }

        /// <summary>
        /// Returns false and changes nothing if Directories already holds an entry with the item's
        /// path. Otherwise it queues the insertion on the UI dispatcher and returns true, possibly
        /// before the insertion runs. Files go only into PartiallyLoaded, and directories go into
        /// both lists.
        /// </summary>
        public bool Add(FileSystemViewModel viewModel)
        {
            if (!ItemExists(viewModel.Item, Directories))
            {
                Application.Current.Dispatcher.InvokeIfNeeded(
                    () =>
                        {
                            PartiallyLoaded.Add(viewModel);

                            Directories = Directories ?? new RangeObservableCollection<DirectoryViewModel>();
                            if (viewModel is DirectoryViewModel)
                            {
                                Directories.Add((DirectoryViewModel)viewModel);
                            }

                            // Sets the PartialExpand bit so the tree shows the node expanded with
                            // its partial children. IsPartiallyExpanded is raised separately
                            // because its value depends on the list, not on the bit.
                            SetProperty(ref _visualState, CombineVisualState(_visualState, true, VisualState.PartialExpand), "IsExpanded");
                            OnPropertyChanged("IsPartiallyExpanded");
                        });
                return true;
            }

            return false;
        }

        public override void SetChildsState(SelectionItemState state)
        {
            IEnumerable<FileSystemViewModel> childs;
            // Once the node is loaded or has no partial children, the state goes to Childs. While
            // it is partially expanded, it goes to PartiallyLoaded. If Childs is null, nothing is
            // set.
            if (!IsPartiallyExpanded)
            {
                var loaded = Childs;
                childs = loaded;
            }
            else
            {
                childs = PartiallyLoaded.AsEnumerable();
            }

            if (childs != null)
            {
                foreach (var item in childs)
                {
                    item.SelectionState = state;
                    // Recurses so that every descendant already held in memory gets the same
                    // state.
                    item.SetChildsState(state);
                }
            }
        }

        public async Task RefreshStatus()
        {
            // Runs only for nodes that have children in memory. It opens a branch with the current
            // snapshot, valid filters, scan options and offline drive letter, just as
            // LoadChildsAsync does.
            if (IsLoaded || IsPartiallyExpanded)
            {
                long? branchToken = null;
                var chunk = new List<FileSystemItem>();

                try
                {
                    // get branch
                    var snapshot = GetSnapshot();
                    var filters = Container.Resolve<FilterEditorViewModelBase>().GetValidFilters();
                    branchToken = SelectionBrowser.StartLoadingBranch(FullName, FilterEditor.ScanOptions, filters, snapshot, GetOfflineDriveLetter());

                    var cancelToken = Container.Resolve<CancellationToken>("ExplorerCancelToken");
                    do
                    {
                        // update childs
                        if (!IsVirtual)
                        {
                            await Task.Factory.StartNew(() =>
                                {
                                    // Fetches up to 1000 items, and an empty chunk ends the
                                    // do-while loop.
                                    chunk = SelectionBrowser.GetNextBranchItems(branchToken.Value, 1000);
                                    if (Childs != null && chunk.Count > 0 && !cancelToken.IsCancellationRequested)
                                    {
                                        foreach (var item in chunk)
                                        {
                                            // Matches children by file name against the view model
                                            // Name, ignoring case. Unmatched items are skipped, so
                                            // children are never added or removed here.
                                            var child = Childs.FirstOrDefault(c => string.Compare(item.FileName, c.Name, StringComparison.InvariantCultureIgnoreCase) == 0);
                                            if (child != null)
                                            {
                                                child.FileSystemState = item.FileSystemState;
                                                child.SelectionState = item.SelectionState;
                                            }
                                        }
                                    }
                                    
                                }, cancelToken);
                        }

                        // recursive update sub folders
                        foreach (var subDirectory in Directories)
                        {
                            // Each subdirectory repeats the same refresh, which returns early for
                            // nodes that are neither loaded nor partially expanded.
                            await Task.Factory.StartNew(() => subDirectory.RefreshStatus(), cancelToken);
                        }
                    
                    // stop if already all sub items loaded
                    } while (chunk.Count > 0);
                }
                catch (TaskCanceledException)
                {
                    // Cancellation is only logged, and the children keep whatever states were
                    // already copied.
                    Log.Warn("Cancel status refresh of '{0}'", FullName);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Cannot update directory status '{0}'", FullName);
                }
                finally
                {
                    // Once a branch was opened, it is stopped on success, cancellation and error
                    // alike.
                    if (branchToken != null)
                    {
                        SelectionBrowser.StopLoadingBranch(branchToken.Value);
                    }
                }
            }
        }

        #endregion

        #region Methods

        protected override void OnDoubleClick(MouseButtonEventArgs e)
        {
            // Double-clicking a node that has a parent expands that parent and selects this node.
            // Selecting it in turn starts loading this node's own children.
            if (Parent != null)
            {
                Parent.IsExpanded = true;
                IsSelected = true;
            }
        }

        protected virtual bool ItemExists(FileSystemItem item, IEnumerable<DirectoryViewModel> list)
        {
            // For a directory item, compares the full paths. For any other item, compares each
            // directory's full path with the item's FileName.
            bool colliding = 
                list != null &&
                list.Any(virtualItem => 
                    item.IsDirectory
                        ? virtualItem.FullName.IsIdenticalPath(((DirectoryItem)item).FullName)
                        : virtualItem.FullName.IsIdenticalPath(item.FileName));
            return colliding;
        }

        protected virtual async Task LoadChildsAsync()
        {
            // The guard blocks both parallel and repeated loads. IsLoading is set before the first
            // await, so calls made meanwhile from IsExpanded or IsSelected return at once.
            if (!IsLoading && !IsLoaded)
            {
                long? branchToken = null;

                IsLoading = true;
                var chunk = new List<FileSystemItem>();
                // Starts from the items that Add inserted, so they appear before the browser's
                // chunks.
                Directories = new RangeObservableCollection<DirectoryViewModel>(PartiallyLoaded.OfType<DirectoryViewModel>());
                Childs = new RangeObservableCollection<FileSystemViewModel>(PartiallyLoaded);

                var cancelToken = Container.Resolve<CancellationToken>("ExplorerCancelToken");
                try
                {
                    // get branch
                    var snapshot = GetSnapshot();
                    var filters = Container.Resolve<FilterEditorViewModelBase>().GetValidFilters();
                    branchToken = SelectionBrowser.StartLoadingBranch(FullName, FilterEditor.ScanOptions, filters, snapshot, GetOfflineDriveLetter());
                    do
                    {
                        await Task.Factory.StartNew(() =>
                            {
                                chunk = SelectionBrowser.GetNextBranchItems(branchToken.Value, 1000);
                                if (chunk.Count > 0 && !cancelToken.IsCancellationRequested)
                                {
                                    RangeObservableCollection<DirectoryViewModel> _directories = new RangeObservableCollection<DirectoryViewModel>();
                                    // Creates view models, without the quick-access flag, only for
                                    // directories not already in PartiallyLoaded. Create may still
                                    // return a cached quick-access instance.
                                    var newDirectories = chunk
                                        .Where(i => i.IsDirectory && !ItemExists(((DirectoryItem)i), PartiallyLoaded.OfType<DirectoryViewModel>()))
                                        .Select(i => Create(Container, this, i as DirectoryItem, false))
                                        .ToArray();
                                    // Union drops duplicates by reference, then the set is sorted
                                    // by Name. The whole collection is rebuilt and swapped in,
                                    // which raises one notification per chunk.
                                    _directories.AddRange(Directories.Union(newDirectories).OrderBy (d => d.Name));

                                    RangeObservableCollection<FileSystemViewModel> _childs = new RangeObservableCollection<FileSystemViewModel>(Childs);
                                    _childs.AddRange(newDirectories);
                                    // Skips files whose name already appears among the partially
                                    // loaded files, ignoring case. Files are appended after the
                                    // new directories without sorting.
                                    _childs.AddRange(chunk.Where(i => !i.IsDirectory && !PartiallyLoaded.Any(p => !(p is DirectoryViewModel) && string.Compare(i.FileName, p.Name, StringComparison.InvariantCultureIgnoreCase) == 0)).Select(i => FileViewModel.Create(Container, this, i as FileItem)));

                                    Directories = _directories;
                                    Childs = _childs;
                                }
                                
                            }, cancelToken);
                    
                    // stop if already all sub items loaded
                    } while (chunk.Count > 0);

                    // Set only after an empty chunk, so a cancel or error leaves the node unloaded
                    // and a later expand or select tries again.
                    IsLoaded = true;
                }
                catch (OperationCanceledException)
                {
                    Log.Warn("Cancel loading of '{0}'", FullName);
                }
                catch (UnauthorizedAccessException)
                {
                    Log.Warn("Access denied on '{0}'", FullName);
                    // Marks the node as unaccessible and keeps whatever collections were already
                    // loaded.
                    FileSystemState |= FileSystemState.Unaccessible;
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Cannot browse children of '{0}'", FullName);
                    // The error dialog is not shown when the explorer cancel token has already
                    // fired.
                    if (!cancelToken.IsCancellationRequested)
                    {
                        DialogService.ShowError(exception);
                    }

                    // Discards any partial results from the failed load.
                    Directories = null;
                    Childs = null;
                }
                finally
                {
                    // Cleared in every outcome so a later call can pass the guard again.
                    IsLoading = false;
                    if (branchToken != null)
                    {
                        SelectionBrowser.StopLoadingBranch(branchToken.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Clears or sets the mask bits. For example, Loaded|Selected with value false and mask
        /// Selected gives Loaded.
        /// </summary>
        private VisualState CombineVisualState(VisualState prevValue, bool value, VisualState mask)
        {
            if (!value)
            {
                return prevValue & ~mask;
            }

            return prevValue | mask;
        }

        private bool GetVisualState(VisualState state)
        {
            // Every bit in state must be set. For the single-bit flags used here, this is a plain
            // flag test.
            return (_visualState & state) == state;
        }

        #endregion
    }
}
