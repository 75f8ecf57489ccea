/*
 * Hosts one child view model as the window's current content and keeps a back-reference to an
 * optional held view model. Assigning CurrentViewModel raises change notifications, calls the
 * OnCurrentViewModelChanged hook and refreshes the new child. It then refreshes the holder itself.
 * LeaveCurrentViewModel asks the current child for permission before exiting it, so callers can
 * abort navigation when the child refuses. Each instance gets a sequential ID from a static
 * counter shared by all holders.
 */
using GarraLia.RemotingSharedLib;
using System.Diagnostics;

namespace GarraLia.ViewModel.Common
{
    public class HolderWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by every holder: each constructor call increments it and copies the result into
        /// ID, so the first holder gets 1 and the second gets 2.
        /// </summary>
        private static long counter;
        private ViewModelBase _currentViewModel;
        private IHoldedViewModel _holdedViewModel;

        public ViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }
            set
            {
                // Notifications and the hook fire only on a real change, but the holder's own
                // Refresh at the end also runs when the same value is assigned again.
                if (_currentViewModel != value)
                {
                    _currentViewModel = value;
                    OnPropertyChanged("CurrentViewModel");
                    OnCurrentViewModelChanged();
                    // Clearing to null returns early, so the holder's own Refresh below is skipped
                    // in that case.
                    if (_currentViewModel == null)
                    {
                        Trace.WriteLine("Current view model is null");
                        return;
                    }
                    else
                    {
                        _currentViewModel.Refresh();
                    }
                }
                Refresh();
            }
        }

        /// <summary>
        /// To be implemented by child class
        /// </summary>
        protected virtual void OnCurrentViewModelChanged()
        {

        }

        /// <summary>
        /// Leave the current view model
        /// </summary>
        /// <returns>False if the view model refuses to be left because of unsaved data</returns>
        protected bool LeaveCurrentViewModel()
        {
            if (_currentViewModel != null)
            {
                // OnExit runs only after CanExit agrees, so a child that refuses keeps its state
                // and gets no exit call.
                if (_currentViewModel.CanExit())
                {
                    _currentViewModel.OnExit();
                    return true;
                }
                else
                    return false;
            }
            // Having no current view model counts as successfully left.
            return true;
        }
        public HolderWindowViewModel()
        {
            this.Height = 400;
            this.Width = 500;
            counter++;
            this.ID = counter;
        }

        public IHoldedViewModel HoldedViewModel
        {
            get { return _holdedViewModel; }
            set
            {
                _holdedViewModel = value;
                OnPropertyChanged("HoldedViewModel");
            }
        }

        public HolderWindowViewModel(IHoldedViewModel holdedViewModel)
            : this()
        {
            // The back-reference is set before the property is assigned, so handlers of the
            // HoldedViewModel change notification already see the link.
            holdedViewModel.HolderWindow = this;
            HoldedViewModel = holdedViewModel;
        }

        public string WindowsTitle { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public long ID { get; set;}

        public virtual void CloseMessageBox(WindowCloseAction closeAction)
        {

        }
    }
}
