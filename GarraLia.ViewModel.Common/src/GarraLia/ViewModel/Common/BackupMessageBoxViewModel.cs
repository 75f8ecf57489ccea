/*
 * Drives a two-button confirmation dialog that can carry a "don't display again" checkbox tied to
 * a server application preference. The caller supplies PreferenceGetter to seed the checkbox from
 * the preferences read at construction, and PreferenceSetter, which Save uses to write the
 * checkbox back. The button texts default to the localized OK and Cancel labels. When the dialog
 * times out, it closes with DefaultResult.
 */
using GarraLia.Common.Service;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Preferences;
using System;
using System.Collections.Generic;

namespace GarraLia.ViewModel.Common
{
    public class BackupMessageBoxViewModel : BasicMessageBoxViewModel
    {
        private bool _dontDisplay;
        private readonly IViewModelSelector _mainWindow;
        /// <summary>
        /// Read once from the remoting client when the dialog is built; the getter and setter both
        /// act on this object.
        /// </summary>
        private readonly IRemotingServerApplicationPref _userPreferences;
        private Func<IRemotingServerApplicationPref, bool> _preferenceGetter;
        private string _dontDisplayMessage;
        private string _leftText;
        private string _rightText;
        private string _message;
        private DialogButton[] _buttons;
        /// <summary>
        /// Starts as the raw value -1 cast to the enum, held until a caller assigns OperationType.
        /// </summary>
        private OperationType _operationType = unchecked((OperationType)(-1));

        public BackupMessageBoxViewModel(IViewModelSelector viewModelSelector)
        {
            _mainWindow = viewModelSelector;
            _userPreferences = _mainWindow.RemotingClientInstance.ServerApplicationPref;
        }

        public bool DontDisplayMessageAgain
        {
            get { return _dontDisplay; }
            set
            {
                _dontDisplay = value;
                OnPropertyChanged(nameof(DontDisplayMessageAgain));
            }
        }

        /// <summary>
        /// Save calls this with the checkbox value; with no setter, saving does nothing.
        /// </summary>
        public Action<IRemotingServerApplicationPref, bool> PreferenceSetter { get; set; }

        public Func<IRemotingServerApplicationPref, bool> PreferenceGetter
        {
            get { return _preferenceGetter; }
            set
            {
                _preferenceGetter = value;
                if (_preferenceGetter != null)
                {
                    // Reads the stored preference as soon as a getter is assigned, so the checkbox
                    // shows the current setting before the dialog is displayed.
                    DontDisplayMessageAgain = _preferenceGetter.Invoke(_userPreferences);
                }
            }
        }

        public string DontDisplayMessage
        {
            get
            {
                // A null or empty text is replaced by the localized default and cached without a
                // change notification.
                if (string.IsNullOrEmpty(_dontDisplayMessage))
                {
                    _dontDisplayMessage = Strings.pUse_DontDisplay;
                }
                return _dontDisplayMessage;
            }
            set
            {
                _dontDisplayMessage = value;
                OnPropertyChanged("DontDisplayMessage");
            }
        }

        public void Save()
        {
            // Writes the current checkbox state into the preferences object held since
            // construction.
            PreferenceSetter?.Invoke(_userPreferences, DontDisplayMessageAgain);
        }

        public OperationType OperationType
        {
            get { return _operationType; }
            set
            {
                _operationType = value;
                OnPropertyChanged(nameof(OperationType));
            }
        }

        /// <summary>
        /// The result used when the dialog closes by timeout.
        /// </summary>
        public bool DefaultResult { get; set; }

        public string LeftText
        {
            // Falls back to the localized OK label while no text is set.
            get { return _leftText ?? Strings.messageBox_ok; }
            set
            {
                _leftText = value;
                OnPropertyChanged(nameof(LeftText));
            }
        }

        public string RightText
        {
            // Falls back to the localized Cancel label while no text is set.
            get { return _rightText ?? Strings.messageBox_cancel; }
            set
            {
                _rightText = value;
                OnPropertyChanged(nameof(RightText));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public override IEnumerable<object> Buttons
        {
            get
            {
                EnsureButtonsCreated();
                return _buttons;
            }
        }

        private void EnsureButtonsCreated()
        {
            // Created once from the button texts at first access, so changing LeftText or
            // RightText later does not rename the buttons.
            if (_buttons == null)
            {
                _buttons = new[]
                {
                    new DialogButton
                    {
                        // The left button is the default and returns true; the right one is the
                        // cancel button and returns false.
                        IsDefault = true,
                        DialogResult = true,
                        Text = LeftText
                    },
                    new DialogButton
                    {
                        IsCancel = true,
                        DialogResult = false,
                        Text = RightText,
                    }
                };
            }
        }


        protected override void OnTimeout()
        {
            // Closes as if the user had picked the button matching DefaultResult.
            OnCloseRequested(DefaultResult);
        }
    }
}
