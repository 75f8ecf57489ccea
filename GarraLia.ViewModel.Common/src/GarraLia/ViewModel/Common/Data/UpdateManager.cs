/*
 * Checks for a software update through the remoting client and, depending on the reported level,
 * informs the user, asks first, or installs. Installation runs DoInstall through an asynchronous
 * delegate call while the UI shows a modal progress dialog. A ManualResetEvent, set once the
 * dialog has closed, holds the worker until then, so DoInstall returns only after the dialog is
 * gone. Method is a one-shot install mode that DoInstall resets to Auto after reading it.
 */
using System;
using System.Threading;
using System.Windows;
using CommonServiceLocator;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Utils;

namespace GarraLia.ViewModel.Common.Data
{
    /// <summary>
    /// Verify if an update is available, and in positive case proceed update and install
    /// </summary>
    public class UpdateManager
    {
        #region Fields

        private readonly IViewModelSelector _viewModelSelector;

        #endregion

        #region Properties

        /// <summary>
        /// Moyen d'installation utilisé pour la mise à jour du logiciel
        /// </summary>
        public SoftwareInstallMethod Method { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Contructeur de la class UpdateManager
        /// </summary>
        /// <param name="viewModelSelector"></param>
        public UpdateManager(IViewModelSelector viewModelSelector)
        {
            _viewModelSelector = viewModelSelector;
            Method = SoftwareInstallMethod.Auto;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Verify if an update is available
        /// </summary>
        /// <param name="message">reception message</param>
        /// <returns></returns>
        public UpdateInfo CheckForUpdate(out string message)
        {
            return _viewModelSelector.RemotingClientInstance.CheckForUpdate(out message);
        }


        /// <summary>
        /// Title for the update dialog boxes
        /// </summary>
        public string UpdateTitle { get { return string.Format("{0} - {1}", _viewModelSelector.ProductName, Strings.dashboard_update); } }

        /// <summary>
        /// Connection errors and the no-update case only show a message. SUGGEST installs only if
        /// the user answers Yes. FORCE_WITH_CONFIRMATION shows its notice with a 30-second timeout
        /// and then installs without asking. Any other level does nothing.
        /// </summary>
        public void Install(UpdateInfo updateInfo, string updateMessage)
        {
            MessageType msgType;
            switch (updateInfo.Level)
            {
                case UpdateLevel.CONNECTION_ERROR:
                    msgType = MessageType.Error;
                    _viewModelSelector.ShowMessage(Strings.error, updateMessage, msgType: msgType);
                    break;
                case UpdateLevel.NONE:
                    msgType = MessageType.Question;
                    _viewModelSelector.ShowMessage(UpdateTitle, Strings.dashboard_noUpdate, msgType: msgType);
                    break;
                case UpdateLevel.SUGGEST:
                    msgType = MessageType.Question;
                    updateMessage += "\n" + Strings.dashboard_updateInstallQuestion;
                    if (_viewModelSelector.OpenMessageBox(UpdateTitle, updateMessage, msgType)==MessageBoxReturnType.Yes)
                    {
                        Install(updateInfo);
                    }
                    break;
                case UpdateLevel.FORCE_WITH_CONFIRMATION:
                    msgType = MessageType.Question;
                    updateMessage += "\n" + Strings.dashboard_updateInstallAffirmation;
                    _viewModelSelector.ShowMessage(UpdateTitle, updateMessage, timeout: TimeSpan.FromSeconds(30), msgType: msgType);
                    Install(updateInfo);
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Install the software update
        /// </summary>
        /// <param name="updateInfo">Information about update</param>
        public void Install(UpdateInfo updateInfo)
        {
            // The worker starts before the dialog is shown, so the update proceeds while Show
            // blocks this thread.
            UpdateProgressDialogViewModel vm = new UpdateProgressDialogViewModel(_viewModelSelector, UpdateTitle, Strings.downloading_update);
            var handle = new ManualResetEvent(false);
            new Func<bool>(() => DoInstall(handle)).BeginInvoke(CompleteInstall, null);

            // A true dialog result stores the current local time, in ticks, as the last update
            // date.
            var isdone = ServiceLocator.Current.GetInstance<IDialogService>().Show(vm);
            if (isdone == true)
            {
                _viewModelSelector.RemotingClientInstance.SetPreferencesLastUpdateDate(DateTime.Now.Ticks);
            }

            // Set only after the dialog closes; until then DoInstall waits after UpdateSoftware
            // returns.
            handle.Set();
        }

        /// <summary>
        /// Update the software to the latest version
        /// </summary>
        /// <param name="waitHandle"></param>
        /// <returns></returns>
        private bool DoInstall(WaitHandle waitHandle)
        {
            try
            {
                // Reads the mode and then resets it, so a non-Auto choice applies to this one
                // install only.
                SoftwareInstallMethod method = Method;
                Method = SoftwareInstallMethod.Auto;

                // The scheduler is put on standby for the update. The catch blocks restart it, and
                // only when an exception is thrown.
                _viewModelSelector.RemotingClientInstance.StandByScheduler();
                var result = _viewModelSelector.RemotingClientInstance.UpdateSoftware(method);
                waitHandle.WaitOne();
                return result;
            }
            catch (UpdateNotAvailableException)
            {
                _viewModelSelector.RemotingClientInstance.StartScheduler();
                //no need to do anything into the "try catch" in case of update not avaiable
                return false;
            }
            catch (Exception ex)
            {
                _viewModelSelector.RemotingClientInstance.StartScheduler();
                // This runs on a worker thread, so the error dialog is posted to the UI
                // dispatcher. The method returns false without waiting on the handle.
                Action action = (() =>
                {

                    var dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                    dialogService.ShowError(ex, Strings.error_launching_update);
                });
                Application.Current.Dispatcher.BeginInvoke(action);
                return false;
            }
        }

        private void CompleteInstall(IAsyncResult ar)
        {
            // Recovers the delegate that BeginInvoke started from the remoting AsyncResult, so
            // EndInvoke can complete the call. The bool result is discarded.
            var result = ar as System.Runtime.Remoting.Messaging.AsyncResult;
            if (result == null)
                return;
            var asynch = result.AsyncDelegate as Func<bool>;
            if (asynch == null)
                return;
            asynch.EndInvoke(ar);
        }


        /// <summary>
        /// Inside this class, Strings resolves to this property, so every localized text is read
        /// from the shared LocalizedStrings instance at the moment it is used.
        /// </summary>
        public LocalizedStrings Strings { get { return LocalizedStrings.Instance; } }
        #endregion
    }
}
