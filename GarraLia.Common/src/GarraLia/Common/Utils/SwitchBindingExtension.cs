using System;
using System.Globalization;
using System.Windows.Data;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Binding to a boolean property that gives one of two values: ValueIfTrue when the property
    /// is true, ValueIfFalse otherwise.
    /// </summary>
    public class SwitchBindingExtension : Binding
    {
        public SwitchBindingExtension(string path, object valueIfTrue, object valueIfFalse)
            : base(path)
        {
            ValueIfTrue = valueIfTrue;
            ValueIfFalse = valueIfFalse;
            Converter = new SwitchConverter(this);
        }

        public object ValueIfTrue { get; }

        public object ValueIfFalse { get; }

        private class SwitchConverter : IValueConverter
        {
            private readonly SwitchBindingExtension _binding;

            public SwitchConverter(SwitchBindingExtension binding)
            {
                _binding = binding;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is bool b && b ? _binding.ValueIfTrue : _binding.ValueIfFalse;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return Equals(value, _binding.ValueIfTrue);
            }
        }
    }
}
