/*
 * Delegate for time-selection changes, taking a sender and TimeSelectedChangedRoutedEventArgs.
 */
namespace GarraLia.Common.Utils
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
