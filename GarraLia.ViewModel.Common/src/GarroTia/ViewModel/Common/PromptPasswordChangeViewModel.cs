/*
 * Drives a password change dialog with old, new and confirmation fields. Each field setter checks
 * the fields again and enables OK only when all three are non-empty and the new password matches
 * its confirmation. The complexity rule is checked only when the dialog is closing with OK; if it
 * fails, an error box is shown and the close is cancelled so the user can edit the fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using GarraLia.ViewModel.Common;
using GarraLia.Common.Service;
using GarraLia.Localization;

namespace GarroTia.ViewModel.Common
{
    public class PromptPasswordChangeViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly DialogButton _okButton;
        private readonly DialogButton _cancelButton;
        private string _oldPassword;
        private string _userName;
        private string _errorMessage;
        /// <summary>
        /// The new and confirmation fields start as "", not null, so the complexity check on close
        /// never gets a null string.
        /// </summary>
        private string _newPassword = "";
        private string _checkPassword = "";

        public PromptPasswordChangeViewModel()
        {
            // OK starts disabled, since all fields are empty until the user types.
            _okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok, IsEnabled = false };
            _cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
            Buttons = new[] { _okButton, _cancelButton };
        }

        protected void CheckPasswordValid()
        {
            bool valid = true;

            // Example: old "a", new "Xy", check "Xz" disables OK because of the mismatch; making
            // check "Xy" enables it.
            if ( String.IsNullOrEmpty(_oldPassword) || String.IsNullOrEmpty(_newPassword) || String.IsNullOrEmpty(_checkPassword) )
            {
                valid = false;
            }
            else if (_newPassword != _checkPassword )
            {
                valid = false;
            }
            _okButton.IsEnabled = valid;
        }

        /// <summary>
        /// Requires at least 8 characters, one upper case letter, one lower case letter, one digit
        /// and one character from the localized special character list. "Abcdefg1" fails only on
        /// the last rule, while "Abcdef1!" passes if '!' is in that list.
        /// </summary>
        private static bool CheckPasswordComplexity(string password)
        {
            if(password.Length < 8)
            {
                return false;
            }
            if (!password.Any(char.IsUpper))
            {
                return false;
            }
            if (!password.Any(char.IsLower))
            {
                return false;
            }
            if (!password.Any(char.IsDigit))
            {
                return false;
            }
            // Intersect treats both strings as character sequences, so any shared character
            // counts.
            if (!password.Intersect(LocalizedStrings.Instance.password_special_chars).Any())
            {
                return false;
            }

            return true;
        }

        public string OldPassword
        {
            get { return _oldPassword; }
            set
            {
                _oldPassword = value;
                OnPropertyChanged();
                CheckPasswordValid();
            }
        }
        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                _newPassword = value;
                OnPropertyChanged();
                CheckPasswordValid();
            }
        }
        public string CheckPassword
        {
            get { return _checkPassword; }
            set
            {
                _checkPassword = value;
                OnPropertyChanged();
                CheckPasswordValid();
            }
        }
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged();
            }
        }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged();
                // HasError is derived from ErrorMessage, so its change is raised here as well.
                OnPropertyChanged("HasError");
            }
        }

        public bool HasError
        {
            get { return !string.IsNullOrEmpty(_errorMessage); }
        }

        public string DialogTitle
        {
            get { return Strings.connection_changepassword; }
        }

        public IEnumerable<object> Buttons { get; private set; }

        public void OnShow()
        {

        }
        public void OnClose(bool? result)
        {

        }
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            // Only an OK close is checked; Cancel or a null result always closes.
            if (result == true)
            {
                if (!CheckPasswordComplexity(_newPassword))
                {
                    string msg = string.Format(Strings.password_not_complex_enough, Strings.password_special_chars);
                    GetService<IDialogService>().ShowMessage(msg, Strings.passd_invalid, MessageBoxButton.OK, MessageType.Error);
                    // Cancelling the close keeps the dialog open with the entered values.
                    e.Cancel = true;
                }
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            var handler = CloseRequested;
            // The handler is read once into a local, so the null check and the call use the same
            // delegate.
            if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
        }

        public bool ShowLogo
        {
            get { return true; }
        }
    }
}
