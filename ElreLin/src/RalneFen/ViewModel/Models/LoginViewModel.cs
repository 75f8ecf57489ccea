/*
 * Handles the login screen's follow-up steps: after login it makes sure an encryption setup
 * exists, prompting the user when needed, and it offers a proxy settings dialog.
 * CheckGetEncryptionSettings returns true once the settings are ready and false when the user
 * cancels or resets the passphrase. The proxy command saves the dialog's settings only when they
 * validate. IsAdvancedMode and IsProVersion are exposed for binding.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GarroTia.Common.Interfaces;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.Common.Service;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.Common.Utils;
using GarroTia.ViewModel.Common;

namespace RalneFen.ViewModel.Models
{
    #region Public class LoginView

    public class LoginViewModel : LoginViewModelBase
    {
        #region Fields
        GarroTiaCommandDelegate _proxyCommand;
        GarroTiaCommandDelegate _importConfigCommand;
        /// <summary>
        /// Backing field for IsAdvancedMode.
        /// </summary>
        private bool _advancedMode;
        #endregion

        #region Public Properties
        public LoginViewModel(IViewModelSelector modelSelector) : base(modelSelector)
        {
        }

        /// <summary>
        /// Preferences are reloaded before the stored cipher key is read, so the key comes from the
        /// current settings; the key is decrypted locally and used only in the Custom case.
        /// </summary>
        protected override bool CheckGetEncryptionSettings()
        {
            var client = ModelSelector.RemotingClientInstance;
            var userInfo = client.UserInfo;
            client.ReloadApplicationPreferences();
            var key = CryptoManager.LocalDecrypt(client.ApplicationPreferences.Local.EncryptionCipherKey);
            switch (userInfo.Encryption.EncryptionMode)
            {
                case EncryptionMode.None:
                {
                    EncryptionMode lastMode;
                    // The registry value is parsed case-insensitively; an empty or unknown value
                    // leaves lastMode at the enum's default value.
                    Enum.TryParse(RegistryHelper.GetKeyValue<string>("EncryptionMode", ""), true, out lastMode);

                    // Non-Pro installs, or a previous Server choice, get Server mode with an empty
                    // passphrase without any prompt; other cases ask the user, with Server
                    // preselected.
                    if (!SoftwareInfo.IsProVersion || lastMode == EncryptionMode.Server)
                    {
                        SaveEncryptionSettings(client, EncryptionMode.Server, string.Empty);
                        return true;
                    }
                    else
                    {
                        var vm = new PromptEncryptionModeViewModel(EncryptionMode.Server);
                        var showNext = GetService<IDialogService>().Show(vm);
                        // If the user cancels, control falls to the break and the method returns
                        // false.
                        if (showNext == true)
                        {
                            SaveEncryptionSettings(client, vm.Mode, vm.PassPhrase);
                            UserActionSerializer.AddUserAction(client, UserActionType.SelectEncryptionMode, vm.GetActionContext());
                            return true;
                        }
                    }
                    break;
                }
                case EncryptionMode.Server:
                {
                    // Server mode needs no further setup.
                    return true;
                }
                case EncryptionMode.Custom:
                {
                    // check if Key had changed
                    if (client.CheckPassPhraseSignature(key))
                    {
                        return true;
                    }
                    else
                    {
                        // The stored key fails the signature check, so the user is asked for the
                        // passphrase until it is right or they give up.
                        var vm = new PromptEncryptionPassPhraseViewModel(EncryptionMode.Custom);
                        var service = GetService<IDialogService>();
                        bool exit;
                        // The loop ends in one of three ways: a correct passphrase returns true, a
                        // confirmed reset breaks out, or a plain cancel breaks out. A wrong
                        // passphrase sets exit back to false and shows the prompt again.
                        do
                        {
                            var showNext = service.Show(vm);
                            // A null result from the dialog is treated the same as a cancel.
                            exit = showNext == true;
                            if (exit)
                            {
                                if (client.CheckPassPhraseSignature(vm.PassPhrase))
                                {
                                    // The client returns a cipher, which is stored locally
                                    // encrypted in the same preference field this method decrypts
                                    // at its start; the server-side mode is updated too.
                                    var cipher = client.SetUserEncryptionInfo(vm.Mode, vm.PassPhrase);
                                    client.ApplicationPreferences.Local.EncryptionCipherKey = CryptoManager.LocalEncrypt(cipher);
                                    client.ApplicationPreferences.Server.EncryptionMode = vm.Mode;
                                    return true;
                                }
                                else
                                {
                                    service.ShowMessage(Strings.encryption_passphrase_error);
                                    exit = false;
                                }
                            }
                            else if (vm.IsPassphaseForgotten)
                            {
                                // A reset needs two Yes answers in a row; declining either one
                                // leaves exit false, so the passphrase prompt opens again.
                                if (service.ShowMessage(Strings.encryption_passphrase_forgotten_1, Strings.encryption_reset_passphrase, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    if (service.ShowMessage(Strings.encryption_passphrase_forgotten_2, Strings.encryption_reset_passphrase, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        // The names of all save sets are recorded with the reset
                                        // action before the password is reset; the break then
                                        // leaves the loop and the method returns false.
                                        var saveSets = client.GetSaveSets(true);
                                        var param = new { SaveSetNames =  saveSets.Select(s => s.Name).ToArray() };
                                        UserActionSerializer.AddUserAction(client, UserActionType.ResetUserPassphrase, param);

                                        client.ResetEncryptionPassword();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                        while (!exit);
                    }
                    break;
                }
            }
            // Reached after a cancelled mode prompt, after a cancelled or reset passphrase, or for
            // an encryption mode with no case here.
            return false;
        }
        #endregion

        #region Commands

        public ICommand ProxyCommand
        {
            get
            {
                if (_proxyCommand == null)
                {
                    _proxyCommand = new GarroTiaCommandDelegate(HistoryCommand.SettingsProxy.ToString());
                    _proxyCommand.ExecuteTargets += ExecuteProxy;
                }
                return _proxyCommand;
            }
        }
        /// <summary>
        /// Settings are saved only when the dialog is confirmed and IsValid passes; an invalid
        /// entry shows its error message, and a cancel does nothing.
        /// </summary>
        void ExecuteProxy()
        {
            var prompt = new PromptProxyViewModel(ModelSelector);
            var prompter = GetService<IDialogService>();
            var showNext = prompter.Show(prompt);
            if (showNext == true)
            {
                string error;
                if (prompt.IsValid(out error))
                {
                    prompt.Save();
                }
                else
                {
                    prompter.ShowMessage(error, Strings.connection_titleproxyerror, MessageBoxButton.OK);
                }
            }
        }
        #endregion

        #region Public Methods
        public bool IsAdvancedMode
        {
            get { return _advancedMode; }
            set
            {
                _advancedMode = value;
                OnPropertyChanged("IsAdvancedMode");
            }
        }

        public bool IsProVersion
        {
            // Read-only pass-through with no change notification, so bindings read it once.
            get { return SoftwareInfo.IsProVersion; }
        }
        #endregion
    }
    #endregion
}
