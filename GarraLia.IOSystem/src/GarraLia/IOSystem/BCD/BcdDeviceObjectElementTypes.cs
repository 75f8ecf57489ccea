/*
 * Element identifiers for device objects. Each has a top nibble of 0x3, a middle code in bits
 * 24–27 and a low element number.
 */
namespace GarraLia.IOSystem.BCD
{
    internal enum BcdDeviceObjectElementTypes
    {
        /// <summary>
        /// Worked value: 0x30000000 | 0x05000000 | 0x01 gives 0x35000001. Every member here carries
        /// the same 0x3 nibble.
        /// </summary>
        RamdiskImageOffset = (5 << 24) | (0x3 << 28) | 0x01,
        TftpClientPort = (5 << 24) | (0x3 << 28) | 0x02,
        SdiDevice = (1 << 24) | (0x3 << 28) | 0x03,
        SdiPath = (2 << 24) | (0x3 << 28) | 0x04,
        RamdiskImageLength = (5 << 24) | (0x3 << 28) | 0x05,
        RamdiskExportAsCd = (6 << 24) | (0x3 << 28) | 0x06,
        RamdiskTftpBlockSize = (6 << 24) | (0x3 << 28) | 0x07,
        RamdiskTftpWindowSize = (6 << 24) | (0x3 << 28) | 0x08,
        RamdiskMulticastEnabled = (6 << 24) | (0x3 << 28) | 0x09,
        RamdiskMulticastTftpFallback = (6 << 24) | (0x3 << 28) | 0x0a,
        RamdiskTftpVarWindow = (6 << 24) | (0x3 << 28) | 0x0b
    }
}
