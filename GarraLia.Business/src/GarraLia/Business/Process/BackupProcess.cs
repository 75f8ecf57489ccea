/*
 * Runs one backup of a saveset from start to finish. The constructor turns the saveset, its
 * preferences and the matching schedule task into a report record (_backupsInfo) and a parameter
 * set (_backupParameters). Backup then opens a child Unity container, registers the per-run
 * services and the transport, and checks status, updates and storage. It opens a working snapshot,
 * runs the pre-checks and the before-script, and drives a scanner, analyzer, sender and updater
 * pipeline. Afterwards it commits and sends the snapshot or discards it, reports, runs the
 * after-script and cleans up. Cancel, Pause and Continue reach the run through _processControl and
 * the CancelRequested event, both of which exist only once Backup has registered its services.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using NLog;
using Castle.DynamicProxy;

using GarraLia.Business.Logs;
using GarraLia.Communication.BackupLocal;
using GarraLia.Communication.Interceptors;
using GarraLia.DataAccess;
using GarraLia.Localization;
using GarraLia.ProcessToolbox.Connectors;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.ProcessToolbox.Modules;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Business.IOSystem;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Business.UserContent;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Impersonation;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.RemotingSharedLib.Utils;
using GarraLia.ServiceCommon;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Exceptions;
using GarraLia.ServiceCommon.Information;
using GarraLia.ServiceCommon.Protocols;
using GarraLia.ServiceCommon.Reports;
using GarraLia.ServiceCommon.Repositories;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.ServiceCommon.Utils;
using GarraLia.ServiceCommon.VDS;
using GarraLia.Utils;
using GarraLia.Utils.Extensions.Core;
using Thread = System.Threading.Thread;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

#pragma warning disable 1591
namespace GarraLia.Business.Process
{
	/// <summary>
	/// One instance drives one backup run. Its result is read back through GetBackupResult once
	/// Backup has returned.
	/// </summary>
	public class BackupProcess : IProcessControl
	{
		#region Members

		private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		private readonly IPreferencesManager _appPreferences;
		private readonly IFileSystem _fileSystem;
		private readonly IImpersonation _impersonation;
		/// <summary>
		/// Shared with the pipeline modules through the container. CommunicationTransport,
		/// StorageLimited and the free-space values are filled in during Backup, not in the
		/// constructor.
		/// </summary>
		private readonly BackupParameters _backupParameters;
		/// <summary>
		/// The report record is updated in place over the whole run. The same instance is
		/// registered in the child container both as ReportInfo and as BackupsInfo, so modules and
		/// this class see the same Result and counters.
		/// </summary>
		private readonly BackupsInfo _backupsInfo;
		private readonly IMessage _client;
		private readonly IEnumerable<FileGroup> _fileGroups;
		private readonly ISaveSetPreferences _preferencesSaveSet;
		/// <summary>
		/// Recreated at the start of every Backup call and disposed in its outer finally block.
		/// </summary>
		private IProgressEvent _progressHelper;
		private readonly IUnityContainer _mainContainer;
		private readonly SaveSet _saveset;
		#endregion

		#region Constructor

		/// <summary>
		/// taskId selects the schedule task whose retention, cron and frequency settings apply. If
		/// no task of the saveset has that id, every task-derived value falls back to a default or
		/// to null.
		/// </summary>
		public BackupProcess(IUnityContainer container, SaveSet callingSaveSet, IMessage client, IEnumerable<FileGroup> fileGroups, Guid taskId, bool isScheduled)
		{
			_mainContainer = container;
			_saveset = callingSaveSet;

			_fileGroups = fileGroups;
			_client = client;

			_appPreferences = _mainContainer.Resolve<IPreferencesManager>();
			_fileSystem = _mainContainer.Resolve<IFileSystem>();
			_impersonation = _mainContainer.Resolve<IImpersonation>();
			_preferencesSaveSet = _saveset.SaveSetPreferences;

			// BeginTime and EndTime start at the same tick. UpdateBackupInfo later overwrites
			// EndTime with the finish time.
			long nowTicks = TimeService.Now.Ticks;

			// FirstOrDefault yields null when the id matches no task, for example Guid.Empty. The
			// null checks below depend on that.
			IScheduleTask task = _saveset.GetScheduleTasks().FirstOrDefault(p => p.Id == taskId);

			// Without a task, ScheduleUuid is the string form of Guid.Empty, and the cron and
			// frequency values are null.
			_backupsInfo = new BackupsInfo
			{
				SaveSetId = _saveset.SaveSetID,
				BeginTime = nowTicks,
				EndTime = nowTicks,
				ScheduleUuid = (task != null) ? task.Id.ToString() : Guid.Empty.ToString(),
				ScheduleCron = (task != null) ? task.CronSchedule : null,
				ScheduleFrequency = (task != null) ? (TaskFrequency?)task.Frequency : null
			};

			// Retention comes from the task's MaxSnapshot, or else from the saveset's
			// SnapshotDeletionDelay. OptimiseStorageSpace defaults to true without a task. Each
			// script is kept only when its Run flag is set, so RunScriptBefore and RunScriptAfter
			// see null otherwise. IsDiagnostics is true only when the saveset name equals the
			// fixed string, and that flag suppresses events and shutdown.
			_backupParameters = new BackupParameters
				{
					ReportsInfo = _backupsInfo,
					MaxServerSize = _saveset.UserInfo.Storage.MaximumSpace,
					StorageLimited = false,
					StorageType = _saveset.StorageType,
					ScheduleInfo = new ScheduleInfo
					{
						TaskId = taskId,
						Frequency = (task != null) ? (TaskFrequency?)task.Frequency : null,
						RetentionUnits = (task != null) ? task.MaxSnapshot : _preferencesSaveSet.SnapshotDeletionDelay,
						CronSchedule = (task != null) ? task.CronSchedule : null,
						OptimiseStorageSpace = (task != null) ? task.OptimiseStorageSpace : true
					},
					SaveAccessDeniedFiles = _preferencesSaveSet.SaveAccessDeniedFiles,
					CredentialScriptBefore = _preferencesSaveSet.CredentialIdScriptBefore,
					ScriptBefore = _preferencesSaveSet.RunScriptBefore ? _preferencesSaveSet.ScriptBefore : null,
					CredentialScriptAfter = _preferencesSaveSet.CredentialIdScriptAfter,
					ScriptAfter = _preferencesSaveSet.RunScriptAfter ? _preferencesSaveSet.ScriptAfter : null,
					TempFolder = _appPreferences.ServerPref.TempFolder,
					SaveHiddenFiles = _preferencesSaveSet.SaveHiddenFiles,
					SaveOpenFiles = _preferencesSaveSet.SaveOpenFiles,
					SaveSystemFiles = _preferencesSaveSet.SaveSystemFiles,
					SavePathTooLongFiles = _preferencesSaveSet.SavePathTooLongFiles,
					IsDiagnostics = _saveset.SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}",
					SavePermissions = _preferencesSaveSet.SavePermissions,
					IsScheduled = isScheduled
				};
		}

		#endregion

		/// <summary>
		/// Return the current comm protocol
		/// </summary>
		private IBackupCommProvider CommunicationTransport
		{
			// Stays null until RegisterUnityObjects assigns the transport. SendUserLog,
			// SendUserCommands and the post-backup block therefore test it for null.
			get { return _backupParameters.CommunicationTransport; }
		}

		protected LocalizedStrings Strings => LocalizedStrings.Instance;

		#region Methods

		/// <summary>
		/// The order is: register services, check status, check updates, create the report, run the
		/// connectivity checks, open the working snapshot, sync the referentials, run the
		/// pre-checks and before-script, and run the pipeline. Then comes the post-backup block,
		/// which sends or discards the snapshot, runs the after-script, runs the alerts and
		/// finalizes. The outer finally always cleans up.
		/// </summary>
		public void Backup(IHttpProtocolProvider httpProtocolProvider)
		{
			// Credential prompts stay suppressed for the whole run. Backup preparation of the file
			// system is entered only when permissions are saved; otherwise a DummyDisposable keeps
			// the using statement the same shape.
			IImpersonation impersonation = _mainContainer.Resolve<IImpersonation>();
			using (impersonation.SuppressPromptCredentials())
			using (_saveset.SaveSetPreferences.SavePermissions ? _fileSystem.PrepareForBackup() : new DummyDisposable())
			{
				// Every per-run registration lives in this child container and is disposed with
				// it, so a later run starts from the main container again.
				using (var container = _mainContainer.CreateChildContainer())
				{
					_progressHelper = new ProgressEventHelper(_saveset, OperationType.Save, _client.RaiseBackupProgress);

					// The report UUID is a new GUID with its dashes removed, so it has 32 hex
					// characters. The same value is handed to the transport and used in the event
					// log entries.
					_backupsInfo.UUID = Guid.NewGuid().ToString().Replace("-", "");

					// The log sender starts before the try block, so the outer finally can always
					// stop it with the final Result.
					ProcessLogSender processLogSender = container.Resolve<ProcessLogSender>();
					processLogSender.Start(OperationType.Save, _saveset.SaveSetElement, SoftwareInfo.Version, _backupParameters);

					try
					{
						// RegisterUnityObjects must run before any use of CommunicationTransport.
						// If it throws, the outer catch marks the report Incomplete and then maps
						// the exception.
						_progressHelper.RaiseNewStep(ProgressSteps.Init);
						RegisterUnityObjects(container, httpProtocolProvider);

						//Check saveset is enabled on server
						SaveSetStatus status;
						_saveset.SaveSetElement.Config = CommunicationTransport.GetSaveSetConfig(out status);
						_saveset.Status = status;

						// A saveset that is not Enabled ends the run here. The client gets
						// EndOfSuspend, the status timer restarts, and the thrown
						// SuspendedSaveSetException skips the inner block entirely. The outer
						// catch then maps it to ReportResult.SuspendedSaveSetException.
						if (_saveset.Status != SaveSetStatus.Enabled)
						{
							_client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.EndOfSuspend));

							_saveset.ServiceConfig.InitBackupStatusTimer(true);

							throw new SuspendedSaveSetException(LocalizedStrings.Instance.Suspended_SaveSet_Exception_msg);
						}

						//refresh mapping network drive cache for backuped user
						impersonation.RefreshDriveMappingCache(_appPreferences.LocalPref.LastUserSID);

						var reportSender = container.Resolve<BackupReportSender>();

						// The builder is disposed when this block ends, after the post-backup
						// actions.
						using (var processBuilder = container.Resolve<ProcessBuilder>())
						{
							// Kept in a field so CloseShadowCopy can release the snapshot. It
							// stays null if the run fails before this point.
							_vssHelper = container.Resolve<IVssHelper>();

							var currentIdentity = impersonation.GetCurrentIdentity();
							if (!string.IsNullOrEmpty(currentIdentity))
							{
								_logger.Info("Service account: {0} - Current thread language: {1}", currentIdentity, Thread.CurrentThread.CurrentCulture.DisplayName);
							}
							// if save set use local storage, check if drive is connected
							var result = _saveset.StorageType == SaveSetStorageType.Local
							                  && _mainContainer.Resolve<BackupLocalHelper>().IsLocalDriveConnected(_saveset.LocalStoragePath)
							                  && _mainContainer.Resolve<BackupLocalHelper>().CheckValidLocalPath(_saveset.LocalStoragePath, _saveset.SaveSetID);
							
							_backupsInfo.BackupMethod = _backupParameters.IsScheduled ? BackupMethod.Scheduled : BackupMethod.Manual;
							_backupsInfo.Type = _saveset.IsBackupOffline ? ReportType.BackupOffline : ReportType.Backup;
							_backupParameters.StorageOverflow = 0; //no storage limitation

							// This stays false unless the main block reaches its end with a result
							// other than Empty_snapshot_Succeeded or Failed. It then decides
							// between sending the snapshot and sending an error report.
							bool trySendSnapshot = false;

							try
							{
								// When a critical update is installed, the return leaves Backup
								// immediately. The outer finally still runs, but the post-backup
								// block, SendUserCommands and the shutdown check do not. An
								// install that throws is ignored, and the backup goes on.
								if (CommunicationTransport.CheckForCriticalUpdate())
								{
									try
									{
										if (container.Resolve<UpdateManager>().DoInstall(_client, OoConstants.UpdateTimeout, SoftwareInstallMethod.Manual,_processControl))
										{
											return;
										}
									}
									catch (Exception exception)
									{
										//nothing
									}
								}


								CommunicationTransport.UUID = _backupsInfo.UUID;

								_logger.Info("Backup report GUID: {0}", _backupsInfo.UUID);

								// The report row is created before the first report part is sent.
								container.Resolve<IReportInfoRepository>().Create(_backupsInfo);

								reportSender.SendFirstReportPart();

								// Only the flag is kept here; OpenWorkingSnapshot asks for the
								// last snapshot hash again.
								_backupParameters.IsFirstScheduleBackup = FirstScheduleBackup(out var _);

								// When online, synchronization must be Done. Missing local storage
								// is fatal except on the first scheduled backup, which has no
								// earlier snapshot to depend on it.
								if (!CommunicationTransport.IsDisconnected)
								{
									if (_saveset.SynchronizationState != SynchronizationState.Done)
									{
										throw new DisconnectedSyncException("Back Failed due to synchronisation error");
									}

									if (_saveset.StorageType == SaveSetStorageType.Local && !result && !_backupParameters.IsFirstScheduleBackup)
									{
										_logger.Error("Backup local path or drive not available '{0}'", _saveset.LocalStoragePath);
										throw new BackupLocalDrivePathNotFoundException();
									}
								}
								CommunicationTransport.Initialise(_processControl,_progressHelper);

								// This registers IServiceItemsRepository, which CloseShadowCopy,
								// GetEmptySelection, SetBackupState and the finally block all
								// need.
								OpenWorkingSnapshot(container);

								_progressHelper.RaiseNewStep(ProgressSteps.Init);

								var synchronizer = container.Resolve<ReferentialsSynchroniser>();
								synchronizer.SynchroniseReferentials(out var blockHashes, out var sequenceHashes);

								// These names must match the ones resolved as IHashRepository
								// before the snapshot is sent, whose checksums go out with it.
								container.RegisterInstance("BlockRepository Instance", blockHashes);
								container.RegisterInstance("SequenceRepository Instance", sequenceHashes);

								if (_saveset.StorageType == SaveSetStorageType.Local && CommunicationTransport.CheckSynchronizedSnapshot(_backupParameters.ScheduleInfo.TaskId) == false)
								{
									throw new BackupLocalSnapshotsDesynchronizationException("Error in check synchronized local snapshots.");
								}

								// Each check runs through the builder. Any exception it throws
								// lands in the catch below, where GetReportResultFromException
								// turns the exception type into the report result.
								processBuilder.Run<ServerAuthentication>(_mainContainer.Resolve<IServicePlatformFactory>().OSHelper.SerialNumberV6, _saveset.SaveSetID, true, CommunicationTransport);

								processBuilder.Run<CheckPowerSupply>(_client, _backupParameters.IsScheduled);

								processBuilder.Run<CheckPlanification>(new InjectionParameter(typeof(bool), _backupParameters.IsScheduled));

								processBuilder.Run<CheckRansomware>();

								// Configuration is pushed only when it was not sent yet and the
								// machine is not under a backup policy.
								if (!_appPreferences.LocalPref.IsConfigSentToServer && !_appPreferences.ServerPref.IsBackupPolicyMember)
								{
									CommunicationTransport.SynchronizeConfiguration();
								}

								//send user log
								SendUserLog();

								_logger.Info("Starting CheckInfo...");

								//Get free space available on saveset
								_backupParameters.FreeSpaceRemaining = GetFreeSpaceRemaining(_saveset, out _storageInfo);
								if (_saveset.StorageType == SaveSetStorageType.Local)
								{
									_backupParameters.LocalFreeSpaceRemaining = GetLocalFreeSpaceRemaining(_saveset);
								}

								SendSystemInfo();

								// A missing offline disk throws a plain Exception, which maps to
								// ReportResult.Failed.
								if (_saveset.IsBackupOffline && !_mainContainer.Resolve<BackupOfflineHelper>().IsBackupOfflineDriveConnected)
								{
									throw new Exception(Strings.backup_offline_disk_not_found);
								}

								RunScriptBefore();

								// The file count and storage taken before the run are kept for
								// CheckAlerts, to compare against the new snapshot.
								container.Resolve<IServiceItemsRepository>().GetSnapshotInfo(out _fileCountBeforeBackup, out _storageBeforeBackup);

								RunProcess(container);

								// Reached only when RunProcess returns without throwing, so failed
								// runs do not increase the counter.
								SaveCounterIncrement();

								// With zero files, the result is Failed if an error was flagged
								// and Empty_snapshot_Succeeded otherwise. With files and a result
								// still at Unkown, it becomes Succeeded. For example, 120 files
								// with no result set gives Succeeded. A bare-metal run that
								// already has a result and a warning is downgraded to Incomplete.
								if (_backupsInfo.SnapshotFilesCount == 0)
								{
									_backupsInfo.Result = (_backupsInfo.Error) ? ReportResult.Failed : ReportResult.Empty_snapshot_Succeeded;
								}
								else if (_backupsInfo.Result == ReportResult.Unkown)
								{
									_backupsInfo.Result = ReportResult.Succeeded;
								}
								else if (_saveset.SaveSetType == RemotingSharedLib.Business.SaveSetType.Bmr && _backupsInfo.Warning)
								{
									_logger.Warn("Bare Metal backup is incomplete ({0}), status set to failed.", _backupsInfo.Result);
									_backupsInfo.Result = ReportResult.Incomplete;
								}

								// This comes after the result is settled, because ReleaseSnapshot
								// receives the Succeeded flag.
								CloseShadowCopy(container);

								trySendSnapshot = !(_backupsInfo.Result.In(ReportResult.Empty_snapshot_Succeeded, ReportResult.Failed));
							}
							catch (Exception exception)
							{
								// SetBackupState maps the exception into Result, saves the report
								// and discards the working snapshot. Execution then continues into
								// the post-backup block with trySendSnapshot still false.
								SetBackupState("Backup process has stopped", container, exception);
							}

							try
							{
								// Post-backup work cannot be paused.
								_processControl.CanPause = false;

								UpdateBackupInfo(container);

								if (CommunicationTransport != null)
								{
									DatabaseChecker databaseChecker = container.Resolve<DatabaseChecker>();

									List<string> selectionWarnings = new List<string>();
									try
									{
										if (trySendSnapshot)
										{
											IHashRepository blockRepository = container.Resolve<IHashRepository>("BlockRepository Instance");
											IHashRepository sequenceRepository = container.Resolve<IHashRepository>("SequenceRepository Instance");

											// Send snapshot to server
											_progressHelper.RaiseNewStep(ProgressSteps.SendingSnapshot);

											string saveSetSnapshotHash = string.Empty;
											// SendSnapshot fills saveSetSnapshotHash through ref.
											// The same hash commits the working snapshot and is
											// then stored as the task's last snapshot hash.
											var snapshotCreationInfos = databaseChecker.SendSnapshot(_backupsInfo, blockRepository.Checksum, sequenceRepository.Checksum, ref saveSetSnapshotHash);

											selectionWarnings = GetEmptySelection(container);

											var itemsRepository = container.Resolve<IServiceItemsRepository>();
											container.Resolve<ISaveSetRepository>().CommitWorkingSnapshot(itemsRepository, saveSetSnapshotHash);

											_saveset.SaveSetElement.TotalSize = snapshotCreationInfos.SaveSetUncompressedSize;
											_saveset.SaveSetElement.FileCount = _backupsInfo.SnapshotFilesCount;
											// The last hash is recorded only when synchronization
											// is Done.
											if (_saveset.SynchronizationState == SynchronizationState.Done)
											{
												_saveset.SaveLastSnapshotHash(_backupParameters.ScheduleInfo.TaskId, saveSetSnapshotHash);
											}
											// USN data is saved after the commit, so a failed
											// commit skips it.
											SaveUsnInfos(container);
										}
										else
										{
											// A run whose snapshot is not sent still reports its
											// outcome to the server.
											databaseChecker.SendErrorReport(_backupsInfo);
										}
									}
									catch (Exception exception)
									{
										// If the send attempt itself failed, a separate error
										// report is tried. When no send was attempted, the else
										// branch above already sent one. A second failure is only
										// logged.
										SetBackupState("Cannot send snapshot", container, exception);

										if (trySendSnapshot) // Send an error report if updating report info and databasechecker fails.
										{
											try
											{
												databaseChecker.SendErrorReport(_backupsInfo);
											}
											catch (Exception e)
											{
												_logger.Error(e, "Send error report also fail");
											}
										}
									}

									//Event between database manipulation that can take some time
									
									AddEvent(_backupsInfo, string.Empty);

									RunScriptAfter();

									if (trySendSnapshot)
									{
										// Alerts run only for runs that sent a snapshot, and they
										// use the counts taken before the backup.
										processBuilder.Run<CheckAlerts>(_saveset, selectionWarnings, _storageBeforeBackup, _fileCountBeforeBackup);
									}

									// Cleanup report info
									DateTime removeOlderThan = DateTime.Now.AddMonths(-3);
									_logger.Info("Deleting old reports, oldest report date to keep : {0}", removeOlderThan);
									container.Resolve<IReportInfoRepository>().RemoveOldReports(removeOlderThan.Ticks);

									CommunicationTransport.FinalizeOperation(_processControl);

									// An offline backup that succeeded is attached to its demand
									// directly. One with warnings is attached only if the user
									// accepts. An attach failure is rethrown and then logged by
									// the catch below.
									if (_backupsInfo.Succeeded && _saveset.IsBackupOffline && trySendSnapshot)
									{
										AttachSaveSetToBackupOfflineDemand();
									}

									if (_backupsInfo.Warning && _saveset.IsBackupOffline && trySendSnapshot)
									{
										if (UserValidationHelper.Instance.PromptUserValidation(ActionToValidate.BackupOfflineFinishedWithWarning))
										{
											AttachSaveSetToBackupOfflineDemand();
											_logger.Warn($"Backup Offline accepted by user");
										}
										else
										{
											_logger.Warn($"Backup Offline refused by user");
										}
									}
								}
							}
							catch (Exception exception)
							{
								_logger.Error(exception, "Unexpected errors in post backup actions");
							}
							finally
							{
								// Runs whenever the post-backup block was entered, whatever the
								// outcome.
								SendUserCommands();
							}
						}
					}
					catch (Exception exception)
					{
						// Result is set to Incomplete first. SetBackupState then replaces it with
						// the exception's mapped result, which is Failed for unlisted types.
						_logger.Error(exception, "Unexpected exception");

						_backupsInfo.Result = ReportResult.Incomplete;

						SetBackupState("Unexpected exception", container, exception);
						AddEvent(_backupsInfo, exception.Message);
					}
					finally
					{
						//clean snapshot files
						_saveset.CleanSnapshotFiles();

						//Stop status notification (GUI)
						_progressHelper.RaiseTransferEnded();
						_progressHelper.Dispose();

						if (container.IsRegistered<IServiceItemsRepository>())
						{
							_logger.Info("Closing saveset.");
							container.Resolve<IServiceItemsRepository>().CloseSession();
						}

						impersonation.Revert();

						CleanTempFolder();

						GC.Collect();

						processLogSender.Stop(_backupsInfo.Result, _backupParameters.TempFolder, CommunicationTransport);

						if (CommunicationTransport != null) CommunicationTransport.Dispose();
					}

					// A cancelled run never shuts the computer down.
					if (!_isCancelled)
					{
						ShutdownComputerIfNecessary();
					}
				}
			}
		}

		/// <summary>
		/// Releasing the VSS snapshot returns metadata that is stored in the working snapshot's
		/// items repository, so OpenWorkingSnapshot must have run first.
		/// </summary>
		private void CloseShadowCopy(IUnityContainer container)
		{
			if (_vssHelper != null)
			{
				var tmpVssBackupMetaDatas = _vssHelper.ReleaseSnapshot(_backupsInfo.Succeeded);
				container.Resolve<IServiceItemsRepository>().SaveBackupInfos(tmpVssBackupMetaDatas);
			}
		}

		private void SaveUsnInfos(IUnityContainer container)
		{
			var usnSelectionManager = container.Resolve<IUsnSelectionManager>();

			// The USN state counts as complete only for a Succeeded result with no fast-scan
			// checker errors.
			var reportComplete = _backupsInfo.Result == ReportResult.Succeeded && _checkerErrorCount == 0;
			usnSelectionManager.SaveNtfsUsnInfos(_backupParameters.ScheduleInfo.TaskId, reportComplete);
		}

        private void AttachSaveSetToBackupOfflineDemand()
		{

			// Stays 0 in the error log when GetBackupDemandId itself fails.
			long backupDemandId = 0;

			try
			{
				backupDemandId = _mainContainer.Resolve<BackupOfflineHelper>().GetBackupDemandId();

				CommunicationTransport.AttachSaveSetToBackupOfflineDemand(backupDemandId);

				// After a successful attach, the saveset is suspended.
				_saveset.SuspendSaveSetStatus();

				_logger.Info("Attached backup offline Id:{0} to demand Id:{1}", _saveset.SaveSetID, backupDemandId);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"Unable to attache backup offline Id:{_saveset.SaveSetID} to demand Id:{backupDemandId}");
				throw;
			}

		}

		private void CleanTempFolder()
		{
			// A missing or unreadable temp folder is caught by the outer handler and only logged.
			try
			{
				// Only entries matching *.garralia are removed. Each failure is logged, and the
				// loop moves on to the next entry.
				foreach (string fsEntry in System.IO.Directory.GetFileSystemEntries(_backupParameters.TempFolder, "*.garralia"))
				{
					try
					{
						if (_fileSystem.Directory.Exists(false, fsEntry))
						{
							// Directories are removed recursively.
							_fileSystem.Directory.Delete(fsEntry, true, true);
						}
						else
						{
							_fileSystem.File.Delete(fsEntry);
						}
					}
					catch (Exception e)
					{
						_logger.Warn("Cannot remove '{0}', {1}", fsEntry, e.Message);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Warn("Cannot clean temporary folder, {0}", ex.Message);
			}
		}

		/// <summary>
		/// Register services in a child unity container
		/// </summary>
		/// <param name="container"></param>
		/// <param name="mainProtocolProvider"></param>
		private void RegisterUnityObjects(IUnityContainer container, IHttpProtocolProvider mainProtocolProvider)
		{
			// Registrations go into the run's child container, so they are disposed with it.
			try
			{
				// The control allows pausing during the run until the post-backup block clears
				// CanPause.
				_processControl = container.Resolve<ProcessControl>();
				_processControl.CanPause = true;

				container.RegisterInstance<IProcessControl>(_processControl);

				container.RegisterInstance(_progressHelper);

				// The backup provider is built on the retrying proxy instead of the raw protocol
				// provider, so its calls go through RetryInterceptor.
				IHttpProtocolProvider retryProxy = CreateRetryProxy(container, mainProtocolProvider);

				container.RegisterInstance(retryProxy);
				_backupParameters.CommunicationTransport = mainProtocolProvider.CreateBackupProvider(retryProxy, _saveset, container, _backupParameters.ScheduleInfo);

				container.RegisterInstance<ICommProvider>(_backupParameters.CommunicationTransport);

				// This must follow the transport assignment, because CreateSaveSetRepository reads
				// CommunicationTransport.IsDisconnected.
				var saveSetRepository = CreateSaveSetRepository(container);
				container.RegisterInstance<ISaveSetRepository>(saveSetRepository);
				container.RegisterInstance(saveSetRepository.GetReportInfoRepository());

				// Each of these is a singleton within this child container, so every module of the
				// run shares one counting service, builder, report sender, checker and USN
				// manager.
				container.RegisterType<ICountingService, CountingService>(new ContainerControlledLifetimeManager()); //this is the counting service of backup process
				container.RegisterType<ProcessBuilder>(new ContainerControlledLifetimeManager());
				container.RegisterType<BackupReportSender>(new ContainerControlledLifetimeManager());
				container.RegisterType<BareMetalChecker>(new ContainerControlledLifetimeManager());

				container.RegisterType<IUsnSelectionManager, UsnSelectionManager>(new ContainerControlledLifetimeManager());

				container.RegisterInstance(_backupParameters);
				// One object is registered under two types so that both kinds of resolution return
				// the same report.
				container.RegisterInstance(typeof(ReportInfo), _backupsInfo);
				container.RegisterInstance(_backupsInfo);

				// CreateScanParameters copies the selection and filters into lists now, so later
				// changes to the saveset do not reach this run.
				container.RegisterInstance(CreateScanParameters());

				container.RegisterInstance(_preferencesSaveSet);
				container.RegisterInstance(_fileGroups);

				container.RegisterInstance(_saveset.SaveSetElement.Config); //used by mover and compressor module

				// SMR params only
				if (_saveset.SaveSetType == RemotingSharedLib.Business.SaveSetType.Bmr)
				{
					// get all vds disks from subject and system before it nullify id
					using (var diskService = container.Resolve<IDiskService>())
					{
						container.RegisterInstance("BMR Disk pack info", diskService.GetDiskPackInfo());
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Cannot initialize unity container, " + ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Castle DynamicProxy creates an interface proxy that forwards every IHttpProtocolProvider
		/// call to the given provider through RetryInterceptor. MaxSeconds is DisconnectedTimeout
		/// for disconnectable savesets and 0 for all others.
		/// </summary>
		private IHttpProtocolProvider CreateRetryProxy(IUnityContainer container, IHttpProtocolProvider httpProtocolProvider)
		{
			var generator = new ProxyGenerator();
			var interceptor = container.Resolve<RetryInterceptor>();
			interceptor.MaxSeconds = _saveset.IsDisconnectable ? OoConstants.DisconnectedTimeout : 0;
			return (IHttpProtocolProvider)generator.CreateInterfaceProxyWithTarget(typeof(IHttpProtocolProvider), httpProtocolProvider, interceptor);
		}

		private SaveSetRepository CreateSaveSetRepository(IUnityContainer container)
		{
			var pathHelper = container.Resolve<SaveSetPathHelper>();
			var databaseFolderPath = pathHelper.GetDatabaseFolderPath(_saveset.SaveSetID);
			// A disconnected run works in a "Disconnected" subfolder. Once synchronization is
			// Done, that folder is deleted so the run starts fresh.
			if (_saveset.IsDisconnectable && CommunicationTransport.IsDisconnected)
			{
				databaseFolderPath = System.IO.Path.Combine(pathHelper.GetDatabaseFolderPath(_saveset.SaveSetID), "Disconnected");
				if (_saveset.SynchronizationState == SynchronizationState.Done)
				{
					_fileSystem.Directory.Delete(databaseFolderPath, true, true);
				}
				var result = new SaveSetRepository(container, databaseFolderPath, _saveset.SaveSetID);
				var snapshotHash = _saveset.GetLastSnapshotHash(_backupParameters.ScheduleInfo.TaskId);
				var snapshotFileName = result.GetSnapshotFilename(snapshotHash, false);
				// If no snapshot file exists for the last hash, a copy is made through the
				// ISaveSetRepository the container resolves at that point. The saveset is then
				// marked Copied, and the transport's BaseSnapshot is set to that hash.
				if (!_fileSystem.File.Exists(false, snapshotFileName))
				{
					(container.Resolve<ISaveSetRepository>())?.CreateCopyLastSnapshot(snapshotHash, snapshotFileName, CommunicationTransport, container.Resolve<ICryptoService>());
					_saveset.SetDisconnectedBackup(SynchronizationState.Copied);
					CommunicationTransport.BaseSnapshot = snapshotHash;
				}
				return result;
			}
			else
			{
				return new SaveSetRepository(container, databaseFolderPath, _saveset.SaveSetID);
			}
		}

		private void OpenWorkingSnapshot(IUnityContainer container)
		{
			// A stop request is checked before the database work starts.
			_processControl.CheckStopEvents(0);
			var saveSetRepository = container.Resolve<ISaveSetRepository>();
			string lastSnapshotHash;
			FirstScheduleBackup(out lastSnapshotHash);
			var cryptoService = container.Resolve<ICryptoService>();
			var itemsRepository = saveSetRepository.CreateWorkingSnapshot(lastSnapshotHash, CommunicationTransport, cryptoService);
			// Erase status if back to base snapshot
			if (CommunicationTransport.IsDisconnected && CommunicationTransport.BaseSnapshot != null && CommunicationTransport.BaseSnapshot.Equals(lastSnapshotHash, StringComparison.InvariantCultureIgnoreCase))
			{
				using (IRepositoryTransaction transaction = itemsRepository.CreateDbTransaction())
				{
					itemsRepository.UpdateRestorableFileStates(FileState.RestorableUnsynchronized, transaction.Transaction);
					transaction.Commit();
				}
			}
			container.RegisterInstance<IServiceItemsRepository>(itemsRepository);
			_logger.Info("Working database created from snapshot {0}", lastSnapshotHash);
		}

		private bool FirstScheduleBackup(out string lastSnapshotHash)
		{
			// The server's hash comes first. When it is empty and the transport is online, the
			// locally recorded last snapshot is loaded and its hash converted to hex. The backup
			// counts as first only if the hash is still empty. A disconnected transport always
			// yields false. For example, an empty server hash and no local snapshot give true with
			// an empty hash.
			bool firstScheduleBackup = false; //Can be a manual backup even if scheduled
			// Get last snapshot hash from server if online
			lastSnapshotHash = CommunicationTransport.GetLastSnapshotHash();
			if (lastSnapshotHash.IsNullOrEmpty() && !CommunicationTransport.IsDisconnected)
			{
				var lastSnapshot = _saveset.GetLastSnapshot();
				if (lastSnapshot != null)
				{
					_saveset.LoadSnapshot(null, lastSnapshot.Id, lastSnapshot.Hash);
					lastSnapshotHash = lastSnapshot.Hash.ToHexString();
				}
				firstScheduleBackup = lastSnapshotHash.IsNullOrEmpty();
			}
			return firstScheduleBackup;
		}

		private IEnumerable<ISelectionItem> GetSelection()
		{
			return _saveset.GetBackupSelections();
		}

		private ScanParametersBackup CreateScanParameters()
		{
			//Selection filters
			var selectionFilters = _saveset.GetBackupFilters().ToList();

			// The snapshot filters and the hidden, system and access-denied flags decide what the
			// scanner picks up.
			var scanparams = new ScanParametersBackup
				{
					IncludeHiddenFiles = _preferencesSaveSet.SaveHiddenFiles,
					IncludeSystemFiles = _preferencesSaveSet.SaveSystemFiles,
					IncludeAccessDeniedFiles = _preferencesSaveSet.SaveAccessDeniedFiles,
					Selection = GetSelection().ToList(),
					Filters = selectionFilters,
				};
			return scanparams;
		}

		/// <summary>
		/// Get OS, Hardware informations and send it to server
		/// </summary>
		private void SendSystemInfo()
		{
			// Failing to send system information is logged and does not stop the backup.
			try
			{
				_logger.Info("Sending sytem informations...");
				SystemInfo info = _mainContainer.Resolve<IServicePlatformFactory>().GetSystemInfo(_appPreferences.ServerPref.TempFolder);
				CommunicationTransport.SendSystemInfo(info);
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error sending system information");
			}
		}

		private void SendUserLog()
		{
			try
			{
				// Skipped only when a transport exists and is disconnected. A null transport still
				// sends.
				if (CommunicationTransport != null && CommunicationTransport.IsDisconnected) return;

				_logger.Info("Sending  user log...");
				_mainContainer.Resolve<UserActionLogHelper>().SendUserActionsLog();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "ERROR during user log sending");
			}
		}

		private void SendUserCommands()
		{
			try
			{
				if (CommunicationTransport != null && CommunicationTransport.IsDisconnected) return;

				_logger.Info("Sending  user command counters file...");
				_mainContainer.Resolve<UserCommandLogger>().SendUserCommands();
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "ERRO while sending user command counters file ");
			}
		}

		private List<string> GetEmptySelection(IUnityContainer container)
		{
			// Collects included directories that yielded nothing. A directory is left out only
			// when it exists and the repository finds items under it for the given state list.
			// Directories that are missing or whose existence check throws are always reported,
			// and file entries never are.
			List<string> result = new List<string>();

			foreach (ISelectionItem item in GetSelection())
			{
				bool isDir;
				try
				{
					isDir = (item.Type == FileAttributeType.Directory) && _fileSystem.Directory.Exists(true, item.ItemPath);
				}
				catch
				{
					isDir = false;
				}

				if (item.Type == FileAttributeType.Directory && item.State == SelectionItemState.Included)
				{
					if (isDir)
					{
						if (container.Resolve<IServiceItemsRepository>().DirectoryContainsItems(item.ItemPath, new List<FileState> { FileState.Ignored, FileState.IgnoredReadOnly, FileState.InUse, FileState.ReparseTag, FileState.Excluded }))
						{
							continue;
						}
					}
					result.Add(item.ItemPath);
				}
			}
			return result;
		}


		/// <summary>
		/// Shutdown Computer
		/// </summary>
		protected void ShutdownComputerIfNecessary()
		{
			// No shutdown when the preference is off or the saveset name is the diagnostics
			// string.
			if (!_appPreferences.ServerPref.ShutdownComputerPostTasks || _saveset.SaveSetName == "{16D2BCD5-9382-4332-84A9-F6EBD1C8381B}") return;

			IJobScheduler jobScheduler = _mainContainer.Resolve<IJobScheduler>();

			// A job still pending for the current day keeps the computer on.
			if (jobScheduler != null && jobScheduler.HasPendingScheduledJobsForTheCurrentDay(_appPreferences.ServerPref.StartTime))
			{
				//default schedule is existing do not shutdown
				return;
			}

			_logger.Info("Shutdown computer...");

			ShutdownHelper.DoDelayedShutdown(TimeSpan.FromSeconds(62)); //62 seconds -> to make sure at LEAST the message box shows for 60 seconds

			_client.RaiseMessageEvent(new MessageEventArgs(MessageEventType.ShutdownComputer));

		}

		protected void AddEvent(ReportInfo reportInfo, string message)
		{
			// Diagnostics runs write neither the application event nor the Windows event log
			// entry.
			if (!_backupParameters.IsDiagnostics)
			{
				_saveset.ServiceConfig.AddEvent(new ApplicationEvent
				{
					ReportId = reportInfo.UUID.ToString(CultureInfo.InvariantCulture),
					SaveSetId = _saveset.SaveSetID,
					EventType = ApplicationEventType.EndOfBackup,
					Timestamp = TimeService.Now,
					SaveSetName = _saveset.SaveSetName,
					Severity = GetSeverity(reportInfo),
					Message = message
				}); //Do not need to verify last reportId because only one can be running at the same time

				// Error takes precedence over warning, and anything else is written as
				// information.
				EventLogEntryType EventLogType = reportInfo.Result.IsError() ? EventLogEntryType.Error : reportInfo.Result.IsWarning() ? EventLogEntryType.Warning : EventLogEntryType.Information;

				try
				{
					using (EventLog eventLog = new EventLog("Application"))
					{

						// The message is a semicolon-separated key=value line with round-trip
						// ("O") dates. error_desc stays empty only for Succeeded.
						DateTime dtStart = new DateTime(reportInfo.BeginTime);
						DateTime dtStop = new DateTime(reportInfo.EndTime);
						string errorDescription = (reportInfo.Result != ReportResult.Succeeded) ? FormatHelper.GetReportResult(reportInfo.Type, reportInfo.Result) : string.Empty;
						string message1 = $"saveset_name={_saveset.SaveSetName};start_date={dtStart:O};stop_date={dtStop:O};error_desc={errorDescription};snapshot_size={_saveset.SaveSetElement.TotalSize}";

						eventLog.Source = "GarraLiaService";
						// Written with event id 101 and category 1. Failures, for example an
						// unregistered source, are caught and logged.
						eventLog.WriteEntry(message1, EventLogType, 101, 1);
					}
				}
				catch (Exception exception)
				{
					_logger.Error(exception, "Cannot write backup result to application event log");
				}
			}

		}

		private ApplicationEventSeverity GetSeverity(ReportInfo reportInfo)
		{
			// The warning flag is checked first, so an empty snapshot with a warning reports
			// Empty. Success comes next. Failed maps to Paused, Failed_cancelled maps to
			// Cancelled, and every other result maps to Error.
			if (reportInfo.Warning)
			{
				if (reportInfo.Result == ReportResult.Empty_snapshot_Succeeded)
				{
					return ApplicationEventSeverity.Empty;
				}
				return ApplicationEventSeverity.Warning;
			}
			if (reportInfo.Succeeded)
			{
				return ApplicationEventSeverity.Success;
			}
			switch (reportInfo.Result)
			{
				case ReportResult.Failed:
					return ApplicationEventSeverity.Paused;
				case ReportResult.Failed_cancelled:
					return ApplicationEventSeverity.Cancelled;
			}
			return ApplicationEventSeverity.Error;
		}

		#region Properties

		public ReportResult GetBackupResult
		{
			get { return _backupsInfo.Result; }
		}

		private void SetBackupState(string message, IUnityContainer container, Exception exception)
		{
			// Result is replaced by the mapped value before the log line, so the log shows the new
			// result.
			_backupsInfo.Result = GetReportResultFromException(container, exception, _backupsInfo.Result);
			_logger.Error(exception, $"{message}, {exception?.Message} {_backupsInfo.Result}");

			try
			{
				// Save result
				if (container.IsRegistered<IReportInfoRepository>())
				{
					container.Resolve<IReportInfoRepository>().Update(_backupsInfo);

					// Discard snapshot
					if (container.IsRegistered<ISaveSetRepository>() && container.IsRegistered<IServiceItemsRepository>())
					{
						container.Resolve<ISaveSetRepository>().DiscardWorkingSnapshot(container.Resolve<IServiceItemsRepository>());
					}
				}
				else
				{
					var reportInfoRepository = CreateSaveSetRepository(container).GetReportInfoRepository();
					reportInfoRepository.Create(_backupsInfo);
					reportInfoRepository.Update(_backupsInfo);
				}
			}
			catch (Exception exception2)
			{
				_logger.Error(exception2, "Cannot update backups info");
			}
		}

		#endregion

		#region Execution

		private void InitShadowCopyEngine(IUnityContainer parentContainer, IEnumerable<string> bareMetalVolumes)
		{
			// Throws if a stop was requested before VSS work begins.
			_processControl.CheckStopEvents(0);

			// Apply to all selections and selected comp
			if (_preferencesSaveSet.SaveOpenFiles)
			{
				var selection = parentContainer.Resolve<ScanParametersBackup>().Selection;
				try
				{
					// The automated system recovery writer is allowed only for bare-metal
					// savesets.
					var allowedWriters = VssWriters.AllowedWriters.Where(g => _saveset.SaveSetType == RemotingSharedLib.Business.SaveSetType.Bmr || g != VssWriters.AutomatedSystemRecovery).ToList();
					var vssSelectedComponents = _vssHelper.GetComponents(allowedWriters).ToList();

					// if backup is SMR, check all comp
					if (_saveset.SaveSetType == RemotingSharedLib.Business.SaveSetType.Bmr)
					{
						vssSelectedComponents.ForEach(p =>
						{
							p.IsSelected = true;
						});
					}
					else
					{
						vssSelectedComponents.ForEach(p => p.CheckSelection(selection.Where(s => s.Type != FileAttributeType.ReparsePoint)));

						//Subst can be missing (virtual component)
						var groupBrowserManager = parentContainer.Resolve<IGroupBrowserManager>();
						var driveSubsts = selection.Where(s => s.Type == FileAttributeType.ReparsePoint && s.State == SelectionItemState.Included).ToList();
						var otherDriveSubsts = selection.Where(s => s.Type == FileAttributeType.ReparsePoint && s.State == SelectionItemState.Excluded).Select(s => s.ItemPath).ToList();
						groupBrowserManager.CheckGroupSelectionComponents(driveSubsts, otherDriveSubsts, vssSelectedComponents);
					}

					_vssHelper.CreateSnapshot(allowedWriters, vssSelectedComponents, bareMetalVolumes, GetLocalDisks(parentContainer, selection));

					_logger.Info("Shadow copy is initialized");

					parentContainer.Resolve<ScanParametersBackup>().VssComponents = vssSelectedComponents;
				}
				catch (Exception ex)
				{
					_logger.Error(ex, "Can't initialize Vss engine");
				}
			}
		}

		private IEnumerable<string> GetLocalDisks(IUnityContainer parentContainer, IList<ISelectionItem> selection)
		{
			var groupBrowserManager = parentContainer.Resolve<IGroupBrowserManager>();
			try
			{
				// Roots from included reparse points are merged with the path roots of other
				// included items whose path does not begin with the directory separator, for
				// example "C:\Data\a.txt" gives "C:\". The OS path comparer removes duplicates,
				// and the result comes back sorted.
				var listDisk = new HashSet<string>(StringExtensions.OsPathStringComparer);
				foreach (var item in selection.Where(p => p.State == SelectionItemState.Included && p.Type == FileAttributeType.ReparsePoint))
				{
					_logger.Info($"GetLocalDisks for item selection {item.ItemPath}");
					try
					{
						var listRoot = groupBrowserManager.GetGroupSelectionRoots(item.ItemPath);
						listDisk.UnionWith(listRoot);
					}
					catch (Exception e)
					{
						//add nothing, all sub items of reparse point will be computed after
						_logger.Error(e, $"Cannot get local disk for selected item '{item.ItemPath}'");
					}
				}
				listDisk.UnionWith(selection.Where(p => p.State == SelectionItemState.Included && p.Type != FileAttributeType.ReparsePoint && !p.ItemPath.StartsWith(System.IO.Path.DirectorySeparatorChar.ToString())).Select(s => _fileSystem.Path.GetPathRoot(s.ItemPath)).Distinct());
				return listDisk.OrderBy(s => s);
			}
			catch (Exception ex)
			{
				// An empty list is returned when listing fails.
				_logger.Error(ex, "Cannot list local disk from selection, all local disk will be snapshotted");
				return new List<string>();
			}
		}

		private ReportResult GetReportResultFromException(IUnityContainer container, Exception ex, ReportResult reportResult)
		{
			// Checks run in this order, and the first type that matches wins.
			if (ex is AuthenticationException)
			{
				return ReportResult.AuthenticationFailed;
			}
			if (ex is SuspendedAccountException)
			{
				return ReportResult.SuspendedAccountException;
			}
			if (ex is OperationCanceledException)
			{
				return ReportResult.Cancelled;
			}
			if (ex is CommunicationLostException)
			{
				// A lost connection becomes Failed_networkUnavailable when there is no internet
				// connection, and Failed_communicationLost otherwise.
				if (!container.Resolve<IEnvironment>().IsConnectedToInternet())
				{
					return ReportResult.Failed_networkUnavailable;
				}
				return ReportResult.Failed_communicationLost;
			}
			if (ex is PowerVerificationException)
			{
				return ReportResult.PowerVerificationFailed;
			}
			if (ex is PlanificationException)
			{
				return ReportResult.PlanificationFailed;
			}
			if (ex is RansomwareException)
			{
				return ReportResult.RansomwareDetected;
			}
			if (ex is ComputerVerificationException)
			{
				return ReportResult.ComputerVerificationException;
			}
			if (ex is InvalidTempFolderException)
			{
				return ReportResult.InvalidTempFolderException;
			}
			if (ex is IllegalPathException)
			{
				return ReportResult.IllegalPathException;
			}
			if (ex is BackupLocalDrivePathNotFoundException)
			{
				return ReportResult.Failed_BackupLocalDrivePathNotFound;
			}
			if (ex is BackupLocalSnapshotsDesynchronizationException)
			{
				return ReportResult.Failed_LocalSnapshotsDesynchronized;
			}
			if (ex is SuspendedSaveSetException)
			{
				return ReportResult.SuspendedSaveSetException;
			}
			if (ex is LocalStorageOptimisationException)
			{
				return ReportResult.CannotOptimizeLocalStorage;
			}
			if (ex is LocalStorageCorruptedException)
			{
				return ReportResult.CorruptedLocalStorage;
			}
			var hResult = HRResultException.GetHResultForException(ex);
			// These two HRESULT values map to IncompatibleVolumeTarget; anything not matched above
			// is Failed.
			if (hResult == -2147024784 || hResult == -2147024857)
			{
				return ReportResult.IncompatibleVolumeTarget;
			}
			return ReportResult.Failed;
		}

		private long GetFreeSpaceRemaining(SaveSet saveSet, out StorageInfo storageInfo)
		{
			IUserInfo userInfo = saveSet.UserInfo;
			storageInfo = _saveset.ServiceConfig.GetStorageInfo(_saveset.StorageType);
			long totalSpace;

			// Disconnected runs are limited to a quota percentage of the drive minus what the
			// disconnected root already holds. For example, a 500 GB drive with quota 20 allows
			// 100 GB, and 30 GB already used leaves 70 GB. The multiplication happens before the
			// integer division.
			if (CommunicationTransport.IsDisconnected)
			{
				_backupParameters.StorageLimited = true;
				long usedSpace = _fileSystem.Directory.GetDirectorySize(_appPreferences.ServerPref.DisconnectedStorageRoot);
				var driveInfo = new DriveInfo(_appPreferences.ServerPref.DisconnectedStorageRoot);
				return (driveInfo.TotalSize * _appPreferences.ServerPref.DisconnectedQuota / 100) - usedSpace;
			}

			if (saveSet.StorageType == SaveSetStorageType.Local)
			{
				// Local storage is limited once the space already used exceeds the local maximum.
				totalSpace = userInfo.GetMaxLocalStorage(userInfo.Storage.MaximumSpace);
				if (storageInfo != null && storageInfo.StorageUsed > totalSpace)
				{
					_backupParameters.StorageLimited = true;
				}
			}
			else
			{
				totalSpace = userInfo.Storage.MaximumSpace;
			}

			// A negative maximum is treated as unlimited.
			if (totalSpace < 0)
			{
				totalSpace = long.MaxValue; //This value is reserved by the server
			}
			_logger.Info($"Total {saveSet.StorageType} space : {FormatHelper.FormatSizeToString(totalSpace)}, used space : {FormatHelper.FormatSizeToString(storageInfo?.StorageUsed ?? 0)}");

			// Without storage info, the whole total counts as free.
			if (storageInfo == null) return totalSpace;
			return totalSpace - storageInfo.StorageUsed;
		}

		private long? GetLocalFreeSpaceRemaining(ISaveSet saveSet)
		{
			try
			{
				// Returns null when disk usage cannot be read, and the failure is only logged.
				return _fileSystem.GetDiskUsage(saveSet.LocalStoragePath).AvailableFreeSpace;
			}
			catch (Exception ex)
			{
				_logger.Warn(ex, "Failed to get disk free space from " + saveSet.LocalStoragePath);
			}
			return null;
		}

		private void UpdateBackupInfo(IUnityContainer container)
		{
			_logger.Info("Updating report info...");

			_backupsInfo.EndTime = TimeService.Now.Ticks;

			// The report row gets the end time and counters before the snapshot is sent.
			container.Resolve<IReportInfoRepository>().Update(_backupsInfo);
			_logger.Info("Backup result : files transfered {0}/{1} , {2} files not transfered, {3} files failed, {4} bytes in snapshot, {5} item in snapshot",
				_backupsInfo.FilesTransferred, _backupsInfo.FilesToTransfer, _backupsInfo.FilesNotTransferred, _backupsInfo.FilesFailed, _backupsInfo.SnapshotFilesSize, _backupsInfo.SnapshotFilesCount);
		}

		private void SaveCounterIncrement()
		{
			SaveSetInfo info = _saveset.GetSaveSetInfo();
			// Nothing is counted when the saveset has no info record.
			if (info != null)
			{
				info.SaveSetCounter += 1;
				_saveset.SetSaveSetInfo(info);
			}
		}

		private void RunScriptAfter()
		{
			if (!string.IsNullOrEmpty(_backupParameters.ScriptAfter))
			{
				_logger.Info("Running script after...");
				// The credential is looked up by id. With no match, RunScript starts the script
				// under the current service identity.
				var cred = _appPreferences.ImpersonationConfig.Credentials.FirstOrDefault(credential => credential.Id == _backupParameters.CredentialScriptAfter);
				RunScript(_backupParameters.ScriptAfter, cred);
			}
			else
			{
				_logger.Info("No script after");
			}
		}

		private void RunScriptBefore()
		{
			if (!string.IsNullOrEmpty(_backupParameters.ScriptBefore))
			{
				_logger.Info("Running script before...");
				var cred = _appPreferences.ImpersonationConfig.Credentials.FirstOrDefault(credential => credential.Id == _backupParameters.CredentialScriptBefore);
				RunScript(_backupParameters.ScriptBefore, cred);
			}
			else
			{
				_logger.Info("No script before");
			}
		}

		private void RunScript(string scriptText, ImpersonationCredentials cred)
		{
			// The script goes to a randomly named .bat file under CommonApplicationData\GarraLia.
			// It is written in the OEM code page, which is the code page the command interpreter
			// reads batch files in.
			var filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarraLia", System.IO.Path.ChangeExtension(System.IO.Path.GetRandomFileName(), ".bat"));
			try
			{
				using (var fileStream = System.IO.File.Create(filePath))
				{
					var encoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
					using (var writer = new StreamWriter(fileStream, encoding))
					{
						writer.Write(scriptText);
					}
				}

				if (cred != null)
				{
					_impersonation.StartProcess(filePath, cred);
				}
				else
				{
					var processStartInfo = new ProcessStartInfo(filePath) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true, RedirectStandardInput = true };
					// The process is kept in _scriptProcess so Cancel can kill a running script.
					// Output and error lines are logged as they arrive, and the method waits for
					// exit.
					using (_scriptProcess = new System.Diagnostics.Process() { StartInfo = processStartInfo })
					{
						_scriptProcess.OutputDataReceived += (sender, e) => _logger.Info("[Script output] {0}", e.Data);
						_scriptProcess.ErrorDataReceived += (sender, e) => _logger.Warn("[Script error] {0}", e.Data);
						_scriptProcess.Start();
						_scriptProcess.BeginOutputReadLine();
						_scriptProcess.BeginErrorReadLine();
						_scriptProcess.WaitForExit();
						_logger.Info("Script completed with code {0}", _scriptProcess.ExitCode);
					}
				}
			}
			catch (Exception exception)
			{
				// Script failures are only logged and never fail the backup.
				_logger.Error(exception);
			}
			finally
			{
				// The field is cleared and the temporary file deleted whatever the outcome.
				_scriptProcess = null;
				try
				{
					System.IO.File.Delete(filePath);
				}
				catch (Exception e)
				{
					_logger.Warn("Cannot delete script file '{0}', {1}", filePath, e.Message);
				}
			}
		}

		/// <summary>
		/// Execute scan and analysis
		/// Fill snapshotbuilder and request scheduler with commands
		/// </summary>
		/// <param name="parentContainer"></param>
		private void RunProcess(IUnityContainer parentContainer)
		{
			// Bare-metal requirements are checked and prepared before VSS starts, so its volumes
			// can be included in the shadow copy.
			var bmrChecker = parentContainer.Resolve<BareMetalChecker>();
			if (_saveset.SaveSetType == RemotingSharedLib.Business.SaveSetType.Bmr)
			{
				bmrChecker.CheckRequirements();
				bmrChecker.Prepare();
			}

			InitShadowCopyEngine(parentContainer, bmrChecker.BareMetalVolumes);

			_processControl.CheckStopEvents(0);

			try
			{
				// A nested child container gives the pipeline modules their own singletons, while
				// the run's services are still inherited from the parent.
				using (var container = parentContainer.CreateChildContainer())
				{
					using (ProcessBuilder processBuilder = container.Resolve<ProcessBuilder>())
					{
						EventHandler handler = null;
						try
						{
							_progressHelper.StartNotification(container.Resolve<ICountingService>(), OperationType.Save);

							// While the pipeline runs, Cancel reaches the builder through
							// CancelRequested. The handler is removed in finally.
							handler = (s, o) => processBuilder.Cancel();
							CancelRequested += handler;

							container.RegisterType<DirectoryScanner>(new ContainerControlledLifetimeManager());
							container.RegisterType<FileBlockAnalyzer>(new ContainerControlledLifetimeManager());
							container.RegisterType<FileBlockSender>(new ContainerControlledLifetimeManager());
							container.RegisterType<IProgressEvent, IProgressEvent>(new ContainerControlledLifetimeManager());
							// Consumers are added from the end of the chain backwards:
							// DataUpdater, then FileBlockSender feeding it, then FileBlockAnalyzer
							// feeding both. The scanner producer then feeds the analyzer and the
							// updater.
							var inputForDataUpdater = processBuilder.AddConsumer<DataUpdater, IWorkItem>("DataUpdater");
							var inputForSender = processBuilder.AddConsumer<FileBlockSender, IWorkItem>("FileBlockSender", 200, inputForDataUpdater);
							var inputForAnalyzer = processBuilder.AddConsumer<FileBlockAnalyzer, IWorkItem>("FileBlockAnalyzer", null, inputForSender, inputForDataUpdater);

							processBuilder.WaitRunning();

							var scanner = processBuilder.RunProducer<DirectoryScanner>(inputForAnalyzer, inputForDataUpdater) as DirectoryScanner;

							container.Resolve<BackupReportSender>().FillBackupReport();

							_progressHelper.RaiseNewStep(ProgressSteps.Scanning);

							//wait analyze producer end
							processBuilder.Wait(inputForAnalyzer, inputForSender, inputForDataUpdater);

							//Start data deletor producer
							processBuilder.RunProducer<FileDeletion>();

							//wait sender and updater is complete
							processBuilder.WaitAll();

							// The checker runs only when the scanner used fast scan, and its error
							// count later decides whether the USN state is complete.
							if (scanner.FastScannedUsed)
							{
								var checker = container.Resolve<DirectoryScannerChecker>();
								checker.Start();
								_checkerErrorCount = checker.ErrorCount;
							}

						}
						catch (Exception exception)
						{
							// On failure the builder is still waited on with the exception. The
							// AggregateException handler below consumes what it produces.
							processBuilder.WaitAll(exception);
						}
						finally
						{
							_progressHelper.StopNotification();

							// Counters are copied into the report even on failure.
							container.Resolve<ICountingService>().FillReport(_backupsInfo);

							if (handler != null)
							{
								CancelRequested -= handler;
							}
						}
					}
				}
			}
			catch (AggregateException aggr)
			{
				var firstException = aggr.InnerException;

				// While Result is not yet an error, each inner exception's mapped result is
				// considered. A cancellation result replaces the first exception only when there
				// is none. The chosen exception is logged and rethrown for Backup's inner catch.
				foreach (var e in aggr.InnerExceptions)
				{
					var ed = ExceptionDefinition.Create(e, true);

					if (!_backupsInfo.Result.IsError())
					{
						if (ed.ReportResult != ReportResult.Cancelled || firstException == null)
						{
							_backupsInfo.Result = ed.ReportResult;
							firstException = e;
						}
					}
				}

				_logger.Warn("Backup process has stopped, '" + firstException.Message + "'");

				throw firstException;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "RunProcess stopped with exception " + ex.Message);
				// Any other failure marks the report Failed before rethrowing.
				_backupsInfo.Result = ReportResult.Failed;
				throw;
			}
		}

		#endregion

		#endregion

		#region Progress

		public bool IsPaused
		{
			// False before Backup has registered the control.
			get { return _processControl != null && _processControl.IsPaused; }
		}

		public DateTime? AutoStopTime
		{

			get { return (_processControl == null) ? null : _processControl.AutoStopTime; }
			set { if (_processControl != null) _processControl.AutoStopTime = value; }
		}

		private ProcessControl _processControl;
		private bool _isCancelled;
		private long _storageBeforeBackup;
		private long _fileCountBeforeBackup;
		private StorageInfo _storageInfo;
		/// <summary>
		/// Set in Backup and tested for null in CloseShadowCopy.
		/// </summary>
		private IVssHelper _vssHelper;
		private System.Diagnostics.Process _scriptProcess;
		/// <summary>
		/// Stays 0 unless the fast-scan checker ran.
		/// </summary>
		private int _checkerErrorCount = 0;

		public void Cancel(bool cancelledByUser)
		{ 
			// A running script is killed on every call. The rest happens only on the first call,
			// because _isCancelled is set afterwards. That flag also prevents
			// ShutdownComputerIfNecessary.
			if (_scriptProcess != null) _scriptProcess.Kill();

			if (!_isCancelled)
			{
				if (_processControl != null)_processControl.Cancel(cancelledByUser);

				//cancel other services after, external services can raise exception on this
				if (CancelRequested != null) CancelRequested(this, null);

				if (_progressHelper != null)_progressHelper.RaiseNewStep(ProgressSteps.Canceling);

				//cancel selection analysis
				if (_saveset != null) _saveset.CancelSelectionAnalysis();
			}
			_isCancelled = true;
		}

		public void Pause()
		{
			_processControl?.Pause();
		}

		public void Continue()
		{
			_processControl?.Continue();
		}

		public void CheckStopEvents(long timeout = 0)
		{
			_processControl?.CheckStopEvents(timeout);
		}

		/// <summary>
		/// Private, and used only by RunProcess to forward cancellation to its builder.
		/// </summary>
		private event EventHandler CancelRequested;

		#endregion

		/// <summary>
		/// Usable only once Backup has registered _processControl; unlike the other members, this
		/// property does not check it for null.
		/// </summary>
		public bool ShouldReconnect
		{
			get
			{
				return _processControl.ShouldReconnect;
			}
			set
			{
				_processControl.ShouldReconnect = value;
			}
		}

	}
}
