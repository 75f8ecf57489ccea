/*
 * Edits the restricted-access protection settings and holds them locally until ApplyChanges pushes
 * them to the remoting client. SetOriginalValues loads the three flags from the user profile, and
 * the administrator email and password change only through prompt dialogs built on
 * PromptRestrictedAccessViewModel. Turning restricted access on or off must first pass a prompt. A
 * declined prompt leaves the field unchanged and re-notifies the view so the control snaps back.
 * Every accepted edit sets Dirty, which IsDirty exposes; CancelChanges and a successful
 * ApplyChanges clear it, and applying also saves the configuration, records a user action and
 * updates PermissionProvider.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.ViewModel.Common;
using GarraLia.ViewModel.Common.ConfigurationModel;
using GarraLia.ViewModel.Common.FeaturePermission;

namespace ElreLin.ViewModel.Models.ConfigurationModel
{
    public class ProtectionChangeViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// The constructor replaces this initializer by comparing the profile's encryption mode
        /// with AUTO.
        /// </summary>
        private readonly bool _encryptionModeAuto = true;
        private string _administratorEmail;
        /// <summary>
        /// Holds only a password typed into a prompt during this session and is cleared when the
        /// model reloads from the profile.
        /// </summary>
        private string _administratorPassword;
        private GarroTiaCommandDelegate _resetPassword;
        private bool _isRestrictedAccess;
        private bool _isBackupEnabled;
        private bool _isRestoreEnabled;
        /// <summary>
        /// Backing field for Dirty; every accepted edit sets it, and loading, cancelling and a
        /// successful apply clear it.
        /// </summary>
        private bool _dirty;

        public ProtectionChangeViewModel(IViewModelSelector modelselector) : base(modelselector)
        {
            _encryptionModeAuto = _modelSelector.RemotingClientInstance.UserInfo.Encryption.EncryptionMode == GarraLia.RemotingSharedLib.Business.UserContent.EncryptionMode.AUTO;

            // SetOriginalValues writes the fields through SetProperty rather than through the
            // property setters, so it never sets Dirty; the explicit reset then raises a Dirty
            // notification for the initial state.
            SetOriginalValues();
            Dirty = false;
        }

        public override bool IsDirty => Dirty;

        public override void CancelChanges()
        {
            SetOriginalValues();
            Dirty = false;
        }

        protected override void SetOriginalValues()
        {
            // The password is not read from the profile; it is cleared so a cancel drops any value
            // typed in an earlier dialog.
            _administratorPassword = null;
            SetProperty(ref _isRestrictedAccess, _modelSelector.RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess, "IsRestrictedAccess");
            SetProperty(ref _isBackupEnabled, _modelSelector.RemotingClientInstance.UserInfo.UserProfile.AuthorizeBackup, "IsBackupEnabled");
            SetProperty(ref _isRestoreEnabled, _modelSelector.RemotingClientInstance.UserInfo.UserProfile.AuthorizeRestore, "IsRestoreEnabled");

            // The email gets no change notification; only the prompts and ApplyChanges read it
            // back.
            _administratorEmail = _modelSelector.RemotingClientInstance.UserInfo.UserProfile.AdministratorEmail;
        }

        public override void ApplyChanges()
        {
            // When synchronisation fails nothing is sent, and CancelChanges discards the staged
            // edits, including any prompted email or password, by reloading from the profile.
            if (!_modelSelector.SynchronizeConfiguration())
            {
                CancelChanges();

                return;
            }

            // The profile is updated before SaveConfiguration, so the saved configuration includes
            // the new access values.
            _modelSelector.RemotingClientInstance.SetUserProfileAccess(IsRestrictedAccess, _administratorEmail, _administratorPassword, _isBackupEnabled, _isRestoreEnabled);

            var context = this.GetActionContext();
            UserActionSerializer.AddUserAction(_modelSelector.RemotingClientInstance, UserActionType.ProtectionDataChanged, context);

            _modelSelector.RemotingClientInstance.SaveConfiguration();

            // The model selector and PermissionProvider each keep their own copy of the restricted
            // flag, and both are updated only after the save.
            _modelSelector.IsRestrictedAccess = IsRestrictedAccess;

            PermissionProvider.SetRestrictedAccess(IsRestrictedAccess, _isBackupEnabled, _isRestoreEnabled);
            Dirty = false;

            // Enabling restriction sends the user to the dashboard; disabling it leaves this page
            // open.
            if (IsRestrictedAccess)
            {
                _modelSelector.GotoDashboard();
            }
        }

        public bool EncryptionModeAuto => _encryptionModeAuto;

        public bool IsRestrictedAccess
        {
            get { return _isRestrictedAccess; }
            set
            {
                // Writing the current value does nothing, so re-binding the same state never shows
                // a prompt.
                if (_isRestrictedAccess != value)
                {
                    // The prompt runs before the field changes, so CanChangeRestrictedAccess still
                    // sees the old value and uses it to choose between activating and
                    // deactivating.
                    if (CanChangeRestrictedAccess())
                    {
                        SetProperty(ref _isRestrictedAccess, value, "IsRestrictedAccess");

                        // Turning restriction off also clears both permissions, and their setters
                        // mark the model dirty when a value actually changes.
                        if (!value)
                        {
                            IsBackupEnabled = false; 
                            IsRestoreEnabled = false;
                        }                        
                        Dirty = true;
                    }
                    else
                    {
                        // The declined value is not stored. The notification is queued on the
                        // dispatcher instead of raised inline, so it arrives after the current
                        // binding update and the bound control re-reads the unchanged value.
                        var action = new Action(() => { OnPropertyChanged("IsRestrictedAccess"); });
                        Application.Current.Dispatcher.BeginInvoke(action);
                    }
                }
            }
        }

        public bool IsBackupEnabled
        {
            get { return _isBackupEnabled; }
            set
            {
                // Dirty is set only when SetProperty returns true, meaning the stored value
                // changed.
                if (SetProperty(ref _isBackupEnabled, value, "IsBackupEnabled"))
                {
                    Dirty = true;
                }
            }
        }

        public bool IsRestoreEnabled
        {
            get { return _isRestoreEnabled; }
            set
            {
                if (SetProperty(ref _isRestoreEnabled, value, "IsRestoreEnabled"))
                {
                    Dirty = true;
                }
            }
        }

        public bool Dirty
        {
            get { return _dirty; }
            // The setter notifies on every write, even when the value is the same.
            set
            {
                _dirty = value;
                OnPropertyChanged("Dirty");
            }
        }

        private void ResetPassword()
        {
            try
            {
                _modelSelector.RemotingClientInstance.ResetPassword(); 
                GetService<IDialogService>().ShowMessage(Strings.protection_resetpassword_messageok, Strings.protection_resetpassword, MessageBoxButton.OK, MessageType.Information);
            }
            catch (CommunicationLostException)
            {
                // A lost connection gets its own message; any other exception falls through to the
                // generic error display.
                GetService<IDialogService>().ShowMessage(Strings.wait_connectionLost, Strings.protection_resetpassword, MessageBoxButton.OK, MessageType.Error);
            }
            catch (Exception e)
            {
                GetService<IDialogService>().ShowError(e); 
            }
        }

        public string ProductName => _modelSelector.ProductName;

        private GarroTiaCommandDelegate _applyChanges;
        private GarroTiaCommandDelegate _modifyAdminEmailCommand;
        private GarroTiaCommandDelegate _modifyPasswordCommand;
        private GarroTiaCommandDelegate _restrictedAccessCommand;

        public ICommand ApplyChangesCommand
        {
            get
            {
                // Each command below is built on first read and cached, so its handler is attached
                // once and all bindings share one instance.
                if (_applyChanges == null)
                {
                    _applyChanges = new GarroTiaCommandDelegate(HistoryCommand.UPDATE_PROTECTION.ToString());
                    _applyChanges.ExecuteTargets += ApplyChanges;
                }
                return _applyChanges;
            }
        }

        public ICommand ModifyAdminEmailCommand
        {
            get
            {
                if (_modifyAdminEmailCommand == null)
                {
                    _modifyAdminEmailCommand = new GarroTiaCommandDelegate();
                    _modifyAdminEmailCommand.ExecuteTargets += ModifyAdminEmail;
                }
                return _modifyAdminEmailCommand;
            }
        }
        
        public ICommand ModifyPasswordCommand
        {
            get
            {
                if (_modifyPasswordCommand == null)
                {
                    _modifyPasswordCommand = new GarroTiaCommandDelegate();
                    _modifyPasswordCommand.ExecuteTargets += ModifyPassword;
                }
                return _modifyPasswordCommand;
            }
        }

        public ICommand RestrictedAccessCommand
        {
            get 
            {
                if (_restrictedAccessCommand == null)
                {
                    _restrictedAccessCommand = new GarroTiaCommandDelegate(HistoryCommand.UPDATE_RESTRICTEDMODE.ToString());
                    _restrictedAccessCommand.ExecuteTargets += () =>
                    {                        
                    };
                }
                return _restrictedAccessCommand;
            }
        }

        public ICommand ResetPasswordCommand
        {
            get
            {
                if (_resetPassword == null)
                {
                    _resetPassword = new GarroTiaCommandDelegate(HistoryCommand.AUTHENTICATION_KEY_RESETED.ToString());
                    _resetPassword.ExecuteTargets += ResetPassword;
                }
                return _resetPassword;
            }
        }

        /// <summary>
        /// Checked against PermissionProvider on every read; nothing is cached here.
        /// </summary>
        public bool CanResetPassword => PermissionProvider.Has(PermissionFeature.PROTECTIONS_RESETPASSWORD);

        private bool CanChangeRestrictedAccess()
        {
            // Only a result of true allows the change; false and null both reject it. Example:
            // with IsRestrictedAccess false, the Create prompt is shown, and if it returns false
            // or null the setter takes the re-notify path.
            return (!IsRestrictedAccess ? ActivateRestrictedMode() : DesactivateRestrictedMode()) == true;
        }

        private bool? ActivateRestrictedMode()
        {
            var model = new PromptRestrictedAccessViewModel(_modelSelector)
                            {
                                Mode = PromptRestrictedAccessMode.Create
                            };
            var result = GetService<IDialogService>().Show(model);
            if (result == true)
            {
                // The new email and password live only in these fields until ApplyChanges sends
                // them.
                _administratorEmail = model.AdministratorEmail;
                _administratorPassword = model.Password;

                // Dirty is set here and set again by the IsRestrictedAccess setter once this
                // returns true.
                Dirty = true;
            }

            return result;
        }

        private bool? DesactivateRestrictedMode()
        {
            // Stays null unless the prompt is confirmed, so leaving through the
            // forgotten-passphrase path still rejects the change.
            bool? result = null;
            var model = new PromptRestrictedAccessViewModel(_modelSelector)
                            {
                                Mode = PromptRestrictedAccessMode.Desactivate, 
                                AdministratorEmail = _administratorEmail
                            };
            var modalResult = GetService<IDialogService>().Show(model);
            if (modalResult == true)
            {
                // The credentials are cleared, so ApplyChanges then sends a null email and
                // password along with the unrestricted flag.
                _administratorEmail = null;
                _administratorPassword = null;

                Dirty = true;
                result = true;
            }
            else if (model.IsPassphaseForgotten)
            {
                // The model selector handles the reset; restricted access stays on because result
                // remains null.
                _modelSelector.ResetForgottenPassword();
            }

            return result;
        }

        private void ModifyAdminEmail()
        {
            // The prompt is pre-filled with the current email, and on confirmation both the new
            // email and the password entered with it are staged.
            var model = new PromptRestrictedAccessViewModel(_modelSelector)
                            {
                                Mode = PromptRestrictedAccessMode.ModifyEmail,
                                AdministratorEmail = _administratorEmail
                            };
            var result = GetService<IDialogService>().Show(model);
            if (result == true)
            {
                _administratorEmail = model.AdministratorEmail;
                _administratorPassword = model.Password;
                Dirty = true;
            }
            else if (model.IsPassphaseForgotten)
            {
                _modelSelector.ResetForgottenPassword();
            }
        }
        private void ModifyPassword()
        {
            // Only the password is replaced; the email passed in is left as it was.
            var model = new PromptRestrictedAccessViewModel(_modelSelector)
                            {
                                Mode = PromptRestrictedAccessMode.ModifyPassword,
                                AdministratorEmail = _administratorEmail
                            };
            var result = GetService<IDialogService>().Show(model);
            if (result == true)
            {
                _administratorPassword = model.Password;
                Dirty = true;
            }
            else if (model.IsPassphaseForgotten)
            {
                // As in the other prompts, a forgotten passphrase starts the model selector's
                // reset and stages nothing.
                _modelSelector.ResetForgottenPassword();
            }
        }
    }
}
