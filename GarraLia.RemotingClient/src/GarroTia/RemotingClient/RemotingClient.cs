/*
 * Acts as the client side of a .NET Remoting link over IPC to a local server process. Connect
 * registers one IPC channel per process, builds a proxy to the server and hands this object to it.
 * After that, most members forward to the server's configuration object (_serverConfig), its
 * save-set manager (_saveSetServerManager) or the server proxy itself. In the other direction, the
 * server calls the Raise and progress methods back on this object, and they republish the calls as
 * local events for the UI. The channel flag, the server proxy and its connected flag are static,
 * so every instance in the process shares them. The instance fields stay null until Connect has
 * run, so Connect must come before any member that uses them.
 */
#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Xml;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.CustomApplications;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.UserContent;
using GarroTia.RemotingSharedLib.Exceptions;
using GarroTia.RemotingSharedLib.Impersonation;
using GarroTia.RemotingSharedLib.Utils;

#endregion

namespace GarroTia.RemotingClient
{
    /// <summary>
    /// Deriving from MarshalByRefObject means the server gets a remote reference, not a copy, when
    /// this object is passed to _server.Connect, _server.Search or RegisterOperationHandler. Calls
    /// the server makes on that reference therefore run in this process.
    /// </summary>
    public class RemotingClient : MarshalByRefObject, IRemotingClient, IMessage, IRemotingProxy, IRemotingConfig
    {
        #region events

        /// <summary>
        /// The four ProgressHandler events carry the general ProgressEventArgs. The constructor
        /// subscribes handlers to them that re-raise each call on the matching onUI event with the
        /// narrower args type.
        /// </summary>
        public event ProgressHandler onSyncProgress;
        public event ProgressHandler onRestoreProgress;
        public event ProgressHandler onBackupProgress;
        public event ProgressHandler onUpdateProgress;
        /// <summary>
        /// Handlers of the onUI transfer events always receive ProgressTransferArgs, because the
        /// forwarding handlers cast to that type. Args of any other ProgressEventArgs subtype throw
        /// InvalidCastException inside the raise call.
        /// </summary>
        public event ProgressTransferHandler onUISyncProgress;
        public event ProgressTransferHandler onUIUpdateProgress;
        public event MessageEventHandler onUIMessageEvent;
        /// <summary>
        /// Fed only by RaiseCountBackupSelectionProgress, which casts its args to
        /// ProgressDirectoryScanArgs.
        /// </summary>
        public event ProgressScanHandler onUISelectionFilesSizeScanProgress;
        public event ProgressTransferHandler onUIRestoreProgress;
        public event ProgressTransferHandler onUIBackupProgress;
        /// <summary>
        /// onRestartNeeded and onAuthenticationException are raised with null EventArgs when they
        /// come through RaiseOnRestartNeeded or RaiseOnAuthenticationException, so handlers must
        /// not dereference the args.
        /// </summary>
        public event EventHandler onRestartNeeded;
        public event EventHandler onAuthenticationException;
        public event EventHandler onUIBackupEnded;
        public event EventHandler onUIRestoreEnded;
        public event EventHandler onUISyncEnded;
        public event EventHandler<NetworkShareCredentialsNeededEventArgs> onNetworkShareCredentialsNeeded;
        public event EventHandler<SearchResultEventArgs> onSearchResult;
        public event EventHandler<SearchCompleteEventArgs> onSearchComplete;
        public event EventHandler<SimpleProgressEventArgs> onReportDownload;
        public event EventHandler<EventArgs> OnEventAdded;
        public event EventHandler<EventArgs> OnDevicesChanged;
        public event EventHandler<FileChangedEventArgs> onFileChanged;
        public event EventHandler<UserValidationNeededEventArgs> onUserValidationNeeded;
        public event EventHandler<SelectionAnalysisCompleteEventArgs> onSelectionAnalysisComplete;
        public event EventHandler<SynchronisationEventArgs> onSynchronisation;
        /// <summary>
        /// Raised by two methods. BreadUpdated passes the caller's sender through, while
        /// RaiseBreadUpdated always uses this client as the sender.
        /// </summary>
        public event EventHandler<BreadUpdatedEventArgs> onBreadUpdated;

        #endregion

        /// <summary>
        /// With no subscriber this does nothing and args keeps whatever the caller put in it.
        /// Otherwise every handler receives the same args object, with this client as the sender.
        /// </summary>
        public void RaiseOnNetworkShareCredentialsNeeded(ref NetworkShareCredentialsNeededEventArgs args)
        {
            if (onNetworkShareCredentialsNeeded != null)
        {
            onNetworkShareCredentialsNeeded(this, args);
        }
    }

        public void RaiseOnFileChanged(FileChangedEventArgs e)
    {
        if (onFileChanged != null)
        {
            onFileChanged(this, e);
        }
    }

        #region SEARCH
        /// <summary>
        /// The sender parameter is ignored: subscribers always see this client as the sender.
        /// RaiseSearchComplete and RaiseReportDownload below behave the same way.
        /// </summary>
        public void RaiseSearchResult(object sender, SearchResultEventArgs e)
        {
            if (onSearchResult != null)
            {
                onSearchResult(this, e);
            }
        }

        public void RaiseSearchComplete(object sender, SearchCompleteEventArgs e)
        {
            if (onSearchComplete != null)
            {
                onSearchComplete(this, e);
            }
        }

        public void RaiseReportDownload(object sender, SimpleProgressEventArgs e)
        {
            if (onReportDownload != null)
            {
                onReportDownload(this, e);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Filled from _serverConfig in Connect, refreshed by ReloadApplicationPreferences and
        /// pushed back to the server and every save set by SavePreferences. Edits made through this
        /// property stay on the client side until SavePreferences runs.
        /// </summary>
        public IApplicationPreferences ApplicationPreferences { get; set; }

        #endregion

        /// <summary>
        /// Raises the raw backup event with the original sender. The handler the constructor
        /// subscribed then forwards the call to onUIBackupProgress. UpdateProgressRaise,
        /// RestoreProgressRaise and SynchroProgressRaise follow the same two-step path.
        /// </summary>
        public void BackupProgressRaise(object sender, ProgressEventArgs e)
        {
            if (onBackupProgress != null)
                onBackupProgress(sender, e);
        }

        public void UpdateProgressRaise(object sender, ProgressEventArgs e)
        {
            if (onUpdateProgress != null)
                onUpdateProgress(sender, e);
        }

        public void RestoreProgressRaise(object sender, ProgressEventArgs e)
        {
            if (onRestoreProgress != null)
                onRestoreProgress(sender, e);
        }

        /// <summary>
        /// Casts the args to ProgressDirectoryScanArgs. Any other subtype throws
        /// InvalidCastException, but only when a subscriber exists, because the cast sits after the
        /// null check.
        /// </summary>
        public void RaiseCountBackupSelectionProgress(object sender, ProgressEventArgs e)
        {
            if (onUISelectionFilesSizeScanProgress != null)
                onUISelectionFilesSizeScanProgress(sender, (ProgressDirectoryScanArgs)e);
        }

        public void SynchroProgressRaise(object sender, ProgressEventArgs e)
        {
            if (onSyncProgress != null)
                onSyncProgress(sender, e);
        }

        /// <summary>
        /// Also used by RaiseOnRestartNeeded, which passes this client as the sender and null as
        /// the args.
        /// </summary>
        public void RemotingClient_onRestartNeeded(object sender, EventArgs e)
        {
            if (onRestartNeeded != null)
            {
                onRestartNeeded(sender, e);
            }
        }

        public void RemotingClient_onAuthenticationException(object sender, EventArgs e)
        {
            if (onAuthenticationException != null)
            {
                onAuthenticationException(sender, e);
            }
        }

        /// <summary>
        /// Subscribed to onRestoreProgress in the constructor. It narrows the args to
        /// ProgressTransferArgs for the UI event. The sync, backup and update handlers below do the
        /// same for their own events.
        /// </summary>
        public void RemotingClient_onRestoreProgress(object sender, ProgressEventArgs e)
        {
            if (onUIRestoreProgress != null)
            {
                onUIRestoreProgress(sender, (ProgressTransferArgs)e);
            }
        }

        public void RemotingClient_onSyncProgress(object sender, ProgressEventArgs e)
        {
            if (onUISyncProgress != null)
            {
                onUISyncProgress(sender, (ProgressTransferArgs)e);
            }
        }

        public void RemotingClient_onBackupProgress(object sender, ProgressEventArgs e)
        {
            if (onUIBackupProgress != null)
            {
                onUIBackupProgress(sender, (ProgressTransferArgs)e);
            }
        }

        public void RemotingClient_onUpdateProgress(object sender, ProgressEventArgs e)
        {
            if (onUIUpdateProgress != null)
            {
                onUIUpdateProgress(sender, (ProgressTransferArgs)e);
            }
        }

        /// <summary>
        /// MessageEventHandler takes only the args, so UI subscribers to onUIMessageEvent get no
        /// sender.
        /// </summary>
        public void RemotingClient_onMessageEvent(MessageEventArgs e)
        {
            if (onUIMessageEvent != null)
                onUIMessageEvent(e);
        }

        public void BackupEnded(object sender, EventArgs e)
        {
            if (onUIBackupEnded != null)
            {
                onUIBackupEnded(sender, e);
            }
        }

        public void RestorationEnded(object sender, EventArgs e)
        {
            if (onUIRestoreEnded != null)
            {
                onUIRestoreEnded(sender, e);
            }
        }

        public void SyncEnded(object sender, EventArgs e)
        {
            if (onUISyncEnded != null)
            {
                onUISyncEnded(sender, e);
            }
        }

        public void BreadUpdated(object sender, BreadUpdatedEventArgs e)
        {
            if (onBreadUpdated != null)
            {
                onBreadUpdated(sender, e);
            }
        }

        /// <summary>
        /// Entry point the server uses to push a message. It simply routes through the handler
        /// above.
        /// </summary>
        public void RaiseMessageEvent(MessageEventArgs e)
        {
            RemotingClient_onMessageEvent(e);
        }

        /// <summary>
        /// Static, so all instances in the process share one server proxy. It is assigned only by
        /// ChannelRegAndServerConn, while _serverConn is still false.
        /// </summary>
        private static IRemotingServer _server;
        /// <summary>
        /// Set per instance by Connect. Almost every configuration member dereferences it, so those
        /// members throw NullReferenceException before Connect.
        /// </summary>
        private IRemotingConfig _serverConfig;
        /// <summary>
        /// Set by Connect from the server. It backs SaveSets, SaveSetServerManager and the save-set
        /// lookups.
        /// </summary>
        private IRemotingSaveSetManager _saveSetServerManager;
        private static WellKnownClientTypeEntry _remoteEntry;

        /// <summary>
        /// True once RegisterChannel or ConfigureClient has set up channels. UnregisterChannels
        /// resets it, so the next ChannelRegAndServerConn registers a channel again.
        /// </summary>
        private static bool _chanReg;
        /// <summary>
        /// Set once by ConnectToServer and never cleared in this class. A later Connect, even one
        /// after a failure, reuses the same _server proxy over the newly registered channel.
        /// </summary>
        private static bool _serverConn;

        private string _productName;

        /// <summary>
        /// Chains each raw progress event to its UI-typed counterpart. Because of this, the
        /// ...ProgressRaise methods reach the onUI events with no further wiring.
        /// </summary>
        public RemotingClient()
        {
            onRestoreProgress += RemotingClient_onRestoreProgress;
            onBackupProgress += RemotingClient_onBackupProgress;
            onUpdateProgress += RemotingClient_onUpdateProgress;
            onSyncProgress += RemotingClient_onSyncProgress;
        }

        /// <summary>
        /// Returning null gives this object an unlimited remoting lease. The runtime never
        /// disconnects it while the server still holds the reference taken in Connect.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Removes every channel registered in the application domain, not only the one this class
        /// created. A failure on one channel is ignored, so the loop always continues to the rest.
        /// </summary>
        private static void UnregisterChannels()
        {
            foreach (var chan in ChannelServices.RegisteredChannels)
            {
                try
                {
                    ChannelServices.UnregisterChannel(chan);
                }
                catch (Exception)
                {
                }
            }
            _chanReg = false;
        }

        private static void RegisterChannel()
        {
            // Only the exact string "true" selects the configuration-file path. A missing key or
            // any other value builds the channel in code.
            string useConfigRemoting = ConfigurationManager.AppSettings["useCfgRemoting"];

            // WorldSid is the well-known SID for all users. Translating it to an NTAccount yields
            // the account name in the local system language, which is why the name is looked up at
            // run time and not written as a constant.
            var si = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            if (null != useConfigRemoting && "true" == useConfigRemoting)
            {
                // Setting the current directory to the application folder makes any relative path
                // used by the configuration load below resolve against that folder.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                var configDoc = new XmlDocument();
                configDoc.Load(configFile);
                // Takes the first channel element anywhere in the file. If there is no such
                // element or it lacks an authorizedGroup attribute, the next line throws
                // NullReferenceException.
                XmlNode channelNode = configDoc.SelectSingleNode("//channel");
                var account = si.Translate(typeof(NTAccount)) as NTAccount;
                // The file is saved only when the stored group name differs from the translated
                // one. After the first run on a given system the file is therefore not rewritten.
                if (channelNode.Attributes["authorizedGroup"].Value != account.Value)
                {
                    channelNode.Attributes["authorizedGroup"].Value = account.Value;
                    configDoc.Save(configFile);
                }
                // The state argument is not read by ConfigureClient, so null is passed.
                ConfigureClient(null);
            }
            else
            {
                // A fresh GUID per process means several client processes never ask for the same
                // IPC port name, and none takes the server's port.
                var properties = new Hashtable { { "portName", Guid.NewGuid().ToString() } };  // randomize the channel portName

                var acc = si.Translate(typeof(NTAccount)) as NTAccount;
                // authorizedGroup limits which accounts may open this process's IPC port, which is
                // the port the server uses to call back. It is set to the all-users group name
                // found above.
                properties["authorizedGroup"] = acc.Value;

                // The binary formatter is used in both directions. TypeFilterLevel.Full on the
                // server side is the level .NET Remoting requires to deserialize incoming calls
                // that carry object references or delegates, such as the server's callbacks into
                // this client.
                var clientProvider = new BinaryClientFormatterSinkProvider();
                var serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                // The second argument is the ensureSecurity flag of RegisterChannel, here set to
                // false.
                ChannelServices.RegisterChannel(new IpcChannel(properties, clientProvider, serverProvider), false);
                _chanReg = true;
            }
        }

        /// <summary>
        /// Loads channels and well-known types from the application configuration file and then
        /// marks the channel as registered, whatever the file contains.
        /// </summary>
        private static void ConfigureClient(object state)
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            foreach (var chan in ChannelServices.RegisteredChannels)
            {
                break;
            }
            _chanReg = true;
        }

        /// <summary>
        /// Registers both interfaces as well-known client types at the same URL and returns a
        /// proxy. Activator.GetObject does not contact the server, so an absent server first shows
        /// up as a RemotingException on the first real call, as PoolServer expects.
        /// </summary>
        private static IRemotingServer ConnectToServer(string url)
        {
            _remoteEntry = new WellKnownClientTypeEntry(typeof(IRemotingServer), url);
            RemotingConfiguration.RegisterWellKnownClientType(_remoteEntry);
            RemotingConfiguration.RegisterWellKnownClientType(new WellKnownClientTypeEntry(typeof(IRemotingSaveSet), url)); 
            _serverConn = true;
            return Activator.GetObject(_remoteEntry.ObjectType, url) as IRemotingServer;
        }
        /// <summary>
        /// Returns the current Windows user's SID in string form, or an empty string when no
        /// identity or user SID is available.
        /// </summary>
        private string GetSID()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (null != identity && null != identity.User)
                return identity.User.Value;
            return string.Empty;
        }

        /// <summary>
        /// The order matters. First the channel and proxy are made ready and this object is
        /// marshalled. Then the server is handed this object, and only after that are the save-set
        /// manager, the config object and the preferences fetched, since they come from the
        /// connected server. Any failure is logged, every channel is unregistered and the exception
        /// is rethrown to the caller.
        /// </summary>
        public void Connect()
        {
            try
            {
                ChannelRegAndServerConn();

                // Marshal registers this object with the remoting runtime, so it can be reached
                // through the channel once its reference is passed to the server.
                var objRef = RemotingServices.Marshal(this);
                //Serialize this ObjREF to initialize its URI
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(ms, objRef);

                // Each Connect call gets a new GUID. It is assigned before _server.Connect, so it
                // already holds a value when this object reaches the server.
                Identifier = System.Guid.NewGuid().ToString();
                _server.Connect(this);
                SetUserPaths();
                _saveSetServerManager = _server.GetRemotingSaveSetManager();
                _serverConfig = _server.GetRemotingConfig();

                ApplicationPreferences = _serverConfig.ApplicationPreferences;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                Log(ex.StackTrace);
                // Resetting the channels clears _chanReg, so a retry registers a fresh channel.
                // _serverConn stays true, so the retry reuses the existing proxy.
                UnregisterChannels();
                throw;
            }
        }

        private static void ChannelRegAndServerConn()
        {
            string url = string.Format("ipc://{0}/GarroTia/GarroTiaServer", GarroTiaInstance.RemotingPort);

            if (!_chanReg)
            {
                RegisterChannel();
            }
            if (!_serverConn)
            {
                _server = ConnectToServer(url);
            }
        }

        /// <summary>
        /// Sorts the save sets by their current BackupOrder and renumbers them consecutively from
        /// 1. OrderBy is stable, so orders 5, 2, 2, 9 become 3, 1, 2, 4, with tied sets keeping
        /// their list order.
        /// </summary>
        private void ReorderSaveSets()
        {
            var saveSetsOrdered = _saveSetServerManager.GetRemotingSaveSets().OrderBy(r => r.Value.BackupOrder);
            int i = 1;
            foreach (var set in saveSetsOrdered)
            {
                var setInfo = set.Value.GetSaveSetInfo();
                // A set whose info comes back null is skipped without taking a number and keeps
                // its old BackupOrder value.
                if (setInfo != null)
                {
                    setInfo.BackupOrder = i;
                    set.Value.BackupOrder = i;
                    // Both the info object and the set's own property get the new number, and the
                    // info is written back to the server.
                    set.Value.SetSaveSetInfo(setInfo);
                    i++;
                }
            }
        }

        public void SaveDiagnosticTestReport(string report)
        {
            _server.SaveDiagnosticTestReport(report);
        }

        /// <summary>
        /// Copying the delegate into a local first means an unsubscribe on another thread between
        /// the null check and the call cannot cause a null invocation. The sender parameter is
        /// ignored in favour of this client.
        /// </summary>
        public void RaiseEventAdded(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handle = OnEventAdded;
            if (handle != null)
                handle(this, e);
        }

        /// <summary>
        /// Startup checks run only while the server reports no active or pending transfer. They
        /// reload preferences, match the machine by motherboard serial, check each save set's
        /// computer id and renumber backup orders. ResumeAbortedBackups then runs in both cases.
        /// </summary>
        public void InitRemotingClient()
        {
            if (!_server.CheckActiveOrPendingTransfer())
            {
                ReloadApplicationPreferences();
                string motherBoardCode = GetMotherBoardSerial();
                // A MaintenanceException thrown anywhere in this block is swallowed, so
                // ReorderSaveSets and ResumeAbortedBackups still run.
                try
                {
                    var computer = CheckComputer(motherBoardCode);
                    if (computer == null)
                    {
                        // Returning from inside the try skips ReorderSaveSets and also
                        // ResumeAbortedBackups.
                        return;
                    }
                    foreach (var saveset  in  SaveSets)
                    {
                        // The cast to ISaveSet throws InvalidCastException if the returned proxy
                        // does not implement that interface.
                        string computerId = ((ISaveSet) GetRemotingSaveSet(saveset.SaveSetID)).GetComputerId();
                        // Throws only when the set's computer id and the motherboard serial are
                        // both non-empty and the id differs from the matched computer's id. That
                        // exception is not caught here, so the reorder and resume steps are
                        // skipped.
                        if (!string.IsNullOrEmpty(computerId) && !string.IsNullOrEmpty(motherBoardCode) &&
                            computerId != computer.Id)
                            throw new ComputerVerificationException();
                    }
                }
                catch (MaintenanceException)
                {
                }
                // resolve Backup Order values if they are invalid
                ReorderSaveSets();
            }

            // Called with false. It runs whether or not a transfer was active, unless the method
            // returned early or threw above.
            _server.ResumeAbortedBackups(false);
        }

        public void LoadExistingSaveSets()
        {
            // Passes this client to the manager, so the asynchronous load has a reference back to
            // this object.
            SaveSetServerManager.LoadSaveSetsAsync(this);
        }

        public bool SynchronizeConfiguration()
        {
             return _serverConfig.SynchronizeConfiguration();
        }

        public bool SaveConfiguration()
        {
            return _serverConfig.SaveConfiguration();
        }

        /// <summary>
        /// Reloads on the server first, then takes the server's preferences object and assigns it
        /// to every save set. If the manager returns a null list, only the client's own copy is
        /// refreshed.
        /// </summary>
        public void ReloadApplicationPreferences()
        {

            _serverConfig.ReloadApplicationPreferences();
            ApplicationPreferences = _serverConfig.ApplicationPreferences;
            if (SaveSets != null)
            {
                foreach (var ss in SaveSets)
                {
                    _saveSetServerManager.GetRemotingSaveSet(ss.SaveSetID).ApplicationPreferences =
                        ApplicationPreferences;
                }
            }
        }

        /// <summary>
        /// Only tells the server to drop this client. Channels, the static proxy and both flags are
        /// left as they are.
        /// </summary>
        public void Disconnect()
        {
            _server.Disconnect(this);
        }

        /// <summary>
        /// Appends one line to a log file under the local application data folder, opening and
        /// closing the file on each call. Any exception while writing is swallowed, so logging
        /// never reaches the caller as an error.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                StreamWriter file = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarraLia_logClient.txt"), true);
                file.WriteLine(message);
                file.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static connectivity probe. It returns null when there is no proxy or the call fails with
        /// a RemotingException, and otherwise returns the server's answer. Exceptions from setting
        /// up the channel or proxy, and other exception types from the call, propagate.
        /// </summary>
        public static bool? PoolServer()
        {
                ChannelRegAndServerConn();

            if (_server == null)
                return null;
            try
            {
                return _server.Poll();
            }
            catch (RemotingException)
            {
                return null;
            }
        }

        public void RaiseOnRestartNeeded()
        {
            RemotingClient_onRestartNeeded(this, null);
        }

        public void RaiseOnAuthenticationException()
        {
            RemotingClient_onAuthenticationException(this, null);
        }

        /// <summary>
        /// Looks up each save set by name through the manager and registers this client as that
        /// set's operation handler. UnregisterOperationHandler below reverses this the same way.
        /// </summary>
        public void RegisterOperationHandler()
        {
            foreach (var saveSet in _saveSetServerManager.GetSaveSetListNames().Select(saveSetName => _saveSetServerManager.GetRemotingSaveSet(saveSetName)))
            {
                saveSet.RegisterOperationHandler(this);
            }
        }

        public void UnregisterOperationHandler()
        {
            foreach (var saveSet in _saveSetServerManager.GetSaveSetListNames().Select(saveSetName => _saveSetServerManager.GetRemotingSaveSet(saveSetName)))
            {
                saveSet.UnRegisterOperationHandler(this);
            }
        }

        public bool CheckActiveOrPendingTransfer()
        {
            return _server.CheckActiveOrPendingTransfer();
        }

        /// <summary>
        /// Null until Connect has fetched the manager from the server.
        /// </summary>
        public IRemotingSaveSetManager SaveSetServerManager
        {
            get
            {
                return _saveSetServerManager;
            }
        }

        public IRemotingSaveSet GetRemotingSaveSet(long saveSetID)
        {
            return _saveSetServerManager.GetRemotingSaveSet(saveSetID);
        }

        public IRemotingSaveSet FindSaveSet(string saveSetName)
        {
            return _saveSetServerManager.FindSaveSet(saveSetName);
        }

        public IRemotingSaveSet CreateDummyRemotingSaveSet()
        {
            return _saveSetServerManager.CreateDummyRemotingSaveSet();
        }

        public void RenameSaveSet(long saveSetId, string newName)
        {
            _saveSetServerManager.RenameSaveSet(saveSetId, newName);
        }

        public IUserInfo UserInfo
        {
            get { return _serverConfig.UserInfo; }
        }

        public void SetUserReportInfo()
        {
            _serverConfig.SetUserReportInfo();
        }

        public bool CheckPassPhraseSignature(string passPhrase)
        {
            return _serverConfig.CheckPassPhraseSignature(passPhrase);
        }

        /// <summary>
        /// The server returns a signature. A locally encrypted copy of it becomes the cipher key,
        /// and the mode is set on the client's preferences. Neither value reaches the server or the
        /// save sets until SavePreferences is called.
        /// </summary>
        public string SetUserEncryptionInfo(EncryptionMode encryptionMode, string passPhrase)
        {
            var signature = _serverConfig.SetUserEncryptionInfo(encryptionMode, passPhrase);
            ApplicationPreferences.Local.EncryptionCipherKey = CryptoManager.LocalEncrypt(signature);
            ApplicationPreferences.Server.EncryptionMode = encryptionMode;
            return signature;
        }



        public void SetUserEncryptionInfo()
        {
            _serverConfig.SetUserEncryptionInfo();
        }

        public bool Authenticate(string UserName, string Password, string language)
        {
            return _serverConfig.Authenticate(UserName, Password, language);
        }

        /// <summary>
        /// After a successful silent login, the result depends on the user's encryption mode.
        /// Generic passes. Specific passes only when a local cipher key is stored. Any other mode
        /// falls through to the registry check in the default branch.
        /// </summary>
        public bool AuthenticateSilently()
        {
            if (_serverConfig.AuthenticateSilently())
            {
                switch (UserInfo.Encryption.EncryptionMode)
                {
                    case EncryptionMode.Generic:
                        return true;
                    case EncryptionMode.Specific:
                        return
                            !string.IsNullOrEmpty(
                                _serverConfig.ApplicationPreferences.Local.EncryptionCipherKey);
                    default:
                        EncryptionMode encryptionMode;
                        // Parsing ignores case. If the registry value is missing or does not
                        // parse, encryptionMode keeps the enum's zero value.
                        Enum.TryParse(RegistryHelper.GetKeyValue<string>("EncryptionMode", ""),true,out encryptionMode);
                        // When the build is not the Pro one or the registry says Generic, generic
                        // encryption is applied with an empty passphrase and the login succeeds.
                        // Otherwise it fails.
                        if(!SoftwareInfo.IsProVersion || encryptionMode == EncryptionMode.Generic)
                        {
                            //simulate setting generic encryption mode
                            SetUserEncryptionInfo(EncryptionMode.Generic,string.Empty);
                            return true;
                        }
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// The password is stored through SetPassword only after the server accepts the change, so
        /// a rejected change leaves the stored password as it was.
        /// </summary>
        public bool ChangePassword(string newPassword)
        {
            bool changed = _serverConfig.ChangePassword(newPassword);
            if (changed)
                _serverConfig.SetPassword(newPassword);
            return changed;
        }

        public bool ChangeProxySettings(bool UseProxy, string ProxyHostName, int ProxyTCPPort, string ProxyUserName, string ProxyPassword, string ProxyDomain)
        {
            return _serverConfig.ChangeProxySettings(UseProxy, ProxyHostName, ProxyTCPPort, ProxyUserName, ProxyPassword, ProxyDomain);
        }

        public IList<ComputerElement> GetListComputers()
        {
            return
            _serverConfig.GetListComputers();
        }

        public void UpdateComputer(string computerId, string computerName, string computerAddress, bool local)
        {
            _serverConfig.UpdateComputer(computerId, computerName, computerAddress, local);
        }

        public void DeleteComputer(string computerId)
        {
            _serverConfig.DeleteComputer(computerId);
        }

        public ComputerElement CreateComputer(string computerName, string computerAddress)
        {
            return _serverConfig.CreateComputer(computerName, computerAddress);
        }

        public ComputerElement GetComputer()
        {
            return _serverConfig.GetComputer();
        }

        public IList<SaveSetElement> GetSaveSets(bool onlyActiveSaveSets)
        {
            return _serverConfig.GetSaveSets(onlyActiveSaveSets);
        }

        public IList<SaveSetElement> GetSaveSetsForComputer(string computerId)
        {
            return _serverConfig.GetSaveSetsForComputer(computerId);
        }


        public SoftwareConfig GetSoftwareConfiguration()
        {
            return _serverConfig.GetSoftwareConfiguration();
        }
        /// <summary>
        /// Sends the server the caller's SID together with four folders resolved for the account
        /// running this process, so the server knows which user the paths belong to. Connect calls
        /// it right after _server.Connect.
        /// </summary>
        public void SetUserPaths()
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var localAppDataPath= Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var profilePath = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            _server.SetUserPaths(GetSID(), documentsPath,localAppDataPath,profilePath,userProfilePath);
        }

        public void CreateSaveSetForComputer(string saveSetName, bool isBackupOffline, SaveSetStorageType storagetype, string storagepath, SaveSetType saveSetType)
        {
            _serverConfig.CreateSaveSetForComputer(saveSetName, isBackupOffline, storagetype, storagepath, saveSetType);
        }

        public ComputerElement CheckComputer(string serial)
        {
            return _serverConfig.CheckComputer(serial);
        }

        public void TestConnection()
        {
            _serverConfig.TestConnection();
        }

        public void DeleteSaveSet(long savesetId, string saveSetName)
        {
            _serverConfig.DeleteSaveSet(savesetId, saveSetName);
        }

        public string GetMotherBoardSerial()
        {
            return _serverConfig.GetMotherBoardSerial();
        }

        /// <summary>
        /// Set by Connect to a new GUID and readable from outside. Only this class can change it.
        /// </summary>
        public string Identifier { get; private set; }

        /// <summary>
        /// Each read asks the manager for the list afresh. It throws NullReferenceException before
        /// Connect.
        /// </summary>
        public IList<IRemotingSaveSet> SaveSets
        {
            get { return _saveSetServerManager.GetSaveSetList(); }
        }

        public ISaveSetPreferences DefaultSaveSetPreferences
        {
            get { return _saveSetServerManager.DefaultSaveSetPreferences; }
        }

        public bool StartupLaunch { get; set; }

        /// <summary>
        /// Runs the remote call on a thread-pool task. Exceptions, remoting errors included,
        /// surface through the returned task.
        /// </summary>
        public Task<DiskUsageInfo> GetDiskUsageAsync(string path)
        {
            return Task.Factory.StartNew(() => _server.GetDiskUsage(path));
        }

        public bool IsServerPaused
        {
            // Reports false when no proxy exists yet, instead of throwing.
            get { return _server != null && _server.IsServerPaused; }
        }

        public void PauseServer()
        {
            _server.PauseServer();
        }

        public void ContinueServer()
        {
            _server.ContinueServer();
        }

        public StorageInfo GetStorageInfo(SaveSetStorageType storageType)
        {
            return _serverConfig.GetStorageInfo(storageType);
        }

        public void StandByScheduler()
        {
            _server.StandByScheduler();
        }

        public void StartScheduler()
        {
            _server.StartScheduler();
        }

        public void PauseAll()
        {
            _server.PauseAll();
        }

        public void ResumeAll()
        {
            _server.ResumeAll();
        }

        public void RaiseOnUserValidationNeeded(ref UserValidationNeededEventArgs e)
        {
            EventHandler<UserValidationNeededEventArgs> handler = onUserValidationNeeded;
            if (handler != null)
                handler(this, e);
        }

        public void ShutdownNow()
        {
            _server.ShutdownNow();
        }

        public void ShutdownAbort()
        {
            _server.ShutdownAbort();
        }

        public void InitBackupStatusTimer(bool value = true)
        {
            _serverConfig.InitBackupStatusTimer(value);
        }

        public void RefreshSaveSets()
        {
            _serverConfig.RefreshSaveSets();
        }

        public bool RefreshSaveSetStatus()
        {
            return _serverConfig.RefreshSaveSetStatus();
        }

        public void UpdateSaveSetStatus(long saveSetId, SaveSetStatus saveSetStatus)
        {
            _serverConfig.UpdateSaveSetStatus(saveSetId, saveSetStatus);
        }

        public void EndOfflineRestore(IList<long> offlineRestoSaveSetList, string driveLetter)
        {
            _serverConfig.EndOfflineRestore(offlineRestoSaveSetList, driveLetter);
        }

        public IList<long> GetRestoreOfflineSaveSets(string driveLetter)
        {
            return _serverConfig.GetRestoreOfflineSaveSets(driveLetter);
        }
        public long GetBackupOfflineDemandeId()
        {
            return _serverConfig.GetBackupOfflineDemandeId();
        }

        public void SetUserProfileAccess(bool isRestricted, string email, string password)
        {
            _serverConfig.SetUserProfileAccess(isRestricted, email, password);
        }

        public bool CheckUserProfilePassword(UserProfile profile, string email, string password)
        {
            return _serverConfig.CheckUserProfilePassword(profile, email, password);
        }

        public void ResetUserProfilePassword(UserProfile profile)
        {
            _serverConfig.ResetUserProfilePassword(profile);
        }

        public IPreferencesManager PreferencesManager
        {
            get { return _server.PreferencesManager; }
        }

        public string EncryptPasswordByPassPhrase(string text)
        {
            return _serverConfig.EncryptPasswordByPassPhrase(text);
        }

        public string DecryptPasswordByPassPhrase(string text)
        {
            return _serverConfig.DecryptPasswordByPassPhrase(text);
        }

        public void SetDriveWatchers()
        {
            _server.SetDriveWatchers();
        }

        public DirectoryItem GetFolderInfo(string path)
        {
            return _server.GetFolderInfo(path);
        }

        public bool IsFolderWritable(string path)
        {
            return _server.IsFolderWritable(path);
        }

        public IList<string> VssRestorableGroups
        {
            get { return _server.VssRestorableGroups; }
        }

        public void ResetAutoImport()
        {
            _serverConfig.ResetAutoImport();
        }

        public List<CustomApplication> GetCustomApplications()
        {
            return _serverConfig.GetCustomApplications();
        }

        public CustomApplication GetCustomApplication(string path)
        {
            return _serverConfig.GetCustomApplication(path);
        }

        public void SetCustomApplications(List<CustomApplication> customApplications)
        {
            _serverConfig.SetCustomApplications(customApplications);
        }

        public void TestCustomApplication(CustomApplication customApplication)
        {
            _serverConfig.TestCustomApplication(customApplication);
        }

        /// <summary>
        /// Not supported on the client side: always throws NotSupportedException.
        /// SetSynchronizationState and the VMware CBT members below do the same.
        /// </summary>
        public void SaveScheduleTasks(long saveSetId, List<Guid> tasksId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Push counterpart of ReloadApplicationPreferences. It assigns the client's preferences
        /// object to the server config and to every save set. It has no null check on SaveSets,
        /// unlike the reload.
        /// </summary>
        public void SavePreferences()
        {
            _serverConfig.ApplicationPreferences = ApplicationPreferences;
            foreach (var ss in SaveSets)
            {
                _saveSetServerManager.GetRemotingSaveSet(ss.SaveSetID).ApplicationPreferences = ApplicationPreferences;
            }
        }

        public void SetPassword(string password)
        {
            _serverConfig.SetPassword(password);
        }

        /// <summary>
        /// Passes this client so the server can deliver results and completion through
        /// RaiseSearchResult and RaiseSearchComplete. The overload below limits the search to one
        /// save set.
        /// </summary>
        public void Search(string searchText)
        {
            _server.Search(searchText, this);
        }

        public void Search(string searchText, int savesetId)
        {
            _server.Search(searchText, savesetId, this);
        }

        public void CancelSearch()
        {
            _server.CancelSearch();
        }

        public IList<ApplicationEvent> GetEvents(DateTime fromDate)
        {
            return _serverConfig.GetEvents(fromDate);
        }

        public void AddEvent(ApplicationEvent appEvent)
        {
            _serverConfig.AddEvent(appEvent);
        }

        public void AddUserAction(string userAction)
        {
            _serverConfig.AddUserAction(userAction);
        }

        public void AddUserCommand(UserCommand command)
        {
            _serverConfig.AddUserCommand(command);
        }

        public void SendUserLog()
        {
            _serverConfig.SendUserLog();
        }

        public IEnumerable<ImpersonationCredentials> GetKnownIdentities()
        {
            return _serverConfig.GetKnownIdentities();
        }

        public IEnumerable<PathCredentials> GetPathIdentities()
        {
            return _serverConfig.GetPathIdentities();
        }

        public void AddOrUpdateKnownIdentity(ImpersonationCredentials cred)
        {
           _serverConfig.AddOrUpdateKnownIdentity(cred);
        }

        public void RemoveKnownIdentity(ImpersonationCredentials cred)
        {
            _serverConfig.RemoveKnownIdentity(cred);
        }

        public void AddOrUpdatePathIdentity(PathCredentials pathCredentials)
        {
            _serverConfig.AddOrUpdatePathIdentity(pathCredentials);
        }

        public void RemovePathIdentity(PathCredentials pathCredentials)
        {
            _serverConfig.RemovePathIdentity(pathCredentials);
        }

        public IEnumerable<FileGroup> GetFileGroups()
        {
            return _serverConfig.GetFileGroups();
        }

        public FileGroup GetDefaultFileGroup(string groupId)
        {
            return _serverConfig.GetDefaultFileGroup(groupId);
        }

        public void AddOrUpdateFileGroup(FileGroup group)
        {
            _serverConfig.AddOrUpdateFileGroup(group);
        }

        public void RemoveFileGroup(FileGroup group)
        {
            _serverConfig.RemoveFileGroup(group);
        }

        public void DoBreadPolling()
        {
            _serverConfig.DoBreadPolling();
        }

        /// <summary>
        /// The getter returns only the local copy. The setter stores the value locally and then
        /// forwards it to the server config, so before Connect it stores the value and then throws
        /// NullReferenceException.
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                _serverConfig.ProductName = value;
            }
        }

        public void ResetEncryptionPassword()
        {
            _serverConfig.ResetEncryptionPassword();
        }

        /// <summary>
        /// Returns a nullable result straight from the server config. The overload without a path
        /// returns a plain bool.
        /// </summary>
        public bool? CheckCredentials(string path, ImpersonationCredentials credentials)
        {
            return _serverConfig.CheckCredentials(path, credentials);
        }

        public bool CheckCredentials(ImpersonationCredentials credentials)
        {
            return _serverConfig.CheckCredentials(credentials);
        }

        public bool CheckServiceCredentials(string domain, string userName, string password)
        {
            return _serverConfig.CheckServiceCredentials(domain, userName, password);
        }

        /// <summary>
        /// Ignores the sender argument and raises with this client as the sender.
        /// </summary>
        public void RaiseSelectionAnalysisComplete(object sender, SelectionAnalysisCompleteEventArgs e)
        {
            if (onSelectionAnalysisComplete != null)
                onSelectionAnalysisComplete(this, e);
        }

        public void RaiseSynchronisation(SynchronisationEventArgs e)
        {
            if (onSynchronisation != null)
            {
                onSynchronisation(this, e);
            }
        }

        public void RaiseBreadUpdated(BreadUpdatedEventArgs e)
        {
            if (onBreadUpdated != null)
            {
                onBreadUpdated(this, e);
            }
        }


        public void ExportConfiguration(string filePath, IList<SaveSetElement> saveSets, bool exportConfig)
        {
            _serverConfig.ExportConfiguration(filePath, saveSets, exportConfig);
        }

        /// <summary>
        /// Runs the synchronous ImportConfiguration on a thread-pool task. The caller must not
        /// dispose the stream until the task has finished.
        /// </summary>
        public Task<IImportConfigResult> ImportConfigurationAsync(Stream stream)
        {
            return Task.Factory.StartNew(() => ImportConfiguration(stream));
        }

        public IImportConfigResult ImportConfiguration(Stream stream)
        {
            return _serverConfig.ImportConfiguration(stream);
        }

        /// <summary>
        /// Snapshot hashes are stored per save set and task id. GetAllLastSnapshotHash returns
        /// every stored hash for one save set.
        /// </summary>
        public void SaveLastSnapshotHash(long saveSetId, Guid taskId, string snapshotHash)
        {
            _serverConfig.SaveLastSnapshotHash(saveSetId, taskId, snapshotHash);
        }
        public string GetLastSnapshotHash(long saveSetId, Guid taskId)
        {
            return _serverConfig.GetLastSnapshotHash(saveSetId, taskId);
        }
        public List<string> GetAllLastSnapshotHash(long saveSetId)
        {
            return _serverConfig.GetAllLastSnapshotHash(saveSetId);
        }

        /// <summary>
        /// The NTFS USN data is keyed by save set and task in the same way, and is managed
        /// alongside InitNtfsUsnInfos and ResetNtfsUsnInfo.
        /// </summary>
        public void SaveNtfsUsnInfos(long saveSetId, Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos)
        {
            _serverConfig.SaveNtfsUsnInfos(saveSetId, taskId, ntfsUsnInfos);
        }

        public List<NtfsUsnInfo> GetNtfsUsnInfos(long saveSetId, Guid taskId)
        {
            return _serverConfig.GetNtfsUsnInfos(saveSetId, taskId);
        }

        public void SetSynchronizationState(long saveSetId, SynchronizationState value)
        {
            throw new NotSupportedException();
        }

        public SynchronizationState GetSynchronizationState(long saveSetId)
        {
            return _serverConfig.GetSynchronizationState(saveSetId);
        }

        /// <summary>
        /// After the server applies the selected imported save sets, preferences are reloaded so
        /// the client copy and every save set pick up the new server state.
        /// </summary>
        public void SetImportedConfiguration(IList<SaveSetElement> selected, bool setConfig, bool scheduleNow = false)
        {
            _serverConfig.SetImportedConfiguration(selected, setConfig, false);
            ReloadApplicationPreferences();
        }

        /// <summary>
        /// Records the check time as DateTime.Now.Ticks, which is local time in 100-nanosecond
        /// units, and pushes preferences through SavePreferences. The message from the server is
        /// returned through updateMessage.
        /// </summary>
        public UpdateInfo CheckForUpdate(out string updateMessage)
        {
            UpdateInfo info = _serverConfig.CheckForUpdate(out updateMessage);
            DateTime lastCheckDate = DateTime.Now;
            ApplicationPreferences.Local.LastUpdateCheckDate = lastCheckDate.Ticks;
            SavePreferences();
            return info;
        }

        /// <summary>
        /// Records the time and saves preferences before asking the server to update, with this
        /// client as the message target. StartScheduler runs afterwards whatever the server
        /// returned, unless that call threw.
        /// </summary>
        public bool UpdateSoftware(SoftwareInstallMethod method)
        {
            ApplicationPreferences.Local.LastUpdateCheckDate = DateTime.Now.Ticks;
            SavePreferences();

            bool launchInstaller = UpdateSoftware(this, method);
            StartScheduler();
            return launchInstaller;
        }

        /// <summary>
        /// The client argument is the IMessage object the server is given for this update, which
        /// lets a caller route messages somewhere other than this client.
        /// </summary>
        public bool UpdateSoftware(IMessage client, SoftwareInstallMethod method)
        {
            return _serverConfig.UpdateSoftware(client, method);
        }

        public void CheckSoftwareInstallInfos()
        {
            _server.CheckSoftwareInstallInfos();
        }

        public IEnumerable<VolumeInformations> GetDisksAndVolumes()
        {
            return _server.GetDisksAndVolumes();
        }

        public int GetPreferredMtu()
        {
            return _server.GetPreferredMtu();
        }

        public int GetConnectedAdapterMtu()
        {
            return _server.GetConnectedAdapterMtu();
        }

        public void SetConnectedAdapterMtu(int mtu)
        {
            _server.SetConnectedAdapterMtu(mtu);
        }

        public ReportStatusInfo GetReportStatusInfo()
        {
            return _server.GetReportStatusInfo();
        }

        public void InitNtfsUsnInfos(long saveSetId)
        {
            _serverConfig.InitNtfsUsnInfos(saveSetId);
        }

        public List<string> GetSystematicExtensions()
        {
            return _serverConfig.GetSystematicExtensions();
        }

        public void SetSystematicExtensions(List<string> systematicExtensions)
        {
            _serverConfig.SetSystematicExtensions(systematicExtensions);
        }

        public void ResetNtfsUsnInfo(long saveSetId, SnapshotElement snapshot)
        {
            _serverConfig.ResetNtfsUsnInfo(saveSetId,snapshot);
        }

        public void SaveVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef, List<VMwareDiskInfo> vMwareDiskInfos)
        {
            throw new NotSupportedException();
        }

        public List<VMwareDiskInfo> GetVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef)
        {
            throw new NotSupportedException();
        }
    }
}
