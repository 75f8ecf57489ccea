/*
 * Backs a two-button confirmation dialog whose texts fall back to localized OK and Cancel. It can
 * bind a "don't display again" checkbox to one application preference through a caller-supplied
 * getter and setter. The getter loads the current value when assigned, and Save writes it back and
 * persists the preferences through the remoting client. The buttons are built lazily from the
 * texts current at first access. A timeout closes the dialog with DefaultResult.
 */
namespace GarroTia.ViewModel.Common
{
    using System;
    using System.Collections.Generic;
    using GarroTia.Common.Service;
    using Localization;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Preferences;

    /// <summary>
    /// ViewModel associated to the BackupMessageBoxView.
    /// </summary>
    public class BackupMessageBoxViewModel : BasicMessageBoxViewModel
    {
        private bool _dontDisplay;

        private readonly IViewModelSelector _mainWindow;
        private readonly IApplicationPreferences _userPreferences;
        private Func<IApplicationPreferences, bool> _preferenceGetter;
        private string _dontDisplayMessage;
        private string _leftText;
        private string _rightText;
        private string _message;

        /// <summary>
        /// Starts at the raw value -1 rather than the enum's default of 0 until a caller assigns an
        /// operation.
        /// </summary>
        private OperationType _operationType = (OperationType)(-1);
        private DialogButton[] _buttons;

        #region Constructors

        public BackupMessageBoxViewModel(IViewModelSelector viewModelSelector)
        {
            this._mainWindow = viewModelSelector;
            // The preferences object is taken once here; both the getter and Save work on this
            // same instance.
            this._userPreferences = this._mainWindow.RemotingClientInstance.ApplicationPreferences;
        }

        #endregion

        #region Public methods

        public bool DontDisplayMessageAgain
        {
            get
            {
                return this._dontDisplay;
            }
            set
            {
                this._dontDisplay = value;
                this.OnPropertyChanged("DontDisplayMessageAgain");
            }
        }

        /// <summary>
        /// When null, Save neither changes nor persists anything.
        /// </summary>
        public Action<IApplicationPreferences, bool> PreferenceSetter { get; set; }

        public Func<IApplicationPreferences, bool> PreferenceGetter
        {
            get { return this._preferenceGetter; }
            set
            {
                this._preferenceGetter = value;
                if (this._preferenceGetter != null)
                {
                    // Assigning the getter immediately copies the stored preference into the
                    // checkbox. Assigning null leaves the current checkbox value as it is.
                    this.DontDisplayMessageAgain = this._preferenceGetter(this._userPreferences);
                }
            }
        }

        public string DontDisplayMessage
        {
            get
            {
                // A null or empty value falls back to the default localized text. Setting an empty
                // string therefore reverts to the default on the next read.
                if (string.IsNullOrEmpty(this._dontDisplayMessage))
                {
                    this._dontDisplayMessage = Strings.pUse_DontDisplay;
                }
                return this._dontDisplayMessage;
            }
            set
            {
                this._dontDisplayMessage = value;
                this.OnPropertyChanged("DontDisplayMessage");
            }
        }

        public void Save()
        {
            if (this.PreferenceSetter != null)
            {
                // The checkbox value is written through the caller's setter first, and then all
                // preferences are saved remotely.
                this.PreferenceSetter(this._userPreferences, this.DontDisplayMessageAgain);
                this._mainWindow.RemotingClientInstance.SavePreferences();
            }
        }

        public OperationType OperationType
        {
            get { return this._operationType; }
            set
            {
                this._operationType = value;
                this.OnPropertyChanged("OperationType");
            }
        }

        /// <summary>
        /// Used only when the dialog times out, where it acts as the chosen result.
        /// </summary>
        public bool DefaultResult { get; set; }

        public string LeftText
        {
            // Only null falls back to the OK text; an empty string set by a caller is shown as is.
            get { return this._leftText ?? Strings.messageBox_ok; }
            set
            {
                this._leftText = value;
                this.OnPropertyChanged("LeftText");
            }
        }

        public string RightText
        {
            get { return this._rightText ?? Strings.messageBox_cancel; }
            set
            {
                this._rightText = value;
                this.OnPropertyChanged("RightText");
            }
        }

        public string Message
        {
            get { return this._message; }
            set
            {
                this._message = value;
                this.OnPropertyChanged("Message");
            }
        }

        public override IEnumerable<object> Buttons
        {
            get
            {
                // Buttons are created on first access and keep the LeftText and RightText values
                // of that moment. Changing the texts afterwards does not relabel them.
                this.EnsureButtonsCreated();
                return this._buttons;
            }
        }

        #endregion
        #region Private methods
        #region Buttons
        private void EnsureButtonsCreated()
        {
            if (this._buttons == null)
            {
                // The left button is the default and yields true; the right button is the cancel
                // button and yields false.
                this._buttons = new[]
                                       {
                                           new DialogButton
                                               {
                                                   IsDefault = true,
                                                   DialogResult = true,
                                                   Text = this.LeftText
                                               },
                                           new DialogButton
                                               {
                                                   IsCancel = true,
                                                   DialogResult = false,
                                                   Text = this.RightText
                                               }
                                       };
            }
        }

        protected override void OnTimeout()
        {
            // A DefaultResult of false gives the same result as pressing the right button.
            this.OnCloseRequested(this.DefaultResult);
        }
        #endregion
        #endregion
    }
}
