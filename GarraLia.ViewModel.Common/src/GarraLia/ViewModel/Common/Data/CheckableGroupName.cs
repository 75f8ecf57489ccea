using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace GarraLia.ViewModel.Common.Data
{
    /// <summary>
    /// Name of a group of search results (a save set name) with a check box: true, false, or null
    /// when only some items of the group are checked. It equals another group name or a plain
    /// string with the same name, so the grouping puts all items of a save set under one header.
    /// </summary>
    public class CheckableGroupName : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        public CheckableGroupName(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override bool Equals(object obj)
        {
            var other = obj as CheckableGroupName;
            if (other != null)
            {
                return string.Equals(Name, other.Name);
            }
            var name = obj as string;
            return name != null && string.Equals(Name, name);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Turns a save set name into the <see cref="CheckableGroupName"/> used as group name.
    /// </summary>
    public class CheckableGroupNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new CheckableGroupName(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as CheckableGroupName)?.Name;
        }
    }
}
