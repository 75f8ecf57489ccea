using System;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common.Data
{
    /// <summary>
    /// One computer of the backup account in the accounts list, with its first save set and the
    /// share of the account's storage that save set uses.
    /// </summary>
    public class AccountDataViewModel : ViewModelBase
    {
        private readonly IViewModelSelector _modelSelector;
        private string _accountName;
        private string _address;
        private bool _isSelected;
        private bool _isCurrent;
        private int _percentSpace;
        private SaveSetElement _saveSetElement;

        public AccountDataViewModel(IViewModelSelector modelSelector)
        {
            _modelSelector = modelSelector;
        }

        /// <summary>
        /// Raised when the computer becomes selected, so the list can clear the other selections.
        /// </summary>
        public event EventHandler OnSelectionChanged;

        public string Id { get; set; }

        public string AccountName
        {
            get { return _accountName; }
            set { SetProperty(ref _accountName, value, "AccountName"); }
        }

        /// <summary>
        /// Serial of the machine linked to this computer.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set { SetProperty(ref _address, value, "Address"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (SetProperty(ref _isSelected, value, "IsSelected") && value)
                {
                    OnSelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True for the computer linked to this machine.
        /// </summary>
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set { SetProperty(ref _isCurrent, value, "IsCurrent"); }
        }

        public long MaxSpace { get; set; }

        public int PercentSpace
        {
            get { return _percentSpace; }
            set { SetProperty(ref _percentSpace, value, "PercentSpace"); }
        }

        public SaveSetElement SaveSetElement
        {
            get { return _saveSetElement; }
            set { SetProperty(ref _saveSetElement, value, "SaveSetElement", "Size", "FileCount"); }
        }

        /// <summary>
        /// Size of the computer's save set, 0 when it has none.
        /// </summary>
        public long Size => _saveSetElement?.TotalSize ?? 0;

        public long FileCount => _saveSetElement?.FileCount ?? 0;
    }
}
