/*
 * Element identifiers for boot applications, all with a top nibble of 0x1. The middle code sits in
 * bits 24–27 and an element number sits in the low bits. BcdStoreManager reads ApplicationDevice
 * by name and reads Description through its matching literal.
 */
namespace GarraLia.IOSystem.BCD
{
    internal enum BcdLibraryElementTypes
    {
        /// <summary>
        /// Evaluates to 0x11000001. BcdStoreManager.ParseDevice reads this element to fill
        /// BcdEntry.Device.
        /// </summary>
        ApplicationDevice = (1 << 24) | (0x1 << 28) | 0x1,
        ApplicationPath = (2 << 24) | (0x1 << 28) | 0x2,
        /// <summary>
        /// (2 &lt;&lt; 24) | (1 &lt;&lt; 28) | 4 gives 0x12000004. BcdStoreManager.GetEntries
        /// passes that same number as a literal rather than this member, so changing one without
        /// the other would split them.
        /// </summary>
        Description = (2 << 24) | (0x1 << 28) | 0x4,
        PreferredLocale = (2 << 24) | (0x1 << 28) | 0x5,
        InheritedObjects = (4 << 24) | (0x1 << 28) | 0x6,
        TruncatePhysicalMemory = (5 << 24) | (0x1 << 28) | 0x7,
        RecoverySequence = (4 << 24) | (0x1 << 28) | 0x8,
        AutoRecoveryEnabled = (6 << 24) | (0x1 << 28) | 0x9,
        BadMemoryList = (7 << 24) | (0x1 << 28) | 0xa,
        AllowBadMemoryAccess = (6 << 24) | (0x1 << 28) | 0xb,
        FirstMegabytePolicy = (5 << 24) | (0x1 << 28) | 0xc,
        RelocatePhysicalMemory = (5 << 24) | (0x1 << 28) | 0xd,
        AvoidLowPhysicalMemory = (5 << 24) | (0x1 << 28) | 0xe,

        // Debugger Settings
        DebuggerEnabled = (6 << 24) | (0x1 << 28) | 0x10,
        /// <summary>
        /// Members with the same middle code differ only in their low number. This one is
        /// 0x15000011, and SerialDebuggerPort is 0x15000013.
        /// </summary>
        DebuggerType = (5 << 24) | (0x1 << 28) | 0x11,
        SerialDebuggerPortAddress = (5 << 24) | (0x1 << 28) | 0x12,
        SerialDebuggerPort = (5 << 24) | (0x1 << 28) | 0x13,
        SerialDebuggerBaudRate = (5 << 24) | (0x1 << 28) | 0x14,
        DebuggerChannel1394 = (5 << 24) | (0x1 << 28) | 0x15,
        UsbDebuggerTargetName = (2 << 24) | (0x1 << 28) | 0x16,
        DebuggerIgnoreUsermodeExceptions = (6 << 24) | (0x1 << 28) | 0x17,
        DebuggerStartPolicy = (5 << 24) | (0x1 << 28) | 0x18,
        DebuggerBusParameters = (2 << 24) | (0x1 << 28) | 0x19,
        DebuggerNetHostIP = (5 << 24) | (0x1 << 28) | 0x1a,
        DebuggerNetPort = (5 << 24) | (0x1 << 28) | 0x1b,
        DebuggerNetDhcp = (6 << 24) | (0x1 << 28) | 0x1c,
        DebuggerNetKey = (2 << 24) | (0x1 << 28) | 0x1d,

        // Emergency Management Settings
        EmsEnabled = (6 << 24) | (0x1 << 28) | 0x20,
        EmsPort = (5 << 24) | (0x1 << 28) | 0x22,
        EmsBaudRate = (5 << 24) | (0x1 << 28) | 0x23,

        // Boot Vars Settings
        LoadOptionsString = (2 << 24) | (0x1 << 28) | 0x30,
        /// <summary>
        /// Evaluates to 0x16000040. Members with a middle code of 6 all share 0x16 as their top
        /// byte.
        /// </summary>
        DisplayAdvancedOptions = (6 << 24) | (0x1 << 28) | 0x40,
        DisplayOptionsEdit = (6 << 24) | (0x1 << 28) | 0x41,
        BsdLogDevice = (1 << 24) | (0x1 << 28) | 0x43,
        BsdLogPath = (2 << 24) | (0x1 << 28) | 0x44,
        GraphicsModeDisabled = (6 << 24) | (0x1 << 28) | 0x46,
        ConfigAccessPolicy = (5 << 24) | (0x1 << 28) | 0x47,
        DisableIntegrityChecks = (6 << 24) | (0x1 << 28) | 0x48,
        AllowPrereleaseSignatures = (6 << 24) | (0x1 << 28) | 0x49,
        FontPath = (2 << 24) | (0x1 << 28) | 0x4a,
        SiPolicy = (5 << 24) | (0x1 << 28) | 0x4b,
        FveBandId = (5 << 24) | (0x1 << 28) | 0x4c,
        ConsoleExtendedInput = (6 << 24) | (0x1 << 28) | 0x50,
        GraphicsResolution = (5 << 24) | (0x1 << 28) | 0x52,
        RestartOnFailure = (6 << 24) | (0x1 << 28) | 0x53,
        GraphicsForceHighestMode = (6 << 24) | (0x1 << 28) | 0x54,
        IsolatedExecutionContext = (6 << 24) | (0x1 << 28) | 0x60,
        BootUxDisable = (6 << 24) | (0x1 << 28) | 0x6c,
        BootShutdownDisabled = (6 << 24) | (0x1 << 28) | 0x74,
        /// <summary>
        /// A middle code of 7 gives 0x17000077. BadMemoryList above and CustomActionsList in the
        /// boot manager set use the same code.
        /// </summary>
        AllowedInMemorySettings = (7 << 24) | (0x1 << 28) | 0x77,
        ForceFipsCrypto = (6 << 24) | (0x1 << 28) | 0x79,
    }
}
