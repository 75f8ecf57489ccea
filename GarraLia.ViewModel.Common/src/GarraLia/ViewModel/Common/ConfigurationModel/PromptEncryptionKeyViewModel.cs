/*
 * Asks the user to choose an encryption key by typing it twice, or to continue without one. The
 * validate button is enabled only while the key has at least 8 characters and both fields are
 * equal, and every edit to either field re-evaluates this through UpdateButtons. When the dialog
 * closes with a true result, OnClosing repeats an equality check and cancels the close with an
 * error message if that check fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Unity;
using GarraLia.Common.Service;
using GarraLia.Localization;

namespace GarraLia.ViewModel.Common.ConfigurationModel
{
    public class PromptEncryptionKeyViewModel : ViewModelBase, IDialogViewModel
    {
        [Dependency]
        public IDialogService DialogService { get; set; }

        public PromptEncryptionKeyViewModel()
        {
            // Evaluated against the initial empty strings, so the button starts disabled: a length
            // of 0 is below 8.
            _yesButton = new DialogButton
                    {
                        DialogResult = true,
                        IsDefault = true,
                        Text = Strings.messageBox_validate,
                        IsEnabled = IsValidEncryptionKey && IsValidCheckEncryptionKey
                    };
            var noButton = new DialogButton
                             {
                                 DialogResult = false,
                                 IsCancel = true,
                                 Text = Strings.messageBox_continueWithoutPassword
                             };
            Buttons = new[] { _yesButton, noButton };
        }

        private string _encryptionKey = "";

        public string EncryptionKey
        {
            get
            {
                return _encryptionKey;
            }
            set
            {
                // Both validity properties read both fields, so each setter raises notifications
                // for them as well as for itself, and the button state is recomputed.
                if (SetProperty(ref _encryptionKey, value, new[] { "EncryptionKey", "IsValidEncryptionKey", "IsValidCheckEncryptionKey" }))
                {
                    UpdateButtons();
                }
            }
        }

        private string _confirmEncryptionKey = "";

        public string ConfirmEncryptionKey
        {
            get
            {
                return _confirmEncryptionKey;
            }
            set
            {
                // Mirrors the EncryptionKey setter, because a change to the confirmation alone can
                // turn the match on or off.
                if (SetProperty(ref _confirmEncryptionKey, value, new[] { "ConfirmEncryptionKey", "IsValidEncryptionKey", "IsValidCheckEncryptionKey" }))
                {
                    UpdateButtons();
                }
            }
        }

        public bool IsValidEncryptionKey
        {
            get
            {
                return EncryptionKey.Length >= 8; // Password at least 8 length
            }
        }

        /// <summary>
        /// Being virtual, this can be overridden by a derived class to change the confirmation rule
        /// that UpdateButtons uses.
        /// </summary>
        public virtual bool IsValidCheckEncryptionKey
        {
            get
            {
                return EncryptionKey == ConfirmEncryptionKey;
            }
        }

        private void UpdateButtons()
        {
            _yesButton.IsEnabled = IsValidEncryptionKey && IsValidCheckEncryptionKey;
        }

        /// <summary>
        /// Both fields empty counts as valid; otherwise the two must match exactly under ordinal
        /// comparison. Example: "secret12" against "Secret12" fails, and "" against "" passes. The
        /// 8-character rule is not repeated here.
        /// </summary>
        private bool CheckEncryptionKey()
        {
            if (!string.IsNullOrEmpty(_encryptionKey) || !string.IsNullOrEmpty(_confirmEncryptionKey)) // If we don't set an encryption key we accept it
            {
                if (String.CompareOrdinal(_encryptionKey, _confirmEncryptionKey) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        public string DialogTitle
        {
            get { return Strings.encryption_key_title; }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        public IEnumerable<Object> Buttons { get; private set; }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result == true && !CheckEncryptionKey())
            {
                DialogService.ShowMessage(Strings.encryption_key_confirm_error, DialogTitle, MessageBoxButton.OK, MessageType.Error);
                e.Cancel = true;
            }
        }

        public void OnShow()
        {
        }

        private readonly DialogButton _yesButton;
    }
}
