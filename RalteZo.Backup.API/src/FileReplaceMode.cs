using System.Runtime.Serialization;

namespace RalteZo.Backup.API
{
    /// <summary>
    /// Specify the way files are handled during Restore operaions.
    /// </summary>
    [DataContract(Namespace = Namespaces.DataContract)]
    public enum FileReplaceMode
    {
        /// <summary>
        /// Files will be restored only if their modified date is newer than the local files.
        /// </summary>
        [EnumMember]
        ReplaceLocalIfOlder = 0,
        /// <summary>
        /// Files will systematicaly restored, whatever their date, overwhriting local versions.
        /// </summary>
        [EnumMember]
        AlwaysReplace = 1,
        /// <summary>
        /// Files already existing locally will be skipped.
        /// </summary>
        [EnumMember]
        NeverReplace = 2
    };
}
