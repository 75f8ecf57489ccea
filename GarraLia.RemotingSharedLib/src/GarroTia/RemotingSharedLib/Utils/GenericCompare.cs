/*
 * Equality comparer that forwards both methods to EqualityComparer<T>.Default, giving T's default
 * equality through one shared Instance per closed type T, and is marked serializable.
 */
using System;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Utils
{
    [Serializable]
    public class GenericCompare<T> : IEqualityComparer<T>
    {
        private static readonly GenericCompare<T> _instance = new GenericCompare<T>();

        public bool Equals(T x, T y)
        {
            return EqualityComparer<T>.Default.Equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return EqualityComparer<T>.Default.GetHashCode(obj);
        }

        public static GenericCompare<T> Instance
        {
            get { return _instance; }
        }
    }
}
