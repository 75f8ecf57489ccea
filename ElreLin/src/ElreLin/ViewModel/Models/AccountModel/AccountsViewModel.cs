/*
 * Account-selection dialog that reuses the shared account list and adds window sizing, one default
 * confirming button and an add-computer command. Confirming the dialog runs AccessAccount from
 * OnClosing. The base class resolves the chosen computer, and the account is tested and the window
 * allowed to close only when that succeeds with a row selected. Any failure keeps the dialog open
 * and clears the row's selection, and exceptions are shown through the dialog service instead of
 * escaping. Width and Height are bindable and raise change notifications, while the Min, Max and
 * Can properties are fixed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.AccountsModel;

namespace ElreLin.ViewModel.Models.AccountModel
{
    public class AccountsViewModel : AccountsViewModelBase, IDialogViewModel, IDialogWindowController
    {
        /// <summary>
        /// The starting size of 800 by 450 already meets the 800 by 330 minimums declared below.
        /// </summary>
        private double _width = 800;
        private double _height = 450;
        public AccountsViewModel(IViewModelSelector modelSelector)
            : base(modelSelector)
        {
            // The single button returns true, so confirming it reaches OnClosing with result ==
            // true and starts the account check.
            var acquireAccountButton = new DialogButton
                                           {
                                               DialogResult = true,
                                               IsDefault = true,
                                               Text = Strings.account_accessAccountButton
                                           };
            Buttons = new[] { acquireAccountButton };


            // The title is built once from the remoting client's product name; DialogTitle has no
            // setter, so it stays fixed after construction.
            DialogTitle = string.Format(Strings.reinstall_title, modelSelector.RemotingClientInstance.ProductName);            
        }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // Only a true result is checked; a false or null result closes the dialog without
            // testing any account.
            if (result == true && !AccessAccount())
            {
                // Cancelling the close keeps the window open for another choice, and deselecting
                // the row drops the failed one.
                e.Cancel = true;                
                if (SelectedItem != null)
                {
                    SelectedItem.IsSelected = false;
                }
            }
        }

        public string DialogTitle { get; }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = CloseRequested;
            handler?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        public IEnumerable<object> Buttons { get; }
        private GarroTiaCommandDelegate _addComputerCommand;
        public ICommand AddComputerCommand
        {
            get
            {
                // The command is created on first read and cached, so bindings get one instance
                // with AddNewComputer attached once.
                if (_addComputerCommand == null)
                {
                    _addComputerCommand = new GarroTiaCommandDelegate(HistoryCommand.UPDATE_COMPUTERLIST.ToString()) { CheckConnection = true };
                    _addComputerCommand.ExecuteTargets += AddNewComputer;
                }
                return _addComputerCommand;
            }
        }

        private void AddNewComputer()
        {
            try
            {
                var model = ModelSelector.OpenSelectComputerBox();
                if (model == null)
                {
                    // A null model means the picker was dismissed, so nothing is added.
                    return;
                }
                AddComputer(model.ComputerName, model.Address);
            }
            catch (Exception e)
            {
                GetService<IDialogService>().ShowError(e);
            }
        }

        private bool AccessAccount()
        {
            try
            {
                var result = SetSelectedComputer();
                // Both conditions are required: a successful SetSelectedComputer with no selected
                // row still returns false and keeps the dialog open.
                if (SelectedItem != null && result)
                {
                    TestAccount();
                    return true;
                }
            }
            catch (Exception e)
            {
                // Errors, including any thrown by TestAccount, are shown and reported as false,
                // which cancels the close.
                GetService<IDialogService>().ShowError(e);
            }

            return false;
        }

        public bool CanResize => true;

        public bool CanClose => true;

        public bool CanMaximize => false;

        public bool CanMinimize => false;

        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public double MinWidth => 800;

        public double MaxWidth => double.PositiveInfinity;

        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                OnPropertyChanged("Height");
            }
        }

        public double MinHeight => 330;

        public double MaxHeight => double.PositiveInfinity;
    }
}
