namespace GarraLia.ServiceCommon.VMWare
{
    /// <summary>
    /// VM power state
    /// </summary>
    public enum PowerState
    {
        /// <summary>
        /// Off is the zero default; Suspended counts as neither on nor off.
        /// </summary>
        Off,
        On,
        Suspended,
        // The name FileBlockDownloader reads Off under.
        PoweredOff = Off,
    }
}
