namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Per backup-set preferences; DefaultValue gives the value used when a set has none stored.
    /// </summary>
    public interface ISaveSetPreferences
    {
        #region File Management

        /// <summary>
        /// Snapshot deletion delay in days
        /// </summary>
        [DefaultValue(7)]
        [Category("File Management")]
        int SnapshotDeletionDelay { get; set; }

        /// <summary>
        /// Cette propriété indique si les fichiers utilisé sont sauvegardé
        /// </summary>
        [DefaultValue(true)]
        [Category("File Management")]
        bool SaveOpenFiles { get; set; }

        /// <summary>
        /// Détermine s'il faut garder les fichiers cachés lors de la sauvegarde.
        /// </summary>
        [DefaultValue(true)]
        [Category("File Management")]
        bool SaveHiddenFiles { get; set; }

        /// <summary>
        /// Détermine s'il faut garder les fichiers systèmes lors de la sauvegarde
        /// </summary>
        [DefaultValue(false)]
        [Category("File Management")]
        bool SaveSystemFiles { get; set; }

        /// <summary>
        /// Détermine s'il faut garder les fichiers dont le chemin est trop long
        /// </summary>
        [DefaultValue(true)]
        [Category("File Management")]
        bool SavePathTooLongFiles { get; set; }

        /// <summary>
        /// Detérmine s'il faut garder les fichiers inaccessibles
        /// </summary>
        [DefaultValue(true)]
        [Category("File Management")]
        bool SaveAccessDeniedFiles { get; set; }

        /// <summary>
        /// Exécution d'un script avant le déclenchement de la sauvegarde
        /// </summary>
        [DefaultValue(false)]
        [Category("File Management")]
        bool RunScriptBefore { get; set; }

        /// <summary>
        /// Script exécuté avant la sauvegarde
        /// </summary>
        [DefaultValue("")]
        [Category("File Management")]
        string ScriptBefore { get; set; }

        /// <summary>
        /// Impersonation credential guid associated to ScriptBefore
        /// </summary>
        [DefaultValue(typeof(Guid), "00000000-0000-0000-0000-000000000000")]
        [Category("File Management")]
        Guid CredentialIdScriptBefore { get; set; }

        /// <summary>
        /// Exécution d'un script après l'exécution de la sauvegarde
        /// </summary>
        [DefaultValue(false)]
        [Category("File Management")]
        bool RunScriptAfter { get; set; }

        /// <summary>
        /// Script exécuté après la sauvegarde
        /// </summary>
        [DefaultValue("")]
        [Category("File Management")]
        string ScriptAfter { get; set; }

        /// <summary>
        /// Impersonation credential guid associated to ScriptAfter
        /// </summary>
        [DefaultValue(typeof(Guid), "00000000-0000-0000-0000-000000000000")]
        [Category("File Management")]
        Guid CredentialIdScriptAfter { get; set; }

        #endregion          // #region File Management
        /// <summary>
        /// This DefaultValue applies to IsDisconnectable below despite the blank line; attributes
        /// bind to the next member.
        /// </summary>
        [DefaultValue(false)]

        bool IsDisconnectable { get; set; }

        /// <summary>
        /// Détermine s'il faut sauvegarder les permissions NTFS
        /// </summary>
        [DefaultValue(false)]
        bool SavePermissions { get; set; }
    }
}
