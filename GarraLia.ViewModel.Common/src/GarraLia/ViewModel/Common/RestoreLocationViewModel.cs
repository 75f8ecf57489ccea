/*
 * Backs a dialog where the user chooses whether to restore to the original location or to a custom
 * folder. Changes to RestoreLocationType or CustomRestoreLocation raise notifications for the
 * derived SelectedRestoreLocationText and CanRestore and rerun ValidateInput. ValidateInput
 * enables the OK button unless Custom is selected and the folder is not found on disk. The browse
 * command opens a folder picker through the selector, switches to Custom, and keeps the previous
 * path if the picker returns null. GetActionContext hands the chosen type and path on as an
 * anonymous object.
 */
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace GarraLia.ViewModel.Common {
    public class RestoreLocationViewModel : ViewModelBase, IDialogViewModel {
        public RestoreLocationViewModel(IViewModelSelector modelSelector, SaveSetViewModelBase saveSet) {
            _modelSelector = modelSelector;
            _saveSet = saveSet;
            // OK must stay first in this array, because ValidateInput enables or disables the
            // first DialogButton it finds.
            Buttons = new[] {
                new DialogButton { Text = Strings.messageBox_ok, DialogResult = true, IsDefault = true },
                new DialogButton { Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true },
            };
        }

        private IViewModelSelector _modelSelector;
        private SaveSetViewModelBase _saveSet;

        private GarroTiaCommandDelegate _browseRestoreLocationCommand;
        private GarroTiaCommandDelegate _originalLocationCommand;
        private GarroTiaCommandDelegate _customLocationCommand;
        private string _customRestoreLocation;
        private RestoreLocationType _restoreLocationType;
        private bool _isGranularSelection;
        private bool _isCustomApplicationDeleted;

        public ICommand BrowseRestoreLocationCommand {
            get {
                // The command is built on first access and cached, so the browse handler is
                // attached only once.
                if (_browseRestoreLocationCommand == null) {
                    _browseRestoreLocationCommand = new GarroTiaCommandDelegate(HistoryCommand.Browse.ToString());
                    _browseRestoreLocationCommand.ExecuteTargets += BrowseRestoreLocation;
                }
                return _browseRestoreLocationCommand;
            }
        }
        public ICommand OriginalLocationCommand {
            get {
                if (_originalLocationCommand == null) {
                    _originalLocationCommand = new GarroTiaCommandDelegate("RestoreOriginalLocation");
                    _originalLocationCommand.ExecuteTargets += () => { };
                }
                return _originalLocationCommand;
            }
        }
        public ICommand CustomLocationCommand {
            get {
                if (_customLocationCommand == null) {
                    _customLocationCommand = new GarroTiaCommandDelegate("RestoreCustomLocation");
                    _customLocationCommand.ExecuteTargets += () => { };
                }
                return _customLocationCommand;
            }
        }

        public string CustomRestoreLocation {
            get { return _customRestoreLocation; }
            set {
                // Besides its own name, this also notifies the two properties derived from the
                // path, and it revalidates only when SetProperty reports a change.
                if (SetProperty(ref _customRestoreLocation, value, "CustomRestoreLocation", "SelectedRestoreLocationText", "CanRestore")) {
                    ValidateInput();
                }
            }
        }

        /// <summary>
        /// This only checks that a path is entered, not that it exists. With Custom and a path to a
        /// missing folder it returns true while ValidateInput keeps OK disabled.
        /// </summary>
        public bool CanRestore {
            get {
                if (_restoreLocationType == RestoreLocationType.Original) {
                    return true;
                }
                return !string.IsNullOrEmpty(_customRestoreLocation);
            }
        }

        public bool IsGranularSelection {
            get { return _isGranularSelection; }
            set {
                // Setting true forces Custom on every assignment, even if the value is unchanged;
                // setting false leaves the location type as it is.
                SetProperty(ref _isGranularSelection, value, "IsGranularSelection");
                if (_isGranularSelection == true) {
                    RestoreLocationType = RestoreLocationType.Custom;
                }
            }
        }

        public bool IsCustomApplicationDeleted {
            get { return _isCustomApplicationDeleted; }
            set {
                SetProperty(ref _isCustomApplicationDeleted, value, "IsCustomApplicationDeleted");
            }
        }

        public RestoreLocationType RestoreLocationType {
            get { return _restoreLocationType; }
            set {
                if (SetProperty(ref _restoreLocationType, value, "RestoreLocationType", "SelectedRestoreLocationText", "CanRestore")) {
                    ValidateInput();
                }
            }
        }

        /// <summary>
        /// Any type other than Original or Custom yields an empty string.
        /// </summary>
        public string SelectedRestoreLocationText {
            get {
                if (_restoreLocationType == RestoreLocationType.Original) {
                    return Strings.restore_original_location;
                }
                if (_restoreLocationType == RestoreLocationType.Custom) {
                    return _customRestoreLocation;
                }
                return "";
            }
        }

        /// <summary>
        /// Exposes the selection as an anonymous object whose two properties are named
        /// RestoreLocationType and CustomRestoreLocation.
        /// </summary>
        public override object GetActionContext() {
            return new { RestoreLocationType, CustomRestoreLocation };
        }

        private async void BrowseRestoreLocation() {
            var restoreLocation = await _modelSelector.OpenSelectFolderBoxAsync(
                                    CustomRestoreLocation,
                                     (_saveSet == null ? string.Empty : _saveSet.SaveSetName),
                                     true,
                                     String.Empty,
                                     Strings.restore_location_select);
            // The type switches to Custom before the path is applied, so even a null result from
            // the picker leaves the dialog on Custom with the old path. Each of the two setters
            // can trigger its own validation.
            this.RestoreLocationType = RestoreLocationType.Custom;
            // When the picker returns null, the current path is assigned back; that is no change,
            // so no second validation runs.
            this.CustomRestoreLocation = restoreLocation ?? this.CustomRestoreLocation;
        }

        public string DialogTitle { get; set; }

        public IEnumerable<object> Buttons { get; private set; }

        public void OnShow() {
        }

        public void OnClose(bool? result) {
        }

        public void OnClosing(CancelEventArgs e, bool? result) {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult) {
            // Does nothing when no handler is attached.
            if (CloseRequested != null) { CloseRequested(this, new CloseRequestedEventArgs(dialogResult)); }
        }

        /// <summary>
        /// Directory.Exists returns false for null or empty input, so Custom with no path entered
        /// disables OK. For example, Custom with an existing folder enables OK and returns true,
        /// and Original always enables it. The return value mirrors the enabled state.
        /// </summary>
        public bool ValidateInput() {
            if (_restoreLocationType == RestoreLocationType.Custom && !System.IO.Directory.Exists(_customRestoreLocation)) {
                Buttons.OfType<DialogButton>().First().IsEnabled = false;
                return false;

            } else {
                Buttons.OfType<DialogButton>().First().IsEnabled = true;
                return true;
            }
        }
    }
}
