using System;
using System.Windows;
using System.Windows.Media;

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

        /// <summary>
        /// The nearest ancestor of type T in the visual tree, or null when there is none.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }
    }
}
