/*
 * Holds per-machine application settings: account and password fields, web links, update
 * timestamps, retry limits, proxy settings and local folder paths. DefaultValueAttribute records a
 * default for code that reads the attribute; it does not set the property. Most members are marked
 * Exportable(false), but MaxConnectionRetry, MaxRollingDays, the proxy members, ShowSplashScreen
 * and DontDisplayRestrictedAccessMessage carry no such mark.
 */
using System.ComponentModel;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    public interface ILocalApplicationPref
    {
        /// <summary>
        ///  Cipher key used to cipher the user password while retrieving it
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string EncryptionCipherKey { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string ForgottenPasswordUrl { get; set; }

        /// <summary>
        /// L'url vers le site de l'aide en ligne
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string HelpUrl { get; set; }
        [DefaultValue("")]
        [Exportable(false)]
        string FaqUrl { get; set; }

        [DefaultValue(false)]
        [Exportable(false)]
        bool IsConfigured { get; set; }


        /// <summary>
        /// Unlike IsConfigured, which defaults to false, this flag defaults to true.
        /// </summary>
        [DefaultValue(true)]
        [Exportable(false)]
        bool IsDiagnosticFirstRun { get; set; }


        /// <summary>
        /// Language defaults to the code "fr".
        /// </summary>
        [DefaultValue("fr")]
        [Exportable(false)]
        string Language { get; set; }

        /// <summary>
        /// Both timestamps are stored as long rather than DateTime, with 0 as their default.
        /// </summary>
        [DefaultValue(0)]
        [Exportable(false)]
        long LastUpdateCheckDate { get; set; }

        [DefaultValue(0)]
        [Exportable(false)]
        long LastUpdateDate { get; set; }


        /// <summary>
        /// The defaults are 9 retries and 15 days.
        /// </summary>
        [DefaultValue("9")]
        int MaxConnectionRetry { get; set; }

        [DefaultValue("15")]
        int MaxRollingDays { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string UserName { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string UserPassword { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string UserURI { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string UserWorkspace { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string WebUrl { get; set; }

        /// <summary>
        /// UseAPI has the Category "Advanced" but no DefaultValue, unlike the members around it.
        /// </summary>
        [Category("Advanced")]
        [Exportable(false)]
        bool UseAPI { get; set; }

        /// <summary>
        /// UseProxy defaults to false, and the five proxy members that follow default to an empty
        /// string or 0.
        /// </summary>
        [DefaultValue(false)]
        bool UseProxy { get; set; }

        [DefaultValue("")]
        string ProxyHostName { get; set; }

        [DefaultValue(0)]
        int ProxyTCPPort { get; set; }

        [DefaultValue("")]
        string ProxyUserName { get; set; }

        [DefaultValue("")]
        string ProxyPassword { get; set; }

        [DefaultValue("")]
        string ProxyDomain { get; set; }

        /// <summary>
        /// Defaults to false and is excluded from export like the other per-machine flags.
        /// </summary>
        [DefaultValue(false)]
        [Exportable(false)]
        bool IsConfigSentToServer { get; set; }

        [DefaultValue(true)]
        bool ShowSplashScreen { get; set; }


        /// <summary>
        /// Repertoire local des fichiers temporaires de l'application
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string LocalAppData { get; set; }

        /// <summary>
        /// Répertoire ou sont stocké les configs des jeux de sauvegardes ainsi que les fichiers générés
        /// </summary>
        [DefaultValue("")]
        [Exportable(false)]
        string AppData { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string Favorites { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string LastUserSID { get; set; }

        [DefaultValue("")]
        [Exportable(false)]
        string UserProfile { get; set; }

        /// <summary>
        /// Defaults to false, and carries no Exportable mark.
        /// </summary>
        [DefaultValue(false)]
        bool DontDisplayRestrictedAccessMessage { get; set; }
    }
}
