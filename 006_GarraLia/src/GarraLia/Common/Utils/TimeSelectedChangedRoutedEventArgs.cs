using System;
using System.Windows;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Arguments of TimePicker.SelectedTimeChanged: the time before and after the change.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, TimeSpan oldTime, TimeSpan newTime)
            : base(routedEvent)
        {
            OldTime = oldTime;
            NewTime = newTime;
        }

        public TimeSpan OldTime { get; }

        public TimeSpan NewTime { get; }
    }
}
