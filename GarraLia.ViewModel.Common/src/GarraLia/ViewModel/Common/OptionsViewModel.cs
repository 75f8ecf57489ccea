/*
 * Abstract base for options screens that keeps the view model selector given at construction and
 * uses it to navigate back. WindowsTitle raises a change notification under its own name on every
 * set, whether or not the value differs. ShowPreviousCommand is built on first read and runs
 * ShowPreviousView, which returns to the ComingFrom view model when one is set and otherwise goes
 * to the dashboard.
 */
using System.Windows.Input;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common
{
    public abstract class OptionsViewModel : ViewModelBase, IHoldedViewModel
    {
        GarroTiaCommandDelegate _ShowPreviousCommand;
        private readonly IViewModelSelector _modelSelector;
        private string _WindowsTitle;

        /// <summary>
        /// Leaves ModelSelector null, so ShowPreviousView has no selector to navigate with.
        /// </summary>
        public OptionsViewModel()
        {
        }

        public OptionsViewModel(IViewModelSelector modelSelector)
        {
            _modelSelector = modelSelector;
        }

        public IViewModelSelector ModelSelector
        {
            get { return _modelSelector; }
        }

        public string WindowsTitle
        {
            get { return _WindowsTitle; }
            set { _WindowsTitle = value;
            OnPropertyChanged("WindowsTitle");
            }
        }

        public ICommand ShowPreviousCommand
        {
            get
            {
                // Created once and cached, so every read returns the same command and
                // ShowPreviousView is attached as a target only once.
                if (_ShowPreviousCommand == null)
                {
                    _ShowPreviousCommand = new GarroTiaCommandDelegate();
                    _ShowPreviousCommand.ExecuteTargets += ShowPreviousView;
                }
                return _ShowPreviousCommand;
            }
        }

        public virtual void ShowPreviousView()
        {
            // A null ComingFrom means there is no earlier view to return to, so the dashboard is
            // the fallback.
            if (ComingFrom != null)
            {
                ModelSelector.CurrentViewModel = ComingFrom;
            }
            else
            {
                ModelSelector.GotoDashboard();
            }
        }

        #region IHoldedViewModel Members


        /// <summary>
        /// Property to hold the HolderWindow instance created for this viewmodel
        /// </summary>
        public HolderWindowViewModel HolderWindow { get; set; }


        #endregion
    }
}
