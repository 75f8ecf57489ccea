/*
 * Bit flags naming the reasons an NTFS change journal record carries. Several flags can combine in
 * one value.
 */
using System;

namespace GarraLia.IOSystem.NtfsChangeJournal
{
    [Flags]
    public enum USN_REASON : uint
    {
        DATA_OVERWRITE = 0x00000001,
        DATA_EXTEND = 0x00000002,
        DATA_TRUNCATION = 0x00000004,
        NAMED_DATA_OVERWRITE = 0x00000010,
        NAMED_DATA_EXTEND = 0x00000020,
        NAMED_DATA_TRUNCATION = 0x00000040,
        FILE_CREATE = 0x00000100,
        FILE_DELETE = 0x00000200,
        EA_CHANGE = 0x00000400,
        SECURITY_CHANGE = 0x00000800,
        RENAME_OLD_NAME = 0x00001000,
        RENAME_NEW_NAME = 0x00002000,
        INDEXABLE_CHANGE = 0x00004000,
        BASIC_INFO_CHANGE = 0x00008000,
        HARD_LINK_CHANGE = 0x00010000,
        COMPRESSION_CHANGE = 0x00020000,
        ENCRYPTION_CHANGE = 0x00040000,
        OBJECT_ID_CHANGE = 0x00080000,
        REPARSE_POINT_CHANGE = 0x00100000,
        STREAM_CHANGE = 0x00200000,
        /// <summary>
        /// CLOSE is the top bit, 0x80000000, which does not fit a positive int; hence the uint
        /// base.
        /// </summary>
        CLOSE = 0x80000000,
        /// <summary>
        /// 0x803FFF77 is every flag above OR'd together, CLOSE included. Bits 0x08 and 0x80 have no
        /// member and stay clear.
        /// </summary>
        ALL = 0x803FFF77
    }
}
