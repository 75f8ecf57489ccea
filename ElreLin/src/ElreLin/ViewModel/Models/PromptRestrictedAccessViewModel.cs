/*
 * Backs the dialog that activates, deactivates or changes restricted access. The caller picks a
 * PromptRestrictedAccessMode, which sets the title, and the view fills in the administrator email
 * and passwords. ValidateInput runs from the input setters to enable OK. OnClosing does the real
 * checks on OK, including a password check against the remoting client when deactivating or
 * modifying, and cancels the close when any check fails. The forgotten-password command closes the
 * dialog with a false result and leaves IsPassphaseForgotten set, so it can be told apart from a
 * plain cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.ViewModel.Common;
using GarraLia.Utils.Extensions.Core;

namespace ElreLin.ViewModel.Models
{
	/// <summary>
	/// Selects the dialog title and which checks OnClosing runs; CloseAlert and CreateAlert have no
	/// title case in InitTitle.
	/// </summary>
	public enum PromptRestrictedAccessMode
	{
		Create,
		Desactivate,
		ModifyEmail,
		ModifyPassword,
		CloseAlert,
		CreateAlert,
	}

	public class PromptRestrictedAccessViewModel : ViewModelBase, IDialogViewModel
	{
		private readonly IViewModelSelector _modelSelector;

		private string _title;
		private string _confirmationPassword;
		private string _password;
		private string _oldPassword;

		private string _administratorEmail;

		PromptRestrictedAccessMode _mode;

		bool _dontDisplayMessageChecked;
		bool _dontDisplayMessageVisible;

		/// <summary>
		/// Asks the remoting client whether password matches the admin profile for the current
		/// administrator email. Every failure path tells the user and returns false: a wrong
		/// password shows an invalid-password message, a lost connection shows a connection
		/// message, and any other exception goes to ShowError.
		/// </summary>
		public bool CheckUserProfilePassword(string password)
		{
			IDialogService message = GetService<IDialogService>();
			try
			{
				bool result;
				result = _modelSelector.RemotingClientInstance.CheckUserProfilePassword(UserProfile.Admin, _administratorEmail, password);
				if (result == false)
					message.ShowMessage(Strings.passd_invalid, Strings.configuration_restrictedaccess, MessageBoxButton.OK, MessageType.Error);
				return result;
			}
			catch (CommunicationLostException)
			{
				message.ShowMessage(Strings.wait_connectionLost, Strings.configuration_restrictedaccess, MessageBoxButton.OK, MessageType.Error);
				return false;
			}
			catch (Exception ex)
			{
				message.ShowError(ex);
				return false;
			}
		}

		public string DialogTitle
		{
			get { return _title; }
			set { SetProperty(ref _title, value, "DialogTitle"); }
		}

		public PromptRestrictedAccessViewModel(IViewModelSelector modelSelector)
		{
			_modelSelector = modelSelector;
			// The "don't display" checkbox is offered only while the local preference to hide the
			// restricted-access message is not already set.
			DontDisplayMessageVisible = _modelSelector.RemotingClientInstance.LocalApplicationPref.DontDisplayRestrictedAccessMessage == false;

			_okButton = new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok };
			_cancelButton = new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel };
			Buttons = new[] { _okButton, _cancelButton };
			// Starts Password as empty rather than null. If SetProperty reports a change,
			// ValidateInput runs and needs _okButton, which is why the buttons are created first.
			Password = "";
			// _mode still holds its default, Create, here, so the activation title is set;
			// assigning Mode later updates the title.
			InitTitle();
		}

		private void InitTitle()
		{
			// CloseAlert and CreateAlert match no case, so DialogTitle keeps whatever it held
			// before.
			switch (_mode)
			{
				case PromptRestrictedAccessMode.Create:
					DialogTitle = Strings.configuration_activate_restricted_access;
					break;
				case PromptRestrictedAccessMode.Desactivate:
					DialogTitle = Strings.configuration_desactivate;
					break;
				case PromptRestrictedAccessMode.ModifyEmail:
					DialogTitle = Strings.configuration_modify_administrator_email;
					break;
				case PromptRestrictedAccessMode.ModifyPassword:
					DialogTitle = Strings.configuration_modify_administrator_password;
					break;
			}
		}

		void ValidateInput()
		{
			// && binds tighter than ||, so OK is enabled in three cases: when deactivating, when a
			// password or confirmation and an email are entered, or when the box is checked with
			// both password and email empty. For example, an email with both password fields empty
			// and the box unchecked gives false.
			_okButton.IsEnabled = Mode == PromptRestrictedAccessMode.Desactivate || RestrictedAccessToActivate || DontDisplayMessageChecked && string.IsNullOrEmpty(Password) && string.IsNullOrEmpty(AdministratorEmail);
		}
		public string AdministratorEmail
		{
			get{return _administratorEmail;}
			set
			{
				if (SetProperty(ref _administratorEmail, value, "AdministratorEmail"))
				{
					ValidateInput();
				}
			}
		}
		public string OldPassword
		{
			get { return _oldPassword; }
			set { SetProperty(ref _oldPassword, value, "OldPassword", "IsValidPassword", "IsValidConfirmationPassword"); }
		}

		public string Password
		{
			get { return _password; }
			set
			{
				if (SetProperty(ref _password, value, "Password", "IsValidPassword", "IsValidConfirmationPassword"))
				{
					ValidateInput();
				}
			}
		}

		public string ConfirmationPassword
		{
			get { return _confirmationPassword; }
			set
			{
				if (SetProperty(ref _confirmationPassword, value, "ConfirmationPassword", "IsValidPassword", "IsValidConfirmationPassword"))
				{
					ValidateInput();
				}
			}
		}

		public bool DontDisplayMessageVisible
		{
			get { return _dontDisplayMessageVisible; }
			set { SetProperty(ref _dontDisplayMessageVisible, value, "DontDisplayMessageVisible"); }
		}

		public bool DontDisplayMessageChecked
		{
			get { return _dontDisplayMessageChecked; }
			set
			{
				if (SetProperty(ref _dontDisplayMessageChecked, value, "DontDisplayMessageChecked"))
				{
					ValidateInput();
				}
			}
		}

		public PromptRestrictedAccessMode Mode
		{
			get { return _mode; }
			set
			{
				if (SetProperty(ref _mode, value, "CreationMode"))
					InitTitle();
			}
		}

		/// <summary>
		/// Needs at least eight characters: "abcdefg" (7) fails and "abcdefgh" passes. The
		/// OldPassword, Password and ConfirmationPassword setters all raise change notices for this
		/// property and the next one.
		/// </summary>
		public bool IsValidPassword
		{
			get { return Password != null && Password.Length >= 8; }
		}

		public bool IsValidConfirmationPassword
		{
			get { return Password == ConfirmationPassword; }
		}

		public bool IsPassphaseForgotten { get; internal set; }

		/// <summary>
		/// True when either password field is non-empty and an email is given. OnClosing uses it to
		/// decide whether the email and password rules apply, and it guarantees _administratorEmail
		/// is non-empty before the email format check.
		/// </summary>
		public bool RestrictedAccessToActivate
		{
			get { return (!string.IsNullOrEmpty(Password) || !string.IsNullOrEmpty(ConfirmationPassword)) && !string.IsNullOrEmpty(AdministratorEmail); }
		}


		GarroTiaCommandDelegate _forgottenPasswordCommand;
		public ICommand ForgottenPasswordCommand
		{
			get
			{
				if (_forgottenPasswordCommand == null)
				{
					_forgottenPasswordCommand = new GarroTiaCommandDelegate(HistoryCommand.OpenHelpForgottenPassword.ToString());
					_forgottenPasswordCommand.ExecuteTargets += ForgottenPassword;
				}
				return _forgottenPasswordCommand;
			}
		}

		/// <summary>
		/// Closes through CloseRequested with false, so the flag set first is what tells this apart
		/// from a normal cancel.
		/// </summary>
		private void ForgottenPassword()
		{
			IsPassphaseForgotten = true;
			OnCloseRequested(false);
		}

#region IDialogViewModel

        public IEnumerable<object> Buttons { get; private set; }

        readonly DialogButton _okButton;
        readonly DialogButton _cancelButton;

        public void OnShow()
        {

        }

        public void OnClose(bool? result)
        {
        }

        /// <summary>
        /// Runs on any close but checks only on OK; each failed check sets e.Cancel, which keeps
        /// the dialog open.
        /// </summary>
        public void OnClosing(CancelEventArgs e, bool? result)
        {
            if (result==true)
            {
                // The email format is checked first and returns early, so a badly formed address
                // is rejected before any password is sent to the remoting client.
                if (_mode!= PromptRestrictedAccessMode.Desactivate && RestrictedAccessToActivate && !_administratorEmail.IsValidEmailAdress())
                {
					GetService<IDialogService>().ShowMessage(Strings.email_format_error , Strings.EmailFormatErrorTitle,MessageBoxButton.OK,MessageType.Error);
                    e.Cancel = true;
                    return;
                }
                // Assigns rather than ORs e.Cancel; in Create and CreateAlert no earlier step can
                // have set it, because the email failure returns.
                if ((_mode == PromptRestrictedAccessMode.Create || _mode == PromptRestrictedAccessMode.CreateAlert) && RestrictedAccessToActivate)
                    e.Cancel = !IsValidPassword || !IsValidConfirmationPassword;

                if (_mode == PromptRestrictedAccessMode.Desactivate || _mode == PromptRestrictedAccessMode.ModifyEmail)
                {
                    // In these modes Password holds the current admin password, not a new one.
                    if (!CheckUserProfilePassword(Password))
                        e.Cancel = true;
                }
                if (_mode == PromptRestrictedAccessMode.ModifyPassword)
                {
                    if (!CheckUserProfilePassword(OldPassword))
                        e.Cancel = true;

                    // Runs after the old-password check and keeps its result, so a wrong old
                    // password still keeps the dialog open.
                    if (RestrictedAccessToActivate)
                        e.Cancel = e.Cancel || !IsValidPassword || !IsValidConfirmationPassword;
                }
            }
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;
        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
            if (handler != null) handler(this, new CloseRequestedEventArgs(dialogResult));
        }

#endregion
    }
}
