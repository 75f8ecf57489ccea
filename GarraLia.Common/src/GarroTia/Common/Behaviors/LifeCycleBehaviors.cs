/*
 * Lets XAML bind a command to a FrameworkElement's Initialized, Loaded or Unloaded event through
 * three attached ICommand properties. Setting a property runs its change callback, which hooks a
 * shared static handler to the matching event when the value goes from null to a command, and
 * unhooks it when the value goes back to null. When the event fires, the handler reads the
 * element's current property value, so swapping one command for another needs no resubscription.
 * The command gets the event's args as its parameter and runs only if CanExecute returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace GarroTia.Common.Behaviors
{
    #region Class LifeCycleBehaviors

    public class LifeCycleBehaviors
    {
        #region Fields

        /// <summary>
        /// The default of null means no handler is attached until a command is set; all three
        /// properties follow the same pattern, each with its own change callback and event handler.
        /// </summary>
        public static readonly DependencyProperty InitializedProperty =
            DependencyProperty.RegisterAttached("Initialized", typeof(ICommand), typeof(LifeCycleBehaviors),
                                                new UIPropertyMetadata(null, InitializedChanged));

        public static readonly DependencyProperty LoadedProperty =
            DependencyProperty.RegisterAttached("Loaded", typeof(ICommand), typeof(LifeCycleBehaviors),
                                                new UIPropertyMetadata(null, LoadedChanged));

        public static readonly DependencyProperty UnloadedProperty =
            DependencyProperty.RegisterAttached("Unloaded", typeof(ICommand), typeof(LifeCycleBehaviors),
                                                new UIPropertyMetadata(null, UnloadedChanged));

        #endregion

        #region Public members

        public static ICommand GetInitialized(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(InitializedProperty);
        }

        public static void SetInitialized(DependencyObject obj, ICommand value)
        {
            obj.SetValue(InitializedProperty, value);
        }

        #endregion

        #region Private members

        private static void InitializedChanged(DependencyObject o,
                                               DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not a FrameworkElement are skipped without error, because the
            // events hooked here are taken from FrameworkElement; the property still stores the
            // value.
            var element = o as FrameworkElement;
            if (element == null)
                return;
            var _oldCommand = (ICommand) e.OldValue;
            var _newCommand = (ICommand) e.NewValue;

            // Only a null-to-command or command-to-null change touches the subscription. A command
            // replaced by another command leaves the existing handler in place, and that handler
            // picks up the new value when the event fires. Because += runs only when the old value
            // was null, one element is never subscribed twice.
            if (_oldCommand != null && _newCommand == null)
            {
                element.Initialized -= element_Initialized;
            }
            else if (_newCommand != null && _oldCommand == null)
            {
                element.Initialized += element_Initialized;
            }
        }

        public static ICommand GetLoaded(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(LoadedProperty);
        }

        public static void SetLoaded(DependencyObject obj, ICommand value)
        {
            obj.SetValue(LoadedProperty, value);
        }

        private static void LoadedChanged(DependencyObject o,
                                          DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;
            if (element == null)
                return;
            var _oldCommand = (ICommand) e.OldValue;
            var _newCommand = (ICommand) e.NewValue;

            // Same transition rule, applied to Loaded; WPF can raise Loaded more than once for an
            // element, so the command may run repeatedly while it stays set.
            if (_oldCommand != null && _newCommand == null)
            {
                element.Loaded -= element_Loaded;
            }
            else if (_newCommand != null && _oldCommand == null)
            {
                element.Loaded += element_Loaded;
            }
        }

        public static ICommand GetUnloaded(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(UnloadedProperty);
        }

        public static void SetUnloaded(DependencyObject obj, ICommand value)
        {
            obj.SetValue(UnloadedProperty, value);
        }
        private static void UnloadedChanged(DependencyObject o,
                                            DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;
            if (element == null)
                return;
            var _oldCommand = (ICommand) e.OldValue;
            var _newCommand = (ICommand) e.NewValue;

            // Same transition rule for Unloaded; even while subscribed, a null value stops
            // execution because the handler re-reads the property.
            if (_oldCommand != null && _newCommand == null)
            {
                element.Unloaded -= element_Unloaded;

            }
            else if (_newCommand != null && _oldCommand == null)
            {
                element.Unloaded += element_Unloaded;
            }
        }

        private static void element_Initialized(object sender, EventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
                return;
            // The command is read when the event fires rather than captured at subscription, so
            // the value most recently set on the element is the one used.
            ICommand _initialized = GetInitialized(element);
            if (_initialized == null)
                return;
            // The plain EventArgs serve as the parameter for both CanExecute and Execute, and the
            // CanExecute result decides whether Execute runs.
            if (_initialized.CanExecute(e))
                _initialized.Execute(e);
        }

        private static void element_Loaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
                return;
            // The routed Loaded args are passed to the command in the same way.
            ICommand _loaded = GetLoaded(element);
            if (_loaded == null)
                return;
            if (_loaded.CanExecute(e))
                _loaded.Execute(e);
        }

        private static void element_Unloaded(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
                return;
            // The routed Unloaded args are passed to the command, which runs only when CanExecute
            // allows it.
            ICommand _unloaded = GetUnloaded(element);
            if (_unloaded == null)
                return;
            if (_unloaded.CanExecute(e))
                _unloaded.Execute(e);
        }

        #endregion
    }

    #endregion
}
