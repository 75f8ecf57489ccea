using GarraLia.ServiceCommon.DTO;

namespace GarraLia.ServiceCommon.Environment
{
    /// <summary>
    /// BIOS is 0, so a default Firmware value reads as BIOS.
    /// </summary>
    public enum Firmware
    {
        BIOS,
        UEFI,
        // The name BareMetalChecker reads the UEFI firmware under.
        Efi = UEFI
    }

    /// <summary>
    /// Host queries for network adapters, power, logged-on user, firmware, MTU and Hyper-V.
    /// </summary>
    public interface IEnvironment
    {
        NetworkAdapterInfo[] GetAdapters();
        /// <summary>
        /// The mobile broadband (3G) adapter, or null when the computer has none.
        /// </summary>
        NetworkAdapterInfo Get3GPAdapter();
        bool IsConnectedToInternet();
        bool InteractiveUserLogged();
        bool ComputerOnBattery();
        Firmware GetFirmware();
        void SetConnectedAdapterMtu(int mtu);
        int GetConnectedAdapterMtu();
        /// <summary>
        /// Takes a target url, so the preferred MTU can depend on the destination.
        /// </summary>
        int GetPreferredMtu(string url);
        string GetUserNameFromSID(string sid);
        /// <summary>
        /// Arguments default to an empty string, so a bare command can be passed.
        /// </summary>
        void ExecCommand(string command, string arguments = "");
        HyperVStatus GetHyperVStatus(string machineName);
    }
}
