/*
 * Client side of a REST backup service. Each public operation builds an HttpWebRequest through
 * GetRequest and may write a JSON, raw or multipart body. It then completes the request with
 * SendRequest, ReadJson, GetStream or DownloadStream, all of which go through GetResponse.
 * Failures are logged and, where possible, translated by ProcessException into domain exceptions;
 * otherwise the caller rethrows the original. Instance state shared across calls holds session
 * cookies, an upload speed limit with a daily time window, and stop events that let backup, sync
 * and restore demands abort a transfer in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Utils;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using Unity;

namespace GarraLia.Communication.Protocols
{
    /// <summary>
    /// HTTP/REST Implementation of Protocol
    /// </summary>
    public class HttpProtocolProvider : IHttpProtocolProvider
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Version plus revision, built once in the constructor and sent on every request as the
        /// X-SoftVersion header.
        /// </summary>
        private readonly string _softwareVersion;
        /// <summary>
        /// Cookies gathered from responses by GetResponse and copied into each new request by
        /// GetRequest, so a server session carries across calls. Stays null until the first
        /// response that sets a cookie; ResetConnection sets it back to null.
        /// </summary>
        private CookieCollection _cookies;
        /// <summary>
        /// Raw limit as stored by SetLimitSpeed, -1 until then. It is read only through the Kbps
        /// property, which applies the time window.
        /// </summary>
        private long _kbps = -1;
        /// <summary>
        /// Optional daily window for the speed limit. A null start is treated as midnight and a
        /// null end as the end of the day; see Kbps.
        /// </summary>
        private TimeSpan? _speedLimitStart;
        private TimeSpan? _speedLimitEnd;
        /// <summary>
        /// Sent as the X-Client-Id header and used as the first part of the User-Agent built in
        /// GetRequest.
        /// </summary>
        private string _productName = "GarroTia";
        /// <summary>
        /// When set, GetRequest uses it instead of the preferences' user URI as the base address.
        /// PingServer builds its URI separately and does not read it.
        /// </summary>
        private string _testUri;
        /// <summary>
        /// Backing field for ComputerId, which fills the path of every computer-scoped request,
        /// from system info to saveset lists and control station checks.
        /// </summary>
        private string _computerId;
        /// <summary>
        /// Static, so it applies to every instance in the process. While true, GetResponse throws
        /// MaintenanceException after each response, whatever its status.
        /// </summary>
        public static bool IsMaintenance = false;

        /// <summary>
        /// Raised by HandleRestoreStopDemand. Download streams returned by DownloadStream subscribe
        /// to it, so a restore stop demand interrupts reading.
        /// </summary>
        internal event EventHandler onStopRead;
        /// <summary>
        /// Raised by the backup and sync stop demands. WriteStream subscribes the active upload's
        /// Stop handler only while the write runs.
        /// </summary>
        public event EventHandler onStopWrite;

        /// <summary>
        /// Resolved from the container on every access, so Container must be injected before any
        /// authenticated request is built.
        /// </summary>
        public IServicePlatformFactory PlatformFactory => Container.Resolve<IServicePlatformFactory>();

        /// <summary>
        /// Set by property injection. PlatformFactory and Preferences resolve through it on each
        /// access.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Resolved on every access. GetRequest reads the user URI, access token and language from
        /// its LocalPref.
        /// </summary>
        public IPreferencesManager Preferences => Container.Resolve<IPreferencesManager>();

        /// <summary>
        /// Redirects every request built by GetRequest to another base address. Call it before
        /// issuing requests; it does not affect PingServer.
        /// </summary>
        public void SetUnitTestUri(string uri)
        {
            _testUri = uri;
        }

        public HttpProtocolProvider(IUnityContainer container)
        {
            _softwareVersion = $"{SoftwareInfo.SoftwareVersion}.{SoftwareInfo.SoftwareRevision}";
            // ServicePointManager settings are static and affect every HTTP connection in the
            // process. They remove the per-host connection cap and restrict new connections to TLS
            // 1.2.
            ServicePointManager.DefaultConnectionLimit = Int32.MaxValue;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// When non-null, GetRequest assigns it to each request and also forces the https scheme on
        /// the built URI.
        /// </summary>
        public IWebProxy Proxy { get; set; }

        public string ComputerId
        {
            get => _computerId;
            set => _computerId = value;
        }

        /// <summary>
        /// Returns the stored limit only while the current time of day lies inside the window,
        /// otherwise -1. Example: limit 512 with a window of 08:00 to 18:00 gives 512 at 12:00 and
        /// -1 at 20:00. The test does not wrap past midnight, so a window of 22:00 to 06:00 never
        /// matches and always yields -1. Callers multiply the result by 1024 before handing it to
        /// the stream writers, so -1 becomes -1024.
        /// </summary>
        private long Kbps
        {
            get
            {
                var start = _speedLimitStart ?? TimeSpan.Zero; 
                var end = _speedLimitEnd ?? TimeSpan.MaxValue; 
                var now = TimeService.Now.TimeOfDay;
                return
                    start <= now && now <= end
                        ? _kbps
                        : -1;
            }
        }

        /// <summary>
        /// Returns this same object, so callers asking for a non-proxy instance get the one already
        /// in use with the same cookies and limits.
        /// </summary>
        public IHttpProtocolProvider NonProxyInstance => this;

        public string ProductName
        {
            get => _productName;
            set => _productName = value;
        }

        /// <summary>
        /// Stores the values without validation; the window is evaluated at each read of Kbps. Each
        /// upload samples Kbps once when its writer is created, so a change affects the next
        /// transfer, not one already running.
        /// </summary>
        public void SetLimitSpeed(long kbps, TimeSpan? start, TimeSpan? end)
        {
            _kbps = kbps;
            _speedLimitStart = start;
            _speedLimitEnd = end;
        }

        /// <summary>
        /// Backup and sync stop demands both raise onStopWrite because both upload. A restore stop
        /// raises onStopRead instead.
        /// </summary>
        public void HandleBackupStopDemand(object sender, EventArgs e)
        {
            onStopWrite?.Invoke(sender, e);
        }

        public void HandleRestoreStopDemand(object sender, EventArgs e)
        {
            onStopRead?.Invoke(sender, e);
        }

        public void HandleSyncStopDemand(object sender, EventArgs e)
        {
            onStopWrite?.Invoke(sender, e);
        }


        /// <summary>
        /// Completes a request whose answer body is not needed. GetResponse sends it and throws
        /// WebException on an error status. The body is then read to the end and discarded before
        /// the response is disposed. A response without a body stream returns at once.
        /// </summary>
        private void SendRequest(HttpWebRequest request)
        {
            using (var response = GetResponse(request))
            {
                using (var inputStream = response.GetResponseStream())
                {
                    if (inputStream == null)
                        return;

                    using (var sr = new StreamReader(inputStream))
                    {
                        sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// Picks the channel in a fixed order: offline backup first, then disconnected mode, then
        /// local storage, then the online server. Disconnected mode requires a disconnectable
        /// professional saveset, a failed ping and a non-empty last snapshot hash for the
        /// schedule's task. Because of the hash condition, a first backup is never run
        /// disconnected.
        /// </summary>
        public IBackupCommProvider CreateBackupProvider(IHttpProtocolProvider proxyProvider, ISaveSet saveSet, IUnityContainer container, ScheduleInfo schedule)
        {
            IBackupCommProvider commProvider;
            if (saveSet.IsBackupOffline)
            {
                // Offline backups write into the directory BackupOfflineHelper returns for this
                // saveset id.
                string localDirectory = container.Resolve<BackupOfflineHelper>().GetBackupOfflineDirectory(saveSet.SaveSetID);
                commProvider = new BackupOfflineCommProvider(proxyProvider, saveSet, container, localDirectory, schedule);
                _logger.Info("Offline backup communication provider created");
            }
            else
            {
                // Fetched before the condition is tested, even when the saveset is not
                // disconnectable. A null or empty hash means there is no earlier backup for this
                // task.
                var hash = saveSet.GetLastSnapshotHash(schedule.TaskId);
                // IsDisconnected sends a live ping. Because of short-circuiting, it is only
                // evaluated for disconnectable savesets.
                if (saveSet.IsDisconnectable
                    && IsDisconnected
                    && saveSet.SaveSetType == SaveSetType.Professional
                    //Backup disconnected is allowed if a first backup was already done.
                    && !string.IsNullOrEmpty(hash))
                {
                    // The last argument tells the disconnected provider whether a synchronisation
                    // is currently in progress for this saveset.
                    commProvider = new BackupDisconnectedCommProvider(saveSet.SaveSetElement, container, saveSet.DisconnectedStoragePath, schedule, saveSet.SynchronizationState == SynchronizationState.InProgress);
                    _logger.Info("Disconnected backup communication provider created");
                }
                else if (saveSet.StorageType == SaveSetStorageType.Local)
                {
                    // Example: LocalStoragePath D:\Store with id 42 gives D:\Store\local\42 on
                    // Windows. The sync and restore factories build the same layout, so all three
                    // share one folder per saveset.
                    string localDirectory = Path.Combine(saveSet.LocalStoragePath, "local", $"{saveSet.SaveSetID}");
                    commProvider = new BackupLocalCommProvider(proxyProvider, saveSet, container, localDirectory, schedule);
                    _logger.Info("Local backup communication provider created");
                }
                else
                {
                    commProvider = new BackupCommProvider(proxyProvider, saveSet, container, schedule);
                    _logger.Info("Online backup communication provider created");
                }
            }
            return commProvider;
        }

        /// <summary>
        /// Returns null unless the saveset is disconnectable and professional and the server
        /// answers a ping. Callers must handle null as meaning no synchronisation channel.
        /// Local-storage savesets get a local sync channel in the same local directory layout as
        /// backups; the rest get the online channel.
        /// </summary>
        public ISyncCommProvider CreateSynchronisationProvider(
            IHttpProtocolProvider proxyProvider, 
            ISaveSet saveSet,
            IUnityContainer container, 
            ScheduleInfo schedule)
        {
            ISyncCommProvider commProvider = null;
            if (saveSet.IsDisconnectable
                && !IsDisconnected //Not disconnected
                && saveSet.SaveSetType == SaveSetType.Professional)
            {

                if (saveSet.StorageType == SaveSetStorageType.Local)
                {
                    string localDirectory = Path.Combine(saveSet.LocalStoragePath, "local", $"{saveSet.SaveSetID}");
                    commProvider = new SyncLocalCommProvider(proxyProvider, saveSet, container, localDirectory, schedule);
                    _logger.Info("Local synchronisation communication provider created");
                }
                else if (saveSet.SaveSetType == SaveSetType.Professional)
                {
                    commProvider = new SyncCommProvider(proxyProvider, saveSet, container, schedule);
                    _logger.Info("Online synchronisation communication provider created");
                }
            }
            return commProvider;
        }

        /// <summary>
        /// Every read sends a backup no-op request. Any exception counts as disconnected, including
        /// those translated by ProcessException. Two reads can disagree, and each costs a network
        /// round trip.
        /// </summary>
        public bool IsDisconnected
        {
            get
            {
                try
                {
                    PingServer(true);
                    return false;
                }
                catch (Exception)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Create restore communication provider depending on the enabled options.
        /// </summary>
        public IRestoreCommProvider CreateRestoreProvider(
            IHttpProtocolProvider proxyProvider, 
            IUnityContainer container, 
            SaveSetElement saveSet, 
            string localStoragePath,
            bool isRestoreOffline, 
            bool isDisconnected, 
            string disconnectedStoragePath)
        {
            // Precedence is offline restore, then disconnected mode for professional savesets,
            // then local storage, then online. Unlike the backup factory, disconnection is taken
            // from the isDisconnected argument, not from a ping.
            IRestoreCommProvider commProvider;
            if (isRestoreOffline)
            {
                // The offline restore directory is derived from the caller's localStoragePath
                // together with the saveset id.
                string localDirectory = container.Resolve<BackupOfflineHelper>().GetRestoreOfflineSaveSetDirectory(localStoragePath, saveSet.Id);
                // Offline and local restores read FrameFormatVersion from saveSet.Config, so
                // Config must be set for those branches.
                commProvider = new RestoreOfflineCommProvider(saveSet.Name, proxyProvider, saveSet.Id, container, localDirectory, saveSet.Config.FrameFormatVersion);
                _logger.Info("Offline restore communication provider created");
            }
            else if (isDisconnected && saveSet.SaveSetType == SaveSetType.Professional)
            {
                commProvider = new RestoreDisconnectedCommProvider(saveSet, container, disconnectedStoragePath);
                _logger.Info("Disconnected restore communication provider created");
            }
            else if (saveSet.StorageType == SaveSetStorageType.Local)
            {
                string localDirectory = Path.Combine(localStoragePath, "local", $"{saveSet.Id}");
                commProvider = new RestoreLocalCommProvider(
                    saveSet.Name, 
                    proxyProvider, 
                    saveSet.Id, 
                    container, 
                    localDirectory, 
                    saveSet.Config.FrameFormatVersion
                    );
                _logger.Info("Local restore communication provider created");

            }
            else
            {
                commProvider = new RestoreCommProvider(saveSet.Name, proxyProvider, saveSet.Id, container);
                _logger.Info("Online restore communication provider created");

            }
            return commProvider;

        }

        /// <summary>
        /// Set the encryption mode for the user info
        /// </summary>
        /// <param name="encryption">encryption mode and its parameters</param>
        public void SetUserInfoEncryption(Encryption encryption)
        {
            try
            {
                // The JSON body must be written before SendRequest, because GetResponse completes
                // the request and an HttpWebRequest body cannot be written after that.
                var request = GetRequest(Requests.SetUserInfoEncryption);
                WriteJson(request, encryption);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                // If ProcessException recognises the failure it throws a translated exception.
                // Otherwise execution returns here and the original is rethrown with its stack
                // intact. Every method below follows this pattern.
                ProcessException(ex, "Cannot set encryption info");
                throw;
            }
        }

        /// <summary>
        /// Migrate encrypted fields
        /// </summary>
        public void MigrateUserInfoEncryption()
        {
            try
            {
                var request = GetRequest(Requests.MigrateUserInfoEncryption);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot migrate encryption info");
                throw;
            }
        }

        private UserDetail GetUserDetail()
        {
            try
            {
                var request = GetRequest(Requests.GetUserDetail);
                return ReadJson<UserDetail>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get user detail");
                throw;
            }
        }

        private UserProfileAccess GetUserProfileAccess()
        {
            try
            {
                // Only the Admin profile is queried; its access settings become
                // UserInfo.UserProfile.
                var request = GetRequest(Requests.GetUserProfile, UserProfile.Admin);
                return ReadJson<UserProfileAccess>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get user profile access");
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

        public Storage GetUserInfoStorage()
        {
            try
            {
                var request = GetRequest(Requests.GetUserInfoStorage);
                return ReadJson<Storage>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get storage info");
                throw;
            }
        }


        public ReportAlert GetUserInfoReportAlert()
        {
            try
            {
                var request = GetRequest(Requests.GetUserInfoReportAlert);
                return ReadJson<ReportAlert>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get report alert info");
                throw;
            }
        }

        public DateTime GetUserInfoSubscriptionEndDate()
        {
            try
            {
                var request = GetRequest(Requests.GetUserInfoSubscriptionEndDate);
                using (var response = GetResponse(request))
                {
                    using (var stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var json = reader.ReadToEnd();
                            // The body must be a bare integer of Java-style milliseconds.
                            // long.Parse throws FormatException on anything else; ProcessException
                            // does not translate that, so it is rethrown as is.
                            return long.Parse(json).FromJavaMilliseconds();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get subscription info");
                throw;
            }
        }

        /// <summary>
        /// Make user to reinit password
        /// </summary>
        public void ResetPassword()
        {
            try
            {
                var request = GetRequest(Requests.ResetPassword);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send mail for reinit password");
                throw;
            }
        }

        public IUserInfo GetUserInfo()
        {
            try
            {
                // Six sequential requests: the first failure aborts the rest, and no partial
                // UserInfo is returned. Each inner call has already logged and translated its
                // failure, so this catch logs a second time and usually sees the translated
                // exception.
                return new UserInfo()
                {
                    UserDetail = GetUserDetail(),
                    UserProfile = GetUserProfileAccess(),
                    Encryption = GetUserInfoEncryption(),
                    SubscriptionEndDate = GetUserInfoSubscriptionEndDate(),
                    Storage = GetUserInfoStorage(),
                    ReportAlert = GetUserInfoReportAlert()
                };
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get user information");
                throw;
            }
        }

        public IEnumerable<IReportInfo> GetReports(long savesetId)
        {
            try
            {
                // Path takes the saveset id. The answer is a JSON array converted by
                // DecodeReports.
                var request = GetRequest(Requests.GetReports, savesetId);
                IEnumerable<IReportInfo> reports;
                using (var stream = GetStream(request))
                {
                    // DecodeReports builds a complete list, so every report is read before the
                    // response stream is disposed.
                    reports = DecodeReports(savesetId, stream);
                }

                return reports;
            }
            catch (Exception ex)
            {
                // A 404 yields null rather than an empty list. The check runs before
                // ProcessException, so not-found is never logged as an error.
                if (HttpNotFound(ex))
                    return null;
                ProcessException(ex, "Cannot get Reports information");
                throw;
            }
        }

        public void SendBeginBackupReport(long saveSetId, Guid taskId, string uuid, StreamReader jsonStream)
        {
            try
            {
                // Path arguments are saveset id, task id, then uuid, in that order.
                var request = GetRequest(Requests.BackupScheduleBegin, saveSetId, taskId, uuid);
                WriteStream(request, jsonStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send initial backup report");
                throw;
            }
        }

        public void SendBeginRestoreReport(long saveSetId, string jobId, StreamReader jsonStream)
        {
            try
            {
                var request = GetRequest(Requests.RestoreReportPartBegin, saveSetId);
                // Restore reports identify their job through a jobid header rather than the path.
                request.Headers.Add("jobid", jobId);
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
                // With a detail stream, the report goes to one endpoint as multipart with a JSON
                // part and a binary part. Without it, the JSON text alone is posted to another
                // endpoint.
                if (reportStream != null)
                {
                    var request = GetRequest(Requests.BackupScheduleErrorWithReport, saveSetId, taskId, uuid);
                    // Kbps is sampled once for the whole multipart upload. Example: limit 256
                    // inside the window gives 262144; outside it gives -1024.
                    var writer = new MultipartWebStream(request, Kbps * 1024);
                    // The reader's BaseStream is handed over directly, so the StreamReader itself
                    // is not used to read the JSON.
                    writer.WritePart(null, "dto", jsonStream.BaseStream, "application/json", null);
                    writer.WriteLastPart(null, "reportdetails", reportStream, "application/octet-stream", null, null, "reportdetails");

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

        public void SendErrorReport(
            long saveSetId, 
            ReportType reportType, 
            StreamReader jsonStream)
        {
            try
            {
                // The report type argument does not change the request; only the saveset id fills
                // the path.
                var request = GetRequest(Requests.ErrorReport, saveSetId);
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
                var createComputer = new CreateComputerDto
                {
                    Adresse = computerAddress,
                    Name = computerName
                };

                var request = GetRequest(Requests.CreateComputer);
                WriteJson(request, createComputer);
                // The server answers with the created computer as JSON, read from the same request
                // once the body is written.
                return ReadJson<ComputerElement>(request);
            }
            catch (Exception ex)
            {
                // Format arguments are passed on to string.Format and to the logger inside
                // ProcessException.
                ProcessException(ex, "Cannot create computer '{0}' (address='{1}')", computerName, computerAddress);
                throw;
            }
        }

        public void UpdateComputer(string computerId, string computerName, string computerAddress)
        {
            try
            {
                // Path takes the computer id; the body repeats name and address as a
                // CreateComputerDto.
                var request = GetRequest(Requests.UpdateComputer, computerId);
                var createComputer = new CreateComputerDto
                {
                    Adresse = computerAddress,
                    Name = computerName
                };

                WriteJson(request, createComputer);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot update computer '{0}' (id={1} address='{2}'", computerName, computerId, computerAddress);
                throw;
            }
        }

        public void DeleteComputer(string computerId)
        {
            try
            {
                var request = GetRequest(Requests.DeleteComputer, computerId);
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
                var request = GetRequest(Requests.CheckComputerSerial, serial);
                return ReadJson<ComputerElement>(request);
            }
            catch (Exception ex)
            {
                // A 404 becomes ComputerVerificationException and bypasses ProcessException, so
                // the unknown serial is not logged as an error.
                if (HttpNotFound(ex))
                    throw new ComputerVerificationException();
                ProcessException(ex, "Cannot check computer serial");
                throw;
            }
        }

        public void SendSoftwareInstallInfos(SoftwareInstallInfo info)
        {
            try
            {
                // Path takes the computer id carried inside the info object, not the ComputerId
                // property.
                var request = GetRequest(Requests.InstallInfos, info.ComputerId);
                WriteJson(request, info);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                // Only logs here. Without ProcessException nothing is translated, so the original
                // exception always propagates.
                _logger.Error(ex, "Could not send software install infos");
                throw;
            }
        }

        public void SendSystemInfo(SystemInfo systemInfo)
        {
            try
            {
                var request = GetRequest(Requests.SystemInfo, ComputerId);
                // Writes the current ComputerId into the caller's object before serialising, so
                // the body and the path name the same computer.
                systemInfo.GarroTiaInfo.ComputerId = ComputerId;
                WriteJson(request, systemInfo);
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
                // Only the saveset id reaches the server; the name is used solely for the log
                // message on failure.
                var request = GetRequest(Requests.DeleteSaveSet, saveSetId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot delete saveset '{0}' (id={1})", saveSetName, saveSetId);
                throw;
            }
        }

        /// <summary>
        /// SendLog
        /// Send log to server
        /// </summary>
        /// <param name="saveSetId">saveSetId</param>
        /// <param name="logStream">stream to log file</param>
        /// <param name="time">specify time, if time is formated use format datetime "yyyMMddHHmmss"</param>
        public void SendLog(long saveSetId, Stream logStream, string time = "")
        {
            try
            {
                // A null or empty time falls back to the current TimeService time in the
                // documented pattern.
                if (string.IsNullOrEmpty(time))
                {
                    time = TimeService.Now.ToString("yyyMMddHHmmss");
                }
                var request = GetRequest(Requests.SendLog, saveSetId, time);
                // The length must be known up front. WriteStream turns off write buffering, and
                // then HttpWebRequest needs ContentLength set before the body stream is opened.
                var totalSize = logStream.Length;
                request.ContentLength = totalSize;
                WriteStream(request, totalSize, logStream, null);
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
                // A pending install recorded in configuration short-circuits the check. The server
                // is not contacted and the answer asks for a reboot, with no critical flag or
                // version.
                var conf = PlatformFactory.Configuration.GetKeyValue<string>("SoftwareInstallVersionPending", null);
                if (conf != null)
                {
                    return new UpdateInfo { Critical = null, Error = false, Version = string.Empty, NeedReboot = true };
                }
                var request = GetRequest(Requests.UpdateInfo, ComputerId);
                WriteJson(request, new { Version = SoftwareInfo.Version.ToString() });
                var updateInfo = ReadJson<UpdateInfo>(request);
                // A JSON body of null deserialises to null and is reported as an error result, not
                // as no update.
                if (updateInfo == null)
                {
                    updateInfo = new UpdateInfo();
                    updateInfo.Error = true;
                }
                return updateInfo;
            }
            catch (Exception ex)
            {
                // The error result is returned only when ProcessException itself does not throw. A
                // lost connection, a 401, a 410 update not available and the other translated
                // cases escape this method instead.
                ProcessException(ex, "Cannot check software update, {0}", ex.Message);
                return new UpdateInfo { Error = true };
            }
        }
        public Stream GetUpdate(ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.DownloadUpdate, ComputerId);
                WriteJson(request, new { Version = SoftwareInfo.Version.ToString() });
                // Returns a WebStream over the live response, which the caller must dispose. It is
                // subscribed to onStopRead, so a restore stop demand interrupts the download.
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
                var request = GetRequest(Requests.ResetUserProfilePassword, profile);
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
                // A null password is hashed as the empty string, so the request always carries a
                // hash.
                var info = new UserProfileAccess
                {
                    AdministratorEmail = email,
                    Password = (password ?? "").ToSha1()
                };

                var request = GetRequest(Requests.CheckUserProfilePassword, profile);
                WriteJson(request, info);
                SendRequest(request);
                return true;
            }
            catch (Exception ex)
            {
                // A NotAllowedForAccount server error means the check failed and answers false; a
                // 404 answers true. Both run before ProcessException, so neither is logged.
                var je = JumboExceptionType.FromException(ex);
                if (je?.ErrorCode == ServerError.NotAllowedForAccount)
                    return false;
                if (HttpNotFound(ex))
                    return true;
                ProcessException(ex, "Cannot check password for user profile " + email);
                throw;
            }
        }

        public void SetUserProfileAccess(bool isRestricted, string email, string password, bool authorizeBackup,
            bool authorizeRestore)
        {
            try
            {
                // Restricted access posts the Admin profile settings; unrestricted access deletes
                // the Admin profile instead.
                if (isRestricted)
                {
                    // A null or empty password is sent unchanged rather than hashed, unlike
                    // CheckUserProfilePassword, which hashes the empty string.
                    var info = new UserProfileAccess
                    {
                        AdministratorEmail = email,
                        Password = password.IsNullOrEmpty() ? password : password.ToSha1(),
                        AuthorizeBackup = authorizeBackup,
                        AuthorizeRestore = authorizeRestore
                    };
                    var request = GetRequest(Requests.PostUserProfile, UserProfile.Admin);
                    WriteJson(request, info);
                    SendRequest(request);
                }
                else
                {
                    var request = GetRequest(Requests.DeleteUserProfile, UserProfile.Admin);
                    SendRequest(request);
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot set user profile");
                throw;
            }
        }

        /// <summary>
        /// Check connection to url
        /// </summary>
        /// <param name="newProxy">proxy to be used</param>
        /// <param name="url">url to check</param>
        public void CheckConnection(IWebProxy newProxy, string url)
        {
            // A bare request: none of the headers, cookies, authentication or timeouts from
            // GetRequest, only the given proxy. Success means a response was obtained. Error
            // statuses throw WebException straight to the caller without translation.
            var request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
            request.Proxy = newProxy;
            using (request.GetResponse().GetResponseStream())
            {
            }
        }

        /// <summary>
        /// Create savset on user profile
        /// </summary>
        public SaveSetElement CreateSaveSet(string saveSetName, string version, SaveSetStorageType storagetype,
            SaveSetType saveSetType)
        {
            try
            {
                var createSaveSet = new CreateSaveSetDto
                {
                    Name = saveSetName,
                    Version = version,
                    StorageType = storagetype,
                    SaveSetType = saveSetType
                };

                // The server answers with the new saveset's BackupConfig. Its SaveSetId becomes
                // the element's Id, and the status is set to Active locally without a further
                // request.
                var request = GetRequest(Requests.CreateComputerSaveSet, ComputerId);
                WriteJson(request, createSaveSet);
                var config = ReadJson<BackupConfig>(request);
                return new SaveSetElement
                {
                    Id = config.SaveSetId,
                    Name = saveSetName,
                    StorageType = storagetype,
                    Status = SaveSetStatus.Active,
                    SaveSetType = saveSetType,
                    Config = config,
                    SaveSetVersion = version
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
                var request = GetRequest(Requests.ActivateSaveSet, saveSetId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot activate saveset '{0}' (id={1})", saveSetName, saveSetId);
                throw;
            }
        }

        public void AttachSaveSetToComputer(long saveSetId)
        {
            try
            {
                // Path arguments are the saveset id then ComputerId.
                var request = GetRequest(Requests.AttachSaveSetToComputer, saveSetId, ComputerId);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot attach saveset {0} to computer {1}", saveSetId, ComputerId);
                throw;
            }
        }


        public BackupConfig GetSaveSetConfig(long saveSetId)
        {
            try
            {
                var request = GetRequest(Requests.GetSaveSetConfig, saveSetId);
                var config = ReadJson<BackupConfig>(request);
                // Logs the frame, block and cipher parameters at info level each time a
                // configuration is fetched.
                _logger.Info("Frame config  : version {0}, content size {1}, max sequence {2}", config.FrameFormatVersion, config.ContentSize, config.MaxSequenceFiles);
                _logger.Info("Block config  : {0} algorithm, avr block length {1} (min {2}, max {3})", config.BlockAlgorithm, config.BlockLength, config.BlockMax, config.BlockMin);
                _logger.Info("Cipher config : {0}/{1} {2} bits {3}", config.CipherAlgo, config.CipherMode, config.CipherKeySize, config.CipherPadding);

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
            // Backup and restore have separate no-op endpoints. The URI is built from the
            // preferences user URI plus the raw path template without GetRequest, so the test URI,
            // extra query parameters and the https switch do not apply.
            var purpose = isBackup ? Requests.NoopBackup : Requests.NoopRestore;
            var uri = new UriBuilderEx(Preferences.LocalPref.UserURI + purpose.PathTemplate);
            try
            {
                _logger.Info("Sending Alivetest {0}", uri.Uri);
                // CheckConnection sends with the current Proxy and no authentication.
                CheckConnection(Proxy, uri.Uri.ToString());
            }
            catch (Exception ex)
            {
                // Translation can turn the failure into CommunicationLostException or another
                // domain exception; IsDisconnected catches all of them alike.
                ProcessException(ex, "Exception sending alivetest {0}", uri.Uri);
                throw;
            }
        }

        public void SendUserCommandsLog(Stream commandsStream)
        {
            try
            {
                var request = GetRequest(Requests.Tracking, ComputerId);
                // Same unbuffered upload as SendLog: ContentLength must match the stream length
                // before WriteStream opens the body.
                var totalSize = commandsStream.Length;
                request.ContentLength = totalSize;
                WriteStream(request, totalSize, commandsStream, null);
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
            _logger.Info("Sending Alivetest with Authentication and Close Connection Group and clear Cookies");
            // The request is built only to reach its ServicePoint, which the framework shares per
            // host and port. Closing its connection group drops pooled connections that later
            // requests would reuse. Clearing the cookies makes the next request start without the
            // server session.
            var sp = GetRequest(Requests.NoopBackup).ServicePoint;
            sp?.CloseConnectionGroup(null);
            _cookies = null;
        }

        public List<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets)
        {
            try
            {
                // The flag selects the active list or the full history; both are keyed by this
                // computer.
                var request = GetRequest(onlyActiveSaveSets ? Requests.ActiveSaveSetList : Requests.SaveSetListHistory, ComputerId);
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
                // Same active-list endpoint as GetSaveSets, but for any computer id the caller
                // supplies.
                var request = GetRequest(Requests.ActiveSaveSetList, computerId);
                return ReadJson<List<SaveSetElement>>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get savesets list");
                throw;
            }
        }

        public void SetUserInfoReport(ReportAlert report)
        {
            try
            {
                var request = GetRequest(Requests.SetUserInfoReportAlert);
                WriteJson(request, report);
                SendRequest(request);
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
                // The new name is URL-encoded before GetRequest formats it into the path, since
                // GetRequest inserts arguments as text.
                var request = GetRequest(Requests.RenameSaveSet, saveSetId, WebUtility.UrlEncode(newName));
                SendRequest(request);
            }
            catch (Exception ex)
            {
                var je = JumboExceptionType.FromException(ex);
                // A DuplicatedName server error becomes NotUniqueException before
                // ProcessException, so a name clash is not logged as a failure.
                if (je?.ErrorCode == ServerError.DuplicatedName)
                    throw new NotUniqueException();
                ProcessException(ex, "Cannot rename saveset with id {0} to '{1}'", saveSetId, newName);
                throw;
            }
        }

        public void DownloadConfigurationReport(string filename)
        {
            try
            {
                // The report language is the two-letter ISO code of the current language from
                // LanguageHelper.
                var request = GetRequest(Requests.DownloadConfigReport, LanguageHelper.Current.TwoLetterISOLanguageName);
                // The target file is created, truncating any existing file, before the request is
                // sent. If the download fails, whatever was written stays on disk.
                using (var fileStream = File.Create(filename))
                {
                    using (var response = GetResponse(request))
                    {
                        using (var webStream = response.GetResponseStream())
                        {
                            webStream.CopyTo(fileStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot download report configuration");
                throw;
            }
        }

        public void SendAccountConfiguration(StreamReader jsonStream, int configVersion)
        {
            try
            {
                // Path arguments are ComputerId then the configuration version number.
                var request = GetRequest(Requests.PutAccountConfiguration, ComputerId, configVersion);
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
                var request = GetRequest(Requests.GetAccountConfiguration, ComputerId);
                // The response is not disposed here; the caller owns the returned stream. A 404
                // means no stored configuration and yields null.
                return GetStream(request);
            }
            catch (Exception ex)
            {
                if (HttpNotFound(ex))
                    return null;
                ProcessException(ex, "Cannot get account configuration file");
                throw;
            }
        }

        public string GetAccountConfigurationVersion()
        {
            try
            {
                var request = GetRequest(Requests.GetAccountConfigurationVersion, ComputerId);
                using (var response = GetStream(request))
                {
                    using (var sr = new StreamReader(response))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Besides success there are three outcomes. A 404 gives null, and a lost
                // connection gives an empty string. Any other error propagates, either translated
                // or as the original.
                if (HttpNotFound(ex))
                    return null;
                // Only CommunicationLostException thrown by ProcessException is caught here. Other
                // translated exceptions pass through unchanged.
                try
                {
                    ProcessException(ex, "Cannot get configuration version");
                }
                catch (CommunicationLostException)
                {
                    return String.Empty;
                }
                throw;
            }
        }

        public List<long> GetRestoreOfflineSaveSets(long demandId)
        {
            try
            {
                var request = GetRequest(Requests.GetRestoreOfflineSaveSets, demandId);

                // Only the saveset ids of the demand are returned; the rest of the OfflineDemand
                // is dropped.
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
                var request = GetRequest(Requests.EndOfflineRestore, demandId);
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
                var request = GetRequest(Requests.GetBackupOfflineDemandId);

                return ReadJson<OfflineDemand>(request).DemandId;
            }
            catch (Exception ex)
            {
                // A 404 means there is no offline backup demand, reported as id 0. Callers must
                // treat 0 as none.
                if (HttpNotFound(ex))
                    return 0;
                ProcessException(ex, "Cannot get backup offline demand Id");
                throw;
            }
        }

        public void AttachSaveSetToBackupOfflineDemand(long demandId, long saveSetId)
        {
            try
            {
                // Path arguments are the demand id then the saveset id, the reverse of the
                // parameter names in the log message.
                var request = GetRequest(Requests.AttachSaveSetToBackupOfflineDemand, demandId, saveSetId);
                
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
                var request = GetRequest(Requests.GetSaveSetReferential, saveSetId);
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
                // Sorted ascending by CreationDate, oldest first, whatever order the server used.
                return ReadJson<List<SnapshotElement>>(request).OrderBy(p => p.CreationDate).ToList();
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get Snapshots list");
                throw;
            }
        }

        /// <summary>
        /// Get last snapshot hash for the providing TaskId and SaveSetId
        /// </summary>
        public string GetLastTaskSnapshotHash(long saveSetId, Guid taskId)
        {
            try
            {
                var request = GetRequest(Requests.GetLastScheduleSnapshotHash, saveSetId, taskId);
                using (var response = GetResponse(request))
                {
                    using (var stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            // Returns the body text as is, without trimming or parsing. A 404
                            // gives null.
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (HttpNotFound(ex))
                    return null;
                ProcessException(ex, "Cannot get last snapshot hash for saveset id {0}, TaskId {1}", saveSetId, taskId);
                throw;
            }
        }



        /// <summary>
        /// Get last snapshot for the providing TaskId and SaveSetId
        /// </summary>
        public void GetLastTaskSnapshot(long saveSetId, Guid taskId, string dbPathTemp)
        {
            try
            {
                var request = GetRequest(Requests.GetLastScheduleSnapshot, saveSetId, taskId);
                // DownloadSnapshot expects a zip response and unpacks it into dbPathTemp.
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
        public void SendRestorationReport(
            long saveSetId, 
            string jobId, 
            StreamReader dtoStream, 
            Stream dbStream, 
            ProgressHandler progressHandler)
        {
            try
            {
                // Path takes the saveset id. The job travels in the jobid header, as in
                // SendBeginRestoreReport.
                var request = GetRequest(Requests.SendRestorationReport, saveSetId);
                request.Headers.Add("jobid", jobId);
                var writer = new MultipartWebStream(request, Kbps * 1024);
                // Two parts in order: the JSON dto, then the report database with progress
                // reporting.
                writer.WritePart(null, "dto", dtoStream.BaseStream, "application/json", null);
                writer.WriteLastPart(null, "reportdetails", dbStream, "application/octet-stream", progressHandler, null, "reportdetails");
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send restoration report for saveset with id {0}", saveSetId);
                throw;
            }
        }


        public void UpdateSnapshot(
            long saveSetId, 
            long snapshotId, 
            long snapshotDbVersion, 
            Stream dbStream, 
            byte[] snapshotHash)
        {
            try
            {
                // Json.NET serialises the Hash byte array as a base64 string.
                var dto = new
                {
                    Hash = snapshotHash,
                    Version = snapshotDbVersion
                };

                var request = GetRequest(Requests.UpdateSnapshot, saveSetId, snapshotId);
                var writer = new MultipartWebStream(request, Kbps * 1024);

                var jsonDto = JsonConvert.SerializeObject(dto);
                // The JSON part comes from a memory stream that is disposed once its part is
                // written. The snapshot itself streams from dbStream.
                using(var snapshotJson = new MemoryStream(Encoding.UTF8.GetBytes(jsonDto)))
                {
                    writer.WritePart(null, "dto", snapshotJson, "application/json", null);
                }

                writer.WriteLastPart(null, "snapshot", dbStream, "application/octet-stream", null, null, "snapshot");


                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send snapshot update for saveset with id {0} and Snapshot with Id {1}", saveSetId, snapshotId);
                throw;
            }
        }

        public SnapshotCreationInfo SendSnapshot(
            long saveSetId, 
            Guid taskId, 
            string uuid, 
            StreamReader scheduleDtoStream, 
            StreamReader dtoStream, 
            Stream snapshotStream, 
            Stream reportStream,
            ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.BackupScheduleEnd, saveSetId, taskId, uuid);

                // Four parts in fixed order: schedule, dto, snapshot and report details. The same
                // progress handler receives both binary uploads.
                var writer = new MultipartWebStream(request, Kbps * 1024);
                writer.WritePart(null, "schedule", scheduleDtoStream.BaseStream, "application/json", null);

                writer.WritePart(null, "dto", dtoStream.BaseStream, "application/json", null);
                writer.WritePart(null, "snapshot", snapshotStream, "application/octet-stream", progressHandler, null, "snapshot");
                writer.WriteLastPart(null, "reportdetails", reportStream, "application/octet-stream", progressHandler, null, "reportdetails");

                // Reading the JSON answer completes the request, so every part, including the
                // last, must be written first.
                return ReadJson<SnapshotCreationInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send snapshot for saveset with id {0}, taskId {1}", saveSetId, taskId);
                throw;
            }
        }

        public void SendBlocks(IProcessControl processControl, Stream headerStream, Stream contentStream, long savesetId, ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.BackupBlocks, savesetId);

                var writer = new MultipartWebStream(request, Kbps * 1024);
                // processControl is passed to both parts, but progress is reported only for the
                // content part.
                writer.WritePart(processControl, "header", headerStream, "binary/octet-stream", null);
                writer.WriteLastPart(processControl, "content", contentStream, "binary/octet-stream", progressHandler);

                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send blocks frame (content size {0}, saveset {1}", contentStream.Length, savesetId);
                throw;
            }
        }

        public void GetBlocksByHash(
            IProcessControl processControl, 
            long target, 
            IEnumerable<byte[]> blocks, 
            long savesetId,
            string jobId,
            Stream blockStream, 
            ProgressHandler progressHandler)
        {
            try
            {
                // Runs synchronously; see GetHashRequestAsync. target is forwarded unchanged to
                // StreamCopy.Target.
                GetHashRequestAsync(processControl, blocks, blockStream, progressHandler, target, Requests.RestoreContentHash, jobId, savesetId);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get blocks by hash");
                throw;
            }
        }

        public void GetBlockReferential(long savesetId, Stream refStream)
        {
            // Copies the block referential for the saveset into refStream through GetReferential.
            GetReferential(savesetId, Requests.GetBlockReferential, "block referential", refStream);
        }

        public void SendSequences(IProcessControl processControl, Stream headerStream, Stream contentStream, long savesetId, ProgressHandler progressHandler = null)
        {
            try
            {
                // Same two-part upload as SendBlocks, aimed at the sequence endpoint;
                // progressHandler may be null.
                var request = GetRequest(Requests.BackupSequence, savesetId);

                var writer = new MultipartWebStream(request, Kbps * 1024);
                writer.WritePart(processControl, "header", headerStream, "binary/octet-stream", null);
                writer.WriteLastPart(processControl, "content", contentStream, "binary/octet-stream", progressHandler);

                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Error sending sequences frame (content size {0}, saveset {1})", contentStream.Length, savesetId);
                throw;
            }
        }

        public void GetSequencesByHash(
            IProcessControl processControl, 
            IEnumerable<byte[]> sequences, 
            long savesetId, 
            string jobId,
            Stream sequenceStream)
        {
            try
            {
                // Sequences use target 0 and no progress handler.
                GetHashRequestAsync(processControl, sequences, sequenceStream, null, 0, Requests.RestoreSequenceHash, jobId, savesetId);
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
        /// Copies the whole response body into refStream, which the caller owns and positions. A
        /// response without a body stream leaves refStream untouched.
        /// </summary>
        private void GetReferential(long savesetId, RequestDefinition definition, string referentialName, Stream refStream)
        {
            try
            {
                var request = GetRequest(definition, savesetId);

                using (var response = GetResponse(request))
                {
                    using (var inputStream = response.GetResponseStream())
                    {
                        inputStream?.CopyTo(refStream);
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get referential : " + referentialName);
                throw;
            }
        }

        /// <summary>
        /// Write stream to request in webstream
        /// </summary>
        private void WriteStream(WebRequest request, long totalSize, Stream sourceStream, ProgressHandler progressHandler)
        {
            ((HttpWebRequest)request).AllowWriteStreamBuffering = false;
            // Buffering is turned off so the body streams straight to the connection instead of
            // being held in memory; this is why callers set ContentLength first. Kbps is sampled
            // once for the whole upload.
            long kbps = Kbps * 1024;
            using (Stream writeStream = request.GetRequestStream())
            {
                using (var webStream = new WebStream(writeStream, totalSize))
                {
                    // The stop event is hooked only for the length of this write, so a backup or
                    // sync stop demand aborts this upload. The finally block unhooks it even when
                    // the write throws, so later demands do not reach a finished stream.
                    onStopWrite += webStream.Stop;
                    webStream.OnWriteProgress += progressHandler;
                    try
                    {
                        webStream.Write(sourceStream, kbps);
                    }
                    finally
                    {
                        webStream.OnWriteProgress -= progressHandler;
                        onStopWrite -= webStream.Stop;
                    }
                }
            }

        }

        /// <summary>
        /// Decode reports from json stream
        /// </summary>
        private IEnumerable<IReportInfo> DecodeReports(long savesetId, Stream stream)
        {
            // The whole JSON array is read into memory and deserialised before conversion.
            var rpts = JsonConvert.DeserializeObject<List<JsonReport>>(new StreamReader(stream).ReadToEnd());

            var reportList = new List<IReportInfo>();
            foreach (var r in rpts)
            {
                // Times are stored as tick counts of the UTC dates, and a report without a finish
                // date ends at its start. A missing version becomes an empty string. Any type
                // other than Backup is classed as a restore.
                var report = new ReportItem
                {
                    CreationDate = r.StartDateUtc.Ticks,
                    BeginTime = r.StartDateUtc.Ticks,
                    EndTime = r.FinishDateUtc?.Ticks ?? r.StartDateUtc.Ticks,
                    UUID = r.ReportId,
                    BackupMethod = (BackupMethod)r.Method,
                    AppVersion = r.Version ?? "",
                    SaveSetId = savesetId,
                    Result = r.ReportResultType,
                    ScheduleUuid = r.ScheduleId,
                    ScheduleCron = r.ScheduleCron,
                    ScheduleFrequency = r.ScheduleFrequency,
                    ReportOperationType = r.Type == ReportType.Backup ? ReportOperationType.Backup : ReportOperationType.Restore
                };


                // Each action fills one counter and unknown modes are ignored. When the same
                // counter appears twice, the later action wins. Uploaded and Transferred both set
                // BytesTransferred, so whichever comes last is kept.
                foreach (var action in r.ReportActions)
                {
                    switch ((ReportActionMode)action.Mode)
                    {
                        case ReportActionMode.Uploaded:
                        case ReportActionMode.Transferred:
                            // Uses the uncompressed size in bytes, not a count as the other cases
                            // do.
                            report.BytesTransferred = action.SizeUncompressed;
                            break;
                        case ReportActionMode.FilesUploaded:
                            report.FilesProcessedCount = action.Number;
                            break;
                        case ReportActionMode.FilesSkipped:
                            report.FilesWarningCount = action.Number;
                            break;
                        case ReportActionMode.FilesassertionFailed:
                            report.FilesErrorCount = action.Number;
                            break;
                        case ReportActionMode.FilesCleanup:
                            report.FilesRemovedCount = action.Number;
                            break;
                        case ReportActionMode.FoldersIgnored:
                            report.FoldersWarningCount = action.Number;
                            break;
                        case ReportActionMode.FoldersError:
                            report.FoldersErrorCount = action.Number;
                            break;
                        case ReportActionMode.GroupsUploaded:
                            report.GroupsProcessedCount = action.Number;
                            break;
                        case ReportActionMode.GroupsSkipped:
                            report.GroupsWarningCount = action.Number;
                            break;
                        case ReportActionMode.GroupsassertionFailed:
                            report.GroupsErrorCount = action.Number;
                            break;
                        case ReportActionMode.GroupsCleanup:
                            report.GroupsRemovedCount = action.Number;
                            break;
                        case ReportActionMode.VolumesUploaded:
                            report.VolumesProcessedCount = action.Number;
                            break;
                        case ReportActionMode.VolumesSkipped:
                            report.VolumesWarningCount = action.Number;
                            break;
                        case ReportActionMode.VolumesassertionFailed:
                            report.VolumesErrorCount = action.Number;
                            break;
                        case ReportActionMode.VolumesCleanup:
                            report.VolumesRemovedCount = action.Number;
                            break;
                    }
                }

                reportList.Add(report);
            }
            return reportList;
        }

        /// <summary>
        /// Write stream to request
        /// </summary>
        private void WriteStream(HttpWebRequest request, StreamReader streamReader)
        {
            // Reads the whole reader into a string and rewrites it with a StreamWriter. By default
            // that encodes as UTF-8 without a byte order mark, so the text is re-encoded rather
            // than copied byte for byte.
            using (Stream writeStream = request.GetRequestStream())
            {
                using (StreamWriter writer = new StreamWriter(writeStream))
                {
                    writer.Write(streamReader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Write object serialized to json to request
        /// </summary>
        private void WriteJson<T>(HttpWebRequest request, T dto)
        {
            using (Stream writeStream = request.GetRequestStream())
            {
                using (StreamWriter writer = new StreamWriter(writeStream))
                {
                    // Serialised with Json.NET default settings; the whole JSON is built as one
                    // string before writing.
                    var json = JsonConvert.SerializeObject(dto);
                    writer.Write(json);
                }
            }
        }

        /// <summary>
        /// Sends the request, reads the full body as text and deserialises it. A body of null
        /// yields default(T), which CheckForUpdates tests for.
        /// </summary>
        private T ReadJson<T>(HttpWebRequest request)
        {
            using (var response = GetResponse(request))
            {
                using (var inputStream = response.GetResponseStream())
                {
                    using (var reader = new StreamReader(inputStream))
                    {
                        var json = reader.ReadToEnd();
                        var deserializeObject = JsonConvert.DeserializeObject<T>(json);
                        return deserializeObject;
                    }
                }
            }
        }

        /// <summary>
        /// The response is not disposed here. The returned stream must be disposed by the caller,
        /// and closing it releases the response.
        /// </summary>
        private Stream GetStream(HttpWebRequest request)
        {
            var response = GetResponse(request);
            return response.GetResponseStream();
        }

        /// <summary>
        /// Wraps the body in a WebStream sized by Content-Length, which HttpWebResponse reports as
        /// -1 when the header is absent. The caller must dispose the returned stream.
        /// </summary>
        private WebStream DownloadStream(HttpWebRequest request, ProgressHandler progressHandler)
        {
            var response = GetResponse(request);

            var contentLength = response.ContentLength;
            var webStream = new WebStream(response.GetResponseStream(), contentLength);
            RegisterWebStreamEvents(webStream, progressHandler);

            return webStream;
        }

        /// <summary>
        /// Posts the hashes back to back as raw bytes, with no length prefixes, and copies the
        /// answer to outputStream. On 202 Accepted it waits 15 seconds through CheckStopEvents,
        /// then rebuilds the request and re-enumerates and resends every hash. On 200 it copies the
        /// body. Any other success status ends the loop without copying, and error statuses throw
        /// from GetResponse.
        /// </summary>
        private void GetHashRequestAsync(
            IProcessControl processControl,
            IEnumerable<byte[]> hashes,
            Stream outputStream,
            ProgressHandler progressHandler,
            long target,
            RequestDefinition definition,
            string jobId,
            params object[] args)
        {
            while (true)
            {
                // A fresh request is built each round because an HttpWebRequest can be sent only
                // once.
                var request = GetRequest(definition, args);
                request.Headers.Add("jobid", jobId);
                using (Stream stream = request.GetRequestStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        foreach (var hash in hashes)
                        {
                            writer.Write(hash);
                        }
                        writer.Flush();
                    }
                }
                using (var response = GetResponse(request))
                {
                    HttpStatusCode status = response.StatusCode;
                    switch (status)
                    {
                        case HttpStatusCode.Accepted:
                            _logger.Warn("Server not ready, waiting for {0}s", 15);
                            processControl.CheckStopEvents(15 * 1000);
                            // continue leaves the using block, so this response is disposed before
                            // the retry.
                            continue;
                        case HttpStatusCode.OK:
                            using (var inputStream = response.GetResponseStream())
                            {
                                if (inputStream != null)
                                {
                                    var streamCopy = new StreamCopy
                                    {
                                        Target = target
                                    };
                                    streamCopy.CopyStream(processControl, inputStream, outputStream, progressHandler);
                                }
                                // This break leaves only the switch; the break after the switch
                                // ends the loop.
                                break;
                            }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// get Request
        /// </summary>
        private HttpWebRequest GetRequest(RequestDefinition definition, params object[] args)
        {
            // Arguments fill the template with string.Format. For example, a template of the form
            // /savesets/{0}/snapshots/{1} with 42 and 7 gives /savesets/42/snapshots/7. The result
            // is appended to the base URI as text, so callers escape their own arguments where
            // needed.
            var rpath = string.Format(definition.PathTemplate, args);
            var uri = new UriBuilderEx((_testUri ?? Preferences.LocalPref.UserURI) + rpath);

            foreach (var pair in definition.ExtraParameters)
            {
                uri.QueryParameters.Add(pair.Key, pair.Value);
            }

            // Any configured proxy forces https, whatever scheme the base URI has.
            if (Proxy != null)
            {
                uri.Scheme = "https";
            }

            var request = (HttpWebRequest)WebRequest.Create(uri.Uri);

            request.Method = definition.Method;
            // Only the settings the definition provides are applied; the rest keep HttpWebRequest
            // defaults.
            if (definition.Timeout.HasValue)
            {
                request.Timeout = definition.Timeout.Value;
            }

            if (definition.ReadWriteTimeout.HasValue)
            {
                request.ReadWriteTimeout = definition.ReadWriteTimeout.Value;
            }


            if (definition.ContentType != null)
            {
                request.ContentType = definition.ContentType;
            }

            if (definition.Accept != null)
            {
                request.Accept = definition.Accept;
            }

            if (definition.AllowWriteStreamBuffering.HasValue)
            {
                request.AllowWriteStreamBuffering = definition.AllowWriteStreamBuffering.Value;
            }

            if (definition.SendChunked.HasValue)
            {
                request.SendChunked = definition.SendChunked.Value;
            }

            foreach (var header in definition.Headers)
            {
                request.Headers.Add(header.Key, header.Value);
            }

            // The stored access token is decrypted on every authenticated request and sent as a
            // Bearer token, with empty network credentials attached. GetSoftwareConfiguration
            // removes both again.
            if (Preferences != null && definition.NeedAuthentication)
            {
                var accessToken = PlatformFactory.Crypto.LocalDecrypt(Preferences.LocalPref.AccessToken);
                request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
                request.Credentials = new NetworkCredential();
            }

            request.Headers["X-Client-Id"] = _productName;
            request.Headers["X-SoftVersion"] = _softwareVersion;

            if (Proxy != null)
            {
                request.Proxy = Proxy;
            }

            // Every request gets a new container seeded from the shared collection, so cookies
            // pass between requests only through _cookies.
            request.CookieContainer = new CookieContainer();
            if (_cookies != null && _cookies.Count > 0)
            {
                request.CookieContainer.Add(_cookies);
            }

            // User-Agent combines the product name, version, revision, build and the operating
            // system version string.
            request.UserAgent = $"{ProductName}/{SoftwareInfo.SoftwareVersion}.{SoftwareInfo.SoftwareRevision}.{SoftwareInfo.SoftwareBuild} ({Environment.OSVersion.VersionString})";

            // The Accept-language header is sent only when a language preference is set.
            if (!String.IsNullOrEmpty(Preferences.LocalPref.Language))
            {
                request.Headers.Add("Accept-language", Preferences.LocalPref.Language);
            }

            return request;
        }

        private HttpWebResponse GetResponse(HttpWebRequest request)
        {
            
            if ((request.Method == "POST" || request.Method == "PUT") && request.ContentLength == -1 && !request.SendChunked)
            {
                //A server can refuse a POST or PUT request without a ContentLength or a Chunked option activated.
                // (Mono leaves -1 on a request whose body was already written, and refuses the setting then.)
                try { request.ContentLength = 0; } catch (InvalidOperationException) { }
            }
            var response = (HttpWebResponse)request.GetResponse();
            // Merges every non-null response cookie into the shared collection.
            // CookieCollection.Add replaces an existing cookie with the same name, path and
            // domain, so refreshed session cookies overwrite old ones.
            if (response.Cookies.Count > 0)
            {
                if (_cookies == null)
                    _cookies = new CookieCollection();

                foreach (Cookie c in response.Cookies)
                {
                    if (c != null)
                        _cookies.Add(c);
                }
            }

            // Checked after the response and its cookies are taken, so with the flag set every
            // request still reaches the server before failing.
            if (IsMaintenance)
                throw new MaintenanceException("Maintenance test");

            return response;
        }

        /// <summary>
        /// The response is a zip archive, and every entry is appended in archive order into one
        /// file at dbPathTemp, which is created or truncated first. With one entry the file is that
        /// entry; with several they are concatenated.
        /// </summary>
        private void DownloadSnapshot(HttpWebRequest request, string dbPathTemp)
        {
            using (var inputStream = GetStream(request))
            {
                using (var zip = new ZipArchive(inputStream, ZipArchiveMode.Read))
                {
                    using (var outfile = new FileStream(dbPathTemp, FileMode.Create, FileAccess.ReadWrite))
                    {
                        foreach (var entry in zip.Entries)
                        {
                            using (var instream = entry.Open())
                            {
                                instream.CopyTo(outfile, 2048);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links the stream to restore stop demands and to the caller's read progress handler.
        /// </summary>
        private void RegisterWebStreamEvents(WebStream webStream, ProgressHandler progressHandler)
        {
            onStopRead += webStream.HttpProtocolProvider_onStopRead;
            webStream.OnReadProgress += progressHandler;
        }

        /// <summary>
        /// Reverses RegisterWebStreamEvents for the same stream and handler pair.
        /// </summary>
        private void UnregisterWebStreamEvents(WebStream webStream, ProgressHandler progressHandler)
        {
            onStopRead -= webStream.HttpProtocolProvider_onStopRead;
            webStream.OnReadProgress -= progressHandler;
        }

        /// <summary>
        /// Ensures a trailing separator; a null or empty file name yields just the directory with
        /// its separator. Example: C:\data and a.db give C:\data\a.db on Windows.
        /// </summary>
        private static string CombinePaths(string directory, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return directory.EnsureEndsWith(Path.DirectorySeparatorChar);
            return directory.EnsureEndsWith(Path.DirectorySeparatorChar) + fileName;
        }

        /// <summary>
        /// Logs the failure, then throws a domain exception if it recognises the cause; otherwise
        /// it returns so the caller rethrows the original. Checks run in order: a transport status
        /// ExceptionDefinition judges lost, a Maintenance server error code, HTTP status codes,
        /// then a SocketException or an IOException with one specific HResult anywhere among the
        /// causes. Example: a 504 becomes CommunicationLostException and a 401 becomes
        /// AuthenticationException, while a 404 or 500 matches nothing and returns.
        /// </summary>
        private void ProcessException(Exception ex, string format, params object[] args)
        {
            var jex = JumboExceptionType.FromException(ex);
            if (jex != null)
            {
                // When the server sent an error payload, its message is logged instead of the
                // stack trace.
                _logger.Error("{0} ({1})", string.Format(format, args), jex.ErrorMessage);
            }
            else
            {
                // format is used as a message template with args; callers that format their own
                // message pass no args.
                _logger.Error(ex, format, args);
            }

            var exception = ex as WebException;
            if (exception != null)
            {
                // Data entries travel with the original exception when the caller rethrows it or
                // when it is wrapped as the inner exception.
                exception.Data[@"Exception status"] = exception.Status;
                var response = exception.Response as HttpWebResponse;
                if (ExceptionDefinition.IsWebExceptionLostStatus(exception.Status))
                    throw new CommunicationLostException(ex);

                if (response != null)
                {
                    exception.Data[@"Response status code"] = response.StatusCode;
                    // Parsed again from the same exception and kept in Data for code that inspects
                    // it later.
                    var jumboException = JumboExceptionType.FromException(ex);
                    exception.Data[@"JumboException"] = jumboException;

                    // A Maintenance error code takes priority over the HTTP status.
                    if (jumboException?.ErrorCode == ServerError.Maintenance)
                        throw new MaintenanceException(jumboException.ErrorMessage);

                    switch ((int)response.StatusCode)
                    {
                        case 408: // timeout
                        case 504:
                            // Gateway and request timeouts become lost communication without the
                            // inner exception, unlike 503, which keeps it.
                            throw new CommunicationLostException();
                        case 401: // http error but invalid token
                            throw new AuthenticationException();
                        case 410: // Software update not found
                            throw new UpdateNotAvailableException();
                        case 503: // 503: The remote server is not responding
                            throw new CommunicationLostException(ex);
                        case 403: // 403 http error but account suspended
                        case 450: // exception jumbo account not working
                            throw new SuspendedAccountException();
                    }
                }
            }

            // IsCausedBy searches the exception's causes. The IOException case applies only when
            // the HResult equals this exact value.
            if ((ex.IsCausedBy<SocketException>()) || (ex.IsCausedBy<IOException>() && HRResultException.GetHResultForException(ex) == -2146232800))
                throw new CommunicationLostException(ex);
        }

        /// <summary>
        /// True only for a WebException carrying an HTTP 404 response. Timeouts and connection
        /// failures have no response and give false.
        /// </summary>
        private bool HttpNotFound(Exception ex)
        {
            var exception = ex as WebException;
            return exception != null && exception.Response != null &&
                   ((HttpWebResponse)exception.Response).StatusCode == HttpStatusCode.NotFound;
        }

        public void SendAlerts(long savesetId, string reportUID, AlertInfo alertInfo)
        {
            try
            {
                // Path arguments are the saveset id then the report uid; the alert goes as a JSON
                // body.
                var request = GetRequest(Requests.AlertSaveset, savesetId, reportUID);
                WriteJson(request, alertInfo);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send AlertSaveset for savesetid {0}", savesetId);
                throw;
            }
        }

        public void SendUserLog(Stream logStream)
        {
            try
            {
                var request = GetRequest(Requests.HistoryLog, ComputerId);
                
                // Same unbuffered upload as SendLog, keyed by ComputerId and without progress
                // reporting.
                var totalSize = logStream.Length;
                request.ContentLength = totalSize;
                WriteStream(request, totalSize, logStream, null);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send user log for computer id {0}", ComputerId);
                throw;
            }
        }

        public IList<ComputerElement> GetListComputers()
        {
            try
            {
                var request = GetRequest(Requests.ListComputers);

                return ReadJson<IList<ComputerElement>>(request);
            }
            catch (Exception ex)
            {
                // A 404 gives null rather than an empty list.
                if (HttpNotFound(ex))
                    return null;
                ProcessException(ex, "Cannot get computer list");
                throw;
            }
        }

        public SoftwareConfig GetSoftwareConfiguration()
        {
            try
            {
                // The path takes the workspace from preferences. The Authorization header and
                // credentials added by GetRequest are removed, so the request goes out without
                // them.
                var request = GetRequest(Requests.SoftwareConfig, Preferences.LocalPref.UserWorkspace);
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
            try
            {
                // Any exception, translated or not, is swallowed without logging, so the caller
                // cannot tell whether the file arrived.
                var request = GetRequest(Requests.SendMigrationLog, remoteName);

                var totalSize = logStream.Length;
                request.ContentLength = totalSize;
                WriteStream(request, totalSize, logStream, null);
                SendRequest(request);
            }
            catch
            {
            }
        }


        public void SyncErrorReport(long savesetId, Guid taskId, string syncUid, StreamReader beginReport,
            StreamReader errorReport, Stream reportDetail)
        {
            try
            {
                // Rewinds both JSON streams so their whole content is sent even if they were
                // written or read before.
                beginReport.BaseStream.Position = 0;
                errorReport.BaseStream.Position = 0;
                // Path arguments are saveset id, sync uid, then task id. The backup endpoints take
                // the task id before the uuid.
                var request = GetRequest(Requests.ScheduleSyncErrorReport, savesetId, syncUid, taskId);
                var writer = new MultipartWebStream(request, Kbps * 1024);
                writer.WritePart(null, "dtoBegin", beginReport.BaseStream, "application/json", null);
                writer.WritePart(null, "dtoEndError", errorReport.BaseStream, "application/json", null);
                writer.WriteLastPart(null, "reportdetails", reportDetail, "application/octet-stream", null, null, "reportdetails");
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot synchronise error report for saveset with id {0}", savesetId);
                throw;
            }
        }

        /// <summary>
        /// Sync Snapshot
        /// </summary>
        public SnapshotCreationInfo SyncSnapshot(
            long savesetId, 
            Guid taskId, 
            string syncUid, 
            StreamReader dtoSchedule, 
            StreamReader beginReport,
            StreamReader endReport, 
            Stream dbSnapshot,
            Stream dbReportport,
            ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.ScheduleSyncSnapshot, savesetId, syncUid, taskId);
                // All three JSON streams are rewound so every part starts from its beginning.
                dtoSchedule.BaseStream.Position = 0;
                beginReport.BaseStream.Position = 0;
                endReport.BaseStream.Position = 0;
                var writer = new MultipartWebStream(request, Kbps * 1024);

                // Five parts in fixed order: schedule, begin report, end report, snapshot and
                // report details. Progress covers the two binary parts.
                writer.WritePart(null, "schedule", dtoSchedule.BaseStream, "application/json", null);
                writer.WritePart(null, "dtoBegin", beginReport.BaseStream, "application/json", null);
                writer.WritePart(null, "dtoEnd", endReport.BaseStream, "application/json", null);
                writer.WritePart(null, "snapshot", dbSnapshot, "application/octet-stream", progressHandler, null, "snapshot");
                writer.WriteLastPart(null, "reportdetails", dbReportport, "application/octet-stream", progressHandler, null, "reportdetails");

                return ReadJson<SnapshotCreationInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot Sync {0} snapshot for saveset with id {1}", syncUid, savesetId);
                throw;
            }
        }

        /// <summary>
        /// Sync restoration report
        /// </summary>
        public void SyncRestorationReport(long savesetId, string syncUid, StreamReader beginReport, StreamReader endReport,
            Stream dbReport, ProgressHandler progressHandler)
        {
            try
            {
                var request = GetRequest(Requests.SyncRestorationReport, savesetId, syncUid);
                // Both JSON streams are rewound before being sent as the begin and end parts.
                beginReport.BaseStream.Position = 0;
                endReport.BaseStream.Position = 0;

                var writer = new MultipartWebStream(request, Kbps * 1024);
                writer.WritePart(null, "dtoBegin", beginReport.BaseStream, "application/json", null);
                writer.WritePart(null, "dtoEnd", endReport.BaseStream, "application/json", null);
                writer.WriteLastPart(null, "reportdetails", dbReport, "application/octet-stream", progressHandler, null, "reportdetails");
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot sync restoration report for saveset with id {0}", savesetId);
                throw;
            }
        }

        public void SyncSequences(long savesetId, string syncUid, Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            try
            {
                // Same two-part upload as SendSequences, addressed by sync uid instead of a backup
                // session.
                var request = GetRequest(Requests.SyncBackupSequence, savesetId, syncUid);

                var writer = new MultipartWebStream(request, Kbps * 1024);
                writer.WritePart(processControl, "header", header, "binary/octet-stream", null);
                writer.WriteLastPart(processControl, "content", content, "binary/octet-stream", progressHandler);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot synchronise sequences frame (content size {0}, saveset {1})", content.Length, savesetId);
                throw;
            }
        }

        public void SyncBlocks(long savesetId, string syncUid, Stream header, Stream content, IProcessControl processControl, ProgressHandler progressHandler)
        {
            try
            {
                // Same two-part upload as SendBlocks, addressed by sync uid.
                var request = GetRequest(Requests.SyncBackupBlocks, savesetId, syncUid);
                var writer = new MultipartWebStream(request, Kbps * 1024);

                writer.WritePart(processControl, "header", header, "binary/octet-stream", null);
                writer.WriteLastPart(processControl, "content", content, "binary/octet-stream", progressHandler);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot synchronise blocks frame (content size {0}, saveset {1}", content.Length, savesetId);
                throw;
            }
        }


        /// <summary>
        /// SyncLog
        /// Sync log to server
        /// </summary>
        /// <param name="savesetId">savesetId</param>
        /// <param name="log">stream to log file</param>
        /// <param name="time">specify time, if time is formated use format datetime "yyyMMddHHmmss"</param>
        public void SyncLog(long savesetId, string syncUid, Stream log, string time, ProgressHandler onSendFile)
        {
            try
            {
                // A null or empty time falls back to the current TimeService time in the same
                // pattern as SendLog.
                if (String.IsNullOrEmpty(time))
                {
                    time = TimeService.Now.ToString("yyyMMddHHmmss");
                }
                var request = GetRequest(Requests.SyncLog, savesetId, syncUid, time);
                var totalSize = log.Length;
                request.ContentLength = totalSize;
                // Unlike SendLog, progress is reported through onSendFile.
                WriteStream(request, totalSize, log, onSendFile);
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
                // Posts the JSON text of the reader for the given syncUid. SyncEnd below has the
                // same shape against its own endpoint.
                var request = GetRequest(Requests.SyncBegin, saveSetId, syncUid);
                WriteStream(request, dtoStream);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot begin synchronisation of disconnected saveset '{0}' ", saveSetId);
                throw;
            }
        }
        public void SyncEnd(long saveSetId, string syncUid, StreamReader dtoStream)
        {
            try
            {
                var request = GetRequest(Requests.SyncEnd, saveSetId, syncUid);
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
                // Path arguments are saveset id, task id, then snapshot id; the answer is parsed
                // as StorageInfo.
                var request = GetRequest(Requests.DeleteSnapshot, saveSetId, taskId, snapshotId);
                return ReadJson<StorageInfo>(request);
            }
            catch (Exception ex)
            {
                // The message is formatted before the call, so ProcessException receives no extra
                // arguments.
                ProcessException(ex, string.Format("Cannot delete snapshot '{0}'" + " for saveset '{1}' and task {2}", snapshotId, saveSetId, taskId));
                throw;
            }
        }

        public StorageInfo DeleteScheduledTask(long saveSetId, List<Guid> taskIdsList)
        {
            try
            {
                // Joins the ids with commas. Example: ids g1 and g2 give ",g1", then ",g1,g2",
                // trimmed to "g1,g2". An empty list gives an empty string.
                var listIds = taskIdsList.Aggregate(string.Empty, (current, id) => string.Format("{0},{1}", current, id)).TrimStart(',').TrimEnd(',');
                var request = GetRequest(Requests.DeleteScheduleTask, saveSetId, listIds);
                return ReadJson<StorageInfo>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, string.Format("Cannot delete Scheduled task '{0}' for saveset '{1}'", taskIdsList, saveSetId));
                throw;
            }
        }

        /// <summary>
        /// This function return datetime last analysis for the saveset
        /// </summary>
        public DateTime GetLastAnalysisDate(long saveSetId)
        {
            try
            {
                var request = GetRequest(Requests.GetLastAnalysisDate, saveSetId);
                using (var response = GetResponse(request))
                {
                    using (var stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var json = reader.ReadToEnd();
                            // A non-numeric body leaves the using blocks and falls through to
                            // DateTime.MinValue instead of throwing.
                            if (long.TryParse(json, out var timeMs))
                                return timeMs.FromJavaMilliseconds();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, string.Format("Cannot get last analysis date for saveset '{0}'", saveSetId));
                throw;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// This function set last analysis date for the saveset
        /// </summary>
        public void SetLastAnalysisDate(long saveSetId, DateTime lastAutomaticAnalysisDate)
        {
            try
            {
                // The date goes into the path as Java-style milliseconds, the reverse of the
                // conversion in GetLastAnalysisDate.
                var request = GetRequest(Requests.SetLastAnalysisDate, saveSetId, lastAutomaticAnalysisDate.ToJavaMilliseconds());
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot send last automatic analysis date for saveset {0}", saveSetId);
                throw;
            }
        }

        /// <summary>
        /// This method tell if something is in the Control station server awaiting for us.
        /// </summary>
        public bool HasNextControlStationAction()
        {
            try
            {
                var request = GetRequest(Requests.HasNextControlStationAction, ComputerId);
                using (var response = GetResponse(request))
                {
                    using (var stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            // bool.Parse accepts true or false in any letter case, ignoring
                            // surrounding whitespace. Any other text throws FormatException, which
                            // is rethrown untranslated.
                            var r = bool.Parse(reader.ReadToEnd());
                            return r;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot check Control station Action from server");
                throw;
            }
        }

        /// <summary>
        /// Return Informations from the Control station request awaiting.
        /// </summary>
        public ControlStationAction GetNextControlStationAction()
        {
            try
            {
                var request = GetRequest(Requests.GetControlStationAction);
                // KeepAlive false closes the connection after this response instead of returning
                // it to the pool.
                request.KeepAlive = false;
                return ReadJson<ControlStationAction>(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot get Control station Action from server");
                throw;
            }
        }
        /// <summary>
        /// Send state back to Control station Server.
        /// Must be called on each state change.
        /// </summary>
        public void UpdateControlStationAction(long actionId, string state)
        {
            try
            {
                // The action id and the state text fill the path template in that order.
                var request = GetRequest(Requests.UpdateControlStationAction, actionId, state);
                SendRequest(request);
            }
            catch (Exception ex)
            {
                ProcessException(ex, "Cannot update Control station Request id={0} state={1}", actionId, state);
                throw;
            }
        }
    }
}
