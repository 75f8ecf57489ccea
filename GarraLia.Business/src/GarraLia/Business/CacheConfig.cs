/*
 * Keeps a local JSON copy of the account state (user info, the computer list, and save sets with
 * their per-task data) under the "ConfigurationCache" key through PlatformFactory.Configuration.
 * Load reads that copy first, then fetches each part from the HTTP provider, and falls back to the
 * cached part when a call fails with anything other than a suspended-account or authentication
 * error. Save sets are loaded only after CurrentComputer has been resolved. Every mutator changes
 * entries in LocalSaveSetInfos and then writes the whole object back with SaveToCache.
 * PlatformFactory is injected by Unity and must be set before anything reads or writes the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Newtonsoft.Json;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.Utils.Extensions.Collections;
using GarraLia.Utils.Extensions.Core;
using Unity;
using NtfsUsnInfo = GarraLia.RemotingSharedLib.Business.IOSystem.NtfsUsnInfo;

#pragma warning disable 649
namespace GarraLia.Business
{
	internal class CacheConfig
	{
		#region Attributes

		/// <summary>
		/// Starts empty so that a fresh instance fetches computers in LoadListComputers; a
		/// non-empty list makes that method skip the fetch and return false.
		/// </summary>
		private IList<ComputerElement> _computers = new List<ComputerElement>();
		private UserInfo _userInfo;
		/// <summary>
		/// Set by Load before any loading step; it is matched against ComputerElement.Address to
		/// find this machine.
		/// </summary>
		private string _motherBoardSerial;
		private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		#endregion

		#region Properties

		[JsonIgnore, Dependency]
		public IServicePlatformFactory PlatformFactory { get; set; }

		[JsonProperty("Computers")]
		public IList<ComputerElement> Computers
		{
			get { return _computers; }
			set { _computers = value; }
		}

		/// <summary>
		/// Not serialized; InitComputer is the only place that sets it.
		/// </summary>
		[JsonIgnore]
		public ComputerElement CurrentComputer { get; private set; }

		/// <summary>
		/// Private but serialized as "SaveSets"; it stays null until deserialization or
		/// LoadSaveSets assigns it, so the save-set methods below expect a completed Load or
		/// RefreshSaveSets.
		/// </summary>
		[JsonProperty("SaveSets")]
		private List<LocalSaveSetInfo> LocalSaveSetInfos { get; set; }

		[JsonProperty("UserInfo")]
		public UserInfo UserInfo
		{
			get { return _userInfo; }
			set { _userInfo = value; }
		}

		#endregion

		#region Public methods

		public void SaveToCache()
		{
			PlatformFactory.Configuration.SaveToCache("ConfigurationCache", this);
		}

		/// <summary>
		/// The three results are combined with &amp;=, so the cache is written only if every step
		/// ran and fetched from the server. For example, user info from the server (true) and
		/// computers from the cache (false) give no write. If CurrentComputer stays null, the
		/// save-set step is skipped and saveCache keeps its earlier value.
		/// </summary>
		public void Load(IHttpProtocolProvider httpProtocolProvider, string motherBoardSerial, bool isConfigured, bool isProVersion)
		{
			// Read before any server call so each step has something to fall back on; it is null
			// when the stored copy is missing or invalid.
			CacheConfig cachedConfig = GetCachedConfig();

			_motherBoardSerial = motherBoardSerial;
			bool saveCache = LoadUserInfo(httpProtocolProvider, cachedConfig);
			saveCache &= LoadListComputers(httpProtocolProvider, cachedConfig, isConfigured, isProVersion);
			if (CurrentComputer != null)
			{
				saveCache &= LoadSaveSets(httpProtocolProvider, cachedConfig);
			}
			if (saveCache)
			{
				SaveToCache();
			}
		}

		/// <summary>
		/// Passes no cached copy, so the server list is merged into the in-memory list, and a
		/// failed server call always rethrows because there is no cache to fall back on.
		/// </summary>
		public void RefreshSaveSets(IHttpProtocolProvider httpProtocolProvider)
		{
			if (LoadSaveSets(httpProtocolProvider, null))
			{
				SaveToCache();
			}
		}

		/// <summary>
		/// Only Suspended sets whose id is in the list go back to Running; the cache is written
		/// even when nothing matched.
		/// </summary>
		public void EndOfflineRestore(IList<long> offlineRestoSaveSetList)
		{
			IEnumerable<LocalSaveSetInfo> offlineRestoringSaveSets = from saveSet in LocalSaveSetInfos
																	 where offlineRestoSaveSetList.Contains(saveSet.SaveSetElement.Id) && saveSet.SaveSetElement.Status == SaveSetStatus.Suspended
																	 select saveSet;
			foreach (LocalSaveSetInfo localSaveSetInfo in offlineRestoringSaveSets)
			{
				localSaveSetInfo.SaveSetElement.Status = SaveSetStatus.Running;
			}
			SaveToCache();
		}

		public void SuspendSavesets(List<long> ids)
		{
			IEnumerable<LocalSaveSetInfo> runningsaveSets = from saveSet in LocalSaveSetInfos
															where ids.Contains(saveSet.SaveSetElement.Id) && saveSet.SaveSetElement.Status == SaveSetStatus.Running
															select saveSet;
			foreach (LocalSaveSetInfo localSaveSetInfo in runningsaveSets)
			{
				localSaveSetInfo.SaveSetElement.Status = SaveSetStatus.Suspended;
			}
			SaveToCache();
		}

		/// <summary>
		/// Returns true only when the save set exists and its status really changes; only then is
		/// the cache written.
		/// </summary>
		public bool SetSaveSetStatus(long saveSetId, SaveSetStatus saveSetStatus)
		{
			LocalSaveSetInfo localSaveSetInfo = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == saveSetId);
			if (localSaveSetInfo != null && localSaveSetInfo.SaveSetElement.Status != saveSetStatus)
			{
				localSaveSetInfo.SaveSetElement.Status = saveSetStatus;

				SaveToCache();
				return true;
			}
			return false;
		}

		public void SetSynchronizationState(long saveSetId, SynchronizationState value)
		{
			LocalSaveSetInfo localSaveSetInfo = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == saveSetId);
			if (localSaveSetInfo != null && localSaveSetInfo.SynchronizationState != value)
			{
				localSaveSetInfo.SynchronizationState = value;

				SaveToCache();
			}
		}

		/// <summary>
		/// An unknown save set id yields None.
		/// </summary>
		public SynchronizationState GetSynchronizationState(long saveSetId)
		{
			return LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == saveSetId)?.SynchronizationState ?? SynchronizationState.None;
		}

		/// <summary>
		/// There is no duplicate check; if an id is added twice, the FirstOrDefault lookups below
		/// always find the first entry.
		/// </summary>
		public void AddSaveset(SaveSetElement savesetElement)
		{
			LocalSaveSetInfos.Add(new LocalSaveSetInfo(savesetElement));
			SaveToCache();
		}

		public void RemoveSaveset(long savesetId)
		{
			LocalSaveSetInfo localSaveSetInfo = LocalSaveSetInfos.FirstOrDefault(s => s.SaveSetElement.Id == savesetId);
			if (localSaveSetInfo != null)
			{
				LocalSaveSetInfos.Remove(localSaveSetInfo);
				SaveToCache();
			}
		}

		public IList<SaveSetElement> GetSaveSets()
		{
			return LocalSaveSetInfos.Select(saveSet => saveSet.SaveSetElement).ToList();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// A failure to read or parse the stored copy is logged and treated as having no cache.
		/// </summary>
		private CacheConfig GetCachedConfig()
		{
			// Get a cache copy
			try
			{
				return PlatformFactory.Configuration.GetSavedCache<CacheConfig>("ConfigurationCache");
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "Cached configuration is invalid");
			}
			return null;
		}

		/// <summary>
		/// This runs only when a provider is given and no computers are held. If no server entry
		/// has this board serial, an empty list gets a new computer, the pro version takes over the
		/// first listed computer, and otherwise false is returned with CurrentComputer unset, so
		/// Load skips save sets.
		/// </summary>
		private bool LoadListComputers(IHttpProtocolProvider httpProtocolProvider, CacheConfig cachedConfig, bool isConfigured, bool isProVersion)
		{
			if (httpProtocolProvider != null && _computers.IsNullOrEmpty())
			{
				try
				{
					_computers = httpProtocolProvider.GetListComputers();

					ComputerElement currentComputer = _computers?.FirstOrDefault(c => c.Address == _motherBoardSerial);
					if (currentComputer == null)
					{
						if (_computers == null || _computers.Count == 0)
						{
							currentComputer = httpProtocolProvider.CreateComputer(Environment.MachineName, _motherBoardSerial);
							_computers = new List<ComputerElement> { currentComputer };
						}
						else if (isProVersion)
						{
							// Taking over an existing computer is refused when the machine is
							// already configured, unless the configuration's restore flag is set.
							bool isRestoreBmrMode = PlatformFactory.Configuration.IsBMRRestoreFlag();
							if (isConfigured && !isRestoreBmrMode)
							{
								throw new ComputerVerificationException();
							}
							if (isRestoreBmrMode)
							{
								_logger.Warn("After BMR restoration, computer " + _computers[0].Name + " is replaced by " + Environment.MachineName + " with serial " + _motherBoardSerial);
							}
							httpProtocolProvider.UpdateComputer(_computers[0].Id, Environment.MachineName, _motherBoardSerial);
							_computers[0].Address = _motherBoardSerial;
							_computers[0].Name = Environment.MachineName;
						}
						else
						{
							return false;
						}
					}

					// Cleared only after a successful match, so the restore flag permits a single
					// takeover.
					PlatformFactory.Configuration.ResetBMRRestoreFlag();
					InitComputer(httpProtocolProvider);
					return true;
				}
				catch (ComputerVerificationException)
				{
					// Rethrown before the general catch so that a verification failure never falls
					// back to the cached list.
					throw;
				}
				catch (Exception ex)
				{
					// After a fallback the method still returns false (it ends at the final
					// return), which stops Load from rewriting the cache with data that was itself
					// read from it.
					if (CanLoadFromCache(ex))
					{
						if (cachedConfig != null && cachedConfig._computers != null)
						{
							_logger.Warn(ex, "Get list of computers from cache");
							_computers = cachedConfig._computers;
							InitComputer(httpProtocolProvider);
						}
						else
						{
							throw;
						}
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
			// First throws InvalidOperationException when no computer in the list has this serial.
			CurrentComputer = _computers.First(c => c.Address == _motherBoardSerial);
			httpProtocolProvider.ComputerId = CurrentComputer.Id;
		}

		/// <summary>
		/// Example of the merge: local ids {1, 2} and server ids {2, 3} keep entry 2 with its task
		/// data but replace its SaveSetElement, add 3, and remove 1. It returns true only after a
		/// successful server merge.
		/// </summary>
		private bool LoadSaveSets(IHttpProtocolProvider httpProtocolProvider, CacheConfig cachedConfig)
		{
			// Starts from the cached list, or from the list in memory when no cached list is given. The
			// server list is then merged into it so per-task data on existing sets is kept.
			LocalSaveSetInfos = cachedConfig?.LocalSaveSetInfos ?? LocalSaveSetInfos;

			if (httpProtocolProvider != null)
			{
				try
				{
					List<SaveSetElement> saveSets = httpProtocolProvider.GetSaveSets(true);

					if (LocalSaveSetInfos.IsNullOrEmpty())
					{
						LocalSaveSetInfos = new List<LocalSaveSetInfo>();
					}

					//Remove null savesetElement in the local savesets from the cache file
					LocalSaveSetInfos.RemoveAll(localSaveSet => localSaveSet.SaveSetElement == null);

					foreach (var saveset in saveSets)
					{
						int indexOfSavesetInCache = LocalSaveSetInfos.FindIndex(s => s.SaveSetElement.Id == saveset.Id);
						if (indexOfSavesetInCache < 0)
						{
							LocalSaveSetInfos.Add(new LocalSaveSetInfo(saveset));
						}
						else
						{
							//Update saveset element
							LocalSaveSetInfos[indexOfSavesetInCache].SaveSetElement = saveset;
						}
					}

					// remove saveSet deleted in console
					LocalSaveSetInfos.RemoveAll(localSaveSet => saveSets.All(saveSet => saveSet.Id != localSaveSet.SaveSetElement.Id));

					return true;
				}
				catch (Exception ex)
				{
					// The fallback replaces the list wholesale with the cached one and returns
					// false, so Load does not save.
					if (CanLoadFromCache(ex) && cachedConfig?.LocalSaveSetInfos != null)
					{
						_logger.Warn(ex, "Get list of savesets from cache");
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

		/// <summary>
		/// Fetches only when no user info is held. When the fetched encryption is EncryptionFromWeb
		/// with version 0, MigrateUserInfoEncryption is called, but _userInfo keeps the object read
		/// before the migration.
		/// </summary>
		private bool LoadUserInfo(IHttpProtocolProvider httpProtocolProvider, CacheConfig cachedConfig)
		{
			if (httpProtocolProvider != null && _userInfo == null)
			{
				try
				{
					// The as-cast yields null for any other return type, and the method still
					// returns true.
					_userInfo = httpProtocolProvider.GetUserInfo() as UserInfo;
					if (_userInfo?.Encryption != null && _userInfo.Encryption.EncryptionMode == EncryptionMode.EncryptionFromWeb && _userInfo.Encryption.EncryptionVersion == 0)
					{
						httpProtocolProvider.MigrateUserInfoEncryption();
					}

					return true;
				}
				catch (Exception ex)
				{
					if (CanLoadFromCache(ex) && cachedConfig?._userInfo != null)
					{
						_logger.Warn(ex, "Get user info from cache");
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

		/// <summary>
		/// Suspended-account and authentication errors always propagate, so the caller sees them
		/// instead of stale cached data.
		/// </summary>
		private bool CanLoadFromCache(Exception ex)
		{
			return !(ex is SuspendedAccountException || ex is AuthenticationException);
		}

		/// <summary>
		/// Unlike LoadListComputers, this never creates or takes over a computer, and InitComputer
		/// throws if this serial is absent. The cache can be written twice: once inside
		/// RefreshSaveSets on success, then here.
		/// </summary>
		public void RefreshComputers(IHttpProtocolProvider httpProtocolProvider)
		{
			Computers = httpProtocolProvider.GetListComputers();
			InitComputer(httpProtocolProvider);
			RefreshSaveSets(httpProtocolProvider);

			SaveToCache();
		}

		#endregion

		#region Backward Compatibility

		/// <summary>
		/// Updates every entry with this id, reaching the per-task record through
		/// LocalSaveSetInfo's indexer.
		/// </summary>
		public void SaveLastSnapshotHash(long saveSetId, Guid taskId, string snapshotHash)
		{
			IEnumerable<LocalSaveSetInfo> runningSaveSets = from saveSetInfo in LocalSaveSetInfos
															where saveSetInfo.SaveSetElement.Id == saveSetId
															select saveSetInfo;
			foreach (var saveSetInfo in runningSaveSets)
			{
				saveSetInfo[taskId].LastSnapshotHash = snapshotHash;
			}

			SaveToCache();
		}

		/// <summary>
		/// Adds missing task ids, always keeps the manual task, and drops any other task not in
		/// tasksId. Example: existing {A, Manual, B} with tasksId [B, C] becomes {A, Manual, B, C}
		/// after the adds and {Manual, B, C} after the removal.
		/// </summary>
		public void SaveScheduleTasks(long saveSetId, List<Guid> tasksId)
		{
			IEnumerable<LocalSaveSetInfo> runningSaveSets = from saveSetInfo in LocalSaveSetInfos
															where saveSetInfo.SaveSetElement.Id == saveSetId
															select saveSetInfo;
			foreach (var saveSetInfo in runningSaveSets)
			{
				foreach (var taskId in tasksId.Where(taskId => saveSetInfo.ScheduleTasksInfos.All(task => task.TaskId != taskId)))
				{
					saveSetInfo.ScheduleTasksInfos.Add(new LocalSaveSetInfo.ScheduleTaskInfos(taskId));
				}

				if (saveSetInfo.ScheduleTasksInfos.All(task => task.TaskId != SharedConstants.ManualTaskId))
				{
					saveSetInfo.ScheduleTasksInfos.Add(new LocalSaveSetInfo.ScheduleTaskInfos(SharedConstants.ManualTaskId));
				}
				saveSetInfo.ScheduleTasksInfos.RemoveAll(task => !tasksId.Contains(task.TaskId) && task.TaskId != SharedConstants.ManualTaskId);
			}

			SaveToCache();
		}

		/// <summary>
		/// Takes the hash from the first matching save set, or null when the id is unknown.
		/// </summary>
		public string GetLastSnapshotHash(long saveSetId, Guid taskId)
		{
			return (from saveSetInfo in LocalSaveSetInfos
					where saveSetInfo.SaveSetElement.Id == saveSetId
					select saveSetInfo[taskId].LastSnapshotHash).FirstOrDefault();
		}

		/// <summary>
		/// Tasks without a hash are skipped, and hashes are lowercased; an unknown id gives an
		/// empty list.
		/// </summary>
		public List<string> GetAllLastSnapshotHash(long saveSetId)
		{
			return (from saveSetInfo in LocalSaveSetInfos
					where saveSetInfo.SaveSetElement.Id == saveSetId
					from task in saveSetInfo.ScheduleTasksInfos
					where task.LastSnapshotHash != null
					select task.LastSnapshotHash.ToLower()).ToList();
		}

		public void SaveNtfsUsnInfos(long saveSetId, Guid taskId, List<NtfsUsnInfo> ntfsUsnInfos)
		{
			IEnumerable<LocalSaveSetInfo> runningSaveSets = from saveSetInfo in LocalSaveSetInfos
															where saveSetInfo.SaveSetElement.Id == saveSetId
															select saveSetInfo;
			foreach (var saveSetInfo in runningSaveSets)
			{
				saveSetInfo[taskId].NtfsUsnInfos = ntfsUsnInfos;
			}

			SaveToCache();
		}

		public List<NtfsUsnInfo> GetNtfsUsnInfos(long saveSetId, Guid taskId)
		{
			return (from saveSetInfo in LocalSaveSetInfos
					where saveSetInfo.SaveSetElement.Id == saveSetId
					select saveSetInfo[taskId].NtfsUsnInfos).FirstOrDefault();
		}

		/// <summary>
		/// Gives every task of the save set a new empty list, dropping any earlier entries.
		/// </summary>
		public void InitNtfsUsnInfos(long saveSetId)
		{
			IEnumerable<LocalSaveSetInfo.ScheduleTaskInfos> tasktsInfos = from saveSetInfo in LocalSaveSetInfos
																		  where saveSetInfo.SaveSetElement.Id == saveSetId
																		  from task in saveSetInfo.ScheduleTasksInfos
																		  select task;
			foreach (var taskInfo in tasktsInfos)
			{
				taskInfo.NtfsUsnInfos = new List<NtfsUsnInfo>();
			}

			SaveToCache();
		}

		/// <summary>
		/// Removes the whole task record, not just its list, when its task id matches the
		/// snapshot's and its last hash equals the snapshot hash as hex, ignoring case. The ?? 0
		/// covers an unknown save set, and the cache is written only if a record was removed.
		/// </summary>
		public void ResetNtfsUsnInfo(long saveSetId, SnapshotElement snapshot)
		{
			if ((LocalSaveSetInfos.FirstOrDefault(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId)
				?.ScheduleTasksInfos.RemoveAll(i => i.TaskId == snapshot.TaskId && i.LastSnapshotHash != null && i.LastSnapshotHash.Equals(snapshot.Hash.ToHexString(), StringComparison.InvariantCultureIgnoreCase)) ?? 0) > 0)
			{
				SaveToCache();
			}
		}

		#endregion

		/// <summary>
		/// Per machine reference, this adds a record or replaces its disk list. The list reference
		/// passed in is stored as is, so later changes the caller makes to it show up in the next
		/// save.
		/// </summary>
		public void SaveVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef, List<VMwareDiskInfo> vMwareDiskInfos)
		{
			foreach (var saveSetInfo in LocalSaveSetInfos.Where(saveSetInfo => saveSetInfo.SaveSetElement.Id == saveSetId))
			{
				VMwareCbtMachineInfo vmwareCbtMachineInfo = saveSetInfo[taskId].VMwareMachineInfos.FirstOrDefault(vm => vm.MachineMoRef == machineMoRef);
				if (vmwareCbtMachineInfo == null)
				{
					saveSetInfo[taskId].VMwareMachineInfos.Add(new VMwareCbtMachineInfo { MachineMoRef = machineMoRef, VMwareDiskInfos = vMwareDiskInfos });
				}
				else
				{
					vmwareCbtMachineInfo.VMwareDiskInfos = vMwareDiskInfos;
				}
			}
			SaveToCache();
		}

		/// <summary>
		/// Reads ScheduleTasksInfos directly rather than through the indexer, so a task with no
		/// record gives null.
		/// </summary>
		public List<VMwareDiskInfo> GetVMwareCbtInfos(long saveSetId, Guid taskId, string machineMoRef)
		{
			return (from saveSetInfo in LocalSaveSetInfos
					where saveSetInfo.SaveSetElement.Id == saveSetId
					from task in saveSetInfo.ScheduleTasksInfos
					where task.TaskId == taskId
					from vmWareMachinInfo in task.VMwareMachineInfos
					where vmWareMachinInfo.MachineMoRef == machineMoRef
					select vmWareMachinInfo.VMwareDiskInfos).FirstOrDefault();
		}
	}
}
