/*
 * Holds the local application's preferences: credentials and tokens, URLs, proxy settings, user
 * and folder paths, and update and run flags. Construction fills in defaults through reflection.
 * Each property of ILocalApplicationPref that carries a DefaultValueAttribute is set to that
 * value, and every other property keeps its CLR default.
 */
using System;
using System.Linq;
using System.Reflection;
using GarraLia.RemotingSharedLib.Utils;

namespace GarraLia.RemotingSharedLib.Business.Preferences
{
    [Serializable]
    public class LocalApplicationPref : ILocalApplicationPref, IRemotingLocalApplicationPref
    {
        #region Constructors

        public LocalApplicationPref()
        {
            SetDefaultValues();
        }

        #endregion Constructors

        /// <summary>
        /// Reflects over the ILocalApplicationPref interface type, not over this class.
        /// Type.GetProperties on an interface returns only the members declared on that interface,
        /// so attributes placed on the class, or on IRemotingLocalApplicationPref, are never read
        /// here.
        /// </summary>
        private void SetDefaultValues()
        {
            foreach (var property in typeof(ILocalApplicationPref).GetProperties())
            {
                // Each property is tried on its own. If setting one value throws, for example when
                // the attribute value cannot be assigned to the property type, the exception is
                // swallowed, that property keeps its CLR default, and the loop moves on to the
                // next one.
                try
                {
                    // Passing inherit=true also picks up the attribute from a base declaration.
                    // Only the first matching attribute is used.
                    var defaultValueAttribute =
                        property.GetCustomAttributes(typeof (System.ComponentModel.DefaultValueAttribute), true)
                            .Cast<System.ComponentModel.DefaultValueAttribute>()
                            .FirstOrDefault();

                    if (defaultValueAttribute != null)
                    {
                        ReflectionHelper.SetPropertyValue(this, property, defaultValueAttribute.Value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public string EncryptionCipherKey { get; set; }

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }

        public string ForgottenPasswordUrl { get; set; }

        public string HelpUrl { get; set; }

        public bool IsConfigured { get; set; }

        public bool IsDiagnosticFirstRun { get; set; }

        public string Language { get; set; }
        public long LastUpdateCheckDate { get; set; }
        public long LastUpdateDate { get; set; }

        public int MaxConnectionRetry { get; set; }

        public int MaxRollingDays { get; set; }
        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public string UserURI { get; set; }

        public string UserWorkspace { get; set; }

        public string WebUrl { get; set; }
        public bool UseAPI { get; set; }

        public bool UseProxy { get; set; }
        public string ProxyHostName { get; set; }
        public int ProxyTCPPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyDomain { get; set; }
        public bool IsConfigSentToServer { get; set; }
        public bool ShowSplashScreen { get; set; }
        public string LocalAppData { get; set; }
        public string AppData { get; set; }
        public string Favorites { get; set; }

        public string LastUserSID { get; set; }
        public string UserProfile { get; set; }

        public bool DontDisplayRestrictedAccessMessage { get; set; }
        public string LocalUserName { get; set; }
    }
}
