/*
 * Progress dialog driven by report download events from the real remoting client, starting at the
 * progress passed in. The Subscribe and Unsubscribe overrides attach and detach the same handler.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.Utils.Extensions.Core;
using System;
using System.Windows;

namespace GarraLia.ViewModel.Common
{
    public class ReportProgressDialogViewModel : ProgressDialogViewModel
    {
        public ReportProgressDialogViewModel(IViewModelSelector viewModelSelector, string title, string message, long progress)
            : base(viewModelSelector, title, message, true)
        {
            Progress = progress;
        }

        protected override void Subscribe()
        {
            ViewModelSelector.RemotingClientRealInstance.onReportDownload += RemotingClientRealInstance_onReportDownload;
        }

        protected override void Unsubscribe()
        {
            ViewModelSelector.RemotingClientRealInstance.onReportDownload -= RemotingClientRealInstance_onReportDownload;
        }

        void RemotingClientRealInstance_onReportDownload(object sender, SimpleProgressEventArgs e)
        {
            // A finished download and an error both close the dialog with true, so the result does
            // not tell them apart; any other event only updates the progress.
            if (e.Completed || e.HasError)
                OnCloseRequested(true);
            else
                ReportProgress(e.Progress);
        }
    }
}
