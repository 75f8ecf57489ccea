/*
 * Exposes the backup service to local client processes over .NET Remoting. InitializeRemoting
 * reads the remoting configuration, registers an IPC channel, publishes this instance at each
 * well-known singleton URI configured for its type, and can also start a WCF API host. Most public
 * methods pass straight through to Unity-injected collaborators or to services resolved from the
 * container at call time. Device change notifications flow from a DeviceWatcher through
 * FileWatcherFileChanged to the MessageService, which also holds the clients registered by
 * Connect. RemotingUserInfo is a second remotable object that forwards read-only user account data
 * from the service configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Security.Principal;
using System.ServiceModel;
using System.Xml;

using Unity;
using Unity.Resolution;

using NLog;

using GarraLia.Business;
using GarraLia.IOSystem;
using GarraLia.IOSystem.Impersonation;
using GarraLia.Native.Vds;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Filesystem;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Remoting;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using HttpNamespaceManager.Lib;
using RalteZo.Backup.API;

namespace GarraLia.RemotingServer
{
    public class RemotingServer : MarshalByRefObject, IRemotingServer, IDisposable
    {
        /// <summary>
        /// Unity fills these properties through property injection, so the empty constructor leaves
        /// them null until the container builds the instance; every method below depends on them.
        /// </summary>
        [Dependency]
        public IService Service { get; set; }

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IJobScheduler JobScheduler { get; set; }

        [Dependency]
        public IServiceSaveSetManager SaveSetManager { get; set; }

        [Dependency]
        public IPreferencesManager PreferenceManager { get; set; }

        public bool IsServerPaused { get { return SaveSetManager.IsPaused; } }

        public IList<string> VssRestorableGroups { get { return OoConstants.VssRestorableGroups; } }

        /// <summary>
        /// Resolves the control station manager on every read, so the value follows the current
        /// connection state rather than a cached one.
        /// </summary>
        public bool IsNotRemoteConfigurationMode { get { return !Container.Resolve<IControlStationManager>().IsConnected; } }

        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private ServiceHost _apiService;

        /// <summary>
        /// A null lease gives the marshalled object an unlimited lifetime, so the remoting
        /// infrastructure does not disconnect it while clients are idle between calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public RemotingServer()
        { }

        public bool Poll()
        {
            return Service.Poll();
        }

        ///<summary>
        /// Connect to server
        ///</summary>
        public void Connect(IRemotingClient caller)
        {
            // The MessageService keeps the registered callers and later pushes file change
            // notifications to them through RaiseOnFileChanged.
            Container.Resolve<MessageService>().RegisterClient(caller);
        }

        ///<summary>
        /// Disconnect from server
        ///</summary>
        public void Disconnect(IRemotingClient caller)
        {
            Container.Resolve<MessageService>().UnregisterClient(caller);
        }

        public IRemotingSaveSetManager GetRemotingSaveSetManager()
        {
            return Container.Resolve<IRemotingSaveSetManager>();
        }

        public IRemotingConfig GetRemotingConfig()
        {
            return Container.Resolve<IRemotingConfig>();
        }

        public bool CheckActiveOrPendingTransfer()
        {
            return JobScheduler.CheckActiveOrPendingTransfer();
        }

        public void StandByScheduler()
        {
            // The save set manager is un-paused before the scheduler goes to standby, so a server
            // paused through PauseServer leaves that state here too.
            SaveSetManager.Continue();

            JobScheduler.StandByScheduler();

            // Running or queued transfers are cancelled only when the scheduler reports one. Each
            // save set then gets both a backup and a restore cancel, whichever of the two is
            // actually running.
            if (CheckActiveOrPendingTransfer())
            {
                foreach (var saveset in SaveSetManager.GetSaveSets())
                {
                    saveset.Value.CancelBackup();
                    saveset.Value.CancelRestore();
                }
            }
        }

        public void StartScheduler()
        {
            JobScheduler.Start();
        }

        public void PauseAll()
        {
            JobScheduler.PauseAll();
        }

        public void ResumeAll()
        {
            JobScheduler.ResumeAll();
        }

        public DiskUsageInfo GetDiskUsage(string path)
        {
            return Container.Resolve<IFileSystem>().GetDiskUsage(path);
        }

        public void PauseServer()
        {
            _logger.Info("Server PAUSED");
            SaveSetManager.Pause();
        }

        public void ContinueServer()
        {
            _logger.Info("Server CONTINUED");
            SaveSetManager.Continue();
        }

        public void ShutdownNow()
        {
            ShutdownHelper.ShutdownNow();
        }

        public void RebootNow()
        {
            ShutdownHelper.RebootNow();
        }

        public void ShutdownAbort()
        {
            ShutdownHelper.AbortShutdown();
        }

        public int GetPreferredMtu()
        {
            try
            {
                string url = 
                    PreferenceManager.LocalPref.UserURI.Replace(PreferenceManager.LocalPref.UserURI.StartsWith("https") ? "https://" : "http://", string.Empty);
                _logger.Info("GetPreferredMtu from Url {0}", url);
                return Container.Resolve<IEnvironment>().GetPreferredMtu(url);
            }
            catch (Exception e)
            {
                // The error is logged here and rethrown unchanged, so the remote caller still
                // receives the exception.
                _logger.Error(e);
                throw;
            }
        }

        public int GetConnectedAdapterMtu()
        {
            return Container.Resolve<IEnvironment>().GetConnectedAdapterMtu();
        }

        public void SetConnectedAdapterMtu(int mtu)
        {
            Container.Resolve<IEnvironment>().SetConnectedAdapterMtu(mtu);
        }

        public void SetUserPaths(string userSID, string appData, string localAppData, 
           string favorite, string userProfile, string localUserName)
        {
            PreferenceManager.SetLocalPrefLastUserSID(userSID);
            PreferenceManager.SetLocalPrefAppData(appData);
            PreferenceManager.SetLocalPrefLocalAppData(localAppData);
            PreferenceManager.SetLocalPrefFavorites(favorite);
            PreferenceManager.SetLocalPrefUserProfile(userProfile);
            PreferenceManager.SetLocalPrefLocalUserName(localUserName);
            // The six setters only stage values; this final save persists them together.
            PreferenceManager.SaveLocalApplicationPreferences();
        }

        public IEnumerable<VolumeInformations> GetDisksAndVolumes()
        {
            var list = new List<VolumeInformations>();

            // Asks VSS for the components of the Automated System Recovery writer. Only those
            // whose logical path is "Volumes" are turned into entries below.
            var vssRestorableSystemState = GetVssComponents(new List<Guid> { VssWriters.AutomatedSystemRecovery }).ToList();

            using (var disks = new ReadOnlyDiskService())
            {
                var disksInfo = disks.GetDiskPackInfo();

                foreach (var item in vssRestorableSystemState.Where(c => c.LogicalPath == "Volumes"))
                {
                    // VSS component names are matched against volume names in their \\?\ device
                    // path form, so the prefix is added before comparing with PathEquals.
                    string volumeName = @"\\?\" + item.ComponentName;
                    var disk = disksInfo.FirstOrDefault(d => d.VolumeInfos.Any(v => v.VolumeName != null && v.VolumeName.PathEquals(volumeName)));

                    // When no disk owns a matching volume, volume stays null and the entry falls
                    // back to an empty Guid, empty label and drive letter, and zero sizes, while
                    // still listing the name.
                    var volume = disk?.VolumeInfos.FirstOrDefault(v => v.VolumeName != null && v.VolumeName.PathEquals(volumeName));

                    list.Add(new VolumeInformations
                             {
                                 Guid = volume?.Guid ?? Guid.Empty,
                                 Name = volumeName,
                                 Label = volume?.FriendlyName ?? string.Empty,
                                 DriveLetter = volume?.DriveLetter ?? string.Empty,
                                 Size = volume?.Size ?? 0,
                                 UsedSpace = volume?.UsedSpace ?? 0,
                                 IsUnselectable = item.IsSelected
                             }
                    );
                }
            }

            return list;
        }

        private IEnumerable<VssSelectedComponent> GetVssComponents(IList<Guid> writers)
        {
            var volumeShadowCopy = Container.Resolve<IVssHelper>();

            // Yields an empty sequence rather than null if the resolved helper or its result is
            // null, so callers can enumerate without checks.
            return volumeShadowCopy?.GetComponents(writers) ?? Enumerable.Empty<VssSelectedComponent>();
        }

        public DirectoryItem GetFolderInfo(string path)
        {
            var fileSystem = Container.Resolve<IFileSystem>();

            IDirectoryInfo directory = fileSystem.GetFolderInfo(false, path);

            // The item always carries the Directory attribute and a zero size. Only the state
            // flags tell whether the folder exists and whether access was denied.
            var file = new DirectoryItem(directory.FullName, FileAttributes.Directory, 0);
            if (directory.Exists) file.FileSystemState |= FileSystemState.Directory;
            if (directory.IsAccessDenied) file.FileSystemState |= FileSystemState.UnableToAccess;

            return file;
        }

        public bool IsFolderWritable(string path)
        {
            var fileSystem = Container.Resolve<IFileSystem>();

            // Writability is probed by creating a randomly named subdirectory. A random name
            // avoids colliding with existing content.
            var htest = Path.Combine(path, Path.GetRandomFileName());

            try
            {
                fileSystem.Directory.CreateDirectory(htest);
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block runs even when creation failed. A failure to delete the probe
                // is only logged and never changes the returned result.
                try
                {
                    fileSystem.Directory.Delete(htest, false, true);
                }
                catch (Exception error)
                {
                    _logger.Error(error, "Cannot delete writable test file");
                }
            }

            return true;
        }

        public void Search(string searchText, IRemotingClient client)
        {
            var saveSets = SaveSetManager.GetSaveSetList();

            var interrupted = false;
            foreach (var saveset in saveSets)
            {
                try
                {
                    // Each save set reports through the out flag whether the client interrupted
                    // the search. The loop stops at the first interruption, and an exception in
                    // one save set is logged and does not stop the others.
                    saveset.Search(searchText, client, out interrupted);
                }
                catch(Exception e)
                {
                    _logger.Error(e, $"Search failed for saveset '{saveset.SaveSetName}', {e.Message}");
                }
                
                if (interrupted)
                    break;
            }

            // The client is always notified of completion, with the interruption flag from the
            // last save set searched.
            client.RaiseSearchComplete(new SearchCompleteEventArgs(interrupted));
        }

        public void Search(string searchText, int savesetId, IRemotingClient client)
        {
            var target =
                SaveSetManager.GetSaveSetList().FirstOrDefault(s => s.SaveSetID == savesetId);


            bool interrupted = false;

            // When no save set has the given id, nothing is searched, but the completion event is
            // still raised with interrupted false.
            target?.Search(searchText, client, out interrupted);

            client.RaiseSearchComplete(new SearchCompleteEventArgs(interrupted));
        }

        public void CancelSearch()
        {
            foreach (var saveset in SaveSetManager.GetSaveSetList())
            {
                saveset.CancelSearch();
            }
        }

        public void ResumeAbortedBackups(bool forceResume)
        {
            Service.ResumeAbortedBackups(forceResume);
        }

        /// <summary>
        /// Created by StartWatchDevices; SetDriveWatchers and Dispose rely on it having been set.
        /// </summary>
        private DeviceWatcher DevicesWatcher { get; set; }
        public void StartWatchDevices(string serviceName, IntPtr serviceHandle, Action stopAction)
        {
            try
            {
                DevicesWatcher = new DeviceWatcher(serviceName, serviceHandle, stopAction);

                DevicesWatcher.StartWatcher();

                // The handler is attached only after StartWatcher succeeds. If construction or
                // start throws, the error is logged and no handler is attached.
                DevicesWatcher.OnDeviceChange += OnDeviceStatuschange;
            }
            catch (Exception error)
            {
                _logger.Error(error, "Cannot create device watcher");
            }
        }

        private void OnDeviceStatuschange(object sender, DeviceChangedEventArgs e)
        {
            // A device change is reshaped into a file change event with no second path, carrying
            // the volume label and change type, so clients receive both kinds through one channel.
            FileWatcherFileChanged(this, new FileChangedEventArgs(e.Path, null, e.VolumeLabel, e.ChangeType));
        }

        private void FileWatcherFileChanged(object sender, FileChangedEventArgs e)
        {
            // Changes under the server temp folder or the common application data folder are
            // dropped. Every other path is forwarded to all registered clients.
            if (!e.Path.StartsWith(PreferenceManager.ServerPref.TempFolder) &&
                !e.Path.StartsWith(SpecialFolder.CommonApplicationData))
                Container.Resolve<MessageService>().RaiseOnFileChanged(e);
        }

        public void SetDriveWatchers()
        {
            try
            {
                // Only fixed, network and removable drives are considered, and a watcher is added
                // only for ready drives whose label equals the offline backup label. Errors on a
                // single drive are logged so the remaining drives are still checked.
                foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType.In(DriveType.Fixed, DriveType.Network, DriveType.Removable)))
                {
                    try
                    {
                        if (drive.IsReady && drive.VolumeLabel == BackupOfflineHelper.BackupOfflineDriveLabel)
                        {
                            DevicesWatcher.AddDeviceWatcher(drive.Name, drive.VolumeLabel);
                        }
                    }
                    catch (Exception error)
                    {
                        _logger.Error(error, "Invalid drive found");
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Cannot create device watcher for offline backup or restore");
            }

            // An optional RODirectory configuration value adds one more watched location under the
            // offline backup label. An empty or missing value adds nothing.
            var roDirectoryUri = Container.Resolve<IServicePlatformFactory>()
                .Configuration.GetKeyValue<string>("RODirectory", "");

            if (!string.IsNullOrEmpty(roDirectoryUri))
            {
                DevicesWatcher.AddDeviceWatcher(roDirectoryUri, BackupOfflineHelper.BackupOfflineDriveLabel);
            }
        }

        public void Dispose()
        {
            // Detaches the handler so device events stop reaching this object. The API host is
            // then stopped.
            if (DevicesWatcher != null)
            {
                DevicesWatcher.OnDeviceChange -= OnDeviceStatuschange;
            }

            StopAPIService();
        }

        public void InitializeRemoting(string configFile, bool ensureSecurity)
        {
            // Loads the channel and well-known service settings from the given file before the IPC
            // channel is registered and objects are marshalled.
            RemotingConfiguration.Configure(configFile, ensureSecurity);

            RegisterIpcChannel();

            foreach (var r in RemotingConfiguration.GetRegisteredWellKnownServiceTypes())
            {
                // Only singleton entries whose type is exactly RemotingServer are served by this
                // instance. Marshal publishes the already-injected object, so clients reach the
                // same instance that holds the container dependencies.
                if (r.Mode == WellKnownObjectMode.Singleton && r.ObjectType == GetType())
                {
                    // Mono (unlike .NET) binds a configured well-known URI at once to an instance of its own making,
                    // and Marshal then fails with "Uri already in use": free the URI so this instance is served there.
                    (typeof(RemotingServices).GetField("uri_hash", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.GetValue(null) as Hashtable)?.Remove(r.ObjectUri);
                    RemotingServices.Marshal(this, r.ObjectUri, r.ObjectType);
                    ChannelServices.GetUrlsForObject(this);
                }
            }

            // The WCF API host is started only after remoting is in place.
            StartAPIService();

            _logger.Info("Web proxy initialized");
        }

        private void RegisterIpcChannel()
        {
            var ipcChannel = ChannelServices.GetChannel("ipc");
            // The channel is created only if none named "ipc" exists, so a second call, or a
            // channel declared in the configuration file, is left as is.
            if (ipcChannel == null)
            {
                var channelProps = new Hashtable();
                // Translates the world SID to its account name so the authorized group matches the
                // local language. The literal is used only when translation yields no NTAccount.
                var everyoneGroups = new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount;

                channelProps["portName"] = GarroTiaInstance.RemotingPort;
                channelProps["authorizedGroup"] = everyoneGroups != null ? everyoneGroups.Value : "Tout le monde";
                // exclusiveAddressUse false lets the port name be opened again while an earlier
                // channel still holds it.
                channelProps["exclusiveAddressUse"] = false;

                // Incoming messages pass through the binary formatter, with full type filtering,
                // and then through the interceptor sink. Outgoing calls use a plain binary client
                // formatter.
                var serverProv = new BinaryServerFormatterSinkProvider
                {
                    TypeFilterLevel = TypeFilterLevel.Full,
                    Next = new InterceptorServerChannelSinkProvider()
                };
                var clientProv = new BinaryClientFormatterSinkProvider();

                var chan = new IpcChannel(channelProps, clientProv, serverProv);
                ChannelServices.RegisterChannel(chan, false);
            }
        }

        private void StartAPIService()
        {
            // Only runs when the local preference enables the API. Failures are logged and
            // swallowed, so remoting keeps working without the API host.
            if (PreferenceManager.LocalPref.UseAPI)
            {
                try
                {
                    _logger.Info("Starting API web service...");

                    // The URL reservation is granted before the host opens so that HTTP.sys
                    // accepts the listener for the current account.
                    SetApiNameSpace();

                    var apiService = Container.Resolve<GarraLiaServiceImpl>();
                    // The host is built around one resolved service instance, so every API request
                    // is handled by that same object.
                    _apiService = new ServiceHost(apiService);
                    _apiService.Open();
                    _logger.Info("API web service is started");
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Cannot start Wcf API service");
                }
            }
        }

        private void StopAPIService()
        {
            if (_apiService != null)
            {
                _logger.Info("Stopping API web service...");
                try
                {
                    // Only an opened host is closed gracefully and only a faulted one is aborted.
                    // A host in any other state is just released.
                    if (_apiService.State == CommunicationState.Opened)
                    {
                        _apiService.Close();
                    }
                    else if (_apiService.State == CommunicationState.Faulted)
                    {
                        _apiService.Abort();
                    }
                    _logger.Info("API web service is stopped");
                }
                catch (TimeoutException)
                {
                    _logger.Warn("API service shutdown has timeout");
                }
                finally
                {
                    // Clearing the field in finally makes later calls no-ops, even after a
                    // timeout.
                    _apiService = null;
                }
            }
        }

        private void SetApiNameSpace()
        {
            try
            {
                var doc = new XmlDocument();
                var config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                doc.Load(config);

                // Reads the application configuration file directly and uses only the first
                // baseAddresses/add element. A file without one leaves the reservation untouched.
                var baseAddress = doc.SelectSingleNode("//baseAddresses//add");
                if (baseAddress == null)
                    return;

                if (baseAddress.Attributes != null)
                {
                    // Replacing "localhost" with "+" turns the address into an HTTP.sys strong
                    // wildcard, so the reservation covers every host name for that port and path.
                    string url = baseAddress.Attributes["baseAddress"].Value.Replace("localhost", "+");
                    if (baseAddress.Attributes["baseAddress"].Value != null)
                    {
                        // Grant access to path
                        using (var httpApi = new HttpApi())
                        {
                            var identity = WindowsIdentity.GetCurrent();

                            // The warning is logged only when GrantAccess reports success for the
                            // current Windows identity.
                            if (identity != null && httpApi.GrantAccess(url, identity))
                                _logger.Warn("Http access added for user '{0}' on url '{1}'", identity.Name, url);
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // A failure to grant access is only logged; StartAPIService still tries to open
                // the host afterwards.
                _logger.Error(error, "Cannot grant access to wcf endpoint");
            }
        }
    }

    /// <summary>
    /// Remotable view of the account data. Each member reads ServiceConfig.UserInfo at call time,
    /// so clients always see the current configuration.
    /// </summary>
    public class RemotingUserInfo : MarshalByRefObject, IUserInfo
    {
        [Dependency]
        public IServiceConfig ServiceConfig { get; set; }

        public RemotingUserInfo()
        { }

        /// <summary>
        /// Returns no lease, so the object stays reachable for as long as the process runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Storage Storage
        {
            get { return ServiceConfig.UserInfo.Storage; }
        }

        public DateTime SubscriptionEndDate
        {
            get { return ServiceConfig.UserInfo.SubscriptionEndDate; }
        }

        public Encryption Encryption
        {
            get { return ServiceConfig.UserInfo.Encryption; }
        }

        public ReportAlert ReportAlert
        {
            get { return ServiceConfig.UserInfo.ReportAlert; }
        }

        public UserProfileAccess UserProfile
        {
            get { return ServiceConfig.UserInfo.UserProfile; }
        }

        public long GetMaxLocalStorage(long maxOnlineStorage)
        {
            // The computation is delegated entirely to the configured user info, with the online
            // limit passed through unchanged.
            return ServiceConfig.UserInfo.GetMaxLocalStorage(maxOnlineStorage);
        }
    }
}
