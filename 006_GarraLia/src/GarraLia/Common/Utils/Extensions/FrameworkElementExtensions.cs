using System;
using System.Windows;

namespace GarraLia.Common.Utils.Extensions
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Runs the action now if the element is loaded, otherwise once on its next Loaded event.
        /// </summary>
        public static void DoWhenLoaded<T>(this T element, Action<T> action) where T : FrameworkElement
        {
            if (element.IsLoaded)
            {
                action(element);
                return;
            }

            RoutedEventHandler handler = null;
            handler = (sender, e) =>
            {
                element.Loaded -= handler;
                action(element);
            };
            element.Loaded += handler;
        }
    }
}
