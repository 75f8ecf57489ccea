/*
 * Holds the current feature permission bits for the view models in a single lazily created
 * instance and notifies registered listeners whenever those bits are assigned. Init builds the
 * starting bit set from the software configuration and the policy flag. Set, SetRestrictedAccess
 * and SetPolicy then turn single bits on or off, and each write goes through the
 * CurrentPermissionFeatures setter, which does the notifying. Listeners are held weakly and
 * dropped once collected. Has, GetValue, CanBackup and CanRestore test whether any requested bit
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarraLia.RemotingSharedLib;

namespace GarraLia.ViewModel.Common.FeaturePermission
{
    public class PermissionProvider
    {
        public static PermissionProvider Instance
        {
            // Created on first access; every static helper goes through this instance.
            get { return _instance ?? (_instance = new PermissionProvider()); }
        }

        public void AddListener(IEventListener listener)
        {
            // A weak reference lets a registered listener still be garbage collected, and the true
            // argument keeps tracking it through finalization.
            _listeners.Add(new WeakReference(listener, true));
        }

        public void RemoveListener(IEventListener listener)
        {
            // Iterates a copy so removal doesn't break the enumeration; duplicate registrations of
            // the same listener are all removed.
            foreach (var it in _listeners.ToArray().Where(it => it.Target == listener))
            {
                _listeners.Remove(it);
            }
        }

        public PermissionFeature CurrentPermissionFeatures
        {
            get { return _currentPermissionFeatures; }
            set
            {
                _currentPermissionFeatures = value;
                // Notifies on every assignment, even when the value is unchanged.
                OnPermissionChanged();
            }
        }

        public bool GetValue(PermissionFeature feature)
        {
            // True when any of the passed bits is set, not all of them; for example, passing A|B
            // with only B set returns true.
            return (_currentPermissionFeatures & feature) != 0;
        }


        private void OnPermissionChanged()
        {
            // The snapshot lets collected entries be removed from the list during the loop.
            foreach (var w in _listeners.ToArray())
            {
                IEventListener il = w.Target as IEventListener;
                if (il == null)
                {
                    _listeners.Remove(w);
                }
                else
                {
                    il.InformPermissionChanged();
                }
            }
        }

        public static void Init(SoftwareConfig softwareConfig, bool hasPolicy)
        {
            var permissions = 0ul;
            if (softwareConfig.ExistWebClient)
            {
                permissions |= (ulong)PermissionFeature.WebAccess;
            }
            // Exactly one tier bit is added: ProWithPolicy takes precedence over Pro, which takes
            // precedence over Basic.
            permissions |= hasPolicy ? (ulong)PermissionFeature.ProWithPolicy : softwareConfig.IsProVersion ? (ulong)PermissionFeature.Pro : (ulong)PermissionFeature.Basic;
            if (softwareConfig.CanChangePassword)
            {
                permissions |= (ulong)PermissionFeature.CanChangePassword;
            }
            // Replaces all previous bits in one assignment, so listeners are notified once.
            Instance.CurrentPermissionFeatures = (PermissionFeature)permissions;
        }

        public static void Set(PermissionFeature feature, bool value)
        {
            if (value)
            { 
                Instance.CurrentPermissionFeatures |= feature;
            }
            else
            {
                // Clears only the given bits and leaves the others.
                Instance.CurrentPermissionFeatures &= ~feature;
            }
        }

        public static bool Has(PermissionFeature feature)
        {
            return (Instance.CurrentPermissionFeatures & feature) != 0;
        }

        public static void SetRestrictedAccess(bool hasRestrictedAccess, bool backupAllowed, bool restoreAllowed)
        {
            // These are three separate assignments, so listeners are notified three times.
            PermissionProvider.Set(PermissionFeature.HasRestrictedAccess, hasRestrictedAccess);
            PermissionProvider.Set(PermissionFeature.BackupAllowed, backupAllowed);
            PermissionProvider.Set(PermissionFeature.RestoreAllowed, restoreAllowed);
        }

        public static void SetPolicy(SoftwareConfig softwareConfig, bool hasPolicy)
        {
            // Acts only when the policy bit differs from hasPolicy, and then swaps the tier bit;
            // for example, on a Pro version with hasPolicy true, Pro is cleared and ProWithPolicy
            // is set.
            if (Has(PermissionFeature.ProWithPolicy) != hasPolicy)
            {
               if (hasPolicy)
                {
                    Set(softwareConfig.IsProVersion ? PermissionFeature.Pro : PermissionFeature.Basic, false);
                    Set(PermissionFeature.ProWithPolicy, true);
                }
                else
                {
                    Set(softwareConfig.IsProVersion ? PermissionFeature.Pro : PermissionFeature.Basic, true);
                    Set(PermissionFeature.ProWithPolicy, false);
                }
            }
        }
        public static bool CanBackup
        {
            // Any one of FullAccess, BackupAllowed or Perso is enough.
            get { return PermissionProvider.Instance.GetValue(PermissionFeature.FullAccess | PermissionFeature.BackupAllowed | PermissionFeature.Perso); }
        }

        public static bool CanRestore
        {
            get { return PermissionProvider.Instance.GetValue(PermissionFeature.FullAccess | PermissionFeature.RestoreAllowed | PermissionFeature.Perso); }
        }

        private static PermissionProvider _instance;
        private readonly List<WeakReference> _listeners = new List<WeakReference>();
        private PermissionFeature _currentPermissionFeatures;


    }
}
