/*
 * Holds the transfer now running for one operation type and relays its state to bindings. Setting
 * CurrentTransfer moves the CloseRequested and PropertyChanged subscriptions from the old transfer
 * to the new one, then raises CurrentTransfer, InProgress and Title. When the transfer asks to
 * close, this calls its OnClose, drops it, and clears the selector's TransfersViewModel.
 * GlobalProgress and IsPaused changes on the transfer are raised again here as GlobalProgress and
 * Title.
 */
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common
{
    public class TransfersBaseViewModel : ViewModelBase
    {
        private readonly IViewModelSelector _modelSelector;
        private ProgressionViewModel _currentTransfer;

        public TransfersBaseViewModel(IViewModelSelector modelSelector, OperationType operationType)
        {
            OperationType = operationType;
            _modelSelector = modelSelector;
        }

        public virtual OperationType OperationType { get; }

        /// <summary>
        /// Only Backup gets the backup titles; Restore and Sync both get the restore titles. This
        /// differs from ProgressionViewModel, where Sync counts as backup.
        /// </summary>
        public virtual string Title
        {
            get
            {
                if (_currentTransfer != null && _currentTransfer.IsPaused)
                {
                    if (OperationType == OperationType.Backup)
                        return Strings.backup_paused_title;
                    return Strings.restore_paused_title;
                }
                if (OperationType == OperationType.Backup)
                    return Strings.backup_in_progress_title;
                return Strings.restore_in_progress_title;
            }
        }

        public virtual ProgressionViewModel CurrentTransfer
        {
            get { return _currentTransfer; }
            set
            {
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

        public virtual bool IsDiagnostics => false;

        public virtual bool InProgress => _currentTransfer != null;

        /// <summary>
        /// Reads 0 while no transfer is set.
        /// </summary>
        public virtual int GlobalProgress => _currentTransfer?.GlobalProgress ?? 0;

        private void Progress_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            // OnClose runs first so the transfer detaches its progress handler and stops its
            // timer. Assigning null then removes this class's own subscriptions.
            CurrentTransfer?.OnClose(null);
            CurrentTransfer = null;
            _modelSelector.TransfersViewModel = null;
        }

        /// <summary>
        /// Only these two property names are relayed; every other change on the transfer is ignored
        /// here.
        /// </summary>
        private void CurrentTransfer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "GlobalProgress")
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
