/*
 * Keeps the service's registry of remoting savesets in memory: a dictionary keyed by saveset id
 * that the create, load, rename, find and delete methods read or update. LoadSaveSetsAsync is the
 * startup path. It may install a critical update and stop there, and it pulls configuration from
 * the server when the local one is missing. It then rebuilds each configured saveset, reschedules
 * its tasks and downloads last snapshots, marks the installation configured and starts a 15-minute
 * status timer. Loading errors become a localized error message for the client, and a non-null
 * client always receives a completed synchronisation event. The IProcessControl members forward to
 * the first saveset that has a running process, and Dispose cancels running transfers and waits
 * for each one to end.
 */
namespace GarroTia.RemotingServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections;
    using System.ServiceModel;

    using log4net;
    using Microsoft.Practices.ServiceLocation;
    using RemotingSharedLib;
    using RemotingSharedLib.Business;
    using RemotingSharedLib.Business.Communication;
    using RemotingSharedLib.Business.Preferences;
    using RemotingSharedLib.Business.UserContent;
    using RemotingSharedLib.Exceptions;
    using RemotingSharedLib.Utils;
    using GarraLia.ServiceCommon.Protocols;
    using Localization;

    using RemotingSharedLib.Business.Exceptions;

    using RemotingSharedLib.Business.SaveSetContent;
    using System.Timers;

    public class RemotingSaveSetManager : MarshalByRefObject, IRemotingSaveSetManager, IProcessControl, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger("RemotingSaveSetManager");
        /// <summary>
        /// Registry keyed by saveset id. GetRemotingSaveSets hands out this same instance, so
        /// callers see later additions and removals.
        /// </summary>
        private readonly Dictionary<long, IRemotingSaveSet> _saveSetList;
        /// <summary>
        /// Shared client table from the constructor, handed to every saveset: wrapped with
        /// Hashtable.Synchronized for created and loaded savesets, passed unwrapped to the dummy
        /// saveset.
        /// </summary>
        private readonly Hashtable _activeClients;
        /// <summary>
        /// Set to true only at the very end of a successful load, so a failed load leaves it false
        /// and a later call repeats the whole load.
        /// </summary>
        private bool _isSavesetsLoaded;
        /// <summary>
        /// Created by InitBackupOfflineTimer; InitBackupStatusTimer and CheckBackupStatus both
        /// expect it to exist already.
        /// </summary>
        private Timer _backupStatusTimer;

        /// <summary>
        /// Lazily built dummy saveset that CreateDummyRemotingSaveSet reuses; it is never placed in
        /// the registry.
        /// </summary>
        private RemotingSaveSet _defaultSaveSet;

        /// <summary>
        /// Resolved from the service locator on every access and cast with "as", so it yields null
        /// if the registered IRemotingConfig is not a RemotingConfig.
        /// </summary>
        private RemotingConfig RemotingConfig
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IRemotingConfig>() as RemotingConfig;
            }
        }

        private IPreferencesManager PreferencesManager
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IPreferencesManager>();
            }
        }

        /// <summary>
        /// A null lease tells .NET remoting that this object never expires, so clients keep their
        /// reference for the life of the service.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public RemotingSaveSetManager(Hashtable activeClients)
        {
            _saveSetList = new Dictionary<long, IRemotingSaveSet>(new GenericCompare<long>());
            _activeClients = activeClients;
        }

        public bool IsSaveSetsLoaded
        {
            get { return _isSavesetsLoaded; }
        }

        public ISaveSetPreferences DefaultSaveSetPreferences
        {
            get { return ServiceLocator.Current.GetInstance<IPreferencesManager>().GetDefaultSaveSetPreferences(); }
        }

        public bool TransferInProgress
        {
            get { return ServiceLocator.Current.GetInstance<JobScheduler>().CheckActiveOrPendingTransfer(); }
        }

        public IRemotingSaveSet CreateRemotingSaveSet(SaveSetElement element, string computerId, bool isBackupOffline, int backupOrder, string storagepath, SaveSetType saveSetType)
        {
            // Stored under the id taken from the initialised SaveSetExt. An existing entry with
            // that id is simply overwritten, unlike in LoadRemotingSaveSet.
            var remotingSaveSet = new RemotingSaveSet(Hashtable.Synchronized(_activeClients), element.Name, element.Id);
            
                remotingSaveSet.InitialiseSaveSet(element, computerId, isBackupOffline, backupOrder, storagepath, saveSetType);
                _saveSetList[remotingSaveSet.SaveSetExt.SaveSetID] = remotingSaveSet;
                return remotingSaveSet;
        }

        public IRemotingSaveSet GetRemotingSaveSet(Int64 saveSetId)
        {
             // Scans the values by their SaveSetID instead of using a key lookup; returns null
             // when nothing matches.
             return _saveSetList.Where(k=>k.Value.SaveSetID == saveSetId).Select(k=>k.Value).FirstOrDefault();
        }

        public IRemotingSaveSet CreateDummyRemotingSaveSet()
        {
            // The first call builds the dummy with a null name, id 0 and Invalid status. Later
            // calls only refresh its preferences, so every caller gets the same instance.
            if (_defaultSaveSet == null)
            {
                _defaultSaveSet = new RemotingSaveSet(_activeClients, null, 0, SaveSetStatus.Invalid)
                    {
                        SaveSetPreferences = DefaultSaveSetPreferences
                    };
                _defaultSaveSet.InitDummySaveSet();
            }
            else
            {
                _defaultSaveSet.SaveSetPreferences = DefaultSaveSetPreferences;
            }
            return _defaultSaveSet;
        }

        public IRemotingSaveSet FindSaveSet(string saveSetName)
        {
            // Exact string comparison on the name; returns null if no match. If names repeat, the
            // result depends on dictionary enumeration order.
            return _saveSetList.Where(k=>k.Value.SaveSetName == saveSetName).Select(k => k.Value).FirstOrDefault();
        }

        public void RenameSaveSet(Int64 saveSetId, string newName)
        {
            IRemotingSaveSet remotingSaveSet;
            // An unknown id leaves both the saveset and the configuration untouched.
            _saveSetList.TryGetValue(saveSetId, out remotingSaveSet);
            if (remotingSaveSet != null)
            {
                remotingSaveSet.RenameSaveSet(newName);
                // After renaming the live saveset, the matching element in the configured list
                // gets the same name.
                var content = RemotingConfig.GetSaveSets(true).FirstOrDefault(s => s.Id == saveSetId);

                if (content != null)
                    content.Name = newName;
            }
        }

        public IList<IRemotingSaveSet> GetSaveSetList()
        {
            // Returns a new list, so later registry changes do not show in it.
            return _saveSetList.Select(pair => pair.Value).ToList();
        }

        public Dictionary<Int64, IRemotingSaveSet> GetRemotingSaveSets()
        {
            return _saveSetList;
        }
        
        public IList<long> GetSaveSetListNames()
        {
            // Returns the dictionary keys, which are saveset ids.
            return _saveSetList.Select(pair => pair.Key).ToList();
        }

        /// <summary>
        /// Load SaveSets and download data from server.
        /// </summary>
        public void LoadSaveSetsAsync(IRemotingClient client)
        {
            // Holds the element being processed so the general error message can name the saveset
            // that failed; args and ex are filled by the catches and used in finally.
            SaveSetElement saveSetElement = null;
            MessageEventArgs args = null;
            Exception ex = null;

            try
            {
                LanguageHelper.SetLanguageFromRegistry(true);

                // This return still runs the finally block, so the client still gets a completed
                // synchronisation event.
                if (_isSavesetsLoaded)
                    return;

                _logger.Info("Start loading savesets...");

                try
                {
                    string notes;
                    // Only a Critical update is installed here. When InstallUpdate returns true,
                    // loading stops and the loaded flag stays false. An update failure is only
                    // logged, and loading continues.
                    if (RemotingConfig.CheckForUpdate(out notes).Level == UpdateLevel.Critical &&  RemotingConfig.InstallUpdate(client, SoftwareInstallMethod.Automatic))
                    {
                        return;
                    }
                }
                catch (Exception updateEx)
                {
                    _logger.WarnFormat("Cannot install critical update on startup, {0}", updateEx.Message);
                }

                var saveSetList = RemotingConfig.GetSaveSets(true);

                // With no local configuration, the server copy is fetched and reloaded, and the
                // new application preferences are pushed into savesets already in the registry
                // from an earlier call.
                if (!RemotingConfig.ApplicationPreferences.Local.IsConfigured
                    || !PreferencesManager.ConfigExists)
                {
                    PreferencesManager.GetConfigurationFromServer();
                    RemotingConfig.ReloadApplicationPreferences();

                    if (_saveSetList != null)
                    {
                        foreach (var saveSet in _saveSetList)
                        {
                            saveSet.Value.ApplicationPreferences = RemotingConfig.ApplicationPreferences;
                        }
                    }
                }
                PreferencesManager.CheckSaveSetConfig(saveSetList);
                PreferencesManager.MigrateConfiguration();
                
                // Each element replaces any registry entry with the same id through
                // LoadRemotingSaveSet.
                foreach (var element in saveSetList)
                {
                    var createComputer = false;
                    saveSetElement = element;
                    var remotingSaveSet = LoadRemotingSaveSet(client, element);

                    //import saveSet
                    if (!RemotingConfig.ApplicationPreferences.Local.IsConfigured)
                    {
                        ServiceLocator.Current.GetInstance<IHttpProtocolProvider>().AttachSaveSetToComputer(element.Id);
                        createComputer = true;
                    }

                    if (createComputer)
                    {
                            remotingSaveSet.SetComputerId(RemotingConfig.GetComputer().Id);
                    }

                    if (remotingSaveSet != null)
                    {
                        remotingSaveSet.InitialiseReports();
                        try
                        {
                            // Only NotSupportedException is absorbed here; any other exception
                            // ends the whole load in the outer catches.
                            remotingSaveSet.RescheduleTasks();
                        }
                        catch (NotSupportedException licException)
                        {
                            _logger.WarnFormat("Exception when rescheduling tasts from saveset {0}: {1}", remotingSaveSet.SaveSetName, licException);
                        }

                        // Runs only while the installation is not yet configured, which is why
                        // IsConfigured is set to true after this loop rather than before it.
                        DownloadLastSnapshots(client, remotingSaveSet);
                    }
                }

                PreferencesManager.UpdateConfigurationVersion();
                
                // Marked as configured only after every saveset is loaded, so an exception earlier
                // leaves the import path active for the next attempt.
                RemotingConfig.ApplicationPreferences.Local.IsConfigured = true;
                RemotingConfig.SavePreferences();

                PreferencesManager.SaveConfiguration(false);
                
                //push secret key after reimporting computer configuration
                if (RemotingConfig.ApplicationPreferences.Server.EncryptionMode == EncryptionMode.EncryptedWithKeyPhrase)
                {
                    RemotingConfig.SendPassPhrase();
                }

                // Reached at most once per successful load, since the loaded flag blocks later
                // runs.
                InitBackupOfflineTimer();

                _logger.Info("All savesets loaded.");
                _isSavesetsLoaded = true;
            }
            catch (MigrationException migrationException)
            {
                args = new MessageEventArgs
                    {
                        Message = string.Format(Strings.error_cant_migrate, migrationException.SaveSetName, migrationException.VersionFrom,
                                              migrationException.VersionTo),
                        Title = Strings.backup_migration
                    };

                ex = migrationException;
            }
            catch (DataBaseException dataBaseException)
            {
                args = new MessageEventArgs
                    {
                        Message = Strings.retrieve_database_error,
                        Title = Strings.retrieve_database_error_title
                    };

                ex = dataBaseException;
            }
            catch (ConfigurationException configurationException)
            {
                args = new MessageEventArgs
                    {
                        Message = configurationException.Message,
                        Title = Strings.Error_Title
                    };

                ex = configurationException;
            }
            catch (SoftVersionException softVersionEx)
            {
                args = new MessageEventArgs
                    {
                        Message = string.Format(Strings.SoftwareVersion_Error, RemotingConfig.ProductName),
                        Title = Strings.Error_Title
                    };

                _logger.Error("Cannot run load savesets : " + Strings.SoftwareVersion_Error, softVersionEx);

                ex = softVersionEx;
            }
            catch (Exception generalEx)
            {

                ex = generalEx;
                args = new MessageEventArgs
                    {
                        Message = string.Format(Strings.load_saveset_error, saveSetElement != null ? saveSetElement.Name : string.Empty),
                        Title = Strings.retrieve_database_error_title
                    };
            }
            finally
            {
                // Logs first, then sends the error message as type Error, and finally signals
                // completed synchronisation whether loading succeeded or not.
                if (ex != null)
                    _logger.Error("Cannot load savesets", ex);

                if (client != null && args != null)
                {
                    args.MessageType = MessageEventType.Error;
                    client.RaiseMessageEvent(args);
                }

                if (client != null)
                    client.RaiseSynchronisation(new SynchronisationEventArgs { Title = string.Empty, Step = string.Empty, Completed = true });
            }

        }

        /// <summary>
        /// Runs only for disconnectable savesets on an installation not yet configured. It stores
        /// the task ids, then loads each task's last snapshot and records the server's hash for it.
        /// Any exception is logged as a warning and skips this saveset's remaining tasks, but the
        /// outer load goes on.
        /// </summary>
        void DownloadLastSnapshots(IRemotingClient client, RemotingSaveSet remotingSaveSet)
        {
            try
            {
                if (!remotingSaveSet.IsDisconnectable || RemotingConfig.ApplicationPreferences.Local.IsConfigured)
                {
                    return;
                }

                var task = remotingSaveSet.GetScheduleTasks();
                // Saved before the manual task is appended, so the stored ids hold only the
                // scheduled tasks.
                RemotingConfig.SaveScheduleTasks(remotingSaveSet.SaveSetID, task.Select(task1 => task1.Id).ToList());

                //also download data for manual task
                task.Add(new ScheduleTask { Id = SharedConstants.ManualTaskId });
                foreach (var scheduleTask in task)
                {
                    remotingSaveSet.SaveSetExt.LoadLastSnapshot(client, scheduleTask.Id);

                    var snapshotHash = ServiceLocator.Current.GetInstance<IHttpProtocolProvider>()
                                                     .GetLastTaskSnapshotHash(remotingSaveSet.SaveSetID, scheduleTask.Id);

                    RemotingConfig.SaveLastSnapshotHash(remotingSaveSet.SaveSetID, scheduleTask.Id, snapshotHash);
                }
            }
            catch (Exception e)
            {
                _logger.WarnFormat("Exception when downloading last snapshot for saveset {0}: {1}",
                                   remotingSaveSet.SaveSetName, e);

            }
        }

        private RemotingSaveSet LoadRemotingSaveSet(IRemotingClient client, SaveSetElement element)
        {
            // An existing saveset with the same id is disposed before it is replaced.
            if (_saveSetList.ContainsKey(element.Id))
            {
                _saveSetList[element.Id].Dispose();
                _saveSetList.Remove(element.Id);
            }

            var remotingSaveSet = new RemotingSaveSet(Hashtable.Synchronized(_activeClients), element.Name, element.Id);
            // The return value says whether a migration is needed. In that case a backup is
            // started with the new saveset after it is registered and its status and element are
            // set.
            var performMigration = remotingSaveSet.InitialiseMigrateSaveSet(element);

            _saveSetList[element.Id] = remotingSaveSet;
            remotingSaveSet.Status = element.Status;
            remotingSaveSet.SaveSetElement = element;
            if (performMigration)
            {
                remotingSaveSet.Backup(client, true);
            }

            return remotingSaveSet;
        }


        internal void DeleteRemotingSaveSet(IRemotingSaveSet saveSet)
        {
            // Removes only the registry entry, keyed by the saveset's SaveSetExt id.
            _saveSetList.Remove(saveSet.SaveSetExt.SaveSetID);
        }

        public Localization.LocalizedStrings Strings
        {
            get
            {
                return Localization.LocalizedStrings.Instance;
            }
        }

        #region Dispose

        /// <summary>
        /// Savesets are handled one after another. For each, a running backup, restore or
        /// synchronisation is cancelled and then waited for with the largest int timeout.
        /// </summary>
        public void Dispose()
        {
            foreach (var saveSet in _saveSetList.Values)
            {
                if (saveSet.CheckForBackup())
                {
                    saveSet.CancelBackup();
                    saveSet.SaveSetExt.WaitTransferEnd(Int32.MaxValue);
                    _logger.WarnFormat("Backup canceled for saveset {0} (service is stopping)", saveSet.SaveSetName);
                }

                if (saveSet.CheckForRestore())
                {
                    saveSet.CancelRestore();
                    saveSet.SaveSetExt.WaitTransferEnd(Int32.MaxValue);
                    _logger.WarnFormat("Restore canceled for saveset {0} (service is stopping)", saveSet.SaveSetName);
                }

                if (saveSet.CheckForSync())
                {
                    saveSet.CancelSynchronisation();
                    saveSet.SaveSetExt.WaitTransferEnd(Int32.MaxValue);
                    _logger.WarnFormat("synchronisation canceled for saveset {0} (service is stopping)", saveSet.SaveSetName);
                }
            }
        }

        #endregion

        public StorageInfo GetLocalStorageInfo(SaveSetStorageType storageType)
        {
            var cumulatedUsage = new StorageInfo();

            // Sums the file counts and sizes of the savesets with the given storage type. For
            // example, savesets of 10 and 5 files give a count of 15, and no match returns a fresh
            // StorageInfo.
            foreach (var saveSet in _saveSetList.Values.Where(s => s.StorageType == storageType))
            {
                cumulatedUsage.BackupFileCount += saveSet.SaveSetElement.FileCount;
                cumulatedUsage.StorageUsed += saveSet.SaveSetElement.TotalSize;
            }

            return cumulatedUsage;
        }

        #region Service Backup / Synchro process control 

        public bool IsPaused
        {
            get 
            {
                var currentProcess = GetCurrentProcess();

                // False when no saveset has a running process.
                return currentProcess != null ? currentProcess.IsPaused : false;
            }
        }

        public DateTime? AutoStopTime
        {
            get
            {
                var currentProcess = GetCurrentProcess();

                // Reads null and ignores writes when no process is running.
                return currentProcess != null ? currentProcess.AutoStopTime : null;
            }
            set
            {
                var currentProcess = GetCurrentProcess();

                if (currentProcess != null)
                    currentProcess.AutoStopTime = value;
            }
        }

        public void Cancel(bool cancelledByUser)
        {
            var currentProcess = GetCurrentProcess();

            if (currentProcess != null)
                currentProcess.Cancel(cancelledByUser);
        }

        public void Pause()
        {
            var currentProcess = GetCurrentProcess();

            if (currentProcess != null)
                currentProcess.Pause();
        }

        public void Continue()
        {
            var currentProcess = GetCurrentProcess();

            if (currentProcess != null)
                currentProcess.Continue();
        }

        public void CheckStopEvents(long timeout = 0)
        {
            var currentProcess = GetCurrentProcess();

            if (currentProcess != null)
                currentProcess.CheckStopEvents(timeout);
        }

        private IProcessControl GetCurrentProcess()
        {
            // Takes the first non-null process in dictionary order, so if several savesets are
            // busy only that one is paused, cancelled or checked.
            return GetRemotingSaveSets().Values.Select(remotingSaveSet => remotingSaveSet.SaveSetExt.CurrentProcess).FirstOrDefault(process => process != null);
        }

        #endregion
        #region backup status
        public void InitBackupOfflineTimer()
        {
            _backupStatusTimer = new Timer();
            // 15 minutes is 900,000 milliseconds.
            _backupStatusTimer.Interval = new TimeSpan(0, 15, 0).TotalMilliseconds;// 15 minutes
            // System.Timers.Timer raises Elapsed on a thread-pool thread and repeats by default
            // until Enabled is set to false.
            _backupStatusTimer.Elapsed += new ElapsedEventHandler(CheckBackupStatus);
            _backupStatusTimer.Enabled = true;
        }

        public void CheckBackupStatus(Object source, ElapsedEventArgs e)
        {
            try
            {
                if (RemotingConfig.RefreshSaveSetStatus())
                {
                    // When the refresh reports a change, only the first saveset in the registry is
                    // notified.
                    _saveSetList.FirstOrDefault().Value.StatusUpdated();
                }

                // The timer stops once every saveset is Ok. An empty registry also counts as all
                // Ok.
                if (_saveSetList.All(saveSet => saveSet.Value.Status == SaveSetStatus.Ok))
                {
                    _backupStatusTimer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Enable to check backups status", ex);
                // Any error stops the timer until InitBackupStatusTimer(true) or a new
                // InitBackupOfflineTimer call.
                _backupStatusTimer.Enabled = false;
            }
        }
        public void InitBackupStatusTimer(Boolean value)
        {
            // Requires InitBackupOfflineTimer to have run, since the timer field is only assigned
            // there.
            _backupStatusTimer.Enabled = value;
        }

        #endregion
    }
}
