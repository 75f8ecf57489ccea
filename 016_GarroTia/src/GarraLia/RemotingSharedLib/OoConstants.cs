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
        /// Top-level groups whose restore goes through VSS.
        /// </summary>
        public static readonly IList<string> VssRestorableGroups = new List<string> { "Hyper-V" }.AsReadOnly();
    }
}
