using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarraLia.Common.Service;

namespace GarraLia.ViewModel.Common.AccountsModel
{
    /// <summary>
    /// Dialog asking the name and the serial of a computer to add to the account; it starts with
    /// this machine's name and serial.
    /// </summary>
    public class SelectComputerViewModel : ViewModelBase, IDialogViewModel
    {
        private string _computerName;
        private string _address;

        public SelectComputerViewModel(IViewModelSelector modelSelector)
        {
            _computerName = Environment.MachineName;
            _address = modelSelector.RemotingClientInstance.GetMotherBoardSerial();
            DialogTitle = Strings.account_addComputerBox;
            Buttons = new[] { DialogButton.OK, DialogButton.Cancel };
        }

        public string ComputerName
        {
            get { return _computerName; }
            set { SetProperty(ref _computerName, value, "ComputerName"); }
        }

        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value, "Address"); }
        }

        #region IDialogViewModel

        public string DialogTitle { get; }

        public IEnumerable<object> Buttons { get; }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion
    }
}
