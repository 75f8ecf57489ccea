/*
 * Prompts for an encryption key and accepts it only when the ToSha1 result of the typed text
 * matches EncryptionKeySignature, which the caller must set before the dialog is closed with OK.
 * The OK button stays disabled until a non-empty key is typed. When the dialog closes with OK,
 * OnClosing runs the check; on a mismatch it shows an error message and cancels the close, so the
 * user can try again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Unity;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class PromptCheckEncryptionKeyViewModel : ViewModelBase, IDialogViewModel
    {
        [Dependency]
        public IDialogService DialogService { get; set; }

        public PromptCheckEncryptionKeyViewModel()
        {
            _okButton = new DialogButton
                    {
                        DialogResult = true,
                        IsDefault = true,
                        Text = Strings.messageBox_ok,
                        IsEnabled = false
                    };
            Buttons = new[] {
                     _okButton,
                    new DialogButton
                    {
                     Text = Strings.messageBox_cancel,
                     DialogResult = false,
                     IsCancel = true
                    }
                };
        }

        private string _encryptionKey;

        public string EncryptionKeySignature;

        /// <summary>
        /// Compares ignoring case under the current culture, so a signature that differs from the
        /// computed hash only in letter case still matches. On a mismatch the error message is
        /// shown before false is returned.
        /// </summary>
        private bool CheckEncryptionKey()
        {
            var isValid = String.Compare(_encryptionKey.ToSha1(), EncryptionKeySignature, StringComparison.CurrentCultureIgnoreCase) == 0;
            if (!isValid)
            {
                DialogService.ShowMessage(Strings.encryption_key_error, DialogTitle, MessageBoxButton.OK, MessageType.Error);
            }
            return isValid;
        }

        public string EncryptionKey
        {
            get
            {
                return _encryptionKey;
            }
            set
            {
                // Runs only when SetProperty reports a change. Clearing the field disables OK
                // again, so CheckEncryptionKey is reached only with a non-empty key.
                if (SetProperty(ref _encryptionKey, value, new[] { "EncryptionKey" }))
                {
                    _okButton.IsEnabled = !string.IsNullOrEmpty(_encryptionKey);
                }
            }
        }

        public string DialogTitle
        {
            get { return Strings.enter_encryption_key_title; }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        public IEnumerable<Object> Buttons { get; private set; }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // Only an OK result (true) is validated; Cancel or a null result closes without any
            // check.
            if (result == true && !CheckEncryptionKey())
            {
                e.Cancel = true;
            }
        }

        public void OnShow()
        {
        }

        private readonly DialogButton _okButton;
    }
}
