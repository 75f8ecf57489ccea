/*
 * Lifetime manager base adding a check for whether an instance is held, and per-instance release.
 */
using Microsoft.Practices.Unity;

namespace GarroTia.RemotingSharedLib.Unity
{
    public abstract class DisposingLifetimeManager : LifetimeManager
    {
        public abstract bool AppliesTo(object instance);

        public abstract void RemoveValue(object instance);
    }
}
