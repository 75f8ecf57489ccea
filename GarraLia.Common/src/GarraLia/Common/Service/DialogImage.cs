/*
 * Holds an image resource key and tooltip for a dialog, raising PropertyChanged with the
 * property's name on every set so that bound views can refresh.
 */
using System.ComponentModel;

namespace GarraLia.Common.Service
{
    public class DialogImage : INotifyPropertyChanged
    {
        private string _imageResourceKey;
        private string _toolTip;

        public string ImageResourceKey
        {
            get { return _imageResourceKey; }
            set
            {
                _imageResourceKey = value;
                // Raised on each assignment, even when the new key equals the old one.
                OnPropertyChanged("ImageResourceKey");
            }
        }

        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the handler is null and nothing is raised.
            var eh = PropertyChanged;
            eh?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
