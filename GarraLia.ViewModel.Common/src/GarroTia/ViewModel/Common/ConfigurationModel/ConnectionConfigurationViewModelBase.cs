/*
 * Edits the connection settings kept in the remoting client's local preferences: user name,
 * password and retry count, with proxy settings handled by a ProxyViewModel. SetOriginalValues
 * copies the stored values into fields and decrypts the password, and CancelChanges reruns it;
 * edits only mark the model dirty. ApplyChanges synchronizes configuration, saves a dirty proxy,
 * and sends a changed password to the server before storing it encrypted locally. It then saves
 * preferences and configuration. Dirty combines this model's own flag with the proxy's flag.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.SoftwareInfo;

namespace GarroTia.ViewModel.Common.ConfigurationModel
{
	public class ConnectionConfigurationViewModelBase : ConfigurationViewModelBase
	{
		public ConnectionConfigurationViewModelBase(IViewModelSelector modelselector)
			: base(modelselector)
		{
			// SetOriginalValues goes through setters that set Dirty to true, so the flag is
			// cleared afterwards.
			SetOriginalValues();
			Dirty = false;
		}

        protected override void SetOriginalValues()
        {
	        IApplicationPreferences appPref = _modelSelector.RemotingClientInstance.ApplicationPreferences;

	        UserName = appPref.Local.UserName;
			UserPassword = CryptoManager.LocalDecrypt(appPref.Local.UserPassword);
			_maxConnexionRetry = appPref.Local.MaxConnectionRetry;
	        // A new proxy view model is built on each load, so cancelling also throws away proxy
	        // edits.
	        Proxy = new ProxyViewModel(_modelSelector);
	        Proxy.PropertyChanged += Proxy_PropertyChanged;
        }

        private void Proxy_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
	        // Only the proxy's Dirty changes are passed on, because this model's Dirty getter
	        // includes the proxy's flag.
	        if (e.PropertyName == "Dirty")
	        {
		        OnPropertyChanged("Dirty");
	        }
        }


        #region Commands

        /// <summary>
        /// The old password is checked against the current in-memory value, which may be an edit
        /// not yet applied. The checks run in order: old password, non-empty new password, matching
        /// confirmation. The first failure shows its message and stops. On success only the local
        /// property changes; the server gets the new password in ApplyChanges.
        /// </summary>
        private void ChangePassword()
		{
			var prompt = new PromptPasswordChangeViewModel{ UserName = _userName };
			if (GetService<IDialogService>().Show(prompt) == true)
			{
				if (prompt.OldPassword != _userPassword)
				{
					GetService<IDialogService>().ShowMessage(Strings.connection_passwordincorrect, Strings.connection_titlepassworderror);
					prompt.OldPassword = "";
                    return;
				}
				if (prompt.NewPassword.Length == 0)
				{
					GetService<IDialogService>().ShowMessage(Strings.connection_enterpassword, Strings.connection_titlepassworderror);
					prompt.NewPassword = prompt.CheckPassword = "";
                    return;
				}
                if (prompt.NewPassword != prompt.CheckPassword)
				{
					GetService<IDialogService>().ShowMessage(Strings.connection_passwordmismatch, Strings.connection_titlepassworderror);
					prompt.NewPassword = prompt.CheckPassword = "";
                    return;
				}
				UserPassword = prompt.NewPassword;
			}

		}

		#endregion

		#region Functions

        public override void ApplyChanges()
        {
            // If synchronizing fails, every pending edit, including proxy edits, is reverted and
            // nothing is saved.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();
                return;
            }
            if (Proxy.Dirty)
            {
                string errorMsg;
                // An invalid proxy stops the whole apply before the password and retry settings
                // are written, and the model stays dirty.
                if (!Proxy.IsValid(out errorMsg))
                {
                    GetService<IDialogService>().ShowMessage(errorMsg, Strings.connection_titleproxyerror);
                    return;
                }
                Proxy.Save();
                UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ConfigConnection, GetActionContext());
	            _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand
	            {
		            CommandName = HistoryCommand.SetProxy.ToString(),
		            ScreenName = GetType().Name
	            });
            }
            IApplicationPreferences appPref = _modelSelector.RemotingClientInstance.ApplicationPreferences;
            if (_userPassword != CryptoManager.LocalDecrypt(appPref.Local.UserPassword))
            {
                // The server must accept the new password before it is written locally; if it
                // refuses, the field is reset to the stored password.
                if (!_modelSelector.RemotingClientInstance.ChangePassword(_userPassword))
                {
                    GetService<IDialogService>().ShowMessage(
                        Strings.connection_cannotchangepassword, Strings.connection_titlepassworderror);
                    UserPassword = CryptoManager.LocalDecrypt(appPref.Local.UserPassword);
                    return;
                }
                appPref.Local.UserPassword = CryptoManager.LocalEncrypt(_userPassword);
	            _modelSelector.RemotingClientInstance.AddUserCommand(new UserCommand
	            {
		            CommandName = HistoryCommand.ChangePassword.ToString(),
		            ScreenName = GetType().Name
	            });
            }
	        appPref.Local.MaxConnectionRetry = _maxConnexionRetry;
	        _modelSelector.RemotingClientInstance.SavePreferences();
	        _modelSelector.RemotingClientInstance.SaveConfiguration();
	        // This clears only this model's own flag; the Dirty getter still includes the proxy's
	        // flag.
	        Dirty = false;
        }


        #endregion

        #region Props

        private string _userPassword;
		public string UserPassword
		{
			get { return _userPassword; }
			set
			{
				if (_userPassword != value)
				{
					_userPassword = value;
					OnPropertyChanged("UserPassword");
					Dirty = true;
				}
			}
		}

		private string _userName;
		public string UserName
		{
			get { return _userName; }
			private set
			{
				if (_userName != value)
				{
					_userName = value;
					OnPropertyChanged("UserName");
					Dirty = true;
				}
			}
		}

		private ProxyViewModel _proxy;

		public ProxyViewModel Proxy
		{
			get { return _proxy; }
			set
			{
				_proxy = value;
				OnPropertyChanged("Proxy");
			}
		}


		private bool _dirty;

		public bool Dirty
		{
			// Uses a non-short-circuit OR of both flags, so _proxy must already be set, which
			// SetOriginalValues does.
			get { return _dirty | _proxy.Dirty; }
			set
			{
				_dirty = value;
				OnPropertyChanged("Dirty");
			}
		}

		private int _maxConnexionRetry;
		/// <summary>
		/// Shown in units of six stored retries, using integer division. A stored 20 reads as 3,
		/// and setting 3 stores 18, so a remainder is dropped when a value is shown and then saved
		/// back.
		/// </summary>
		public int MaxRetryDuration
		{
			get { return _maxConnexionRetry / 6; }
			set
			{
				_maxConnexionRetry = value * 6;
				OnPropertyChanged("MaxRetryDuration");
				Dirty = true;
			}
		}
		public bool CanChangePassword
		{
			get { return SoftwareConfig.CanChangePassword; }
		}
		#endregion

		#region Commands

		private GarroTiaCommandDelegate _changePassword;

		public ICommand ChangePasswordCommand
		{
			get
			{
				if (_changePassword == null)
				{
					_changePassword = new GarroTiaCommandDelegate(HistoryCommand.ChangePassword.ToString());
					_changePassword.ExecuteTargets += ChangePassword;
				}
				return _changePassword;
			}
		}

		#endregion


		public override bool IsDirty
		{
			get { return Dirty; }
		}

		public override void CancelChanges()
		{
			SetOriginalValues();
			Dirty = false;
		}

		public override object GetActionContext()
		{
			// The password is not included in the logged context.
			return new { UserName, Proxy = Proxy.GetActionContext() };
		}

	}
}
