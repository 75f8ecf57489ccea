/*
 * Forwards a NumericUpDown's ValueChanged event to a command set through the attached ValueChanged
 * property, passing the control's current decimal Value as the parameter. Two static methods share
 * the name ValueChanged. The one taking DependencyPropertyChangedEventArgs is the property-change
 * callback, which subscribes or unsubscribes. The one taking
 * RoutedPropertyChangedEventArgs<Decimal> is the event handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GarroTia.Common.Templates.Controls.NumericUpDownControl;

namespace GarroTia.Common.Templates.Controls.AttachedProperties
{
    public class NumericUpDownValueChangedBehaviour
    {
        public static DependencyProperty ValueChangedProperty = DependencyProperty.RegisterAttached("ValueChanged", typeof(ICommand), typeof(NumericUpDownValueChangedBehaviour),
            new UIPropertyMetadata(ValueChanged));
        public static void SetValueChanged(DependencyObject target, ICommand value)
        {
            target.SetValue(ValueChangedProperty, value);
        }

        static void ValueChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // Setting this property on any other type throws, including when the value is being
            // cleared to null.
            var numericUpDown = target as NumericUpDown;
            if (numericUpDown == null)
            {
                throw new System.InvalidOperationException("This behavior can be attached to NumericUpDown control only.");
            }

            // Subscribes only on a null to non-null change and unsubscribes only on the reverse,
            // so replacing one command with another keeps the single existing subscription.
            if ((e.NewValue != null) && (e.OldValue == null))
            {
                numericUpDown.ValueChanged += ValueChanged;
            }
            else if ((e.NewValue == null) && (e.OldValue != null))
            {
                numericUpDown.ValueChanged -= ValueChanged;
            }
        }

        static void ValueChanged(object sender, RoutedPropertyChangedEventArgs<Decimal> e)
        {
            UIElement element = (UIElement)sender;
            // The command is fetched from the sender when the event fires, so the latest value set
            // on the control is executed.
            ICommand command = (ICommand)element.GetValue(NumericUpDownValueChangedBehaviour.ValueChangedProperty);
            command.CanExecute(true);
            command.Execute(((NumericUpDown)sender).Value);
        }       
    }
}
