namespace GarraLia.Common.Service
{
    /// <summary>
    /// Each implementing instance supplies its own answer through the property below.
    /// </summary>
    public interface ICanShowDialog
    {
        /// <summary>
        /// Gets a value indicating whether this instance can show dialog even when main window is hidden.
        /// For example, this is useful for splash window.
        /// </summary>
        bool CanShowWhenMainWindowIsHidden { get; }
    }
}
