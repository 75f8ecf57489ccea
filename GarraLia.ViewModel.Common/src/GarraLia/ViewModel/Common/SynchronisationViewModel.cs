/*
 * Shows synchronisation progress as a step text and a title. The constructor subscribes to the
 * remoting client's synchronisation event, and OnExit removes that subscription. Each event
 * overwrites whichever texts it carries. A completed event navigates to the first view through the
 * application dispatcher. If that navigation fails, the error is shown and the application is
 * closed.
 */
using GarraLia.Common.Utils.Extensions;
using System;
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common
{
    public class SynchronisationViewModel : ViewModelBase
    {
        protected readonly IViewModelSelector ModelSelector;
        private string _synchroStep;
        private string _synchroTitle;

        public SynchronisationViewModel(IViewModelSelector modelSelector)
        {
            ModelSelector = modelSelector;
            SynchroTitle = Strings.sync_synchronise;
            // This subscription keeps the view model attached to the client until OnExit removes
            // it.
            ModelSelector.RemotingClientInstance.onSynchronisation += RemotingClientInstanceOnSynchronisation;
        }

        public string SynchroStep
        {
            get { return _synchroStep; }
            set
            {
                if (_synchroStep != value)
                {
                    _synchroStep = value;
                    OnPropertyChanged("SynchroStep");
                }
            }
        }

        public string SynchroTitle
        {
            get { return _synchroTitle; }
            set
            {
                if (_synchroTitle != value)
                {
                    _synchroTitle = value;
                    OnPropertyChanged("SynchroTitle");
                }
            }
        }

        private void RemotingClientInstanceOnSynchronisation(object sender, SynchronisationEventArgs e)
        {
            // Null or empty fields leave the previous text, so an event carrying only a step keeps
            // the current title.
            if (!string.IsNullOrEmpty(e.Step))
                SynchroStep = e.Step;
            if (!string.IsNullOrEmpty(e.Title))
                SynchroTitle = e.Title;
            if (e.Completed)
            {
                try
                {
                    // If this call throws, the error is shown and the application is closed with
                    // the Exit action.
                    Application.Current.Dispatcher.InvokeIfNeeded(() => ModelSelector.GotoFirstView());
                }
                catch (Exception ex)
                {
                    this.GetService<IDialogService>().ShowError(ex);
                    ModelSelector.CloseApp(WindowCloseAction.Exit);
                }
            }
        }

        public override void OnExit()
        {
            // The handler is removed before base exit logic, so no further synchronisation event
            // reaches this instance.
            ModelSelector.RemotingClientInstance.onSynchronisation -= RemotingClientInstanceOnSynchronisation;
            base.OnExit();
        }
    }
}
