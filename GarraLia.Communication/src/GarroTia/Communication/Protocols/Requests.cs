namespace GarroTia.Communication.Protocols
{
    /// <summary>
    /// Definition of all requests placed on the backup engine.
    /// </summary>
    public static class Requests
    {
        /// <summary>
        /// Base url for legacy requests.
        /// </summary>
        private const string LegacyUrl = "/legacy/rest";

        /// <summary>
        /// Base url for backup requests.
        /// </summary>
        private const string BackupBaseUrl = "/backup/rest";

        /// <summary>
        /// Base url for new ws requests.
        /// </summary>
        private const string WsBackupBaseUrl = "/backup-ws/backup";

        /// <summary>
        /// Base url for restore requests.
        /// </summary>
        private const string RestoreBaseUrl = "/restore/rest";

        /// <summary>
        /// Base url for bread requests.
        /// </summary>
        private const string BreadBaseUrl = "/bread/rest";

        #region Account

        /// <summary>
        /// Set user info.
        /// </summary>
        public static readonly RequestDefinition SetUserInfo = new RequestDefinition(LegacyUrl + "/account/userinfo", "POST")
        {
            Accept = "text/xml", ContentType = "text/xml"
        };

        /// <summary>
        /// Get user info.
        /// </summary>
        /// <remarks>
        /// Returns the state of the last parameter save, so no Language, WorkspaceName, UsaCRTServer or UsaACSServer.
        /// </remarks>
        public static readonly RequestDefinition GetUserInfo = new RequestDefinition(LegacyUrl + "/account/userinfo", "GET")
        {
            Accept = "text/xml"
        };

        /// <summary>
        /// Set reportaccountclient.
        /// </summary>
        public static readonly RequestDefinition SetUserInfoReport = new RequestDefinition(LegacyUrl + "/account/reportaccountclient", "POST")
        {
            Accept = "text/xml", ContentType = "text/xml"
        };

        /// <summary>
        /// Set the password of the new machine in migration mode to allow the connexion plugin to
        /// reinitalize the configuration on the new machine.
        /// </summary>
        public static readonly RequestDefinition PostPassPhrase = new RequestDefinition(BackupBaseUrl + "/computer/{0}/migration", "POST");
        #endregion

        #region ComputerInfo

        /// <summary>
        /// Set syste info.
        /// </summary>
        public static readonly RequestDefinition SystemInfo = new RequestDefinition(LegacyUrl + "/computerinfo/savereport", "POST")
        {
            Accept = "text/xml", ContentType = "text/xml"
        };

        #endregion

        #region Tracker

        /// <summary>
        /// Upload the work tracking.
        /// </summary>
        public static readonly RequestDefinition Tracking = new RequestDefinition(LegacyUrl + "/computers/{0}/tracking", "PUT")
        {
            ContentType = "application/octet-stream", Timeout = 1200000
        };

        #endregion

        #region SaveSet

        /// <summary>
        /// Url to delete a saveset.
        /// </summary>
        public static readonly RequestDefinition DeleteSaveSet = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/delete", "DELETE");

        /// <summary>
        /// Url to activate a saveset.
        /// </summary>
        public static readonly RequestDefinition ActivateSaveSet = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/validate", "POST");

        /// <summary>
        /// Url to rename a saveset.
        /// </summary>
        public static readonly RequestDefinition RenameSaveSet = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/rename?name={1}", "POST");

        /// <summary>
        /// Url to request snapshots
        /// </summary>
        public static readonly RequestDefinition SnapshotsList = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/snapshot/list", "GET")
        {
            Timeout = 1200000, Accept = "application/json"
        };

        /// <summary>
        ///  Url to request snapshot by uid
        /// </summary>
        public static readonly RequestDefinition GetSnapshot = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/snapshot/{1}", "GET") { Timeout = 1200000 };

        /// <summary>
        /// Url to delete schedoule tasks from savesets
        /// </summary>
        public static readonly RequestDefinition DeleteScheduleTask = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule?uids={1}", "DELETE") { Accept = "application/json" };

        /// <summary>
        ///  Url to request last snapshot hash
        /// </summary>
        public static readonly RequestDefinition GetLastScheduleSnapshotHash = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule/{1}/snapshot/lasthash", "GET")
        {
            Accept = "text/plain"
        };

        /// <summary>
        ///  Url to request last snapshot
        /// </summary>
        public static readonly RequestDefinition GetLastScheduleSnapshot = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule/{1}/snapshot/last", "GET") { Timeout = 1200000 };

        /// <summary>
        /// Url to delete a snapshot.
        /// </summary>
        public static readonly RequestDefinition DeleteSnapshot = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule/{1}/snapshot/{2}", "DELETE")
        {
          Accept = "application/json"
        };

        /// <summary>
        /// Url to get saveset report
        /// </summary>
        public static readonly RequestDefinition GetReports = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/report", "GET")
        {
            Timeout = 1200000, Accept = "application/json"
        };

        #endregion

        #region Software

        /// <summary>
        /// Url for software list
        /// </summary>
        public static readonly RequestDefinition SoftwareConfig = new RequestDefinition(WsBackupBaseUrl + "/public/workspace/{0}", "GET")
        {
            Accept = "application/json"
        };

        #endregion Software

        #region Alert

        /// <summary>
        /// Url for usn alert
        /// </summary>
        public static readonly RequestDefinition SendUsnAlert = new RequestDefinition(WsBackupBaseUrl + "/ntfsFastScan/alert/reportUID/{0}", "POST");

        #endregion

        #region Update

        /// <summary>
        /// Url for update info
        /// </summary>
        public static readonly RequestDefinition UpdateInfo = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/update/info", "POST")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Url for downloading update
        /// </summary>
        public static readonly RequestDefinition DownloadUpdate = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/update/download", "POST")
        {
            ContentType = "application/json", 
            Timeout = 1200000,
            Accept = "application/jumbo-software"
        };

        /// <summary>
        /// Creates a saveset under a computer; {0} is the computer identifier filled in by format
        /// substitution. It is a PUT that both sends and expects JSON, so both headers are set.
        /// Callers must supply exactly one format argument, or the literal "{0}" ends up in the
        /// path.
        /// </summary>
        public static readonly RequestDefinition CreateComputerSaveSet = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/saveset", "PUT")
        {
            ContentType = "application/json",
            Accept = "application/json"
        };

        /// <summary>
        /// Url to change computer informations
        /// </summary>
        public static readonly RequestDefinition UpdateComputer = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}", "POST")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Url to delete computer
        /// </summary>
        public static readonly RequestDefinition DeleteComputer = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}", "DELETE");

        /// <summary>
        /// Posts installed software information for the computer in {0}. Only the request content
        /// type is declared; no Accept header is set, so the definition states nothing about the
        /// reply format.
        /// </summary>
        public static readonly RequestDefinition InstallInfos = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/software", "POST")
        {
            ContentType = "application/json" 
        };

        /// <summary>
        /// Lists the computer's active savesets. It shares the "/computer/{0}" prefix with
        /// SaveSetListHistory; only the final segment ("savesets" or "historysavesets") tells the
        /// two apart, so renaming either suffix changes which list comes back.
        /// </summary>
        public static readonly RequestDefinition ActiveSaveSetList = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/savesets", "GET")
        {
            Accept = "application/json" 
        };

        /// <summary>
        /// Historical counterpart of ActiveSaveSetList, with the same single computer placeholder
        /// and a JSON reply.
        /// </summary>
        public static readonly RequestDefinition SaveSetListHistory = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/historysavesets", "GET")
        {
            Accept = "application/json" 
        };

        /// <summary>
        /// Send account configuration
        /// </summary>
        public static readonly RequestDefinition PutAccountConfiguration = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/config/version{1}", "POST")
        {
            Timeout = 1200000, 
            ContentType = "application/json"
        };

        /// <summary>
        /// Recover configuration
        /// </summary>
        public static readonly RequestDefinition GetAccountConfiguration = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/config", "GET")
        {
            Timeout = 1200000,
            Accept = "application/json" 
        };

        /// <summary>
        /// Recover version
        /// </summary>
        public static readonly RequestDefinition GetAccountConfigurationVersion = new RequestDefinition(WsBackupBaseUrl + "/computer/{0}/config/version", "GET")
        {
            Accept = "application/json" 
        };

        #endregion SaveSet Configuration

        #region Report

        /// <summary>
        /// Url to get status reports.
        /// </summary>
        public static readonly RequestDefinition GetStatusReport = new RequestDefinition(WsBackupBaseUrl + "/reportStatus/getStatusReport", "GET")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Send user info encryption.
        /// </summary>
        public static readonly RequestDefinition SetUserInfoEncryption = new RequestDefinition(WsBackupBaseUrl + "/account/encryption", "POST")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Recover user info encryption
        /// </summary>
        public static readonly RequestDefinition GetUserInfoEncryption = new RequestDefinition(WsBackupBaseUrl + "/account/encryption", "GET")
        {
            Accept = "application/json" 
        };

        /// <summary>
        /// Request migration of user encryption
        /// </summary>
        public static readonly RequestDefinition MigrateUserInfoEncryption = new RequestDefinition(WsBackupBaseUrl + "/account/encryption/migrate", "PUT");

        /// <summary>
        /// Send a migration log
        /// </summary>
        public static readonly RequestDefinition SendMigrationLog = new RequestDefinition(WsBackupBaseUrl + "/westcon/submitLogMigration?filename={0}", "POST")
        {
            ContentType = "text/saveset-client-log", Timeout = 1200000
        };

        /// <summary>
        /// Check the availability of a compute serial
        /// </summary>
        public static readonly RequestDefinition CheckComputerSerial = new RequestDefinition(WsBackupBaseUrl + "/account/checkcomputer/{0}", "GET")
        {
            Accept = "application/json"
        };

        #endregion Product reset

        #region ComputerConfiguration

        /// <summary>
        /// Creates a computer on the account. The path has no placeholder, so it is used as is and
        /// takes no format arguments. JSON goes both ways.
        /// </summary>
        public static readonly RequestDefinition CreateComputer = new RequestDefinition(WsBackupBaseUrl + "/account/computer", "POST")
        {
            Accept = "application/json", ContentType = "application/json"
        };

        /// <summary>
        /// Lists the account's computers. Like CreateComputer, it uses the same "/account" prefix
        /// and has no placeholder.
        /// </summary>
        public static readonly RequestDefinition ListComputers = new RequestDefinition(WsBackupBaseUrl + "/account/computers", "GET")
        {
            Accept = "application/json"
        };
        #endregion ComputerConfiguration

        #region UserProfile

        /// <summary>
        /// Deleter the current user profile
        /// </summary>
        public static readonly RequestDefinition DeleteUserProfile = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}", "DELETE");

        /// <summary>
        /// Ask server to send an email to reset password
        /// </summary>
        public static readonly RequestDefinition ResetUserProfilePassword = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}/reset", "POST");

        /// <summary>
        /// Check the password for the local user profile
        /// </summary>
        public static readonly RequestDefinition CheckUserProfilePassword = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}/check", "POST")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Create the current user profile 
        /// </summary>
        public static readonly RequestDefinition PostUserProfile = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}", "POST")
        {
            ContentType = "application/json"
        };
        #endregion UserProfile

        #region SaveSet_Backup

        /// <summary>
        /// Recovers demandId in progress 
        /// </summary>
        public static readonly RequestDefinition GetBackupOfflineDemandId = new RequestDefinition(BackupBaseUrl + "/offline/demand/current", "GET")
        {
            Accept = "application/json"
        };

        /// <summary>
        /// Url for attach a saveset to align demand 
        /// </summary>
        public static readonly RequestDefinition AttachSaveSetToBackupOfflineDemand = new RequestDefinition(BackupBaseUrl + "/offline/demand/{0}/saveset/{1}", "POST");

        /// <summary>
        /// Url for sending logs.
        /// </summary>
        public static readonly RequestDefinition SendLog = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/log?fileName={1}", "POST")
        {
            ContentType = "text/saveset-client-log", Timeout = 1200000
        };

        /// <summary>
        /// Url for referential.
        /// </summary>
        public static readonly RequestDefinition GetSaveSetReferential = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/check", "GET")
        {
            Accept = "application/json", ContentType = "application/json"
        };

        /// <summary>
        /// Url for getting the configuration set.
        /// </summary>
        public static readonly RequestDefinition GetSaveSetConfig = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/config", "GET")
        {
            Accept = "application/json"
        };

        /// <summary>
        /// Url for alive test.
        /// </summary>
        public static readonly RequestDefinition NoopBackup = new RequestDefinition(BackupBaseUrl + "/public/alivetest", "GET");



        /// <summary>
        /// Url for send blocks.
        /// </summary>
        public static readonly RequestDefinition BackupBlocks = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/block", "POST")
        {
            Timeout = 72000000
        };

        /// <summary>
        /// Url for update the block db.
        /// </summary>
        public static readonly RequestDefinition GetBlockReferential = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/block", "GET")
        {
            Timeout = 72000000, ReadWriteTimeout = 72000000
        };



        /// <summary>
        /// Url for send sequences.
        /// </summary>
        public static readonly RequestDefinition BackupSequence = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sequence", "POST")
        {
            Timeout = 72000000
        };

        /// <summary>
        /// Url for update the seque, ce db.
        /// </summary>
        public static readonly RequestDefinition GetSequenceReferential = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sequence", "GET")
        {
            Timeout = 72000000, ReadWriteTimeout = 72000000
        };

        /// <summary>
        /// Url for reports.
        /// </summary>
        public static readonly RequestDefinition ErrorReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/report/error", "POST")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Url for update the snapshot db.
        /// </summary>
        public static readonly RequestDefinition UpdateSnapshot = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/snapshot/{1}", "POST")
        {
            ContentType = "multipart/form-data;boundary=", Timeout = 72000000
        };


        /// <summary>
        /// Url for beginning of a backup (online), for a schedule.
        /// </summary>
        public static RequestDefinition BackupScheduleBegin = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/begin/{2}", "PUT")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Url for the end of a backup (online), for a schedule.
        /// </summary>
        public static readonly RequestDefinition BackupScheduleEnd = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/end/{2}", "POST")
        {
            ContentType = "multipart/form-data;boundary=", Timeout = 72000000
        };

        /// <summary>
        /// Url for the error of a backup (online).
        /// </summary>
        public static readonly RequestDefinition BackupScheduleErrorWithoutReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/error/{2}", "POST")
        {
            ContentType = "application/json"
        };

        /// <summary>
        /// Url for the error of a backup (online).
        /// </summary>
        public static readonly RequestDefinition BackupScheduleErrorWithReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/error/{2}", "POST")
        {
            ContentType = "multipart/form-data;boundary="
        };

        /// <summary>
        /// Url for synchro Schedule.
        /// </summary>
        public static readonly RequestDefinition ScheduleSyncSnapshot = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/schedule/{2}", "POST")
        {
            ContentType = "multipart/form-data;boundary=", Timeout = 72000000
        };

        /// <summary>
        /// Url for synchro Schedule.
        /// </summary>
        public static readonly RequestDefinition ScheduleSyncErrorReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/schedule/{2}/errorWithDetail", "POST")
        {
            ContentType="application/json"
        };


        /// <summary>
        /// Url for beginning of a backup (online).
        /// </summary>
        public static readonly RequestDefinition SyncBegin = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/begin", "PUT")
        {
            Timeout = 1200000, ContentType = "application/json"
        };

        /// <summary>
        /// Url for the end of a backup (online).
        /// </summary>
        public static readonly RequestDefinition SyncEnd = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/end", "PUT")
        {
            Timeout = 1200000, ContentType = "application/json"
        };

        /// <summary>
        /// Url for send blocks (online).
        /// </summary>
        public static readonly RequestDefinition SyncBackupBlocks = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/block", "POST")
        {
            Timeout = 72000000
        };

        /// <summary>
        /// Url for send sequences (online).
        /// </summary>
        public static readonly RequestDefinition SyncBackupSequence = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/sequence", "POST")
        {
            Timeout = 72000000
        };

        /// <summary>
        /// Url for restoration report (online).
        /// </summary>
        public static readonly RequestDefinition SyncRestorationReport = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/sync/{1}/report/endreport", "POST")
        {
            ContentType = "multipart/form-data;boundary=", Timeout = 72000000
        };

        /// <summary>
        /// Url for synchro of logs.
        /// </summary>
        public static readonly RequestDefinition SyncLog = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/log?fileName={2}", "POST")
        {
            ContentType = "text/saveset-client-log", Timeout = 1200000
        };
        #endregion

        #region SaveSet_Restore

        /// <summary>
        /// Url for test alive from restore.
        /// </summary>
        public static readonly RequestDefinition NoopRestore = new RequestDefinition(RestoreBaseUrl + "/public/alivetest", "GET");

        /// <summary>
        /// Url for send blocks hashs.
        /// </summary>
        public static readonly RequestDefinition RestoreContentHash = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/async/block", "POST")
        {
            Timeout = 1200000
        };

        /// <summary>
        /// Url for send sequences hashs.
        /// </summary>
        public static readonly RequestDefinition RestoreSequenceHash = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/async/sequence", "POST")
        {
            Timeout = 1200000
        };

        /// <summary>
        /// Url for beginning of a restoration.
        /// </summary>
        public static readonly RequestDefinition RestoreReportPartBegin = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/report", "PUT")
        {
            Timeout = 1200000, ContentType = "application/json"
        };

        /// <summary>
        /// Url for the end of a restoration.
        /// </summary>
        public static readonly RequestDefinition SendRestorationReport = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/report/endreport", "POST")
        {
            ContentType = "multipart/form-data;boundary=", Timeout = 72000000
        };

        /// <summary>
        /// Url for the end of an offline restoration.
        /// </summary>
        public static readonly RequestDefinition EndOfflineRestore = new RequestDefinition(RestoreBaseUrl + "/offline/demand/{0}/clientend", "POST");

        /// <summary>
        /// Url for the savesets of an offline restore demand.
        /// </summary>
        public static readonly RequestDefinition GetRestoreOfflineSaveSets = new RequestDefinition(RestoreBaseUrl + "/offline/demand/{0}", "GET")
        {
            Accept = "application/json"
        };

        #endregion

        #region BreadAction

        /// <summary>
        /// Url for bread action.
        /// </summary>
        public static readonly RequestDefinition GetBreadAction = new RequestDefinition(BreadBaseUrl + "/adbaction/nextaction", "GET")
        {
            ContentType = "application/json", Accept = "application/json"
        };

        /// <summary>
        /// Url for bread action update.
        /// </summary>
        public static readonly RequestDefinition UpdateBreadAction = new RequestDefinition(BreadBaseUrl + "/adbaction/action/{0}/state/{1}", "PUT")
        {
            ContentType = "application/json", Accept = "application/json"
        };
        #endregion BreadAction

        #region UserProfile

        /// <summary>
        /// Get user profile.
        /// </summary>
        public static readonly RequestDefinition GetUserProfile = new RequestDefinition(LegacyUrl + "/profile", "GET")
        {
            ContentType = "text/xml", Accept = "text/xml"
        };
        #endregion UserProfile

        #region AlertSaveSet

        /// <summary>
        /// Url for send an alert to the customer if his saveset need to be replaced..
        /// </summary>
        public static readonly RequestDefinition AlertSaveset = new RequestDefinition(WsBackupBaseUrl + "/savesets/{0}/report/{1}/alert/sendmail", "POST")
        {
            ContentType = "application/json"
        };
        #endregion

        #region Log

        /// <summary>
        /// Url for the history log.
        /// </summary>
        public static readonly RequestDefinition HistoryLog = new RequestDefinition(LegacyUrl + "/computers/{0}/historylog", "PUT")
        {
            ContentType = "application/octet-stream"
        };
        #endregion

        #region NoMoreUse

        /// <summary>
        /// Url for saving the last good configuration.
        /// </summary>
        public static readonly RequestDefinition SaveLastGoodConfiguration = new RequestDefinition(LegacyUrl + "/computerinfo/{0}/errortook", "POST");
        #endregion NoMoreUse

        #region not_migrated_resources

        /// <summary>
        /// Url for the save of sendcompatibilityresult
        /// </summary>
        public static readonly RequestDefinition SaveCompatibilityResult = new RequestDefinition(LegacyUrl + "/compatibilityresult/{0}/savereport", "POST")
        {
            Accept = "text/xml", ContentType = "text/xml"
        };

        /// <summary>
        /// Url for attach a saveset to a computer for indirect subscription
        /// </summary>
        public static readonly RequestDefinition AttachSaveSetToComputer = new RequestDefinition(LegacyUrl + "/computers/{0}/savesets/{1}", "POST");

        #endregion not_migrated_resources

        /// <summary>
        /// Freezes all request definitions once they are initialized.
        /// </summary>
        static Requests()
        {
            // The static constructor runs only after every static field initializer above has
            // finished, so all definitions exist when they are frozen by reflection over this
            // type. Any definition added later as a static field is covered too, provided it is
            // declared in this class.
            FreezeUtil.FreezeRequestDefinitions(typeof(Requests));
        }
    }
}
