namespace GarroTia.ViewModel.Common
{
    /// <summary>
    /// KO is O * 1024, so it equals 1024. MO and GO do not use O.
    /// </summary>
    public enum FileSize
    {
        O = 1,
        KO = O * 1024,
        MO = 1024 * 1024,
        GO = MO * 1024,
    }
}
