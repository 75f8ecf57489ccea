/*
 * Drives an OAuth sign-in page hosted in a WPF WebBrowser and the encryption setup that follows
 * it. The constructor gets a login URL and a state value from the remoting client. Each
 * navigation, forwarded by WebBrowserHelper, is checked against that state, and once it yields
 * credentials the token is stored and CheckGetEncryptionSettings decides whether login may go on.
 * Success marks the instance as logged in, so the next LoadCompleted clears the browser's
 * authentication cache and runs CompleteLogin on another thread; failure reloads the login page
 * with a fresh state. Proxy setup and account activation are exposed as lazily built commands.
 */
namespace ElreLin.ViewModel.Models
{
    using GarraLia.Common.Service;
    using GarraLia.Common.Utils.Extensions;
    using GarraLia.RemotingSharedLib.Business;
    using GarraLia.RemotingSharedLib.Business.Exceptions;
    using GarraLia.RemotingSharedLib.Business.UserContent;
    using GarraLia.RemotingSharedLib.OAuth;
    using GarraLia.RemotingSharedLib.Utils;
    using GarraLia.ViewModel.Common;
    using ElreLin.ViewModel.Models.ConfigurationModel;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class OAuthViewModel : OAuthViewModelBase
    {
        private GarroTiaCommandDelegate _proxyCommand;
        private GarroTiaCommandDelegate _activateAccountCommand;
        /// <summary>
        /// State value paired with the current login URL; both the constructor and RefreshBrowser
        /// overwrite it, so redirects are checked against the most recently issued URL.
        /// </summary>
        private string _state;
        private bool _showLoginPage;
        /// <summary>
        /// Set by OnBrowserNavigating after a successful login and consumed by the next
        /// OnBrowserLoadCompleted, which resets it so CompleteLogin starts once per login; loads
        /// without it do nothing.
        /// </summary>
        private bool _isLogged;
        private const string MinerexBackup = "minerexbackup";
        private const string MinerexBackupSignIn = "https://account-signin.example";

        public OAuthViewModel(IViewModelSelector modelSelector)
            : base(modelSelector)
        {
            ShowLoginPage = true;

            Uri uri;
            modelSelector.RemotingClientInstance.GetOAuthLoginUrl(out uri, out _state);
            ServerUri = uri;
        }

        public bool ShowLoginPage
        {
            get
            {
                return this._showLoginPage;
            }

            set
            {
                SetProperty(ref this._showLoginPage, value, new[] { "ShowLoginPage" });
            }
        }

        public ICommand ProxyCommand
        {
            get
            {
                // Created on first access and cached, so the ExecuteTargets handler is attached
                // only once however often a binding reads the property.
                if (this._proxyCommand == null)
                {
                    this._proxyCommand = new GarroTiaCommandDelegate(HistoryCommand.ProxyCommand.ToString());
                    this._proxyCommand.ExecuteTargets += ExecuteProxy;
                }

                return this._proxyCommand;
            }
        }

        public ICommand ActivateAccountCommand
        {
            get
            {
                if (this._activateAccountCommand == null)
                {
                    this._activateAccountCommand = new GarroTiaCommandDelegate(HistoryCommand.ActivateAccount.ToString());
                    this._activateAccountCommand.ExecuteTargets += ActivateAccount;
                }

                return this._activateAccountCommand;
            }
        }

        public Uri ServerUri { get; set; }

        public bool IsProVersion
        {
            get
            {
                return ModelSelector.IsProVersion;
            }
        }

        public bool ShowActivateAccount
        {
            get
            {
                // True only when the stored user workspace equals MinerexBackup exactly, using
                // ordinal string comparison.
                return ModelSelector.RemotingClientInstance.LocalApplicationPref.UserWorkspace == MinerexBackup;
            }
        }

        public void OnBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Called for every navigation. A null result means this URI gave no credentials for
            // the current state, and the navigation is not cancelled.
            OAuthTokenCredentials credentials = ModelSelector.RemotingClientInstance.GetOAuthTokenFromRedirect(e.Uri, _state);
            if (credentials != null)
            {
                if (ExecuteLogin(credentials))
                {
                    ShowLoginPage = false;
                    _isLogged = true;
                }
                else
                {
                    // Login failed or was declined: cached credentials are cleared and the login
                    // page is reloaded with a new state. A sender that is not a WebBrowser gets no
                    // reload.
                    WebBrowser browser = sender as WebBrowser;
                    if (browser != null)
                        RefreshBrowser(browser);
                }
            }
        }

        public void OnBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (_isLogged)
            {
                WebBrowser browser = sender as WebBrowser;
                if (browser != null)
                    ClearAuthenticationCache(browser);

                ThreadHelper.CreateThread(CompleteLogin).Start();

                _isLogged = false;
            }
        }

        private void RefreshBrowser(WebBrowser browser)
        {
            // Runs through the application's dispatcher, the thread that owns WPF controls,
            // because the browser is touched here.
            System.Windows.Application.Current.Dispatcher.BeginInvokeIfNeeded(() =>
            {
                ClearAuthenticationCache(browser);
                Uri uri;
                // Issues a new login URL and state so the next redirect is validated against this
                // request; ServerUri keeps its old value.
                ModelSelector.RemotingClientInstance.GetOAuthLoginUrl(out uri, out _state);
                browser.Navigate(uri);
            });
        }

        private void ClearAuthenticationCache(WebBrowser browser)
        {
            // The document is reached by dynamic late binding, and the ClearAuthenticationCache
            // command makes the hosted browser drop cached authentication before the next sign-in.
            dynamic document = browser.Document;
            document.ExecCommand("ClearAuthenticationCache", false, null);
        }

        /// <summary>
        /// Stores the token, then requires the encryption check; the result is true only when both
        /// succeed. A suspended account shows a message whose callback exits the process with code
        /// 0. Any other exception is shown as a connection error. Both exception paths return
        /// false, which makes OnBrowserNavigating reload the login page.
        /// </summary>
        private bool ExecuteLogin(OAuthTokenCredentials credentials)
        {
            try
            {
                ModelSelector.RemotingClientInstance.SetPreferencesOAuthToken(credentials);

                return CheckGetEncryptionSettings();
            }
            catch (SuspendedAccountException)
            {
                ModelSelector.ShowMessage(Strings.login_identify, Strings.login_suspended_account, () => Environment.Exit(0));
            }
            catch (Exception e)
            {
                GetService<IDialogService>().ShowError(e, Strings.login_connection_error, Strings.login_identify);
            }

            return false;
        }

        /// <summary>
        /// Returns true when login may go on. For example, a Passphrase account whose locally
        /// stored passphrase passes CheckPassPhraseSignature returns true with no dialog. If that
        /// check fails, the user is prompted, and a wrong entry, a forgotten-passphrase reset or a
        /// cancel all end in false.
        /// </summary>
        protected override bool CheckGetEncryptionSettings()
        {
            var remotingClient = ModelSelector.RemotingClientInstance;
            var userInfo = remotingClient.UserInfo;

            // Locally stored passphrase, decrypted from the preferences' cipher key; only the
            // Passphrase case reads it.
            var passPhrase = remotingClient.CryptoLocalDecrypt(remotingClient.LocalApplicationPref.EncryptionCipherKey);

            switch (userInfo.Encryption.EncryptionMode)
            {
                case EncryptionMode.Unknow:
                    // ask user
                    EncryptionMode encmode = EncryptionMode.Auto;
                    // The EncryptionMode key in the local configuration, parsed
                    // case-insensitively, decides whether a pro user is asked to choose a mode.
                    Enum.TryParse(remotingClient.GetLocalConfigurationKeyValue("EncryptionMode", string.Empty), true, out encmode);
                    // Only pro versions whose configured mode is not Auto get the prompt, which
                    // opens with Auto preselected; everyone else gets Auto with an empty
                    // passphrase.
                    if (IsProVersion && encmode != EncryptionMode.Auto)
                    {
                        var promptEncryptionModeViewModel = new PromptEncryptionModeViewModel(EncryptionMode.Auto);
                        var result = GetService<IDialogService>().Show(promptEncryptionModeViewModel);
                        // The dialog result is a bool?; false or null skips saving and reaches the
                        // break, so the method returns false.
                        if (result == true)
                        {
                            SaveEncryptionSettings(promptEncryptionModeViewModel.Mode, promptEncryptionModeViewModel.PassPhrase);
                            UserActionSerializer.AddUserAction(remotingClient, UserActionType.ModeEncrypt, promptEncryptionModeViewModel.GetActionContext());
                            return true;
                        }
                    }
                    else
                    {
                        // auto mode without passphrase
                        SaveEncryptionSettings(EncryptionMode.Auto, string.Empty);
                        return true;
                    }
                    break;
                case EncryptionMode.Auto:
                    return true;
                case EncryptionMode.Passphrase:
                    if (remotingClient.CheckPassPhraseSignature(passPhrase))
                        return true;

                    // ask user
                    var promptEncryptionPassPhraseViewModel = new PromptEncryptionPassPhraseViewModel(EncryptionMode.Passphrase);
                    var dialogService = GetService<IDialogService>();
                    var res = dialogService.Show(promptEncryptionPassPhraseViewModel);
                    // A null result from the dialog is treated the same as a cancel.
                    if (res == true)
                    {
                        // The typed passphrase is verified before SetUserEncryptionInfo stores it.
                        // A mismatch only shows an alert and returns false.
                        if (remotingClient.CheckPassPhraseSignature(promptEncryptionPassPhraseViewModel.PassPhrase))
                        {
                            remotingClient.SetUserEncryptionInfo(promptEncryptionPassPhraseViewModel.Mode, promptEncryptionPassPhraseViewModel.PassPhrase);
                            return true;
                        }
                        else // bad passphrase show alert
                        {
                            dialogService.ShowMessage(Strings.encryption_passphrase_error);
                        }
                    }
                    // if forgotten passphrase show reset action
                    else if (promptEncryptionPassPhraseViewModel.IsPassphaseForgotten)
                    {
                        // A reset needs two Yes answers in a row; any No leaves everything
                        // unchanged.
                        if (dialogService.ShowMessage(Strings.encryption_passphrase_forgotten_1, Strings.encryption_reset_passphrase, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            if (dialogService.ShowMessage(Strings.encryption_passphrase_forgotten_2, Strings.encryption_reset_passphrase, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // Names of the save sets from GetSaveSets(true) are logged with
                                // the reset action before the password is reset.
                                var saveSetNames = new { SaveSetNames = remotingClient.GetSaveSets(true).Select(s => s.Name).ToArray() };

                                // log reset action with savesets
                                UserActionSerializer.AddUserAction(remotingClient, UserActionType.ModeEncryptReset, saveSetNames);

                                remotingClient.ResetEncryptionPassword();
                            }
                        }
                    }
                    else
                    {
                        remotingClient.CancelAuthentication();
                    }

                    break;
            }

            // Reached by every path that did not return true, including enum values the switch
            // does not list.
            return false;
        }

        /// <summary>
        /// Settings are validated only after OK and saved only when IsValid passes; otherwise its
        /// error message is shown. Cancel changes nothing.
        /// </summary>
        private void ExecuteProxy()
        {
            var promptProxyViewModel = new PromptProxyViewModel(this.ModelSelector);
            var dialogService = GetService<IDialogService>();
            var result = dialogService.Show(promptProxyViewModel);
            if (result == true)
            {
                string errormsg;
                if (promptProxyViewModel.IsValid(out errormsg))
                {
                    promptProxyViewModel.Save();
                }
                else
                {
                    dialogService.ShowMessage(errormsg, Strings.connection_titleproxyerror, MessageBoxButton.OK);
                }
            }
        }

        private void ActivateAccount()
        {
            var preferences = ModelSelector.RemotingClientInstance.LocalApplicationPref;

            // Builds the activation link from MinerexBackupSignIn with the user's language as a
            // query parameter.
            var builder = new GarraLia.Utils.UriBuilderEx(MinerexBackupSignIn)
            {
                QueryParameters = { ["language"] = preferences.Language }
            };

            var uri = builder.Uri.ToString();

            try
            {
                // Opens the link with the system's default handler; if that throws, the same URL
                // is handed to IExplore.exe.
                System.Diagnostics.Process.Start(uri);
            }
            catch
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("IExplore.exe", uri));
            }
        }
    }
}
