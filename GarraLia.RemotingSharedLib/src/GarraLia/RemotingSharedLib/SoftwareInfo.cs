using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Version of the running software, taken from this assembly's version: SoftwareVersion is
    /// "major.minor", SoftwareRevision the build number and SoftwareBuild the revision number.
    /// </summary>
    public static class SoftwareInfo
    {
        public static Version Version
        {
            get { return typeof(SoftwareInfo).Assembly.GetName().Version; }
        }

        public static string SoftwareVersion
        {
            get { return Version.Major + "." + Version.Minor; }
        }

        public static string SoftwareRevision
        {
            get { return Version.Build.ToString(); }
        }

        public static string SoftwareBuild
        {
            get { return Version.Revision.ToString(); }
        }

        /// <summary>
        /// Edition name the client sets at start-up.
        /// </summary>
        public static string SoftwareEdition { get; set; }
    }
}
