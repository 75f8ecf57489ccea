/*
 * Boot manager element identifiers. Each one packs a top nibble of 0x2, a middle code in bits
 * 24–27 and a low element number.
 */
namespace GarraLia.IOSystem.BCD
{
    internal enum BcdBootMgrElementTypes
    {
        /// <summary>
        /// Worked value: 4 &lt;&lt; 24 is 0x04000000 and 0x2 &lt;&lt; 28 is 0x20000000, so OR'ing
        /// in 0x1 gives 0x24000001.
        /// </summary>
        DisplayOrderList = (4 << 24) | (0x2 << 28) | 0x1,
        BootSequenceList = (4 << 24) | (0x2 << 28) | 0x2,
        DefaultObject = (3 << 24) | (0x2 << 28) | 0x3,
        Timeout = (5 << 24) | (0x2 << 28) | 0x4,
        AttemptResume = (6 << 24) | (0x2 << 28) | 0x5,
        ResumeObject = (3 << 24) | (0x2 << 28) | 0x6,
        ToolsDisplayOrder = (4 << 24) | (0x2 << 28) | 0x10,
        DisplayBootMenu = (6 << 24) | (0x2 << 28) | 0x20,
        NoErrorDisplay = (6 << 24) | (0x2 << 28) | 0x21,
        BcdDevice = (1 << 24) | (0x2 << 28) | 0x22,
        BcdFilePath = (2 << 24) | (0x2 << 28) | 0x23,

        ProcessCustomActionsFirst = (6 << 24) | (0x2 << 28) | 0x28,
        CustomActionsList = (7 << 24) | (0x2 << 28) | 0x30,
        PersistBootSequence = (6 << 24) | (0x2 << 28) | 0x31,
    }
}
