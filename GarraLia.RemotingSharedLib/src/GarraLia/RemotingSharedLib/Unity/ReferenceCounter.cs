/*
 * Counts references per object identity without keeping the objects alive: keys are weak
 * references compared by target through WeakReferenceComparer. One lock serializes all access.
 */
using System;
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib.Unity
{
    internal class ReferenceCounter
    {
        private class RefCount
        {
            public int Count;

            public override string ToString()
            {
                return Count.ToString();
            }
        }

        private readonly Dictionary<WeakReference, RefCount> _counts = new Dictionary<WeakReference, RefCount>(new WeakReferenceComparer());
        private readonly object _syncRoot = new object();

        public int Increment(object obj)
        {
            // A fresh WeakReference per call still finds the existing entry, since the comparer
            // matches live targets.
            var wr = new WeakReference(obj);
            lock (_syncRoot)
            {
                RefCount count;
                if (!_counts.TryGetValue(wr, out count))
                {
                    count = new RefCount();
                    _counts[wr] = count;
                }

                ++count.Count;

                return count.Count;
            }
        }

        public bool TryDecrement(object obj, out int count)
        {
            var wr = new WeakReference(obj);
            lock (_syncRoot)
            {
                RefCount refCount;
                if (!_counts.TryGetValue(wr, out refCount))
                {
                    count = 0;
                    return false;
                }

                // Example: two Increment calls give 2; TryDecrement then gives 1, then 0 and
                // removes the entry, then false with count 0.
                --refCount.Count;
                count = refCount.Count;

                if (count == 0)
                {
                    _counts.Remove(wr);
                }

                return true;
            }
        }
    }
}
