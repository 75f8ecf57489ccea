/*
 * Drives a resizable dialog for browsing one snapshot of a save set and restoring chosen items
 * from it. Construction builds an explorer view plus lists of excluded and not-saved items, and
 * ReloadItems rebuilds them the same way. The Restore button's command runs only when a file is
 * selected, CanModify allows Restore, the explorer counts files and the selection is not empty.
 * Running it collects restore parameters in a second dialog, launches the restore and raises
 * CloseRequested with true. Closing the dialog disposes the explorer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GarroTia.Common;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.ViewModel.Common;
using GarroTia.ViewModel.Common.Explorer;
using RalneFen.ViewModel.Models;

namespace RalneFen.ViewModel
{
  public class SaveSetBrowserViewModel : ViewModelBase, IDialogViewModel, IDialogWindowController
  {
    private GarroTia.ViewModel.Common.Explorer.ExplorerViewModelBase _explorerViewModel;

    private readonly SaveSetViewModel _saveSet;
    private readonly IViewModelSelector _modelSelector;
    private GarroTia.ViewModel.Common.GarroTiaCommandDelegate _restoreNowCommand;
    private GarroTia.ViewModel.Common.GarroTiaCommandDelegate _cancelCommand;
    private bool _isFileSelected;

    private double _width = 840;
    private double _height = 600;

    /// <summary>
    /// The snapshot goes straight into the field, bypassing the SelectedSnapshot setter, so no
    /// download happens here. It must be stored before InitSaveSetBrowserViewModel, because the
    /// not-saved lists are read for that snapshot.
    /// </summary>
    public SaveSetBrowserViewModel(IViewModelSelector modelSelector, SaveSetViewModel saveSet, SnapshotElement selectedSnapshot)
    {
      _modelSelector = modelSelector;
      _saveSet = saveSet;
      _selectedSnapshot = selectedSnapshot;

      InitSaveSetBrowserViewModel();

      // The Restore button shares RestoreNowCommand. The cancel button has no command and relies
      // on DialogResult false with IsCancel.
      Buttons = new DialogButton[] {
        new DialogButton {
          Text = Strings.restore,
          IsDefault = true,
          Command = RestoreNowCommand,
        },
        new DialogButton {
          Text = Strings.messageBox_cancel,
          DialogResult = false,
          IsCancel = true,
        },
      };
    }

    /// <summary>
    /// Any previous explorer is disposed before replacement, so ReloadItems can repeat this. The
    /// new explorer must be assigned first, because GetExclusionItems and GetNotSavedItems create
    /// their view models through _explorerViewModel.
    /// </summary>
    private void InitSaveSetBrowserViewModel()
    {
      if (ExplorerView != null)
        ExplorerView.Dispose();

      ExplorerView = new ExplorerViewModelBase(_saveSet.RemotingSaveSet, _modelSelector, SelectedSnapshot, null);
      Exclusions = GetExclusionItems();
      ErrorItems = GetNotSavedItems();
      // ClearSelection replaces the selection with an empty collection only when the new explorer
      // already has one.
      ClearSelection();
      ExplorerView.FileStatistics.IsVisible = false;
      ExplorerView.FilterEditor.IsVisible = false;
    }

    /// <summary>
    /// The command is built once, on first access. A missing FileStatistics falls back to a count
    /// of 0, which disables it. A null Selection makes the last comparison true, so only a
    /// selection with a count of zero blocks it.
    /// </summary>
    public ICommand RestoreNowCommand => _restoreNowCommand ?? (_restoreNowCommand =
      new GarroTia.ViewModel.Common.GarroTiaCommandDelegate(HistoryCommand.Restore.ToString(), IgnoreCheckConnetion) {
        CanExecuteTargets = () => IsFileSelected && _saveSet.CanModify(UserActionType.Restore, false) && ((ExplorerView?.FileStatistics?.TotalCount ?? 0) > 0) && ExplorerView?.Selection?.Count != 0,
        ExecuteTargets = DoRestore
      });

    private bool IgnoreCheckConnetion()
    {
      return _saveSet.IgnoreCheckConnetion();
    }

    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand
                                     = new GarroTia.ViewModel.Common.GarroTiaCommandDelegate { ExecuteTargets = CancelView });

    public List<GarroTia.ViewModel.Common.Explorer.FileSystemViewModel> Exclusions { get; private set; }
    public List<GarroTia.ViewModel.Common.Explorer.FileSystemViewModel> ErrorItems { get;private set; }

    public SnapshotElement SelectedSnapshot
    {
      get { return _selectedSnapshot; }
      // A non-null snapshot must download first. If DownloadSnapshot returns false, no
      // notification is raised now, and the old value is put back later through the dispatcher.
      // Null skips the download and is accepted, and setting the same value does nothing.
      set
      {
        if(_selectedSnapshot != value)
        {
          var oldSelection = _selectedSnapshot;
          _selectedSnapshot = value;
          if (value != null) {
            if (!CurrentSaveSet.DownloadSnapshot(_selectedSnapshot, true)) {
              // Until this queued callback runs, _selectedSnapshot still holds the rejected value;
              // the callback restores the old snapshot and then announces the change.
              Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                _selectedSnapshot = oldSelection;
                OnPropertyChanged("SelectedSnapshot");
              }));
              return;
            }
          }

          OnPropertyChanged("SelectedSnapshot");
        }
      }
    }

    SnapshotElement _selectedSnapshot;

    public bool IsFileSelected
    {
      get { return _isFileSelected; }
      set { SetProperty(ref _isFileSelected, value, "IsFileSelected"); }
    }

    public ExplorerViewModelBase ExplorerView
    {
      get { return _explorerViewModel; }
      set
      {
        SetProperty(ref _explorerViewModel, value, "ExplorerView");
      }
    }

    public SaveSetViewModel CurrentSaveSet
    {
      get { return _saveSet; }
    }

     /// <summary>
     /// Excluded files and excluded groups become view models through the current explorer. Union
     /// merges them and drops duplicates under the view models' default equality.
     /// </summary>
     private List<FileSystemViewModel> GetExclusionItems()
    {
      var fileExclusions = from item in (_saveSet.RemotingSaveSet).GetExcludedItems()
        select _explorerViewModel.CreateFileViewModel(item);

      var groupExclusions = from item in _saveSet.RemotingSaveSet.GetExcludedGroups() select _explorerViewModel.CreateGroupViewModel(item);

      return new List<FileSystemViewModel>(fileExclusions.Union<FileSystemViewModel>(groupExclusions));
    }

    /// <summary>
    /// Mirrors GetExclusionItems, but it takes items and groups not saved in SelectedSnapshot.
    /// </summary>
    private List<FileSystemViewModel> GetNotSavedItems()
    {
      var fileExclusions = from item in _saveSet.RemotingSaveSet.GetNotSavedItems(SelectedSnapshot) select _explorerViewModel.CreateFileViewModel(item);

      var groupExclusions = from item in _saveSet.RemotingSaveSet.GetNotSavedGroups(SelectedSnapshot) select _explorerViewModel.CreateGroupViewModel(item);

      return new List<FileSystemViewModel>(fileExclusions.Union<FileSystemViewModel>(groupExclusions));
    }

    private void ClearSelection()
    {
      if (ExplorerView.Selection == null)
        return;

      ExplorerView.Selection = new System.Collections.ObjectModel.ObservableCollection<ISelectionItem>();
    }

    /// <summary>
    /// Restore is refused with a message while a transfer is active or pending. The parameters
    /// dialog learns whether the save set is file-type and whether a selected custom-application
    /// entry is unknown to the client. A false result from that dialog aborts the restore.
    /// </summary>
    private void DoRestore()
    {
      if (_modelSelector.CheckActiveOrPendingTransfer())
      {
        GetService<IDialogService>().ShowMessage(Strings.unavailable_during_transfer);
        return;
      }

      var dialog = GetService<IDialogService>();

      var restoreParametersView = new RestoreParamsViewModel(_modelSelector, CurrentSaveSet.SaveSetType == SaveSetType.File, IsCustomApplicationDeleted());
      if (dialog.Show(restoreParametersView) == false)
        return;

      // IsManualPath is true only for CustomLocation, yet the custom path is passed to
      // LaunchRestore in either case. The options capture the explorer's current selection.
      var options = new RestoreOptions {
        IsManualPath = restoreParametersView.RestoreLocationType == RestoreLocationType.CustomLocation,
        RestoreRule = restoreParametersView.RestoreRule,
        SnapshotId = SelectedSnapshot.Id,
        IsDisconnected = SelectedSnapshot.IsDisconnected,
        SnapshotHash = SelectedSnapshot.Hash,
        Selection = ExplorerView.Selection
      };
      var customPath = restoreParametersView.CustomRestoreLocation;
      _saveSet.LaunchRestore(true, customPath, options);

      OnCloseRequested(true);
    }

    /// <summary>
    /// A loading handle is opened for the path in the selected snapshot, and one GetNextGroupItems
    /// batch is fetched. The finally block releases the handle even if the fetch throws.
    /// </summary>
    private IEnumerable<GroupItem> GetGroups(string path)
    {
      var remSaveSet = CurrentSaveSet.RemotingSaveSet;
      var nHandle = remSaveSet.StartLoadingGroup(path, SelectedSnapshot, null);
      try
      {
        return remSaveSet.GetNextGroupItems(nHandle, 0);
      }
      finally
      {
        remSaveSet.StopLoadingGroup(nHandle);
      }
    }

    /// <summary>
    /// Returns true at the first entry that is both Selected and given a null result by
    /// GetCustomApplication. An empty selection list gives false.
    /// </summary>
    private bool IsCustomApplicationDeleted()
    {
      foreach (var filerestore in GetCustomAppliSelection())
      {
        if ((null == _modelSelector.RemotingClientInstance.GetCustomApplication(filerestore.ItemPath)) && filerestore.State == SelectionItemState.Selected)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Each application under the "Custom Applications" group contributes its child groups, each
    /// carrying its own selection state. An application with no child groups contributes itself.
    /// For example, two applications, one with three children and one with none, yield 4 items from
    /// 3 GetGroups calls.
    /// </summary>
    private IList<ISelectionItem> GetCustomAppliSelection()
    {
      var retVal = new List<ISelectionItem>();

      foreach (var app in GetGroups("Custom Applications"))
      {
        var appRootGroups = GetGroups(app.VirtualPath).ToArray();
        if (appRootGroups.Any())
        {
          foreach (var group in appRootGroups)
          {
            retVal.Add(new SelectionItem
            {
              ItemPath = group.VirtualPath,
              Type = FileAttributeType.VirtualCustomApplication,
              State = group.SelectionState
            });
          }
        }
        else
        {
          retVal.Add(new SelectionItem
          {
            ItemPath = app.VirtualPath,
            Type = FileAttributeType.VirtualCustomApplication,
            State = app.SelectionState
          });
        }
      }

      return retVal;
    }


    /// <summary>
    /// Exclusions is a list once construction completes, because GetExclusionItems always returns a
    /// new list.
    /// </summary>
    public bool CanShowExclusions { get { return Exclusions.Any(); } }

    /// <summary>
    /// This builds a fresh explorer, new exclusion and not-saved lists for the current
    /// SelectedSnapshot, and an empty selection.
    /// </summary>
    public void ReloadItems()
    {
      InitSaveSetBrowserViewModel();
    }

    private void CancelView()
    {
      OnCloseRequested(false);
    }

    #region IDialogViewModel

    public string DialogTitle { get { return string.Format("{0} - {1}", Strings.browseSaveSet_title, _saveSet.SaveSetName); } }
    public IEnumerable<object> Buttons { get; private set; }

    #endregion //IDialogViewModel

    #region IDialogWindowController

    public void OnShow()
    {
    }

    public void OnClose(bool? result)
    {
      _explorerViewModel.Dispose();
    }

    public void OnClosing(CancelEventArgs e, bool? result)
    {
    }

    /// <summary>
    /// The handler is copied to a local first, so an unsubscribe between the null check and the
    /// call cannot leave a null delegate.
    /// </summary>
    protected virtual void OnCloseRequested(bool? dialogResult)
    {
      var handler = CloseRequested;
      if (handler != null)
        handler(this, new CloseRequestedEventArgs(dialogResult));
    }

    public event EventHandler<CloseRequestedEventArgs> CloseRequested;

    #endregion //IDialogWindowController

    #region IDialogWindowProperties

    public bool CanResize { get { return true; } }
    public bool CanClose { get { return true; } }
    public bool CanMaximize { get { return true; } }
    public bool CanMinimize { get { return false; } }


    /// <summary>
    /// Unlike the SetProperty-based properties, this setter raises PropertyChanged even when the
    /// value is unchanged.
    /// </summary>
    public double Width
    {
      get { return _width; }
      set
      {
        _width = value;
        OnPropertyChanged("Width");
      }
    }

    public double MinWidth { get { return 800; } }
    public double MaxWidth { get { return double.PositiveInfinity; } }


    public double Height
    {
      get { return _height; }
      set
      {
        _height = value;
        OnPropertyChanged("Height");
      }
    }

    public double MinHeight { get { return 600; } }
    public double MaxHeight { get { return double.PositiveInfinity; } }

    /// <summary>
    /// The list is static, so all instances share and observe the same six widths.
    /// </summary>
    public static System.Collections.ObjectModel.ObservableCollection<double> ColumnWidths { get; } = new System.Collections.ObjectModel.ObservableCollection<double> { 25, 200, 75, 150, 50, 150 };
    #endregion
  }
}
