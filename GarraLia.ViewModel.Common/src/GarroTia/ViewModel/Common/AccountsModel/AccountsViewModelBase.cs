/*
 * Loads the account's computers from the remoting client into selectable rows and lets the user
 * add, delete or rebind a computer to this machine. Init must run first, because it fills
 * AccountDataViewModels, which the other members read. TestAccount then checks that list and the
 * local preferences to choose the first screen; along the way it may ask questions, create records
 * on the server or close the app. Each row's OnSelectionChanged is wired to SelectionChanged, so
 * selecting one row clears the others. After every change to the list, ActionsTest recomputes the
 * add and delete flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.ViewModel.Common.Data;
using System.Windows;
using System.Windows.Input;

namespace GarroTia.ViewModel.Common.AccountsModel
{
    /// <summary>
    /// Base for the computer-park screen; the constructor only stores the selector, and no data is
    /// loaded until Init is called.
    /// </summary>
    public class AccountsViewModelBase : ViewModelBase
    {
        #region Members

        /// <summary>
        /// Public and read-only; it is the single route to the server and shell for every member of
        /// this class.
        /// </summary>
        public readonly IViewModelSelector ModelSelector;

        /// <summary>
        /// Created on first read of DeleteComputerCommand and reused afterwards.
        /// </summary>
        private GarroTiaCommandDelegate _deleteComputerCommand;
        
        private ObservableCollection<AccountDataViewModel> _accountDataViewModels;

        /// <summary>
        /// Both flags start true and are overwritten by ActionsTest as soon as Init, AddComputer or
        /// DeleteComputer has run.
        /// </summary>
        private bool _isAddEnabled = true;
        private bool _isDeleteEnabled = true;
        #endregion

        #region Constructor

        public AccountsViewModelBase(IViewModelSelector modelSelector)
        {
            ModelSelector = modelSelector;
         }

        /// <summary>
        /// Makes three server calls, then builds a new collection with one row per computer. Any
        /// failure shows the error and closes the app with Cancel, so no partly filled screen stays
        /// open.
        /// </summary>
        public void Init()
        {
            try
            {
                // The wait cursor is disposed when the block ends, on success and on an exception
                // alike.
                using (GetService<ICursorService>().ShowWaitCursor())
                {
                    var rpcComputerList = ModelSelector.RemotingClientInstance.GetListComputers();
                    var maxSpace = ModelSelector.RemotingClientInstance.UserInfo.StorageSpace.MaximumStorageSpace; 
                    // The motherboard serial identifies this machine. A computer whose Address
                    // equals it, ignoring case, becomes the current row.
                    var serialMachine = ModelSelector.RemotingClientInstance.GetMotherBoardSerial();

                    // The collection is replaced rather than cleared, so bindings get a property
                    // change for the new instance.
                    AccountDataViewModels = new ObservableCollection<AccountDataViewModel>();

                    //on ajoute les ordis du pc courant ds les comptes
                    foreach (ComputerElement computer in rpcComputerList)
                    {
                        SaveSetElement firstSaveSet = null;
                        // Failing to read a computer's save sets is ignored. The row is then built
                        // with a null SaveSetElement instead of aborting the load.
                        try
                        {
                            firstSaveSet = ModelSelector.RemotingClientInstance.GetSaveSetsForComputer(computer.Id).FirstOrDefault();
                        }
                        catch (Exception )
                        {
                         }

                        var dvm = new AccountDataViewModel(ModelSelector)
                                      {
                                          Address = computer.Address,
                                          IsCurrent =
                                              serialMachine.Equals(computer.Address,
                                                                   StringComparison.InvariantCultureIgnoreCase),
                                          IsSelected = false,
                                          MaxSpace = maxSpace,
                                          AccountName = computer.Name,
                                          Id = computer.Id,
                                          SaveSetElement = firstSaveSet
                                      };
                        // Percentage of the storage maximum that the row uses: with maxSpace 1000
                        // and Size 250, 250 / (1000 / 100) gives 25. A maximum of zero or less
                        // gives 0 and avoids the division.
                        dvm.PercentSpace = maxSpace <=0 ? 0 : Convert.ToInt32(dvm.Size/ (maxSpace / 100));
                        // Each row reports its selection here, and SelectionChanged then deselects
                        // every other row.
                        dvm.OnSelectionChanged += SelectionChanged;

                        AccountDataViewModels.Add(dvm);
                    }
                    // Recomputes the add and delete flags from the number of rows just loaded.
                    ActionsTest();
                }
            }
            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
                // A failed load leaves the screen unusable, so the app is closed.
                ModelSelector.CloseApp(WindowCloseAction.Cancel);
            }
        }

        /// <summary>
        /// test l'état du compte pour ré-aiguiler l'utilisateur
        /// </summary>
        public MenuItems TestAccount()
        {
            #region Try

            // Decides which view to open after Init and returns it. An empty account adds and
            // selects this machine and goes to the dashboard. If this machine is not in the list,
            // a multi-computer setup goes to the computer park. If it is missing and the local
            // setup is already configured, the app closes with MenuItems.None. Otherwise, once the
            // user agrees, the first row is rebound to this machine. Then a missing save set is
            // created, and a user with existing files may choose the restore view. Any exception
            // shows the error, closes the app and returns None.
            try
            {
                var dialogService = GetService<IDialogService>();
                var serialMachine = ModelSelector.RemotingClientInstance.GetMotherBoardSerial();

                // s'il n'y a rien dans le compte, on ajoute l'utilisateur en cours
                if (AccountDataViewModels.Count == 0)
                {
                    // AccountDataViewModels[0] below relies on this call having added a row.
                    AddComputer(Environment.MachineName, serialMachine);
                    AccountDataViewModels[0].IsSelected = true;
                    return MenuItems.DashboardView;
                }

                // Local.IsConfigured is read three times below: to block reassociation, to filter
                // GetSaveSets, and to skip the restore question.
                var localPref = ModelSelector.RemotingClientInstance.ApplicationPreferences;

                //on teste si le pc est dans la liste des computers du serveur
                var computer = AccountDataViewModels.FirstOrDefault(account => account.IsCurrent);

                if (computer == null)
                {
                    if (SoftwareInfo.IsMultiPoste)
                    {
                        return MenuItems.ComputerParkView;
                    }
                    if (localPref.Local.IsConfigured)
                    {
                        dialogService.ShowMessage(
                            Strings.account_msgDeletedComputer,
                            Strings.account_msgNotReconizeTitle, MessageBoxButton.OK,
                            MessageType.Critical);

                        ModelSelector.CloseApp(WindowCloseAction.Cancel);
                        return MenuItems.None;
                    }
                    // Cancel closes the app; OK falls through to the off-line install case below.
                    if (dialogService.ShowMessage(
                            Strings.account_msgReAssociateComputer,
                            Strings.account_msgNotReconizeTitle, MessageBoxButton.OKCancel,
                            MessageType.Warning) == MessageBoxResult.Cancel)
                    {
                        ModelSelector.CloseApp(WindowCloseAction.Cancel);
                        return MenuItems.None;
                    }
                    //Dans le cas d'une instal off-line
                    computer = AccountDataViewModels[0];
                    // The first row is renamed to this machine's name and serial on the server,
                    // and then marked current locally.
                    ModelSelector.RemotingClientInstance.UpdateComputer(computer.Id, Environment.MachineName, serialMachine,
                                                                        false);
                    computer.IsCurrent = true;
                }

                // Selecting the row also runs SelectionChanged through its event, so any other
                // selected row is cleared.
                computer.IsSelected = true;

                //on crée un save set s'il n'existe pas, sauf si transfert de conf 
                var list = ModelSelector.RemotingClientInstance.GetSaveSets(localPref.Local.IsConfigured);
                // An account without save sets gets one Synthesis data save set named after the
                // computer, and the restore question is skipped.
                if (list.Any()==false)
                {
                    ModelSelector.RemotingClientInstance.CreateSaveSetForComputer(computer.AccountName, false, SaveSetStorageType.Data, string.Empty,
                                                                      SaveSetType.Synthesis);
                    return MenuItems.DashboardView;
                }
                
                // There is nothing to offer for restore when the setup is already configured or
                // the computer has zero files.
                if (localPref.Local.IsConfigured || computer.FileCount == 0)
                {
                    return MenuItems.DashboardView;
                }
                
                // Yes sends the user to the restore view; No, like the earlier branches, goes to
                // the dashboard.
                if (dialogService.ShowMessage(Strings.reinstall_restore_data,
                                               Strings.connection_title_backupaccount, MessageBoxButton.YesNo,
                                               MessageType.Question) == MessageBoxResult.Yes)
                {
                    return MenuItems.RestoreView;
                }

                return MenuItems.DashboardView;
            }
            #endregion

            #region Catch

            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
                ModelSelector.CloseApp(WindowCloseAction.Cancel);
                return MenuItems.None;
            }
            #endregion
        }

        /// <summary>
        /// Gère la selection d'une ligne
        /// </summary>
        private void SelectionChanged(object sender, EventArgs e)
        {
            // Called with the row whose selection changed. If the sender is not a row, nothing
            // happens.
            var dataViewModel = sender as AccountDataViewModel;
            if (dataViewModel == null)
                return;
            foreach (AccountDataViewModel accountDataViewModel in AccountDataViewModels)
            {
                // The sender itself is left as it is, so selecting row B after row A leaves only B
                // selected.
                if (accountDataViewModel != dataViewModel)
                    accountDataViewModel.IsSelected = false;
            }
        }
        #endregion
        #region Public Accounts

        /// <summary>
        /// Null until Init assigns a new collection.
        /// </summary>
        public ObservableCollection<AccountDataViewModel> AccountDataViewModels
        {
            get { return _accountDataViewModels; }
            set { SetProperty(ref _accountDataViewModels, value, "AccountDataViewModels"); }
        }

        public string HelpText
        {
            get
            {
                // An empty list, where delete is disabled, uses the help text for an empty
                // account.
                return IsDeleteEnabled == false ? Strings.txt_help_accountviewEmpty : Strings.txt_help_accountview;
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
            // Also raises HelpText, because HelpText is computed from IsDeleteEnabled.
            set { SetProperty(ref _isDeleteEnabled, value, "IsDeleteEnabled", "HelpText"); }
        }
        #endregion

        #region Public Actions

        /// <summary>
        /// Refuses a serial or a name that is already in the list, comparing without case, and
        /// shows a warning and returns false. Otherwise it creates the computer and one Synthesis
        /// data save set on the server, then appends a row that is current and selected. Any
        /// exception returns false with no message.
        /// </summary>
        public bool AddComputer(string computerName, string serial)
        {
            #region Try

            try
            {
                var dialogService = GetService<IDialogService>();
                if (AccountDataViewModels.Any(el => el.Address.Equals(serial, StringComparison.InvariantCultureIgnoreCase)))
                {
                    dialogService.ShowMessage(Strings.account_computerExist, ModelSelector.RemotingClientInstance.ProductName, MessageBoxButton.OK,
                                              MessageType.Warning);
                    return false;
                }
                if (AccountDataViewModels.Any(el=>el.AccountName.Equals(computerName,StringComparison.InvariantCultureIgnoreCase)))
                {
                    dialogService.ShowMessage(Strings.account_computerNameExist, ModelSelector.RemotingClientInstance.ProductName, MessageBoxButton.OK,
                                              MessageType.Warning);
                    return false;
                }
                using (GetService<ICursorService>().ShowWaitCursor())
                {
                    // The row is built from the server's result, not from the arguments, so the
                    // name and address are the values stored on the server.
                    var result = ModelSelector.RemotingClientInstance.CreateComputer(computerName, serial);
                    var maxSpace = ModelSelector.RemotingClientInstance.UserInfo.StorageSpace.MaximumStorageSpace;
                    ModelSelector.RemotingClientInstance.CreateSaveSetForComputer(result.Name, false, SaveSetStorageType.Data, string.Empty, SaveSetType.Synthesis);
                    //on ajoute le pc ajouté ds la bdd
                    var dvm = new AccountDataViewModel(ModelSelector)
                    {
                        AccountName = result.Name,
                        Id = result.Id,
                        IsSelected = false,
                        Address = result.Address,
                        MaxSpace = maxSpace,
                        IsCurrent = true,
                        SaveSetElement = new SaveSetElement(),
                    };
                    dvm.PercentSpace = maxSpace <= 0 ? 0 : Convert.ToInt32(dvm.Size/ (maxSpace / 100));
                    dvm.OnSelectionChanged += SelectionChanged;
                    dvm.IsSelected = true;
                    AccountDataViewModels.Add(dvm);
                    // Once the count reaches ComputerMax, this turns IsAddEnabled off.
                    ActionsTest();
                }
                return true;
            }

            #endregion

            #region Catch

            catch (Exception)
            {
                return false;
            }

            #endregion
        }

        /// <summary>
        /// Created once with CheckConnection set. It can run only while a row is selected, because
        /// DeleteComputer reads SelectedItem.
        /// </summary>
        public ICommand DeleteComputerCommand
        {
            get
            {
                if (_deleteComputerCommand == null)
                {
                    _deleteComputerCommand = new GarroTiaCommandDelegate(HistoryCommand.Account_DeleteComputer.ToString())
                                                 {
                                                     CheckConnection = true,
                                                 };

                    _deleteComputerCommand.ExecuteTargets += DeleteComputer;

                    _deleteComputerCommand.CanExecuteTargets += () => SelectedItem != null;
                }
                return _deleteComputerCommand;
            }
        }

        /// <summary>
        /// Delete computer logic (delete)
        /// </summary>
        public void DeleteComputer()
        {
            #region Try

            // Needs two Yes answers before anything is deleted. The server delete runs before the
            // local removal, so if it throws, the row stays and only the error is shown.
            try
            {
                var dialogService = GetService<IDialogService>();
                string displayedQuestion = string.Format(Strings.account_deleteInfo, SelectedItem.AccountName);
                if (
                    dialogService.ShowMessage(displayedQuestion, Strings.account_deleteBox, MessageBoxButton.YesNo,
                                              MessageType.Warning) != MessageBoxResult.Yes)
                    return;
                if (
                    dialogService.ShowMessage(Strings.msg_deleteComputer_reconfirm, Strings.account_deleteBox,
                                              MessageBoxButton.YesNo,
                                              MessageType.Warning) != MessageBoxResult.Yes)
                    return;

                using (GetService<ICursorService>().ShowWaitCursor())
                {
                    ModelSelector.RemotingClientInstance.DeleteComputer(SelectedItem.Id);
                    AccountDataViewModels.Remove(SelectedItem);
                    // Removing the last row makes IsDeleteEnabled false, which also switches
                    // HelpText.
                    ActionsTest();
                }
            }

            #endregion

            #region Catch

            catch (Exception ex)
            {
                GetService<IDialogService>().ShowError(ex);
            }
            #endregion
        }

        /// <summary>
        /// Binds the selected row to this machine's serial and returns true. If no row is selected,
        /// it warns and returns false. If the row belongs to another serial, the user must confirm
        /// with OK first. A row that already matches is revalidated through the same
        /// ReplaceComputer call. Exceptions are shown and return false.
        /// </summary>
        public bool SetSelectedComputer()
        {
            #region Try

            try
            {
                var dialogService = GetService<IDialogService>();
                if (SelectedItem == null)
                {
                    dialogService.ShowMessage(Strings.account_errorSelect, ModelSelector.RemotingClientInstance.ProductName,
                                              MessageBoxButton.OK, MessageType.Warning);
                    return false;
                }
                var id = ModelSelector.RemotingClientInstance.GetMotherBoardSerial();
                if (SelectedItem.Address.Equals(id, StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    if (dialogService.ShowMessage(Strings.account_replaceBox,
                                                  ModelSelector.RemotingClientInstance.ProductName, MessageBoxButton.OKCancel,
                                                  MessageType.Warning) != MessageBoxResult.OK)
                    {
                        return false;
                    }
                    ReplaceComputer(id); //on a cliqué ok on modifie le dvm
                    return true;
                }
                ReplaceComputer(id); //revalidage d'un compte existant
                return true;
            }

            #endregion

            #region Catch

            catch (Exception x)
            {
                GetService<IDialogService>().ShowError(x);
                return false;
            }

            #endregion
        }

        /// <summary>
        /// The server update gets the row's IsCurrent value as it was before the change. Only after
        /// that call are the local Address and IsCurrent updated, so a server failure leaves the
        /// row unchanged.
        /// </summary>
        private void ReplaceComputer(string serial)
        {
            // MAJ de l'objet dvm dans la liste des comptes
            ModelSelector.RemotingClientInstance.UpdateComputer(SelectedItem.Id, SelectedItem.AccountName, serial,
                                                                SelectedItem.IsCurrent);
            SelectedItem.Address = serial;
            SelectedItem.IsCurrent = true;
        }

        /// <summary>
        /// Worked out on each read as the first row with IsSelected set, or null if none is. It
        /// throws if Init has not yet created the collection.
        /// </summary>
        public AccountDataViewModel SelectedItem
        {
            get
            {
                return AccountDataViewModels.FirstOrDefault(data => data.IsSelected);
            }
        }
        #endregion
        /// <summary>
        /// Delete needs at least one row. Add is allowed when ComputerMax is null, meaning no
        /// limit, or when the count is below it: with ComputerMax 3, two rows allow adding and
        /// three do not.
        /// </summary>
        public void ActionsTest()
        {
            IsDeleteEnabled = AccountDataViewModels.Count > 0;
            IsAddEnabled = SoftwareInfo.SoftwareConfig.ComputerMax == null ||
                           AccountDataViewModels.Count < SoftwareInfo.SoftwareConfig.ComputerMax;
        }
    }
}
