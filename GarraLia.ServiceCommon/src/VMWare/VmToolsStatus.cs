namespace GarraLia.ServiceCommon.VMWare
{
    /// <summary>
    /// VM guest operating system integration tools status
    /// </summary>
    public enum VmToolsStatus
    {
        /// <summary>
        /// Zero value is ToolsNotInstalled, the default for an unset status.
        /// </summary>
        ToolsNotInstalled,
        ToolsNotRunning,
        ToolsOld,
        ToolsOk
    }
}
