/*
 * Describes the running environment: program, OS and processor bitness, the operating system as an
 * enum with its version parts, and the maximum path length.
 */
using System;
using System.ComponentModel;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    public interface IOSHelper
    {
        /// <summary>
        /// ProgramBits and OSBits can differ; for example, a 32-bit process on a 64-bit OS gives
        /// Bit32 and Bit64.
        /// </summary>
        SoftwareArchitecture ProgramBits { get; }
        SoftwareArchitecture OSBits { get; }
        /// <summary>
        /// The processor uses its own enum because it adds Itanium64, which SoftwareArchitecture
        /// lacks.
        /// </summary>
        ProcessorArchitecture ProcessorBits { get; }

        string Edition { get; }
        /// <summary>
        /// Inside this namespace, the OperatingSystem enum below takes precedence over
        /// System.OperatingSystem brought in by using System, so SystemVersion has the enum type.
        /// </summary>
        OperatingSystem SystemVersion { get; }
        string Name { get; }
        string ServicePack { get; }
        int BuildVersion { get; }
        string VersionString { get; }
        Version Version { get; }
        int MajorVersion { get; }
        int MinorVersion { get; }
        int RevisionVersion { get; }
        int MaxPathLength { get; }
    }

    [Serializable]
    public enum SoftwareArchitecture
    {
        /// <summary>
        /// Unknown is first and implicitly 0, so a default value reads as Unknown.
        /// </summary>
        Unknown,
        Bit32,
        Bit64
    }

    [Serializable]
    public enum ProcessorArchitecture
    {
        /// <summary>
        /// Unknown is 0 here too, and the later members follow as 1, 2 and 3.
        /// </summary>
        Unknown = 0,
        Bit32,
        Bit64,
        Itanium64
    }

    [Serializable]
    public enum OperatingSystem
    {
        [Description("Unknown")]
        Unknown,

        [Description("Windows CE")]
        WindowsCE,

        [Description("Windows 3.1")]
        Windows31,

        [Description("Windows 95")]
        Windows95,

        [Description("Windows 95 Service Pack 1")]
        Windows95Sp1,

        [Description("Windows 95 OSR 2.0")]
        Windows95Osr20,

        [Description("Windows 98")]
        Windows98,

        [Description("Windows 98 Second Edition")]
        Windows98Se,

        [Description("Windows ME")]
        WindowsMe,

        [Description("Windows NT 3.51")]
        WindowsNT351,

        [Description("Windows NT 4.0")]
        WindowsNT4,

        [Description("Windows NT 4.0 Server")]
        WindowsNT4Server,

        [Description("Windows 2000")]
        Windows2000,

        [Description("Windows XP")]
        WindowsXP,

        [Description("Windows 2003 Server")]
        Windows2003,

        [Description("Windows Vista")]
        WindowsVista,

        [Description("Windows 2008 Server")]
        Windows2008,

        [Description("Windows 2008 Server R2")]
        Windows2008R2,

        [Description("Windows 7")]
        Windows7,

        [Description("Windows 8")]
        Windows8,

        [Description("Windows 2012 Server")]
        Windows2012,

        [Description("Windows 8.1")]
        Windows8_1,

        [Description("Windows 2012 Server")]
        Windows2012R2,

        [Description("Windows 10")]
        Windows10,

        [Description("Windows Server 2016")]
        WindowsServer2016,

        /// <summary>
        /// MacOsx is the only member that is not a Windows version.
        /// </summary>
        [Description("Mac Osx")]
        MacOsx
    }
}
