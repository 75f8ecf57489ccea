namespace GarraLia.ServiceCommon.VDS
{
    /// <summary>
    /// Members act on the running preinstallation environment, while systemPath arguments point at
    /// the offline Windows installation being restored. RebuildBCD needs isUEFI to match how the
    /// machine boots, since UEFI and BIOS boot stores differ. GetTheme returns false when no theme
    /// was found, and then serverUrl and workspace should not be used.
    /// </summary>
    public interface IWinPESystem
    {
        /// <summary>
        /// Get Windows preinstallation environment information
        /// </summary>
        /// <remarks>
        /// Match WinPE and installing windows version
        /// </remarks>
        void Initialize();

        /// <summary>
        /// Reboot system
        /// </summary>
        void Reboot();

        /// <summary>
        /// Install driver in current WinPE
        /// </summary>
        /// <param name="driverPath">Driver path</param>
        /// <param name="systemPath">Offline system path</param>
        /// <returns></returns>
        void InstallDriver(string driverPath, string systemPath);

        /// <summary>
        /// Starts remote accces service in preinstallation environment
        /// </summary>
        /// <returns></returns>
        bool StartRemoteAccess();

        /// <summary>
        /// Gets available keyboard layouts in preinstallation environment
        /// </summary>
        /// <returns></returns>
        KeyboardLayout[] GetKeyboardLayouts();

        /// <summary>
        /// Gets current keyboard layout id
        /// </summary>
        /// <returns></returns>
        string GetCurrentKeyboardLayoutId();

        /// <summary>
        /// Update keyboard layout
        /// </summary>
        void SetKeyboardLayout(KeyboardLayout layout);

        /// <summary>
        /// Rebuild store to work with offline system
        /// </summary>
        /// <param name="systemPath"></param>
        /// <param name="bootPath"></param>
		/// <param name="isUEFI"></param>
        void RebuildBCD(string systemPath, string bootPath, bool isUEFI);

        /// <summary>
        /// Get user theme from server via http call
        /// </summary>
        /// <param name="serverUrl">Server url</param>
        /// <param name="workspace">Workspace</param>
        /// <returns>True if user theme had been found, false otherwise</returns>
        bool GetTheme(out string serverUrl, out string workspace);
    }
}
