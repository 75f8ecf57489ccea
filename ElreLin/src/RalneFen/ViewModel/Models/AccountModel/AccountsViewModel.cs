/*
 * A dialog for choosing or adding a computer and then accessing its account. The OK button closes
 * with a true result, which makes OnClosing run AccessAccount; if that fails, the window stays
 * open and the selected item is deselected. AddComputerCommand opens a computer picker and passes
 * the choice to the base class. The rest of the class gives the dialog host its title, button,
 * close event and size limits.
 */
namespace RalneFen.ViewModel.Models.AccountModel
{
    using System.ComponentModel;
    using GarroTia.RemotingSharedLib.Business;
    using System;
    using System.Windows.Input;
    using GarroTia.ViewModel.Common.AccountsModel;
    using GarroTia.ViewModel.Common;

    public class AccountsViewModel : AccountsViewModelBase, GarroTia.Common.Service.IDialogViewModel, GarroTia.Common.Service.IDialogWindowController
    {
        /// <summary>
        /// Created on the first read of AddComputerCommand and reused after that, so every binding
        /// gets the same command instance.
        /// </summary>
        private GarroTiaCommandDelegate _addComputerCommand;

        public string DialogTitle { get; }

        public System.Collections.Generic.IEnumerable<object> Buttons { get; }

        /// <summary>
        /// Starting width; it equals MinWidth, so the window opens at its smallest allowed width.
        /// </summary>
        private double _width = 800;

        /// <summary>
        /// Starting height; it sits between MinHeight (330) and the unbounded MaxHeight.
        /// </summary>
        private double _height = 450;

        public AccountsViewModel(IViewModelSelector modelSelector) : base(modelSelector)
        {
            // The only button: it is the default button and carries DialogResult true, which is
            // what makes OnClosing attempt account access.
            var OKbutton = new GarroTia.Common.Service.DialogButton() { DialogResult = true, IsDefault = true, Text = base.Strings.account_accessAccountButton };
            this.Buttons = new[] { OKbutton };

            // reinstall_title is a format string whose {0} receives the product name reported by
            // the remoting client.
            this.DialogTitle = String.Format(base.Strings.reinstall_title, modelSelector.RemotingClientInstance.ProductName);
        }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        /// <summary>
        /// A null or false result closes the window without checks. With true, a failed
        /// AccessAccount cancels the close and clears IsSelected on the current item.
        /// </summary>
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result == true)
            {
                if (!this.AccessAccount())
                {
                    e.Cancel = true;
                    if (this.SelectedItem != null)
                        this.SelectedItem.IsSelected = false;
                }
            }
        }

        public event EventHandler<GarroTia.Common.Service.CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = this.CloseRequested;
            if (handler != null)
                handler(this, new GarroTia.Common.Service.CloseRequestedEventArgs(dialogResult));
        }

        #region Commands

        public ICommand AddComputerCommand
        {
            get
            {
                if (_addComputerCommand == null)
                {
                    // The command is named after a history command and has CheckConnection set.
                    _addComputerCommand = new GarroTiaCommandDelegate(HistoryCommand.CUSTOM_CPUSERS_ADD.ToString()) { CheckConnection = true };
                    _addComputerCommand.ExecuteTargets += this.AddNewComputer;
                }
                return _addComputerCommand;
            }
        }

        #endregion command

        #region "Privates methods"

        /// <summary>
        /// A null from the picker means nothing was chosen, so nothing is added. Any exception is
        /// shown in an error dialog and is not rethrown.
        /// </summary>
        private void AddNewComputer()
        {
            try
            {
                var computer = this.ModelSelector.OpenSelectComputerBox();

                if (computer == null) return;

                base.AddComputer(computer.ComputerName, computer.Address);
            }
            catch (System.Exception ex)
            {
                base.GetService<GarroTia.Common.Service.IDialogService>().ShowError(ex);
            }
        }

        /// <summary>
        /// Returns true only when SetSelectedComputer reports it handled the choice and an item is
        /// still selected; only then does TestAccount run. An exception is shown as an error and
        /// gives false, which keeps the dialog open.
        /// </summary>
        private bool AccessAccount()
        {
            try
            {
                var handled = base.SetSelectedComputer();
                if (this.SelectedItem != null & handled)
                {
                    base.TestAccount();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                base.GetService<GarroTia.Common.Service.IDialogService>().ShowError(ex);
            }
            return false;
        }

        #endregion

        #region Window

        public bool CanResize
        {
            get { return true; }
        }

        public bool CanClose
        {
            get { return true; }
        }

        /// <summary>
        /// The dialog can be resized and closed but not maximized or minimized.
        /// </summary>
        public bool CanMaximize
        {
            get { return false; }
        }

        public bool CanMinimize
        {
            get { return false; }
        }

        public double Width
        {
            get
            {
                return this._width;
            }
            set
            {
                this._width = value;
                this.OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// The window can grow without limit but cannot be narrower than 800 or shorter than 330.
        /// </summary>
        public double MinWidth
        {
            get { return 800; }
        }

        public double MaxWidth
        {
            get { return double.PositiveInfinity; }
        }

        public double Height
        {
            get
            {
                return this._height;
            }
            set
            {
                this._height = value;
                this.OnPropertyChanged("Height");
            }
        }

        public double MinHeight
        {
            get { return 330; }
        }

        public double MaxHeight
        {
            get { return double.PositiveInfinity; }
        }

        #endregion
    }
}
