/*
 * Keeps the server configuration (the computer list, the current computer matched by motherboard
 * serial, user info, and local save set entries with per-task state) in step between an HTTP
 * protocol provider and a cached copy that RegistryHelper stores under "ConfigurationCache". Load
 * reads the cache first, then fetches user info, then computers, then save sets, and each loader
 * returns true only after a successful fetch. The cache is rewritten only when every loader that
 * ran returned true. If a fetch fails with anything other than a suspended account or
 * authentication error, the cached value is used instead. The remaining methods edit or read save
 * set and task entries, and most mutators persist straight away through SaveToCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Exceptions;
using GarroTia.RemotingSharedLib.Business.IOSystem;
using GarroTia.RemotingSharedLib.Utils;
using GarroTia.Utils.Extensions.Collections;
using GarroTia.Utils.Extensions.Core;
using log4net;
using Newtonsoft.Json;
using GarraLia.Localization;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Repositories;

namespace GarroTia.RemotingServer
{
    public class ServerConfig
    {
        IList<ComputerElement> _computers = new List<ComputerElement>();
        UserInfo _userInfo;
        /// <summary>
        /// Set by Load and compared with each computer's Address to pick out this machine.
        /// </summary>
        string _motherBoardSerial;
        readonly ILog _logger = LogManager.GetLogger("ServerConfig");

        [JsonProperty("Computers")]
        public IList<ComputerElement> Computers
        {
            get { return _computers; }
            set { _computers = value; }
        }

        /// <summary>
        /// Not serialized. Only InitComputer sets it, so it stays null until Load or
        /// RefreshComputers finds a computer whose Address equals the serial.
        /// </summary>
        [JsonIgnore]
        public ComputerElement CurrentComputer { get; private set; }

        /// <summary>
        /// Newtonsoft serializes this non-public property because of the JsonProperty attribute. It
        /// stays null until LoadSaveSets assigns it.
        /// </summary>
        [JsonProperty("SaveSets")]
        List<LocalSaveSetInfo> LocalSaveSetInfos { get; set; }

        [JsonProperty("UserInfo")]
        public UserInfo UserInfo
        {
            get { return _userInfo; }
            set { _userInfo = value; }
        }

        public void SaveToCache()
        {
            // Serializes the whole object, including the private save set list, so the cache
            // always reflects the in-memory state at the time of the call.
            RegistryHelper.SaveToCache(this, "ConfigurationCache");
        }

        public void Load(IHttpProtocolProvider httpProtocolProvider, string motherBoardSerial, bool isConfigured)
        {
            // The cache is read first so each loader can fall back to it, and the serial is stored
            // before LoadListComputers compares addresses against it.
            var cachedConfig = GetCachedConfig();
            _motherBoardSerial = motherBoardSerial;

            var isSaveToCache = LoadUserInfo(httpProtocolProvider, cachedConfig);

            // The &= means one false result stops the cache rewrite. For example, user info
            // fetched (true) but computers taken from the cache (false) gives false, so stale
            // cached data is not saved back as if it were fresh.
            isSaveToCache &= LoadListComputers(httpProtocolProvider, cachedConfig, isConfigured);

            if (CurrentComputer != null)
            {
                // Runs only after InitComputer has matched a computer and set the provider's
                // ComputerId. When the non-pro path finds no match, save sets are not loaded at
                // all.
                isSaveToCache &= LoadSaveSets(httpProtocolProvider, cachedConfig);
            }

            if (isSaveToCache)
            {
                SaveToCache();
            }
        }

        public void RefreshSaveSets(IHttpProtocolProvider httpProtocolProvider)
        {
            // No cached config is passed, so a failed fetch always rethrows, because the fallback
            // condition needs a cached list.
            var isSaveToCache = LoadSaveSets(httpProtocolProvider);

            if (isSaveToCache)
            {
                SaveToCache();
            }
        }

        public void EndOfflineRestore(IList<long> offlineRestoSaveSetList)
        {
            // Only save sets in the list that are Suspended go back to Enabled. Others are left as
            // they are, yet the cache is rewritten even when nothing matched.
            var saveSetInfos = LocalSaveSetInfos.Where(saveSet => offlineRestoSaveSetList.Contains(saveSet.SaveSetElement.Id)
                && saveSet.SaveSetElement.Status == SaveSetStatus.Suspended);
            foreach (var saveSetInfo in saveSetInfos)
            {
                saveSetInfo.SaveSetElement.Status = SaveSetStatus.Enabled;
            }
            SaveToCache();
        }

        public void SuspendSavesets(List<long> ids)
        {
            // The mirror of EndOfflineRestore: only Enabled entries whose ids are listed become
            // Suspended.
            var saveSetInfos = LocalSaveSetInfos.Where(saveSet => ids.Contains(saveSet.SaveSetElement.Id)
                                                                  && saveSet.SaveSetElement.Status == SaveSetStatus.Enabled);

            foreach (var saveSetInfo in saveSetInfos)
            {
                saveSetInfo.SaveSetElement.Status = SaveSetStatus.Suspended;
            }
            SaveToCache();
        }

        /// <summary>
        /// Returns true only when the save set exists and its status actually changed. An unknown
        /// id or the same status leaves the cache untouched.
        /// </summary>
        public bool SetSaveSetStatus(long saveSetId, SaveSetStatus saveSetStatus)
        {
            var saveSetInfo = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == saveSetId);
            if (saveSetInfo != null && saveSetInfo.SaveSetElement.Status != saveSetStatus)
            {
                saveSetInfo.SaveSetElement.Status = saveSetStatus;
                SaveToCache();

                return true;
            }

            return false;
        }

        public void SetSynchronizationState(long saveSetId, SynchronizationState value)
        {
            var saveSetInfo = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == saveSetId);
            if (saveSetInfo != null && saveSetInfo.SynchronizationState != value)
            {
                saveSetInfo.SynchronizationState = value;
                SaveToCache();
            }
        }

        public SynchronizationState GetSynchronizationState(long saveSetId)
        {
            var saveSetInfo = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == saveSetId);
            // An unknown save set id reads as Stopped.
            return saveSetInfo?.SynchronizationState ?? SynchronizationState.Stopped;
        }

        public void AddSaveset(SaveSetElement savesetElement)
        {
            // There is no check for an existing entry with the same Id. The Where-based methods
            // below act on every entry with a matching id.
            LocalSaveSetInfos.Add(new LocalSaveSetInfo(savesetElement));
            SaveToCache();
        }

        public void RemoveSaveset(long savesetId)
        {
            // Only the first entry with the id is removed, and the cache is written only if one
            // was found.
            var saveSetToRemove = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == savesetId);

            if (saveSetToRemove != null)
            {
                LocalSaveSetInfos.Remove(saveSetToRemove);
                SaveToCache();
            }
        }

        public IList<SaveSetElement> GetSaveSets()
        {
            return LocalSaveSetInfos.Select(saveSet => saveSet.SaveSetElement).ToList();
        }

        private ServerConfig GetCachedConfig()
        {
            try
            {
                // Any exception while reading or deserializing is logged and treated as no cache,
                // so Load continues with live data only.
                return RegistryHelper.GetSavedCache<ServerConfig>("ConfigurationCache");
            }
            catch (Exception e)
            {
                _logger.Warn("Cached configuration is invalid", e);
            }
            return null;
        }

        private bool LoadListComputers(IHttpProtocolProvider httpProtocolProvider, ServerConfig cachedConfig, bool isConfigured)
        {
            // Runs only with a provider and while no computers are held, so a second Load keeps
            // the current list and returns false.
            if (httpProtocolProvider != null && _computers.IsNullOrEmpty())
            {
                try
                {
                    _computers = httpProtocolProvider.GetListComputers();
                    var currentAddress = _motherBoardSerial;
                    var currentComputer = _computers.FirstOrDefault(c => c.Address == currentAddress);
                    if (currentComputer == null)
                    {
                        // An empty server list means this account has no computer yet, so one is
                        // created from the machine name and serial.
                        if (_computers == null || _computers.Count == 0)
                        {
                            currentComputer = httpProtocolProvider.CreateComputer(Environment.MachineName,
                                                                                  _motherBoardSerial);
                            _computers = new List<ComputerElement>{currentComputer};
                        }
                        else if (SoftwareInfo.IsProVersion)
                        {
                            var isBmrFlag = RegistryHelper.IsBMRRestoreFlag();

                            if (isConfigured && !isBmrFlag)
                            {
                                throw new ComputerVerificationException();
                            }

                            if (isBmrFlag)
                            {
                                _logger.Warn(string.Format("After BMR restoration, computer {0} is replaced by {1} with serial {2}", _computers[0].Name, Environment.MachineName, _motherBoardSerial));
                            }

                            httpProtocolProvider.UpdateComputer(_computers[0].Id, Environment.MachineName, _motherBoardSerial);

                            _computers[0].Address = _motherBoardSerial;
                            _computers[0].Name = Environment.MachineName;
                        }
                        else
                        {
                            // Non-pro with no match: returns without setting CurrentComputer, so
                            // Load skips save sets and does not save the cache.
                            return false;
                        }
                    }
                    // The BMR flag is cleared on each successful path, so a takeover is allowed
                    // once per restore.
                    RegistryHelper.ResetBMRRestoreFlag();
                    InitComputer(httpProtocolProvider);
                    return true;
                }
                catch (ComputerVerificationException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (CanLoadFromCache(ex) && cachedConfig != null && cachedConfig._computers != null)
                    {
                        _logger.Warn("Get list of computers from cache", ex);
                        _computers = cachedConfig._computers;
                        InitComputer(httpProtocolProvider);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return false;
        }

        private void InitComputer(IHttpProtocolProvider httpProtocolProvider)
        {
            // First throws if no entry's Address equals the serial. In RefreshComputers nothing
            // catches that.
            CurrentComputer = _computers.First(c => c.Address == _motherBoardSerial);
            httpProtocolProvider.ComputerId = CurrentComputer.Id;
        }

        private bool LoadSaveSets(IHttpProtocolProvider httpProtocolProvider, ServerConfig cachedConfig = null)
        {
            // Starts from the cached entries so their per-task state is kept and only the server's
            // save set definitions are merged in. Called without a cache, as from RefreshSaveSets,
            // it starts from the entries already held.
            LocalSaveSetInfos = cachedConfig?.LocalSaveSetInfos ?? LocalSaveSetInfos;
            if (httpProtocolProvider != null)
            {
                try
                {
                    var saveSets = httpProtocolProvider.GetSaveSets(true);

                    if (LocalSaveSetInfos.IsNullOrEmpty())
                    {
                        // A null or empty cached list is replaced with a fresh one before merging.
                        LocalSaveSetInfos = new List<LocalSaveSetInfo>();
                    }

                    // remove unreliable savesets
                    LocalSaveSetInfos.RemoveAll(localSaveSet => localSaveSet.SaveSetElement == null);

                    foreach (var saveset in saveSets)
                    {
                        // A matching entry keeps its LocalSaveSetInfo object, and with it the
                        // per-task state, while its definition is replaced by the server copy.
                        var index = LocalSaveSetInfos.FindIndex(s => s.SaveSetElement.Id == saveset.Id);
                        if (index < 0)
                        {
                            LocalSaveSetInfos.Add(new LocalSaveSetInfo(saveset));
                        }
                        else
                        {
                            LocalSaveSetInfos[index].SaveSetElement = saveset;
                        }
                    }
                    // Drops local entries the server no longer lists. Example: local ids {1,2} and
                    // server ids {2,3} give 2 updated, 3 added and 1 removed, leaving {2,3}.
                    LocalSaveSetInfos.RemoveAll(localSaveSet => !saveSets.Any(saveSet => saveSet.Id == localSaveSet.SaveSetElement.Id));
                    return true;
                }
                catch (Exception ex)
                {
                    if (CanLoadFromCache(ex) && cachedConfig?.LocalSaveSetInfos != null)
                    {
                        _logger.Warn("Get list of savesets from cache", ex);
                        LocalSaveSetInfos = cachedConfig.LocalSaveSetInfos;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return false;
        }

        private bool LoadUserInfo(IHttpProtocolProvider httpProtocolProvider, ServerConfig cachedConfig)
        {
            if (httpProtocolProvider != null && _userInfo == null)
            {
                try
                {
                    // The "as" cast yields null for a result that is not a UserInfo, and the
                    // method still returns true in that case.
                    _userInfo = httpProtocolProvider.GetUserInfo() as UserInfo;

                    // Migration is requested only for a configured encryption mode still at
                    // version 0.
                    if (_userInfo?.Encryption != null
                        && _userInfo.Encryption.EncryptionMode == UserContent.EncryptionMode.Configured
                        && _userInfo.Encryption.EncryptionVersion == 0)
                    {
                        httpProtocolProvider.MigrateUserInfoEncryption();
                    }

                    return true;
                }
                catch (Exception e)
                {
                    if (CanLoadFromCache(e) && cachedConfig?._userInfo != null)
                    {
                        _logger.Warn("Get user info from cache", e);
                        _userInfo = cachedConfig._userInfo;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return false;
        }

        private bool CanLoadFromCache(Exception ex)
        {
            // Suspended-account and authentication errors always propagate, so stale cached data
            // never hides a rejected login.
            return !(ex is SuspendedAccountException) &&
                   !(ex is AuthenticationException);
        }

        public void RefreshComputers(IHttpProtocolProvider httpProtocolProvider)
        {
            // Unlike Load, this always refetches and has no cache fallback. SaveToCache runs at
            // the end even if RefreshSaveSets already saved.
            Computers = httpProtocolProvider.GetListComputers();
            InitComputer(httpProtocolProvider);
            RefreshSaveSets(httpProtocolProvider);
            SaveToCache();
        }

        public void SaveLastSnapshotHash(long saveSetId, Guid taskId, string snapshotHash)
        {
            var saveSets = LocalSaveSetInfos.Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId);
            foreach (var saveSet in saveSets)
            {
                // Applies to every entry with this save set id, through the LocalSaveSetInfo
                // indexer for the task.
                saveSet[taskId].LastSnapshotHash = snapshotHash;
            }
            SaveToCache();
        }

        public void SaveScheduleTasks(long saveSetId, List<Guid> tasksId)
        {
            foreach (var saveSetInfo in LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId))
            {
                // Only task ids not already present are added, so existing tasks keep their hash
                // and change-tracking state.
                foreach (var taskId in tasksId.Where(taskId => saveSetInfo.ScheduleTasksInfos.All(task => task.TaskId != taskId)))
                {
                    saveSetInfo.ScheduleTasksInfos.Add(new LocalSaveSetInfo.ScheduleTaskInfos(taskId));
                }

                // add manual task
                if (saveSetInfo.ScheduleTasksInfos.All(task => task.TaskId != SharedConstants.ManualTaskId))
                {
                    saveSetInfo.ScheduleTasksInfos.Add(new LocalSaveSetInfo.ScheduleTaskInfos(SharedConstants.ManualTaskId));
                }

                // remove not used task
                saveSetInfo.ScheduleTasksInfos.RemoveAll(task => !tasksId.Contains(task.TaskId) && task.TaskId != SharedConstants.ManualTaskId);
            }
            SaveToCache();
        }

        public string GetLastSnapshotHash(long saveSetId, Guid taskId)
        {
            // Takes the first entry with the id; gives null when none matches.
            return LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
                .Select(saveSetInfo => saveSetInfo[taskId].LastSnapshotHash).FirstOrDefault();
        }

        public List<string> GetAllLastSnapshotHash(long saveSetId)
        {
            // Collects every task's hash for the save set, lower-cased, with tasks that have no
            // hash left out.
            return LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
                .SelectMany(saveSet => saveSet.ScheduleTasksInfos, (saveSet, scheduleTasksInfos) => scheduleTasksInfos.LastSnapshotHash?.ToLower())
                .Where(hash => hash != null)
                .ToList();
        }

        public void SaveNtfsUsnInfos(long saveSetId, Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos)
        {
            foreach (var saveSetInfo in LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId))
            {
                saveSetInfo[taskId].NtfsUsnInfos = ntfsUsnInfos;
            }
            SaveToCache();
        }

        public List<NtfsUsnInfo> GetNtfsUsnInfos(long saveSetId, Guid taskId)
        {
            return LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
                .Select(saveSetInfo => saveSetInfo[taskId].NtfsUsnInfos).FirstOrDefault();
        }

        public void InitNtfsUsnInfos(long saveSetId)
        {
            foreach (var scheduleTasksInfos in LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
                .SelectMany(saveSetInfo => saveSetInfo.ScheduleTasksInfos))
            {
                // Every task of the save set gets an empty list, not just one task.
                scheduleTasksInfos.NtfsUsnInfos = new List<NtfsUsnInfo>();
            }
            SaveToCache();
        }

        public void ResetNtfsUsnInfo(long saveSetId, SnapshotElement snapshot)
        {
            // Removes the whole task entry (hash, USN and VMware data) when its TaskId is the
            // snapshot's and its hash equals the snapshot hash in hex, ignoring case. The ?? 0
            // covers an unknown save set, and the cache is written only if something was removed.
            if ((LocalSaveSetInfos.FirstOrDefault(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
                     ?.ScheduleTasksInfos.RemoveAll(
                         i =>
                             i.TaskId == snapshot.TaskId
                             && (i.LastSnapshotHash != null
                                 // If LastSnapshotHash is the same directly remove AD job.
                                 && i.LastSnapshotHash.Equals(snapshot.Hash.ToHexString(),
                                     StringComparison.InvariantCultureIgnoreCase))) ?? 0) > 0)
            {
                SaveToCache();
            }
        }

        public void SaveVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef, List<VMwareDiskInfo> vMwareDiskInfos)
        {
            foreach (var saveSetInfo in LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId))
            {
                // Upsert per machine: a new MoRef gets its own record, and a known one has its
                // disk list replaced.
                var vmwareMachineInfo = saveSetInfo[taskId].VMwareMachineInfos.FirstOrDefault(vm => vm.MachineMoRef == machineMoRef);
                if (vmwareMachineInfo == null)
                {
                    saveSetInfo[taskId].VMwareMachineInfos.Add(new VMwareCbtMachineInfo { MachineMoRef = machineMoRef, VMwareDiskInfos = vMwareDiskInfos });
                }
                else
                {
                    vmwareMachineInfo.VMwareDiskInfos = vMwareDiskInfos;
                }
            }
            SaveToCache();
        }

        public List<VMwareDiskInfo> GetVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef)
        {
            // Walks the task list directly by TaskId instead of using the indexer, and returns
            // null when the save set, task or machine is missing.
            return LocalSaveSetInfos
                .Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
                .SelectMany(saveSetInfo => saveSetInfo.ScheduleTasksInfos, (saveSetInfo, task) => new { saveSetInfo, task })
                .Where(a => a.task.TaskId == taskId)
                .SelectMany(a => a.task.VMwareMachineInfos, (a, vm) => new { a, vm })
                .Where(a => a.vm.MachineMoRef == machineMoRef)
                .Select(a => a.vm.VMwareDiskInfos)
                .FirstOrDefault();
        }
    }
}
