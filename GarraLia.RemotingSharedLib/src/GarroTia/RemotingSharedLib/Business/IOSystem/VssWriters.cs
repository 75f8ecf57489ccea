/*
 * Named catalogue of VSS writer ids, kept as static readonly Guid fields, each tagged with a
 * Description attribute carrying a readable label. The class holds no logic: values are parsed
 * once when the class is first used, and callers compare writer ids against these fields. Because
 * the fields are readonly rather than const, they can't appear as switch case labels or attribute
 * arguments.
 */
using System;
using System.ComponentModel;

namespace GarroTia.RemotingSharedLib.Business.IOSystem
{
    /// <summary>
    /// Default VSS writers GUID
    /// </summary>
    public static class VssWriters
    {
        /// <summary>
        /// The Description text is metadata only and can be read through reflection or
        /// TypeDescriptor; it does not affect the Guid value, so editing a label never changes
        /// matching.
        /// </summary>
        [Description("Microsoft Exchange Writer.vss")]
        public static readonly Guid MicrosoftExchange = new Guid("76FE1AC4-15F7-4BCD-987E-8E1ACB462FB7");
        [Description("MSDE Writer for SQL server 2000 and before")]
        public static readonly Guid MSDE = new Guid("F8544AC1-0611-4FA5-B04B-F7EE00B03277");
        [Description("Sql Server Writer")]
        public static readonly Guid SqlServer = new Guid("A65FAA63-5EA8-4EBC-9DBD-A0C4DB26912A");
        /// <summary>
        /// Guid parsing ignores letter case, so lowercase strings such as this one produce the same
        /// value as their uppercase form and compare equal under Guid equality.
        /// </summary>
        [Description("Oracle")]
        public static readonly Guid Oracle = new Guid("26d02976-b909-43ad-af7e-62a4f625e372");
        [Description("SharePoint Services Writer")]
        public static readonly Guid SharePoint = new Guid("c2f52614-5e53-4858-a589-38eeb25c6184");
        [Description("Service State Writer")]
        public static readonly Guid ServiceState = new Guid("E38C2E3C-D4FB-4F4D-9550-FCAFDA8AAE9A");
        [Description("Bootable State writer")]
        public static readonly Guid BootableState = new Guid("F2436E37-09F5-41AF-9B2A-4CA2435DBFD5");
        [Description("Automated System Recovery (ASR) Writer")]
        public static readonly Guid AutomatedSystemRecovery = new Guid("BE000CBE-11FE-4426-9C58-531AA6355FC4");
        [Description("Background Intelligent Transfer Service (BITS) Writer")]
        public static readonly Guid BITS = new Guid("4969D978-BE47-48B0-B100-F328F07AC1E0");
        [Description("Event Log Writer")]
        public static readonly Guid EventLog = new Guid("EEE8C692-67ED-4250-8D86-390603070D00");
        /// <summary>
        /// Inside this class the simple name System refers to this field, so code added here must
        /// write global::System to reach the System namespace.
        /// </summary>
        [Description("System Writer")]
        public static readonly Guid System = new Guid("e8132975-6f93-4464-a53e-1050253ae220");
        [Description("Registry Writer")]
        public static readonly Guid Registry = new Guid("AFBAB4A2-367D-4D15-A586-71DBB18F8485");
        /// <summary>
        /// The verbatim @ prefix changes nothing for a string without backslashes; the parsed Guid
        /// is the same as for a plain literal.
        /// </summary>
        [Description("COM+ Class Registration Database Writer")]
        public static readonly Guid COMPlusRegistrationDatabase = new Guid(@"542DA469-D3E1-473C-9F4F-7847F01FC64F");
        [Description("Active Directory Domain Services (NTDS) VSS Writer")]
        public static readonly Guid ActiveDirectoryDomainServices = new Guid(@"B2014C9E-8711-4C5C-A5A9-3CF384484757");
        [Description("Active Directory Lightweight Directory Services (LDS) VSS Writer")]
        public static readonly Guid ActiveDirectoryLightweightDirectoryServices =
            new Guid(@"DD846AAA-A1B6-42A8-AAF8-03DCB6114BFD");
        [Description("Active Directory Rights Management Services (AD RMS) Writer")]
        public static readonly Guid ActiveDirectoryRightsManagementServices =
            new Guid(@"886C43B1-D455-4428-A37F-4D6B9E43F50F");
        [Description("File Replication Service Writer")]
        public static readonly Guid FileReplication = new Guid(@"D76F5A28-3092-4589-BA48-2958FB88CE29");
        [Description("WMI Writer")]
        public static readonly Guid WMI = new Guid("A6AD56C2-B509-4E6C-BB19-49D8F43532F0");
        [Description("IIS Metabase Writer")]
        public static readonly Guid IISMetabase = new Guid("59B1f0CF-90EF-465F-9609-6CA8B2938366");
        [Description("Shadow Copy Optimization Writer")]
        public static readonly Guid ShadowCopyOptimization = new Guid("4DC3BDD4-AB48-4D07-ADB0-3BEE2926FD7F");
        [Description("IIS Configuration Writer")]
        public static readonly Guid IISConfiguration = new Guid("2A40FD15-DFCA-4aa8-A654-1F8C654603F6");
        [Description("Microsoft Hyper-V VSS Writer")]
        public static readonly Guid HyperV = new Guid("66841cd4-6ded-4f4b-8f17-fd23f8ddc3de");
        [Description("File Server Resource Manager (FSRM) Writer")]
        public static readonly Guid FSRM = new Guid("12ce4370-5bb7-4c58-a76a-e5d5097e3674");
        /// <summary>
        /// The label notes an OS range, but these fields only hold ids; whether the writer exists
        /// on the host is not checked here.
        /// </summary>
        [Description("Performance Counters Writer (From Win7 and 2008 R2 onwards)")]
        public static readonly Guid PerformanceCounter = new Guid("0BADA1DE-01A9-4625-8278-69E735F39DD2");
        [Description("Task Scheduler Writer (From Win7 and 2008 R2 onwards)")]
        public static readonly Guid TaskScheduler = new Guid("D61D61C8-D73A-4EEE-8CDD-F6F9786B7124");
        /// <summary>
        /// Each field is independent of the others, so entries can be reordered or added without
        /// affecting the rest.
        /// </summary>
        [Description("Cluster shared volume (CVS)")]
        public static readonly Guid ClusterSharedVolume = new Guid("1072AE1C-E5A7-4EA1-9E4A-6F7964656570");
        [Description("Cluster service writer")]
        public static readonly Guid ClusterServiceWriter = new Guid("41e12264-35d8-479b-8e5c-9b23d1dad37e");
    }
}
