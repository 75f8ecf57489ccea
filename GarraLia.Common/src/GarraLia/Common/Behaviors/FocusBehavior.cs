/*
 * Provides attached properties that focus a FrameworkElement once it is loaded and that run
 * ICommand instances on a UIElement's GotFocus and LostFocus events. FocusOnLoad passes a focus
 * callback to the DoWhenLoaded extension. The two command properties follow a subscribe-on-set
 * pattern: each change callback hooks one static handler, and that handler reads the element's
 * current command when the event fires.
 */
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Utils.Extensions;

namespace GarraLia.Common.Behaviors
{
    public static class FocusBehavior
    {
        /// <summary>
        /// The default is false. Only a change to true does anything, and setting the value back to
        /// false runs no code.
        /// </summary>
        public static readonly DependencyProperty FocusOnLoadProperty =
            DependencyProperty.RegisterAttached("FocusOnLoad", typeof (bool), typeof (FocusBehavior),
                                                new UIPropertyMetadata(false, FocusOnLoadChanged));

        public static bool GetFocusOnLoad(DependencyObject obj)
        {
            return (bool) obj.GetValue(FocusOnLoadProperty);
        }

        public static void SetFocusOnLoad(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusOnLoadProperty, value);
        }

        private static void FocusOnLoadChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Only a FrameworkElement is handled. Other objects keep the stored value with no
            // effect.
            FrameworkElement element = o as FrameworkElement;
            if (element == null)
                return;

            if ((bool) e.NewValue)
            {
                element.DoWhenLoaded(el =>
                                         {
                                             // The bool returned by Focus is not checked, so an
                                             // element that cannot take focus stays unfocused
                                             // without error.
                                             el.Focus();
                                         });
            }
        }

        /// <summary>
        /// Holds the GotFocus command, and a null value means element_GotFocus is not subscribed.
        /// </summary>
        public static readonly DependencyProperty GotFocusProperty =
            DependencyProperty.RegisterAttached("GotFocus", typeof(ICommand), typeof(FocusBehavior),
                                                new UIPropertyMetadata(null, GotFocusChanged));

        public static ICommand GetGotFocus(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(GotFocusProperty);
        }

        public static void SetGotFocus(DependencyObject obj, ICommand value)
        {
            obj.SetValue(GotFocusProperty, value);
        }

        static void GotFocusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            // Only null to non-null changes, or the reverse, touch the subscription. Replacing one
            // command with another keeps the existing handler, which reads the new command at
            // event time.
            if (oldCommand != null && newCommand == null)
            {
                element.GotFocus -= element_GotFocus;
            }
            else if (newCommand != null && oldCommand == null)
            {
                element.GotFocus += element_GotFocus;
            }
        }

        /// <summary>
        /// GotFocus is a bubbling routed event for logical focus, so this handler also fires when a
        /// descendant gains focus, and e.OriginalSource shows which element that was.
        /// </summary>
        static void element_GotFocus(object sender, RoutedEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetGotFocus(element);
            if (command == null)
                return;

            // The RoutedEventArgs is the parameter to both CanExecute and Execute.
            if (command.CanExecute(e))
            {
                command.Execute(e);
            }
        }

        /// <summary>
        /// This mirrors GotFocus for the LostFocus event.
        /// </summary>
        public static readonly DependencyProperty LostFocusProperty =
            DependencyProperty.RegisterAttached("LostFocus", typeof(ICommand), typeof(FocusBehavior),
                                                new UIPropertyMetadata(null, LostFocusChanged));

        public static ICommand GetLostFocus(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(LostFocusProperty);
        }

        public static void SetLostFocus(DependencyObject obj, ICommand value)
        {
            obj.SetValue(LostFocusProperty, value);
        }

        static void LostFocusChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = o as UIElement;
            if (element == null) return;
            ICommand oldCommand = (ICommand)e.OldValue;
            ICommand newCommand = (ICommand)e.NewValue;
            // This uses the same null-transition rule as GotFocusChanged.
            if (oldCommand != null && newCommand == null)
            {
                element.LostFocus -= element_LostFocus;
            }
            else if (newCommand != null && oldCommand == null)
            {
                element.LostFocus += element_LostFocus;
            }
        }

        /// <summary>
        /// LostFocus also bubbles, so a descendant losing focus triggers this handler as well.
        /// </summary>
        static void element_LostFocus(object sender, RoutedEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element == null) return;
            ICommand command = GetLostFocus(element);
            if (command == null)
                return;

            if (command.CanExecute(e))
            {
                command.Execute(e);
            }
        }
    }
}
