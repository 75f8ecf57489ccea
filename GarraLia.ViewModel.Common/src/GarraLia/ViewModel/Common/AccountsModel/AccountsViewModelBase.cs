/*
 * Builds and manages the list of computers registered to the signed-in account, as reported by the
 * remoting client. Init must run first: it fills AccountDataViewModels from the server, marks as
 * current the entry whose Address equals this machine's motherboard serial, and wires each entry's
 * selection event so that only one entry stays selected. TestAccount then uses that list to choose
 * the first view to open, registering or re-associating this machine when it is not in the list.
 * AddComputer, DeleteComputer and SetSelectedComputer change the server record and the local list
 * together, and ActionsTest recomputes the add and delete flags after every change to the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.ViewModel.Common.Data;

namespace GarraLia.ViewModel.Common.AccountsModel
{
  public class AccountsViewModelBase : ViewModelBase
  {
    /// <summary>
    /// Gives access to the remoting client and to closing the application; every server call in
    /// this class goes through it.
    /// </summary>
    public readonly IViewModelSelector ModelSelector;
    private GarroTiaCommandDelegate _deleteComputerCommand;
    private ObservableCollection<AccountDataViewModel> _accountDataViewModels;
    /// <summary>
    /// Both flags start true so the view is usable before ActionsTest first runs.
    /// </summary>
    private bool _isAddEnabled = true;
    private bool _isDeleteEnabled = true;

    public AccountsViewModelBase(IViewModelSelector modelSelector)
    {
      ModelSelector = modelSelector;
    }

    /// <summary>
    /// Rebuilds the list from scratch and replaces the collection, so bound views get a property
    /// change rather than item changes. Any failure shows the error and closes the application,
    /// because the other methods expect the list to exist.
    /// </summary>
    public void Init()
    {
      try
      {
        using (GetService<ICursorService>().ShowWaitCursor())
        {
          var computers = ModelSelector.RemotingClientInstance.GetListComputers();
          var maxSpace = ModelSelector.RemotingClientInstance.UserInfo.Storage.MaximumSpace;
          var serial = ModelSelector.RemotingClientInstance.GetMotherBoardSerial();

          AccountDataViewModels = new ObservableCollection<AccountDataViewModel>();

          foreach (ComputerElement computerElement in computers)
          {
            SaveSetElement saveSetsForComputer = null;

            // A failure while reading one computer's save sets is swallowed so that the computer
            // still appears, with a null SaveSetElement. Only the first save set returned is kept.
            try
            {
              saveSetsForComputer = ModelSelector.RemotingClientInstance.GetSaveSetsForComputer(computerElement.Id).FirstOrDefault();
            }
            catch (Exception)
            {
              // ignored
            }

            // Address holds the serial the computer was registered with, so a case-insensitive
            // comparison with this machine's serial is what marks the current entry.
            var account = new AccountDataViewModel(ModelSelector)
            {
              AccountName = computerElement.Name,
              Id = computerElement.Id,
              IsSelected = false,
              Address = computerElement.Address,
              MaxSpace = maxSpace,
              IsCurrent = serial.Equals(computerElement.Address, StringComparison.InvariantCultureIgnoreCase),
              SaveSetElement = saveSetsForComputer
            };
            // Percent of the quota in use: MaxSpace is divided by 100 first, then Size is divided
            // by that result. For example, MaxSpace 2000 and Size 500 give 500 / 20 = 25. A zero
            // or negative quota gives 0.
            account.PercentSpace = maxSpace <= 0 ? 0 : Convert.ToInt32(account.Size / (maxSpace / 100L));
            // Subscribing here lets SelectionChanged clear the other entries whenever this one
            // raises its selection event.
            account.OnSelectionChanged += SelectionChanged;
            AccountDataViewModels.Add(account);
          }

          ActionsTest();
        }
      }
      catch (Exception ex)
      {
        GetService<IDialogService>().ShowError(ex);
        ModelSelector.CloseApp(WindowCloseAction.Normal);
      }
    }

    /// <summary>
    /// Decides which view to open after connecting. It returns MenuItems.None when it has closed
    /// the application instead. If the account has no computers, it registers this machine under
    /// its machine name and goes to the dashboard.
    /// </summary>
    public MenuItems TestAccount()
    {
      try
      {
        var dialogService = GetService<IDialogService>();
        string serial = ModelSelector.RemotingClientInstance.GetMotherBoardSerial();

        if (AccountDataViewModels.Count == 0)
        {
          AddComputer(Environment.MachineName, serial);
          // AddComputer appends to the list, so on success the new entry is at index 0.
          AccountDataViewModels[0].IsSelected = true;
          return MenuItems.DashboardView;
        }

        IRemotingLocalApplicationPref localApplicationPref = ModelSelector.RemotingClientInstance.LocalApplicationPref;

        AccountDataViewModel account = AccountDataViewModels.FirstOrDefault(data => data.IsCurrent);
        // No entry matches this machine's serial. Multi-seat configurations go to the computer
        // park view. An install that is already configured shows that its computer was deleted and
        // closes. Otherwise the user may reattach the first computer on the account to this
        // machine.
        if (account == null)
        {
          if (ModelSelector.RemotingClientInstance.GetSoftwareConfiguration().IsMultiPoste)
          {
            return MenuItems.ComputerParkView;
          }

          if (localApplicationPref.IsConfigured)
          {
            dialogService.ShowMessage(Strings.account_msgDeletedComputer,
                              Strings.account_msgNotReconizeTitle,
                              MessageBoxButton.OK,
                              MessageType.Error);

            ModelSelector.CloseApp(WindowCloseAction.Normal);
            return MenuItems.None;
          }

          if (dialogService.ShowMessage(Strings.account_msgReAssociateComputer,
                                        Strings.account_msgNotReconizeTitle,
                                        MessageBoxButton.OKCancel,
                                        MessageType.Exclamation) == MessageBoxResult.Cancel)
          {
            ModelSelector.CloseApp(WindowCloseAction.Normal);
            return MenuItems.None;
          }

          account = AccountDataViewModels[0];
          // Rebinds the first account on the server to this machine's name and serial, then marks
          // it current locally.
          ModelSelector.RemotingClientInstance.UpdateComputer(account.Id, Environment.MachineName, serial, false);
          account.IsCurrent = true;
        }

        account.IsSelected = true;

        // An account with no save sets gets a default remote save set of type AllDomain, named
        // after the account, before the dashboard opens.
        if (!ModelSelector.RemotingClientInstance.GetSaveSets(localApplicationPref.IsConfigured).Any())
        {
          ModelSelector.RemotingClientInstance.CreateSaveSetForComputer(account.AccountName, false, SaveSetStorageType.Remote, String.Empty, SaveSetType.AllDomain);
          return MenuItems.DashboardView;
        }

        // Restore is offered only on an install that is not yet configured and whose account
        // already holds files.
        if (localApplicationPref.IsConfigured || account.FileCount == 0)
        {
          return MenuItems.DashboardView;
        }

        if (dialogService.ShowMessage(Strings.reinstall_restore_data,
                                      Strings.connection_title_backupaccount,
                                      MessageBoxButton.YesNo,
                                      MessageType.Question) == MessageBoxResult.Yes)
        {
          return MenuItems.RestoreView;
        }

        return MenuItems.DashboardView;
      }
      catch (Exception ex)
      {
        GetService<IDialogService>().ShowError(ex);
        ModelSelector.CloseApp(WindowCloseAction.Normal);
        return MenuItems.None;
      }
    }

    /// <summary>
    /// Keeps a single selection. When any entry raises its selection event, every other entry is
    /// deselected. The sender's own new state is not checked.
    /// </summary>
    private void SelectionChanged(object sender, EventArgs e)
    {
      var dataViewModel = sender as AccountDataViewModel;
      if (dataViewModel == null)
      {
        return;
      }

      foreach (AccountDataViewModel accountDataViewModel in AccountDataViewModels)
      {
        if (accountDataViewModel != dataViewModel)
        {
          accountDataViewModel.IsSelected = false;
        }
      }
    }

    #region properties

    public ObservableCollection<AccountDataViewModel> AccountDataViewModels
    {
      get { return _accountDataViewModels; }
      set
      {
        SetProperty(ref _accountDataViewModels, value, "AccountDataViewModels");
      }
    }

    #endregion properties

    /// <summary>
    /// Uses the empty-list help text when IsDeleteEnabled is false, which ActionsTest sets when the
    /// list is empty. IsDeleteEnabled's setter raises the change notification for this property.
    /// </summary>
    public string HelpText
    {
      get
      {
        return IsDeleteEnabled ? Strings.txt_help_accountview : Strings.txt_help_accountviewEmpty;
      }
    }

    public bool IsAddEnabled
    {
      get { return _isAddEnabled; }
      set { SetProperty(ref _isAddEnabled, value, "IsAddEnabled"); }
    }

    public bool IsDeleteEnabled
    {
      get { return _isDeleteEnabled; }
      set
      {
        SetProperty(ref _isDeleteEnabled, value, "IsDeleteEnabled", "HelpText");
      }
    }

    /// <summary>
    /// Registers a new computer on the server and adds it to the list as both selected and current.
    /// It returns false without calling the server when the serial or the name is already in the
    /// list, compared ignoring case. It also returns false on any exception, without showing the
    /// error.
    /// </summary>
    public bool AddComputer(string computerName, string serial)
    {
      try
      {
        var dialogService = GetService<IDialogService>();
        if (AccountDataViewModels.Any(el => el.Address.Equals(serial, StringComparison.InvariantCultureIgnoreCase)))
        {
          dialogService.ShowMessage(Strings.account_computerExist,
                                    ModelSelector.RemotingClientInstance.ProductName,
                                    MessageBoxButton.OK,
                                    MessageType.Exclamation);
          return false;
        }

        if (AccountDataViewModels.Any(el => el.AccountName.Equals(computerName, StringComparison.InvariantCultureIgnoreCase)))
        {
          dialogService.ShowMessage(Strings.account_computerNameExist,
                                    ModelSelector.RemotingClientInstance.ProductName,
                                    MessageBoxButton.OK,
                                    MessageType.Exclamation);
          return false;
        }

        using (GetService<ICursorService>().ShowWaitCursor())
        {
          ComputerElement computer = ModelSelector.RemotingClientInstance.CreateComputer(computerName, serial);
          long maxSpace = ModelSelector.RemotingClientInstance.UserInfo.Storage.MaximumSpace;
          // Every new computer gets a default remote save set. The local entry starts with an
          // empty SaveSetElement rather than one read back from the server.
          ModelSelector.RemotingClientInstance.CreateSaveSetForComputer(computer.Name, false, SaveSetStorageType.Remote, String.Empty, SaveSetType.AllDomain);
          AccountDataViewModel account = new AccountDataViewModel(ModelSelector)
                                           {
                                             AccountName = computer.Name,
                                             Id = computer.Id,
                                             IsSelected = false,
                                             Address = computer.Address,
                                             MaxSpace = maxSpace,
                                             IsCurrent = true,
                                             SaveSetElement = new SaveSetElement()
                                           };
          account.PercentSpace = maxSpace <= 0 ? 0 : Convert.ToInt32(account.Size / (maxSpace / 100L));
          account.OnSelectionChanged += SelectionChanged;
          // Selecting the entry after subscribing makes SelectionChanged deselect every other
          // entry.
          account.IsSelected = true;
          AccountDataViewModels.Add(account);
          ActionsTest();
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    #region Delete Computer Actions

    /// <summary>
    /// Created once, on first read. The command can execute only while some entry is selected, and
    /// CheckConnection is set on it.
    /// </summary>
    public ICommand DeleteComputerCommand
    {
      get
      {
        if (_deleteComputerCommand == null)
        {
          _deleteComputerCommand = new GarroTiaCommandDelegate(HistoryCommand.DeleteComputer.ToString())
                                     {
                                       CheckConnection = true
                                     };
          _deleteComputerCommand.ExecuteTargets += DeleteComputer;
          _deleteComputerCommand.CanExecuteTargets += () => SelectedItem != null;
        }
        return _deleteComputerCommand;
      }
    }

    /// <summary>
    /// Deletes the selected computer after two Yes confirmations, first on the server and then from
    /// the list. A server failure is shown as an error and leaves the list unchanged.
    /// </summary>
    public void DeleteComputer()
    {
      try
      {
        var dialogService = GetService<IDialogService>();
        string message = String.Format(Strings.account_deleteInfo, SelectedItem.AccountName);
        if (dialogService.ShowMessage(message,
                    Strings.account_deleteBox,
                    MessageBoxButton.YesNo,
                    MessageType.Exclamation) != MessageBoxResult.Yes)
        {
          return;
        }

        if (dialogService.ShowMessage(Strings.msg_deleteComputer_reconfirm,
                                    Strings.account_deleteBox,
                                    MessageBoxButton.YesNo,
                                    MessageType.Exclamation) != MessageBoxResult.Yes)
        {
          return;
        }

        using (GetService<ICursorService>().ShowWaitCursor())
        {
          ModelSelector.RemotingClientInstance.DeleteComputer(SelectedItem.Id);
          AccountDataViewModels.Remove(SelectedItem);
          ActionsTest();
        }
      }
      catch (Exception ex)
      {
        GetService<IDialogService>().ShowError(ex);
      }
    }

    #endregion Delete Computer Actions

    /// <summary>
    /// Binds the selected entry to this machine's serial. If the entry already has this serial, the
    /// server update still runs with no prompt; otherwise the user must answer OK first. Returns
    /// false when nothing is selected, when the user cancels, or when a call throws.
    /// </summary>
    public bool SetSelectedComputer()
    {
      try
      {
        var dialogService = GetService<IDialogService>();
        if (SelectedItem == null)
        {
          dialogService.ShowMessage(Strings.account_errorSelect,
                                    ModelSelector.RemotingClientInstance.ProductName,
                                    MessageBoxButton.OK,
                                    MessageType.Exclamation);
          return false;
        }

        string serial = ModelSelector.RemotingClientInstance.GetMotherBoardSerial();

        if (!SelectedItem.Address.Equals(serial, StringComparison.InvariantCultureIgnoreCase))
        {
          if (dialogService.ShowMessage(Strings.account_replaceBox,
                                        ModelSelector.RemotingClientInstance.ProductName,
                                        MessageBoxButton.OKCancel,
                                        MessageType.Exclamation) != MessageBoxResult.OK)
          {
            return false;
          }

          ReplaceComputer(serial);
          return true;
        }
        ReplaceComputer(serial);

        return true;
      }
      catch (Exception ex)
      {
        GetService<IDialogService>().ShowError(ex);
        return false;
      }
    }

    /// <summary>
    /// Updates the server record of the selected entry with its current name and the given serial,
    /// passing its current flag, then mirrors the new serial and current state locally.
    /// </summary>
    private void ReplaceComputer(string serial)
    {
      ModelSelector.RemotingClientInstance.UpdateComputer(SelectedItem.Id, SelectedItem.AccountName, serial, SelectedItem.IsCurrent);
      SelectedItem.Address = serial;
      SelectedItem.IsCurrent = true;
    }

    /// <summary>
    /// Returns selected item
    /// </summary>
    public AccountDataViewModel SelectedItem
    {
      // Computed on every read from IsSelected. It returns the first selected entry, or null when
      // none is selected.
      get { return AccountDataViewModels.FirstOrDefault(data => data.IsSelected); }
    }

    /// <summary>
    /// Set visibility, enabled or not for parts of the view: add an account box, delete an account box and action items to do
    /// </summary>
    public void ActionsTest()
    {
      // Computers works
      SoftwareConfig software = ModelSelector.RemotingClientInstance.GetSoftwareConfiguration();
      // Delete is available when at least one computer exists. Add is available while the count is
      // below ComputerMax, or always when ComputerMax is null; for example, ComputerMax 3 with 3
      // computers disables add.
      IsDeleteEnabled = AccountDataViewModels.Count > 0;
      IsAddEnabled = software.ComputerMax == null || AccountDataViewModels.Count < software.ComputerMax;
    }
  }
}
