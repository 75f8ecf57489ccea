using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace GarraLia.Common.Utils.Collections
{
    /// <summary>
    /// ObservableCollection that adds many items with a single Reset notification instead of one
    /// notification per item.
    /// </summary>
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        public RangeObservableCollection()
        {
        }

        public RangeObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items)
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        /// <summary>
        /// Removes every item that matches, with a single Reset notification; returns how many
        /// were removed.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            CheckReentrancy();
            var removed = Items.Where(item => match(item)).ToList();
            foreach (var item in removed)
            {
                Items.Remove(item);
            }
            if (removed.Count > 0)
            {
                RaiseReset();
            }
            return removed.Count;
        }

        /// <summary>
        /// Orders the items by the value of the named property (compared with the default
        /// comparer), with a single Reset notification.
        /// </summary>
        public void Sort(string propertyName, ListSortDirection direction)
        {
            CheckReentrancy();
            Func<T, object> key = item => item == null ? null : item.GetType().GetProperty(propertyName)?.GetValue(item);
            var sorted = direction == ListSortDirection.Ascending
                ? Items.OrderBy(key, Comparer<object>.Default).ToList()
                : Items.OrderByDescending(key, Comparer<object>.Default).ToList();
            Items.Clear();
            foreach (var item in sorted)
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
