using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Policy when encrpting the Save Sets.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum EncryptionPolicy
    {
        /// <summary>
        /// No encryption, file are saved as-is
        /// </summary>
        [EnumMember]
        None = 0,
        /// <summary>
        /// Encrypt the backup files with the workspace key.
        /// </summary>
        [EnumMember]
        Auto = 1,
        /// <summary>
        /// Encrypt the backup files with a user-supplied password phrase.
        /// </summary>
        [EnumMember]
        Manual = 2
    };
}
