using System;
using System.Collections.Generic;
using System.Text;

namespace GarraLia.RemotingSharedLib
{
    public static class OoConstants
    {
        /// <summary>
        /// Referential hash the server reports for a referential it has cleaned. One byte long, so
        /// it never equals a real hash.
        /// </summary>
        public static readonly byte[] HashRefCleaned = { 0 };

        /// <summary>
        /// Referential hash of a local store that has no referential yet. One byte long, like
        /// HashRefCleaned, so it never equals a real hash.
        /// </summary>
        public static readonly byte[] HashRefNotInit = { 1 };

        /// <summary>
        /// Referential hash of a local store whose referential changed since it was last hashed.
        /// </summary>
        public static readonly byte[] HashRefOutOfDate = { 2 };

        /// <summary>
        /// Top-level groups whose restore goes through VSS.
        /// </summary>
        public static readonly IList<string> VssRestorableGroups = new List<string> { "Hyper-V" }.AsReadOnly();

        /// <summary>
        /// First bytes of an exported configuration file, before its version and key hash.
        /// </summary>
        public static readonly byte[] ConfigurationSignature = Encoding.ASCII.GetBytes("GARRALIACONF");

        /// <summary>
        /// Format version of an exported configuration file, written after its signature.
        /// </summary>
        public static readonly byte[] ConfigurationVersion = { 1 };

        /// <summary>
        /// How long an update install may take before the wait for the service stop gives up.
        /// </summary>
        public static readonly TimeSpan UpdateTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Most seconds a disconnectable save set retries the server before it goes on
        /// disconnected.
        /// </summary>
        public const int DisconnectedTimeout = 300;
    }
}
