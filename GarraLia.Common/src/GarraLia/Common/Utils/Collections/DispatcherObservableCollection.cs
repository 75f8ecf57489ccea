using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;

namespace GarraLia.Common.Utils.Collections
{
    /// <summary>
    /// ObservableCollection whose change notifications are raised on the given dispatcher's thread,
    /// so bound views may follow changes made from other threads.
    /// </summary>
    public class DispatcherObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherObservableCollection(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
                base.OnCollectionChanged(e);
            else
                _dispatcher.Invoke(() => base.OnCollectionChanged(e));
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_dispatcher == null || _dispatcher.CheckAccess())
                base.OnPropertyChanged(e);
            else
                _dispatcher.Invoke(() => base.OnPropertyChanged(e));
        }
    }
}
