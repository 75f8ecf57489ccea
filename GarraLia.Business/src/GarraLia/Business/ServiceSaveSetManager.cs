/*
 * Keeps the service's save sets in an in-memory map keyed by save set id, and offers lookup,
 * creation, rename, deletion and storage totals over that map. LoadSaveSetsAsync fills the map at
 * startup from the service configuration. It first checks for updates, syncs preferences and
 * migrates them. It then builds each save set, reschedules its tasks and may download its last
 * snapshots. Finally it starts a 15-minute timer that polls save set status. Load errors become a
 * message event for the remoting client. The process-control members forward to the first save set
 * that has a running process. Dispose cancels any backup, restore or sync in progress and waits
 * for it to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using GarraLia.Localization;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Protocols;
using Timer = System.Timers.Timer;

namespace GarraLia.Business
{
    public class ServiceSaveSetManager : IServiceSaveSetManager, IProcessControl, IDisposable
    {
        private readonly IUnityContainer _container;
        /// <summary>
        /// Keyed by SaveSetID. GetSaveSets hands out this same instance, so callers see and can
        /// change the live map.
        /// </summary>
        private readonly Dictionary<long, IServiceSaveSet> _saveSetList;
        private readonly static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set only at the end of a fully successful load. Later LoadSaveSetsAsync calls then skip
        /// loading, but they still reapply the language and raise the completion event.
        /// </summary>
        private bool _isSavesetsLoaded;
        /// <summary>
        /// Null until the first successful load creates it, so InitBackupStatusTimer does nothing
        /// before then.
        /// </summary>
        private Timer _backupStatusTimer;
        /// <summary>
        /// Lazily created shared instance returned by CreateDummySaveSet. It is never added to
        /// _saveSetList.
        /// </summary>
        private ServiceSaveSet _defaultSaveSet;

        #region Ctor

        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private IServiceConfig ServiceConfig
        {
            get { return _container.Resolve<IServiceConfig>(); }
        }

        private IPreferencesManager PreferencesManager
        {
            get { return _container.Resolve<IPreferencesManager>(); }
        }

        public ServiceSaveSetManager(IUnityContainer container)
        {
            _container = container;
            _saveSetList = new Dictionary<long, IServiceSaveSet>(new GenericCompare<long>());
        }

        #endregion
        #region Properties
        private LocalizedStrings Strings
        {
            get { return LocalizedStrings.Instance; }
        }

        /// <summary>
        /// Fetched from the preferences manager on every access, so it reflects the current
        /// defaults.
        /// </summary>
        private ISaveSetPreferences DefaultSaveSetPreferences
        {
            get { return PreferencesManager.GetDefaultSaveSetPreferences(); }
        }

        /// <summary>
        /// Asks the job scheduler each time whether any transfer is active or pending.
        /// </summary>
        public bool TransferInProgress
        {
            get { return _container.Resolve<IJobScheduler>().CheckActiveOrPendingTransfer(); }
        }

        #endregion
        #region Methods

        /// <summary>
        /// The new save set is stored under its own SaveSet.SaveSetID, so an existing entry with
        /// the same id is overwritten.
        /// </summary>
        public IServiceSaveSet CreateSaveSet(SaveSetElement element, string computerId, bool isBackupOffline, int backupOrder, string storagepath, SaveSetType saveSetType)
        {
            var serviceSaveSet = _container.Resolve<ServiceSaveSet>();
            serviceSaveSet.InitialiseSaveSet(element, computerId, isBackupOffline, backupOrder, storagepath, saveSetType);
            _saveSetList[serviceSaveSet.SaveSet.SaveSetID] = serviceSaveSet;
            return serviceSaveSet;
        }

        /// <summary>
        /// Scans the values comparing SaveSetID instead of using the key, and returns null when
        /// nothing matches.
        /// </summary>
        public IServiceSaveSet GetSaveSet(long saveSetId)
        {
            return (from k in _saveSetList
                where k.Value.SaveSetID == saveSetId
                select k.Value).FirstOrDefault();
        }

        /// <summary>
        /// The shared dummy is initialised once. Its preferences are reassigned from the current
        /// defaults on every call, so later preference changes reach callers.
        /// </summary>
        public IServiceSaveSet CreateDummySaveSet()
        {
            if (_defaultSaveSet == null)
            {
                _defaultSaveSet = _container.Resolve<ServiceSaveSet>();
                _defaultSaveSet.SaveSetPreferences = DefaultSaveSetPreferences;
                _defaultSaveSet.InitDummySaveSet();
            }
            else
            {
                _defaultSaveSet.SaveSetPreferences = DefaultSaveSetPreferences;
            }
            return _defaultSaveSet;
        }

        /// <summary>
        /// Returns the first save set whose name matches exactly (ordinal, case-sensitive), in
        /// dictionary enumeration order, or null.
        /// </summary>
        public IServiceSaveSet GetSaveSet(string saveSetName)
        {
            return (from k in _saveSetList
                    where k.Value.SaveSetName == saveSetName
                    select k.Value).FirstOrDefault();
        }

        /// <summary>
        /// An unknown id is ignored. For a known one, the save set is renamed and so is the
        /// matching configuration element, if the configuration still lists that id.
        /// </summary>
        public void RenameSaveSet(long saveSetId, string newName)
        {
            IServiceSaveSet saveSet;
            _saveSetList.TryGetValue(saveSetId, out saveSet);
            if (saveSet != null)
            {
                saveSet.RenameSaveSet(newName);
                var saveSetConfig = ServiceConfig.GetSaveSets(true).FirstOrDefault(s => s.Id == saveSetId);
                if (saveSetConfig != null)
                {
                    saveSetConfig.Name = newName;
                }
            }
        }

        /// <summary>
        /// Builds a new list, so adding to or removing from it does not touch the map.
        /// </summary>
        public IList<IServiceSaveSet> GetSaveSetList()
        {
            return (from pair in _saveSetList select pair.Value).ToList();
        }

        public Dictionary<long, IServiceSaveSet> GetSaveSets()
        {
            return _saveSetList;
        }

        /// <summary>
        /// Steps run in a fixed order: language, update check, preference sync and check,
        /// migration, per-save-set loading, then saving preferences and starting the status timer.
        /// The language is set before the loaded check, so every call reapplies it.
        /// </summary>
        public void LoadSaveSetsAsync(IRemotingClient client)
        {
            // Tracks the element currently being loaded, so the generic error message can name the
            // save set that failed.
            SaveSetElement saveSetElement = null;
            MessageEventArgs messageEvent = null;
            Exception eventException = null;
            try
            {
                //set local language
                LanguageHelper.SetLanguage(_container.Resolve<IServicePlatformFactory>().Configuration.GetKeyValue<string>("Language", null), true);
                if (_isSavesetsLoaded)
                {
                    return;
                }
                if ( _container.IsRegistered<IService>() )
                {
                    _container.Resolve<IService>().CheckSoftwareInstallInfos();
                }

                _logger.Info("Start loading savesets...");
                try
                {
                    string latestVersion;
                    // When a critical update installs, the method returns before loading anything
                    // and _isSavesetsLoaded stays false. A failed check or install is only logged,
                    // and loading continues.
                    if (ServiceConfig.CheckForUpdate(out latestVersion).Level == UpdateLevel.Critical)
                    {
                        if (ServiceConfig.InstallUpdate(SoftwareInstallMethod.Auto))
                        {
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Warn("Cannot install critical update on startup, {0}", e.Message);
                }
                // The element list is read before any fetch from the server below, and the loop
                // walks this list.
                var saveSetElements = ServiceConfig.GetSaveSets(true);

                // On a first run, or when no configuration exists, the configuration is pulled
                // from the server before it is checked and migrated.
                if ( !PreferencesManager.LocalPref.IsConfigured
                    || !PreferencesManager.ConfigExists )
                {
                    PreferencesManager.GetConfigurationFromServer();
                }

                PreferencesManager.CheckSaveSetConfig( saveSetElements );

                PreferencesManager.MigrateConfiguration();

                foreach (var element in saveSetElements)
                {
                    bool createWindowsAccount = false;

                    saveSetElement = element;
                    var serviceSaveSet = LoadSaveSet(element);

                    // While local preferences are not yet marked configured, each save set is
                    // attached to this computer and given the computer's id.
                    if ( !PreferencesManager.LocalPref.IsConfigured )
                    {
                        var httpProtocolProvider = _container.Resolve<IHttpProtocolProvider>();
                        httpProtocolProvider.AttachSaveSetToComputer( element.Id );
                        createWindowsAccount = true;
                    }

                    if (createWindowsAccount)
                    {
                        serviceSaveSet.SetComputerId(ServiceConfig.GetComputer().Id);
                    }

                    if (serviceSaveSet != null)
                    {
                        serviceSaveSet.InitialiseReports();
                        // Only NotSupportedException from rescheduling is tolerated. Any other
                        // exception leaves the loop and aborts the whole load.
                        try
                        {
                            serviceSaveSet.RescheduleTasks();
                        }
                        catch (NotSupportedException ex)
                        {
                            _logger.Warn("Exception when rescheduling tasts from saveset {0}: {1}", serviceSaveSet.SaveSetName, ex);
                        }
                        // Runs inside the same pass that attaches the save set, because
                        // IsConfigured is still false until the flag is set after the loop.
                        DownloadLastSnapshots(client, serviceSaveSet);
                    }
                }

                // These run only after every element has loaded. Marking the preferences
                // configured turns off the attach step and snapshot download on later loads.
                PreferencesManager.UpdateConfigurationVersion();
                PreferencesManager.SetLocalPrefIsConfigured(true);
                PreferencesManager.SaveLocalApplicationPreferences();
                PreferencesManager.SaveConfiguration(false);

                InitBackupOfflineTimer();
                _logger.Info("All savesets loaded.");

                _isSavesetsLoaded = true;
            }
            catch (MigrationException ex)
            {
                // Each known exception type maps to its own localized message. The catch-all at
                // the end names the element being loaded, or uses an empty name if the failure
                // came before the loop.
                messageEvent = new MessageEventArgs
                {
                    Message = string.Format(Strings.error_cant_migrate, ex.SaveSetName, ex.VersionFrom, ex.VersionTo),
                    Title = Strings.backup_migration,
                };
                eventException = ex;
            }
            catch (DataBaseException ex)
            {
                messageEvent = new MessageEventArgs
                {
                    Message = Strings.retrieve_database_error,
                    Title = Strings.retrieve_database_error_title
                };
                eventException = ex;
            }
            catch (ConfigurationException ex)
            {
                messageEvent = new MessageEventArgs
                {
                    Message = ex.Message,
                    Title = Strings.Error_Title
                };
                eventException = ex;
            }
            catch ( SoftVersionException ex )
            {
                messageEvent = new MessageEventArgs
                {
                    Message = string.Format( Strings.SoftwareVersion_Error, ServiceConfig.ProductName ),
                    Title = Strings.Error_Title
                };
                // This exception is logged here and again by the finally block.
                _logger.Error( "Cannot run load savesets : " + Strings.SoftwareVersion_Error, ex );
                eventException = ex;
            }
            catch (Exception ex)
            {
                eventException = ex;
                messageEvent = new MessageEventArgs
                {
                    Message = string.Format (Strings.load_saveset_error, (saveSetElement != null) ? saveSetElement.Name : String.Empty),
                    Title = Strings.retrieve_database_error_title
                };
            }
            finally
            {
                // The finally block also runs on the early returns above. Whenever a client is
                // given, it still receives the completion event.
                if (eventException != null)
                {
                    _logger.Error(eventException, "Cannot load savesets");
                }

                if (client != null && messageEvent != null)
                {
                    // Errors reach the client as a ServiceError message, sent before the
                    // synchronisation event.
                    messageEvent.MessageType = MessageEventType.ServiceError;
                    client.RaiseMessageEvent(messageEvent);
                }

                if (client != null)
                {
                    client.RaiseSynchronisation(new SynchronisationEventArgs
                    {
                        Title = String.Empty,
                        Step = String.Empty,
                        Completed = true
                    });
                }
            }
        }          

        /// <summary>
        /// Removes only the map entry by SaveSet.SaveSetID. A missing id is a no-op.
        /// </summary>
        public void DeleteSaveSet(IServiceSaveSet saveSet)
        {
            _saveSetList.Remove( saveSet.SaveSet.SaveSetID );
        }

        /// <summary>
        /// Sums FileCount and TotalSize over save sets of the requested storage type. For example,
        /// local save sets with 10 and 5 files give BackupFileCount 15. With no match, both totals
        /// stay zero.
        /// </summary>
        public StorageInfo GetLocalStorageInfo(SaveSetStorageType storageType)
        {
            var storageInfo = new StorageInfo();
            foreach (var serviceSaveSet in _saveSetList.Values.Where(s => s.StorageType == storageType))
            {
                storageInfo.BackupFileCount += serviceSaveSet.SaveSetElement.FileCount;
                storageInfo.StorageUsed += serviceSaveSet.SaveSetElement.TotalSize;
            }
            return storageInfo;
        }

        /// <summary>
        /// Enables or disables the status poll, and does nothing before the first successful load.
        /// </summary>
        public void InitBackupStatusTimer(bool value)
        {
            if (_backupStatusTimer != null)
            {
                _backupStatusTimer.Enabled = value;
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Acts only on disconnectable save sets, and only while local preferences are
        /// unconfigured. Exceptions are logged and swallowed, so one save set's failure does not
        /// stop the load.
        /// </summary>
        private void DownloadLastSnapshots(IRemotingClient client, ServiceSaveSet serviceSaveSet)
        {
            try
            {
                if (!serviceSaveSet.IsDisconnectable || PreferencesManager.LocalPref.IsConfigured)
                {
                    return;
                }

                var tasks = serviceSaveSet.GetScheduleTasks();
                // The scheduled task ids are saved before the manual task is appended, so the
                // manual id is not part of the saved schedule list.
                ServiceConfig.SaveScheduleTasks(serviceSaveSet.SaveSetID, tasks.Select(task => task.Id).ToList());

                // The manual task is added so that its last snapshot and hash are also fetched in
                // the loop below.
                tasks.Add(new ScheduleTask { Id = SharedConstants.ManualTaskId });
                foreach (var task in tasks)
                {
                    serviceSaveSet.SaveSet.LoadLastSnapshot(client, task.Id);
                    var hash = _container.Resolve<IHttpProtocolProvider>().GetLastTaskSnapshotHash(serviceSaveSet.SaveSetID, task.Id);
                    // For each task, the snapshot is loaded through the client, then the server's
                    // hash for that task's last snapshot is stored in the configuration.
                    ServiceConfig.SaveLastSnapshotHash(serviceSaveSet.SaveSetID, task.Id, hash);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Exception when downloading last snapshot for saveset {0}: {1}", serviceSaveSet.SaveSetName, ex);
            }
        }

        /// <summary>
        /// An existing entry with the same id is disposed and removed before its replacement is
        /// created. The element's status and the element itself are copied onto the new instance
        /// after initialisation.
        /// </summary>
        private ServiceSaveSet LoadSaveSet(SaveSetElement element)
        {
            if (_saveSetList.ContainsKey(element.Id))
            {
                _saveSetList[element.Id].Dispose();
                _saveSetList.Remove(element.Id);
            }

            var serviceSaveSet = _container.Resolve<ServiceSaveSet>();
            serviceSaveSet.InitialiseMigrateSaveSet(element);
            _saveSetList[element.Id] = serviceSaveSet;

            serviceSaveSet.Status = element.Status;
            serviceSaveSet.SaveSetElement = element;
            return serviceSaveSet;
        }

        /// <summary>
        /// Picks the first save set, in dictionary order, whose SaveSet.CurrentProcess is not null,
        /// and returns null when none has one.
        /// </summary>
        private IProcessControl GetCurrentProcess()
        {
            return (from remotingSaveSet in GetSaveSets().Values select remotingSaveSet.SaveSet.CurrentProcess).FirstOrDefault(process => process != null);
        }

        /// <summary>
        /// The interval is 15 minutes, that is 900000 ms. Each call creates a new timer, and it
        /// fires repeatedly on a thread-pool thread until disabled.
        /// </summary>
        private void InitBackupOfflineTimer()
        {
            _backupStatusTimer = new Timer();
            _backupStatusTimer.Interval = new TimeSpan(0, 15, 0).TotalMilliseconds;
            _backupStatusTimer.Elapsed += CheckBackupStatus;
            _backupStatusTimer.Enabled = true;
        }

        /// <summary>
        /// When the refresh reports changes, only the first save set's StatusUpdated is called.
        /// With an empty map that first entry's Value is null, the call throws, and the catch
        /// disables the timer.
        /// </summary>
        private void CheckBackupStatus(object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                var dataUpdated = ServiceConfig.RefreshSaveSetStatus();
                if ( dataUpdated )
                {
                    _saveSetList.FirstOrDefault().Value.StatusUpdated();
                }

                // The poll stops once every save set is Waiting. Only InitBackupStatusTimer turns
                // it back on.
                if (_saveSetList.All(saveSet => saveSet.Value.Status == SaveSetStatus.Waiting))
                {
                    _backupStatusTimer.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Enable to check backups status");
                _backupStatusTimer.Enabled = false;
            }
        }

        #endregion

        #region IDispose
        /// <summary>
        /// For each save set, every kind of transfer found running (backup, restore, sync) is
        /// cancelled, then waited on with int.MaxValue ms as the timeout. This makes the wait
        /// effectively unbounded.
        /// </summary>
        public void Dispose()
        {
            // cancel all sync and wait for end
            foreach (var saveSet in _saveSetList.Values)
            {
                if (saveSet.CheckForBackup())
                {
                    saveSet.CancelBackup();
                    saveSet.SaveSet.WaitTransferEnd(int.MaxValue);
                    _logger.Warn("Backup canceled for saveset {0} (service is stopping)", saveSet.SaveSetName);
                }
                if (saveSet.CheckForRestore())
                {
                    saveSet.CancelRestore();
                    saveSet.SaveSet.WaitTransferEnd(int.MaxValue);
                    _logger.Warn("Restore canceled for saveset {0} (service is stopping)", saveSet.SaveSetName);
                }
                if (saveSet.CheckForSync())
                {
                    saveSet.CancelSynchronisation();
                    saveSet.SaveSet.WaitTransferEnd(int.MaxValue);
                    _logger.Warn("synchronisation canceled for saveset {0} (service is stopping)", saveSet.SaveSetName);
                }
            }
        }
        #endregion
        #region IProcess
        /// <summary>
        /// Reports false when no save set has a current process.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                var currentProcess = GetCurrentProcess();
                return currentProcess != null && currentProcess.IsPaused;
            }
        }

        /// <summary>
        /// Reads null and ignores writes when no save set has a current process.
        /// </summary>
        public DateTime? AutoStopTime
        {
            get
            {
                var currentProcess = GetCurrentProcess();
                return currentProcess == null
                    ? null
                    : currentProcess.AutoStopTime;
            }
            set
            {
                var currentProcess = GetCurrentProcess();
                if (currentProcess != null)
                {
                    currentProcess.AutoStopTime = value;
                }
            }
        }

        /// <summary>
        /// Like the other forwarding members below, this targets only the process chosen by
        /// GetCurrentProcess, and does nothing when there is none.
        /// </summary>
        public void Cancel(bool cancelledByUser)
        {
            var currentProcess = GetCurrentProcess();
            if (currentProcess != null)
            {
                currentProcess.Cancel(cancelledByUser);
            }
        }

        public void Pause()
        {
            var currentProcess = GetCurrentProcess();
            if (currentProcess != null)
            {
                currentProcess.Pause();
            }
        }

        public void Continue()
        {
            var currentProcess = GetCurrentProcess();
            if (currentProcess != null)
            {
                currentProcess.Continue();
            }
        }

        public void CheckStopEvents(long timeout = 0)
        {
            var currentProcess = GetCurrentProcess();
            if (currentProcess != null)
            {
                currentProcess.CheckStopEvents(timeout);
            }
        }

        public bool ShouldReconnect { get; set; }

        #endregion
    }
}
