namespace GarraLia.ViewModel.Common.AccountsModel
{
    /// <summary>
    /// Only two states: ending within 1 to 30 days, or finished.
    /// </summary>
    public enum LicenceState
    {
        LICENCE_ENDING,
        LICENCE_FINISHED
    }
}
