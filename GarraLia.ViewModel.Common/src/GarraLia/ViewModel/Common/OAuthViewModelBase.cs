/*
 * Base view model for the login stage: the selector's remoting client does the authentication, and
 * this class runs the steps that follow a successful login. AuthenticateSilently calls
 * CompleteLogin only when silent authentication succeeds. CompleteLogin synchronizes
 * configuration, starts the automatic import of a configuration file, and then switches to the
 * synchronization view and loads save sets. AutoImportConfiguration is async void, so
 * CompleteLogin does not wait for it, and SynchronizeData can run while the import is still
 * pending. The exit command is built once and ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.ViewModel.Common.ConfigurationModel;
using System.IO;
using GarraLia.RemotingSharedLib.Business.Preferences;

namespace GarraLia.ViewModel.Common
{
    public abstract class OAuthViewModelBase : ViewModelBase
    {
        protected readonly IViewModelSelector ModelSelector;
        private GarroTiaCommandDelegate _exitCommand;

        /// <summary>
        /// Gets the MVVM command launching the exit behavior.
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                // Built on first access and then reused, so ExecuteExit is attached to the command
                // only once.
                if (_exitCommand == null)
                {
                    _exitCommand = new GarroTiaCommandDelegate(HistoryCommand.Quit.ToString());
                    _exitCommand.ExecuteTargets += ExecuteExit;
                }
                return _exitCommand;
            }
        }


        protected OAuthViewModelBase(IViewModelSelector modelSelector)
        {
            ModelSelector = modelSelector;
        }

        private static void ExecuteExit()
        {
            // Ends the process immediately with exit code 0; nothing after this call runs.
            Environment.Exit(0);
        }

        /// <summary>
        /// The base class always reports true; derived classes can override this to block getting
        /// the settings.
        /// </summary>
        protected virtual bool CheckGetEncryptionSettings()
        {
            return true;
        }

        /// <summary>
        /// Saves the user encryption settings.
        /// </summary>
        protected void SaveEncryptionSettings(EncryptionMode mode, string passPhrase)
        {
            ModelSelector.RemotingClientInstance.SetUserEncryptionInfo(mode, passPhrase);
        }

        /// <summary>
        /// Tries to authenticate silently and initiates the synchronization of non local data.
        /// </summary>
        /// <returns>True if succeed.</returns>
        public virtual bool AuthenticateSilently()
        {
            // On failure nothing else happens and false is returned; CompleteLogin runs only after
            // a successful silent authentication.
            if (ModelSelector.RemotingClientInstance.AuthenticateSilently())
            {
                CompleteLogin();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initiates the synchronization of non local data.
        /// </summary>
        protected virtual void CompleteLogin()
        {
            // Configuration is synchronized before the auto-import reads the ConfigurationPath key
            // from local configuration.
            ModelSelector.RemotingClientInstance.SynchronizeConfiguration();
            AutoImportConfiguration();
            SynchronizeData();
        }

        private async void AutoImportConfiguration()
        {
            string path = ModelSelector.RemotingClientInstance.GetLocalConfigurationKeyValue("ConfigurationPath", String.Empty);
            // The empty default means a missing key and an empty value both skip the import.
            if (!String.IsNullOrEmpty(path))
            {
                IDialogService dialog = GetService<IDialogService>();
                try
                {
                    // The await is inside the using, so the stream stays open until the import
                    // finishes and is disposed after it.
                    using (Stream importStream = File.OpenRead(path))
                    {
                        IImportConfigResult preferences = await ModelSelector.RemotingClientInstance.ImportConfigurationAsync(importStream, null);
                        var saveSets = preferences.SaveSets;
                        // If save sets already exist, the user chooses which imported save sets to
                        // keep; otherwise every imported save set is applied without a prompt.
                        if (ModelSelector.RemotingClientInstance.GetSaveSets(true).Any())
                        {
                            var importResult = new PromptImportExportConfigBase(ModelSelector.RemotingClientInstance, preferences.SaveSets, ModelSelector.RemotingClientInstance.GetSaveSets(true),preferences.Config, null, null)
                            {
                                IsAutoConfigure = true
                            };
                            // A null dialog result counts as cancel: the list becomes empty, but
                            // SetImportedConfiguration still runs with it.
                            if (dialog.Show(importResult) ?? false)
                            {
                                saveSets = importResult
                                    .ToImportExportSaveSets
                                    .Where(saveSet => saveSet.ImportExportSaveSet)
                                    .Select(saveSet => saveSet.SaveSet)
                                    .ToList();
                            }
                            else
                            {
                                saveSets = new List<SaveSetElement>();
                            }
                        }
                        // ResetAutoImport runs only when the import and apply both succeed; any
                        // exception skips it and goes to the error dialog.
                        ModelSelector.RemotingClientInstance.SetImportedConfiguration(saveSets, false, true, null);
                        ModelSelector.RemotingClientInstance.ResetAutoImport();
                    }
                }
                catch (Exception e)
                {
                    // This catch handles failures from opening the file, importing and applying
                    // the configuration alike.
                    dialog.ShowError(e, Strings.import_config_ko);
                }
            }
        }

        /// <summary>
        /// Launches the synchronization with user data stored on the remote server.
        /// </summary>
        protected void SynchronizeData()
        {
            // The synchronization view becomes current before the licence check and the reinstall
            // wizard, which run only when IsProVersion is false; save sets are loaded last.
            SynchronisationViewModel synchroViewModel = new SynchronisationViewModel(ModelSelector);

            ModelSelector.CurrentViewModel = synchroViewModel;
            if (!ModelSelector.IsProVersion)
            {
                ModelSelector.CheckLicence();
                ModelSelector.DisplayReinstallWizard();
            }

            ModelSelector.RemotingClientInstance.LoadExistingSaveSets();
        }
    }
}
