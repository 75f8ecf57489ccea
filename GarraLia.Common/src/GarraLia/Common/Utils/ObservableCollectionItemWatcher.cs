using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GarraLia.Common.Utils
{
    /// <summary>
    /// Forwards the PropertyChanged events of the items of an observable collection, with the item
    /// as sender. Items added later are followed and removed items are let go; Dispose detaches
    /// from the collection and every item.
    /// </summary>
    public class ObservableCollectionItemWatcher : IDisposable
    {
        private readonly IEnumerable _collection;
        private readonly ArrayList _watched = new ArrayList();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollectionItemWatcher(IEnumerable collection)
        {
            _collection = collection;
            if (_collection is INotifyCollectionChanged notifying)
                notifying.CollectionChanged += Collection_CollectionChanged;
            WatchAll();
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UnwatchAll();
                WatchAll();
                return;
            }
            if (e.OldItems != null)
                foreach (var item in e.OldItems)
                    Unwatch(item);
            if (e.NewItems != null)
                foreach (var item in e.NewItems)
                    Watch(item);
        }

        private void WatchAll()
        {
            foreach (var item in _collection)
                Watch(item);
        }

        private void UnwatchAll()
        {
            foreach (var item in _watched.ToArray())
                Unwatch(item);
        }

        private void Watch(object item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += Item_PropertyChanged;
                _watched.Add(item);
            }
        }

        private void Unwatch(object item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= Item_PropertyChanged;
                _watched.Remove(item);
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }

        public void Dispose()
        {
            if (_collection is INotifyCollectionChanged notifying)
                notifying.CollectionChanged -= Collection_CollectionChanged;
            UnwatchAll();
        }
    }
}
