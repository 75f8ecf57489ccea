using System.Runtime.Serialization;

namespace GarraLia.RemotingSharedLib.Business
{
    /// <summary>
    /// Specific attributes of the backup file.
    /// </summary>
    public enum BlockAlgorithm
    {
        /// <summary>
        /// The "Fixed" algorithm can be described as dividing the file into divisions of a predefined length.
        /// Although this method is widely used, its ability to detect duplicate patterns is subject to a number
        /// of limitations. For example, adding a single character to the beginning of a file undermines the
        /// alignment of all other chunks with the existing chunks. Consequently, the use of this method will
        /// result in the entire file being uploaded to the backup server, rather than alongside just the changed
        /// chunks.
        /// </summary>
        [EnumMember(Value = "fixed")]
        Fixed ,
        /// <summary>
        /// The "Rabin" algorithm uses a special character sequence called a window (typically 24-48 characters long)
        /// that form the boundaries between chunks inside a larger data file. This approach solves the
        /// problem that exists with the Fixed approach above.
        /// </summary>
        [EnumMember(Value = "rabin")]
        Rabin
    }
}
