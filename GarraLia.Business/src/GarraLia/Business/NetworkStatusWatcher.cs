/*
 * Watches operating-system network change events and, when the service configuration's connection
 * test succeeds, reschedules backups that look missed or aborted, along with disconnectable save
 * sets that need synchronisation. The constructor subscribes both handlers, and they and
 * ResumeAbortedBackup all call UpdateScheduledBackup under one static lock. _retryDone limits
 * rescheduling to one attempt per connected period. _onStartup stays true until the first
 * ResumeAbortedBackup call returns, which lets fire times missed before the service started count
 * as aborted. The handlers also record a Network application event when connectivity differs from
 * the last recorded network event.
 */
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.RemotingSharedLib.Business.Communication;
using GarraLia.RemotingSharedLib.Business.Preferences;
using GarraLia.RemotingSharedLib.Business.SaveSetContent;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Environment;
using GarraLia.ServiceCommon.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Unity;

namespace GarraLia.Business
{
    public class NetworkStatusWatcher
    {
        /// <summary>
        /// Static, so it serialises UpdateScheduledBackup across instances, across event callbacks
        /// raised on other threads and across the explicit resume call.
        /// </summary>
        private static readonly object SyncObj = new object();

        /// <summary>
        /// A failed last backup is resumed only if its result is one of these.
        /// </summary>
        private static readonly ReportResult[] ResultToResume = { ReportResult.Failed,
                                                                  ReportResult.Aborted,
                                                                  ReportResult.AbortedByServer
                                                                };

        private readonly IUnityContainer _container;

        private readonly IServiceSaveSetManager _saveSetManager;

        /// <summary>
        /// Taken in UTC at construction. It is the cutoff for startup-missed fire times and the
        /// fallback when a task has no next fire time.
        /// </summary>
        private readonly DateTime _serviceStartDate;

        /// <summary>
        /// Set before the user prompt, so declining the prompt still blocks retries. Only a check
        /// that finds no connection clears it, which re-arms rescheduling after a reconnect.
        /// </summary>
        private bool _retryDone;

        /// <summary>
        /// Network events that arrive before ResumeAbortedBackup returns are also handled in
        /// startup mode.
        /// </summary>
        private bool _onStartup;
        private readonly IApplicationEventLogger _eventLogger;

        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        private class AbortedItem
        {
            public ISaveSet SaveSet { get; set; }

            public IScheduleTask Task { get; set; }
        }

        public NetworkStatusWatcher(IUnityContainer container, IServiceSaveSetManager saveSetManager, IApplicationEventLogger eventLogger)
        {
            _container = container;
            _saveSetManager = saveSetManager;
            _serviceStartDate = TimeService.Now.ToUniversalTime();

            _retryDone = false;
            _onStartup = true;
            _eventLogger = eventLogger;
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChangeNetworkAddressChanged);
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChangeNetworkAvailabilityChanged);
        }

        /// <summary>
        /// forceResume skips the user validation prompt. _onStartup is cleared only after this
        /// pass, so later passes ignore fire times missed before the service started.
        /// </summary>
        public void ResumeAbortedBackup(bool forceResume)
        {
            UpdateScheduledBackup(forceResume);
            _onStartup = false;
        }

        private void NetworkChangeNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _logger.Info("Network availability changed run update scheduled backup");
            UpdateScheduledBackup(false);
            // Comparing with the last recorded network event logs only transitions: Info when
            // connectivity returns after an Error, Error when it is lost and the last event was
            // not already Error.
            if (e.IsAvailable && LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Info);
            else if (!e.IsAvailable && !LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Error);
        }

        private void NetworkChangeNetworkAddressChanged(object sender, EventArgs e)
        {
            _logger.Info("Network address changed run update scheduled backup");
            UpdateScheduledBackup(false);
            // Address changes carry no availability flag, so the connection test stands in for it.
            // Each IsConnected read runs a fresh test.
            if (IsConnected && LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Info);
            else if (!IsConnected && !LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Error);
        }

        private void UpdateScheduledBackup(bool forceResume)
        {
            lock (SyncObj)
            {
                if (IsConnected)
                {
                    AbortedItem[] abortedTasks = GetBackupAbortedSaveSet();
                    List<ISaveSet> syncNeededSaveSet = GetSynchronisationNeededSaveSet();
                    // Returning here leaves _retryDone unset, so a later event can still trigger a
                    // run.
                    if (!abortedTasks.Any() && !syncNeededSaveSet.Any())
                        return;

                    // Once the flag is set, further events while connected do nothing until a
                    // disconnected check clears it.
                    if (!_retryDone)
                    {
                        _logger.Warn("Aborted backups '{0}', ", abortedTasks.Length);
                        _retryDone = true;
                        if (forceResume || UserValidationHelper.Instance.PromptUserValidation(ActionToValidate.BeginBackup, true))
                        {
                            IRemotingServerApplicationPref ssap = _container.Resolve<IPreferencesManager>().ServerPref;
                            foreach (ISaveSet saveSet in syncNeededSaveSet)
                            {
                                // Synchronisations are rescheduled before aborted tasks. The
                                // server's standby window is passed along to the scheduler.
                                DateTime scheduledTime = _container.Resolve<IJobScheduler>().RescheduleSynchronisation(saveSet, ssap.IsStandByTime, ssap.StandByStartTime, ssap.StandByFinishTime, true);
                                _logger.Warn("Synchonise disconnected backup for saveset '{0}', scheduled at {1:d/M/yyyy HH:mm:ss}", saveSet.SaveSetName, scheduledTime);
                            }

                            foreach (AbortedItem abortTask in abortedTasks)
                            {
                                if (abortTask.Task != null)
                                {
                                    DateTime scheduledTime = _container.Resolve<IJobScheduler>().RescheduleTaskAt(abortTask.SaveSet, abortTask.Task, ssap.IsStandByTime, ssap.StandByStartTime, ssap.StandByFinishTime, true);
                                    _logger.Warn("Resume aborted backup for saveset '{0}', scheduled at {1:d/M/yyyy HH:mm:ss}", abortTask.SaveSet.SaveSetName, scheduledTime);
                                }
                            }
                        }
                    }
                }
                else
                {
                    _logger.Info("Can't update scheduled backup 'Not connected' reset _retryDone to false");
                    // Re-arms rescheduling for the next connected check.
                    _retryDone = false;
                }
            }
        }

        /// <summary>
        /// Collects items in two ways. The startup rule adds every task whose fire time fell
        /// between its creation and the service start, and after the last backup began. The failure
        /// rule keeps, per save set, the one task with the latest fire time when the last backup
        /// ended with a resumable result.
        /// </summary>
        private AbortedItem[] GetBackupAbortedSaveSet()
        {
            _logger.Info("Get backup aborted saveset");
            List<AbortedItem> abortTasks = new List<AbortedItem>();
            foreach (IServiceSaveSet saveSet in _saveSetManager.GetSaveSetList())
            {
                _logger.Info("Find aborted or not runbackup for saveset {0}", saveSet.SaveSetName);
                AbortedItem abortedTask = null;
                DateTime abortedDate = DateTime.MinValue;
                foreach (IScheduleTask task in saveSet.GetScheduleTasks())
                {
                    _logger.Info("Find aborted or not run backup for saveset {0}, task {1}", saveSet.SaveSetName, task.Order);
                    // Uses the last entry of the backup history. It is the same for every task of
                    // the save set.
                    var bkpInfo = saveSet.SaveSet.GetBackupsInfos().LastOrDefault();
                    // BeginTime is read as ticks. new DateTime(ticks) has Unspecified kind, so
                    // ToUniversalTime treats it as local time.
                    DateTime? bkpInfoBeginTime = bkpInfo != null ? new DateTime(bkpInfo.BeginTime).ToUniversalTime() : (DateTime?)null;
                    DateTime scheduleNextFireTimeToConsider = bkpInfoBeginTime ?? task.CreationDate;
                    DateTime? taskNextFireTimeUTC = saveSet.GetNextFireTimeUTC(task, scheduleNextFireTimeToConsider);

                    // Example: service started at 10:00, task created earlier, last backup began
                    // 08:00, next fire computed 09:00. Then 09:00 < 10:00, it is after creation,
                    // and 09:00 > 08:00, so the task is added as missed. A fire time of 11:00
                    // would not count.
                    if (_onStartup && taskNextFireTimeUTC.HasValue && (taskNextFireTimeUTC.Value < _serviceStartDate && taskNextFireTimeUTC.Value > task.CreationDate))
                    {
                        if (!bkpInfoBeginTime.HasValue || taskNextFireTimeUTC.Value > bkpInfoBeginTime.Value)
                        {
                            abortTasks.Add(new AbortedItem { SaveSet = saveSet.SaveSet, Task = task });
                            continue;
                        }
                    }

                    // Falls back to the service start so the comparisons below still have a value.
                    DateTime lastLaunchedTime = taskNextFireTimeUTC ?? _serviceStartDate;
                    // Outside startup, only a failed backup that began after the task's computed
                    // fire time counts.
                    if (bkpInfo != null && !bkpInfo.Succeeded && ResultToResume.Contains(bkpInfo.Result) && (_onStartup || (bkpInfoBeginTime > lastLaunchedTime)))
                    {
                        // Example: tasks firing at 12:00 and 18:00 both match, and abortedDate
                        // ends at 18:00, so the later task is kept. The strict comparison keeps
                        // the first task on ties.
                        if (lastLaunchedTime > abortedDate)
                        {
                            abortedDate = lastLaunchedTime;
                            abortedTask = new AbortedItem { SaveSet = saveSet.SaveSet, Task = task };
                        }
                    }
                }
                // At most one failure-rule item per save set, added alongside any startup-rule
                // items.
                if (abortedTask != null)
                    abortTasks.Add(abortedTask);
            }
            return abortTasks.ToArray();
        }

        private List<ISaveSet> GetSynchronisationNeededSaveSet()
        {
            _logger.Info("Get synchronisation needed saveset");
            List<ISaveSet> syncNeededSaveSet = new List<ISaveSet>();

            // With AutoSynchronise off, the result is empty.
            if (_container.Resolve<IPreferencesManager>().ServerPref.AutoSynchronise)
            {
                var remotingConfig = _container.Resolve<IServiceConfig>();
                syncNeededSaveSet.AddRange(_saveSetManager.GetSaveSetList()
                    .Where(remoteSaveSet => remoteSaveSet.IsDisconnectable
                        && remotingConfig.GetSynchronizationState(((ISelectionBrowser)remoteSaveSet).SaveSetID) != SynchronizationState.NeverSynchronized)
                    .Select(remoteSaveSet => remoteSaveSet.SaveSet));
            }

            return syncNeededSaveSet;
        }

        public bool IsConnected
        {
            get
            {
                try
                {
                    // Any exception from TestConnection is swallowed and reported as disconnected.
                    _container.Resolve<IServiceConfig>().TestConnection();
                    return true;
                }
                catch
                {
                }

                return false;
            }
        }

        private bool LastEventIsConnectionLost()
        {
            // Only events from the past month are read. If the last network event is older, the
            // connection is treated as not lost.
            var lastEventIsConnectionLost = _container.Resolve<IServiceConfig>()
                              .GetEvents(TimeService.Today.AddMonths(-1))
                              .LastOrDefault(evt =>
                                      evt.EventType == ApplicationEventType.Network);

            // No network event in range yields false.
            return lastEventIsConnectionLost != null && lastEventIsConnectionLost.Severity == ApplicationEventSeverity.Error;
        }

        private void AddNetworkEvent(ApplicationEventSeverity severity)
        {
            _eventLogger.AddEvent(new ApplicationEvent
            {
                EventType = ApplicationEventType.Network,
                Timestamp = TimeService.Now,
                SaveSetName = string.Empty,
                Severity = severity,
                Message = string.Empty
            }, true);
        }

    }
}
