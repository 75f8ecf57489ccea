using System.Runtime.Serialization;

namespace GarroTia.RemotingSharedLib.Business
{
    /// <summary>
    /// Numbering starts at 1, so default(SaveSetStatus) is 0 and matches no member.
    /// </summary>
    public enum SaveSetStatus
    {
        /// <summary>
        /// The serialized strings differ from the member names: Active is "OPEN" and Deleted is
        /// "CLOSE".
        /// </summary>
        [EnumMember(Value = "OPEN")]
        Active = 1,          // Jeu de sauvegarde actif
        [EnumMember(Value = "CLOSE")]
        Deleted = 2,         // Jeu de sauvegarde supprimee
        [EnumMember(Value = "TO_DELETE")]
        ToDelete = 3,        // A supprimer
        [EnumMember(Value = "SUSPENDED")]
        Suspended = 4        // Mis en pause pendant le temps de la maintenance serveur
    }
}
