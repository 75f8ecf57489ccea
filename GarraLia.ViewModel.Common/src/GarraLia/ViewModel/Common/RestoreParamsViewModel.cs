/*
 * Collects the options for a restore: whether files go back to their original place or to a custom
 * folder, the restore rule, and whether file permissions are restored. Its OK and Cancel buttons
 * are built first, because the location setters enable or disable the OK button. The custom path
 * and the location type are linked: setting a non-empty path switches to Custom, and clearing it
 * switches back to Original. OK is enabled for Original, and for Custom only while a path is set.
 * The browse command opens a folder picker and writes any chosen folder back through that same
 * path setter.
 */
using System;
using System.Collections.Generic;
using GarraLia.Common.Service;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib.Business;

namespace GarraLia.ViewModel.Common
{
    public class RestoreParamsViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly IViewModelSelector _modelSelector;
        private RestoreLocationType _restoreLocationType ;
        private string _customRestoreLocation;
        private RestoreRule _restoreRule;
        private GarroTiaCommandDelegate _browseRestoreLocationCommand;
        private readonly DialogButton[] _buttons;

        public RestoreParamsViewModel(
            IViewModelSelector modelSelector,
            bool isBMR,
            bool isCustomApplicationDeleted,
            bool savePermissions)
        {
            _modelSelector = modelSelector;

            // The buttons must exist before RestoreLocationType is first set below, since its
            // setter writes _buttons[0].IsEnabled.
            _buttons = new[]
            {
                new DialogButton { DialogResult = true, IsDefault = true, Text = Strings.messageBox_ok }, 
                new DialogButton { DialogResult = false, IsCancel = true, Text = Strings.messageBox_cancel }
            };

            // With BMR or a deleted custom application the location starts as Custom with no path
            // yet, so OK starts disabled until a folder is chosen.
            RestoreLocationType = (isBMR || isCustomApplicationDeleted) ? 
                RestoreLocationType.Custom : 
                RestoreLocationType.Original;

            IsBMR = isBMR;
            IsCustomApplicationDeleted = isCustomApplicationDeleted;
            // File permissions are restored when the save set kept them, unless the user unticks it.
            IsRestoreACL = savePermissions;
        }

        public bool IsRestoreACL { get; set; }

        public RestoreLocationType RestoreLocationType
        {
            get
            {
                return _restoreLocationType;
            }
            set
            {
                _restoreLocationType = value;
                OnPropertyChanged();
                
                // Custom needs a path before OK can be pressed; Original is always accepted.
                if (_restoreLocationType == RestoreLocationType.Custom)
                {
                    _buttons[0].IsEnabled = !String.IsNullOrEmpty(CustomRestoreLocation);
                }
                else
                {
                    _buttons[0].IsEnabled = true;
                }
            }
        }

        public bool IsBMR { get; }

        public bool IsCustomApplicationDeleted { get; }

        public string CustomRestoreLocation
        {
            get { return _customRestoreLocation; }
            set
            { 
                _customRestoreLocation = value;
                OnPropertyChanged();

                // Setting the path also sets the location type, which then re-evaluates the OK
                // button: "D:\\Restore" gives Custom with OK enabled, and "" or null gives
                // Original with OK enabled.
                if (!String.IsNullOrEmpty(_customRestoreLocation))
                {
                    RestoreLocationType = RestoreLocationType.Custom;
                }
                else
                {
                    RestoreLocationType = RestoreLocationType.Original;
                }
            }
        }

        public RestoreRule RestoreRule
        {
            get { return _restoreRule; }
            set
            {
                _restoreRule = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand BrowseRestoreLocationCommand
        {
            get
            {
                // The command is created once, on first read, and its handler is attached once.
                if(_browseRestoreLocationCommand == null)
                {
                    _browseRestoreLocationCommand = new GarroTiaCommandDelegate(HistoryCommand.RestoreBrowsePath.ToString());
                    _browseRestoreLocationCommand.ExecuteTargets += BrowseRestoreLocation;
                }
                return _browseRestoreLocationCommand;
            }
        }

        public string DialogTitle
        {
           get { return  Strings.restore_options; }
        }

        public IEnumerable<object> Buttons
        {
            get { return _buttons; }
        }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(System.ComponentModel.CancelEventArgs e, bool? result)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected void OnCloseRequested(bool? dialogResult)
        {
            // The handler is copied to a local so that the null check and the call see the same
            // delegate.
            var handler = CloseRequested;
            if (handler != null) 
                handler(this, new CloseRequestedEventArgs(dialogResult));
        }

        /// <summary>
        /// async void because it runs as a command handler; the dialog opens on the current custom
        /// path.
        /// </summary>
        private async void BrowseRestoreLocation()
        {
	        var result = await _modelSelector.OpenSelectFolderBoxAsync(_customRestoreLocation,string.Empty, title:Strings.restore_location_select);
			// An empty result leaves the current path and location type unchanged.
			if(!string.IsNullOrEmpty(result))
				CustomRestoreLocation = result;
        }
    }
}
