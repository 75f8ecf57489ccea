using System;
using System.Collections;
using System.Collections.Generic;

namespace GarraLia.Utils.Collections
{
  /// <summary>
  /// A dictionary that refuses every change. With copy set, it holds its own copy of the
  /// entries (same key comparer), so later changes to the source do not show through;
  /// otherwise it wraps the source.
  /// </summary>
  public class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue>
  {
    private readonly IDictionary<TKey, TValue> _dictionary;

    public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary, bool copy)
    {
      if (dictionary == null)
        throw new ArgumentNullException(nameof(dictionary));
      var source = dictionary as Dictionary<TKey, TValue>;
      _dictionary = copy
        ? new Dictionary<TKey, TValue>(dictionary, source != null ? source.Comparer : null)
        : dictionary;
    }

    public TValue this[TKey key]
    {
      get { return _dictionary[key]; }
      set { throw ReadOnlyError(); }
    }

    public ICollection<TKey> Keys { get { return _dictionary.Keys; } }
    public ICollection<TValue> Values { get { return _dictionary.Values; } }
    public int Count { get { return _dictionary.Count; } }
    public bool IsReadOnly { get { return true; } }

    public bool ContainsKey(TKey key) { return _dictionary.ContainsKey(key); }
    public bool TryGetValue(TKey key, out TValue value) { return _dictionary.TryGetValue(key, out value); }
    public bool Contains(KeyValuePair<TKey, TValue> item) { return _dictionary.Contains(item); }
    public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { _dictionary.CopyTo(array, arrayIndex); }
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return _dictionary.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public void Add(TKey key, TValue value) { throw ReadOnlyError(); }
    public void Add(KeyValuePair<TKey, TValue> item) { throw ReadOnlyError(); }
    public bool Remove(TKey key) { throw ReadOnlyError(); }
    public bool Remove(KeyValuePair<TKey, TValue> item) { throw ReadOnlyError(); }
    public void Clear() { throw ReadOnlyError(); }

    private static NotSupportedException ReadOnlyError()
    {
      return new NotSupportedException("The dictionary is read-only.");
    }
  }
}
