/*
 * Shows progress while a save set snapshot is downloaded. The blocking download runs on a task
 * started from OnShow. Progress comes from the remoting client's report-download event, which
 * Subscribe and Unsubscribe attach and detach. Completion or error in that event closes the
 * dialog. A thrown failure shows a message and closes the dialog with false.
 */
using GarraLia.Common.Utils.Extensions;
using CommonServiceLocator;
using System;
using System.Windows;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Exceptions;
using System.Threading.Tasks;

namespace GarraLia.ViewModel.Common
{
    public class SnapshotProgressDialogViewModel : ProgressDialogViewModel
    {
        private readonly IRemotingSaveSet _saveset;
        private readonly SnapshotElement _snapshot;

        public SnapshotProgressDialogViewModel(IViewModelSelector viewModelSelector, string title, string message, IRemotingSaveSet saveset, SnapshotElement snapshot)
            : base(viewModelSelector, title, message, false)
        {
            // Progress starts at zero before any download event arrives.
            Progress = 0;
            _saveset = saveset;
            _snapshot = snapshot;
        }

        protected override void Subscribe()
        {
            ViewModelSelector.RemotingClientRealInstance.onReportDownload += RemotingClientRealInstanceOnSnapshotDownload;
        }

        protected override void Unsubscribe()
        {
            ViewModelSelector.RemotingClientRealInstance.onReportDownload -= RemotingClientRealInstanceOnSnapshotDownload;
        }

         private void RemotingClientRealInstanceOnSnapshotDownload(object sender, SimpleProgressEventArgs e)
        {
            // An error closes with false even if Completed is also set; completion without error
            // closes with true.
            if (e.Completed || e.HasError)
            {
                OnCloseRequested(!e.HasError);
                return;
            }

            ReportProgress(e.Progress);
        }

        public async override void OnShow()
        {
            base.OnShow();
            // A false result means the exception path has already shown a message. A successful
            // return does not close the dialog here; that is left to the Completed event.
            if (!await Task.Factory.StartNew(DownloadReport))
                OnCloseRequested(false);
        }

        private bool DownloadReport()
        {
            try
            {
                _saveset.LoadSnapshot(ViewModelSelector.RemotingClientRealInstance, _snapshot.Id, _snapshot.Hash);
                return true;
            }
            catch (Exception ex)
            {
                // On lost connection the download is cancelled before the network error is shown.
                // Message boxes are routed to the application dispatcher because this code runs on
                // the task's thread.
                if (ex is CommunicationLostException)
                {
                    _saveset.CancelDownloadReport();
                    Application.Current.Dispatcher.InvokeIfNeeded(() => ServiceLocator.Current.GetInstance<IDialogService>().ShowMessage(Strings.wait_connectionLost, Strings.error_networkErrorMessageTitle, MessageBoxButton.OK, MessageType.Error));
                }
                else
                {
                    Application.Current.Dispatcher.InvokeIfNeeded(() =>
                                                                      {
                                                                          // The exception message goes in as argument 1 on a
                                                                          // new line after the localized text, which receives
                                                                          // the save set name as argument 0.
                                                                          string message = string.Format(Strings.snapshotdownload_doWithError + "\n{1}", _saveset.SaveSetName, ex.Message);
                                                                          this.GetService<IDialogService>().ShowError(ex, message);
                                                                      });
                }
                return false;
            }
        }
    }
}
