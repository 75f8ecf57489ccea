/*
 * Drives a shutdown confirmation dialog with OK and Cancel buttons and a sixty-second countdown.
 * OnShow records the start time, starts a one-second timer and fills in the message at once. Each
 * tick recomputes the remaining time from the clock and rewrites the message. When the time is up,
 * the tick stops the timer and requests a close with a true result. OnClose stops the timer,
 * whichever way the dialog ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using GarraLia.Localization;
using GarraLia.Common.Service;

namespace GarraLia.ViewModel.Common
{
    public class ShutdownViewModel : ViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Countdown length in seconds; the message shows WAIT_TIME minus elapsed, clamped at 0.
        /// </summary>
        private const int WAIT_TIME = 60;
        private readonly DialogButton _okButton;
        private readonly DialogButton _cancelButton;
        private readonly DispatcherTimer _timer;
        private DateTime _start;
        private string _shutdownMessage;

        public ShutdownViewModel()
        {
            _okButton = new DialogButton
                        {
                            DialogResult = true,
                            IsDefault = true,
                            Text = Strings.messageBox_ok,
                            IsEnabled = true
                        };

            _cancelButton = new DialogButton
                            {
                                DialogResult = false,
                                IsCancel = true,
                                Text = Strings.messageBox_cancel,
                                IsEnabled = true
                            };
            Buttons = new[] {_okButton, _cancelButton};

            _timer = new DispatcherTimer();
            // The timer's interval starts at zero, so adding one second gives one tick per second.
            _timer.Interval += TimeSpan.FromSeconds(1);
            _timer.Tick += dispatcherTick;
        }

        public string ShutdownMessage
        {
            get { return _shutdownMessage; }
            set
            {
                _shutdownMessage = value;
                OnPropertyChanged("ShutdownMessage");
            }
        }

        private void dispatcherTick(object sender, EventArgs e)
        {
            // Elapsed time comes from the clock rather than a tick count, so late ticks don't
            // stretch the countdown; truncation means 59.9 s reads as 59 and shows 1.
            int elapsed = (int) (DateTime.Now - _start).TotalSeconds;

            ShutdownMessage = string.Format(Strings.shutdown_countdown, Math.Max(WAIT_TIME - elapsed, 0));
            if (elapsed >= WAIT_TIME)
            {
                // The timer stops before the close request, so later ticks can't raise a second
                // request.
                _timer.Stop();
                OnCloseRequested(true);
            }
        }

        public string DialogTitle
        {
            get { return Strings.application_Shutdown_Title; }
        }

        public void OnShow()
        {
            // The start time is set before the timer runs and the message is written right away,
            // so the dialog shows 60 without waiting for the first tick.
            _start = DateTime.Now;
            _timer.Start();
            int elapsed = (int)(DateTime.Now - _start).TotalSeconds;

            ShutdownMessage = string.Format(Strings.shutdown_countdown, Math.Max(WAIT_TIME - elapsed, 0));
        }

        public void OnClose(bool? result)
        {
            // Stops the countdown so a closed dialog no longer ticks or requests a close later.
            _timer.Stop();
        }

        public void OnClosing(CancelEventArgs e, bool? result)
        {
        }

        public IEnumerable<object> Buttons { get; private set; }

        public event EventHandler<CloseRequestedEventArgs> CloseRequested;

        protected virtual void OnCloseRequested(bool? dialogResult)
        {
            // A local copy of the handler means a concurrent unsubscribe between the null check
            // and the call can't leave a null delegate.
            EventHandler<CloseRequestedEventArgs> handler = CloseRequested;
            if (handler != null)
                handler(this, new CloseRequestedEventArgs(dialogResult));
        }
    }
}
