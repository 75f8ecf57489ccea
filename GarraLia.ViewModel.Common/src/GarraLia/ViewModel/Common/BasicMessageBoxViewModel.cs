using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using GarraLia.Common.Service;

namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Message box shown through IDialogService, set up fluently:
    /// Create().SetTitle(..).SetText(..).SetButtons(..).SetMessageType(..).SetDefaultResult(..)
    /// .SetTimeout(..).AddAction(result, action). Result holds the button pressed (None when the
    /// box is closed otherwise); when a timeout is set the box closes by itself with the default
    /// result.
    /// </summary>
    public class BasicMessageBoxViewModel : ViewModelBase, IMessageBoxViewModel
    {
        private readonly Dictionary<MessageBoxResult, Action> _actions = new Dictionary<MessageBoxResult, Action>();
        private string _title;
        private string _text;
        private MessageType _messageType;
        private MessageBoxButton _button = MessageBoxButton.OK;
        private MessageBoxResult _defaultResult = MessageBoxResult.OK;
        private TimeSpan? _timeout;
        private DispatcherTimer _timer;
        private IEnumerable<object> _buttons;

        public static BasicMessageBoxViewModel Create()
        {
            return new BasicMessageBoxViewModel();
        }

        public BasicMessageBoxViewModel SetTitle(string title)
        {
            _title = title;
            OnPropertyChanged(nameof(DialogTitle));
            return this;
        }

        public BasicMessageBoxViewModel SetText(string text)
        {
            _text = text;
            OnPropertyChanged(nameof(Text));
            return this;
        }

        public BasicMessageBoxViewModel SetButtons(MessageBoxButton button)
        {
            _button = button;
            _buttons = null;
            return this;
        }

        public BasicMessageBoxViewModel SetMessageType(MessageType type)
        {
            _messageType = type;
            OnPropertyChanged(nameof(MessageType));
            return this;
        }

        public BasicMessageBoxViewModel SetDefaultResult(MessageBoxResult defaultResult)
        {
            _defaultResult = defaultResult;
            _buttons = null;
            return this;
        }

        public BasicMessageBoxViewModel SetTimeout(TimeSpan? timeout)
        {
            _timeout = timeout;
            return this;
        }

        /// <summary>
        /// The action runs when the box closes with this result; a null action is ignored.
        /// </summary>
        public BasicMessageBoxViewModel AddAction(MessageBoxResult result, Action action)
        {
            if (action != null)
            {
                _actions[result] = action;
            }
            return this;
        }

        public string Text => _text;

        public MessageType MessageType
        {
            get { return _messageType; }
            set { SetMessageType(value); }
        }

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        #region IDialogViewModel

        public string DialogTitle
        {
            get { return _title; }
            set { SetTitle(value); }
        }

        public virtual IEnumerable<object> Buttons
        {
            get { return _buttons ?? (_buttons = CreateButtons()); }
        }

        public virtual void OnShow()
        {
            if (_timeout.HasValue)
            {
                _timer = new DispatcherTimer { Interval = _timeout.Value };
                _timer.Tick += (s, e) =>
                {
                    _timer.Stop();
                    OnTimeout();
                };
                _timer.Start();
            }
        }

        public virtual void OnClose(bool? result)
        {
            _timer?.Stop();
            Action action;
            if (_actions.TryGetValue(Result, out action))
            {
                action();
            }
        }

        public virtual void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        #endregion

        protected void OnCloseRequested(bool? dialogResult)
        {
            CloseRequested?.Invoke(this, new CloseRequestedEventArgs(dialogResult));
        }

        /// <summary>
        /// When the timeout elapses the box closes with the default result.
        /// </summary>
        protected virtual void OnTimeout()
        {
            Close(_defaultResult);
        }

        private void Close(MessageBoxResult result)
        {
            Result = result;
            OnCloseRequested(result == MessageBoxResult.OK || result == MessageBoxResult.Yes);
        }

        private IEnumerable<object> CreateButtons()
        {
            var results = new List<MessageBoxResult>();
            switch (_button)
            {
                case MessageBoxButton.OK:
                    results.Add(MessageBoxResult.OK);
                    break;
                case MessageBoxButton.OKCancel:
                    results.Add(MessageBoxResult.OK);
                    results.Add(MessageBoxResult.Cancel);
                    break;
                case MessageBoxButton.YesNo:
                    results.Add(MessageBoxResult.Yes);
                    results.Add(MessageBoxResult.No);
                    break;
                case MessageBoxButton.YesNoCancel:
                    results.Add(MessageBoxResult.Yes);
                    results.Add(MessageBoxResult.No);
                    results.Add(MessageBoxResult.Cancel);
                    break;
            }

            var buttons = new List<object>();
            foreach (var result in results)
            {
                var buttonResult = result;
                buttons.Add(new DialogButton
                {
                    Text = GetButtonText(buttonResult),
                    IsDefault = buttonResult == _defaultResult,
                    IsCancel = buttonResult == MessageBoxResult.Cancel
                               || (buttonResult == MessageBoxResult.No && !results.Contains(MessageBoxResult.Cancel)),
                    // DialogResult stays null: the command records the pressed button, then closes.
                    DialogResult = null,
                    Command = new CloseCommand(() => Close(buttonResult))
                });
            }
            return buttons;
        }

        private string GetButtonText(MessageBoxResult result)
        {
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return Strings.messageBox_yes;
                case MessageBoxResult.No:
                    return Strings.messageBox_no;
                case MessageBoxResult.Cancel:
                    return Strings.messageBox_cancel;
                default:
                    return Strings.messageBox_ok;
            }
        }

        private class CloseCommand : ICommand
        {
            private readonly Action _execute;

            public CloseCommand(Action execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _execute();
            }
        }
    }
}
