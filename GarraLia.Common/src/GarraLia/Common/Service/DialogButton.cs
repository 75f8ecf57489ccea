using System.ComponentModel;
using System.Windows.Input;
using GarraLia.Localization;

namespace GarraLia.Common.Service
{
    /// <summary>
    /// Bindable description of one dialog button. Every setter raises PropertyChanged with its
    /// property name, even when the value is unchanged.
    /// </summary>
    public class DialogButton : INotifyPropertyChanged, System.ICloneable
    {
        private string _text;
        private bool _isDefault;
        private bool _isCancel;
        private ICommand _command;
        private bool? _dialogResult;
        private bool _isEnabled = true;
        private bool _isVisible = true;
        private DialogButtonStyle _style;

        public string Text
        {
            get { return _text; }
            set
            {
                // Stored upper-cased with the current culture, so "Ok" reads back as "OK".
                // Assigning null throws because ToUpper is called on it.
                _text = value.ToUpper();
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether set to true, this button is the default button for the dialog.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set
            {
                _isDefault = value;
                OnPropertyChanged("IsDefault");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether set to true, this button closes the dialog and the dialog results is set to false; however, no command is invoked.
        /// </summary>
        public bool IsCancel
        {
            get { return _isCancel; }
            set
            {
                _isCancel = value;
                // Setting true also forces the secondary style, while setting false leaves Style
                // as it is. In an initializer, a Style assigned before IsCancel = true is
                // overwritten.
                if(_isCancel)
                    Style = DialogButtonStyle.SecondaryButton;
                OnPropertyChanged("IsCancel");
            }
        }

        /// <summary>
        /// When not null, this command is executed by the button when pressed.
        /// </summary>
        public ICommand Command
        {
            get { return _command; }
            set
            {
                _command = value;
                OnPropertyChanged("Command");
            }
        }

        /// <summary>
        /// When set to true or false, Closes the dialog window and returns the value as the dialog result.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                _dialogResult = value;
                OnPropertyChanged("DialogResult");
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public DialogButtonStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                OnPropertyChanged("Style");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var eh = PropertyChanged;
            eh?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Shared templates. Their Text is read from LocalizedStrings once, when this type is first
        /// initialized.
        /// </summary>
        private static readonly DialogButton _ok = new DialogButton { DialogResult = true, IsDefault = true, Text = LocalizedStrings.Instance.ok };
        private static readonly DialogButton _cancel = new DialogButton
                                                      {
                                                          DialogResult = false,
                                                          IsCancel = true,
                                                          Text = LocalizedStrings.Instance.cancel,
                                                      };

        public static DialogButton OK
        {
            // Returns a copy, so callers can change it without altering the shared template.
            get { return _ok.Clone(); }
        }

        public static DialogButton Cancel
        {
            get { return _cancel.Clone(); }
        }



        public DialogButton Clone()
        {
            // Shallow copy: the clone shares the source's Command instance and any PropertyChanged
            // subscribers it had.
            return (DialogButton)MemberwiseClone();
        }

        // for ICloneable
        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
