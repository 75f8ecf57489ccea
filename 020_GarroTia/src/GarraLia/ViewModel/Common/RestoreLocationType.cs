namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Restore to the original place or to a chosen folder.
    /// </summary>
    public enum RestoreLocationType
    {
        Original,
        Custom
    }
}
