using System.ComponentModel;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Read-only view of the settings; ILocalApplicationPref re-declares each of these members with
    /// a setter.
    /// </summary>
    public interface IRemotingLocalApplicationPref
    {
        /// <summary>
        /// C'est le nom du repertoire ou l'on chiffre
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string EncryptionCipherKey { get; }

        /// <summary>
        /// AccessToken utilisé lors de la requete API
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string AccessToken { get; }

        /// <summary>
        /// RefreshToken pour le renouvellement de l'Access token API
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string RefreshToken { get; }

        /// <summary>
        /// Lien vers le site pour "j'ai oublié mon mot de passe"
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string ForgottenPasswordUrl { get; }

        /// <summary>
        /// Adresse du lien vers le document d'aide
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string HelpUrl { get; }

        /// <summary>
        /// Lorsque le produit a été configuré et activé
        /// </summary>
        [DefaultValue(false)]
        [Exportable(false)]
        bool IsConfigured { get; }

        /// <summary>
        /// Bool si l'on à déjà lancé le diagnostique au moins une fois
        /// Cela sert à afficher le site web de présentation pour les nouveaux utilisateurs.
        /// </summary>
        [DefaultValue(true)]
        [Exportable(false)]
        bool IsDiagnosticFirstRun { get; }

        /// <summary>
        /// Modification de la langue
        /// </summary>
        [DefaultValue("fr")]
        [Exportable(false)]
        string Language { get; }

        /// <summary>
        /// Date de la derniere recherche en update
        /// </summary>
        [DefaultValue(0)]
        [Exportable(false)]
        long LastUpdateCheckDate { get; }

        /// <summary>
        /// Date du dernier téléchargement du fichier d'install de la version 
        /// [OB-5921] - S'assurer que seule la dernière version est conservée
        /// </summary>
        [DefaultValue(0)]
        [Exportable(false)]
        long LastUpdateDate { get; }

        /// <summary>
        /// Nombre maximum de tentative de reconnexion en cas de perte de connexion lors de transferts
        /// </summary>
        [DefaultValue("9")]
        int MaxConnectionRetry { get; }

        /// <summary>
        /// Utilisateur du site
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string UserName { get; }

        /// <summary>
        /// Mot de passe utilisateur du site
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string UserPassword { get; }

        /// <summary>
        /// Adresse de l'environement web
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string UserURI { get; }

        /// <summary>
        /// Workspace ID utilisé lors de la consommation de l'API
        /// </summary>       
        [DefaultValue("")]
        [Exportable(false)]
        string UserWorkspace { get; }

        /// <summary>
        /// Adresse du site
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string WebUrl { get; }

        /// <summary>
        /// The members without Exportable(false), the proxy settings among them, have no exclusion
        /// from export.
        /// </summary>
        [DefaultValue(false)]
        bool UseProxy { get; }

        [DefaultValue("")]
        string ProxyHostName { get; }

        /// <summary>
        /// A port of 0 is the default, used when no proxy is set up.
        /// </summary>
        [DefaultValue(0)]
        int ProxyTCPPort { get; }

        [DefaultValue("")]
        string ProxyUserName { get; }

        /// <summary>
        /// Unlike UserPassword, ProxyPassword has no Exportable(false), so it is not kept out of
        /// export.
        /// </summary>
        [DefaultValue("")]
        string ProxyPassword { get; }

        [DefaultValue("")]
        string ProxyDomain { get; }

        /// <summary>
        /// Controle si la configuration a déjà bien été envoyée sur le serveur
        /// </summary>
        [DefaultValue(false)]
        [Exportable(false)]
        bool IsConfigSentToServer { get; }

        /// <summary>
        /// On utilise l'API c'est à dire l'authentification au compte ZenveTec 
        /// </summary>
        [Category("Advanced")]
        [Exportable(false)]
        bool UseAPI { get; }

        /// <summary>
        /// Doit on afficher l'ecran de demarrage de l'UI lorsque l'on lance la console ?
        /// </summary>
        [DefaultValue(true)]
        bool ShowSplashScreen { get; }

        /// <summary>
        /// Has no description here; ILocalApplicationPref explains it.
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string LastUserSID { get; }

        #region Impersonation

        /// <summary>
        /// The properties in this region carry the user folders and identity, and all but
        /// DontDisplayRestrictedAccessMessage are marked not exportable.
        /// </summary>
        [DefaultValue(false)]
        bool DontDisplayRestrictedAccessMessage { get; }

        [DefaultValue("")]
        [Exportable(false)]
        string AppData { get; }

        /// <summary>
        /// This property is a string and has the same name as the UserProfile enum; inside this
        /// namespace the name refers to the property.
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string UserProfile { get; }

        [DefaultValue("")]
        [Exportable(false)]
        string LocalAppData { get; }

        [DefaultValue("")]
        [Exportable(false)]
        string LocalUserName { get; }

        [DefaultValue("")]
        [Exportable(false)]
        string Favorites { get; }

        #endregion
    }
}
