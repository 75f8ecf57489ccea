/*
 * Backs the option page that switches disconnected mode on or off for one save set. The
 * constructor calls Reload, which reads the save set's preferences, or the client defaults when
 * there is no save set, and pushes the flag through the IsDisconnectable setter. Turning the flag
 * on with no disconnected storage root opens the configuration dialog, and the flag reverts if
 * that dialog is not accepted. Turning it off while a disconnected backup exists asks for two
 * confirmations, and the flag reverts unless both are answered Yes. IsValid and Save are then
 * called by the options host to check the choice and write it back.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ViewModel.Common.ConfigurationModel;

// ReSharper disable once CheckNamespace
namespace GarraLia.ViewModel.Common.SaveSetOptionsModel
{
    public class DisconnectedModeOptionsViewModel : ViewModelBase, IOptionPageViewModel
    {
        private readonly IViewModelSelector _modelSelector;
        private readonly IRemotingSaveSet _remotingSaveSet;
        /// <summary>
        /// Set by Reload to true when the save set exists and its synchronization state is anything
        /// but Idle. It decides whether turning the flag off needs confirmation and whether Save
        /// cleans the disconnected folder.
        /// </summary>
        private bool _hasDisconnectedBackup;
        private bool _isDisconnectable;

        public DisconnectedModeOptionsViewModel(IViewModelSelector modelSelector, IRemotingSaveSet remotingSaveSet)
        {
            _modelSelector = modelSelector;
            _remotingSaveSet = remotingSaveSet;
            // Reload goes through the IsDisconnectable setter. If the stored preference is true
            // and no storage root is configured, constructing this object can already open the
            // configuration dialog.
            Reload();
        }

        #region IOptionPageViewModel
        /// <summary>
        /// Fails only when the flag is on and the server has no disconnected storage root. The
        /// failure is reported as a warning, not a hard error.
        /// </summary>
        public Boolean IsValid(out String errorMessage, out Boolean isWarning)
        {
            // Validate the option only if the option is checked
            if (IsDisconnectable && String.IsNullOrEmpty(_modelSelector.RemotingClientInstance.ServerApplicationPref.DisconnectedStorageRoot))
            {
                errorMessage = Strings.invalid_folder_location;
                isWarning = true;
                return false;
            }
            errorMessage = String.Empty;
            isWarning = false;
            return true;
        }

        public void Save(IRemotingSaveSet remotingSaveSet)
        {
            if (remotingSaveSet == null) return;
            var preferences = remotingSaveSet.SaveSetPreferences;
            // Compare against the stored value before overwriting it, so Save knows whether the
            // user actually toggled the flag.
            var changed = preferences.IsDisconnectable != IsDisconnectable;
            preferences.IsDisconnectable = IsDisconnectable;
            remotingSaveSet.SaveSetPreferences = preferences;
            // Cleanup happens only on a real change when a backup already exists. For example,
            // switching from on to off while synchronization is not Idle empties the disconnected
            // folder.
            if (changed && _hasDisconnectedBackup)
            {
                remotingSaveSet.CleanDisconnectedFolder(null);
            }
        }

        public void Reload()
        {
            // With no remoting client, nothing is loaded and IsDisconnectable keeps its current
            // value.
            if (_modelSelector.RemotingClientInstance != null)
            {
                // A null save set (one not yet created) falls back to the client's default
                // preferences. In that case _hasDisconnectedBackup stays false.
                var preferences = _remotingSaveSet?.SaveSetPreferences ?? _modelSelector.RemotingClientInstance.DefaultSaveSetPreferences;
                _hasDisconnectedBackup = _remotingSaveSet != null && _modelSelector.RemotingClientInstance.GetSynchronizationState(_remotingSaveSet.SaveSetID) != SynchronizationState.Idle;
                IsDisconnectable = preferences.IsDisconnectable;
            }
        }
        #endregion

        public Boolean IsDisconnectable
        {
            get => _isDisconnectable;
            set
            {
                // SetProperty returns false for an unchanged value, so the dialogs run only on an
                // actual change.
                if (!SetProperty(ref _isDisconnectable, value, nameof(IsDisconnectable))) return;
                SetDsiconnectable(value);
            }
        }

        private void SetDsiconnectable(Boolean value)
        {
            if (value)
            {
                // Go to the disconnected model configuration dialog
                if (String.IsNullOrEmpty(_modelSelector.RemotingClientInstance.ServerApplicationPref.DisconnectedStorageRoot))
                {
                    if (!ChangeDisconnectedConfiguration())
                    {
                        // Writing the backing field and raising PropertyChanged by hand unchecks
                        // the bound control without running this method again.
                        _isDisconnectable = false;
                        OnPropertyChanged(nameof(IsDisconnectable));
                        return;
                    }
                }
            }
            else
            {
                // Go to the confirmation dialog where we are asking to cleanup the already disconnected backup
                if (!_hasDisconnectedBackup) return;
                // Without an existing backup, turning off needs no confirmation and the code never
                // reaches this point.
                var dialogService = this.GetService<IDialogService>();
                // The && short-circuits, so answering No to the first question skips the second.
                // Either No falls through to the revert below.
                if (dialogService.ShowMessage(Strings.msg_disconnectedaveset_confirm1, Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes
                    && dialogService.ShowMessage(Strings.msg_disconnectedaveset_confirm2, Strings.msg_disconnectedaveset_confirm_title, MessageBoxButton.YesNo, MessageType.Question) == MessageBoxResult.Yes)
                {
                    return;
                }
                _isDisconnectable = true;
                OnPropertyChanged(nameof(IsDisconnectable));
            }
        }

        public override Object GetActionContext()
        {
            return new {DisconnectedModeEnabled = IsDisconnectable};
        }

        private Boolean ChangeDisconnectedConfiguration()
        {
            var dialogViewModel = new DisconnectedConfigurationViewModelBase(_modelSelector, false);
            var dialogResult = this.GetService<IDialogService>().Show(dialogViewModel);
            // Show returns a nullable result. Null, meaning the dialog was dismissed, counts the
            // same as false.
            return dialogResult != null && (Boolean) dialogResult;
        }

        #region Commands
        private GarroTiaCommandDelegate _helpCommand;
        public ICommand HelpCommand
        {
            get
            {
                // Created on first access and reused afterwards. Executing it forwards to the
                // selector's Help.
                if (_helpCommand == null)
                {
                    _helpCommand = new GarroTiaCommandDelegate(HistoryCommand.SaveSetOption_Disconnected.ToString());
                    _helpCommand.ExecuteTargets += Help;
                }
                return _helpCommand;
            }
        }

        private void Help()
        {
            _modelSelector.Help();
        }
        #endregion
    }
}
