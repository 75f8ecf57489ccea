using GarroTia.RemotingSharedLib.DynamicVersion;

namespace GarroTia.RemotingSharedLib.Business.Information
{
    /// <summary>
    /// Static front over a lazily created IOSHelper; every property delegates to it.
    /// </summary>
    public static class OSHelperProxy
    {
        private static IOSHelper _osHelper;
        public static IOSHelper OSHelper
        {
            // Created on first access without locking; concurrent first calls may build two
            // instances, with the last assignment kept.
            get { return _osHelper ?? (_osHelper = new OSHelperWin()); }
        }

        public static SoftwareArchitecture ProgramBits
        {
            get { return OSHelper.ProgramBits; }
        }

        public static SoftwareArchitecture OSBits
        {
            get { return OSHelper.OSBits; }
        }

        public static ProcessorArchitecture ProcessorBits
        {
            get { return OSHelper.ProcessorBits; }
        }

        public static string Edition
        {
            get { return OSHelper.Edition; }
        }

        public static OperatingSystem SystemVersion
        {
            get { return OSHelper.SystemVersion; }
        }

        public static string Name
        {
            get { return OSHelper.Name; }
        }

        public static string ServicePack
        {
            get { return OSHelper.ServicePack; }
        }

        public static int BuildVersion
        {
            get { return OSHelper.BuildVersion; }
        }

        public static string VersionString
        {
            get { return OSHelper.VersionString; }
        }

        public static System.Version Version
        {
            get { return OSHelper.Version; }
        }

        public static int MajorVersion
        {
            get { return OSHelper.MajorVersion; }
        }

        public static int MinorVersion
        {
            get { return OSHelper.MinorVersion; }
        }

        public static int RevisionVersion
        {
            get { return OSHelper.RevisionVersion; }
        }
    }
}
