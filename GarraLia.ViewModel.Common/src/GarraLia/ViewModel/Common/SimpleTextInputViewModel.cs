/*
 * Holds the state of a dialog that asks for one line of text, with an info text, an OK button and
 * a Cancel button. The OK button is enabled only when the input is non-empty, unless empty input
 * was allowed at construction. Each assignment to InputText recomputes that. The dialog lifecycle
 * hooks do nothing here. CloseRequested is raised only through the protected OnCloseRequested.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GarraLia.Common.Service;
using GarraLia.Localization;
using CommonServiceLocator;

namespace GarraLia.ViewModel.Common
{
    public class SimpleTextInputViewModel : ViewModelBase, IDialogViewModel
    {
        private readonly bool _allowEmpty;
        private readonly DialogButton[] _buttons;
        private string _infoText;
        private string _inputText;
        private string _dialogTitle;

        /// <summary>
        /// This shorter form disallows empty input.
        /// </summary>
        public SimpleTextInputViewModel(string dialogTitle, string infoText, string inputText)
            : this(dialogTitle, infoText, inputText, false)
        {
        }

        public SimpleTextInputViewModel(string dialogTitle, string infoText, string inputText, bool allowEmpty)
        {
            _allowEmpty = allowEmpty;
            // The buttons must exist before InputText is assigned below, because its setter writes
            // to _buttons[0].
            _buttons = new[]
                       {
                    new DialogButton {Text = Strings.messageBox_ok, DialogResult = true, IsDefault = true},
                    new DialogButton {Text = Strings.messageBox_cancel, DialogResult = false, IsCancel = true},
                };
            DialogTitle = dialogTitle;
            InfoText = infoText;
            InputText = inputText;
         }

        public string InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value;
                OnPropertyChanged("InfoText");
            }
        }

        public string InputText
        {
            get { return _inputText; }
            set
            {
                _inputText = value;
                // Index 0 is the OK button. With allowEmpty false, null or "" disables it and "a"
                // enables it; with allowEmpty true it is always enabled.
                _buttons[0].IsEnabled = _allowEmpty || !(string.IsNullOrEmpty(_inputText));
                OnPropertyChanged("InputText");
            }
        }

        public string DialogTitle
        {
            get { return _dialogTitle; }
            set
            {
                _dialogTitle = value;
                OnPropertyChanged("DialogTitle");
            }
        }

        public IEnumerable<object> Buttons
        {
            // Hands out the same array each time, so the dialog sees later IsEnabled changes on
            // these button objects.
            get { return _buttons; }
        }


        #region IDialogViewModel Membres

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // A local copy of the handler guards against an unsubscribe between the null check and
            // the call.
            EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
            if (handler != null)
                handler(this, new CloseRequestedEventArgs(dialogResult));
        }

        public void OnShow()
        {
        }

        public void OnClose(bool? result)
        {
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }
        #endregion
    }
}
