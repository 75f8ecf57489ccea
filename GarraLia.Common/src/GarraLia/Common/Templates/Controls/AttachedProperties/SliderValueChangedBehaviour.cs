/*
 * Attached property that links an ICommand to a Slider and runs it with the slider's new value
 * each time the value changes. Setting a command where there was none subscribes to ValueChanged,
 * and clearing it unsubscribes. Swapping one command for another keeps the same subscription,
 * because the handler reads the property's current command on every change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarraLia.Common.Templates.Controls.AttachedProperties
{
    public class SliderValueChangedBehaviour
    {
        public static DependencyProperty ValueChangedProperty = DependencyProperty.RegisterAttached("ValueChanged", typeof(ICommand), typeof(SliderValueChangedBehaviour), new UIPropertyMetadata(ValueChanged));

        public static void SetValueChanged(DependencyObject target, ICommand value)
        {
            target.SetValue(ValueChangedProperty, value);
        }

        private static void ValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Slider element = target as Slider;
            // Any element that is not a Slider throws as soon as a command is attached.
            if (element == null)
                throw new InvalidOperationException("This behavior can be attached to TimeUpDown control only.");
            if (e.NewValue != null && e.OldValue == null)
            {
                element.ValueChanged += ValueChanged;
            }
            else if (e.NewValue == null && e.OldValue != null)
            {
                element.ValueChanged -= ValueChanged;
            }
        }

        /// <summary>
        /// Event-handler overload, told apart from the property-changed callback of the same name
        /// by its signature.
        /// </summary>
        private static void ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Slider element = (Slider)sender;
            ICommand command = (ICommand)element.GetValue(ValueChangedProperty);
            command.CanExecute(true);
            // Execute receives the slider's Value, a double.
            command.Execute(element.Value);
        }
    }
}
