using System;

namespace GarraLia.ViewModel.Common.FeaturePermission
{
    /// <summary>
    /// Permission flags held by <see cref="PermissionProvider"/>. The edition values are single
    /// bits (Init sets exactly one of them); the rights are single bits set and cleared one by one;
    /// the feature values are masks tested with <see cref="PermissionProvider.Has"/>, which is true
    /// when any bit of the mask is set.
    /// </summary>
    [Flags]
    public enum PermissionFeature : ulong
    {
        // Editions
        Basic = 1ul << 0,
        Pro = 1ul << 1,
        Perso = 1ul << 2,
        ProWithPolicy = 1ul << 3,

        // Rights
        FullAccess = 1ul << 8,
        BackupAllowed = 1ul << 9,
        RestoreAllowed = 1ul << 10,
        HasRestrictedAccess = 1ul << 11,
        WebAccess = 1ul << 12,
        CanChangePassword = 1ul << 13,

        // Features
        /// <summary>Pro edition outside a backup policy: Init sets Pro only when there is no policy.</summary>
        ProStandalone = Pro,
        /// <summary>Same rule as changing a save set (SaveSetViewModelBase): full access or the personal edition.</summary>
        AddBackupPlan = FullAccess | Perso,
        BackupConfiguration = FullAccess,
        PROTECTIONS_RESETPASSWORD = CanChangePassword,
    }
}
