using GarraLia.RemotingSharedLib;

// ReSharper disable once CheckNamespace
namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// This modal application-update dialog finishes automatically at 100% when the update is successfully completed.
    /// </summary>
    public class UpdateProgressDialogViewModel : ProgressDialogViewModel
    {
        public UpdateProgressDialogViewModel(IViewModelSelector viewModelSelector, string title, string message)
            : base(viewModelSelector, title, message, false)
        {
        }

        /// <summary>
        /// Subscribes for events after the dialog is displayed
        /// </summary>
        protected override void Subscribe()
        {
            // The handler may run on the remoting client's thread.
            ViewModelSelector.RemotingClientInstance.onUIUpdateProgress += RemotingClientInstance_onUIUpdateEvent;
        }

        /// <summary>
        /// Unsubscribes from events when dialog is closing
        /// </summary>
        protected override void Unsubscribe()
        {
            ViewModelSelector.RemotingClientInstance.onUIUpdateProgress -= RemotingClientInstance_onUIUpdateEvent;
        }

        private void RemotingClientInstance_onUIUpdateEvent(ProgressEventArgs progress)
        {
            // A cancelled update closes with a false result; a finished one closes with true.
            // Only transfer progress says whether the update finished or was cancelled.
            var e = progress as ProgressTransferArgs;
            if (e != null && (e.Finished || e.IsCanceled))
            {
                OnCloseRequested(e.Finished);
            }
            else
            {
                // PercentComplete is truncated toward zero, so 99.9 reports as 99.
                ReportProgress((long)progress.PercentComplete);
            }
        }
    }
}
