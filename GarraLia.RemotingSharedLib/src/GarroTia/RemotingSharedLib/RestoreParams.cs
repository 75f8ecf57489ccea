using System;

namespace GarroTia.RemotingSharedLib
{
    /// <summary>
    /// Store the information required for the different restore methods
    /// </summary>
    [Serializable]
    public class RestoreParams
    {
        /// <summary>
        /// How restored files are handled, taken from RestoreRule.
        /// </summary>
        public GarraLia.RemotingSharedLib.Business.RestoreRule RestoreOption { get; set; }

        public bool IsManualPath { get; set; }

        /// <summary>
        /// The two Force flags request unzipping and decryption, as suggested by an invalid format
        /// error.
        /// </summary>
        public bool ForceUnzip { get; set; }

        public bool ForceDecrypt { get; set; }

        public long SnapshotId { get; set; }
        public string DriveLetter { get; set; }

    }
}
