using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GarraLia.Common.Utils.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
