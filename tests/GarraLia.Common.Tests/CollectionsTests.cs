using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using GarraLia.Common.Utils;
using GarraLia.Common.Utils.Collections;
using Xunit;

namespace GarraLia.Common.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public void AddRange_AddsAllWithOneResetNotification()
        {
            var collection = new RangeObservableCollection<int>(new[] { 1 });
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.AddRange(new[] { 2, 3, 4 });

            Assert.Equal(new[] { 1, 2, 3, 4 }, collection);
            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
        }

        class Item : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [Fact]
        public void ItemWatcher_FollowsAddedAndRemovedItems_UntilDisposed()
        {
            var first = new Item();
            var added = new Item();
            var items = new ObservableCollection<Item> { first };
            var seen = new List<string>();
            var watcher = new ObservableCollectionItemWatcher(items);
            watcher.PropertyChanged += (s, e) => seen.Add((s == first ? "first." : "added.") + e.PropertyName);

            items.Add(added);
            added.Raise("A");
            items.Remove(first);
            first.Raise("B");
            watcher.Dispose();
            added.Raise("C");

            Assert.Equal(new[] { "added.A" }, seen);
        }
    }
}
