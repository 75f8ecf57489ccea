/*
 * Drives the dialog that warns about a licence that is about to end or has ended. The constructor
 * fixes the state from the remaining days and builds a single OK button. Title and message are
 * then read from that state. The licence link command is created on first access and opens the
 * user's workspace page, built from the local application preferences. Closing is reported to the
 * dialog host through CloseRequested.
 */
using System;
using GarraLia.Common.Service;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.ViewModel.Common.AccountsModel 
{
    public class PromptLicenceViewModel : ViewModelBase, IDialogViewModel
    {
        #region Private Fields

        /// <summary>
        /// Set once in the constructor from daysLeft; it changes later only through the State
        /// setter.
        /// </summary>
        private LicenceState _state;
        /// <summary>
        /// Kept so that Message can prefix the day count while the state is LICENCE_ENDING.
        /// </summary>
        private readonly int _daysLeft;
        private readonly IViewModelSelector _modelSelector;
       
        /// <summary>
        /// Built lazily by LicenceLinkComand and reused on every later read.
        /// </summary>
        private GarroTiaCommandDelegate _licenceLinkComand;

        #endregion

        #region Constructor

        /// <summary>
        /// modelSelector must be non-null before GoToShop runs, because it reads the remoting
        /// client's preferences through it.
        /// </summary>
        public PromptLicenceViewModel(IViewModelSelector modelSelector,int daysLeft)
        {
            _modelSelector = modelSelector;
            _daysLeft = daysLeft;
            // Only 1 to 30 days counts as ending: daysLeft 12 gives LICENCE_ENDING, while 0, -3 or
            // 45 all give LICENCE_FINISHED.
            _state = (daysLeft > 0 && daysLeft < 31) ? LicenceState.LICENCE_ENDING : LicenceState.LICENCE_FINISHED;
            var button = new DialogButton
            {
                DialogResult = true,
                IsDefault = true,
                Text = Strings.messageBox_ok
            };
            // The dialog host receives exactly one OK button, which is the default and carries
            // DialogResult true.
            Buttons = new[] { button };
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// On first read it creates the command, named after HistoryCommand.LicenceLink, with
        /// CheckConnection set and GoToShop attached; later reads return the same instance.
        /// </summary>
        public ICommand LicenceLinkComand
        {
            get
            {
                if (_licenceLinkComand == null)
                {
                    _licenceLinkComand = new GarroTiaCommandDelegate(HistoryCommand.LicenceLink.ToString())
                    {
                        CheckConnection = true
                    };
                    _licenceLinkComand.ExecuteTargets += GoToShop;
                }
                return _licenceLinkComand;
            }
        }

        private void GoToShop()
        {
            var prefs = _modelSelector.RemotingClientInstance.LocalApplicationPref;
            // The URL is the user URI plus "/workspace/", the workspace, and a trailing slash: URI
            // "base" and workspace "42" give "base/workspace/42/".
            var licenseUrl = string.Format("{0}/workspace/{1}/", prefs.UserURI, prefs.UserWorkspace);
            try
            {
                // Hands the URL to the shell to open. If that throws for any reason, the catch
                // starts IExplore.exe with the same URL. An exception from that second attempt is
                // not caught here.
                Process.Start(licenseUrl);
            }
            catch (Exception)
            {
                Process.Start(new ProcessStartInfo("IExplore.exe", licenseUrl));
            }
            
        }
        
        public string Message
        {
            get
            {
                // In the ending state the day count is joined directly to the resource text, so 12
                // days gives "12" followed by licence_suggestion_ending. Any other state gives the
                // finished text without a number.
                return State==LicenceState.LICENCE_ENDING?_daysLeft+Strings.licence_suggestion_ending:Strings.licence_suggestion_finished;
            }
        }

        /// <summary>
        /// Message and DialogTitle are computed from this value on each read.
        /// </summary>
        public LicenceState State
        {
            get { return _state; }
            set { SetProperty(ref _state, value, "State"); }
        }

        /// <summary>
        /// Chooses the ending or finished title in the same way as Message.
        /// </summary>
        public string DialogTitle
        {
            get
            {
                return State == LicenceState.LICENCE_ENDING
                           ? Strings.licence_reason_ending
                           : Strings.licence_reason_finished;
            }
        }
        /// <summary>
        /// Assigned only in the constructor; it holds the single OK button.
        /// </summary>
        public IEnumerable<object> Buttons { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// The dialog lifecycle callbacks do nothing for this dialog.
        /// </summary>
        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        #endregion
        #region IDialogViewModel Members

        /// <summary>
        /// The dialog host listens to this event to close the dialog with the given result.
        /// </summary>
        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot make the call hit null.
            var handler = CloseRequested;
            if (handler != null)
            {
                handler(this, new CloseRequestedEventArgs(dialogResult));
            }
        }

        #endregion
    }
}
