using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using GarroTia.RemotingSharedLib.Utils;

namespace GarroTia.RemotingSharedLib.Business.Preferences
{
    /// <summary>
    /// Local application preferences.
    /// </summary>
    /// <remarks>
    /// Will be registered on local computer and updated on server each time a connection is established.
    /// </remarks>
    [Serializable]
    public class LocalApplicationPref : ILocalApplicationPref
    {
        /// <summary>
        /// Defaults come from DefaultValue attributes, which are read off the interface and not off
        /// this class.
        /// </summary>
        public LocalApplicationPref()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Only attributes declared on ILocalApplicationPref properties are applied. A property
        /// that cannot be set is skipped silently and keeps its type default.
        /// </summary>
        void SetDefaultValues()
        {
            foreach (var prop in typeof(ILocalApplicationPref).GetProperties())
            {
                try
                {
                    var dv = prop.GetCustomAttributes(typeof(DefaultValueAttribute), true).Cast<DefaultValueAttribute>().FirstOrDefault();
                    // Could fail for ReadOnly properties...
                    if (dv != null) ReflectionHelper.SetPropertyValue(this, prop, dv.Value);
                }
                catch (Exception) { }
            }
        }

        #region ILocalApplicationPref Members

        /// <summary>
        /// Chipher with wich the configuration is encrypted
        /// </summary>
        public string EncryptionCipherKey { get; set; }

        /// <summary>
        /// URL of the maintenance web site containing the password retrival system
        /// </summary>
        public string ForgottenPasswordUrl { get; set; }

        /// <summary>
        /// URL to the help website
        /// </summary>
        public string HelpUrl { get; set; }

        /// <summary>
        /// URL to the faq website
        /// </summary>
        public string FaqUrl { get; set; }

        /// <summary>
        /// Is application configured
        /// </summary>
        public bool IsConfigured { get; set; }

        /// <summary>
        /// Specify that it's the first run of the diagnostic tools
        /// </summary>
        public bool IsDiagnosticFirstRun { get; set; }

        /// <summary>
        /// Culture of the backup client
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Last online update was checked
        /// </summary>
        public long LastUpdateCheckDate { get; set; }

        /// <summary>
        /// Last update date
        /// </summary>
        public long LastUpdateDate { get; set; }

        /// <summary>
        /// Maximum number of connection retries
        /// </summary>
        public int MaxConnectionRetry { get; set; }

        /// <summary>
        /// Number of days since the last successful backup (rolling history) to maintain the last state of backuped files, in addition to the last successful backup
        /// </summary>
        public int MaxRollingDays { get; set; }

        /// <summary>
        /// Access user name. This is not necessarily the authentication user name. 
        /// E.g you can authenticate yourself with your user name for one computer and use another user name or a administrative group to do the backup.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Encrypted user password
        /// </summary>
        public string UserPassword { get; set; }

        /// <summary>
        /// Last server address the user selected
        /// </summary>
        public string UserURI { get; set; }

        /// <summary>
        /// The selected workspace of the user
        /// </summary>
        public string UserWorkspace { get; set; }

        /// <summary>
        /// URL to the admin central of the platform.
        /// </summary>
        public string WebUrl { get; set; }

        /// <summary>
        /// Indicate if we should use the API
        /// </summary>
        public bool UseAPI { get; set; }

        /// <summary>
        /// If a proxy should be used to access internet
        /// </summary>
        public bool UseProxy { get; set; }
        /// <summary>
        /// Proxy host name (If UseProxy == false, both HostName and TCP Port are ignored)
        /// </summary>
        public string ProxyHostName { get; set; }
        /// <summary>
        /// Proxy TCP port (If UseProxy == false, both HostName and TCP Port are ignored)
        /// </summary>
        public int ProxyTCPPort { get; set; }
        /// <summary>
        /// Proxy username
        /// </summary>
        public string ProxyUserName { get; set; }
        /// <summary>
        /// Proxy password
        /// </summary>
        public string ProxyPassword { get; set; }
        /// <summary>
        /// Proxy domain
        /// </summary>
        public string ProxyDomain { get; set; }
        /// <summary>
        /// Indicate if the configuration has been send to the server
        /// </summary>
        public bool IsConfigSentToServer { get; set; }
        /// <summary>
        /// Indicate if the splash screen at application startup should be displayed
        /// </summary>
        public bool ShowSplashScreen { get; set; }
        /// <summary>
        /// Local App Data folder path
        /// </summary>
        /// <remarks>
        /// Need local chached version to not launch WMI requests when ShellExec tempered with env:appdata.
        /// </remarks>
        public string LocalAppData { get; set; }
        /// <summary>
        /// Roaming App Data folder path.
        /// </summary>
        /// <remarks>
        /// See <see cref="LocalAppData"/>.
        /// </remarks>
        public string AppData { get; set; }
        /// <summary>
        /// Favorites folder path.
        /// </summary>
        /// <remarks>
        /// See <see cref="LocalAppData"/>.
        /// </remarks>
        public string Favorites { get; set; }

        /// <summary>
        /// Security identifier of the last user, stored as text.
        /// </summary>
        public string LastUserSID { get; set; }

        /// <summary>
        /// UserProfile.
        /// </summary>
        /// <remarks>
        /// See <see cref="LocalAppData"/>.
        /// </remarks>
        public string UserProfile { get; set; }

        /// <summary>
        /// Don't display restricted access message again.
        /// </summary>
        public bool DontDisplayRestrictedAccessMessage { get; set; }
        #endregion
    }
}
