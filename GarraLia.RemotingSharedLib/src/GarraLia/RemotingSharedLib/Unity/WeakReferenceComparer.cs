/*
 * Treats two weak references as equal only while both are alive and point to the same object;
 * hashing uses the live target's hash.
 */
using System;
using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib.Unity
{
    public class WeakReferenceComparer : IEqualityComparer<WeakReference>
    {
        public bool Equals(WeakReference x, WeakReference y)
        {
            return x.IsAlive && y.IsAlive && x.Target == y.Target;
        }

        public int GetHashCode(WeakReference obj)
        {
            return obj.IsAlive ? obj.Target.GetHashCode() : base.GetHashCode();
        }
    }
}
