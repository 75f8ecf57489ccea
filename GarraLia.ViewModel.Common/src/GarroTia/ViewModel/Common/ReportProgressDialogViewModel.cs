/*
 * Progress dialog for a report download that starts at the given progress value and follows the
 * remoting client's onReportDownload event. Subscribe and Unsubscribe add and remove the same
 * handler. Each event either closes the dialog or passes its progress on.
 */
using System;
using GarroTia.RemotingSharedLib;
using GarroTia.Localization;
using GarroTia.ViewModel.Dialogs;

namespace GarroTia.ViewModel.Common
{
    public class ReportProgressDialogViewModel : ProgressDialogViewModel
    {
        #region Constructors and destructor
        
        public ReportProgressDialogViewModel(IViewModelSelector viewModelSelector, string title, string message, long progress)
            : base(viewModelSelector ,title, message ,true)
        {
            Progress = progress;
        }

        #endregion Constructors and destructor

        #region Methods

        protected override void Subscribe()
        {
            ViewModelSelector.RemotingClientRealInstance.onReportDownload += RemotingClientRealInstance_onReportDownload;
        }

        protected override void Unsubscribe()
        {
            // Removes exactly the handler that Subscribe attached.
            ViewModelSelector.RemotingClientRealInstance.onReportDownload -= RemotingClientRealInstance_onReportDownload;
        }

        private void RemotingClientRealInstance_onReportDownload(object sender, RemotingSharedLib.SimpleProgressEventArgs e)
        {
            // Completion and error end the dialog the same way, and the progress value of that
            // last event is not reported.
            if (e.Completed || e.HasError)
            {
                OnCloseRequested(true);
                return;
            }

            ReportProgress(e.Progress);
        }
        #endregion
    }
}
