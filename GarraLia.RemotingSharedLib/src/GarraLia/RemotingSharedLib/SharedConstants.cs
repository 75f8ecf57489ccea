using System;

namespace GarraLia.RemotingSharedLib
{
    public static class SharedConstants
    {
        /// <summary>
        /// Task id of backups started by hand rather than by a schedule task.
        /// </summary>
        public static readonly Guid ManualTaskId = Guid.Empty;

        public static class IOSystem
        {
            /// <summary>
            /// Wildcard characters of a file specification.
            /// </summary>
            public static readonly char[] Jockers = { '*', '?' };
        }
    }
}
