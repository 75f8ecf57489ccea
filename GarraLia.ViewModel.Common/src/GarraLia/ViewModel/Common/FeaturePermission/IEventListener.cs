namespace GarraLia.ViewModel.Common.FeaturePermission
{
    /// <summary>
    /// A screen told by <see cref="PermissionProvider"/> when the permissions change.
    /// </summary>
    public interface IEventListener
    {
        void InformPermissionChanged();
    }
}
