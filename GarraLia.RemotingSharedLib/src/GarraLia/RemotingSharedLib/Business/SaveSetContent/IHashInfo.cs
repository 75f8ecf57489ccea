namespace GarraLia.RemotingSharedLib.Business.SaveSetContent
{
    #region using

    using System.Security.Cryptography;

    #endregion

    /// <summary>
    /// Classe contenant une liste de hash pour les chunk/blocs d'un fichier donné.
    /// </summary>
    public interface IHashInfo
    {
        #region Proprietes

        /// <summary>
        /// Le hash du fichier source.
        /// </summary>
        byte[] Hash { get; set; }

        /// <summary>
        /// l'identifiant unique d'une SaveSetFile
        /// </summary>
        int ContentId { get; set; }

        /// <summary>
        /// Le position de premier byte du chunk.
        /// </summary>
        int Offset { get; set; }

        /// <summary>
        /// La longueur du chunk.
        /// </summary>
        int Length { get; set; }

        /// <summary>
        /// Length of the whole source, as opposed to Length of one chunk.
        /// </summary>
        int SourceLength { get; set; }

        /// <summary>
        /// Obtient le hash ainsi que l'identifiant associé aux même chunk/bloc.
        /// </summary>
        /// <returns></returns>
        byte[] GetValue();

        #endregion // Proprietes
    }
}
