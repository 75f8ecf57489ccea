using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace GarraLia.Utils.Extensions.Collections
{
  public static class CollectionExtensions
  {
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
    {
      return items == null || !items.Any();
    }

    public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> items)
    {
      return items ?? Enumerable.Empty<T>();
    }

    /// <summary>
    /// Adds each item in turn (for a dictionary, each key/value pair; a key already present
    /// throws).
    /// </summary>
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
      foreach (var item in items)
        collection.Add(item);
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key,
      TValue defaultValue = default(TValue))
    {
      TValue value;
      return dictionary.TryGetValue(key, out value) ? value : defaultValue;
    }

    /// <summary>
    /// Removes the entries the predicate selects and returns how many were removed.
    /// </summary>
    public static int RemoveAll<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary,
      Func<KeyValuePair<TKey, TValue>, bool> predicate)
    {
      var removed = 0;
      TValue value;
      foreach (var entry in dictionary.Where(predicate).ToList())
        if (dictionary.TryRemove(entry.Key, out value))
          removed++;
      return removed;
    }
  }
}
