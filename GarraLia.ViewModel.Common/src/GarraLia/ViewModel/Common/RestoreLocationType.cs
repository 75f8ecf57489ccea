namespace GarraLia.ViewModel.Common
{
    /// <summary>
    /// Restore to the original place or to a chosen folder. The GarraLia callers name the same two
    /// choices Default and CustomPath/OtherLocation; Disk is the location of mirror save sets.
    /// </summary>
    public enum RestoreLocationType
    {
        Original,
        Custom,
        Disk,
        Default = Original,
        CustomPath = Custom,
        OtherLocation = Custom,
    }
}
