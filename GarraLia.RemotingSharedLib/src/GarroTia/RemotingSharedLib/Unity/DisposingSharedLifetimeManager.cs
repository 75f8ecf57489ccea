/*
 * Lifetime manager that holds one shared instance by strong reference: GetValue returns what
 * SetValue stored until either RemoveValue overload clears it. AppliesTo compares by reference,
 * and RemoveValue(instance) clears the stored value whatever instance is passed.
 */
using System;

namespace GarroTia.RemotingSharedLib.Unity
{
    public class DisposingSharedLifetimeManager : DisposingLifetimeManager, IDisposable
    {
        object _object;

        public void Dispose()
        {
            return;
        }

        public override object GetValue()
        {
            return _object;
        }

        public override void RemoveValue()
        {
            _object = null;
        }

        public override void SetValue(object newValue)
        {
            _object = newValue;
        }

        public override bool AppliesTo(object instance)
        {
            return instance == _object;
        }

        public override void RemoveValue(object instance)
        {
            RemoveValue();
        }
    }
}
