using GarraLia.RemotingSharedLib.Business;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GarraLia.ServiceCommon.Information
{
    /// <summary>
    /// Describes the running program and the host OS, covering bitness, processor, edition and
    /// version.
    /// </summary>
    public interface IOSHelper
    {
        /// <summary>
        /// ProgramBits can differ from OSBits, as for a 32 bit process on a 64 bit OS.
        /// </summary>
        SoftwareArchitecture ProgramBits { get; }
        SoftwareArchitecture OSBits { get; }
        ProcessorArchitecture ProcessorBits { get; }
        string Edition { get; }
        OperatingSystem OperationSystem { get; }
        OperationSystemPlatform OperationSystemPlatform { get; }
        string Name { get; }
        string ServicePack { get; }
        Version Version { get; }
        string SerialNumberV6 { get; }
    }

    /// <summary>
    /// Description text is the display name of each member.
    /// </summary>
    [Serializable]
    public enum SoftwareArchitecture
    {
        /// <summary>
        /// Unknown processor architecture.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// 32 bit architecture.
        /// </summary> 
        [Description("Bit32")]
        Bit32,

        /// <summary>
        /// 64 bit architecture.
        /// </summary> 
        [Description("Bit64")]
        Bit64,
    }

    /// <summary>
    /// Defines processor architectures.
    /// </summary>
    [Serializable]
    public enum ProcessorArchitecture
    {
        /// <summary>
        /// Unknown processor architecture.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        #region Load and store architecture (CISC)

        /// <summary>
        /// 32 bit architecture.
        /// </summary> 
        [Description("x86")]
        x86 = 1,

        /// <summary>
        /// 64 bit architecture.
        /// </summary> 
        [Description("x64")]
        x64 = 2,
        #endregion Load and store architecture (CISC)

        /// <summary>
        /// This used to be the 64 bit architecture used in the first 64 bit versions of Windows.
        /// </summary> 
        [Description("Itanium64")]
        Itanium64 = 3,

        #region Load and store architecture (RISC)

        /// <summary>
        /// 32 bit architecture.
        /// </summary> 
        [Description("arm")]
        arm = 4,

        /// <summary>
        /// 64 bit architecture.
        /// </summary> 
        [Description("arm64")]
        arm64 = 5,

        #endregion Load and store architecture (RISC)
    }

    /// <summary>
    /// List of known operating systems.
    /// </summary>
    [Serializable]
    public enum OperatingSystem
    {
        /// <summary>
        /// Unknown operating system
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// Windows CE
        /// </summary>
        [Description("Windows CE")]
        WindowsCE = 1,

        #region Windows 3x-9x

        /// <summary>
        /// Win32s on Windows 3.1 
        /// </summary>
        [Description("Windows 3.1")]
        Windows31 = 2,

        /// <summary>
        /// Windows 95
        /// </summary>
        [Description("Windows 95")]
        Windows95 = 3,

        /// <summary>
        /// Windows 95 Service Pack 1
        /// </summary>
        [Description("Windows 95 Service Pack 1")]
        Windows95Sp1 = 4,

        /// <summary>
        /// Windows 95 OSR 2.0
        /// </summary>
        [Description("Windows 95 OSR 2.0")]
        Windows95Osr20 = 5,

        /// <summary>
        /// Windows 98
        /// </summary>
        [Description("Windows 98")]
        Windows98 = 6,

        /// <summary>
        /// Windows 98 Second Edition
        /// </summary>
        [Description("Windows 98 Second Edition")]
        Windows98Se = 7,

        /// <summary>
        /// Windows Me
        /// </summary>
        [Description("Windows ME")]
        WindowsMe = 8,

        #endregion

        #region NT4-10 client

        /// <summary>
        /// Windows NT 3.51
        /// </summary>
        [Description("Windows NT 3.51")]
        WindowsNT351 = 9,

        /// <summary>
        /// Windows NT 4
        /// </summary>
        [Description("Windows NT 4.0")]
        WindowsNT4 = 10,

        /// <summary>
        /// Windows NT 4 Server
        /// </summary>
        [Description("Windows NT 4.0 Server")]
        WindowsNT4Server = 11,

        /// <summary>
        /// Windows 2000
        /// </summary>
        [Description("Windows 2000")]
        Windows2000 = 12,

        /// <summary>
        /// Windows XP
        /// </summary>
        [Description("Windows XP")]
        WindowsXP = 13,

        /// <summary>
        /// Windows Server 2003
        /// </summary>
        [Description("Windows 2003 Server")]
        Windows2003 = 14,

        /// <summary>
        /// Windows Vista
        /// </summary>
        [Description("Windows Vista")]
        WindowsVista = 15,

        /// <summary>
        /// Windows Server 2008
        /// </summary>
        [Description("Windows 2008 Server")]
        Windows2008 = 16,

        /// <summary>
        /// Windows Server 2008 R2
        /// </summary>
        [Description("Windows 2008 Server R2")]
        Windows2008R2 = 17,

        /// <summary>
        /// Windows 7
        /// </summary>
        [Description("Windows 7")]
        Windows7 = 18,

        /// <summary>
        /// Windows 8
        /// </summary>
        [Description("Windows 8")]
        Windows8 = 19,

        /// <summary>
        /// Windows Server 2012
        /// </summary>
        [Description("Windows 2012 Server")]
        Windows2012 = 20,

        /// <summary>
        /// Windows 8.1
        /// </summary>
        [Description("Windows 8.1")]
        Windows8_1 = 21,

        /// <summary>
        /// Windows Server 2012 R2
        /// </summary>
        [Description("Windows 2012 Server")]
        Windows2012R2 = 22,

        /// <summary>
        /// Windows 10
        /// </summary>
        [Description("Windows 10")]
        Windows10 = 23,

        /// <summary>
        /// Windows Server 2016
        /// </summary>
        [Description("Windows Server 2016")]
        WindowsServer2016 = 24,

        /// <summary>
        /// Windows
        /// </summary>
        [Description("Windows")]
        Windows = 25,

        /// <summary>
        /// Mac OSX
        /// </summary>
        [Description("Mac Osx")]
        MacOsx = 26,

        /// <summary>
        /// Linux
        /// </summary>
        [Description("Linux")]
        Linux = 27,

        /// <summary>
        /// Windows Server
        /// </summary>
        [Description("Windows Server")]
        WindowsServer = 28,
        #endregion
    }
}
