using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Impersonation;
using System.Collections.Generic;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Global configuration shared by all savesets.
    /// </summary>
    public interface IConfiguration
    {
        /// <summary>
        /// VersionNumber is read-only, separate from the settable ConfigurationVersion and Version.
        /// </summary>
        long VersionNumber { get;  }

        /// <summary>
        /// Version de configuration
        /// </summary>
        int ConfigurationVersion { get; set; }

        /// <summary>
        /// Version de configuration
        /// </summary>
        string Version { get; set; }


        /// <summary>
        /// Informations de connection au serveur spécifique à l'ordinateur
        /// </summary>
        IServerApplicationPref CommunApplicationPref { get; set; }

        /// <summary>
        /// Liste des groupes connus
        /// </summary>
        List<FileGroup> FileGroups { get; set; }

        /// <summary>
        /// Configuration de l'Impersonification
        /// </summary>
        ImpersonationConfig ImpersonationConfig { get; set; }

        /// <summary>
        /// Special Folders configuration
        /// </summary>
        List<CustomApplication> CustomApplications { get; set; }

        /// <summary>
        /// Extentions exclues du backup permettant d’acceder rapidement aux informations utilisateur qui n'ont pas besoin d'être sauvegardées
        /// </summary>
        List<string> SystematicExtensions { get; set; }
    }
}
