/*
 * Lifetime manager that never hands an instance back, since GetValue always returns null, while
 * each SetValue records the new instance by weak reference so the list does not keep it alive.
 * AppliesTo and RemoveValue(instance) search that list by reference. Entries whose targets were
 * collected are pruned on every add and every per-instance removal, and Dispose empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarroTia.RemotingSharedLib.Unity
{
    public class DisposingTransientLifetimeManager : DisposingLifetimeManager, IDisposable
    {
        readonly List<WeakReference> _values = new List<WeakReference>();

        public override object GetValue()
        {
            return null;
        }

        public override void SetValue(object newValue)
        {
            RemoveDeadReferences();
            _values.Add(new WeakReference(newValue));
        }

        public override void RemoveValue()
        {
            //_values must be cleared in Dispose method
        }

        public override bool AppliesTo(object instance)
        {
            return _values.Any(wr => wr.Target == instance);
        }

        public override void RemoveValue(object instance)
        {
            // Scans from the newest entry and removes only the first match, so an instance
            // recorded twice keeps its older entry.
            for (int i = _values.Count - 1; i >= 0; i--)
            {
                if (_values[i].Target == instance)
                {
                    _values.RemoveAt(i);
                    break;
                }
            }

            RemoveDeadReferences();
        }

        public void Dispose()
        {
            _values.Clear();
        }

        void RemoveDeadReferences()
        {
            for (int i = _values.Count - 1; i >= 0; i--)
            {
                if (!_values[i].IsAlive)
                {
                    _values.RemoveAt(i);
                }
            }
        }
    }
}
