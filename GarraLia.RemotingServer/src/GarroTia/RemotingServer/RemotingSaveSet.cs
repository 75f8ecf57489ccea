/*
 * Exposes one backup save set to remote clients as a MarshalByRefObject, handing most calls to a
 * wrapped SaveSet business object or to a SelectionCounter for browsing and counting. The
 * constructor registers this object's events and handlers with EventBroker and builds a
 * placeholder SaveSet. InitialiseSaveSet, InitialiseMigrateSaveSet or InitDummySaveSet then
 * replaces it with a SaveSet built on a per-save-set Unity container and creates the
 * SelectionCounter, so those calls must come before anything that uses the counter. Backup and
 * Restore run as actions, queued on the JobScheduler when one resolves, while the client is
 * registered as a progress listener. Progress and message events are fanned out to remote
 * listeners, and any listener that throws a RemotingException is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GarroTia.Business;
using GarroTia.DataAccess;
using GarroTia.IOSystem;
using GarroTia.IOSystem.GroupSystem;
using GarroTia.RemotingServer.Jobs;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Filesystem;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Business.SaveSetContent;
using GarroTia.RemotingSharedLib.Service;
using GarroTia.RemotingSharedLib.Utils;
using log4net;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using GarraLia.Logger;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.VMWare;
using GarraLia.VMwareLib;
using ISaveSet = GarroTia.RemotingSharedLib.Business.ISaveSet;
using IPreferencesManager = GarroTia.RemotingSharedLib.Business.Preferences.IPreferencesManager;

namespace GarroTia.RemotingServer
{
    public partial class RemotingSaveSet : MarshalByRefObject, IRemotingSaveSet, ISaveSet, ISelectionBrowser, IDisposable, IMessage
    {
        /// <summary>
        /// Replaced by each initialise method; until then it holds the placeholder built in the
        /// constructor.
        /// </summary>
        private SaveSet _saveSet;
        /// <summary>
        /// Stays null until InitialiseSaveSet or InitialiseMigrateSaveSet sets it, and
        /// InitDummySaveSet leaves it as it is. Search and GetVisibleRoots open snapshots through
        /// it, and CreateContainerForSaveSet registers it only when it is already set.
        /// </summary>
        private ISaveSetRepository _saveSetRepository;
        /// <summary>
        /// Shared with the caller, who passes it into the constructor. Its values are cast to
        /// IRemotingClient. Every read and write here locks its SyncRoot.
        /// </summary>
        private readonly Hashtable _activeClients;
        /// <summary>
        /// Progress listeners keyed by IMessage.Identifier. A second registration with the same
        /// identifier replaces the first, and all access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, IMessage> _listeners;
        /// <summary>
        /// Set only while the backup action body runs. A backup that is still waiting in the
        /// JobScheduler queue leaves it false.
        /// </summary>
        private bool _backupRun;
        private bool _restoreRun;
        /// <summary>
        /// CancelSearch sets it, and the start of each Search clears it.
        /// </summary>
        private bool _searchCancelled;
        /// <summary>
        /// Search sends matches to the client in lists of this many items, plus one final shorter
        /// list.
        /// </summary>
        private const int SearchBatchSize = 10;
        /// <summary>
        /// Created by the initialise methods. Every counter, branch and group call below needs one
        /// of them to have run first.
        /// </summary>
        private SelectionCounter _selectionCounter;

        /// <summary>
        /// A new GUID for each instance, so two wrappers over the same save set still have
        /// different identifiers.
        /// </summary>
        public string Identifier { get; private set; }

        /// <summary>
        /// InitialiseSaveSet and InitialiseMigrateSaveSet subscribe these to the inner SaveSet's
        /// progress events with +=. That copies the handlers each event holds at that moment, so
        /// handlers added to these events later are not reached from the SaveSet.
        /// </summary>
        public event ProgressHandler onRestoreProgress;
        public event ProgressHandler onBackupProgress;
        public event ProgressHandler onSyncProgress;
        /// <summary>
        /// Subscribed by the initialise methods to handlers that cancel the inner SaveSet's work.
        /// The public Cancel methods raise them. Before initialisation they have no subscribers, so
        /// cancelling does nothing.
        /// </summary>
        public event BackupStopHandler onBackupStop;
        public event RestoreStopHandler onRestoreStop;
        public event SyncStopHandler onSyncStop;

        /// <summary>
        /// Raised by BackupEnded and RestorationEnded, which the Backup and Restore actions call in
        /// their finally blocks.
        /// </summary>
        public event EventHandler onBackupEnded;
        public event EventHandler onRestoreEnded;
        public event EventHandler onSyncEnded;

        #region Ctor

        private static readonly ILog Logger = LogManager.GetLogger("RemotingSaveSet");

        /// <summary>
        /// Events and listeners are registered with EventBroker by string name, so the strings here
        /// must match the names used by the code that raises and consumes them. The SaveSet built
        /// here uses a default SaveSetRepository, and the initialise methods replace it.
        /// </summary>
        public RemotingSaveSet(Hashtable activeClients, string name, long id, SaveSetStatus status)
        {
            _activeClients = activeClients;
            _listeners = new Dictionary<string, IMessage>();

            EventBroker.RegisterEvent(this, "onRestoreProgress", new ProgressHandler(Remoting_onRestoreProgress));
            EventBroker.RegisterEvent(this, "onBackupProgress", new ProgressHandler(Remoting_onBackupProgress));
            EventBroker.RegisterEvent(this, "onSyncProgress", new ProgressHandler(Remoting_onSyncProgress));
            EventBroker.RegisterEvent(this, "onBackupEnded", new EventHandler(RemotingSaveSet_onBackupEnded));
            EventBroker.RegisterEvent(this, "onRestoreEnded", new EventHandler(RemotingSaveSet_onRestoreEnded));
            EventBroker.RegisterEvent(this, "onSyncEnded", new EventHandler(RemotingSaveSet_onSyncEnded));

            EventBroker.RegisterListener("onMessageEvent", new MessageEventHandler(RaiseMessageEvent));
            EventBroker.RegisterListener("onBackupProgressEvent", new ProgressHandler(BackupProgressRaise));
            EventBroker.RegisterListener("onRestoreProgressEvent", new ProgressHandler(RestoreProgressRaise));
            EventBroker.RegisterListener("onSyncProgressEvent", new ProgressHandler(SyncProgressRaise));

            _saveSet = new SaveSet(new SaveSetRepository(), name, id, status);
            Identifier = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// A null lease keeps the remoting infrastructure from disconnecting this object when it
        /// sits idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            //înfinite remoting object lifetime
            return null;
        }

        /// <summary>
        /// Loads the save set's preferences into SaveSetPreferences and stamps
        /// LastAutomaticAnalysisDate only the first time, while it is still zero. The change is
        /// then written back. If GetPreferences returns null, SaveSetPreferences stays null and
        /// nothing is saved.
        /// </summary>
        private void InitPreferences()
        {
            if (_saveSet == null)
                return;

            SaveSetPreferences = _saveSet.GetPreferences();

            if (SaveSetPreferences == null)
                return;

            // already initialized
            if (SaveSetPreferences.LastAutomaticAnalysisDate != 0)
                return;

            // Local time in 100-nanosecond ticks, so any nonzero value marks the preferences as
            // already initialised on later calls.
            SaveSetPreferences.LastAutomaticAnalysisDate = DateTime.Now.Ticks;

            _saveSet.SetPreferences(SaveSetPreferences);
        }

        /// <summary>
        /// Creates a new save set from scratch: it wipes any local database folder for the
        /// element's id, creates a fresh repository there, records the save set info with the
        /// preferences manager and builds the SaveSet. Any exception is logged and rethrown with
        /// its original stack.
        /// </summary>
        public void InitialiseSaveSet(SaveSetElement element, string computerId, bool isBackupOffline, int backupOrder, string storagepath, SaveSetType saveSetType)
        {
            try
            {
                var databaseFolderPath = SaveSet.GetDatabaseFolderPath(element.Id);

                // The recursive delete discards any earlier local data for this id, so the
                // repository below always starts empty.
                if (Directory.Exists(databaseFolderPath))
                {
                    Directory.Delete(databaseFolderPath, true);
                }

                // Must be assigned before CreateContainerForSaveSet runs, because the container
                // registers the repository only when this field is already set.
                _saveSetRepository = new SaveSetRepository(SaveSet.GetDatabaseFolderPath(element.Id), element.Id);

                // The version string joins the three SoftwareInfo parts with dots; for example
                // version 5, revision 2 and build 110 give "5.2.110".
                ServiceLocator.Current.GetInstance<IPreferencesManager>().SetSaveSetInfo(element.Id, element.Name, computerId,
                    String.Format("{0}.{1}.{2}", SoftwareInfo.SoftwareVersion, SoftwareInfo.SoftwareRevision, SoftwareInfo.SoftwareBuild),
                    isBackupOffline, backupOrder, element.StorageType, storagepath, saveSetType);

                // LocalStoragePath keeps the given path only for local storage. Every other
                // storage type stores an empty string.
                _saveSet = new SaveSet(CreateContainerForSaveSet(element), element.Name, element.Id)
                {
                    SaveSetElement = element,
                    SaveSetID = element.Id,
                    IsBackupOffline = isBackupOffline,
                    BackupOrder = backupOrder,
                    StorageType = element.StorageType,
                    LocalStoragePath = element.StorageType == SaveSetStorageType.Local ? storagepath : string.Empty,
                    SaveSetType = saveSetType
                };

                // Runs after _saveSet is replaced, because InitPreferences reads and writes
                // through the new SaveSet.
                InitPreferences();

                _saveSet.onRestoreProgress += onRestoreProgress;
                _saveSet.onBackupProgress += onBackupProgress;
                _saveSet.onSyncProgress += onSyncProgress;
                onBackupStop += RemotingSaveSet_onBackupStop;
                onSyncStop += RemotingSaveSet_onSyncStop;
                onRestoreStop += RemotingSaveSet_onRestoreStop;

                // Built after the SaveSet so that it shares that SaveSet's Unity container and the
                // new repository.
                _selectionCounter = new SelectionCounter(_saveSet.UnityContainer, _saveSetRepository, _saveSet.SaveSetElement);
            }
            catch (Exception ex)
            {
                RemotingSaveSet.Logger.Error("Cannot initialise Saveset", ex);
                throw;
            }
        }

        public void SavePreferences()
        {
            _saveSet.SetPreferences(SaveSetPreferences);
        }

        /// <summary>
        /// Rebuilds the wrapper over an existing save set without deleting its database. The
        /// SaveSet is filled from the stored save set info, and that info is refreshed with the
        /// current computer id and software version. It returns false when no info is stored. The
        /// preferences manager is cast to the concrete PreferencesManager, so any other registered
        /// implementation makes the cast throw; that exception is logged and rethrown.
        /// </summary>
        public bool InitialiseMigrateSaveSet(SaveSetElement element)
        {
            try
            {
                var info = ((PreferencesManager)ServiceLocator.Current.GetInstance<IPreferencesManager>()).GetSaveSetInfo(element.Id, false);
                if (info == null) return false;

                _saveSetRepository = new SaveSetRepository(SaveSet.GetDatabaseFolderPath(element.Id), element.Id);
                _saveSet = new SaveSet(CreateContainerForSaveSet(element), element.Name, element.Id)
                {
                    SaveSetElement = element,
                    SaveSetID = Convert.ToInt64(info.SaveSetID),
                    IsBackupOffline = info.IsBackupOffline,
                    BackupOrder = info.BackupOrder,
                    StorageType = info.StorageType,
                    LocalStoragePath = info.LocalStoragePath,
                    SaveSetType = info.SaveSetType
                };

                var saveSetInfo = _saveSet.GetSaveSetInfo();
                var computer = ServiceLocator.Current.GetInstance<IRemotingConfig>().GetComputer();
                var version = string.Format("{0}.{1}.{2}", SoftwareInfo.SoftwareVersion, SoftwareInfo.SoftwareRevision, SoftwareInfo.SoftwareBuild);

                // When no computer is configured, the stored ComputerID is kept.
                if (computer != null)
                    saveSetInfo.ComputerID = computer.Id;

                // The net effect is that the stored version always becomes the running software's
                // version string.
                if (saveSetInfo.Version == null || saveSetInfo.Version != version)
                    saveSetInfo.Version = version;

                // The info is persisted before InitPreferences, which then reads preferences from
                // the same SaveSet.
                _saveSet.SetSaveSetInfo(saveSetInfo);

                InitPreferences();

                _saveSet.onRestoreProgress += onRestoreProgress;
                _saveSet.onBackupProgress += onBackupProgress;
                _saveSet.onSyncProgress += onSyncProgress;
                onBackupStop += RemotingSaveSet_onBackupStop;
                onSyncStop += RemotingSaveSet_onSyncStop;
                onRestoreStop += RemotingSaveSet_onRestoreStop;

                _selectionCounter = new SelectionCounter(_saveSet.UnityContainer, _saveSetRepository, element);
            }
            catch (Exception ex)
            {
                RemotingSaveSet.Logger.Error("Cannot initialise Saveset", ex);
                throw;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Hands out the wrapped SaveSet itself. Calls made through it do not go through this
        /// wrapper, so they do not touch _backupRun, _restoreRun or the listener registration.
        /// </summary>
        public ISaveSetExt SaveSetExt
        {
            get { return _saveSet; }
        }

        /// <summary>
        /// Resolved from the service locator on each access and never cached.
        /// </summary>
        public IHttpProtocolProvider ProtocolProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IHttpProtocolProvider>();
            }
        }

        public SaveSetStorageType StorageType
        {
            get
            {
                return _saveSet.StorageType;
            }
            set
            {
                _saveSet.StorageType = value;
            }
        }

        public string LocalStoragePath
        {
            get { return _saveSet.LocalStoragePath; }
            set { _saveSet.LocalStoragePath = value; }
        }

        public bool IsDisconnectable
        {
            // This is the only SaveSet-backed property here that tolerates a null _saveSet; it
            // returns false in that case.
            get { return _saveSet?.IsDisconnectable ?? false; }
        }

        public string DisconnectedStoragePath
        {
            get { return _saveSet.DisconnectedStoragePath; }
        }

        public SaveSetType SaveSetType
        {
            get { return _saveSet.SaveSetType; }
            set { _saveSet.SaveSetType = value; }
        }

        /// <summary>
        /// This and the next two handlers re-raise progress under event names through EventBroker.
        /// The constructor attached them with RegisterEvent.
        /// </summary>
        private static void Remoting_onRestoreProgress(Object sender, ProgressEventArgs e)
        {
            EventBroker.Raise("onRestoreProgress", sender, e);
        }

        private static void Remoting_onBackupProgress(Object sender, ProgressEventArgs e)
        {
            EventBroker.Raise("onBackupProgress", sender, e);
        }

        private static void Remoting_onSyncProgress(Object sender, ProgressEventArgs e)
        {
            EventBroker.Raise("onSyncProgress", sender, e);
        }

        /// <summary>
        /// This and the next two handlers turn the stop events raised by the public Cancel methods
        /// into cancel calls on the current SaveSet.
        /// </summary>
        private void RemotingSaveSet_onRestoreStop(object sender, EventArgs e)
        {
            _saveSet.CancelRestore();
        }

        private void RemotingSaveSet_onBackupStop(object sender, EventArgs e)
        {
            _saveSet.CancelBackup();
        }

        private void RemotingSaveSet_onSyncStop(object sender, EventArgs e)
        {
            _saveSet.CancelSynchronisation();
        }

        /// <summary>
        /// This and the next two handlers re-raise the ended events through EventBroker under the
        /// same names.
        /// </summary>
        private static void RemotingSaveSet_onBackupEnded(object sender, EventArgs e)
        {
            EventBroker.Raise("onBackupEnded", sender, e);
        }

        private static void RemotingSaveSet_onRestoreEnded(object sender, EventArgs e)
        {
            EventBroker.Raise("onRestoreEnded", sender, e);
        }

        private static void RemotingSaveSet_onSyncEnded(object sender, EventArgs e)
        {
            EventBroker.Raise("onSyncEnded", sender, e);
        }

        /// <summary>
        /// Copies the entries under the lock, so remote calls run without holding it. A Hashtable
        /// enumerator would throw if another thread changed the table during a long fan-out.
        /// </summary>
        private IEnumerable<DictionaryEntry> GetActiveClients()
        {
            var clients = new List<DictionaryEntry>();
            lock (_activeClients.SyncRoot)
            {
                clients.AddRange(_activeClients.Cast<DictionaryEntry>());
            }
            return clients;
        }

        /// <summary>
        /// Removes by key under the lock. A key that is already gone is ignored by
        /// Hashtable.Remove.
        /// </summary>
        private void RemoveDeadClients(IEnumerable<DictionaryEntry> clients)
        {
            lock (_activeClients.SyncRoot)
            {
                foreach (var deadClient in clients)
                {
                    _activeClients.Remove(deadClient.Key);
                }
            }
        }

        /// <summary>
        /// Sends the message to every active client. A client that throws RemotingException is
        /// treated as dead and removed after the loop. Any other exception leaves the loop and
        /// propagates, so later clients get nothing and no dead clients are removed.
        /// </summary>
        private void RemotingSaveSet_onMessageEvent(MessageEventArgs e)
        {
            var deadClients = new List<DictionaryEntry>();

            foreach (var client in GetActiveClients())
            {
                try
                {
                    ((IRemotingClient)client.Value).RaiseMessageEvent(e);
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    deadClients.Add(client);
                }
            }
            RemoveDeadClients(deadClients);
        }

        public IList<IReportInfo> GetReportInfos()
        {
            return _saveSet.GetReportInfos();
        }

        public bool IsDisconnectedReport(string uuid)
        {
            return _saveSet.IsDisconnectedReport(uuid);
        }

        public IEnumerable<FileFilter> GetFileFiltersForSelection()
        {
            return _saveSet.GetBackupFileFilters();
        }

        public void SetBackupFileFilters(IEnumerable<FileFilter> fileFilters)
        {
            _saveSet.SetBackupFileFilters(fileFilters);
        }

        public void SetFileFiltersForPaths(IEnumerable<FilterItemTuple> filterTuples)
        {
            _saveSet.SetFileFiltersForPaths(filterTuples);
        }

        public void UpdateReportInfo(IReportInfo reportInfo)
        {
            _saveSet.UpdateReportInfo(reportInfo);
        }

        /// <summary>
        /// Downloads reports from the server only when none are stored locally, then adds them
        /// ordered by BeginTime with the oldest first. An empty server list adds nothing. Failures
        /// are only logged, so callers never see an exception from here.
        /// </summary>
        public void InitialiseReports()
        {
            try
            {
                if (!GetReportInfos().Any())
                {
                    var reports = ProtocolProvider.GetReports(SaveSetID).OrderBy(r => r.BeginTime).ToList();

                    if (reports.Any())
                    {
                        _saveSet.AddReports(reports);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(String.Format("Reports not downloaded from server for saveset {0}", SaveSetName), ex);
            }
        }

        #region IRemotingSaveSet Membres

        public delegate void BackupStopHandler(object sender, EventArgs e);
        public delegate void RestoreStopHandler(object sender, EventArgs e);
        public delegate void SyncStopHandler(object sender, EventArgs e);

        /// <summary>
        /// Raises onBackupStop, whose handler calls the SaveSet's CancelBackup. Before an
        /// initialise method has subscribed it, this does nothing.
        /// </summary>
        public void CancelBackup()
        {
            onBackupStop?.Invoke(this, new EventArgs());
        }

        public void CancelRestore()
        {
            onRestoreStop?.Invoke(this, new EventArgs());
        }

        public void CancelSynchronisation()
        {
            onSyncStop?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// False when no SaveSet is set; otherwise the SaveSet decides.
        /// </summary>
        public bool CheckForSync()
        {
            return _saveSet != null && _saveSet.CheckForSync();
        }

        /// <summary>
        /// Like the other counter calls, this throws if no initialise method has created the
        /// selection counter yet.
        /// </summary>
        public void CancelSelectionCounter(String path)
        {
            _selectionCounter.CancelSelectionCounter(path);
        }

        public void CancelSelectionCounters()
        {
            _selectionCounter.CancelSelectionCounters();
        }

        public void StartCountBackupSelectionFiles(IMessage client, ISelectionItem selectionItem, string id, IEnumerable<FileFilter> fileFilters, ScanOptions scanOptions, SnapshotElement snapshot = null, string letterDrive = null)
        {
            _selectionCounter.StartCountBackupSelectionFiles(client, selectionItem, id, fileFilters, scanOptions, snapshot, letterDrive);
        }

        public IPreferencesManager PreferencesManager
        {
            get { return _saveSet.PreferencesManager; }
        }

        public void StartCountBackupSelectionFilesForGroup(IMessage client, ISelectionItem selectionItem, string id, SnapshotElement snapshot = null, string letterDrive = null)
        {
            _selectionCounter.StartCountBackupSelectionFilesForGroup(client, selectionItem, id, snapshot, letterDrive);
        }

        /// <summary>
        /// A null client is ignored. Registering again with the same identifier overwrites the
        /// earlier entry, so one unregister removes it.
        /// </summary>
        public void RegisterOperationHandler(IMessage client)
        {
            if (client != null)
            {
                lock (_listeners)
                {
                    _listeners[client.Identifier] = client;
                }
            }
        }

        public void UnRegisterOperationHandler(IMessage client)
        {
            if (client != null)
            {
                lock (_listeners)
                {
                    _listeners.Remove(client.Identifier);
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true while the local backup action runs, or
        /// when a SaveSet exists and reports a backup of its own.
        /// </summary>
        public bool CheckForBackup()
        {
            return _backupRun || _saveSet != null && _saveSet.CheckForBackup();
        }

        public bool CheckForRestore()
        {
            return _restoreRun || _saveSet != null && _saveSet.CheckForRestore();
        }

        public void BackupEnded(object sender, EventArgs e)
        {
            onBackupEnded?.Invoke(sender, e);
        }

        public void RestorationEnded(object sender, EventArgs e)
        {
            onRestoreEnded?.Invoke(sender, e);
        }

        /// <summary>
        /// With a JobScheduler the backup is queued and this returns at once, before the backup
        /// runs. Without one it runs on the caller's thread. The key is built from the manual task
        /// id, name and id, and Restore builds its key from the same parts. The finally block
        /// always clears the flag, raises onBackupEnded and unregisters the client; an exception
        /// from the SaveSet then propagates to the scheduler or to the caller.
        /// </summary>
        public void Backup(IMessage client, bool storageLimited)
        {
            Action doBackup = () =>
            {
                // The client is registered before the run starts, so it receives progress from the
                // beginning of this backup.
                RegisterOperationHandler(client);

                _backupRun = true;

                try
                {
                    // Passes this wrapper, which implements IMessage, rather than the remote
                    // client.
                    _saveSet.Backup(this, SharedConstants.ManualTaskId, storageLimited);
                }
                finally
                {
                    _backupRun = false;
                    BackupEnded(this, EventArgs.Empty);
                    UnRegisterOperationHandler(client);
                }
            };

            if (JobScheduler != null)
            {
                JobScheduler.EnqueueAction(JobKind.Backup, JobScheduler.GetJobKey(SharedConstants.ManualTaskId, SaveSetName, false, SaveSetID.ToString()), doBackup);
            }
            else
            {
                doBackup();
            }
        }

        /// <summary>
        /// Application browsing is ended right away on the caller's thread, even when the restore
        /// itself is only queued. The rest follows the same pattern as Backup, using the restore
        /// flag and onRestoreEnded.
        /// </summary>
        public void Restore(IMessage client, string restorePath, RestoreOptions restoreOptions)
        {
            _selectionCounter.EndApplicationsBrowsing();

            Action doRestore = () =>
            {
                RegisterOperationHandler(client);

                _restoreRun = true;

                try
                {
                    _saveSet.Restore(this, restorePath, restoreOptions);
                }
                finally
                {
                    _restoreRun = false;
                    RestorationEnded(this, new EventArgs());
                    UnRegisterOperationHandler(client);
                }
            };

            if (JobScheduler != null)
            {
                JobScheduler.EnqueueAction(JobKind.Restore, JobScheduler.GetJobKey(SharedConstants.ManualTaskId, SaveSetName, false, SaveSetID.ToString()), doRestore);
            }
            else
            {
                doRestore();
            }
        }

        #endregion IRemotingSaveSet Membres

        #region IMessage Membres

        /// <summary>
        /// Sends the message to every client in the shared active-clients table, not only to the
        /// registered operation listeners.
        /// </summary>
        public void RaiseMessageEvent(MessageEventArgs e)
        {
            RemotingSaveSet_onMessageEvent(e);
        }

        #endregion IMessage Membres

        /// <summary>Forwards progress updates to the registered listeners.</summary>
        public void BackupProgressRaise(object sender, ProgressEventArgs e)
        {
            ProgressRaise(sender, e);
        }

        /// <summary>Forwards progress updates to the registered listeners.</summary>
        public void RestoreProgressRaise(object sender, ProgressEventArgs e)
        {
            ProgressRaise(sender, e);
        }

        public void SyncProgressRaise(object sender, ProgressEventArgs e)
        {
            ProgressRaise(sender, e);
        }

        public void UpdateProgressRaise(object sender, ProgressEventArgs e)
        {
            ProgressRaise(sender, e);
        }

        public void RaiseCountBackupSelectionProgress(object sender, ProgressEventArgs e)
        {
        }

        public void SynchroProgressRaise(object sender, ProgressEventArgs e)
        {
            ProgressRaise(sender, e);
        }

        /// <summary>
        /// All the progress entry points end here, and dispatch depends on e.Operation rather than
        /// on which method was called. For example, BackupProgressRaise with a Restore operation
        /// reaches each client's RestoreProgressRaise. Other operation types are sent to nobody.
        /// Listeners are copied under the lock, and any that throw RemotingException are removed by
        /// identifier afterwards.
        /// </summary>
        private void ProgressRaise(object sender, ProgressEventArgs e)
        {
            IMessage[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.Values.ToArray();
            }
            // With no listeners there is nothing to send, so it returns before setting up the
            // dead-client list.
            if (!listeners.Any()) return;

            var deadClients = new List<IMessage>();

            foreach (var client in listeners)
            {
                try
                {
                    switch (e.Operation)
                    {
                        case OperationType.Backup:
                            client.BackupProgressRaise(sender, e);
                            break;

                        case OperationType.Sync:
                            client.SynchroProgressRaise(sender, e);
                            break;

                        case OperationType.Restore:
                            client.RestoreProgressRaise(sender, e);
                            break;
                    }
                }
                catch (System.Runtime.Remoting.RemotingException)
                {
                    deadClients.Add(client);
                }
            }

            foreach (var deadClient in deadClients)
            {
                lock (_listeners)
                {
                    _listeners.Remove(deadClient.Identifier);
                }
            }
        }

        #region ISaveSet Membres

        public SaveSetElement SaveSetElement
        {
            get { return _saveSet.SaveSetElement; }
            set { _saveSet.SaveSetElement = value; }
        }

        public string SaveSetName { get { return _saveSet.SaveSetName; } }

        /// <summary>
        /// Returns the same value as SaveSetID.
        /// </summary>
        [Obsolete] public long SaveSetId { get { return _saveSet.SaveSetID; } }

        public long SaveSetID { get { return _saveSet.SaveSetID; } }

        public SaveSetStatus Status { get { return _saveSet.Status; } set { _saveSet.Status = value; } }

        public int BackupOrder { get { return _saveSet.BackupOrder; } set { _saveSet.BackupOrder = value; } }

        /// <summary>
        /// Resolved from the service locator on each access. RescheduleTask, SetScheduleTasks,
        /// Backup and Restore check it for null.
        /// </summary>
        private JobScheduler JobScheduler
        {
            get
            {
                return ServiceLocator.Current.GetInstance<JobScheduler>();
            }
        }

        public void SetBackupFilters(IList<ISelectionFilter> selectionFilters)
        {
            _saveSet.SetBackupFilters(selectionFilters);
        }

        public void SetBackupSelection(IList<ISelectionItem> selectionFiles)
        {
            _saveSet.SetBackupSelection(selectionFiles);
        }

        public SaveSetInfo GetSaveSetInfo()
        {
            return _saveSet.GetSaveSetInfo();
        }

        public void SetSaveSetInfo(SaveSetInfo info)
        {
            _saveSet.SetSaveSetInfo(info);
        }

        public IList<ISelectionItem> GetSelectionsWithFilters()
        {
            return _saveSet.GetSelectionsWithFilters();
        }

        public string GetComputerId()
        {
            return _saveSet.GetComputerId();
        }

        public void SetComputerId(string computerId)
        {
            _saveSet.SetComputerId(computerId);
        }

        public IList<IScheduleTask> GetScheduleTasks()
        {
            return _saveSet.GetScheduleTasks();
        }

        /// <summary>
        /// The previous tasks are read before the new list is saved, so they are still available
        /// for suspension afterwards. Each is marked Suspended and rescheduled, and only then does
        /// RescheduleTasks apply the saved list. Because that runs last, a task present in both
        /// lists ends up with its new schedule rather than the suspended one.
        /// </summary>
        public void SetScheduleTasks(IList<IScheduleTask> newTasks)
        {
            var prevTasks = _saveSet.GetScheduleTasks();

            _saveSet.SetScheduleTasks(newTasks);

            // reschedule removed tasks
            prevTasks.ForEach(t =>
            {
                t.Suspended = true; // remove trigger
                RescheduleTask(t);
            });

            RescheduleTasks();
        }

        /// <summary>
        /// Each true value means the task should also run straight away. All keys are saved first,
        /// in dictionary order, through the list overload. Without a JobScheduler the method stops
        /// after saving. Otherwise each flagged task is rescheduled at a time chosen by the
        /// scheduler with the server preferences, and that time is logged.
        /// </summary>
        public void SetScheduleTasks(Dictionary<IScheduleTask, bool> tasks)
        {
            // first save tasks
            SetScheduleTasks(tasks.Keys.ToList());

            if (JobScheduler == null) return;

            foreach (var taskToRun in tasks)
            {
                if (taskToRun.Value)
                {
                    // schedule immediately
                    var scheduled = JobScheduler.RescheduleTaskAt(_saveSet, taskToRun.Key, ApplicationPreferences.Server);
                    RemotingSaveSet.Logger.InfoFormat("Immediately {0} backup for saveset '{1}', scheduled at {2:d/M/yyyy HH:mm:ss}",
                        taskToRun.Key.Id, _saveSet.SaveSetName, scheduled);
                }
            }
        }

        /// <summary>
        /// Does nothing when no JobScheduler resolves.
        /// </summary>
        private void RescheduleTask(IScheduleTask task)
        {
            if (JobScheduler != null)
            {
                JobScheduler.RescheduleTask(_saveSet, task);
            }
        }

        public void RescheduleTasks()
        {
            foreach (var task in GetScheduleTasks())
            {
                RescheduleTask(task);
            }
        }

        public IEnumerable<ISelectionFilter> GetBackupFilters()
        {
            return _saveSet.GetBackupFilters();
        }

        public IList<ISelectionItem> GetBackupSelections()
        {
            return _saveSet.GetBackupSelections();
        }

        public void DeleteAllSelectionItems()
        {
            _saveSet.DeleteAllSelectionItems();
        }

        public List<SnapshotElement> GetSnapshotList(string letterDrive = null)
        {
            return _saveSet.GetSnapshotList(letterDrive);
        }

        public SnapshotElement GetLastSnapshot(Guid taskId)
        {
            return _saveSet.GetLastSnapshot(taskId);
        }

        public SnapshotElement GetLastSnapshot()
        {
            return _saveSet.GetLastSnapshot();
        }

        public void LoadSnapshot(IRemotingClient client, long snapshotId, byte[] snapshotHash)
        {
            _saveSet.LoadSnapshot(client, snapshotId, snapshotHash);
        }

        public bool LoadLastSnapshot(IRemotingClient client, Guid taskId)
        {
            return _saveSet.LoadLastSnapshot(client, taskId);
        }

        public bool IsSnapshotToDownload(byte[] snapshotHash)
        {
            return _saveSet.IsSnapshotToDownload(snapshotHash);
        }

        /// <summary>
        /// Search checks this flag before each item. Results already sent to the client stay sent.
        /// </summary>
        public void CancelSearch()
        {
            _searchCancelled = true;
        }

        /// <summary>
        /// Searches the latest snapshot by name and sends matches in batches of SearchBatchSize.
        /// For example, 23 matches arrive as lists of 10, 10 and 3. On cancellation the partial
        /// batch is dropped. With no snapshot, or when the snapshot cannot be opened, nothing is
        /// sent and cancelled reports only whether CancelSearch was called.
        /// </summary>
        public void Search(string searchText, IRemotingClient client, out bool cancelled)
        {
            _searchCancelled = false;
            var snapshot = GetLastSnapshot();
            if (snapshot != null)
            {
                var repo = _saveSetRepository;
                using (var items = repo.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected))
                {
                    if (items != null)
                    {
                        try
                        {
                            var searchResult = new List<SearchResultItem>();
                            foreach (var file in items.GetAllSavedItemsByName(searchText))
                            {
                                if (_searchCancelled)
                                {
                                    break;
                                }

                                var searchItem = new SearchResultItem(
                                    file.FullName,
                                    ((IFilterableFile)file).Size,
                                    ((IFilterable)file).ModificationDate,
                                    file.Id);
                                searchResult.Add(searchItem);

                                if (searchResult.Count >= SearchBatchSize)
                                {
                                    var e = new SearchResultEventArgs(SaveSetName, searchResult);
                                    client.RaiseSearchResult(this, e);
                                    searchResult.Clear();
                                }
                            }

                            if (!_searchCancelled & searchResult.Count > 0)
                            {
                                var e = new SearchResultEventArgs(SaveSetName, searchResult);
                                client.RaiseSearchResult(this, e);
                            }
                        }
                        finally
                        {
                            // The session is closed in finally before the using block disposes the
                            // snapshot, even when a client callback throws.
                            items.CloseSession();
                        }
                    }
                }
            }

            cancelled = _searchCancelled;
        }

        /// <summary>
        /// Null when the scheduler has no next fire time; otherwise it converts the scheduler's
        /// offset time to a UTC DateTime.
        /// </summary>
        public DateTime? GetNextBackupFireUTCTime()
        {
            return JobScheduler.GetNextBackupFireUTCTime(this)?.UtcDateTime;
        }

        /// <summary>
        /// The getter reads IApplicationPreferences from the service locator, but the setter writes
        /// to IRemotingConfig.ApplicationPreferences instead.
        /// </summary>
        public IApplicationPreferences ApplicationPreferences
        {
            get { return ServiceLocator.Current.GetInstance<IApplicationPreferences>(); }
            set
            {
                ServiceLocator.Current.GetInstance<IRemotingConfig>().ApplicationPreferences = value;
            }
        }

        /// <summary>
        /// Filled by InitPreferences and written back by SavePreferences; it may stay null if the
        /// SaveSet had no preferences.
        /// </summary>
        public ISaveSetPreferences SaveSetPreferences { get; set; }

        public bool IsBackupOffline
        {
            get { return _saveSet.IsBackupOffline; }
        }

        public void CancelDownloadReport()
        {
            _saveSet.CancelDownloadReport();
        }

        /// <summary>
        /// Uses only the given path, so the answer does not depend on this save set.
        /// </summary>
        public bool IsLocalDriveConnected(String localStoragePath)
        {
            return BackupLocalHelper.IsLocalDriveConnected(localStoragePath);
        }

        public DateTime? GetNextFireTimeUTC(IScheduleTask task, DateTime after)
        {
            return JobScheduler.GetNextFireTimeUTC(this, task, after)?.UtcDateTime;
        }

        /// <summary>
        /// The server is renamed first. If that throws, neither the local name nor the stored info
        /// is changed. Otherwise both are updated.
        /// </summary>
        public void RenameSaveSet(String newName)
        {
            ProtocolProvider.RenameSaveSet(SaveSetID, newName);
            _saveSet.SaveSetName = newName;

            var saveSetInfo = _saveSet.GetSaveSetInfo();
            saveSetInfo.SaveSetName = newName;
            _saveSet.SetSaveSetInfo(saveSetInfo);
        }

        public void Reconnect()
        {
            _saveSet.Reconnect();
        }

        public void AnalyzeSelection(IList<ISelectionItem> selections, IRemotingClient client, IEnumerable<FileFilter> fileFilters)
        {
            _saveSet.AnalyzeSelection(selections, client, fileFilters);
        }

        public void DisposeDiskAnalyzer()
        {
            _saveSet.DisposeDiskAnalyzer();
        }

        public IList<AnalysisResultFileItem> GetFilesAnalysisResult(FileFilter[] filters, string sortProperty, System.ComponentModel.ListSortDirection sortDirection)
        {
            return _saveSet.GetFilesAnalysisResult(filters, sortProperty, sortDirection);
        }

        public IList<AnalysisResultFolderItem> GetFoldersAnalysisResult(FileFilter[] filters, string sortProperty, System.ComponentModel.ListSortDirection sortDirection)
        {
            return _saveSet.GetFoldersAnalysisResult(filters, sortProperty, sortDirection);
        }

        public IList<AnalysisResultVirtualMachineItem> GetVirtualMachinesAnalysisResult(FileFilter filter)
        {
            return _saveSet.GetVirtualMachinesAnalysisResult(filter);
        }

        public void EndApplicationsBrowsing()
        {
            _selectionCounter.EndApplicationsBrowsing();
        }

        public void CancelSelectionAnalysis()
        {
            _saveSet.CancelSelectionAnalysis();
        }

        /// <summary>
        /// Builds a container for one save set. Global services are copied in as instances from the
        /// service locator, the browsers, crypto service, log service and VM host are registered as
        /// types, and the element itself is registered. The repository is registered only if
        /// _saveSetRepository is already set, so callers that want it in the container must assign
        /// it first.
        /// </summary>
        private UnityContainer CreateContainerForSaveSet(SaveSetElement element)
        {
            UnityContainer unityContainer = new UnityContainer();

            IFileSystem fileSystem = ServiceLocator.Current.GetInstance<IFileSystem>();
            unityContainer.RegisterInstance<IFileSystem>(fileSystem);

            unityContainer.RegisterInstance<ITimeService>(TimeService.Current);

            unityContainer.RegisterInstance<IEnvironment>(ServiceLocator.Current.GetInstance<IEnvironment>());

            IVssHelper vssHelper = ServiceLocator.Current.GetInstance<IVssHelper>();
            unityContainer.RegisterInstance<IVssHelper>(vssHelper);

            unityContainer.RegisterType<RemotingApplicationBrowser>();
            unityContainer.RegisterType<RemotingVolumeBrowser>();
            unityContainer.RegisterType<RemotingSnapshotBrowser>();

            if (_saveSetRepository != null)
            {
                unityContainer.RegisterInstance<ISaveSetRepository>(_saveSetRepository);
            }

            unityContainer.RegisterInstance<IUserValidationHelper>(UserValidationHelper.Instance);
            unityContainer.RegisterInstance<IHttpProtocolProvider>(ProtocolProvider);
            unityContainer.RegisterInstance<SaveSetElement>(element);
            unityContainer.RegisterInstance<IApplicationPreferences>(ApplicationPreferences);

            // The cipher key is decrypted once, when the container is built. The single
            // CryptoService per container receives it together with the element's config, so a
            // later change to the stored key does not reach this container.
            var decryptedKey = CryptoManager.LocalDecrypt(ApplicationPreferences.Local.EncryptionCipherKey);
            unityContainer.RegisterType<ICryptoService, CryptoService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(decryptedKey, element.Config));
            // Adds the LogCreation extension to this container before ILogService is registered.
            unityContainer.AddNewExtension<LogCreation>();
            unityContainer.RegisterType<ILogService>();

            unityContainer.RegisterType<IVmHost, VmWareHost>();

            return unityContainer;
        }

        public IList<IReportInfo> GetBackupsInfos()
        {
            return _saveSet.GetBackupsInfos();
        }

        public IList<IReportInfo> GetRestorationsInfos()
        {
            return _saveSet.GetRestorationsInfos();
        }

        /// <summary>
        /// Updates the SaveSet through its own method and then sets its LocalStoragePath property
        /// as well.
        /// </summary>
        public void SetLocalStoragePath(string newPath)
        {
            _saveSet.SetLocalStoragePath(newPath);
            LocalStoragePath = newPath;
        }

        /// <summary>
        /// Broadcasts a StatusUpdated message to every active client.
        /// </summary>
        public void StatusUpdated()
        {
            RaiseMessageEvent(new MessageEventArgs(MessageEventType.StatusUpdated));
        }

        public void CleanDisconnectedFolder(string oldDisconnectedPath = null)
        {
            _saveSet.CleanDisconnectedFolder(oldDisconnectedPath);
        }

        public void DeleteSnapshot(SnapshotElement snapshot)
        {
            _saveSet.DeleteSnapshot(snapshot);
        }

        /// <summary>
        /// Branch loading works by token: this returns a token, GetNextBranchItems polls it with a
        /// timeout, and StopLoadingBranch ends it. This save set's LocalStoragePath is passed along
        /// to the counter.
        /// </summary>
        public long StartLoadingBranch(string path, RemotingSharedLib.Business.SaveSetContent.ScanOptions scanOptions, IEnumerable<FileFilter> fileFilters = null, SnapshotElement snapshot = null, string letterDrive = null)
        {
            return _selectionCounter.StartLoadingBranch(path, scanOptions, fileFilters, snapshot, letterDrive, LocalStoragePath);
        }

        public List<FileSystemItem> GetNextBranchItems(long branchToken, int timeout)
        {
            return _selectionCounter.GetNextBranchItems(branchToken, timeout);
        }

        public void StopLoadingBranch(long branchToken)
        {
            _selectionCounter.StopLoadingBranch(branchToken);
        }

        public void StopLoadingBranches()
        {
            _selectionCounter.StopLoadingBranches();
        }

        /// <summary>
        /// Group loading follows the same token pattern as branches, with its own start, poll and
        /// stop calls.
        /// </summary>
        public long StartLoadingGroup(string path, SnapshotElement snapshot = null, string letterDrive = null)
        {
            return _selectionCounter.StartLoadingGroup(path, snapshot, letterDrive);
        }

        public List<GroupItem> GetNextGroupItems(long branchToken, int timeout)
        {
            return _selectionCounter.GetNextGroupItems(branchToken, timeout);
        }

        public List<FileItem> GetGroupFileItems(long branchToken, int timeout)
        {
            return _selectionCounter.GetGroupFileItems(branchToken, timeout);
        }

        public void StopLoadingGroup(long groupToken)
        {
            _selectionCounter.StopLoadingGroup(groupToken);
        }

        public void StopLoadingGroups()
        {
            _selectionCounter.StopLoadingGroups();
        }

        public FileSystemState GetFileSystemState(String path, FileAttributeType type, IList<FileFilter> fileFilters)
        {
            return _saveSet.GetFileSystemState(path, type, fileFilters);
        }

        public List<VirtualMachineInfo> GetRestorableVirtualMachine(SnapshotElement snapshot, string letterDrive)
        {
            return _selectionCounter.GetRestorableVirtualMachine(snapshot, letterDrive);
        }

        /// <summary>
        /// Application browsing is ended before the selection manager is reset for the given mode.
        /// </summary>
        public void ResetSelectionManager(bool isBackupMode)
        {
            _selectionCounter.EndApplicationsBrowsing();
            _saveSet.ResetSelectionManager(isBackupMode);
        }

        public void SaveSelectionManager()
        {
            _saveSet.SaveSelectionManager();
        }

        public SelectionItemState ToggleSelectionState(String selectionPath, FileAttributeType type)
        {
            return _saveSet.ToggleSelectionState(selectionPath, type);
        }

        public SelectionItemState GetSelectionState(String selectionPath, FileAttributeType type)
        {
            return _saveSet.GetSelectionState(selectionPath, type);
        }

        public IList<ISelectionItem> GetSelectionItems()
        {
            return _saveSet.GetSelectionItems();
        }

        public void SetSelectionItems(bool isBackupMode, IList<ISelectionItem> selections)
        {
            _saveSet.SetSelectionItems(isBackupMode, selections);
        }

        public IList<FileItem> GetExcludedItems()
        {
            return _saveSet.GetExcludedItems();
        }

        public IList<GroupItem> GetExcludedGroups()
        {
            return _saveSet.GetExcludedGroups();
        }

        public IList<FileItem> GetNotSavedItems(SnapshotElement snapshot)
        {
            return _saveSet.GetNotSavedItems(snapshot);
        }

        public IList<GroupItem> GetNotSavedGroups(SnapshotElement snapshot)
        {
            return _saveSet.GetNotSavedGroups(snapshot);
        }

        /// <summary>
        /// Builds a SaveSet with a null name and id 0 over a default BackupConfig, and a selection
        /// counter, so browsing can work without a real save set. It creates no repository, loads
        /// no preferences and subscribes no stop handlers.
        /// </summary>
        public void InitDummySaveSet()
        {
            var config = new BackupConfig();
            var element = new SaveSetElement() { Config = config };

            _saveSet = new SaveSet(CreateContainerForSaveSet(element), null, 0);

            _selectionCounter = new SelectionCounter(_saveSet.UnityContainer, _saveSetRepository, element);
        }

        public Dictionary<QuickAccessFolders, string> GetQuickAccessFolders()
        {
            return RegistryHelper.GetQuickAccessFolders(ServiceLocator.Current.GetInstance<IApplicationPreferences>());
        }

        /// <summary>
        /// visibleRoots holds four flags. Index 0 means some quick access folder exists in the
        /// snapshot, 1 means local roots, 2 means network roots and 3 means restorable groups. A
        /// null array is replaced by four trues and handed back through ref. The returned
        /// dictionary is empty for application save sets or when a granular group is given.
        /// </summary>
        public Dictionary<QuickAccessFolders, bool> GetVisibleRoots(ref bool[] visibleRoots, long? granularGroupId,
            Dictionary<QuickAccessFolders, string> quickAccessFolders, SnapshotElement snapshot, string letterDrive = null)
        {
            if (visibleRoots == null)
            {
                visibleRoots = new bool[] { true, true, true, true };
            }

            var folders = new Dictionary<QuickAccessFolders, bool>();

            if (SaveSetType == SaveSetType.Application || granularGroupId != null)
            {
                // application and specific granular group cannot browse file system
                visibleRoots[0] = false;
                visibleRoots[1] = true;
                visibleRoots[2] = false;
                visibleRoots[3] = false;
            }
            else
            {
                // check favorites is not empty and exits in snapshot
                using (var snapdata = _saveSetRepository.OpenSnapshot(snapshot.Hash, snapshot.Id, snapshot.IsDisconnected, letterDrive))
                {
                    // A folder counts as present only when its path resolves to a folder in this
                    // snapshot; this path needs a non-null snapshot.
                    folders = quickAccessFolders.ToDictionary(folder => folder.Key, folder => snapdata.GetFolderByPath(folder.Value) != null);
                
                    // check there is at least one folder for each root type
                    visibleRoots[0] = folders.Any(folder => folder.Value);
                    // @"\\" and "\\\\" are the same two-backslash prefix. Roots of C:\ and
                    // \\server\share set both index 1 and index 2. A snapshot with no roots sets
                    // index 1 to false, because All is true on an empty sequence.
                    visibleRoots[1] = !snapdata.GetRoots().All(root => root.FullName.StartsWith(@"\\"));
                    // The \\?\ root is not counted as a network root.
                    visibleRoots[2] = snapdata.GetRoots().Any(root => root.FullName.StartsWith("\\\\") && !root.FullName.Equals(@"\\?\"));
                    // Counts only the groups whose parent id is null.
                    visibleRoots[3] = snapdata.GetRestorableGroupsByParentId(null).Any();
                }
            }

            return folders;
        }

        #endregion
    }
}
