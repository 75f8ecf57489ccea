/*
 * Turns EncryptionModeViewModel into an OK/Cancel dialog for choosing the encryption mode and
 * passphrase. OK starts enabled only if the passphrase and its confirmation are already valid, and
 * every change to PassPhrase, CheckPassPhrase or ModeAuto recomputes that state. After a true
 * result, OAuthViewModel saves Mode and PassPhrase and logs GetActionContext.
 */
namespace ElreLin.ViewModel.Models
{
    using GarraLia.Common.Service;
    using GarraLia.RemotingSharedLib.Business;
    using GarraLia.RemotingSharedLib.Business.UserContent;
    using GarraLia.ViewModel.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    public class PromptEncryptionModeViewModel : EncryptionModeViewModel, IDialogViewModel
    {
        /// <summary>
        /// Protected so PromptEncryptionPassPhraseViewModel can apply its own enabling rule to OK.
        /// </summary>
        protected readonly DialogButton _okButton;
        protected readonly DialogButton _cancelButton;

        public PromptEncryptionModeViewModel(EncryptionMode mode) : base(mode)
        {
            // OK's initial IsEnabled uses the values the base constructor left; OK closes with
            // true, Cancel with false.
            _okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok, IsEnabled = IsValidPassPhrase && IsValidCheckPassPhrase };
            _cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
            Buttons = new[] { _okButton, _cancelButton };
        }

        public override string PassPhrase
        {
            get
            {
                return base.PassPhrase;
            }

            set
            {
                base.PassPhrase = value;
                _okButton.IsEnabled = IsValidPassPhrase && IsValidCheckPassPhrase;
            }
        }

        public override string CheckPassPhrase
        {
            get
            {
                return base.CheckPassPhrase;
            }

            set
            {
                base.CheckPassPhrase = value;
                _okButton.IsEnabled = IsValidPassPhrase && IsValidCheckPassPhrase;
            }
        }

        public override bool ModeAuto
        {
            get
            {
                return base.ModeAuto;
            }

            set
            {
                base.ModeAuto = value;
                _okButton.IsEnabled = IsValidPassPhrase && IsValidCheckPassPhrase;
            }
        }

        /// <summary>
        /// Only Mode goes into the logged action context, never the passphrase.
        /// </summary>
        public override object GetActionContext()
        {
            return new { Mode = Mode };
        }

        public string DialogTitle
        {
            get { return Strings.encryption_selection; }
        }

        public IEnumerable<object> Buttons { get; private set; }

        /// <summary>
        /// Virtual so the passphrase dialog can reset its forgotten flag on each show; OnClose and
        /// OnClosing are empty, so closing is never cancelled here.
        /// </summary>
        public virtual void OnShow() { }
        public void OnClose(bool? result) { }
        public void OnClosing(CancelEventArgs e, bool? result) { }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        /// <summary>
        /// Copies the delegate to a local before the null check so the check and the call see the
        /// same handler. Subclasses call it to close the dialog with a given result.
        /// </summary>
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = CloseRequested;
            if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
        }
    }
}
