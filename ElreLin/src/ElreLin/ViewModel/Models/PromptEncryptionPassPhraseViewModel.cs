/*
 * Passphrase-entry variant of the encryption dialog, used when the account is already in
 * Passphrase mode. OK follows IsValidPassPhrase alone, and the forgotten-passphrase command closes
 * the dialog with false while setting IsPassphaseForgotten, which OAuthViewModel checks to offer a
 * reset.
 */
namespace ElreLin.ViewModel.Models
{
    using GarraLia.Common.Service;
    using GarraLia.RemotingSharedLib.Business;
    using GarraLia.RemotingSharedLib.Business.UserContent;
    using GarraLia.ViewModel.Common;
    using System.Windows;
    using System.Windows.Input;

    public class PromptEncryptionPassPhraseViewModel : PromptEncryptionModeViewModel
    {
        private GarroTiaCommandDelegate _forgottenPassphraseCommand;

        public PromptEncryptionPassPhraseViewModel(EncryptionMode mode) : base(mode)
        {
        }

        public string DialogTitle
        {
            get { return Strings.encryption_passphrase; }
        }

        public bool IsPassphaseForgotten { get; private set; }

        public override string PassPhrase
        {
            get
            {
                return base.PassPhrase;
            }

            set
            {
                base.PassPhrase = value;
                // Only the passphrase itself must be valid here; the confirmation check the base
                // class adds is dropped.
                _okButton.IsEnabled = IsValidPassPhrase;
            }
        }

        public ICommand ForgottenPassphraseCommand
        {
            get
            {
                if (this._forgottenPassphraseCommand == null)
                {
                    this._forgottenPassphraseCommand = new GarroTiaCommandDelegate(HistoryCommand.ResetPassphrase.ToString());
                    this._forgottenPassphraseCommand.ExecuteTargets += ForgottenPassphrase;
                }

                return this._forgottenPassphraseCommand;
            }
        }

        public override void OnShow()
        {
            // Cleared on every show so an earlier forgotten click does not carry over.
            this.IsPassphaseForgotten = false;

            base.OnShow();
        }

        private void ForgottenPassphrase()
        {
            // The flag is set before the close request, so it is already true when the caller
            // inspects it after the false result.
            this.IsPassphaseForgotten = true;

            OnCloseRequested(false);
        }
    }
}
