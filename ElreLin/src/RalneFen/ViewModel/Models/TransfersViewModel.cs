/*
 * Transfers view model that follows a single current ProgressionViewModel. Assigning
 * CurrentTransfer moves the CloseRequested and PropertyChanged subscriptions from the old transfer
 * to the new one. It then raises notifications for CurrentTransfer, InProgress and Title, which
 * are all derived from it. When the transfer asks to close, it is closed and cleared, and the
 * selector's TransfersViewModel is set to null.
 */
using System.ComponentModel;
using GarroTia.Common.Service;
using GarroTia.ViewModel.Common;

namespace RalneFen.ViewModel.Models
{
    public class TransfersViewModel : TransfersBaseViewModel
    {
        private readonly IViewModelSelector _modelSelector;

        public TransfersViewModel(IViewModelSelector modelSelector)
        {
            _modelSelector = modelSelector;
        }

        public override string Title{get
        {
            // The paused title appears only when a transfer exists and is paused.
            if (_currentTransfer != null && _currentTransfer.IsPaused)
                return Strings.transfers_paused;
            return Strings.transfers_title;
        }}

        private ProgressionViewModel _currentTransfer;
        public override ProgressionViewModel CurrentTransfer
        {
            get { return _currentTransfer; }
            set
            {
                // Detaching first means a replaced transfer stops calling these handlers, and
                // assigning the same instance again leaves a single subscription.
                if (_currentTransfer != null)
                {
                    _currentTransfer.CloseRequested -= Progress_CloseRequested;
                    _currentTransfer.PropertyChanged -= CurrentTransfer_PropertyChanged;
                }

                _currentTransfer = value;
                if (_currentTransfer != null)
                {
                    _currentTransfer.CloseRequested += Progress_CloseRequested;
                    _currentTransfer.PropertyChanged += CurrentTransfer_PropertyChanged;
                }

                OnPropertyChanged("CurrentTransfer");
                OnPropertyChanged("InProgress");
                OnPropertyChanged("Title");
            }
        }

        public override bool IsDiagnostics
        {
            get { return false; }
        }

        public override bool InProgress { get { return _currentTransfer != null; } }
        /// <summary>
        /// Reports 0 when no transfer is set.
        /// </summary>
        public override int GlobalProgress{get { return _currentTransfer != null ? _currentTransfer.GlobalProgress : 0; }}

        private void Progress_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            // OnClose runs before the property is cleared, because clearing it also detaches the
            // handlers.
            if(CurrentTransfer != null)
                CurrentTransfer.OnClose(null);

            CurrentTransfer = null;
            _modelSelector.TransfersViewModel = null;
        }

        private void CurrentTransfer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only GlobalProgress and IsPaused changes are relayed.
            if (e.PropertyName== "GlobalProgress")
            {
                OnPropertyChanged("GlobalProgress");
            }
            if (e.PropertyName == "IsPaused")
            {
                OnPropertyChanged("Title");
            }
        }
    }
}
