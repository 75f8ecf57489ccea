/*
 * Counts down a fixed ten-second wait before a retry, shows the seconds left, and lets the user
 * retry at once. Assigning RetryCommand records the start time and starts the timer. Each tick
 * refreshes RemainingTime, and once ten seconds have passed it calls ForceRetry, which
 * ForceRetryCommand also runs. ForceRetry stops the timer, tells the selector to stop retrying,
 * then executes the command and discards any exception it throws.
 */
#region

using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using GarraLia.Localization;

#endregion

namespace GarraLia.ViewModel.Common
{
    public class RetryViewModel : ViewModelBase
    {
        private const int WAIT_TIME = 10;

        private readonly IViewModelSelector _viewModelSelector;
        private readonly DispatcherTimer _timer;

        private DateTime _start;
        private ICommand _retryCommand;
        private string _remainingtime;

        public RetryViewModel(IViewModelSelector viewModelSelector)
        {
            _viewModelSelector = viewModelSelector;
            var forceRetryCommand = new GarroTiaCommandDelegate();
            forceRetryCommand.ExecuteTargets += ForceRetry;
            ForceRetryCommand = forceRetryCommand;
            _timer = new DispatcherTimer();
            // Adding to the default zero interval gives a one-second tick.
            _timer.Interval += TimeSpan.FromSeconds(1);
            _timer.Tick += dispatcherTick;
        }

        private void ForceRetry()
        {
            _timer.Stop();
            // With no command, or one that can't execute, nothing more happens, and the timer
            // stays stopped.
            if (RetryCommand != null && RetryCommand.CanExecute(null))
            {
                _viewModelSelector.StopRetrying();
                try
                {
                    RetryCommand.Execute(null);
                }
                catch (Exception)
                {
                }
            }
        }

        public ICommand RetryCommand
        {
            private get { return _retryCommand; }
            set
            {
                _retryCommand = value;
                _start = DateTime.Now;
                _timer.Start();
            }
        }

        public string RemainingTime
        {
            get { return _remainingtime; }
            set
            {
                _remainingtime = value;
                OnPropertyChanged("RemainingTime");
            }
        }

        public ICommand ForceRetryCommand { get; private set; }

        private void dispatcherTick(object sender, EventArgs e)
        {
            TimeSpan elapsed = DateTime.Now - _start;
            // For example, 3.4 seconds after the start the Seconds component is 3, so 7 is shown.
            // The Max call keeps the shown value from dropping below 0.
            RemainingTime = string.Format("{0} {1} {2}", Strings.wait_reconnectionIn, Math.Max(WAIT_TIME - elapsed.Seconds, 0), Strings.timeFormat_second);
            if (elapsed.Seconds >= WAIT_TIME)
            {
                ForceRetry();
            }
        }
    }
}
