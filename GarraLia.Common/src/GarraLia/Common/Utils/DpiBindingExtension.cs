using System;
using System.Globalization;
using System.Windows.Data;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Binding between a size in device pixels (the view model) and a size in WPF units (the
    /// window): the source value is divided by the DPI factor on the way in and multiplied by it
    /// on the way back.
    /// </summary>
    public class DpiBindingExtension : Binding
    {
        public DpiBindingExtension(string path, double dpiFactor)
            : base(path)
        {
            DpiFactor = dpiFactor;
            Converter = new DpiConverter(this);
        }

        public double DpiFactor { get; }

        private class DpiConverter : IValueConverter
        {
            private readonly DpiBindingExtension _binding;

            public DpiConverter(DpiBindingExtension binding)
            {
                _binding = binding;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is double size ? size / _binding.DpiFactor : value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is double size ? size * _binding.DpiFactor : value;
            }
        }
    }
}
