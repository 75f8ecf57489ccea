/*
 * Edits restricted-access protection: the on/off state, the administrator email and the
 * administrator password. Every change goes through a prompt dialog, and the results are held in
 * fields, marking the page Dirty. Turning the setting on or off is refused unless the prompt
 * confirms, and the bound control is then reverted. ApplyChanges sends the state, email and
 * password to the remoting client, saves preferences, records a user action and saves the
 * configuration. When protection ends up on, it also navigates to the dashboard.
 */
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib.Business;
using System;
using System.Windows;
using System.Windows.Input;
using GarroTia.ViewModel.Common.ConfigurationModel;
using GarroTia.ViewModel.Common;
using GarroTia.RemotingSharedLib.Business.UserContent;

namespace RalneFen.ViewModel.Models.ConfigurationModel
{
    public class ProtectionChangeViewModel : ConfigurationViewModelBase
    {
        private string _administratorEmail;
        /// <summary>
        /// Set only by the prompts and cleared on deactivation. It is passed to
        /// SetUserProfileAccess in ApplyChanges and is never reloaded from the client.
        /// </summary>
        private string _administratorPassword;
        private bool _isRestrictedAccess;
        private bool _dirty;
        private GarroTiaCommandDelegate _applyChanges;
        private GarroTiaCommandDelegate _modifyAdminEmailCommand;
        private GarroTiaCommandDelegate _modifyPasswordCommand;
        private GarroTiaCommandDelegate _restrictedAccessCommand;
        /// <summary>
        /// Set once in the constructor; true only when the user's encryption mode is Automatic.
        /// </summary>
        private readonly bool _encryptionModeAuto = true;

        public ProtectionChangeViewModel(IViewModelSelector modelselector) : base(modelselector)
        {
            this._encryptionModeAuto = this._modelSelector.RemotingClientInstance.UserInfo.Encryption.EncryptionMode == EncryptionMode.Automatic;
            this.SetOriginalValues();
            // Loading the original values leaves Dirty unchanged, so the constructor clears it
            // explicitly.
            this.Dirty = false;
        }

        public override bool IsDirty
        {
            get { return Dirty; }
        }

        public override void CancelChanges()
        {
            this.SetOriginalValues();
            this.Dirty = false;
        }

        /// <summary>
        /// Writes the backing field through SetProperty instead of the IsRestrictedAccess setter,
        /// so loading or cancelling never opens a prompt. The password field is not reset here.
        /// </summary>
        protected override void SetOriginalValues()
        {
            base.SetProperty<bool>(ref this._isRestrictedAccess, this._modelSelector.RemotingClientInstance.UserInfo.UserProfile.IsRestrictedAccess, "IsRestrictedAccess");
            this._administratorEmail = this._modelSelector.RemotingClientInstance.UserInfo.UserProfile.AdministratorEmail;
        }

        public override void ApplyChanges()
        {
            if (!this._modelSelector.SynchronizeConfiguration())
            {
                this.CancelChanges();
                return;
            }

            // The local state is set on the model selector before the client is updated.
            this._modelSelector.IsRestrictedAccess = this.IsRestrictedAccess;

            this._modelSelector.RemotingClientInstance.SetUserProfileAccess(this.IsRestrictedAccess, this._administratorEmail, this._administratorPassword);
            this._modelSelector.RemotingClientInstance.SavePreferences();

            UserActionSerializer.AddUserAction(this._modelSelector.RemotingClientInstance, UserActionType.Protection, this.GetActionContext());

            this._modelSelector.RemotingClientInstance.SaveConfiguration();

            this.Dirty = false;

            // Going to the dashboard happens only when protection is now on;
            // ShowAdministrationMode follows the same flag either way.
            if (this.IsRestrictedAccess)
                this._modelSelector.GotoDashboard();

            this._modelSelector.ShowAdministrationMode = this.IsRestrictedAccess;
        }

        public bool EncryptionModeAuto
        {
            get { return _encryptionModeAuto; }
        }

        public bool IsRestrictedAccess
        {
            get
            {
                return this._isRestrictedAccess;
            }
            // Assigning the current value does nothing. Otherwise CanChangeRestrictedAccess
            // prompts the user and the field changes only on confirmation.
            set
            {
                if (this._isRestrictedAccess != value)
                {
                    if (this.CanChangeRestrictedAccess())
                    {
                        SetProperty(ref _isRestrictedAccess, value, "IsRestrictedAccess");
                        this.Dirty = true;
                    }
                    else
                    {
                        // On refusal, the field keeps its old value and a notification is queued
                        // on the dispatcher. Because it runs after the current binding update, the
                        // bound control re-reads the unchanged value and reverts.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.OnPropertyChanged("IsRestrictedAccess");
                        }));
                    }
                }
            }
        }

        public bool Dirty
        {
            get { return this._dirty; }
            set
            {
                this._dirty = value;
                this.OnPropertyChanged("Dirty");
            }
        }

        public string ProductName
        {
            get
            {
                return this._modelSelector.ProductName;
            }
        }

        #region Commands

        /// <summary>
        /// Runs ApplyChanges and is named after a history command.
        /// </summary>
        public ICommand ApplyChangesCommand
        {
            get
            {
                if (this._applyChanges == null)
                {
                    this._applyChanges = new GarroTiaCommandDelegate(HistoryCommand.CUSTOM_PROTECTION_SAVE_CHANGES.ToString());
                    this._applyChanges.ExecuteTargets += this.ApplyChanges;
                }
                return this._applyChanges;
            }
        }

        public ICommand ModifyAdminEmailCommand
        {
            get
            {
                if (this._modifyAdminEmailCommand == null)
                {
                    this._modifyAdminEmailCommand = new GarroTiaCommandDelegate();
                    this._modifyAdminEmailCommand.ExecuteTargets += this.ModifyAdminEmail;
                }
                return this._modifyAdminEmailCommand;
            }
        }

        public ICommand ModifyPasswordCommand
        {
            get
            {
                if (this._modifyPasswordCommand == null)
                {
                    this._modifyPasswordCommand = new GarroTiaCommandDelegate();
                    this._modifyPasswordCommand.ExecuteTargets += this.ModifyPassword;
                }
                return this._modifyPasswordCommand;
            }
        }

        public ICommand RestrictedAccessCommand
        {
            get
            {
                if (_restrictedAccessCommand == null)
                {
                    _restrictedAccessCommand = new GarroTiaCommandDelegate(HistoryCommand.CUSTOM_PROTECTION_IS_CHANGE.ToString());
                    _restrictedAccessCommand.ExecuteTargets += delegate { }; //dummy to force canexecute event
                }
                return _restrictedAccessCommand;
            }
        }
        #endregion Commands

        #region IsRestrictedAccess implementation
        private bool CanChangeRestrictedAccess()
        {
            // Reads the value from before the change: if protection is on, the prompt is for
            // deactivation, otherwise for creation. Only an explicit true allows the change; null
            // and false both block it.
            bool? result = this.IsRestrictedAccess ? this.DesactivateRestrictedMode() : this.ActivateRestrictedMode();
            return result == true;
        }

        private bool? ActivateRestrictedMode()
        {
            var promptviewmodel = new PromptRestrictedAccessViewModel(this._modelSelector);
            promptviewmodel.Mode = PromptRestrictedAccessMode.Create;
            // On a true result the entered email and password are kept for ApplyChanges.
            var result = base.GetService<IDialogService>().Show(promptviewmodel);

            if (result == true)
            {
                this._administratorEmail = promptviewmodel.AdministratorEmail;
                this._administratorPassword = promptviewmodel.Password;
                this.Dirty = true;
            }
            return result;
        }

        private bool? DesactivateRestrictedMode()
        {
            // Starts as null so that anything short of confirmation, including the
            // forgotten-passphrase path, refuses the toggle.
            bool? result = null;
            var promptviewmodel = new PromptRestrictedAccessViewModel(this._modelSelector);
            promptviewmodel.Mode = PromptRestrictedAccessMode.Desactivate;
            promptviewmodel.AdministratorEmail = this._administratorEmail;

            var dialogResult = base.GetService<IDialogService>().Show(promptviewmodel);

            if (dialogResult == true)
            {
                // Confirmed deactivation clears both stored credentials; the cleared values reach
                // the client only on ApplyChanges.
                this._administratorEmail = null;
                this._administratorPassword = null;
                this.Dirty = true;
                result = true;
            }
            else if (promptviewmodel.IsPassphaseForgotten)
            {
                // Requests a forgotten-password reset; the toggle is still refused because result
                // remains null.
                this._modelSelector.ResetForgottenPassword();
            }
            return result;
        }

        private void ModifyAdminEmail()
        {
            // The prompt starts filled with the current email. Confirmation replaces both email
            // and password, because the dialog also returns a password.
            var promptviewmodel = new PromptRestrictedAccessViewModel(this._modelSelector);
            promptviewmodel.Mode = PromptRestrictedAccessMode.ModifyEmail;
            promptviewmodel.AdministratorEmail = this._administratorEmail;

            var dialogResult = base.GetService<IDialogService>().Show(promptviewmodel);

            if (dialogResult == true)
            {
                this._administratorEmail = promptviewmodel.AdministratorEmail;
                this._administratorPassword = promptviewmodel.Password;
                this.Dirty = true;
            }
            else if (promptviewmodel.IsPassphaseForgotten)
            {
                this._modelSelector.ResetForgottenPassword();
            }
        }

        /// <summary>
        /// Only the password is replaced; the stored email is shown in the prompt but left as is.
        /// </summary>
        private void ModifyPassword()
        {
            var promptviewmodel = new PromptRestrictedAccessViewModel(this._modelSelector);
            promptviewmodel.Mode = PromptRestrictedAccessMode.ModifyPassword;
            promptviewmodel.AdministratorEmail = this._administratorEmail;

            var result = base.GetService<IDialogService>().Show(promptviewmodel);

            if (result == true)
            {
                this._administratorPassword = promptviewmodel.Password;
                this.Dirty = true;
            }
            else if (promptviewmodel.IsPassphaseForgotten)
            {
                this._modelSelector.ResetForgottenPassword();
            }
        }
        #endregion
    }
}
