/*
 * Tree-explorer view model for one directory: it lazily streams child entries from a selection
 * browser in chunks and shows them as sorted subfolder and child collections. Entries can be
 * pushed in early through Add, before a full load, and are kept in a partially-loaded list.
 * LoadChildsAsync later seeds the real collections from that list, and RefreshStatus re-reads the
 * branch to update the state of already-shown children. Expansion, loading, loaded and selection
 * flags share one bit field, _visualState, and expanding or selecting triggers the load. The
 * static Create overloads resolve instances from the Unity container, and one of them reuses
 * quick-access entries from a shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GarraLia.Common.Utils;
using GarraLia.Common.Utils.Collections;
using GarraLia.Common.Utils.Extensions;
using GarraLia.Common.Utils.Win32;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.Utils.Extensions.Core;
using Unity;
using Unity.Resolution;

namespace GarraLia.ViewModel.Common.Explorer
{
  
  
  /// <summary>
  /// A directory node whose children are fetched on demand; it can be populated partially through
  /// Add and later fully through LoadChildsAsync.
  /// </summary>
  public class DirectoryViewModel : FileSystemViewModel
  {
    
    
    /// <summary>
    /// Subfolders shown in the tree; null until a load or an Add creates it, and reset to null
    /// after a failed load.
    /// </summary>
    private RangeObservableCollection<DirectoryViewModel> _directories;
    
    /// <summary>
    /// All children (folders and files) for the content list; stays null until LoadChildsAsync
    /// runs.
    /// </summary>
    private RangeObservableCollection<FileSystemViewModel> _childs;
    
    /// <summary>
    /// Children pushed in through Add before a full load; LoadChildsAsync copies them into the
    /// collections and skips them when they arrive again from the browser.
    /// </summary>
    private readonly List<FileSystemViewModel> _partiallyLoaded;
    
    /// <summary>
    /// Bit field holding the Expanded, PartialExpand, Loaded, Loading and Selected flags, read
    /// through GetVisualState and written through CombineVisualState.
    /// </summary>
    private VisualState _visualState;
    
    /// <summary>
    /// Set only for quick-access entries; it drives their display name and icon.
    /// </summary>
    private QuickAccessFolders? _qFolder;
    
    /// <summary>
    /// Looks up an existing entry with the same path in the container's "ExplorerQuickAccessList"
    /// and reuses it, so each quick-access path maps to one view model.
    /// </summary>
    public static DirectoryViewModel Create(IUnityContainer container, DirectoryViewModel parent, string path, QuickAccessFolders qFolder)
    {
        var di = new DirectoryItem(path, System.IO.FileAttributes.Directory, 0);
        var qaList = container.Resolve<List<DirectoryViewModel>>("ExplorerQuickAccessList");
        var oldQaDirVM = qaList.FirstOrDefault(s => s.FullName.PathEquals(di.FullName));
        // New entries get Ident 0 and the quick-access folder kind, and are registered in the
        // shared list so later calls find them.
        if (oldQaDirVM == null)
        {
            oldQaDirVM = container.Resolve<DirectoryViewModel>();
            oldQaDirVM.SetItem(parent, di);
            oldQaDirVM.Ident = 0;
            oldQaDirVM._qFolder = qFolder;
            qaList.Add(oldQaDirVM);
        }
        else
        {
            // Virtual entries keep their original parent; others are re-parented to the caller's
            // node.
            if (!oldQaDirVM.IsVirtual)
            {
                oldQaDirVM.Parent = parent;
            }
        }
        // Selection state is refreshed on every call, including when an existing entry is reused.
        oldQaDirVM.SelectionState = container.Resolve<ISelectionBrowser>().GetSelectionState(path, FileAttributeType.Directory);
        return oldQaDirVM;
    }
    
    /// <summary>
    /// Wraps a path in a DirectoryItem whose attributes are Directory only, then applies the
    /// current selection state from the browser.
    /// </summary>
    public static DirectoryViewModel Create(IUnityContainer container, DirectoryViewModel parent, string path, long modificationDate = 0)
    {
        var di = new DirectoryItem(path, System.IO.FileAttributes.Directory, modificationDate);
        var dirVM = DirectoryViewModel.Create(container, parent, di);
        dirVM.SelectionState = container.Resolve<ISelectionBrowser>().GetSelectionState(path, FileAttributeType.Directory);
        return dirVM;
    }
    
    /// <summary>
    /// Ident defaults to 0 here, while the property initializer gives 1 to instances that do not
    /// pass through this method.
    /// </summary>
    public static DirectoryViewModel Create(IUnityContainer container, DirectoryViewModel parent, DirectoryItem item, int ident = 0)
    {
        var result = container.Resolve<DirectoryViewModel>();
        result.SetItem(parent, item);
        result.Ident = ident;
        if (!result.IsVirtual)
        {
            result.Parent = parent;
        }
        return result;
    }
    
    /// <summary>
    /// Used by Name as the volume number when granular scanning is on.
    /// </summary>
    protected int Ident { get; set; } = 1;
    
    public DirectoryViewModel(IUnityContainer container) : 
            base(container)
    {
        _partiallyLoaded = new List<FileSystemViewModel>();
    }
    
    public string Size => string.Empty;
    
    public RangeObservableCollection<DirectoryViewModel> Directories
    {
        get => _directories;
        // Also notifies HideTreeChildren, because that value depends on the subfolder count.
        set => SetProperty(ref _directories, value, nameof(Directories), nameof(HideTreeChildren));
    }
    
    public RangeObservableCollection<FileSystemViewModel> Childs
    {
        get => _childs;
        set => SetProperty(ref _childs, value, nameof(Childs));
    }
    
    protected List<FileSystemViewModel> PartiallyLoaded => _partiallyLoaded;
    
    /// <summary>
    /// True only when loading finished with zero subfolders. A null collection means nothing is
    /// known yet, so the expander stays visible.
    /// </summary>
    public virtual bool HideTreeChildren => IsLoaded && _directories != null && _directories.Count == 0;
    
    public virtual bool IsExpanded
    {
        // A node counts as expanded when either the full or the partial expand flag is set.
        get => GetVisualState(VisualState.Expanded) | GetVisualState(VisualState.PartialExpand);
        set
        {
            // When the node is partially expanded, the assigned value is not consulted:
            // PartialExpand is swapped for Expanded and a full load starts.
            if (GetVisualState(VisualState.PartialExpand))
            {
                VisualState partiallyState = CombineVisualState(CombineVisualState(_visualState, false, VisualState.PartialExpand), true, VisualState.Expanded);
                if (SetProperty(ref _visualState, partiallyState, nameof(IsExpanded)))
                {
                    // Fire-and-forget; LoadChildsAsync returns at once if it is already loading or
                    // loaded.
                    ThreadHelper.IgnoreResult(LoadChildsAsync());
                }
            }
            else if (SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Expanded), nameof(IsExpanded)))
            {
                ThreadHelper.IgnoreResult(LoadChildsAsync());
            }
        }
    }
    
    public virtual bool IsPartiallyExpanded
    {
        // Derived from the partially-loaded list and the Loaded flag, not from the PartialExpand
        // bit that the setter writes.
        get => _partiallyLoaded.Count > 0 && !IsLoaded;
        set => SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.PartialExpand), nameof(IsPartiallyExpanded), nameof(IsExpanded));
    }
    
    protected bool IsLoaded
    {
        get => GetVisualState(VisualState.Loaded);
        set => SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Loaded), nameof(IsLoaded), nameof(HideTreeChildren), nameof(IsPartiallyExpanded));
    }
    
    public bool IsLoading
    {
        get => GetVisualState(VisualState.Loading);
        set => SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Loading), nameof(IsLoading));
    }
    
    public bool IsSelected
    {
        get => GetVisualState(VisualState.Selected);
        set
        {
            // Selecting a node also loads its children, so the content list can show them.
            if (SetProperty(ref _visualState, CombineVisualState(_visualState, value, VisualState.Selected), nameof(IsSelected)))
            {
                ThreadHelper.IgnoreResult(LoadChildsAsync());
            }
        }
    }
    
    public LocalizedStrings Strings => LocalizedStrings.Instance;
    
    /// <summary>
    /// Root nodes show their directory name upper-cased, and quick-access nodes show the folder's
    /// display name. Otherwise backup mode uses the file utility's display name, falling back to
    /// the directory name. A first-level node under a root with a granular group id shows "Volume"
    /// plus Ident, for example "Volume 2".
    /// </summary>
    public override string Name
    {
        get
        {
            string name = string.Empty;
            if (IsRoot)
            {
                name = FullName.GetDirectoryName().ToUpper();
            }
            else
            {
                if (_qFolder != null)
                {
                    name = FileUtil.GetDisplayName(_qFolder.Value);
                }
            }
            if (name.IsNullOrEmpty())
            {
                name = Container.Resolve<bool>("ExplorerIsBackupMode") ? (FileUtil.GetDisplayName(FullName) ?? FullName.GetDirectoryName()) : (Parent.Parent == null && FilterEditor.ScanOptions.GranularGroupId != null ? $"{Strings.Volume} {Ident}" : FullName.GetDirectoryName());
            }
            return name;
        }
    }
    
    /// <summary>
    /// Order of choice: the special-folder icon for quick-access nodes, then a fixed-drive stock
    /// icon for first-level nodes outside backup mode, then the base icon.
    /// </summary>
    public override ImageSource Icon
    {
        get
        {
            ImageSource result = null;
            if (_qFolder != null)
            {
                result = FileToIconConverter.Instance.GetSpecialFolderIcon(_qFolder.Value);
            }
            if (result == null && !Container.Resolve<bool>("ExplorerIsBackupMode")
                && !IsRoot && Parent.Parent == null)
            {
                result = FileToIconConverter.Instance.GetSystemResourceIcon(FileToIconConverter.SHSTOCKICONID.SIID_DRIVEFIXED, false);
            }
            return result ?? base.Icon;
        }
    }
    
    public override string FullName => ((DirectoryItem)Item).FullName;
    
    public virtual bool IsVirtual => false;
    
    public virtual void UpdateSelectionState()
    {
    }
    
    /// <summary>
    /// Returns false when the item's path is already among Directories; only subfolders are
    /// checked, not files. The work runs on the UI dispatcher because it changes bound collections.
    /// </summary>
    public bool Add(FileSystemViewModel viewModel)
    {
        if (ItemExists(viewModel.Item, Directories))
        {
            return false;
        }
        DispatcherExtensions.InvokeIfNeeded(Application.Current.Dispatcher, () =>
        {
            PartiallyLoaded.Add(viewModel);
            Directories = Directories ?? new RangeObservableCollection<DirectoryViewModel>();
            if (viewModel is DirectoryViewModel)
            {
                Directories.Add((DirectoryViewModel)viewModel);
            }
            // Sets PartialExpand directly instead of going through the IsExpanded setter, so no
            // load is started here.
            SetProperty(ref _visualState, CombineVisualState(_visualState, true, VisualState.PartialExpand), nameof(IsExpanded));
            OnPropertyChanged(nameof(IsPartiallyExpanded));
        }
        );
        return true;
    }
    
    /// <summary>
    /// Pushes a selection state down the subtree recursively and skips deleted entries. A partially
    /// expanded node uses PartiallyLoaded, because Childs has not been built yet.
    /// </summary>
    public override void SetChildsState(SelectionItemState state)
    {
        IEnumerable<FileSystemViewModel> childs;
        if (IsPartiallyExpanded)
        {
            childs = PartiallyLoaded.AsEnumerable();
        }
        else
        {
            // Enum Childs even if not IsExpanded
            childs = Childs;
        }
        if (childs != null)
        {
            foreach (FileSystemViewModel t in childs)
            {
                if (t.FileSystemState != FileSystemState.Deleted)
                {
                    t.SelectionState = state;
                    t.SetChildsState(state);
                }
            }
        }
    }
    
    /// <summary>
    /// Applies to nodes that are loaded or partially expanded. It opens a branch on the selection
    /// browser and pulls up to 1000 items per pass. Each item is matched case-insensitively by
    /// name, first against Childs and then against Directories, and the match takes the item's
    /// filesystem and selection state. The loop ends on the first empty chunk.
    /// </summary>
    public async Task RefreshStatus()
    {
        if (IsLoaded || IsPartiallyExpanded)
        {
            List<FileSystemItem> chunk = new List<FileSystemItem>();
            long? branchToken = null;
            try
            {
                var snapshot = GetSnapshot();
                var filters = Container.Resolve<FilterEditorViewModelBase>().GetValidFilters();
                branchToken = SelectionBrowser.StartLoadingBranch(FullName, FilterEditor.ScanOptions, filters, snapshot, GetOfflineDriveLetter());
                var cancellationToken = Container.Resolve<System.Threading.CancellationToken>("ExplorerCancelToken");
                do
                {
                    if(!IsVirtual) {
                      await System.Threading.Tasks.Task.Factory.StartNew(() =>
                      {
                          chunk = SelectionBrowser.GetNextBranchItems(branchToken.Value, 1000);
                          if (chunk.Count > 0 && !cancellationToken.IsCancellationRequested)
                          {
                              foreach (var item in chunk)
                              {
                                  var viewModel = (Childs?.FirstOrDefault(c => String.Compare(item.FileName, c.Name,
                                                       StringComparison.InvariantCultureIgnoreCase) == 0) ??
                                                   Directories?.FirstOrDefault(c => String.Compare(item.FileName,
                                                                c.Name,
                                                                StringComparison.InvariantCultureIgnoreCase) ==
                                                            0));
                                  // Entries already marked deleted keep that state and are not
                                  // overwritten.
                                  if (viewModel != null && viewModel.FileSystemState != FileSystemState.Deleted)
                                  {
                                      viewModel.FileSystemState = item.FileSystemState;
                                      viewModel.SelectionState = item.SelectionState;
                                  }
                              }
                          }
                      }, cancellationToken);
                                        }
                    // Subfolders are refreshed on each pass; each one checks its own loaded or
                    // partial state and does nothing if neither holds.
                    foreach (var subDirectory in Directories)
                    {
                        await System.Threading.Tasks.Task.Factory.StartNew(() => subDirectory.RefreshStatus(), cancellationToken);
                    }
                }
                while (chunk.Count > 0);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                Log.Warn("Cancel status refresh of '{0}'", FullName);
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Cannot update directory status '{0}'", FullName);
            }
            finally
            {
                // The branch is closed in every outcome, including cancellation and errors.
                if (branchToken != null)
                {
                    SelectionBrowser.StopLoadingBranch(branchToken.Value);
                }
            }
        }
    }
    
    /// <summary>
    /// Double-clicking expands the parent and selects this node, and the selection starts loading
    /// its children.
    /// </summary>
    protected override void OnDoubleClick(MouseButtonEventArgs e)
    {
        if (Parent != null)
        {
            Parent.IsExpanded = true;
            IsSelected = true;
        }
    }
    
    /// <summary>
    /// Directory items are compared by full path, and other items by file name against each entry's
    /// full path. A null list yields false.
    /// </summary>
    protected virtual bool ItemExists(FileSystemItem item, IEnumerable<DirectoryViewModel> list)
    {
        return list?.Any(virtualItem => item.IsDirectory ? virtualItem.FullName.PathEquals(((DirectoryItem)item).FullName) : virtualItem.FullName.PathEquals(item.FileName)) == true;
    }
    
    /// <summary>
    /// The Loading flag keeps concurrent calls from starting a second load.
    /// </summary>
    protected virtual async Task LoadChildsAsync()
    {
        if (!IsLoading && !IsLoaded)
        {
            IsLoading = true;
            List<FileSystemItem> chunk = new List<FileSystemItem>();
            // Seeds both collections from the entries added earlier, so they stay visible while
            // the rest streams in.
            Directories = new RangeObservableCollection<DirectoryViewModel>(PartiallyLoaded.OfType<DirectoryViewModel>());
            Childs = new RangeObservableCollection<FileSystemViewModel>(PartiallyLoaded);
            long? branchToken = null;
            var cancellationToken = Container.Resolve<System.Threading.CancellationToken>("ExplorerCancelToken");
            try
            {
                var snapshot = GetSnapshot();
                var filters = Container.Resolve<FilterEditorViewModelBase>().GetValidFilters();
                branchToken = SelectionBrowser.StartLoadingBranch(FullName, FilterEditor.ScanOptions, filters, snapshot, GetOfflineDriveLetter());
                do
                {
                    await System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // Blocking fetch of up to 1000 items, run on a worker task.
                        chunk = SelectionBrowser.GetNextBranchItems(branchToken.Value, 1000);
                        if (chunk.Count > 0 && !cancellationToken.IsCancellationRequested)
                        {
                            // Adding to ObservableCollection for every item make sting list 
                            RangeObservableCollection<DirectoryViewModel> alldirectories =
                                new RangeObservableCollection<DirectoryViewModel>();
                            // Subfolders already added through Add are skipped by path, so they
                            // are not created twice.
                            var newDirectories = chunk
                                .Where(i => i.IsDirectory && !ItemExists((DirectoryItem)i, PartiallyLoaded.OfType<DirectoryViewModel>()))
                                .Select(i => DirectoryViewModel.Create(Container, this, i as DirectoryItem))
                                .ToArray();
                            // Union drops entries that are the same instance, and the result is
                            // re-sorted by Name; for example, existing [b] plus new [a, c] gives
                            // [a, b, c].
                            alldirectories.AddRange(Directories.Union(newDirectories).OrderBy(d => d.Name));
                            var allchilds = new RangeObservableCollection<FileSystemViewModel>(Childs);
                            allchilds.AddRange(newDirectories);
                            // Files are appended unsorted, skipping any whose name matches a
                            // non-directory entry in PartiallyLoaded.
                            allchilds.AddRange(chunk.Where(i => !i.IsDirectory && !PartiallyLoaded.Any(p => !(p is DirectoryViewModel) && p.Item.FileName.PathEquals(i.FileName))).Select(i => FileViewModel.Create(Container, this, i as FileItem)));
                            Directories = alldirectories;
                            Childs = allchilds;
                        }
                    }, cancellationToken);
                }
                while (chunk.Count > 0);
                // Reached only when every chunk was read without an exception; after a failure the
                // Loaded flag stays clear, so a later expand or select can retry.
                IsLoaded = true;
            }
            catch (System.OperationCanceledException)
            {
                Log.Warn("Cancel loading of '{0}'", FullName);
            }
            catch (UnauthorizedAccessException)
            {
                Log.Warn("Access denied on '{0}'", FullName);
                // Marks the node as access denied while keeping its other state flags.
                FileSystemState |= FileSystemState.AccessDenied;
            }
            catch (System.Exception e)
            {
                Log.Error(e, "Cannot browse children of '{0}'", FullName);
                // No error dialog is shown when the failure follows a cancellation.
                if (!cancellationToken.IsCancellationRequested)
                {
                    DialogService.ShowError(e);
                }
                // Clearing the collections makes HideTreeChildren false again and drops any
                // partial results.
                Directories = null;
                Childs = null;
            }
            finally
            {
                IsLoading = false;
                if (branchToken != null)
                {
                    SelectionBrowser.StopLoadingBranch(branchToken.Value);
                }
            }
        }
    }
    
    /// <summary>
    /// Sets or clears the mask bits; for example, prev Expanded|Loaded with value false and mask
    /// Expanded gives Loaded.
    /// </summary>
    private VisualState CombineVisualState(VisualState prevValue, bool value, VisualState mask)
    {
        return value ? prevValue | mask : prevValue & ~mask;
    }
    
    private bool GetVisualState(VisualState state)
    {
        // True only when every bit of the given state is set.
        return (_visualState & state) == state;
    }
}
}
