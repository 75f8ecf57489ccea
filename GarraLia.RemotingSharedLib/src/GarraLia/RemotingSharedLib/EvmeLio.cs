using System.Collections.Generic;

namespace GarraLia.RemotingSharedLib
{
    public static class EvmeLio
    {
        /// <summary>
        /// Lower-case extensions (with the period) of the virtual disk files a virtual machine group
        /// is restored from.
        /// </summary>
        public static readonly IList<string> VirtualDiskExtension = new List<string> { ".vhd", ".vhdx", ".vmdk" }.AsReadOnly();

        /// <summary>
        /// The same marker as OoConstants.HashRefCleaned, which the referential check compares with.
        /// </summary>
        public static readonly byte[] HashRefCleaned = OoConstants.HashRefCleaned;
    }
}
