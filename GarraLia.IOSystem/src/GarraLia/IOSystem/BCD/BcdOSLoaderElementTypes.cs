/*
 * Element identifiers for the operating system loader. They share the top nibble 0x2 with the boot
 * manager set, so the two enums draw from one numeric range. The middle code sits in bits 24–27
 * and an element number sits in the low bits. Some entries write the middle code as 0x6 and others
 * as 6, which yields identical values.
 */
namespace GarraLia.IOSystem.BCD
{
    internal enum BcdOSLoaderElementTypes
    {
        /// <summary>
        /// Evaluates to 0x21000001. BcdStoreManager.ParseDevice reads it to fill BcdEntry.OSDevice.
        /// </summary>
        OSDevice = (1 << 24) | (0x2 << 28) | 0x1,
        SystemRoot = (2 << 24) | (0x2 << 28) | 0x2,
        /// <summary>
        /// Evaluates to 0x23000003, the same number as BcdBootMgrElementTypes.DefaultObject, so a
        /// raw uint alone does not say which enum it came from.
        /// </summary>
        AssociatedResumeObject = (3 << 24) | (0x2 << 28) | 0x3,

        /// <summary>
        /// Writing the middle code as 0x6 or as 6 makes no difference: this is 0x26000010.
        /// </summary>
        DetectKernelAndHal = (0x6 << 24) | (0x2 << 28) | 0x10,
        KernelPath = (0x2 << 24) | (0x2 << 28) | 0x11,
        HalPath = (0x2 << 24) | (0x2 << 28) | 0x12,
        DbgTransportPath = (0x2 << 24) | (0x2 << 28) | 0x13,

        NxPolicy = (5 << 24) | (0x2 << 28) | 0x20,
        PAEPolicy = (5 << 24) | (0x2 << 28) | 0x21,
        WinPEMode = (0x6 << 24) | (0x2 << 28) | 0x22,
        DisableCrashAutoReboot = (0x6 << 24) | (0x2 << 28) | 0x24,
        UseLastGoodSettings = (0x6 << 24) | (0x2 << 28) | 0x25,
        /// <summary>
        /// This shares its name with a library member but not its value: 0x26000027 here against
        /// 0x16000049 there.
        /// </summary>
        AllowPrereleaseSignatures = (0x6 << 24) | (0x2 << 28) | 0x27,
        NoLowMemory = (0x6 << 24) | (0x2 << 28) | 0x30,
        RemoveMemory = (0x5 << 24) | (0x2 << 28) | 0x31,
        IncreaseUserVa = (0x5 << 24) | (0x2 << 28) | 0x32,
        UseVgaDriver = (0x6 << 24) | (0x2 << 28) | 0x40,
        DisableBootDisplay = (0x6 << 24) | (0x2 << 28) | 0x41,
        DisableVesaBios = (0x6 << 24) | (0x2 << 28) | 0x42,
        DisableVgaMode = (0x6 << 24) | (0x2 << 28) | 0x43,
        ClusterModeAddressing = (0x5 << 24) | (0x2 << 28) | 0x50,
        UsePhysicalDestination = (0x6 << 24) | (0x2 << 28) | 0x51,
        RestrictApicCluster = (0x5 << 24) | (0x2 << 28) | 0x52,
        UseLegacyApicMode = (0x6 << 24) | (0x2 << 28) | 0x54,
        X2ApicPolicy = (0x5 << 24) | (0x2 << 28) | 0x55,
        UseBootProcessorOnly = (0x6 << 24) | (0x2 << 28) | 0x60,
        NumberOfProcessors = (0x5 << 24) | (0x2 << 28) | 0x61,
        ForceMaximumProcessors = (0x6 << 24) | (0x2 << 28) | 0x62,
        ProcessorConfigurationFlags = (0x5 << 24) | (0x2 << 28) | 0x63,
        MaximizeGroupsCreated = (0x6 << 24) | (0x2 << 28) | 0x64,
        ForceGroupAwareness = (0x6 << 24) | (0x2 << 28) | 0x65,
        GroupSize = (0x5 << 24) | (0x2 << 28) | 0x66,
        UseFirmwarePciSettings = (0x6 << 24) | (0x2 << 28) | 0x70,
        MsiPolicy = (0x5 << 24) | (0x2 << 28) | 0x71,
        SafeBoot = (0x5 << 24) | (0x2 << 28) | 0x80,
        SafeBootAlternateShell = (0x6 << 24) | (0x2 << 28) | 0x81,
        BootLogInitialization = (0x6 << 24) | (0x2 << 28) | 0x90,
        VerboseObjectLoadMode = (0x6 << 24) | (0x2 << 28) | 0x91,
        KernelDebuggerEnabled = (0x6 << 24) | (0x2 << 28) | 0xa0,
        DebuggerHalBreakpoint = (0x6 << 24) | (0x2 << 28) | 0xa1,
        UsePlatformClock = (0x6 << 24) | (0x2 << 28) | 0xa2,
        ForceLegacyPlatform = (0x6 << 24) | (0x2 << 28) | 0xa3,
        TscSyncPolicy = (0x5 << 24) | (0x2 << 28) | 0xa6,
        // Emergency Management Settings
        EmsEnabled = (0x6 << 24) | (0x2 << 28) | 0xb0,
        DriverLoadFailurePolicy = (0x5 << 24) | (0x2 << 28) | 0xc1,
        BootMenuPolicy = (0x5 << 24) | (0x2 << 28) | 0xc2,
        AdvancedOptionsOneTime = (0x6 << 24) | (0x2 << 28) | 0xc3,
        BootStatusPolicy = (0x5 << 24) | (0x2 << 28) | 0xe0,
        DisableElamDrivers = (0x6 << 24) | (0x2 << 28) | 0xe1,
        /// <summary>
        /// Evaluates to 0x250000f0. The low numbers in this stretch climb through the 0xf0 range.
        /// </summary>
        HypervisorLaunchType = (0x5 << 24) | (0x2 << 28) | 0xf0,
        HypervisorDebuggerEnabled = (0x6 << 24) | (0x2 << 28) | 0xf2,
        HypervisorDebuggerType = (0x5 << 24) | (0x2 << 28) | 0xf3,
        HypervisorDebuggerPortNumber = (0x5 << 24) | (0x2 << 28) | 0xf4,
        HypervisorDebuggerBaudrate = (0x5 << 24) | (0x2 << 28) | 0xf5,
        HypervisorDebugger1394Channel = (0x5 << 24) | (0x2 << 28) | 0xf6,
        BootUxPolicy = (0x5 << 24) | (0x2 << 28) | 0xf7,
        HypervisorDebuggerBusParams = (2 << 24) | (0x2 << 28) | 0xf9,
        HypervisorNumProc = (5 << 24) | (0x2 << 28) | 0xfa,
        HypervisorRootProcPerNode = (5 << 24) | (0x2 << 28) | 0xfb,
        HypervisorUseLargeVTlb = (6 << 24) | (0x2 << 28) | 0xfc,
        HypervisorDebuggerNetHostIp = (5 << 24) | (0x2 << 28) | 0xfd,
        HypervisorDebuggerNetHostPort = (5 << 24) | (0x2 << 28) | 0xfe,
        /// <summary>
        /// The element number 0x100 no longer fits in one byte, giving 0x25000100. It still stays
        /// clear of the middle code.
        /// </summary>
        TpmBootEntropyPolicy = (5 << 24) | (0x2 << 28) | 0x100,
        HypervisorDebuggerNetKey = (2 << 24) | (0x2 << 28) | 0x110,
        HypervisorDebuggerNetDhcp = (6 << 24) | (0x2 << 28) | 0x114,
        HypervisorIommuPolicy = (5 << 24) | (0x2 << 28) | 0x115,
        /// <summary>
        /// Evaluates to 0x2500012b. An element number has room up to 0xFFFFFF before it would spill
        /// into bits 24–27.
        /// </summary>
        XSaveDisable = (5 << 24) | (0x2 << 28) | 0x12b,
    }
}
