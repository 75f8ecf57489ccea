/*
 * Holds preferences that are configured on the client side and converts them to and from the
 * shared IApplicationPreferences form. SetApplicationPreferences copies this class's subset out of
 * a full preferences object. GetApplicationPreferences does the reverse: it builds a fresh
 * ApplicationPreferences from this object's properties plus the remaining ones held in a
 * RefCommunApplicationPreferences. The two halves are captured separately, so a full object is
 * reproduced only when both objects were filled from the same source. On the way back, a null
 * AccessPassword or Email becomes an empty string.
 */
using GarroTia.RemotingSharedLib.Business.Preferences;
using System;

namespace GarroTia.Business.Preferences
{
    /// <summary>
    /// Some configuration can only be setup client-side.
    /// </summary>
    [Serializable]
    public class LocalApplicationPreferences : ILocalApplicationPreferences
    {
        /// <summary>
        /// Plain auto-properties with no validation. Each one is copied by both methods below, so a
        /// new property must be added to SetApplicationPreferences and GetApplicationPreferences,
        /// or it is lost in the round trip.
        /// </summary>
        public string ComputerSerialOverride { get; set; }
        public string EncryptionCipherKey { get; set; }
        public string ForgottenPasswordUrl { get; set; }
        public string HelpUrl { get; set; }
        public bool IsConfigured { get; set; }
        public bool IsDiagnosticFirstRun { get; set; }
        public string Language { get; set; }
        /// <summary>
        /// Both dates are kept as raw longs and copied unchanged; no unit conversion happens in
        /// this class.
        /// </summary>
        public long LastUpdateCheckDate { get; set; }
        public long LastUpdateDate { get; set; }
        public int MaxConnectionRetry { get; set; }
        public int MaxRollingDays { get; set; }
        public bool ServiceStandardProfile { get; set; }
        public string ServiceUserDomain { get; set; }
        public string ServiceUserName { get; set; }
        public string ServiceUserPassword { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string UserURI { get; set; }
        public string UserWorkspace { get; set; }
        public string WebUrl { get; set; }

        public bool UseAPI { get; set; }

        public bool UseProxy { get; set; }
        public string ProxyHostName { get; set; }
        /// <summary>
        /// An int with no range check here, so a value such as 70000 or -1 passes through both
        /// copies unchanged.
        /// </summary>
        public int ProxyTCPPort { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyPassword { get; set; }
        public string ProxyDomain { get; set; }

        /// <summary>
        /// Copied both ways like the other flags; nothing in this class sets it on its own.
        /// </summary>
        public bool IsConfigSentToServer { get; set; }

        public bool ShowSplashScreen { get; set; }

        /// <summary>
        /// Overwrites all 29 properties from preferences, taking values as they are, so null
        /// strings stay null. A null argument throws NullReferenceException on the first read.
        /// Properties held only by RefCommunApplicationPreferences are not read here.
        /// </summary>
        public void SetApplicationPreferences(IApplicationPreferences preferences)
        {
            ComputerSerialOverride = preferences.ComputerSerialOverride;
            EncryptionCipherKey = preferences.EncryptionCipherKey;
            ForgottenPasswordUrl = preferences.ForgottenPasswordUrl;
            HelpUrl = preferences.HelpUrl;
            IsConfigured = preferences.IsConfigured;
            IsDiagnosticFirstRun = preferences.IsDiagnosticFirstRun;
            Language = preferences.Language;
            LastUpdateCheckDate = preferences.LastUpdateCheckDate;
            LastUpdateDate = preferences.LastUpdateDate;
            MaxConnectionRetry = preferences.MaxConnectionRetry;
            MaxRollingDays = preferences.MaxRollingDays;
            ServiceStandardProfile = preferences.ServiceStandardProfile;
            ServiceUserDomain = preferences.ServiceUserDomain;
            ServiceUserName = preferences.ServiceUserName;
            ServiceUserPassword = preferences.ServiceUserPassword;
            UserName = preferences.UserName;
            UserPassword = preferences.UserPassword;
            UserURI = preferences.UserURI;
            UserWorkspace = preferences.UserWorkspace;
            WebUrl = preferences.WebUrl;
            UseAPI = preferences.UseAPI;
            UseProxy = preferences.UseProxy;
            ProxyHostName = preferences.ProxyHostName;
            ProxyTCPPort = preferences.ProxyTCPPort;
            ProxyUserName = preferences.ProxyUserName;
            ProxyPassword = preferences.ProxyPassword;
            ProxyDomain = preferences.ProxyDomain;
            IsConfigSentToServer = preferences.IsConfigSentToServer;
            ShowSplashScreen = preferences.ShowSplashScreen;
        }

        /// <summary>
        /// Creates a new ApplicationPreferences on every call, so changing the result does not
        /// change this object. The first block copies this object's 29 properties. The second block
        /// takes every later value from refCommunApplicationPreferences, and passing null there
        /// throws NullReferenceException.
        /// </summary>
        public IApplicationPreferences GetApplicationPreferences(RefCommunApplicationPreferences refCommunApplicationPreferences)
        {
            var preferences = new ApplicationPreferences();
            preferences.ComputerSerialOverride = ComputerSerialOverride;
            preferences.EncryptionCipherKey = EncryptionCipherKey;
            preferences.ForgottenPasswordUrl = ForgottenPasswordUrl;
            preferences.HelpUrl = HelpUrl;
            preferences.IsConfigured = IsConfigured;
            preferences.IsDiagnosticFirstRun = IsDiagnosticFirstRun;
            preferences.Language = Language;
            preferences.LastUpdateCheckDate = LastUpdateCheckDate;
            preferences.LastUpdateDate = LastUpdateDate;
            preferences.MaxConnectionRetry = MaxConnectionRetry;
            preferences.MaxRollingDays = MaxRollingDays;
            preferences.ServiceStandardProfile = ServiceStandardProfile;
            preferences.ServiceUserDomain = ServiceUserDomain;
            preferences.ServiceUserName = ServiceUserName;
            preferences.ServiceUserPassword = ServiceUserPassword;
            preferences.UserName = UserName;
            preferences.UserPassword = UserPassword;
            preferences.UserURI = UserURI;
            preferences.UserWorkspace = UserWorkspace;
            preferences.WebUrl = WebUrl;
            preferences.UseAPI = UseAPI;
            preferences.UseProxy = UseProxy;
            preferences.ProxyHostName = ProxyHostName;
            preferences.ProxyTCPPort = ProxyTCPPort;
            preferences.ProxyUserName = ProxyUserName;
            preferences.ProxyPassword = ProxyPassword;
            preferences.ProxyDomain = ProxyDomain;
            preferences.IsConfigSentToServer = IsConfigSentToServer;
            preferences.ShowSplashScreen = ShowSplashScreen;

            //The new preferences ...
            preferences.TempFolder = refCommunApplicationPreferences.TempFolder;
            // EncryptionMode and the flags below are copied as they are; only AccessPassword and
            // Email get a null substitution.
            preferences.EncryptionMode = refCommunApplicationPreferences.EncryptionMode;
            preferences.UseAccessPassword = refCommunApplicationPreferences.UseAccessPassword;
            // A null source becomes "", so the result never carries a null AccessPassword.
            preferences.AccessPassword = refCommunApplicationPreferences.AccessPassword ?? string.Empty;
            preferences.NotifyOnAutomaticBackupStartup = refCommunApplicationPreferences.NotifyOnAutomaticBackupStartup;
            preferences.MinimizeOnLaunch = refCommunApplicationPreferences.MinimizeOnLaunch;
            preferences.ExecuteBackupInBackground = refCommunApplicationPreferences.ExecuteBackupInBackground;
            preferences.DontStartBackupWithNetworkLimitation = refCommunApplicationPreferences.DontStartBackupWithNetworkLimitation;
            preferences.DontSendReport = refCommunApplicationPreferences.DontSendReport;
            preferences.SendReportOnlyWhenErrorOnBackup = refCommunApplicationPreferences.SendReportOnlyWhenErrorOnBackup;
            preferences.SendReportAfterEachBackup = refCommunApplicationPreferences.SendReportAfterEachBackup;
            // This is the only place a null Email is normalised.
            // RefCommunApplicationPreferences.SetApplicationPreferences stores it as it is, so a
            // null captured there becomes "" here.
            preferences.Email = refCommunApplicationPreferences.Email ?? string.Empty;
            preferences.IsCustomBandwidthUsage = refCommunApplicationPreferences.IsCustomBandwidthUsage;
            preferences.TransferSpeed = refCommunApplicationPreferences.TransferSpeed;
            preferences.UseAlwaysOptionalTransferSpeed = refCommunApplicationPreferences.UseAlwaysOptionalTransferSpeed;
            // The TimeSpan values are copied directly, not through the string forms, so no parsing
            // happens and no format errors can arise on this path.
            preferences.OptionalTransferSpeedStartTime = refCommunApplicationPreferences.OptionalTransferSpeedStartTime;
            preferences.OptionalTransferSpeedEndTime = refCommunApplicationPreferences.OptionalTransferSpeedEndTime;
            preferences.MaxTransferSpeed = refCommunApplicationPreferences.MaxTransferSpeed;
            preferences.ShutdownComputerPostTasks = refCommunApplicationPreferences.ShutdownComputerPostTasks;
            preferences.StartTime = refCommunApplicationPreferences.StartTime;
            preferences.CanStartBackupWhileOnBattery = refCommunApplicationPreferences.CanStartBackupWhileOnBattery;
            preferences.IsStandByTime = refCommunApplicationPreferences.IsStandByTime;
            preferences.StandByStartTime = refCommunApplicationPreferences.StandByStartTime;
            preferences.StandByFinishTime = refCommunApplicationPreferences.StandByFinishTime;
            preferences.UseRestoreGodMode = refCommunApplicationPreferences.UseRestoreGodMode;
            preferences.BackOff = refCommunApplicationPreferences.BackOff;
            preferences.WaitDebuggerAttached = refCommunApplicationPreferences.WaitDebuggerAttached;
            preferences.RetentionAlertPercentage = refCommunApplicationPreferences.RetentionAlertPercentage;
            preferences.IsRetentionAlert = refCommunApplicationPreferences.IsRetentionAlert;
            preferences.StorageGainAlertPercentage = refCommunApplicationPreferences.StorageGainAlertPercentage;
            preferences.IsStorageGainAlert = refCommunApplicationPreferences.IsStorageGainAlert;
            preferences.IsEmptySelectionAlert = refCommunApplicationPreferences.IsEmptySelectionAlert;
            preferences.AutomaticAnalysisIntervall = refCommunApplicationPreferences.AutomaticAnalysisIntervall;
            preferences.IsAutomaticAnalysisAlert = refCommunApplicationPreferences.IsAutomaticAnalysisAlert;
            preferences.DontDisplayBackupMessage = refCommunApplicationPreferences.DontDisplayBackupMessage;
            preferences.DontDisplayNetworkConnectedMessage = refCommunApplicationPreferences.DontDisplayNetworkConnectedMessage;
            preferences.DontDisplayNetworkLimitationMessage = refCommunApplicationPreferences.DontDisplayNetworkLimitationMessage;
            preferences.DontDisplayRestoreMessage = refCommunApplicationPreferences.DontDisplayRestoreMessage;
            // Returned through the interface type; callers that need ApplicationPreferences
            // members must cast.
            return preferences;
        }
    }
}
