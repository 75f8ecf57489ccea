/*
 * Client for the backup service's HTTP API. Each public method builds a request from a
 * RequestDefinition through GetRequest, writes a JSON, XML, raw or multipart body, and reads the
 * answer with SendRequest, ReadJson or GetStream, or copies it into a caller's stream. Failures
 * are caught in each method and passed to ProcessException, which logs them and may replace them
 * with a domain exception; if it returns, the original exception is rethrown. The instance carries
 * shared state across calls: credentials, workspace, server URL, proxy, a cookie collection filled
 * from every response, and a bandwidth limit that applies only inside a time window. Factory
 * methods pick an offline, disconnected, local or online provider for each save set, and the stop
 * handlers raise events that halt uploads or downloads already in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using GarroTia.Communication.Protocols;
using GarroTia.IOSystem;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.ServiceContent;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.Communication.Protocols
{
    /// <summary>
    /// One instance holds the whole session that GetRequest puts on every request: user, password,
    /// workspace, server URL, proxy, cookies and speed limit. These properties must be set before
    /// calls are made, or requests go out with whatever values are current.
    /// </summary>
    public class HttpProtocolProvider : IHttpProtocolProvider
    {
        /// <summary>
        /// Sent as the X-SoftVersion header on every request. It is built once in the static
        /// constructor as "version.revision", so version 5 with revision 12 gives "5.12".
        /// </summary>
        public static readonly string SoftwareVersion;
        private readonly ILog _logger = LogManager.GetLogger("HttpProtocolProvider");
        /// <summary>
        /// Cookies gathered by GetResponse from every successful response and replayed by
        /// GetRequest on later requests. It stays null until a response carries a cookie, and
        /// ResetConnection sets it back to null.
        /// </summary>
        private CookieCollection _cookies;
        /// <summary>
        /// Upload limit in kilobytes per second, -1 from the constructor. It is only read through
        /// Kbps, which applies the start/end window before returning it.
        /// </summary>
        private long _kbps;

        private string _productName = "GarroTia";

        /// <summary>
        /// Speed limit begin
        /// </summary>
        private TimeSpan? _speedLimitStart;

        /// <summary>
        /// Speed limit end
        /// </summary>
        private TimeSpan? _speedLimitEnd;
        
        /// <summary>
        /// Computer id
        /// </summary>
        private string _computerId;

        /// <summary>
        /// Maintenance Test Mode
        /// </summary>
        public static bool IsMaintenance = false;

        /// <summary>
        /// Raised by HandleRestoreStopDemand. Only streams opened by DownloadStream, which is
        /// reached through GetUpdate, subscribe to it, via RegisterWebStreamEvents.
        /// </summary>
        internal event EventHandler onStopRead;

        /// <summary>
        /// Raised by both HandleBackupStopDemand and HandleSyncStopDemand. The length-based
        /// WriteStream subscribes the current WebStream's Stop for the duration of one upload, so
        /// either demand halts that upload.
        /// </summary>
        public event EventHandler onStopWrite;

        #region Constructors/Destructors

        public HttpProtocolProvider()
        {
            // Default workspace, appended to the user name in the credentials GetRequest builds: a
            // user "user" authenticates as "user@base" until a caller sets another workspace.
            UserWorkspace = "base";
            _kbps = -1;
        }

        /// <summary>
        /// Static constructor
        /// </summary>
        static HttpProtocolProvider()
        {
            SoftwareVersion = string.Format("{0}.{1}", SoftwareInfo.SoftwareVersion, SoftwareInfo.SoftwareRevision);
            // Lifts the per-host connection cap of ServicePointManager for the whole process, so
            // parallel requests to the server are not queued behind one another.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Encapsulate Proxy credential information
        /// </summary>
        public IWebProxy Proxy { get; set; }

        /// <summary>
        /// Encapsulate account for HTTP access
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Encapsulate account for HTTP access
        /// </summary>
        public string UserPassword { get; set; }

        /// <summary>
        /// Fills the computer segment of many request paths (save set lists, configuration, logs,
        /// updates, tracking). Each call uses whatever value is set at that moment.
        /// </summary>
        public string ComputerId
        {
            get { return _computerId; }
            set { _computerId = value; }
        }

        /// <summary>
        /// Returns Kbps, depending on limited time span
        /// </summary>
        private long Kbps => (_speedLimitStart ?? TimeSpan.Zero) <= TimeService.Now.TimeOfDay &&
                             TimeService.Now.TimeOfDay <= (_speedLimitEnd ?? TimeSpan.MaxValue)
            ? _kbps
            : -1;

        /// <summary>
        /// Encapsulate server endpoint address
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Encapsulate account workspace
        /// </summary>
        public string UserWorkspace { get; set; }

        /// <summary>
        /// Encapsulate account language
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// Returns this same object; there is no separate unwrapped provider behind it.
        /// </summary>
        public IHttpProtocolProvider NonProxyInstance => this;

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        #endregion

        #region Public members

        /// <summary>
        /// Set SpeedLimit
        /// </summary>
        /// <param name="kbps">speed limit</param>
        /// <param name="start">speed limit start time</param>
        /// <param name="end">speed limit end time</param>
        public void SetLimitSpeed(long kbps, TimeSpan? start, TimeSpan? end)
        {
            // Kbps returns this value only while the current time of day lies between start and
            // end; a null start counts as midnight and a null end has no upper bound. Outside the
            // window Kbps returns -1. With 512, 08:00 and 18:00, Kbps gives 512 at 12:00 and -1 at
            // 20:00.
            _kbps = kbps;
            _speedLimitStart = start;
            _speedLimitEnd = end;
        }

        public void HandleBackupStopDemand(object sender, EventArgs e)
        {
            // Backup and sync stop demands share onStopWrite, so either one halts whichever
            // length-based upload is running on this instance at the time.
            onStopWrite?.Invoke(sender, e);
        }

        public void HandleRestoreStopDemand(object sender, EventArgs e)
        {
            // Only downloads wired through RegisterWebStreamEvents listen to this event; uploads
            // are not affected by a restore stop demand.
            onStopRead?.Invoke(sender, e);
        }

        public void HandleSyncStopDemand(object sender, EventArgs e)
        {
            onStopWrite?.Invoke(sender, e);
        }

        private void SendRequest(HttpWebRequest request)
        {
            // Sends the request and drains the answer. ReadToEnd reads the body to its end so the
            // nested using blocks close a fully read response. HTTP error statuses surface as
            // WebException from GetResponse and reach the caller's catch block.
            using (HttpWebResponse response = GetResponse(request))
            {
                using (Stream responseStream = response.GetResponseStream())
                {
                    // A null response stream leaves nothing to drain; the outer using still
                    // disposes the response.
                    if (responseStream == null) return;
                    using (var reader = new StreamReader(responseStream))
                    {
                        reader.ReadToEnd();
                    }
                }
            }
        }

        #endregion

        #region IProtocol Members

        public IBackupCommProvider CreateBackupProvider(IHttpProtocolProvider proxyProvider, ISaveSetExt saveSet, IUnityContainer container,
            ScheduleInfo schedule)
        {
            IBackupCommProvider backupCommProvider;
            string localStoragePath;
            // Tests run in a fixed order and the first match wins: offline backup, then
            // disconnected, then local storage, else online. A save set that is both offline and
            // local therefore gets the offline provider.
            if (saveSet.IsBackupOffline)
            {
                // The offline directory is derived from the save set id by BackupOfflineHelper,
                // not from the save set's local storage path.
                localStoragePath = BackupOfflineHelper.GetBackupOfflineDirectory(saveSet.SaveSetID);
                backupCommProvider = new BackupOfflineCommProvider(proxyProvider, saveSet, container,
                    localStoragePath, schedule);
                _logger.Info("Offline backup communication provider created");
                return backupCommProvider;
            }
            // The last snapshot hash for this task is fetched for every save set that is not
            // offline, before any of the disconnection tests below.
            string hash = saveSet.GetLastSnapshotHash(schedule.TaskId);
            // All four conditions must hold. Because && short-circuits, IsDisconnected, which
            // sends a ping to the server, runs only for disconnectable save sets. A null or empty
            // hash, meaning no earlier snapshot for this task, keeps the local or online path even
            // when the server is unreachable.
            if (saveSet.IsDisconnectable && IsDisconnected &&
                (saveSet.SaveSetType == SaveSetType.Backup) && !string.IsNullOrEmpty(hash))
            {
                // The last argument tells the provider whether the save set's synchronization
                // state is already Synchronized.
                backupCommProvider = new BackupDisconnectedCommProvider(saveSet.SaveSetElement, container, saveSet.DisconnectedStoragePath,
                    schedule, saveSet.SynchronizationState == SynchronizationState.Synchronized);
                _logger.Info("Disconnected backup communication provider created");
                return backupCommProvider;
            }
            if (saveSet.StorageType == SaveSetStorageType.Local)
            {
                // Builds <LocalStoragePath>\local\<id> with a literal backslash: with "D:\store"
                // and id 42 the provider works in "D:\store\local\42".
                localStoragePath = Path.Combine(saveSet.LocalStoragePath,
                    string.Format("{0}\\{1}", "local", saveSet.SaveSetID));
                backupCommProvider = new BackupLocalCommProvider(proxyProvider, saveSet, container,
                    localStoragePath, schedule);
                _logger.Info("Local backup communication provider created");
                return backupCommProvider;
            }
            // Any save set not matched above uses the server directly through the online provider.
            backupCommProvider = new BackupCommProvider(proxyProvider, saveSet, container, schedule);
            _logger.Info("Online backup communication provider created");
            return backupCommProvider;
        }

        public ISyncCommProvider CreateSynchronisationProvider(IHttpProtocolProvider proxyProvider, ISaveSetExt saveSet,
                                                               IUnityContainer container, ScheduleInfo schedule)
        {
            // Stays null unless the save set is disconnectable, of backup type and the server
            // answers a ping right now; callers get null in every other case and must handle it.
            ISyncCommProvider syncCommProvider = null;
            // Here IsDisconnected must be false, the opposite of the backup factory's test. It is
            // evaluated only after IsDisconnectable passes, so other save sets cause no ping.
            if (saveSet.IsDisconnectable && !IsDisconnected && saveSet.SaveSetType == SaveSetType.Backup)
            {
                // Local save sets sync from the same <path>\local\<id> folder that
                // CreateBackupProvider uses.
                if (saveSet.StorageType == SaveSetStorageType.Local)
                {
                    var localStoragePath = Path.Combine(saveSet.LocalStoragePath,
                            string.Format("{0}\\{1}", "local", saveSet.SaveSetID));
                    syncCommProvider = new SyncLocalCommProvider(proxyProvider, saveSet, container,
                        localStoragePath, schedule);
                    _logger.Info("Local synchronisation communication provider created");
                }
                else
                {
                    syncCommProvider = new SyncCommProvider(proxyProvider, saveSet, container, schedule);
                    _logger.Info("Online synchronisation communication provider created");
                }
            }
            return syncCommProvider;
        }

        public bool IsDisconnected
        {
            get
            {
                try
                {
                    // Every read of this property sends a backup no-op request. Any exception at
                    // all, including authentication or maintenance errors produced by
                    // ProcessException, is reported as disconnected.
                    PingServer(true);
                }
                catch (Exception) { return true; }
                return false;
            }
        }

        public IRestoreCommProvider CreateRestoreProvider(IHttpProtocolProvider proxyProvider, IUnityContainer container,
                                                          SaveSetElement saveSet, string localStoragePath, bool isRestoreOffline,
                                                          bool isDisconnected, string disconnectedStoragePath)
        {
            IRestoreCommProvider restoreCommProvider;
            // Unlike the backup factory, this one does not probe the server and relies on the
            // caller's flags. The precedence is offline, disconnected (backup save sets only),
            // local, then online.
            if (isRestoreOffline)
            {
                // The offline restore directory is derived from localStoragePath and the save set
                // id by BackupOfflineHelper.
                var saveSetOfflineDirectory = BackupOfflineHelper.GetRestoreOfflineSaveSetDirectory(localStoragePath, saveSet.Id);
                restoreCommProvider = new RestoreOfflineCommProvider(saveSet.Name, proxyProvider, saveSet.Id, container,
                    saveSetOfflineDirectory, saveSet.Config.FrameFormatVersion);
                _logger.Info("Offline restore communication provider created");
            }
            else if (isDisconnected && saveSet.SaveSetType == SaveSetType.Backup)
            {
                // A disconnected non-backup save set falls through to the local or online branch
                // instead.
                restoreCommProvider = new RestoreDisconnectedCommProvider(saveSet, container, disconnectedStoragePath);
                _logger.Info("Disconnected restore communication provider created");
            }
            else if (saveSet.StorageType == SaveSetStorageType.Local)
            {
                // Uses the same local\<id> layout as the backup side, rooted at the
                // localStoragePath argument rather than at a path stored on the save set.
                var localSaveSetStoragePath = Path.Combine(localStoragePath,
                    string.Format("{0}\\{1}", "local", saveSet.Id));
                restoreCommProvider = new RestoreLocalCommProvider(saveSet.Name, proxyProvider, saveSet.Id, container,
                    localSaveSetStoragePath, saveSet.Config.FrameFormatVersion);
                _logger.Info("Local restore communication provider created");
            }
            else
            {
                restoreCommProvider = new RestoreCommProvider(saveSet.Name, proxyProvider, saveSet.Id, container);
                _logger.Info("Online restore communication provider created");
            }
            return restoreCommProvider;
        }

        public void SetUserInfoEncryption(Encryption encryption)
        {
            try
            {
                var request = GetRequest(Requests.SetUserInfoEncryption);
                // The settings go as a JSON body; the server's answer is drained and ignored.
                WriteJson(request, encryption);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                // ProcessException logs the failure and may throw a domain exception in place of
                // ex. If it returns, the bare throw rethrows ex with its original stack. Most
                // methods below follow this same catch pattern.
                ProcessException(ex, "Cannot set encryption info");
                throw;
            }
        }

        public void MigrateUserInfoEncryption()
        {
            try
            {
                // No body is written; if the definition is a POST, GetResponse sets Content-Length
                // to 0 before sending.
                var request = GetRequest(Requests.MigrateUserInfoEncryption);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot migrate encryption info");
                throw;
            }
        }

        public Encryption GetUserInfoEncryption()
        {
            try
            {
                var request = GetRequest(Requests.GetUserInfoEncryption);
                return ReadJson<Encryption>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get encryption info");
                throw;
            }

        }

        public void ChangePassword(string newPassword)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.SetUserInfo);
                // Both passwords travel encrypted in headers, while the Authorization header
                // GetRequest already built still uses the current UserPassword, so this request
                // authenticates with the old password.
                request.Headers.Add("X-OldPassword", CryptoManager.ServerEncrypt(UserPassword));
                request.Headers.Add("X-NewPassword", CryptoManager.ServerEncrypt(newPassword));
                SendRequest(request);
                // Updated only after the server accepted the change. On any failure the old
                // password stays, and every later request authenticates with whichever value is
                // current.
                UserPassword = newPassword;
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot change password");
                throw;
            }
        }

        public IUserInfo GetUserInfo()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetUserInfo);
                // Three round trips build one result: user info XML, then profile XML, then
                // encryption JSON. A failure in any of them aborts the whole call.
                IUserInfo userInfo = GarraLia.ServiceCommon.Repositories.UserInfo.Load(GetXmlDocument(request));
                // Adds "BMR" to a non-null options list that lacks it, so the option is present
                // whatever the server returned. A null list is left null.
                if (userInfo.Options != null && !userInfo.Options.Contains("BMR"))
                    userInfo.Options.Add("BMR");
                request = GetRequest(Requests.GetUserProfile);
                var userProfileAccess = UserProfileAccess.Load(GetXmlDocument(request));
                userInfo.UserProfile = userProfileAccess;
                // GetUserInfoEncryption has its own catch, so a failure there goes through
                // ProcessException in that method and again in this one.
                userInfo.Encryption = GetUserInfoEncryption();
                return userInfo;
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get user information");
                throw;
            }
        }

        public ReportStatusInfo GetReportStatusInfo()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetStatusReport);
                return ReadJson<ReportStatusInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get report status");
                throw;
            }
        }

        public void SendPassPhrase(string passphrase)
        {
            // There is no catch here. Errors reach the caller as raw WebExceptions, without the
            // logging and translation ProcessException does elsewhere.
            HttpWebRequest request = GetRequest(Requests.PostPassPhrase, ComputerId);
            using (Stream requestStream = request.GetRequestStream())
            {
                using (var sw = new StreamWriter(requestStream))
                {
                    sw.Write(passphrase);
                }
            }
            // The usings above have already closed the request stream, which completes the body
            // before the response is requested.
            SendRequest(request);
        }

        public IEnumerable<IReportInfo> GetReports(long savesetId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetReports, savesetId);
                using (Stream stream = GetStream(request))
                {
                    // DecodeReports builds a complete list while the response stream is still
                    // open, so nothing is read after the using disposes it.
                    return DecodeReports(savesetId, stream);
                }
            }
            catch (Exception ex)
            {
                // A 404 means there are no reports and returns null rather than an empty list;
                // callers must check for null.
                if (HttpNotFound(ex)) return null;
                ProcessException(ex, "Cannot get Reports information");
                throw;
            }
        }

        public void SendBeginBackupReport(long saveSetId, Guid taskId, string uuid, StreamReader jsonStream)
        {
            try
            {
                var request = GetRequest(Requests.BackupScheduleBegin, saveSetId, taskId, uuid);
                // The JSON is sent from the reader's current position to its end, so the caller
                // must position the reader first.
                WriteStream(request, jsonStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send initial backup report");
                throw;
            }
        }

        public void SendBeginRestoreReport(long saveSetId, StreamReader jsonStream)
        {

            try
            {
                var request = GetRequest(Requests.RestoreReportPartBegin, saveSetId);
                WriteStream(request, jsonStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send initial restoration report");
                throw;
            }
        }

        public void SendBackupErrorReport(long saveSetId, Guid taskId, string uuid, StreamReader jsonStream, Stream reportStream)
        {
            try
            {
                // Two endpoints are used. With a details stream, a multipart body carries the JSON
                // as "dto" and the details as "reportdetails"; without one, the JSON alone is the
                // body.
                if (reportStream != null)
                {
                    var request = GetRequest(Requests.BackupScheduleErrorWithReport, saveSetId, taskId, uuid);
                    // Kbps is in kilobytes, so multiplying by 1024 gives bytes: 512 becomes
                    // 524288, and the unlimited value -1 becomes -1024.
                    var stream = new MultipartWebStream(request, Kbps * 1024);
                    // The part reads jsonStream.BaseStream directly, so the base stream's current
                    // position decides where the JSON part starts.
                    stream.WritePart(null, "dto", jsonStream.BaseStream, "application/json");
                    stream.WriteLastPart(null, "reportdetails", reportStream, "application/octet-stream", null, null, "reportdetails");
                    SendRequest(request);
                }
                else
                {
                    var request = GetRequest(Requests.BackupScheduleErrorWithoutReport, saveSetId, taskId, uuid);
                    WriteStream(request, jsonStream);
                    SendRequest(request);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send final backup error report");
                throw;
            }
        }

        public void SendErrorReport(long saveSetId, ReportType reportType, StreamReader jsonStream)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.ErrorReport, saveSetId);
                WriteStream(request, jsonStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send final error report");
                throw;
            }
        }

        public ComputerElement CreateComputer(string computerName, string computerAddress)
        {
            try
            {
                CreateComputerDto computer = new CreateComputerDto
                {
                    Adresse = computerAddress,
                    Name = computerName
                };
                HttpWebRequest request = GetRequest(Requests.CreateComputer);
                WriteJson(request, computer);
                // Sending the DTO and reading the answer happen in ReadJson; the server's reply
                // becomes the new ComputerElement.
                ComputerElement hostElement = ReadJson<ComputerElement>(request);
                return hostElement;
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot create computer '{0}' (address='{1}')", computerName, computerAddress);
                throw;
            }
        }

        public void UpdateComputer(string computerId, string computerName, string computerAddress)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.UpdateComputer, computerId);
                CreateComputerDto computer = new CreateComputerDto
                {
                    Adresse = computerAddress,
                    Name = computerName
                };
                WriteJson(request, computer);
                SendRequest(request);

            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot update computer '{0}' (id={1} address='{2}'", computerName, computerId,
                                 computerAddress);
                throw;
            }
        }

        public void DeleteComputer(string computerId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.DeleteComputer, computerId);
                SendRequest(request);

            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot delete computer '{0}'", computerId);
                throw;
            }
        }

        public ComputerElement CheckComputerSerial(string serial)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.CheckComputerSerial, serial);
                return ReadJson<ComputerElement>(request);

            }
            catch (Exception ex)
            {
                // A 404 for a serial becomes ComputerVerificationException. It is thrown before
                // ProcessException, so unknown serials are not logged as errors.
                if (HttpNotFound(ex)) throw (new ComputerVerificationException());
                ProcessException(ex, "Cannot check computer serial");
                throw;
            }

        }

        public void SendSoftwareInstallInfos(SoftwareInstallInfo info)
        {
            try
            {
                var request = GetRequest(Requests.InstallInfos, info.ComputerId);
                WriteJson(request, info);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                // Errors are only logged here. ProcessException is not called, so no status
                // mapping happens and the original exception is rethrown.
                _logger.Error("Could not send software install infos", ex);
                throw;
            }
        }

        public void SendSystemInfo(XmlDocument xmlSystemInfo)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.SystemInfo);
                using (Stream requestStream = request.GetRequestStream())
                {
                    xmlSystemInfo.Save(requestStream);
                }
                // The XML is saved into the request stream, and the using closes that stream
                // before SendRequest asks for the response.
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send system info");
                throw;
            }
        }

        public void DeleteSaveSet(long saveSetId, string saveSetName, SaveSetStorageType storagetype, string localpath)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.DeleteSaveSet, saveSetId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot delete saveset '{0}' (id={1})", saveSetName, saveSetId);
                throw;
            }
        }

        public void SendLog(long saveSetId, Stream logStream, string time = "")
        {
            try
            {
                // Default time stamp from TimeService. The "yyy" specifier prints a four-digit
                // year in full, so the result is 14 digits running from year to seconds.
                if (string.IsNullOrEmpty(time)) time = TimeService.Now.ToString("yyyMMddHHmmss");
                HttpWebRequest request = GetRequest(Requests.SendLog, saveSetId, time);
                // The length is set before writing because the length-based WriteStream turns off
                // write buffering, and an unbuffered request needs a known length.
                long length = logStream.Length;
                request.ContentLength = length;
                WriteStream(request, length, logStream, null);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send log file for savesetid {0}", saveSetId);
                throw;
            }
        }

        public UpdateInfo CheckForUpdates()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.UpdateInfo, ComputerId);
                // The installed version is posted as {"SoftwareVersion":"..."} and the server's
                // decision is read back as UpdateInfo.
                WriteJson(request, new { SoftwareVersion = SoftwareInfo.Version.ToString() });
                var updateInfo = ReadJson<UpdateInfo>(request);
                // A null result from deserialization becomes an error result, so callers never
                // receive null.
                if (updateInfo == null)
                {
                    updateInfo = new UpdateInfo { Error = true };
                }
                return updateInfo;
            }
            catch (Exception ex)
            {
                // This method never throws. Every failure is logged and reported as Error = true,
                // so callers check the flag instead of catching.
                _logger.Error($"Cannot check software update, {ex.Message}", ex);
                return new UpdateInfo {Error=true};
            }
        }

        public Stream GetUpdate(ProgressHandler progressHandler)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.DownloadUpdate, ComputerId);
                WriteJson(request, new { SoftwareVersion = SoftwareInfo.Version.ToString() });
                // The returned stream stays open and belongs to the caller. DownloadStream has
                // already wired it to onStopRead and the progress handler.
                return DownloadStream(request, progressHandler);

            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot download software update");
                throw;
            }
        }

        public void ResetUserProfilePassword(UserProfile profile)
        {
            try
            {
                // The profile is placed into the path by string.Format, which uses its ToString.
                HttpWebRequest request = GetRequest(Requests.ResetUserProfilePassword, profile);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot reset password for user profile {0}", profile.ToString());
                throw;
            }
        }

        public bool CheckUserProfilePassword(UserProfile profile, string email, string password)
        {
            try
            {
                // The password is passed through ToSha1 before sending, with null treated as the
                // empty string.
                var userProfile = new UserProfileDTO
                {
                    Mail = email,
                    Password = (password ?? "").ToSha1()
                };
                HttpWebRequest request = GetRequest(Requests.CheckUserProfilePassword, profile);
                WriteJson(request, userProfile);
                SendRequest(request);
                // A successful request by itself means the password matched.
                return true;
            }
            catch (Exception ex)
            {
                var jumboExceptionType = JumboExceptionType.FromException(ex);
                // A server FORBIDDEN error code means a wrong password and returns false without
                // logging. This test runs before ProcessException, which maps an HTTP 403 response
                // to SuspendedAccountException.
                if (jumboExceptionType != null && jumboExceptionType.ErrorCode == ServerError.FORBIDDEN)
                    return false;
                ProcessException(ex, $"Cannot check password for user profile {email}");
                throw;
            }
        }

        public void SetUserProfileAccess(bool isRestricted, string email, string password)
        {
            try
            {
                // Restricted access posts the mail and the hashed password to the Sitemap profile;
                // unrestricted access deletes that profile and ignores email and password.
                if (isRestricted)
                {
                    var userProfile = new UserProfileDTO
                    {
                        Mail = email,
                        Password = (password ?? "").ToSha1()
                    };
                    HttpWebRequest request = GetRequest(Requests.PostUserProfile, UserProfile.Sitemap);
                    WriteJson(request, userProfile);
                    SendRequest(request);
                }
                else
                {
                    HttpWebRequest request = GetRequest(Requests.DeleteUserProfile, UserProfile.Sitemap);
                    SendRequest(request);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot set user profile");
                throw;
            }
        }

        public void CheckConnection(IWebProxy newProxy)
        {
            // Tests the candidate proxy against a fixed external URL rather than the configured
            // server, with no credentials. Success means the response opened; a failure surfaces
            // as the uncaught WebException.
            var request = (HttpWebRequest)WebRequest.Create(new Uri("http://www.google.com"));
            request.Proxy = newProxy;
            using (request.GetResponse().GetResponseStream())
            {
            }
        }

        public SaveSetElement CreateSaveSet(string saveSetName, string version, SaveSetStorageType storagetype, SaveSetType saveSetType)
        {
            try
            {
                CreateSaveSetDto saveSet = new CreateSaveSetDto
                {
                    Name = saveSetName,
                    Version = version,
                    StorageType = storagetype,
                    SaveSetType = saveSetType
                };
                HttpWebRequest request = GetRequest(Requests.CreateComputerSaveSet, ComputerId);
                WriteJson(request, saveSet);
                // The server answers with the save set's BackupConfig. Its SaveSetId becomes the
                // id of the new element, which starts in Configuring status.
                BackupConfig config = ReadJson<BackupConfig>(request);
                return new SaveSetElement
                {
                    Id = config.SaveSetId,
                    Name = saveSetName,
                    StorageType = storagetype,
                    Status = SaveSetStatus.Configuring,
                    SaveSetType = saveSetType,
                    Config = config
                };
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot create saveset '{0}' (version={1} computerid={2})", saveSetName, version, ComputerId);
                throw;
            }
        }

        public void ActivateSaveSet(long saveSetId, string saveSetName)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.ActivateSaveSet, saveSetId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot activate saveset '{0}' (id={1})", saveSetName, saveSetId);
                throw;
            }
        }

        public BackupConfig GetSaveSetConfig(long saveSetId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetSaveSetConfig, saveSetId);
                BackupConfig config = ReadJson<BackupConfig>(request);
                // Logs the frame, block and cipher settings at info level for diagnosis; the
                // returned config is unchanged.
                _logger.InfoFormat(
                    "Frame config  : version {0}, content size {1}, max sequence {2}",
                    config.FrameFormatVersion,
                    config.ContentSize,
                    config.MaxSequenceFiles);
                _logger.InfoFormat(
                    "Block config  : {0} algorithm, avr block length {1} (min {2}, max {3})",
                    config.BlockAlgorithm,
                    config.BlockLength,
                    config.BlockMax,
                    config.BlockMin);
                _logger.InfoFormat(
                    "Cipher config : {0}/{1} {2} bits {3}",
                    config.CipherAlgo,
                    config.CipherMode,
                    config.CipherKeySize,
                    config.CipherPadding);
                return config;
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get configuration for saveset{0} ", saveSetId);
                throw;
            }
        }

        public void PingServer(bool isBackup)
        {
            try
            {
                // isBackup chooses which no-op endpoint to call. Nothing is read from the answer;
                // only whether it throws matters, and IsDisconnected relies on that.
                HttpWebRequest request = GetRequest(isBackup ? Requests.NoopBackup : Requests.NoopRestore);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send user commands log for computer id {0}", ComputerId);
                throw;
            }
        }

        public void SendUserCommandsLog(Stream commandsStream)
        {
            try
            {
                // Same upload pattern as SendLog: the content length comes from the stream, and
                // the body is written unbuffered.
                HttpWebRequest request = GetRequest(Requests.Tracking, ComputerId);
                long length = commandsStream.Length;
                request.ContentLength = length;
                WriteStream(request, length, commandsStream, null);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send user commands log for computer id {0}", ComputerId);
                throw;
            }
        }

        public void ResetConnection()
        {
            // GetRequest builds a request that is never sent. It only supplies the ServicePoint
            // for the server URI.
            ServicePoint spoint = GetRequest(Requests.NoopBackup).ServicePoint;
            // Closing the default connection group, named null, drops the pooled connections to
            // that endpoint.
            spoint?.CloseConnectionGroup(null);
            // With cookies cleared, the next request starts with no session cookies.
            _cookies = null;
        }

        public List<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets)
        {
            try
            {
                // true lists the active save sets; false calls the history endpoint instead.
                HttpWebRequest request = GetRequest(
                    onlyActiveSaveSets
                        ? Requests.ActiveSaveSetList
                        : Requests.SaveSetListHistory,
                    ComputerId);
                return ReadJson<List<SaveSetElement>>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get savesets list");
                throw;
            }
        }

        public List<SaveSetElement> GetSaveSetsForComputer(string computerId)
        {
            try
            {
                // Uses the given computerId rather than ComputerId and always asks for the active
                // list.
                HttpWebRequest request = GetRequest(Requests.ActiveSaveSetList, computerId);
                return ReadJson<List<SaveSetElement>>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get savesets list");
                throw;
            }
        }

        public void SetUserInfoReport(XmlDocument userInfoXmlDocument)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.SetUserInfoReport);
                // SendXmlRequest has its own catch that calls ProcessException, so a failure
                // passes through it there and again here.
                SendXmlRequest(request, userInfoXmlDocument);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot set user report info");
                throw;
            }
        }
        public void RenameSaveSet(long saveSetId, string newName)
        {
            try
            {
                // HttpUtility.UrlEncode also turns spaces into '+'.
                HttpWebRequest request = GetRequest(Requests.RenameSaveSet, saveSetId,
                    HttpUtility.UrlEncode(newName)); //urlencode for fwd/back slash etc...
                SendRequest(request);
            }
            catch (Exception ex)
            {
                JumboExceptionType encapulatingJumboExceptionType = JumboExceptionType.FromException(ex);
                // A duplicate name becomes NotUniqueException before ProcessException runs, so
                // that case is not logged.
                if (encapulatingJumboExceptionType != null && encapulatingJumboExceptionType.ErrorCode == ServerError.ALREADY_EXISTS)
                    throw new NotUniqueException();
                ProcessException(ex, "Cannot rename saveset with id {0} to '{1}'", saveSetId, newName);
                throw;

            }
        }

        public void SendAccountConfiguration(StreamReader jsonStream, int configVersion)
        {
            try
            {
                // configVersion fills a path slot after the computer id.
                HttpWebRequest request = GetRequest(Requests.PutAccountConfiguration, ComputerId, configVersion);
                WriteStream(request, jsonStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send account Configuration file");
                throw;
            }
        }

        public Stream GetAccountConfiguration()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetAccountConfiguration, ComputerId);
                // Returns the open response stream; the caller must dispose it, which also
                // releases the response.
                return GetStream(request);
            }
            catch (Exception ex)
            {
                // A 404 means there is no stored configuration and returns null.
                if (HttpNotFound(ex)) return null;
                ProcessException(ex, "Cannot get account configuration file");
                throw;
            }
        }

        public string GetAccountConfigurationVersion()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetAccountConfigurationVersion, ComputerId);
                // The body text is returned as-is, without parsing.
                using (Stream stream = GetStream(request))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (CommunicationLostException)
            {
                // Catches communication loss thrown straight from the request.
                return string.Empty;
            }
            catch (Exception ex)
            {
                // Three results are possible: null for 404, the empty string for lost
                // communication, the body otherwise. Any other error is rethrown.
                if (HttpNotFound(ex)) return null;
                try
                {
                    ProcessException(ex, "Cannot get configuration version");
                }
                catch (CommunicationLostException)
                {
                    // When ProcessException maps the failure to CommunicationLostException, that
                    // is turned into the empty string. Any other exception it throws propagates.
                    return string.Empty;
                }
                throw;
            }
        }

        public List<long> GetRestoreOfflineSaveSets(long demandId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetRestoreOfflineSaveSets, demandId);
                // Only the SaveSetIds of the returned demand are kept.
                return ReadJson<OfflineDemand>(request).SaveSetIds;
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get restore offline savesets Id");
                throw;
            }
        }

        public void EndOfflineRestore(long demandId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.EndOfflineRestore, demandId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot end offline restore");
                throw;
            }
        }

        public long GetBackupOfflineDemandeId()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetBackupOfflineDemandId);
                return ReadJson<OfflineDemand>(request).DemandId;
            }
            catch (Exception ex)
            {
                // A 404 means there is no pending demand and returns 0 instead of throwing.
                if (HttpNotFound(ex)) return 0;
                ProcessException(ex, "Cannot get backup offline demand Id");
                throw;
            }
        }

        public void AttachSaveSetToBackupOfflineDemand(long demandId, long saveSetId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.AttachSaveSetToBackupOfflineDemand, demandId, saveSetId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot attach saveSet {0} backup offline demand {1}", saveSetId, demandId);
                throw;
            }
        }

        public ReferentialHashes GetReferentialHashes(long saveSetId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetSaveSetReferential, saveSetId);
                return ReadJson<ReferentialHashes>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get saveset referential Hashes");
                throw;
            }

        }

        public List<SnapshotElement> GetSnapshotsList(long saveSetId)
        {
            try
            {
                var request = GetRequest(Requests.SnapshotsList, saveSetId);
                // Sorted by CreationDate ascending, oldest first. OrderBy is stable, so snapshots
                // with equal dates keep the server's order.
                return ReadJson<List<SnapshotElement>>(request).OrderBy(p => p.CreationDate).ToList();
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get Snapshots list");
                throw;
            }
        }

        public string GetLastTaskSnapshotHash(long saveSetId, Guid taskId)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.GetLastScheduleSnapshotHash, saveSetId, taskId);
                using (HttpWebResponse response = GetResponse(request))
                using (Stream stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // A 404 means the task has no snapshot yet and returns null.
                if (HttpNotFound(ex)) return null;
                ProcessException(ex, "Cannot get last snapshot hash for saveset id {0}, TaskId {1}", saveSetId, taskId);
                throw;
            }

        }

        public void GetLastTaskSnapshot(long saveSetId, Guid taskId, string dbPathTemp)
        {
            try
            {
                var request = GetRequest(Requests.GetLastScheduleSnapshot, saveSetId, taskId);
                // DownloadSnapshot expects a zip answer and unpacks it into dbPathTemp, replacing
                // any existing file.
                DownloadSnapshot(request, dbPathTemp);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get uncompressed snapshot for saveset id {0}, TaskId {1}", saveSetId, taskId);
                throw;
            }

        }

        public void GetSnapshot(long saveSetId, long snapshotId, string dbPathTemp)
        {
            try
            {
                var request = GetRequest(Requests.GetSnapshot, saveSetId, snapshotId);
                DownloadSnapshot(request, dbPathTemp);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get uncompressed snapshot {0} for saveset id {1}", snapshotId, saveSetId);
                throw;
            }
        }

        public void SendRestorationReport(long saveSetId, StreamReader dtoStream, Stream dbStream, ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.SendRestorationReport, saveSetId);
                // The multipart body carries the JSON as "dto" and the database as
                // "reportdetails". Only the database part reports progress.
                var stream = new MultipartWebStream(request, Kbps * 1024);
                stream.WritePart(null, "dto", dtoStream.BaseStream, "application/json");
                stream.WriteLastPart(null, "reportdetails", dbStream, "application/octet-stream", progressHandler, null, "reportdetails");
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send restoration report for saveset with id {0}", saveSetId);
                throw;
            }
        }
        /// <summary>
        /// Modifie les valeurs DBHash et DBVersion d'un SnapShot
        /// </summary>
        public void UpdateSnapshot(long saveSetId, long snapshotId, long snapshotDbVersion, Stream dbStream, byte[] snapshotHash)
        {
            try
            {
                // Json.NET writes the byte[] DBHash as a base64 string inside the dto part.
                var dto = new
                {
                    DBHash = snapshotHash,
                    DBVersion = snapshotDbVersion
                };

                var request = GetRequest(Requests.UpdateSnapshot, saveSetId, snapshotId);
                var stream = new MultipartWebStream(request, Kbps * 1024);

                string resu = JsonConvert.SerializeObject(dto);
                using (var s = new MemoryStream(Encoding.UTF8.GetBytes(resu)))
                {
                    // The MemoryStream is disposed as soon as WritePart returns, and the snapshot
                    // part is written after it.
                    stream.WritePart(null, "dto", s, "application/json");
                }

                stream.WriteLastPart(null, "snapshot", dbStream, "application/octet-stream", null, null, "snapshot");

                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send snapshot update for saveset with id {0} and Snapshot with Id {1}", saveSetId, snapshotId);
                throw;
            }
        }

        public SnapshotCreationInfo SendSnapshot(long saveSetId, Guid taskId, string uuid, StreamReader scheduleDtoStream, StreamReader dtoStream, Stream snapshotStream, Stream reportStream, ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.BackupScheduleEnd, saveSetId, taskId, uuid);
                var stream = new MultipartWebStream(request, Kbps * 1024);
                // Part order is schedule, dto, snapshot, reportdetails. Both binary parts report
                // to the same progressHandler.
                stream.WritePart(null, "schedule", scheduleDtoStream.BaseStream, "application/json");
                stream.WritePart(null, "dto", dtoStream.BaseStream, "application/json");
                stream.WritePart(null, "snapshot", snapshotStream, "application/octet-stream", progressHandler, null, "snapshot");
                stream.WriteLastPart(null, "reportdetails", reportStream, "application/octet-stream", progressHandler, null, "reportdetails");
                // ReadJson sends the finished multipart request and reads the SnapshotCreationInfo
                // the server returns.
                return ReadJson<SnapshotCreationInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send snapshot for saveset with id {0}, taskId {1}", saveSetId, taskId);
                throw;
            }
        }

        public void SendBlocks(
            IProcessControl processControl,
            Stream headerStream,
            Stream contentStream,
            long savesetId,
            ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.BackupBlocks, savesetId);
                var stream = new MultipartWebStream(request, Kbps * 1024);
                // The header part goes before the content part, and processControl is passed to
                // both writes. Only the content part reports progress.
                stream.WritePart(processControl, "header", headerStream, "binary/octet-stream");
                stream.WriteLastPart(processControl, "content", contentStream, "binary/octet-stream", progressHandler);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(
                    ex,
                    "Cannot send blocks frame (content size {0}, saveset {1}",
                    contentStream.Length,
                    savesetId);
                throw;
            }
        }

        public void GetBlocksByHash(
            IProcessControl processControl,
            long target,
            IEnumerable<byte[]> blocks,
            long savesetId,
            Stream blockStream,
            ProgressHandler progressHandler)
        {
            try
            {
                // GetHashRequestAsync has already posted the hashes and resent them until the
                // server stopped answering 202 Accepted.
                HttpWebRequest request = GetHashRequestAsync(processControl, blocks, Requests.RestoreContentHash, savesetId);
                using (HttpWebResponse response = GetResponse(request))
                using (Stream stream = response.GetResponseStream())
                {
                    // A null response stream skips the copy and leaves blockStream untouched.
                    if (stream != null)
                        new StreamCopy
                        {
                            Target = target
                        }.CopyStream(processControl, stream, blockStream, progressHandler);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get blocks by hash");
                throw;
            }
        }

        public void GetBlockReferential(long savesetId, Stream refStream)
        {
            // Block and sequence referentials share GetReferential and differ only in endpoint and
            // log name.
            GetReferential(savesetId, Requests.GetBlockReferential, "block referential", refStream);
        }

        public void SendSequences(
            IProcessControl processControl,
            Stream headerStream,
            Stream contentStream,
            long savesetId,
            ProgressHandler progressHandler = null)
        {
            try
            {
                var request = GetRequest(Requests.BackupSequence, savesetId);
                var stream = new MultipartWebStream(request, Kbps * 1024);
                stream.WritePart(processControl, "header", headerStream, "binary/octet-stream");
                stream.WriteLastPart(processControl, "content", contentStream, "binary/octet-stream", progressHandler);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(
                    ex,
                    "Error sending sequences frame (content size {0}, saveset {1})",
                    contentStream.Length,
                    savesetId);
                throw;
            }
        }

        public void GetSequencesByHash(
            IProcessControl processControl,
            IEnumerable<byte[]> sequences,
            long savesetId,
            Stream sequenceStream)
        {
            try
            {
                HttpWebRequest request = GetHashRequestAsync(processControl, sequences, Requests.RestoreSequenceHash, savesetId);
                // The whole answer is copied into sequenceStream without progress reporting or a
                // target size.
                using (HttpWebResponse response = GetResponse(request))
                using (Stream stream = response.GetResponseStream())
                    stream?.CopyTo(sequenceStream);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get sequences by hash");
                throw;
            }
        }

        public void GetSequenceReferential(long savesetId, Stream refStream)
        {
            GetReferential(savesetId, Requests.GetSequenceReferential, "sequence referential", refStream);
        }

        /// <summary>
        /// referentialName is used only in the log message; the endpoint comes from definition.
        /// </summary>
        private void GetReferential(long savesetId, RequestDefinition definition, string referentialName, Stream refStream)
        {
            try
            {
                var request = GetRequest(definition, savesetId);
                using (HttpWebResponse response = GetResponse(request))
                using (Stream stream = response.GetResponseStream())
                    stream?.CopyTo(refStream);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get referential : " + referentialName);
                throw;
            }
        }

        private void WriteStream(WebRequest request, long totalSize, Stream sourceStream,
                                 ProgressHandler progressHandler)
        {
            ((HttpWebRequest)request).AllowWriteStreamBuffering = false;
            // Kbps is read once per upload, so crossing the window's start or end mid-transfer
            // does not change this upload's rate.
            long kbps = Kbps * 1024;
            using (Stream requestStream = request.GetRequestStream())
            {
                using (var copy = new WebStream(requestStream, totalSize))
                {
                    // Subscribing Stop lets the backup and sync stop handlers halt this copy. The
                    // finally removes both handlers even when Write throws, so a later stop demand
                    // does not reach this disposed stream.
                    onStopWrite += copy.Stop;
                    copy.OnWriteProgress += progressHandler;
                    try
                    {
                        // Copies from sourceStream's current position; callers pass a stream whose
                        // Length was used as the request length.
                        copy.Write(sourceStream, kbps);
                    }
                    finally
                    {
                        copy.OnWriteProgress -= progressHandler;
                        onStopWrite -= copy.Stop;
                    }
                }
            }
        }


        private IEnumerable<IReportInfo> DecodeReports(long savesetId, Stream stream)
        {
            // The whole body is read into one string; the stream itself is disposed by GetReports.
            var json = new StreamReader(stream).ReadToEnd();
            var reports = JsonConvert.DeserializeObject<List<JsonReport>>(json);
            var res = new List<IReportInfo>();
            foreach (var basicReport in reports)
            {
                // Dates are stored as Ticks of the UTC values. A report with no finish date gets
                // EndTime equal to BeginTime, a zero duration. Only the restoration type maps to
                // Restoration; every other type counts as Backup.
                var report = new ReportItem
                {
                    CreationDate = basicReport.StartDateUtc.Ticks,
                    BeginTime = basicReport.StartDateUtc.Ticks,
                    EndTime = (basicReport.FinishDateUtc ?? basicReport.StartDateUtc).Ticks,
                    UUID = basicReport.ReportId,
                    BackupMethod = basicReport.Method,
                    AppVersion = string.Format("{0}", basicReport.Version),
                    SaveSetId = savesetId,
                    Result = basicReport.ReportResultType,
                    ScheduleUuid = basicReport.ScheduleId,
                    ScheduleCron = basicReport.ScheduleCron,
                    ScheduleFrequency = basicReport.ScheduleFrequency,
                    ReportOperationType = basicReport.Type == ReportType.restoration ? ReportOperationType.Restoration : ReportOperationType.Backup
                };
                foreach (var action in basicReport.ReportActions)
                {
                    // Each action mode sets one counter. A later action with the same mode
                    // overwrites an earlier one, modes not listed are ignored, and both
                    // disk-processed bytes and restored bytes fill BytesTransferred.
                    switch (action.Mode)
                    {
                        case (int)ReportActionMode.BytesProcessedOnDisk:
                        case (int)ReportActionMode.BytesRestored:
                            report.BytesTransferred = action.SizeUncompressed;
                            break;
                        case (int)ReportActionMode.FilesProcessed:
                            report.FilesProcessedCount = action.Number;
                            break;
                        case (int)ReportActionMode.FilesWarning:
                            report.FilesWarningCount = action.Number;
                            break;
                        case (int)ReportActionMode.FilesError:
                            report.FilesErrorCount = action.Number;
                            break;
                        case (int)ReportActionMode.FilesDeleted:
                            report.FilesRemovedCount = action.Number;
                            break;
                        case (int)ReportActionMode.GroupsProcessed:
                            report.GroupsProcessedCount = action.Number;
                            break;
                        case (int)ReportActionMode.GroupsWarning:
                            report.GroupsWarningCount = action.Number;
                            break;
                        case (int)ReportActionMode.GroupsError:
                            report.GroupsErrorCount = action.Number;
                            break;
                        case (int)ReportActionMode.GroupsDeleted:
                            report.GroupsRemovedCount = action.Number;
                            break;
                        case (int)ReportActionMode.VolumesProcessed:
                            report.VolumesProcessedCount = action.Number;
                            break;
                        case (int)ReportActionMode.VolumesWarning:
                            report.VolumesWarningCount = action.Number;
                            break;
                        case (int)ReportActionMode.VolumesError:
                            report.VolumesErrorCount = action.Number;
                            break;
                        case (int)ReportActionMode.VolumesDeleted:
                            report.VolumesRemovedCount = action.Number;
                            break;
                    }
                }
                res.Add(report);
            }
            return res;
        }

        /// <summary>
        /// Re-encodes the reader's remaining text with StreamWriter's default UTF-8 without BOM, so
        /// the body is UTF-8 whatever the source encoding was.
        /// </summary>
        private void WriteStream(HttpWebRequest request, StreamReader streamReader)
        {
            using (Stream requestStream = request.GetRequestStream())
            {
                using (var writer = new StreamWriter(requestStream))
                    writer.Write(streamReader.ReadToEnd());
            }
        }

        /// <summary>
        /// Uses Json.NET default settings. Disposing the writer closes the request stream, which
        /// completes the body before the response is read.
        /// </summary>
        private void WriteJson<T>(HttpWebRequest request, T dto)
        {
            using (Stream requestStream = request.GetRequestStream())
            {
                using (var writer = new StreamWriter(requestStream))
                {
                    var json = JsonConvert.SerializeObject(dto);
                    writer.Write(json);
                }
            }
        }

        private T ReadJson<T>(HttpWebRequest request)
        {
            using (HttpWebResponse response = GetResponse(request))
            using (Stream responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                    var json = reader.ReadToEnd();
                    // The response is fully read and disposed before the deserialized object is
                    // returned.
                    return JsonConvert.DeserializeObject<T>(json);
                }
        }

        /// <summary>
        /// The response object is not disposed here; closing the returned stream is left to the
        /// caller.
        /// </summary>
        private Stream GetStream(HttpWebRequest request)
        {
            return GetResponse(request).GetResponseStream();
        }

        private XmlDocument GetXmlDocument(HttpWebRequest request)
        {
            using (Stream stream = GetStream(request))
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(stream);
                return xmlDocument;

            }
        }

        private WebStream DownloadStream(HttpWebRequest request, ProgressHandler progressHandler)
        {
            HttpWebResponse response = GetResponse(request);
            // HttpWebResponse reports -1 here when the server sends no Content-Length, and that
            // value is passed on to the WebStream.
            var length = response.ContentLength;
            // The response is left open because the WebStream wraps its stream; the caller owns it
            // from here.
            var webStream = new WebStream(response.GetResponseStream(), length);
            RegisterWebStreamEvents(webStream, progressHandler);
            return webStream;
        }

        private void SendXmlRequest(HttpWebRequest request, XmlDocument userInfoXmlDocument)
        {
            try
            {
                using (Stream requestStream = request.GetRequestStream())
                {
                    userInfoXmlDocument.Save(requestStream);
                }
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot set user info report");
                throw;
            }
        }

        /// <summary>
        /// Posts the hashes as raw concatenated bytes, since BinaryWriter.Write(byte[]) adds no
        /// length prefix: three 20-byte hashes give a 60-byte body. On 202 Accepted it waits 15
        /// seconds in CheckStopEvents and then sends everything again.
        /// </summary>
        private HttpWebRequest GetHashRequestAsync(IProcessControl processControl, IEnumerable<byte[]> hashes, RequestDefinition definition, params object[] args)
        {
            bool shouldRetry;
            HttpWebRequest request;
            do
            {
                shouldRetry = false;
                // Each attempt builds a fresh request, and hashes is enumerated again each time,
                // so it must yield the same items on every pass.
                request = GetRequest(definition, args);
                using (Stream requestStream = request.GetRequestStream())
                using (var writer = new BinaryWriter(requestStream))
                {
                    foreach (var hash in hashes)
                    {
                        writer.Write(hash);
                    }
                    writer.Flush();
                }
                // The status decides the loop: 202 Accepted retries, any other success ends it and
                // returns the request for the caller to read. Error statuses throw WebException
                // from GetResponse, which leaves the loop.
                HttpStatusCode status = GetResponse(request).StatusCode;
                if (status == HttpStatusCode.Accepted)
                {
                    _logger.WarnFormat("Server not ready, waiting for {0}s", 15);
                    // The 15000 ms wait matches the 15 s in the log line, and it runs through
                    // CheckStopEvents.
                    processControl.CheckStopEvents(15000);
                    shouldRetry = true;
                }
            }
            while (shouldRetry);
            return request;
        }

        private HttpWebRequest GetRequest(RequestDefinition definition, params object[] args)
        {
            // PathTemplate is a composite format string whose placeholders are filled from args in
            // order; a template slot {0} given 42 becomes "42".
            string path = string.Format(definition.PathTemplate, args);
            // ServerUrl and the path are joined by plain concatenation, so the separating slash
            // must come from one of them.
            UriBuilderEx uriBuilder = new UriBuilderEx(ServerUrl + path);
            foreach (var additionalParameter in definition.ExtraParameters)
            {
                uriBuilder.QueryParameters.Add(additionalParameter.Key, additionalParameter.Value);
            }
            // When a proxy is configured, the scheme is forced to https whatever ServerUrl says.
            if (Proxy != null)
                uriBuilder.Scheme = "https";

            var request = (HttpWebRequest)WebRequest.Create(uriBuilder.Uri);
            request.Method = definition.Method;
            // Optional settings from the definition are applied only when set; unset ones keep the
            // HttpWebRequest defaults.
            if (definition.Timeout != null)
            {
                request.Timeout = definition.Timeout.Value;
            }
            if (definition.ReadWriteTimeout != null)
                request.ReadWriteTimeout = definition.ReadWriteTimeout.Value;
            if (definition.ContentType != null)
                request.ContentType = definition.ContentType;
            if (definition.Accept != null)
                request.Accept = definition.Accept;
            if (definition.AllowWriteStreamBuffering != null)
                request.AllowWriteStreamBuffering = definition.AllowWriteStreamBuffering.Value;
            if (definition.SendChunked != null)
                request.SendChunked = definition.SendChunked.Value;
            // Fixed headers from the definition are added before the authentication headers below.
            foreach (var header in definition.Headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }

            // The identity is "UserName@UserWorkspace", for example "user@base".
            request.Credentials = new NetworkCredential(UserName + "@" + UserWorkspace, UserPassword);
            // The Authorization header is computed and added up front, so credentials go with the
            // first request rather than only after a 401 challenge.
            var authorization = Utf8AuthenticationModule.GetAuthorization(request, request.Credentials);
            request.Headers.Add(HttpRequestHeader.Authorization, authorization.Message);
            request.Headers["X-SoftVersion"] = SoftwareVersion;

            if (Proxy != null)
                request.Proxy = Proxy;

            // Each request gets its own container seeded from _cookies; new cookies flow back only
            // through GetResponse.
            request.CookieContainer = new CookieContainer();

            if (_cookies != null && _cookies.Count > 0)
            {
                request.CookieContainer.Add(_cookies);
            }
            // Gives a user agent of the form "ProductName/version.revision.build (OS version
            // string)".
            request.UserAgent = $"{ProductName}/" +
                                $"{SoftwareInfo.SoftwareVersion}." +
                                $"{SoftwareInfo.SoftwareRevision}." +
                                $"{SoftwareInfo.SoftwareBuild} " +
                                $"({Environment.OSVersion.VersionString})";

            // The Accept-language header is sent only when Language is set.
            if (!string.IsNullOrEmpty(Language))
                request.Headers.Add("Accept-language", Language);
            return request;
        }

        private HttpWebResponse GetResponse(HttpWebRequest request)
        {
            // A POST whose length was never set and that is not chunked gets an explicit length of
            // 0.
            if (request.Method == "POST" && request.ContentLength == -1 && !request.SendChunked)
            {
                request.ContentLength = 0;
            }
            var stopwatch = Stopwatch.StartNew();
            // HTTP error statuses throw WebException here, so their cookies are never stored.
            var response = (HttpWebResponse)request.GetResponse();
            // Every cookie from a successful response is added to the shared collection, which all
            // later requests from this instance replay.
            if (response.Cookies.Count > 0)
            {
                if (_cookies == null)
                    _cookies = new CookieCollection();
                foreach (Cookie respCookie in response.Cookies)
                {
                    if (respCookie != null)
                    {
                        _cookies.Add(respCookie);
                    }
                }
            }
            // A static test switch: the request still completes and its cookies are kept, then
            // MaintenanceException is thrown for every call on every instance.
            if (IsMaintenance)
                throw new MaintenanceException("Maintenance test");
            return response;
        }

        private void DownloadSnapshot(HttpWebRequest request, string dbPathTemp)
        {
            // Every entry of the archive is appended, in archive order, into one file created or
            // truncated at dbPathTemp, using a 2048-byte copy buffer.
            using (var zipFile = new ZipArchive(GetStream(request), ZipArchiveMode.Read))
                using (var fileExtracted = new FileStream(dbPathTemp, FileMode.Create, FileAccess.ReadWrite))
                    foreach (ZipArchiveEntry entry in zipFile.Entries)
                    using (Stream snapshotUncomp = entry.Open())
                        snapshotUncomp.CopyTo(fileExtracted, 2048);
        }

        /// <summary>
        /// Hooks a download into onStopRead and progress reporting; UnregisterWebStreamEvents is
        /// its exact reverse.
        /// </summary>
        private void RegisterWebStreamEvents(WebStream webStream, ProgressHandler progressHandler)
        {
            onStopRead += webStream.HttpProtocolProvider_onStopRead;
            webStream.OnReadProgress += progressHandler;
        }

        private void UnregisterWebStreamEvents(WebStream webStream, ProgressHandler progressHandler)
        {
            onStopRead -= webStream.HttpProtocolProvider_onStopRead;
            webStream.OnReadProgress -= progressHandler;
        }

        #endregion

        #region Private members

        /// <summary>
        /// For a null or empty fileName, returns only the directory with EnsureEndsWith applied.
        /// </summary>
        private static string CombinePaths(string directory, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return directory.EnsureEndsWith(Path.DirectorySeparatorChar);
            return directory.EnsureEndsWith(Path.DirectorySeparatorChar) + fileName;
        }

        private void ProcessException(Exception ex, string format, params object[] args)
        {
            // Logs the server's error message when one can be extracted, otherwise the message
            // with the full exception, then tries to map the failure.
            JumboExceptionType encapulatingJumboExceptionType = JumboExceptionType.FromException(ex);
            if (encapulatingJumboExceptionType != null)
                _logger.ErrorFormat("{0} ({1})", string.Format(format, args), encapulatingJumboExceptionType.ErrorMessage);
            else
                _logger.Error(string.Format(format, args), ex);
            var webException = ex as WebException;
            if (webException != null)
            {
                // The status is stored in the exception's Data so handlers further up can read it
                // even when the original exception is rethrown.
                webException.Data["Exception status"] = webException.Status;
                var response = webException.Response as HttpWebResponse;
                // Connection-level failures, as judged by IsWebExceptionLostStatus, become
                // CommunicationLostException before the response is looked at.
                if (ExceptionDefinition.IsWebExceptionLostStatus(webException.Status))
                    throw new CommunicationLostException(ex);

                if (response != null)
                {
                    webException.Data["Response status code"] = response.StatusCode;
                    JumboExceptionType jumboException = JumboExceptionType.FromException(ex);
                    webException.Data["JumboException"] = jumboException;
                    // The maintenance error code takes precedence over the HTTP status mapping
                    // below.
                    if (jumboException != null && jumboException.ErrorCode == ServerError.IN_MAINTENANCE)
                        throw new MaintenanceException(jumboException.ErrorMessage);
                    // 408, 504 and 503 mean lost communication, 401 means authentication, 410
                    // means no update available, and 403 or the nonstandard 450 mean a suspended
                    // account. Other statuses fall through.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.RequestTimeout:
                        case HttpStatusCode.GatewayTimeout:
                            throw new CommunicationLostException();
                        case HttpStatusCode.Unauthorized:
                            throw (new AuthenticationException());
                        case HttpStatusCode.Gone:
                            throw new UpdateNotAvailableException();
                        case HttpStatusCode.ServiceUnavailable:
                            throw new CommunicationLostException(ex);
                        case HttpStatusCode.Forbidden:
                        case (HttpStatusCode)450:
                            throw new SuspendedAccountException();
                    }
                }
            }
            // A SocketException found by IsCausedBy also counts as lost communication. If nothing
            // matched, the method returns and the caller rethrows the original.
            if (ex.IsCausedBy<SocketException>())
                throw new CommunicationLostException(ex);
        }

        /// <summary>
        /// True only for a WebException that carries an HTTP response with status 404.
        /// </summary>
        private bool HttpNotFound(Exception ex)
        {
            WebException webException = ex as WebException;
            return webException != null && webException.Response != null &&
                   ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.NotFound;
        }

        #endregion
        /// <summary>
        /// Send on or several alert to a Savesetid on the server
        /// </summary>
        /// <param name="savesetId">Saveset id</param>
        /// <param name="alertInfo">list alert issue in the last backup</param>
        public void SendAlerts(long savesetId, string reportUID, AlertInfo alertInfo)
        {
            try
            {
                // Sent under the save set id and the report UID.
                HttpWebRequest request = GetRequest(Requests.AlertSaveset, savesetId, reportUID);
                WriteJson(request, alertInfo);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send AlertSaveset for savesetid {0}", savesetId);
                throw;
            }
        }
        /// <summary>
        /// Send GUI log file to server
        /// </summary>
        public void SendUserLog(Stream logStream)
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.HistoryLog, ComputerId);
                long length = logStream.Length;
                // Same length-first, unbuffered upload as SendLog, under the computer's history
                // log path.
                request.ContentLength = length;
                WriteStream(request, length, logStream, null);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send user log for computer id {0}", ComputerId);
                throw;
            }
        }

        /// <summary>
        /// Get list of all computer registered for this login
        /// </summary>
        /// <returns>List computer</returns>
        public IList<ComputerElement> GetListComputers()
        {
            try
            {
                HttpWebRequest request = GetRequest(Requests.ListComputers);
                return ReadJson<IList<ComputerElement>>(request);
            }
            catch (Exception ex)
            {
                // A 404 returns null rather than an empty list.
                if (HttpNotFound(ex)) return null;
                ProcessException(ex, "Cannot get computer list");
                throw;
            }
        }

        public void SaveLastGoodConfiguration()
        {
            try
            {
                // Body-less call; if it is a POST, GetResponse sets its length to 0.
                var request = GetRequest(Requests.SaveLastGoodConfiguration, ComputerId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send last good configuration");
                throw;
            }
        }

        public void SaveDiagnosticTestReport(string xmlReport)
        {
            try
            {
                var request = GetRequest(Requests.SaveCompatibilityResult, ComputerId);
                // Encoding.GetBytes writes no BOM, so the body is the bare UTF-8 of the XML text.
                var xmlContent = Encoding.UTF8.GetBytes(xmlReport);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(xmlContent, 0, xmlContent.GetLength(0));
                }
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot save diagnostic report");
                throw;
            }
        }

        public void AttachSaveSetToComputer(long saveSetId)
        {
            try
            {
                var request = GetRequest(Requests.AttachSaveSetToComputer, ComputerId, saveSetId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                // Placeholders are reordered, so the saveset id prints first and the computer id
                // second.
                ProcessException(ex, "Cannot attach saveset {1} to computer {0}", ComputerId, saveSetId);
                throw;
            }
        }

        public SoftwareConfig GetSoftwareConfiguration()
        {
            try
            {
                var request = GetRequest(Requests.SoftwareConfig, UserWorkspace);
                // Makes the request anonymous by dropping the credentials and the Authorization
                // header GetRequest added. Cookies, X-SoftVersion and the workspace in the path
                // remain.
                request.Credentials = null;
                request.Headers.Remove(HttpRequestHeader.Authorization);
                return ReadJson<SoftwareConfig>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get software configuration");
                throw;
            }
        }

        public void SendUsnAlert(string uuid)
        {
            try
            {
                // uuid is the only path argument; the answer is drained and ignored.
                var request = GetRequest(Requests.SendUsnAlert, uuid);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send USN alert {0}", uuid);
                throw;
            }
        }
        public void SendMigrationFile(Stream logStream, string remoteName)
        {
            // Any exception is swallowed without logging, so this method returns normally whether
            // or not the upload succeeded.
            try
            {
                var request = GetRequest(Requests.SendMigrationLog, remoteName);
                long length = logStream.Length;
                request.ContentLength = length;
                WriteStream(request, length, logStream, null);
                SendRequest(request);
            }
            catch { }
        }

        public void SyncErrorReport(long savesetId, Guid taskId, string syncUid,
            StreamReader beginReport, StreamReader errorReport, Stream reportDetail)
        {
            try
            {
                // Rewinds the base streams so the full JSON documents are sent even if these
                // readers were read before.
                beginReport.BaseStream.Position = 0;
                errorReport.BaseStream.Position = 0;
                // Path arguments are ordered savesetId, syncUid, taskId, unlike the backup
                // endpoints, which take saveSetId, taskId, uuid.
                var request = GetRequest(Requests.ScheduleSyncErrorReport, savesetId,
                    syncUid, taskId);
                var stream = new MultipartWebStream(request, Kbps * 1024);

                stream.WritePart(null, "dtoBegin", beginReport.BaseStream, "application/json");
                stream.WritePart(null, "dtoEndError", errorReport.BaseStream, "application/json");
                // Part order is dtoBegin, dtoEndError, reportdetails, with no progress reporting.
                stream.WriteLastPart(null, "reportdetails", reportDetail, "application/octet-stream", null, null, "reportdetails");
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot synchronise error report for saveset with id {0}", savesetId);
                throw;
            }
        }

        public SnapshotCreationInfo SyncSnapshot(
            long savesetId, Guid taskId, string syncUid,
            StreamReader dtoSchedule, StreamReader beginReport, StreamReader endReport,
            Stream dbSnapshot, Stream dbReportport, ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.ScheduleSyncSnapshot, savesetId, syncUid, taskId);
                // All three JSON streams are rewound; the binary streams are sent from their
                // current positions.
                dtoSchedule.BaseStream.Position = 0;
                beginReport.BaseStream.Position = 0;
                endReport.BaseStream.Position = 0;
                var stream = new MultipartWebStream(request, Kbps * 1024);

                stream.WritePart(null, "schedule", dtoSchedule.BaseStream, "application/json");
                stream.WritePart(null, "dtoBegin", beginReport.BaseStream, "application/json");
                stream.WritePart(null, "dtoEnd", endReport.BaseStream, "application/json");
                // The snapshot and report parts share progressHandler, as in SendSnapshot.
                stream.WritePart(null, "snapshot", dbSnapshot, "application/octet-stream", progressHandler, null, "snapshot");
                stream.WriteLastPart(null, "reportdetails", dbReportport, "application/octet-stream", progressHandler, null, "reportdetails");
                return ReadJson<SnapshotCreationInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot Sync {0} snapshot for saveset with id {1}", syncUid, savesetId);
                throw;
            }
        }

        public void SyncRestorationReport(long savesetId, string syncUid,
            StreamReader beginReport, StreamReader endReport, Stream dbReport, ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.SyncRestorationReport, savesetId, syncUid);
                // Both report readers are rewound before their base streams become the first two
                // parts.
                beginReport.BaseStream.Position = 0;
                endReport.BaseStream.Position = 0;
                var stream = new MultipartWebStream(request, Kbps * 1024);

                stream.WritePart(null, "dtoBegin", beginReport.BaseStream, "application/json");
                stream.WritePart(null, "dtoEnd", endReport.BaseStream, "application/json");
                stream.WriteLastPart(null, "reportdetails", dbReport, "application/octet-stream", progressHandler, null, "reportdetails");
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot sync restoration report for saveset with id {0}", savesetId);
                throw;
            }
        }

        public void SyncSequences(long savesetId, string syncUid, Stream header, Stream content,
            IProcessControl processControl, ProgressHandler progressHandler)
        {
            try
            {
                // Same multipart layout as SendSequences, addressed by save set and sync id.
                var request = GetRequest(Requests.SyncBackupSequence, savesetId, syncUid);
                var stream = new MultipartWebStream(request, Kbps * 1024);
                stream.WritePart(processControl, "header", header, "binary/octet-stream");
                stream.WriteLastPart(processControl, "content", content, "binary/octet-stream", progressHandler);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(
                    ex,
                    "Cannot synchronise sequences frame (content size {0}, saveset {1})",
                    content.Length,
                    savesetId);
                throw;
            }
        }

        public void SyncBlocks(long savesetId, string syncUid, Stream header, Stream content,
            IProcessControl processControl, ProgressHandler progressHandler)
        {
            try
            {
                // Same multipart layout as SendBlocks, addressed by save set and sync id.
                var request = GetRequest(Requests.SyncBackupBlocks, savesetId, syncUid); ;
                var stream = new MultipartWebStream(request, Kbps * 1024);
                stream.WritePart(processControl, "header", header, "binary/octet-stream");
                stream.WriteLastPart(processControl, "content", content, "binary/octet-stream", progressHandler);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(
                    ex,
                    "Cannot synchronise blocks frame (content size {0}, saveset {1}",
                    content.Length,
                    savesetId);
                throw;
            }
        }

        public void SyncLog(long savesetId, string syncUid, Stream log, string time, ProgressHandler onSendFile)
        {
            try
            {
                // Same 14-digit default time stamp as SendLog.
                if (string.IsNullOrEmpty(time)) time = TimeService.Now.ToString("yyyMMddHHmmss");
                var request = GetRequest(Requests.SyncLog, savesetId, syncUid, time); ;
                long length = log.Length;
                request.ContentLength = length;
                // onSendFile receives write progress through the WebStream used by WriteStream.
                WriteStream(request, length, log, onSendFile);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot synchronise log file for savesetid {0}", savesetId);
                throw;
            }
        }

        public void SyncBegin(long saveSetId, string syncUid, StreamReader dtoStream)
        {
            try
            {
                // The dto is sent from the reader's current position; nothing is rewound here,
                // unlike the multipart sync calls.
                HttpWebRequest request = GetRequest(Requests.SyncBegin, saveSetId, syncUid);
                WriteStream(request, dtoStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot begin synchronisation of disconnected saveset '{0}' ", saveSetId);
                throw;
            }
        }
        /// <summary>
        /// Fin de la synchronisation et envoi du rapport associé
        /// </summary>
        public void SyncEnd(long saveSetId, string syncUid, StreamReader dtoStream)
        {
            try
            {
                // The dto is sent from the reader's current position, as in SyncBegin.
                HttpWebRequest request = GetRequest(Requests.SyncEnd, saveSetId, syncUid);
                WriteStream(request, dtoStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot end synchronisation of disconnected saveset '{0}' ", saveSetId);
                throw;
            }
        }

        public StorageInfo DeleteSnapshot(long saveSetId, long snapshotId, Guid taskId)
        {
            try
            {
                // Path arguments are ordered saveSetId, taskId, snapshotId. The answer is the
                // StorageInfo the server returns after the deletion.
                HttpWebRequest request = GetRequest(Requests.DeleteSnapshot, saveSetId, taskId, snapshotId);
                return ReadJson<StorageInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, $"Cannot delete snapshot '{snapshotId}' for saveset '{saveSetId}' and task {taskId}");
                throw;
            }
        }

        public StorageInfo DeleteScheduledTask(long saveSetId, List<Guid> taskIdsList)
        {
            try
            {
                // Joins the ids with commas: the fold builds ",a,b" and trimming gives "a,b". An
                // empty list gives "", and a single id has no comma.
                string taskIdsStr = taskIdsList.Aggregate(string.Empty,
                    (current, id) => $"{current},{id}").TrimStart(',').TrimEnd(',');

                HttpWebRequest request = GetRequest(Requests.DeleteScheduleTask, saveSetId, taskIdsStr);
                return ReadJson<StorageInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, $"Cannot delete Scheduled task '{taskIdsList}' for saveset '{saveSetId}'");
                throw;
            }
        }

        /// <summary>
        /// Get a Bread Action from the server.
        /// </summary>
        /// <returns>a Bread action to process</returns>
        public BreadAction GetNextBeadAction()
        {
            try
            {
                // Each call fetches a single action.
                var request = GetRequest(Requests.GetBreadAction);
                return ReadJson<BreadAction>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get Bread Action from server");
                throw;
            }
        }

        /// <summary>
        /// Update the state of a Bread Action on the server.
        /// </summary>
        /// <param name="actionId">action id given by server</param>
        /// <param name="state">state of the action now</param>
        public void UpdateBreadAction(long actionId, BreadActionState state)
        {
            // The API string is used both in the request path and in the log message.
            var stateApi = state.ToEnumString();
            // This is checked to alert programmer in a futur change if no mapping is wrote in the enum
            BreadActionState checkState = stateApi.ToEnum<BreadActionState>();
            // The conversions above run outside the try block, so anything they raise bypasses
            // ProcessException.
            try
            {
                var request = GetRequest(Requests.UpdateBreadAction, actionId, stateApi);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot update Bread Request id={0} state={1}", actionId, stateApi);
                throw;
            }
        }

    }
}
