/*
 * Sets which kinds of files a scan includes: hidden, system, path-too-long, access-denied and open
 * files, with an optional granular group id. It also supplies one shared preset that includes
 * every kind, for restores.
 */
using System;

namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    [Serializable]
    public class ScanOptions
    {
        /// <summary>
        /// A single static instance is returned to every caller. Its setters are public, so a
        /// change made through RestoreOptions is seen by everyone who reads it.
        /// </summary>
        private static readonly ScanOptions _restoreOptions = new ScanOptions
        {
            IncludeHiddenFiles = true,
            IncludeSystemFiles = true,
            IncludePathTooLongFiles = true,
            IncludeAccessDeniedFiles = true,
            IncludeOpenFiles = true,
        };

        public bool IncludeHiddenFiles { get; set; }
        public bool IncludeSystemFiles { get; set; }
        public bool IncludePathTooLongFiles { get; set; }
        public bool IncludeAccessDeniedFiles { get; set; }

        public bool IncludeOpenFiles { get; set; }

        public static ScanOptions RestoreOptions
        {
            get { return _restoreOptions; }
        }

        /// <summary>
        /// Left null unless a caller sets a group id.
        /// </summary>
        public long? GranularGroupId { get; set; }
    }
}
