using System.ComponentModel;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Class de stockage de la configuration globale de l'application
    /// </summary>
    public interface ILocalApplicationPref : GarraLia.RemotingSharedLib.Business.Preferences.IRemotingLocalApplicationPref
    {
        /// <summary>
        /// C'est le nom du repertoire ou l'on chiffre
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string EncryptionCipherKey { get; set; }

        /// <summary>
        /// AccessToken utilisé lors de la requete API
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string AccessToken { get; set; }

        /// <summary>
        /// RefreshToken pour le renouvellement de l'Access token API
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string RefreshToken { get; set; }

        /// <summary>
        /// Lien vers le site pour "j'ai oublié mon mot de passe"
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string ForgottenPasswordUrl { get; set; }

        /// <summary>
        /// Adresse du lien vers le document d'aide
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string HelpUrl { get; set; }

        /// <summary>
        /// Lorsque le produit a été configuré et activé
        /// </summary>
        [DefaultValue(false)]
        [Exportable(false)]
        new bool IsConfigured { get; set; }

        /// <summary>
        /// Bool si l'on à déjà lancé le diagnostique au moins une fois
        /// Cela sert à afficher le site web de présentation pour les nouveaux utilisateur
        /// </summary>
        [DefaultValue(true)]
        [Exportable(false)]
        new bool IsDiagnosticFirstRun { get; set; }

        /// <summary>
        /// Modification de la langue
        /// </summary>
        [DefaultValue("fr")]
        [Exportable(false)]
        new string Language { get; set; }

        /// <summary>
        /// Date de la derniere recherche en update
        /// </summary>
        [DefaultValue(0)]
        [Exportable(false)]
        new long LastUpdateCheckDate { get; set; }

        /// <summary>
        /// Date du dernier téléchargement du fichier d'install de la version 
        /// [OB-5921] - S'assurer que seule la dernière version est conservée
        /// </summary>
        [DefaultValue(0)]
        [Exportable(false)]
        new long LastUpdateDate { get; set; }

        /// <summary>
        /// Nombre maximum de tentative de reconnexion en cas de perte de connexion lors de transferts
        /// </summary>
        [DefaultValue("9")]
        new int MaxConnectionRetry { get; set; }

        /// <summary>
        /// The DefaultValue is the string "15" although the property is an int, in the same way as
        /// MaxConnectionRetry with "9". This one appears only on the writable interface.
        /// </summary>
        [DefaultValue("15")]
        int MaxRollingDays { get; set; }

        /// <summary>
        /// Utilisateur du site
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string UserName { get; set; }

        /// <summary>
        /// Mot de passe utilisateur du site
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string UserPassword { get; set; }

        /// <summary>
        /// Adresse de l'environement web
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string UserURI { get; set; }

        /// <summary>
        /// Workspace ID utilisé lors de la consommation de l'API
        /// </summary>       
        [DefaultValue("")]
        [Exportable(false)]
        new string UserWorkspace { get; set; }

        /// <summary>
        /// Adresse du site
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string WebUrl { get; set; }

        /// <summary>
        /// No DefaultValue is given, unlike the other members.
        /// </summary>
        [Category("Advanced")]
        [Exportable(false)]
        new bool UseAPI { get; set; }

        /// <summary>
        /// Est-ce qu'on utilise un Proxy ?
        /// </summary>
        [DefaultValue(false)]
        new bool UseProxy { get; set; }

        /// <summary>
        /// Informations du proxy TCP hostname
        /// </summary>
        [DefaultValue("")]
        new string ProxyHostName { get; set; }

        /// <summary>
        /// Informations du proxy TCP port
        /// </summary>
        [DefaultValue(0)]
        new int ProxyTCPPort { get; set; }

        /// <summary>
        /// Informations du proxy Username
        /// </summary>
        [DefaultValue("")]
        new string ProxyUserName { get; set; }

        /// <summary>
        /// Informations du proxy Password
        /// </summary>
        [DefaultValue("")]
        new string ProxyPassword { get; set; }

        /// <summary>
        /// Informations du proxy Domain
        /// </summary>
        [DefaultValue("")]
        new string ProxyDomain { get; set; }

        /// <summary>
        /// Controle si la configuration a déjà bien été envoyée sur le serveur
        /// </summary>
        [DefaultValue(false)]
        [Exportable(false)]
        new bool IsConfigSentToServer { get; set; }

        /// <summary>
        /// Doit on afficher l'ecran de demarrage de l'UI lorsque l'on lance la console ?
        /// </summary>
        [DefaultValue(true)]
        new bool ShowSplashScreen { get; set; }

        /// <summary>
        /// Dossier données spécifique à l'utilisateur
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string LocalAppData { get; set; }

        /// <summary>
        /// Dossier applications spécifique à l'utilisateur
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string AppData { get; set; }

        /// <summary>
        /// Dossier des favories spécifique à l'utilisateur
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string Favorites { get; set; }

        /// <summary>
        /// Utile pour enregistrer les changement de profil lors de login/logoff
        /// Il se peut qu'un utilisateur ZalriRel se connecte plusieurs fois sur la même machine, à chaque foi un profil utilisateurs différents
        /// A t'il acceptés de chiffrer ? ce champ permet de lui demander acceptation, c'est irritant, mais plus sécure pour éviter l'utilisation d'une machine non connu.
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string LastUserSID { get; set; }

        /// <summary>
        /// Permet de changer de chemin les ApplicationData, UserProfile pour les config, BO, données de l'utilisateur ConnectedUser
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string UserProfile { get; set; }

        /// <summary>
        /// Désactive le message de non operabilité si appel à l'execution du CTI alors que l'on est impersonated
        /// </summary>
        [DefaultValue(false)]
        new bool DontDisplayRestrictedAccessMessage { get; set; }

        /// <summary>
        /// Nom d'utilisateur ConnectedUser (utilisateur connecté au compte ZenveTec)
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        new string LocalUserName { get; set; }
    }
}
