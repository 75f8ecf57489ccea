/*
 * Declares the contract for locally stored application settings as read-write properties: strings
 * for URLs, credentials and identity, ints and longs for limits and timestamps, and bools for
 * flags. Each property carries System.ComponentModel attributes that give it a Category group and,
 * for most, a DefaultValue. Many are also marked Exportable(false), an attribute from the shared
 * remoting library. The interface holds no logic of its own.
 */
using System.ComponentModel;
using GarroTia.RemotingSharedLib.Business;

namespace GarroTia.Business.Preferences
{
    public interface ILocalApplicationPreferences
    {
		/// <summary>
		/// Only this property and UseAPI have no DefaultValue attribute.
		/// </summary>
		[Category("Advanced")]

		string ComputerSerialOverride { get; set; }		

		[DefaultValue("")]
		[Category("Personal infos")]
        [Exportable(false)]
		string EncryptionCipherKey { get; set; }
		[DefaultValue("")]
        [Exportable(false)]
        [Category("User options")]
		string ForgottenPasswordUrl { get; set; }        

        [DefaultValue("")]
		[Category("User options")]
        [Exportable(false)]
		string HelpUrl { get; set; }

        [DefaultValue(false)]
		[Category("Personal infos")]
        [Exportable(false)]
		bool IsConfigured { get; set; }		
        [DefaultValue(true)]
		[Category("Personal infos")]
        [Exportable(false)]
		bool IsDiagnosticFirstRun { get; set; }
		
		/// <summary>
		/// Defaults to the language code "fr".
		/// </summary>
		[DefaultValue("fr")]
		[Category("Personal infos")]
        [Exportable(false)]
		string Language { get; set; }

		/// <summary>
		/// Dates here are kept as long values rather than DateTime, and both update dates default
		/// to 0.
		/// </summary>
		[DefaultValue(0)]
		[Category("Software infos")]
        [Exportable(false)]
		long LastUpdateCheckDate { get; set; }

		[DefaultValue(0)]
		[Category("Software infos")]
        [Exportable(false)]
		long LastUpdateDate { get; set; }

		[DefaultValue("7")]
		[Category("User options")]
		int MaxConnectionRetry { get; set; }

		[DefaultValue("15")]
		[Category("User options")]
		int MaxRollingDays { get; set; }

		[DefaultValue(true)]
		[Category("User options")]
		bool ServiceStandardProfile { get; set; }

		[DefaultValue("")]
		[Category("User options")]
        [Exportable(false)]
		string ServiceUserDomain { get; set; }

		[DefaultValue("")]
		[Category("User options")]
        [Exportable(false)]
		string ServiceUserName { get; set; }

		[DefaultValue("")]
		[Category("User options")]
        [Exportable(false)]
		string ServiceUserPassword { get; set; }
		
		[DefaultValue("")]
		[Category("Personal infos")]
        [Exportable(false)]
		string UserName { get; set; }

		[DefaultValue("")]
		[Category("Personal infos")]
        [Exportable(false)]
		string UserPassword { get; set; }

		[DefaultValue("")]
		[Category("Server options")]
        [Exportable(false)]
		string UserURI { get; set; }

		[DefaultValue("")]
		[Category("Server options")]
        [Exportable(false)]
		string UserWorkspace { get; set; }

		[DefaultValue("")]
		[Category("User options")]
        [Exportable(false)]
		string WebUrl { get; set; }

        [Category("Advanced")]
		bool UseAPI { get; set; }

        /// <summary>
        /// UseProxy defaults to false. The proxy settings that follow default to empty strings and
        /// port 0, and none of them carries Exportable(false), unlike the user and service
        /// credentials.
        /// </summary>
        [DefaultValue(false)]
        [Category("Server options")]
		bool UseProxy { get; set; }
        
        [DefaultValue("")]
        [Category("Server options")]
        string ProxyHostName { get; set; }
        
        [DefaultValue(0)]
        [Category("Server options")]
        int ProxyTCPPort { get; set; }
        
        [DefaultValue("")]
        [Category("Server options")]
        string ProxyUserName { get; set; }

        [DefaultValue("")]
        [Category("Server options")]
        string ProxyPassword { get; set; }

        [DefaultValue("")]
        [Category("Server options")]
        string ProxyDomain { get; set; }        

        [DefaultValue(false)]
        [Category("User options")]
        bool IsConfigSentToServer { get; set; }

        /// <summary>
        /// Defaults to true, as IsDiagnosticFirstRun and ServiceStandardProfile do. All other bool
        /// flags with a default start as false.
        /// </summary>
        [DefaultValue(true)]
        [Category("User options")]
        bool ShowSplashScreen { get; set; }
    }
}
