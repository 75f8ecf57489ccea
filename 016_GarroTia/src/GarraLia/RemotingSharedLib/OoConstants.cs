using System.Collections.Generic;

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
    }
}
