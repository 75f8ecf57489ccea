using System.Windows;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Arguments of TimePicker.SelectedTimeChanged.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }
}
