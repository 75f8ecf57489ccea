/*
 * Keeps a reference count per object, keyed by weak references so that tracking an object does not
 * keep it alive, with all access serialized by one lock. Increment returns the new count, starting
 * at 1. TryDecrement lowers the count and drops the entry when it reaches zero. For example, two
 * Increments followed by two TryDecrements report 1 and then 0, and a third TryDecrement returns
 * false with a count of 0.
 */
using System;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Unity
{
    internal class ReferenceCounter
    {
        class RefCount
        {
            public int Count;

            public override string ToString()
            {
                return Count.ToString();
            }
        }

        /// <summary>
        /// Each call wraps the object in a new WeakReference, so finding an existing entry depends
        /// on this comparer matching distinct WeakReference objects.
        /// </summary>
        readonly Dictionary<WeakReference, RefCount> _counts = new Dictionary<WeakReference, RefCount>(new WeakReferenceComparer());
        readonly object _syncRoot = new object();

        public int Increment(object obj)
        {
            var key = new WeakReference(obj);
            lock(_syncRoot)
            {
                RefCount rc;
                if (!_counts.TryGetValue(key, out rc))
                {
                    rc = new RefCount();
                    _counts[key] = rc;
                }

                rc.Count++;
                return rc.Count;
            }
        }

        public bool TryDecrement(object obj, out int count)
        {
            var key = new WeakReference(obj);
            lock (_syncRoot)
            {
                RefCount rc;
                if (!_counts.TryGetValue(key, out rc))
                {
                    count = 0;
                    return false;
                }

                rc.Count--;
                count = rc.Count;

                if (count == 0)
                {
                    _counts.Remove(key);
                }

                return true;
            }
        }
    }
}
