/*
 * Wraps one FileSystemItem as a bindable explorer tree node and is the shared base for the file
 * and directory nodes. Services come from a Unity container, and `SetItem` must be called before
 * any member that reads the item is used. The item's FileSystemState flags drive the derived
 * IsFiltered, IsNotAccessible, IsInvalidPath and IsEnabled values. Toggling selection goes through
 * ISelectionBrowser on a worker thread. The node then updates its own state, its subclass children
 * and every ancestor, and then raises SelectionChanged.
 */
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.Common.Utils;
using GarraLia.Common.ViewModel;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Unity;
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using NLog;
using Unity;

namespace GarraLia.ViewModel.Common.Explorer
{
   public abstract class FileSystemViewModel : ViewModelCore
   {
      private readonly IUnityContainer _container;
      private FileSystemItem _item;
      private DirectoryViewModel _parent;
      /// <summary>
      /// These services are resolved from the container on every access and are not cached in the
      /// instance.
      /// </summary>
      public ISelectionBrowser SelectionBrowser => _container.Resolve<ISelectionBrowser>();
      public ILogger Log => Container.Resolve<ILogger>();
      public IDialogService DialogService => Container.Resolve<IDialogService>();

      [Publishes( "SelectionChangedEvent" )]
      public event EventHandler SelectionChanged;

      public DirectoryViewModel Parent
      {
         get { return _parent; }
         protected set { _parent = value; }
      }

      public SnapshotElement GetSnapshot()
      {
         return Container.IsRegistered<SnapshotElement>()
                   ? Container.Resolve<SnapshotElement>()
                   : null;
      }

      public string GetOfflineDriveLetter()
      {
         return Container.IsRegistered<string>( "OfflineDriveLetter" )
                   ? Container.Resolve<string>( "OfflineDriveLetter" )
                   : null;
      }

      public FileSystemItem Item => _item;

      public IUnityContainer Container => _container;

      /// <summary>
      /// DateTime.MinValue on the item means no date is known, so it becomes null. Any other value
      /// is converted to local time.
      /// </summary>
      public DateTime? ModificationDate =>
         _item.ModificationDate != DateTime.MinValue ? _item.ModificationDate.ToLocalTime() : (DateTime?)null;

      public FilterEditorViewModelBase FilterEditor => _container.Resolve<FilterEditorViewModelBase>();
      public bool IsHidden => _item.IsHidden;

      public bool IsFile => !_item.IsDirectory;

      private bool _isChecked;
      public bool IsChecked
      {
         get { return _isChecked; }
         set { SetProperty( ref _isChecked, value ); }
      }

      public abstract string Name { get; }
      public abstract string FullName { get; }

      /// <summary>
      /// Only in backup mode and with a valid path is the real file icon looked up by FullName.
      /// Otherwise a generic folder or file icon is chosen from the directory flag.
      /// </summary>
      public virtual ImageSource Icon
      {
         get
         {
            return !IsInvalidPath && _container.Resolve<bool>( "ExplorerIsBackupMode" )
                      ? FileToIconConverter.Instance.GetImage( FullName, 16 )
                      : FileToIconConverter.Instance.GetDefaultImage( _item.IsDirectory, FullName, 16 );
         }
      }

      public SelectionItemState SelectionState
      {
         get { return _item.SelectionState; }
         set { SetProperty( _item, i => i.SelectionState, value ); }
      }

      /// <summary>
      /// Changing the flags also changes the values derived from them, so change notifications for
      /// IsFiltered and IsEnabled are raised along with IsNotAccessible.
      /// </summary>
      public FileSystemState FileSystemState
      {
         get { return _item.FileSystemState; }
         set
         {
            SetProperty( _item, i => i.FileSystemState, value, () => IsNotAccessible );
            OnPropertyChanged( () => IsFiltered );
            OnPropertyChanged( () => IsEnabled );
         }
      }

      /// <summary>
      /// The check walks up the parent chain, so a node counts as filtered when any ancestor
      /// carries the IsFiltered flag, even if its own flag is clear.
      /// </summary>
      public bool IsFiltered => (_parent != null && _parent.IsFiltered) || (_item.FileSystemState & FileSystemState.IsFiltered) == FileSystemState.IsFiltered;

      public bool IsNotAccessible => (_item.FileSystemState & FileSystemState.PermissionDenied) == FileSystemState.PermissionDenied;

      public bool IsInvalidPath => (_item.FileSystemState & FileSystemState.IsInvalidPath) == FileSystemState.IsInvalidPath;

      /// <summary>
      /// A node is enabled only when its Hidden flag is clear and neither it nor any ancestor is
      /// filtered.
      /// </summary>
      public bool IsEnabled => !_item.FileSystemState.HasFlag( FileSystemState.Hidden ) && !IsFiltered;

      public bool IsRoot => _parent == null;

      #region Constructors

      protected FileSystemViewModel( IUnityContainer container )
      {
         _container = container;
      }

      #endregion

      /// <summary>
      /// Sets both the item and the parent, which IsRoot depends on. The factory `Create` methods
      /// call this right after resolving the instance.
      /// </summary>
      protected virtual void SetItem( DirectoryViewModel parent, FileSystemItem item )
      {
         _item = item;
         _parent = parent;
      }

      private GarroTiaCommandDelegate<MouseButtonEventArgs> _doubleClickCommand;

      /// <summary>
      /// The command is built on first access and cached, so the double-click handler is attached
      /// only once.
      /// </summary>
      public ICommand DoubleClickCommand
      {
         get
         {
            if( _doubleClickCommand == null )
            {
               _doubleClickCommand = new GarroTiaCommandDelegate<MouseButtonEventArgs>();
               _doubleClickCommand.ExecuteTargets += OnDoubleClick;
            }

            return _doubleClickCommand;
         }
      }

      private GarroTiaCommandDelegate _toggleSelectionCommand;

      public ICommand ToggleSelectionCommand
      {
         get
         {
            if( _toggleSelectionCommand == null )
            {
               _toggleSelectionCommand = new GarroTiaCommandDelegate();
               _toggleSelectionCommand.ExecuteTargets += OnToggleSelection;
               // Root nodes and disabled nodes cannot be toggled.
               _toggleSelectionCommand.CanExecuteTargets += () => IsEnabled && !IsRoot;
            }

            return _toggleSelectionCommand;
         }
      }

      /// <summary>
      /// The order matters. The browser toggles first, then this node, then its descendants through
      /// the subclass hook, then its ancestors, and only then is SelectionChanged raised, so
      /// listeners see the updated tree. The initial SELECTED value is always replaced by the
      /// result of the toggle call.
      /// </summary>
      private async void OnToggleSelection()
      {

         SelectionItemState state = SelectionItemState.SELECTED;
         // The remote toggle runs on a worker thread so the UI is not blocked. The property
         // assignments after the await run back on the calling context.
         await Task.Factory.StartNew( () => state = SelectionBrowser.ToggleSelectionState( FullName, GetFileAttributeType( _item ) ) );
         SelectionState = state;
         SetChildsState( state );
         SetParentState();

         RaiseSelectionChanged();
      }

      /// <summary>
      /// Does nothing here. Directory subclasses can override it to push the new state down to
      /// their children.
      /// </summary>
      public virtual void SetChildsState( SelectionItemState state )
      {
      }

      /// <summary>
      /// Visits every ancestor up to the root. Virtual parents recompute their state through
      /// UpdateSelectionState, and the others ask the browser for the state of their own path.
      /// </summary>
      private void SetParentState()
      {
         for( DirectoryViewModel parent = Parent; parent != null; parent = parent.Parent )
         {
            if( parent.IsVirtual )
            {
               parent.UpdateSelectionState();
            }
            else
            {
               parent.SelectionState = SelectionBrowser.GetSelectionState( parent.FullName, GetFileAttributeType( parent.Item ) );
            }
         }
      }

      /// <summary>
      /// A directory maps to Folder. A non-directory maps to File when IsFile is set and to
      /// SpecialFile otherwise.
      /// </summary>
      private FileAttributeType GetFileAttributeType( FileSystemItem item )
      {
         return item.IsDirectory
                   ? FileAttributeType.Folder
                   : ( item.IsFile ? FileAttributeType.File : FileAttributeType.SpecialFile );
      }

      protected virtual void RaiseSelectionChanged()
      {
         SelectionChanged?.Invoke( this, EventArgs.Empty );
      }

      protected virtual void OnDoubleClick( MouseButtonEventArgs e )
      {
      }

      public override string ToString()
      {
         return FullName ?? "";
      }
   }
}
