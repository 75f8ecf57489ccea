/*
 * Attached property that links an ICommand to a TimePicker and runs it with the selected time
 * whenever SelectedTimeChanged fires. Setting a command where there was none subscribes to the
 * event, and clearing it unsubscribes. Replacing one command with another keeps the subscription,
 * because the handler looks up the command currently stored on the picker each time.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GarraLia.Common.Utils;

namespace GarraLia.Common.Templates.Controls.AttachedProperties
{
    public class TimePickerValueChangedBehaviour
    {
        public static DependencyProperty ValueChangedProperty = DependencyProperty.RegisterAttached("ValueChanged", typeof(ICommand), typeof(TimePickerValueChangedBehaviour), new UIPropertyMetadata(ValueChanged));

        public static void SetValueChanged(DependencyObject target, ICommand value)
        {
            target.SetValue(ValueChangedProperty, value);
        }

        private static void ValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            TimePicker element = target as TimePicker;
            // Any element that is not a TimePicker throws as soon as a command is attached.
            if (element == null)
                throw new InvalidOperationException("This behavior can be attached to Time Picker control only.");
            if (e.NewValue != null && e.OldValue == null)
            {
                element.SelectedTimeChanged += ValueChanged;
            }
            else if (e.NewValue == null && e.OldValue != null)
            {
                element.SelectedTimeChanged -= ValueChanged;
            }
        }

        /// <summary>
        /// Event-handler overload, told apart from the property-changed callback of the same name
        /// by its signature.
        /// </summary>
        private static void ValueChanged(object sender, TimeSelectedChangedRoutedEventArgs e)
        {
            TimePicker element = (TimePicker)sender;
            ICommand command = (ICommand)element.GetValue(ValueChangedProperty);
            command.CanExecute(true);
            // Execute receives the picker's SelectedTime as it is when the event fires.
            command.Execute(element.SelectedTime);
        }
    }
}
