/*
 * Holds the editable state of the explorer's file filters and scan options and reports changes
 * through FilterChangedEvent. The scan options are copied from the save-set preferences once, at
 * construction. In backup mode, the filter list is seeded from the selection browser. Each
 * FilterViewModel receives `FileFilterValidated` as its callback, so validating a filter raises
 * the change event. Adding or removing filters in the collection can raise the same event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Unity;
using Unity;

namespace GarraLia.ViewModel.Common.Explorer
{
   public class FilterEditorViewModelBase : ViewModelBase
   {
      private readonly ISelectionBrowser _selectionBrowser;

      private readonly IViewModelSelector _modelSelector;

      private bool _isVisible = true;
      public bool IsVisible
      {
         get
         {
            return _isVisible;
         }

         set
         {
            SetProperty( ref _isVisible, value );
         }
      }

      private ObservableCollection<FilterViewModel> _filters;
      public ObservableCollection<FilterViewModel> Filters
      {
         get { return _filters; }
         private set { SetProperty( ref _filters, value ); }
      }

      public FilterViewModel EditedFilter => Filters.FirstOrDefault( f => f.IsInEditMode );

      public bool IsBackupMode { get; private set; }

      /// <summary>
      /// Each Dont* property is the inverse of the matching Include* flag on ScanOptions. Setting
      /// one to true stores false in that flag.
      /// </summary>
      public bool DontSaveOpenFiles
      {
         get { return !ScanOptions.IncludeOpenFiles; }
         set { SetProperty( ScanOptions, p => p.IncludeOpenFiles, !value ); }
      }

      public bool DontSaveHiddenFiles
      {
         get
         {
            return !ScanOptions.IncludeHiddenFiles;
         }

         set
         {
            // The filter-changed event is raised only when SetProperty reports that the value
            // really changed, so assigning the same value again stays silent.
            if( SetProperty( ScanOptions, p => p.IncludeHiddenFiles, !value ) )
            {
               RaiseFilterChangedEvent();
            }
         }
      }

      public bool DontSaveSystemFiles
      {
         get
         {
            return !ScanOptions.IncludeSystemFiles;
         }

         set
         {
            if( SetProperty( ScanOptions, p => p.IncludeSystemFiles, !value ) )
            {
               RaiseFilterChangedEvent();
            }
         }
      }


      public bool DontSavePathTooLongFiles
      {
         get
         {
            return !ScanOptions.IncludePathTooLongFiles;
         }

         set
         {
            if( SetProperty( ScanOptions, p => p.IncludePathTooLongFiles, !value ) )
            {
               RaiseFilterChangedEvent();
            }
         }
      }

      /// <summary>
      /// Like DontSaveOpenFiles, this setter updates the option but raises no FilterChangedEvent.
      /// </summary>
      public bool DontSaveAccessDeniedFiles
      {
         get
         {
            return !ScanOptions.IncludeAccessDeniedFiles;
         }

         set
         {
            SetProperty( ScanOptions, p => p.IncludeAccessDeniedFiles, !value );
         }
      }

      /// <summary>
      /// This is a fresh copy of the preference values. Edits made through the properties change
      /// this object only, not the preferences.
      /// </summary>
      public ScanOptions ScanOptions { get; }

      public FilterEditorViewModelBase( IUnityContainer container )
      {
         ISaveSetPreferences preferences = container.Resolve<ISaveSetPreferences>();
         ScanOptions = new ScanOptions
         {
            IncludeOpenFiles = preferences.SaveOpenFiles,
            IncludeHiddenFiles = preferences.SaveHiddenFiles,
            IncludeSystemFiles = preferences.SaveSystemFiles,
            IncludePathTooLongFiles = preferences.SavePathTooLongFiles,
            IncludeAccessDeniedFiles = preferences.SaveAccessDeniedFiles
         };

         _selectionBrowser = container.IsRegistered<ISelectionBrowser>() ? container.Resolve<ISelectionBrowser>() : null;
         _modelSelector = container.IsRegistered<IViewModelSelector>() ? container.Resolve<IViewModelSelector>() : null;

         // IsBackupMode must be set before CreateFilters runs, because CreateFilters reads it to
         // decide whether to seed filters.
         IsBackupMode = container.Resolve<bool>( "ExplorerIsBackupMode" );
         Filters = CreateFilters();

         // The handler is attached after the initial filters are built, so seeding raises no
         // change events.
         Filters.CollectionChanged += OnFiltersCollectionChanged;
      }

      [Publishes( "FilterChangedEvent" )]
      public event EventHandler FilterChangedEvent;

      /// <summary>
      /// Wraps an existing FileFilter and adds it. The CollectionChanged handler then raises the
      /// change event only if the filter is already valid.
      /// </summary>
      public void AddFilter( FileFilter filter )
      {
         FilterViewModel filterVm = new FilterViewModel( filter, _modelSelector.RemotingClientInstance, Filters, FileFilterValidated );
         Filters.Add( filterVm );
         OnPropertyChanged( () => EditedFilter );
      }

      /// <summary>
      /// Outside backup mode, or when no selection browser is registered, the list starts empty.
      /// </summary>
      private ObservableCollection<FilterViewModel> CreateFilters()
      {
         ObservableCollection<FilterViewModel> filters = new ObservableCollection<FilterViewModel>();

         if( IsBackupMode && _selectionBrowser != null )
         {
            foreach( FileFilter fileFilter in _selectionBrowser.GetFileFiltersForSelection() )
            {
               FilterViewModel filterVm = new FilterViewModel( fileFilter, _modelSelector.RemotingClientInstance, filters, FileFilterValidated );
               filters.Add( filterVm );
            }
         }

         return filters;
      }

      /// <summary>
      /// A filter is returned only when it is valid, has no error and is not hidden. Each returned
      /// filter is produced by the view model's GetFilter.
      /// </summary>
      public List<FileFilter> GetValidFilters()
      {
         return Filters.Where( f => f.IsFilterValid && !f.HasError && !f.IsHidden )
                       .Select( f => f.GetFilter() )
                       .ToList();
      }

      private GarroTiaCommandDelegate _addFilterCommand;

      public ICommand AddFilterCommand
      {
         get
         {
            if( _addFilterCommand == null )
            {
               _addFilterCommand = new GarroTiaCommandDelegate( HistoryCommand.MassStorageFilter.ToString() );
               _addFilterCommand.ExecuteTargets += AddFileFilter;
            }

            return _addFilterCommand;
         }
      }

      /// <summary>
      /// Adds a filter view model built without a FileFilter. Whether a change event follows
      /// depends on how that new filter reports validity and errors.
      /// </summary>
      private void AddFileFilter()
      {
         Filters.Add( new FilterViewModel( _modelSelector?.RemotingClientInstance, Filters, FileFilterValidated ) );
         OnPropertyChanged( () => EditedFilter );
      }

      /// <summary>
      /// The filter argument is not used. Any validated filter raises the same editor-wide event.
      /// </summary>
      public void FileFilterValidated( FilterViewModel filter )
      {
         RaiseFilterChangedEvent();
      }

      /// <summary>
      /// An addition only ever looks at the first new item. A removal raises a change at once, and so
      /// does an added filter that is already valid.
      /// </summary>
      private void OnFiltersCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         if( e.NewItems != null )
         {
            FilterViewModel filter = (FilterViewModel)e.NewItems[0];

            if( !filter.IsFilterValid || filter.HasError )
            {
               return;
            }

            RaiseFilterChangedEvent();
         }

         if( e.OldItems != null )
         {
            RaiseFilterChangedEvent();
            OnPropertyChanged( () => EditedFilter );
         }
      }

      protected virtual void RaiseFilterChangedEvent()
      {
         FilterChangedEvent?.Invoke( this, EventArgs.Empty );
      }

      /// <summary>
      /// Validates filters in list order and stops at the first one that fails, so filters after it
      /// are not validated on that call. An empty list returns true.
      /// </summary>
      public bool AllFiltersValid()
      {
         foreach( FilterViewModel filterViewModel in Filters )
         {
            filterViewModel.ValidateFilter();

            if( !filterViewModel.IsFilterValid || filterViewModel.HasError )
            {
               return false;
            }
         }

         return true;
      }
   }
}
