using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Information;
using Unity;
using OperatingSystem = GarraLia.ServiceCommon.Information.OperatingSystem;
using ProcessorArchitecture = GarraLia.ServiceCommon.Information.ProcessorArchitecture;

namespace GarraLia.IOSystem.Services
{
    /// <summary>
    /// Describes the running program and OS. Windows versions come from the registry key
    /// "SOFTWARE\Microsoft\Windows NT\CurrentVersion"; any other system is reported as Linux. The
    /// machine serial comes from Locker.
    /// </summary>
    public class OSHelperWin : IOSHelper
    {
        private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        [Dependency]
        public IUnityContainer Container { get; set; }

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public SoftwareArchitecture ProgramBits => Environment.Is64BitProcess ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32;

        public SoftwareArchitecture OSBits => Environment.Is64BitOperatingSystem ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32;

        public ProcessorArchitecture ProcessorBits
        {
            get
            {
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X86: return ProcessorArchitecture.x86;
                    case Architecture.X64: return ProcessorArchitecture.x64;
                    case Architecture.Arm: return ProcessorArchitecture.arm;
                    case Architecture.Arm64: return ProcessorArchitecture.arm64;
                    default: return ProcessorArchitecture.Unknown;
                }
            }
        }

        public string Edition => IsWindows ? GetCurrentVersionValue("EditionID") : string.Empty;

        public OperatingSystem OperationSystem
        {
            get
            {
                if (!IsWindows)
                    return OperatingSystem.Linux;
                var version = Environment.OSVersion.Version;
                var isServer = string.Equals(GetCurrentVersionValue("InstallationType"), "Server", StringComparison.OrdinalIgnoreCase);
                switch (version.Major * 10 + version.Minor)
                {
                    case 51: return OperatingSystem.WindowsXP;
                    case 52: return OperatingSystem.Windows2003;
                    case 60: return isServer ? OperatingSystem.Windows2008 : OperatingSystem.WindowsVista;
                    case 61: return isServer ? OperatingSystem.Windows2008R2 : OperatingSystem.Windows7;
                    case 62: return isServer ? OperatingSystem.Windows2012 : OperatingSystem.Windows8;
                    case 63: return isServer ? OperatingSystem.Windows2012R2 : OperatingSystem.Windows8_1;
                    case 100: return isServer ? OperatingSystem.WindowsServer2016 : OperatingSystem.Windows10;
                    default: return OperatingSystem.Windows;
                }
            }
        }

        public OperationSystemPlatform OperationSystemPlatform => IsWindows ? OperationSystemPlatform.Windows : OperationSystemPlatform.Linux;

        public string Name => IsWindows ? GetCurrentVersionValue("ProductName") : Environment.OSVersion.VersionString;

        public string ServicePack => Environment.OSVersion.ServicePack;

        public Version Version => Environment.OSVersion.Version;

        public string SerialNumberV6 => Container.Resolve<Locker>().SerialNumberV6;

        private static string GetCurrentVersionValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(CurrentVersionKey))
                return key?.GetValue(name) as string ?? string.Empty;
        }
    }
}
