/*
 * Defines a long-backed set of single-bit day values and their combined masks for the backup data
 * contract, so that several days can be joined into one value with bitwise OR. Only members marked
 * as enum members take part in that contract.
 */
using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum NamedDayFlags : long
    {
        /// <summary>
        /// Not marked as an enum member, so it is left out of the data contract.
        /// </summary>
        None = 0,

        [EnumMember]
        Day01_Monday = 1,
        [EnumMember]
        Day02_Tuesday = 2,
        [EnumMember]
        Day03_Wednesday = 4,
        [EnumMember]
        Day04_Thursday = 8,
        [EnumMember]
        Day05_Friday = 16,
        /// <summary>
        /// The sum of the first five bits: 1+2+4+8+16 = 31.
        /// </summary>
        [EnumMember]
        WeekDays = 31,

        [EnumMember]
        Day06_Saturday = 32,
        [EnumMember]
        Day07_Sunday = 64,
        /// <summary>
        /// The sum of 32+64 = 96.
        /// </summary>
        [EnumMember]
        Weekend = 96,

        /// <summary>
        /// The sum of 31+96 = 127, covering bits 0 through 6.
        /// </summary>
        [EnumMember]
        AllWeek = 127,

        /// <summary>
        /// Here and below, each DayNN is 1 &lt;&lt; (NN-1), so Day31 is 1 &lt;&lt; 30 = 1073741824.
        /// </summary>
        [EnumMember]
        Day08 = 128,
        [EnumMember]
        Day09 = 256,
        [EnumMember]
        Day10 = 512,
        [EnumMember]
        Day11 = 1024,
        [EnumMember]
        Day12 = 2048,
        [EnumMember]
        Day13 = 4096,
        [EnumMember]
        Day14 = 8192,
        [EnumMember]
        Day15 = 16384,
        [EnumMember]
        Day16 = 32768,
        [EnumMember]
        Day17 = 65536,
        [EnumMember]
        Day18 = 131072,
        [EnumMember]
        Day19 = 262144,
        [EnumMember]
        Day20 = 524288,
        [EnumMember]
        Day21 = 1048576,
        [EnumMember]
        Day22 = 2097152,
        [EnumMember]
        Day23 = 4194304,
        [EnumMember]
        Day24 = 8388608,
        [EnumMember]
        Day25 = 16777216,
        [EnumMember]
        Day26 = 33554432,
        [EnumMember]
        Day27 = 67108864,
        [EnumMember]
        Day28 = 134217728,
        [EnumMember]
        Day29 = 268435456,
        [EnumMember]
        Day30 = 536870912,
        [EnumMember]
        Day31 = 1073741824,

        /// <summary>
        /// Bit 31 is 2147483648, one more than int.MaxValue, which is why the enum is backed by
        /// long.
        /// </summary>
        [EnumMember]
        LastDay = 2147483648,

        /// <summary>
        /// Sets bits 0 through 31, covering every value above.
        /// </summary>
        AllDays = 0xFFFFFFFF
    }
}
