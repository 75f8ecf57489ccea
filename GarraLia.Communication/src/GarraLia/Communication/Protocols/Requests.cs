using GarraLia.Utils.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// Describes one REST call. Once frozen, every guarded setter throws, so shared definitions
    /// can't be changed by one caller for everyone else. Call Clone to get an editable copy.
    /// </summary>
    public class RequestDefinition
    {
        public bool NeedAuthentication { get; set; } = true;

        private bool _isFrozen;
        private string _pathTemplate;
        private readonly string _method;
        /// <summary>
        /// The value is in milliseconds; 300000 is 5 minutes. Null leaves the HttpWebRequest
        /// default.
        /// </summary>
        private int? _timeout = Timeouts.Short;
        private int? _readWriteTimeout = null;
        private IDictionary<string, string> _headers;
        private IDictionary<string, string> _extraParameters;
        private string _contentType;
        private string _accept;
        private bool? _allowWriteStreamBuffering = null;
        private bool? _sendChunked = null;

        public RequestDefinition(string pathTemplate, string method)
        {
            _pathTemplate = pathTemplate;
            _method = method;
            // Header and parameter keys match case-insensitively under the current culture.
            _headers = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            _extraParameters = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
        }
        public bool IsFrozen => _isFrozen;

        /// <summary>
        /// Wrapping the dictionaries read-only also blocks edits to their contents, which
        /// CheckFrozen alone could not stop because the getters hand out the dictionary itself.
        /// </summary>
        public void Freeze()
        {
            // Wrapping happens before the flag is set, but nothing here locks out other threads,
            // so freezing is meant to run once, during static initialization.
            _headers = new ReadOnlyDictionary<string, string>(_headers, true);
            _extraParameters = new ReadOnlyDictionary<string, string>(_extraParameters, true);
            _isFrozen = true;
        }

        public string PathTemplate
        {
            get { return _pathTemplate; }
            set
            {
                CheckFrozen();
                _pathTemplate = value;
            }
        }

        public string Method => _method;

        public int? Timeout
        {
            get { return _timeout; }
            set
            {
                CheckFrozen();
                _timeout = value;
            }
        }

        public int? ReadWriteTimeout
        {
            get { return _readWriteTimeout; }
            set
            {
                CheckFrozen();
                _readWriteTimeout = value;
            }
        }

        public IDictionary<string, string> Headers
        {
            get { return _headers; }
            set
            {
                CheckFrozen();
                _headers = value;
            }
        }

        public IDictionary<string, string> ExtraParameters
        {
            get { return _extraParameters; }
            set
            {
                CheckFrozen();
                _extraParameters = value;
            }
        }

        public string ContentType
        {
            get { return _contentType; }
            set
            {
                CheckFrozen();
                _contentType = value;
            }
        }

        public string Accept
        {
            get { return _accept; }
            set
            {
                CheckFrozen();
                _accept = value;
            }
        }

        public bool? AllowWriteStreamBuffering
        {
            get { return _allowWriteStreamBuffering; }
            set
            {
                CheckFrozen();
                _allowWriteStreamBuffering = value;
            }
        }

        public bool? SendChunked
        {
            get { return _sendChunked; }
            set
            {
                CheckFrozen();
                _sendChunked = value;
            }
        }

        /// <summary>
        /// The copy is never frozen and gets fresh case-insensitive dictionaries, so editing its
        /// headers or parameters leaves the original untouched. String and nullable fields are
        /// copied by MemberwiseClone.
        /// </summary>
        public RequestDefinition Clone()
        {
            RequestDefinition copy = (RequestDefinition) MemberwiseClone();
            copy._isFrozen = false;
            copy._headers = new Dictionary<string, string>(_headers, StringComparer.CurrentCultureIgnoreCase);
            copy._extraParameters = new Dictionary<string, string>(_extraParameters, StringComparer.CurrentCultureIgnoreCase);
            return copy;
        }

        /// <summary>
        /// Every guarded setter calls this first, so a frozen definition throws
        /// InvalidOperationException instead of changing.
        /// </summary>
        private void CheckFrozen()
        {
            if (_isFrozen)
            {
                throw new InvalidOperationException("This object is frozen and can't be modified");
            }
        }
    }

    /// <summary>
    /// Only public static fields whose type is RequestDefinition are frozen. Properties or
    /// non-public fields would stay writable, and null fields are skipped by the null-conditional
    /// call.
    /// </summary>
    static class FreezeUtil
    {
        public static void FreezeRequestDefinitions(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => typeof(RequestDefinition).IsAssignableFrom(f.FieldType)))
            {
                (field.GetValue(null) as RequestDefinition)?.Freeze();
            }
        } 
    }

    /// <summary>
    /// Path templates use string.Format placeholders, so {0}, {1} and {2} must be filled in order
    /// by the caller. A literal brace in a path would need doubling.
    /// </summary>
    public static class Requests
    {
        /// <summary>
        /// These base paths are private consts, so FreezeUtil's field scan never sees them.
        /// </summary>
        private const string BackupBaseUrl = "/backup/rest";
        private const string WsBackupBaseUrl = "/backup-ws/backup";
        private const string RestoreBaseUrl = "/restore/rest";
        private const string BreadBaseUrl = "/bread/rest";
        private const string BreadWebSocketAppUrl = "/app";
        private const string HeimdallApiUrl = "/auth/api";

        #region WS REST

        /// <summary>
        /// The value is 1200000 ms, which is 20 minutes, four times the 300000 ms default.
        /// </summary>
        public static readonly RequestDefinition Tracking = new RequestDefinition(WsBackupBaseUrl + "/computers/{0}/tracking", "PUT")
        {
            ContentType = "application/octet-stream",
            Timeout = Timeouts.Long // 20 minutes, because the tracking can be very large
        };

        public static readonly RequestDefinition AlertSaveset = new RequestDefinition(WsBackupBaseUrl + "/savesets/{0}/report/{1}/alert/sendmail", "POST")
        {
            ContentType = "application/json"
        };

        public static readonly RequestDefinition DeleteSaveSet = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/delete", "DELETE");

        public static readonly RequestDefinition ActivateSaveSet = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/validate", "POST");

        public static readonly RequestDefinition RenameSaveSet = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/rename?name={1}", "POST");

        public static readonly RequestDefinition AttachSaveSetToComputer = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/computer/{1}", "PUT");

        public static readonly RequestDefinition SetLastAnalysisDate = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/lastAnalysisDate?timestamp={1}", "PUT");

        // Attention : does not work, because the REST on the server does not exist anymore
        public static readonly RequestDefinition GetLastAnalysisDate = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/lastAnalysisDate", "GET")
        {
            ContentType = "text/plain;charset=UTF-8"
        };

        public static readonly RequestDefinition SnapshotsList = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/snapshot/list", "GET") // saveSet number
        {
            Accept = "application/json",
            Timeout = Timeouts.Long // 20 minutes, because the server side can be very slow
        };
        public static readonly RequestDefinition GetSnapshot = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/snapshot/{1}", "GET") // saveSet number // snapshot UID
        {
            Timeout = Timeouts.Long // 20 minutes, because there could be 100MB of data
        };
        public static readonly RequestDefinition DeleteScheduleTask = new RequestDefinition(
            // path parameters: saveset uid, task uids
            WsBackupBaseUrl + "/saveset/{0}/schedule?uids={1}", "DELETE")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition GetLastScheduleSnapshotHash = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule/{1}/snapshot/lasthash", "GET") // saveSet number // schedule uid, expect plain text
        { Accept = "text/plain" };

        /// <summary>
        /// Query strings are part of the template, so a value placed in {1} is inserted as given,
        /// with no escaping here.
        /// </summary>
        public static readonly RequestDefinition GetLastScheduleSnapshot = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule/{1}/snapshot/last", "GET") // saveSet number // schedule uid
        {
            Timeout = Timeouts.Long // 20 minutes, because there could be 100MB of data
        };
        
        public static readonly RequestDefinition DeleteSnapshot = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/schedule/{1}/snapshot/{2}", "DELETE") // saveSet number // schedule uid // snapshot uid
        {
            Accept = "application/json",
        };

        public static readonly RequestDefinition DownloadConfigReport = new RequestDefinition(WsBackupBaseUrl + "/config-report?lang={0}", "GET") //lang
        {
            ContentType = "text/plain;charset=UTF-8"
        };

        public static readonly RequestDefinition GetReports = new RequestDefinition(WsBackupBaseUrl + "/saveset/{0}/report", "GET")
        {
            Accept = "application/json",
            Timeout = Timeouts.Long // 20 minutes, because the server side can be very slow
        };

        public static readonly RequestDefinition SoftwareConfig = new RequestDefinition(
                WsBackupBaseUrl + "/public/workspace/{0}",
                "GET")
        {
            Accept = "application/json", // expected response format
        };

        public static readonly RequestDefinition SendUsnAlert = new RequestDefinition(WsBackupBaseUrl + "/ntfsFastScan/alert/reportUID/{0}", "POST");

        public static readonly RequestDefinition UpdateInfo = new RequestDefinition(
            // path parameters: info uuid
            WsBackupBaseUrl + "/computer/{0}/update/info",
            "POST")
        {
            ContentType = "application/json",
        };

        public static readonly RequestDefinition DownloadUpdate = new RequestDefinition(
            // path parameters: info uuid
            WsBackupBaseUrl + "/computer/{0}/update/download",
            "POST") // software uid
        {
            ContentType = "application/json",
            Timeout = Timeouts.Long, // 20min, because it's a download of 16MB
            Accept = "application/jumbo-software",
        };

        public static readonly RequestDefinition CreateComputerSaveSet = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}/saveset", "PUT")
        {
            ContentType = "application/json",
            Accept = "application/json",
        };

        public static readonly RequestDefinition UpdateComputer = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}", "POST")
        {
            ContentType = "application/json",
        };

        public static readonly RequestDefinition DeleteComputer = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}", "DELETE");

        public static readonly RequestDefinition InstallInfos = new RequestDefinition(
            // path parameters: info uuid
            WsBackupBaseUrl + "/computer/{0}/software", "POST")
        {
            ContentType = "application/json",
        };

        public static readonly RequestDefinition ActiveSaveSetList = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}/savesets", "GET")
        {
            Accept = "application/json",
        };

        public static readonly RequestDefinition SaveSetListHistory = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}/historysavesets", "GET")
        {
            Accept = "application/json",
        };

        public static readonly RequestDefinition PutAccountConfiguration = new RequestDefinition(
            // path parameters: computer uid, config version
            WsBackupBaseUrl + "/computer/{0}/config/version{1}", "POST")
        {
            Timeout = Timeouts.Long, // 20 minutes, because the computer config file can be very large
            ContentType = "application/json",
        };

        public static readonly RequestDefinition GetAccountConfiguration = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}/config", "GET")
        {
            Timeout = Timeouts.Long, // 20 minutes, because the computer config file can be very large
            Accept = "application/json",
        };

        public static readonly RequestDefinition GetAccountConfigurationVersion = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computer/{0}/config/version", "GET")
        {
            Accept = "application/json",
        };

        public static readonly RequestDefinition SystemInfo = new RequestDefinition(
            // path parameters: computer uid
            WsBackupBaseUrl + "/computerinfo/{0}", "POST")
        {
            Timeout = Timeouts.Long, // 20 minutes, because the info can be very large (~50MB)
            ContentType = "application/json",
        };

        public static readonly RequestDefinition GetStatusReport = new RequestDefinition(WsBackupBaseUrl + "/reportStatus/getStatusReport", "GET")
        {
            ContentType = "application/json",
        };
        public static readonly RequestDefinition GetUserDetail = new RequestDefinition(WsBackupBaseUrl + "/account/userdetail", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition SetUserPassword = new RequestDefinition(WsBackupBaseUrl + "/account/password", "PUT")
        {
            ContentType = "application/json",
            Accept = "application/json"
        };

        public static readonly RequestDefinition SetUserInfoReportAlert = new RequestDefinition(WsBackupBaseUrl + "/account/alert", "POST")
        {
            ContentType = "application/json"
        };

        public static readonly RequestDefinition GetUserInfoReportAlert = new RequestDefinition(WsBackupBaseUrl + "/account/alert", "GET");

        public static readonly RequestDefinition SetUserInfoEncryption = new RequestDefinition(WsBackupBaseUrl + "/account/encryption", "POST")
        {
            ContentType = "application/json",
        };

        public static readonly RequestDefinition GetUserInfoEncryption = new RequestDefinition(WsBackupBaseUrl + "/account/encryption", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition GetUserInfoStorage = new RequestDefinition(WsBackupBaseUrl + "/account/storage", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition GetUserInfoSubscriptionEndDate = new RequestDefinition(WsBackupBaseUrl + "/subscription/endDate", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition MigrateUserInfoEncryption = new RequestDefinition(WsBackupBaseUrl + "/account/encryption/migrate", "PUT");

        // the ? in this request wouldn't break the compatibility with current REST
        public static readonly RequestDefinition SendMigrationLog = new RequestDefinition(WsBackupBaseUrl + "/valnevio/submitLogMigration?filename={0}", "POST") // file name, no spaces, with extensions
        {
            ContentType = "text/saveset-client-log"
            , Timeout = Timeouts.Long // 20 minutes, because the log can be very large
        };

        public static readonly RequestDefinition CheckComputerSerial = new RequestDefinition(WsBackupBaseUrl + "/account/checkcomputer/{0}", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition CreateComputer = new RequestDefinition(WsBackupBaseUrl + "/account/computer", "POST")
        {
            Accept = "application/json",
            ContentType = "application/json"
        };

        public static readonly RequestDefinition ListComputers = new RequestDefinition(WsBackupBaseUrl + "/account/computers", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition DeleteUserProfile = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}", "DELETE");

        public static readonly RequestDefinition ResetUserProfilePassword = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}/reset", "POST");

        public static readonly RequestDefinition CheckUserProfilePassword = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}/check", "POST")
        {
            ContentType = "application/json"
        };

        public static readonly RequestDefinition PostUserProfile = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}", "POST")
        {
            ContentType = "application/json"
        };

        public static readonly RequestDefinition GetUserProfile = new RequestDefinition(WsBackupBaseUrl + "/profile/{0}", "GET")
        {
            Accept = "application/json",
            ContentType = "application/json"
        };

        public static readonly RequestDefinition HistoryLog = new RequestDefinition(WsBackupBaseUrl + "/computers/{0}/historylog", "PUT") // saveSet number
        {
            ContentType = "application/octet-stream"
        };

        #endregion

        #region Backup / App REST

        // only for break of connections
        public static readonly RequestDefinition GetBackupOfflineDemandId = new RequestDefinition(BackupBaseUrl + "/offline/demand/current", "GET")
        {
            Accept = "application/json"
        };

        public static readonly RequestDefinition AttachSaveSetToBackupOfflineDemand = new RequestDefinition(
            // path parameters: demand id
            BackupBaseUrl + "/offline/demand/{0}/saveset/{1}", "POST");
        //path parameters:  saveSet number

        /// <summary>
        /// Used in : backup / restore
        /// </summary>
        public static readonly RequestDefinition SendLog = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/log?fileName={1}", "POST") // saveSet number // the ? in the url won't break the compatibility with current REST
        {
            ContentType = "text/saveset-client-log",
            Timeout = Timeouts.Long // 20 minutes, because the log can be very large
        };

        /// <summary>
        /// Used in : backup / restore
        /// </summary>
        public static readonly RequestDefinition GetSaveSetReferential = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/check", "GET")
        {
            Accept = "application/json",  // we accept Json
            ContentType = "application/json", // we give Json
        };

        /// <summary>
        /// Used in : backup / restore
        /// </summary>
        public static readonly RequestDefinition GetSaveSetConfig = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/config", "GET")
        {
            Accept = "application/json",  // we accept Json
        };

        /// <summary>
        /// Used in : backup
        /// </summary>
        public static readonly RequestDefinition NoopBackup = new RequestDefinition(BackupBaseUrl + "/public/alivetest", "GET");

        /// <summary>
        /// Used in : backup
        /// </summary>
        public static readonly RequestDefinition BackupBlocks = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/block", "POST") // saveSet number
        {
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of blocks
        };

        /// <summary>
        /// Used in : backup
        /// </summary>
        public static readonly RequestDefinition GetBlockReferential = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/block", "GET") // saveSet number
        {
            Timeout = Timeouts.Transfert, // 20 hours, because this block list can be very large
            ReadWriteTimeout = Timeouts.Transfert // 20 hours, because this block list can be very large
        };

        /// <summary>
        /// Used in : backup
        /// </summary>
        public static readonly RequestDefinition BackupSequence = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sequence", "POST") // saveSet number
        {
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of blocks
        };

        /// <summary>
        /// Used in : backup
        /// </summary>
        public static readonly RequestDefinition GetSequenceReferential = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sequence", "GET") // saveSet number
        {
            Timeout = Timeouts.Transfert, // 20 hours, because this sequence list can be very large
            ReadWriteTimeout = Timeouts.Transfert // 20 hours, because this sequence list can be very large
        };

        /// <summary>
        /// not used in WS-Restore -> BridaLix
        /// </summary>
        public static readonly RequestDefinition ErrorReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/report/error", "POST") // saveSet number
        {
            ContentType = "application/json",
        };

        /// <summary>
        /// Used in : backup / restore
        /// </summary>
        public static readonly RequestDefinition UpdateSnapshot = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/snapshot/{1}", "POST") // saveSet number // snapshot uid
        {
            ContentType = "multipart/form-data;boundary=",
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of data
        };

        /// <summary>
        /// Used in : schedule
        /// </summary>
        public static RequestDefinition BackupScheduleBegin = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/begin/{2}", "PUT")
        {
            ContentType = "application/json",
        };

        /// <summary>
        /// Used in : schedule
        /// </summary>
        public static readonly RequestDefinition BackupScheduleEnd = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/end/{2}", "POST")
        {
            ContentType = "multipart/form-data;boundary=",
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of data
        };

        /// <summary>
        /// Used in : schedule
        /// </summary>
        public static readonly RequestDefinition BackupScheduleErrorWithoutReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/error/{2}", "POST")
        {
            ContentType = "application/json",
        };

        /// <summary>
        /// Used in : schedule
        /// </summary>
        public static readonly RequestDefinition BackupScheduleErrorWithReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/schedule/{1}/error/{2}", "POST")
        {
            ContentType = "multipart/form-data;boundary=",
        };

        /// <summary>
        /// Used in : sync backup
        /// </summary>
        public static readonly RequestDefinition ScheduleSyncSnapshot = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/schedule/{2}", "POST")
        {
            ContentType = "multipart/form-data;boundary=",
            Timeout = Timeouts.Transfert, // 20 hours, because there could be 1GB of data
        };

        /// <summary>
        /// Used in : sync backup
        /// </summary>
        public static readonly RequestDefinition ScheduleSyncErrorReport = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/schedule/{2}/errorWithDetail", "POST")
        {
            ContentType = "application/json",
        };

        /// <summary>
        /// Used in : sync backup
        /// </summary>
        public static readonly RequestDefinition SyncBegin = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/begin", "PUT")
        {
            ContentType = "application/json",
            Timeout = Timeouts.Long, // 20 minutes, because the "findDifferences" method is very long on a big computer and the big scripts
        };

        /// <summary>
        /// Used in : sync backup
        /// </summary>
        public static readonly RequestDefinition SyncEnd = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/end", "PUT")
        {
            ContentType = "application/json",
            Timeout = Timeouts.Long, // 20 minutes, because the "findDifferences" method is very long on a big computer and the big scripts
        };

        /// <summary>
        /// Used in : sync backup
        /// </summary>
        public static readonly RequestDefinition SyncBackupBlocks = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/block", "POST") // saveSet number
        {
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of blocks
        };

        /// <summary>
        /// Used in : sync backup
        /// </summary>
        public static readonly RequestDefinition SyncBackupSequence = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/sequence", "POST") // saveSet number
        {
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of blocks
        };

        /// <summary>
        /// used in the sync restore
        /// </summary>
        public static readonly RequestDefinition SyncRestorationReport = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/sync/{1}/report/endreport", "POST")
        {
            ContentType = "multipart/form-data;boundary=",
            Timeout = Timeouts.Transfert // 20 hours, because there could be 1GB of restored text
        };

        public static readonly RequestDefinition SyncLog = new RequestDefinition(BackupBaseUrl + "/saveset/{0}/sync/{1}/log?fileName={2}", "POST") // saveSet number // sync uid // the ? in the url won't break the compatibility with current REST
        {
            ContentType = "text/saveset-client-log",
            Timeout = Timeouts.Long // 20 minutes, because the log can be very large
        };

        #endregion

        #region Restore REST

        /// <summary>
        /// Used in : restore
        /// </summary>
        public static readonly RequestDefinition NoopRestore = new RequestDefinition(RestoreBaseUrl + "/public/alivetest", "GET");
        /// <summary>
        /// Used in : restore
        /// </summary>
        public static readonly RequestDefinition RestoreContentHash = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/async/block", "POST") // saveSet number
        {
            Timeout = Timeouts.Long // 20 minutes, because this block list can be very large
        };
        public static readonly RequestDefinition RestoreSequenceHash = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/async/sequence", "POST") // saveSet number
        {
            Timeout = Timeouts.Long // 20 minutes, because this block list can be very large
        };

        public static readonly RequestDefinition RestoreReportPartBegin = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/report", "PUT") // saveSet number
        {
            ContentType = "application/json",
            Timeout = Timeouts.Long // 20 minutes, because this report can be very large
        };

        /// <summary>
        /// Used in : restore
        /// </summary>
        public static readonly RequestDefinition SendRestorationReport = new RequestDefinition(RestoreBaseUrl + "/saveset/{0}/report/endreport", "POST") // saveSet number
        {
            ContentType = "multipart/form-data;boundary=",
            Timeout = Timeouts.Transfert // 20 hours, because the restored text is large
        };

        /// <summary>
        /// Used in : offline restore
        /// </summary>
        public static readonly RequestDefinition EndOfflineRestore = new RequestDefinition(RestoreBaseUrl + "/offline/demand/{0}/clientend", "POST") // demand id
        {
        };
        public static readonly RequestDefinition GetRestoreOfflineSaveSets = new RequestDefinition(RestoreBaseUrl + "/offline/demand/{0}", "GET") // restore code
        {
            Accept = "application/json"
        };

        #endregion

        #region Bread REST

        /// <summary>
        /// Used by Control Station to know if it needs to keep the websocket opened
        /// </summary>
        public static readonly RequestDefinition HasNextControlStationAction = new RequestDefinition(
            BreadBaseUrl + "/public/computer/{0}/adbaction/hasnext", // computer uid
            "GET")
        { NeedAuthentication = false };

        /// <summary>
        /// Timeout is set explicitly to 300000 ms, which equals the default.
        /// </summary>
        public static readonly RequestDefinition GetControlStationAction = new RequestDefinition(
            BreadBaseUrl + "/adbaction/nextaction",
            "GET")
        {
            ContentType = "application/json",
            Accept = "application/json",
            Timeout = Timeouts.Short
        };

        public static readonly RequestDefinition UpdateControlStationAction = new RequestDefinition(
            // path parameters: action uuid, state (STARTED, ENDED)
            BreadBaseUrl + "/adbaction/action/{0}/state/{1}",
            "PUT")
        {
            ContentType = "application/json",
            Accept = "application/json",
            Timeout = Timeouts.Short
        };

        /// <summary>
        /// This is a plain string, not a definition, so FreezeUtil ignores it.
        /// </summary>
        public static readonly string BreadWebSocketUrl = BreadBaseUrl + BreadWebSocketAppUrl;

        #endregion

        #region Heimdall API

        public static readonly RequestDefinition ResetPassword = new RequestDefinition(
            // path parameters: none
            HeimdallApiUrl + "/password/change",
            "GET");

        #endregion

        /// <summary>
        /// The static constructor runs after every field initializer, object initializers included.
        /// The setters inside those initializers therefore succeed, and every definition is frozen
        /// before any caller can touch it.
        /// </summary>
        static Requests()
        {
            // Any public static RequestDefinition added to this class is frozen automatically,
            // with no extra registration.
            FreezeUtil.FreezeRequestDefinitions(typeof(Requests));
        }
    }
}
