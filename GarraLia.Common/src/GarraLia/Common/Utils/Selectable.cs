using System.ComponentModel;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// A value with a tick box for lists where the user picks items; IsSelected raises
    /// PropertyChanged.
    /// </summary>
    public class Selectable<T> : INotifyPropertyChanged
    {
        private bool _isSelected;

        public Selectable(T value)
        {
            Value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
