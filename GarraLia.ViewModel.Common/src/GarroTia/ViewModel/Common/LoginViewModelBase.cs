/*
 * Base for login screens: it collects a user name and password, authenticates through the remoting
 * client and stores the credentials encrypted in local preferences. It then completes the login by
 * synchronizing configuration, auto-importing a configuration file named in the registry, and
 * switching to a synchronisation view. The commands are created lazily and call the virtual login
 * members, so overrides take effect. Subclasses can veto storing credentials through
 * CheckGetEncryptionSettings. AuthenticateSilently takes an alternative path that logs in with
 * stored credentials and ends in the same CompleteLogin.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GarroTia.Common.Service;
using GarroTia.Localization;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils;
using Microsoft.Win32;

namespace GarroTia.ViewModel.Common
{
    public abstract class LoginViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Single-argument commands: submitting either field stores its value and tries to log in.
        /// </summary>
        private GarroTiaCommandDelegate<string> _loginCommandUser;
        private GarroTiaCommandDelegate<string> _loginCommandPass;
        private GarroTiaCommandDelegate _loginCommand;
        private GarroTiaCommandDelegate _exitCommand;
        private GarroTiaCommandDelegate _forgottenPasswordCommand;

        protected readonly IViewModelSelector ModelSelector;

        protected LoginViewModelBase(IViewModelSelector modelSelector)
        {
            UserTextBoxInfo = Strings.login_login;
            PassTextBoxInfo = Strings.login_password;
            ModelSelector = modelSelector;
            // The language is read from the registry here because ExecuteLogin passes the current
            // language name to Authenticate.
            LanguageHelper.SetLanguageFromRegistry();
        }

        public virtual bool CanExecuteLogin()
        {
            // Both fields must be non-empty; whitespace-only text counts as present.
            return !String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(Password);
        }
        
        public virtual void ExecuteLogin()
        {
            try
            {
                if (ModelSelector.RemotingClientInstance.Authenticate(UserName, Password, LanguageHelper.Current.Name))
                {
                    // Only when this check passes are the credentials stored and the login
                    // completed; otherwise the stored user name and password are cleared and
                    // CompleteLogin is not called.
                    if (CheckGetEncryptionSettings())
                    {
                        // Preferences are reloaded first, and then the encrypted password and user
                        // name are written and saved.
                        ModelSelector.RemotingClientInstance.ReloadApplicationPreferences();
                        ModelSelector.RemotingClientInstance.ApplicationPreferences.Local.UserPassword = CryptoManager.LocalEncrypt(Password);
                        ModelSelector.RemotingClientInstance.ApplicationPreferences.Local.UserName = UserName;
                        ModelSelector.RemotingClientInstance.SavePreferences();
                        CompleteLogin();
                    }
                    else
                    {
                        ModelSelector.RemotingClientInstance.ApplicationPreferences.Local.UserPassword = string.Empty;
                        ModelSelector.RemotingClientInstance.ApplicationPreferences.Local.UserName = string.Empty;
                        ModelSelector.RemotingClientInstance.SavePreferences();
                    }
                }
                else 
                {
                    // The bad-password text is kept in PassTextBoxInfo and also used as the
                    // message body.
                    PassTextBoxInfo = Strings.login_badPassword;
                    ModelSelector.ShowMessage(Strings.login_identify, PassTextBoxInfo);
                }
            }
            catch (SuspendedAccountException)
            {
                // A suspended account gets a message whose callback ends the process with exit
                // code 0.
                ModelSelector.ShowMessage(Strings.login_identify, Strings.login_suspended_account, delegate { Environment.Exit(0); });
            }
            catch (Exception err)
            {
                // Any other failure, including a failure during completion, is shown as a
                // connection error.
                this.GetService<IDialogService>().ShowError(err, Strings.login_connection_error, Strings.login_identify);
            }
        }

        public ICommand LoginCommand
        {
            get
            {
                // Created once on first access; the execute and can-execute targets point at the
                // virtual members, so subclass overrides are used.
                if (_loginCommand == null)
                {
                    _loginCommand = new GarroTiaCommandDelegate(HistoryCommand.Login.ToString());
                    _loginCommand.ExecuteTargets += ExecuteLogin;
                    _loginCommand.CanExecuteTargets += CanExecuteLogin;
                }
                return _loginCommand;
            }
        }

        public ICommand ForgottenPasswordCommand
        {
            get
            {
                if (_forgottenPasswordCommand == null)
                {
                    _forgottenPasswordCommand = new GarroTiaCommandDelegate(HistoryCommand.ForgottenPassword.ToString());
                    _forgottenPasswordCommand.ExecuteTargets += ForgottenPassword;
                }
                return _forgottenPasswordCommand;
            }
        }

        public bool CanChangePassword
        {
            get { return SoftwareInfo.SoftwareConfig.CanChangePassword; }
        }

        private void ForgottenPassword()
        {
            IApplicationPreferences preferences = ModelSelector.RemotingClientInstance.ApplicationPreferences;
            string url = preferences.Local.ForgottenPasswordUrl;
            // Without a configured URL, a reset page address is built from the stored user URI.
            if (String.IsNullOrEmpty(url))
            {
                url = String.Format("{0}/webclient/rest/public/reset/index", preferences.Local.UserURI);
            }

            UriBuilderEx uriBuilder = new UriBuilderEx(url);
            // Workspace and language are added as query parameters on top of whatever the URL
            // already carries.
            uriBuilder.QueryParameters["workspace"] = preferences.Local.UserWorkspace;
            uriBuilder.QueryParameters["language"] = preferences.Local.Language;
            string uriString = uriBuilder.Uri.ToString();
            try
            {
                // The shell opens the URL with its default handler; if that throws, IExplore.exe
                // is started with the same URL instead.
                Process.Start(uriString);
            }
            catch
            {
                Process.Start(new ProcessStartInfo("IExplore.exe", uriString));
            }
        }

        public ICommand LoginCommandPass
        {
            get
            {
                if (_loginCommandPass == null)
                {
                    _loginCommandPass = new GarroTiaCommandDelegate<string>();
                    _loginCommandPass.ExecuteTargets += ExecuteLoginPass;
                }
                return _loginCommandPass;
            }
        }

        public ICommand LoginCommandUser
        {
            get
            {
                if (_loginCommandUser == null)
                {
                    _loginCommandUser = new GarroTiaCommandDelegate<string>();
                    _loginCommandUser.ExecuteTargets += ExecuteLoginUser;
                }
                return _loginCommandUser;
            }
        }


        public ICommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                {
                    _exitCommand = new GarroTiaCommandDelegate(HistoryCommand.ExitApplication.ToString());
                    _exitCommand.ExecuteTargets += ExecuteExit;
                }
                return _exitCommand;
            }
        }

        public string UserTextBoxInfo
        {
            get;
            set;
        }

        public string PassTextBoxInfo
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        private void ExecuteLoginUser(string user)
        {
            UserName = user;
            // Login runs only once both values are present, e.g. submitting the user name after
            // the password is already set.
            if (CanExecuteLogin())
                ExecuteLogin();
        }

        private void ExecuteLoginPass(string pass)
        {
            Password = pass;
            if (CanExecuteLogin())
                ExecuteLogin();
        }

        private static void ExecuteExit()
        {
            // Ends the process at once with exit code 0.
            Environment.Exit(0);
        }

        protected virtual bool CheckGetEncryptionSettings()
        {
            // Default allows storing credentials; an override returning false makes ExecuteLogin
            // clear them and stop before CompleteLogin.
            return true;
        }

        protected void SaveEncryptionSettings(IRemotingClient rc, EncryptionMode mode, string passPhrase)
        {
            // The client returns a cipher key for the chosen mode. It is stored locally encrypted
            // and the mode is written to server preferences; this method does not save
            // preferences, so persisting is left to the caller.
            string cipherKey = rc.SetUserEncryptionInfo(mode, passPhrase);
            rc.ApplicationPreferences.Local.EncryptionCipherKey = CryptoManager.LocalEncrypt(cipherKey);
            rc.ApplicationPreferences.Server.EncryptionMode = mode;
        }

        public virtual bool AuthenticateSilently()
        {
            if (this.ModelSelector.RemotingClientInstance.ApplicationPreferences != null)
            {
                // The user name is prefilled from stored preferences, or set to empty when none is
                // stored.
                UserName = ModelSelector.RemotingClientInstance.ApplicationPreferences.Local.UserName ?? string.Empty;
            }
            if (((IRemotingConfig)ModelSelector.RemotingClientInstance).AuthenticateSilently())
            {
                // After a silent success, the stored password is decrypted and encrypted again,
                // and the new value replaces the old one before saving.
                var encryptedPassword = ((IRemotingConfig)ModelSelector.RemotingClientInstance).ApplicationPreferences.Local.UserPassword;
                var clearPassword = CryptoManager.LocalDecrypt(encryptedPassword);
                var newEncryptedPassword = CryptoManager.LocalEncrypt(clearPassword);
                ((IRemotingConfig)ModelSelector.RemotingClientInstance).ApplicationPreferences.Local.UserPassword = newEncryptedPassword;

                ModelSelector.RemotingClientInstance.SavePreferences();
                CompleteLogin();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Order matters: configuration is synchronized before the import and the data
        /// synchronisation that rely on it.
        /// </summary>
        protected virtual void CompleteLogin()
        {
            ((IRemotingConfig)ModelSelector.RemotingClientInstance).SynchronizeConfiguration();
            // This async void call returns at its first await, so SynchronizeData can run and the
            // synchronisation view can appear before the import has finished.
            AutoImportConfiguration();
            SynchronizeData();
        }

        private async void AutoImportConfiguration()
        {
            // An empty or missing registry value skips the import entirely.
            string importConfigurationPath = RegistryHelper.GetKeyValue("ConfigurationPath", string.Empty);
            if (!string.IsNullOrEmpty(importConfigurationPath))
            {
                IDialogService dialog = this.GetService<IDialogService>();
                try
                {
                    using (Stream stream = File.OpenRead(importConfigurationPath))
                    {
                        var importConfigResult = await ModelSelector.RemotingClientInstance.ImportConfigurationAsync(stream);
                        var saveSets = importConfigResult.SaveSets;
                        // When save sets already exist, the user picks which imported ones to
                        // keep: accepting keeps only the ticked ones, and any other result keeps
                        // none. Without existing save sets, all imported save sets are used.
                        if (this.ModelSelector.RemotingClientInstance.GetSaveSets(true).Any())
                        {
                            var vm = new ConfigurationModel.PromptImportExportConfigBase(this.ModelSelector.RemotingClientInstance, importConfigResult.SaveSets, ModelSelector.RemotingClientInstance.GetSaveSets(true), importConfigResult.Config);
                            vm.IsAutoConfigure = true;
                            var result = dialog.Show(vm);
                            if (result.HasValue && result.Value)
                                saveSets = vm.ToImportExportSaveSets.Where(saveSet => saveSet.ImportExportSaveSet).Select(saveSet => saveSet.SaveSet).ToList();
                            else
                                saveSets = new System.Collections.Generic.List<SaveSetElement>();
                        }
                        this.ModelSelector.RemotingClientInstance.SetImportedConfiguration(saveSets, false, true);
                        this.ModelSelector.RemotingClientInstance.ResetAutoImport();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, from opening the file to applying the import, is reported as a
                    // failed configuration import.
                    dialog.ShowError(ex, Strings.import_config_ko);
                }
            }
        }

        protected void SynchronizeData()
        {
            // The synchronisation view is created and made current first, so it is subscribed to
            // the client's synchronisation events before the calls below start.
            SynchronisationViewModel vm = new SynchronisationViewModel(ModelSelector);
            ModelSelector.CurrentViewModel = vm;

            // Licence and reinstall checks run only when the software is not the pro version.
            if (!SoftwareInfo.IsProVersion)
            {
                ModelSelector.CheckLicence();
                ModelSelector.DisplayReinstallWizard();
            }
            ModelSelector.RemotingClientInstance.CheckSoftwareInstallInfos();
            ModelSelector.RemotingClientInstance.LoadExistingSaveSets();
        }
    }
}
