/*
 * Watches for network changes and, while the remote configuration service answers a connection
 * test, reschedules backups that were missed or failed, plus synchronisation of disconnectable
 * save sets. Both network event handlers and ResumeAbortedBackup go through UpdateScheduledBackup,
 * which runs under a static lock. The _retryDone flag allows one rescheduling attempt per
 * connected period and is cleared only when a connection test fails. _onStartup stays true until
 * the first ResumeAbortedBackup call finishes; while it is set, runs due before the service
 * started also count as missed. The handlers also record a NetworkStatus event whenever the
 * connection state differs from the last such event recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTia.RemotingSharedLib;
using GarroTia.RemotingSharedLib.Business;
using GarroTia.RemotingSharedLib.Business.Communication;
using GarroTia.RemotingSharedLib.Business.Preferences;
using GarroTia.RemotingSharedLib.Service;
using log4net;
using Microsoft.Practices.ServiceLocation;
using GarraLia.ServiceCommon.Environment;

namespace GarroTia.RemotingServer
{
    public class NetworkStatusWatcher
    {
        readonly ILog _logger = LogManager.GetLogger("NetworkStatusWatcher");

        readonly IRemotingSaveSetManager _saveSetManager;
        /// <summary>
        /// Stored in UTC because it is compared with the UTC fire times from GetNextFireTimeUTC.
        /// </summary>
        DateTime _serviceStartDate;
        bool _retryDone;
        bool _onStartup;
        readonly IApplicationEventLogger _eventLogger;
        /// <summary>
        /// Report results treated as resumable failures; other unsuccessful results are not
        /// rescheduled.
        /// </summary>
        static readonly ReportResult[] ResultToResume = new []{ReportResult.Abort, ReportResult.Cancel, ReportResult.Fail};
        /// <summary>
        /// Static, so every instance shares one lock and concurrent network events cannot
        /// reschedule in parallel.
        /// </summary>
        static readonly object SyncObj = new object();

        public NetworkStatusWatcher(IRemotingSaveSetManager saveSetManager, IApplicationEventLogger eventLogger)
        {
            _saveSetManager = saveSetManager;
            _serviceStartDate = TimeService.Now.ToUniversalTime();
            _retryDone = false;
            _onStartup = true;
            _eventLogger = eventLogger;

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += NetworkChangeNetworkAddressChanged;
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChangeNetworkAvailabilityChanged;
        }

        /// <summary>
        /// Passing forceResume = true skips the user prompt. _onStartup is cleared only afterwards,
        /// so this first call still applies the startup-only checks.
        /// </summary>
        public void ResumeAbortedBackup(bool forceResume)
        {
            UpdateScheduledBackup(forceResume);
            _onStartup = false;
        }

        void NetworkChangeNetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            _logger.Info("Network availability changed run update scheduled backup");
            UpdateScheduledBackup(false);

            // An Info event is added only when the last recorded status was an error, and an Error
            // event only when it was not, so repeated notifications do not stack duplicate events.
            if (e.IsAvailable && LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Info);
            else if (!e.IsAvailable && !LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Error);
        }

        void NetworkChangeNetworkAddressChanged(object sender, EventArgs e)
        {
            _logger.Info("Network address changed run update scheduled backup");
            UpdateScheduledBackup(false);

            // Address changes carry no availability flag, so the actual connection test decides
            // here; each IsConnected read tests the connection again.
            if (IsConnected && LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Info);
            else if (!IsConnected && !LastEventIsConnectionLost())
                AddNetworkEvent(ApplicationEventSeverity.Error);
        }

        void UpdateScheduledBackup(bool forceResume)
        {
            lock (SyncObj)
            {
                if (IsConnected)
                {
                    var abortedItem = GetBackupAbortedSaveSet();
                    var synchronisationNeeded = GetSynchronisationNeededSaveSet();

                    // Returning here leaves _retryDone false, so a later network event can still
                    // pick up work that appears afterwards.
                    if (!abortedItem.Any() && !synchronisationNeeded.Any())
                        return;

                    if (!_retryDone)
                    {
                        _logger.WarnFormat("Aborted backups '{0}', ", abortedItem.Length);

                        // Set before the prompt, so if the user declines nothing is retried until
                        // a failed connection test resets the flag.
                        _retryDone = true;
                        if (forceResume || UserValidationHelper.Instance.PromptUserValidation(ActionToValidate.ResumeOrSynchronisationStillNeeded, true))
                        {
                            IServerApplicationPref serverSettings = ServiceLocator.Current.GetInstance<IApplicationPreferences>().Server;

                            // synchronise
                            foreach (var saveSetExt in synchronisationNeeded)
                            {
                                // The scheduler instance is resolved from the service locator on
                                // each iteration.
                                var synchTime = ServiceLocator.Current.GetInstance<JobScheduler>().RescheduleSynchronisation(saveSetExt, serverSettings);
                                _logger.WarnFormat("Synchonise disconnected backup for saveset '{0}', scheduled at {1:d/M/yyyy HH:mm:ss}", saveSetExt.SaveSetName, synchTime);
                            }

                            foreach (var item in abortedItem)
                            {
                                if (item.Task != null)
                                {
                                    var resumeTime = ServiceLocator.Current.GetInstance<JobScheduler>().RescheduleTaskAt(item.SaveSetExt, item.Task, serverSettings);
                                    _logger.WarnFormat("Resume aborted backup for saveset '{0}', scheduled at {1:d/M/yyyy HH:mm:ss}",
                                        item.SaveSetExt.SaveSetName, resumeTime);
                                }
                            }
                        }

                    }
                }
                else
                {
                    _logger.Info("Can't update scheduled backup 'Not connected' reset _retryDone to false");
                    // Clearing the flag lets the next successful connection attempt rescheduling
                    // once more.
                    _retryDone = false;
                }
            }
        }

        /// <summary>
        /// Builds the list of missed or failed tasks. A missed-run item is added for each task that
        /// qualifies, but a save set contributes at most one failed-run item: the task with the
        /// earliest reference time.
        /// </summary>
        AbortedItem[] GetBackupAbortedSaveSet()
        {
            _logger.Info("Get backup aborted saveset");
            var abortedItem = new List<AbortedItem>();
            foreach (var saveSet in _saveSetManager.GetSaveSetList())
            {
                _logger.InfoFormat("Find aborted or not runbackup for saveset {0}", saveSet.SaveSetName);

                AbortedItem item = null;
                DateTime resumeDate = DateTime.MaxValue;

                foreach (var task in saveSet.GetScheduleTasks())
                {
                    _logger.InfoFormat("Find aborted or not run backup for saveset {0}, task {1}", saveSet.SaveSetName, task.Order);

                    // The last backup report belongs to the save set, not the task, so every task
                    // of a save set is compared against the same report.
                    var lastReportInfo = saveSet.SaveSetExt.GetBackupsInfos().LastOrDefault();

                    DateTime? lastReportTime = null;
                    if (lastReportInfo != null)
                        lastReportTime = new DateTime(lastReportInfo.BeginTime).ToUniversalTime();

                    // The next fire time is computed from the last report's start, or from the
                    // task's creation if no report exists yet.
                    DateTime expectedTaskTime = lastReportTime ?? task.CreationDate;
                    DateTime? taskShouldBeRunAt = saveSet.GetNextFireTimeUTC(task, expectedTaskTime);

                    if (_onStartup && taskShouldBeRunAt.HasValue &&
                        taskShouldBeRunAt.Value < _serviceStartDate && // where task should have run BEFORE service started
                        taskShouldBeRunAt.Value > task.CreationDate) // and after this task has been created
                    {
                        // Example: last report began Monday 02:00, next fire time Tuesday 02:00,
                        // service started Tuesday 09:00, task created earlier. The fire time is
                        // before the start, after creation and after the report, so the run was
                        // missed.
                        if (!lastReportTime.HasValue || taskShouldBeRunAt.Value > lastReportTime.Value)
                        {
                            // Service just started and we detected that last backup did not occured!
                            abortedItem.Add(new AbortedItem { SaveSetExt = saveSet.SaveSetExt, Task = task });
                            continue;
                        }
                    }

                    // If no fire time can be computed, the service start time is used as the
                    // reference point.
                    DateTime startOfAbortCheck = taskShouldBeRunAt ?? _serviceStartDate;

                    // At startup any last report that failed with Abort, Cancel or Fail qualifies.
                    // Later, the report must also have begun after the reference time.
                    if (lastReportInfo != null && !lastReportInfo.Succeeded && ResultToResume.Contains(lastReportInfo.Result) &&
                        (_onStartup || (lastReportTime.HasValue && lastReportTime.Value > startOfAbortCheck)))
                    {
                        // Keeps only the task with the earliest reference time; the strict
                        // comparison keeps the first task when times are equal.
                        if (startOfAbortCheck < resumeDate)
                        {
                            resumeDate = startOfAbortCheck;
                            item = new AbortedItem { SaveSetExt = saveSet.SaveSetExt, Task = task };
                        }
                    }
                }

                if (item != null)
                    abortedItem.Add(item);
            }
            return abortedItem.ToArray();
        }

        List<ISaveSetExt> GetSynchronisationNeededSaveSet()
        {
            _logger.Info("Get synchronisation needed saveset");

            List<ISaveSetExt> needSynchro = new List<ISaveSetExt>();
            var mainSettings = ServiceLocator.Current.GetInstance<IApplicationPreferences>();
            // When AutoSynchronise is off, an empty list is returned and only aborted items can
            // trigger rescheduling.
            if (mainSettings.Server.AutoSynchronise)
            {
                IRemotingConfig remotingConfig = ServiceLocator.Current.GetInstance<IRemotingConfig>();
                needSynchro.AddRange(_saveSetManager.GetSaveSetList()
                                                    .Where(remoteSaveSet => remoteSaveSet.IsDisconnectable &&
                                                                            remotingConfig.GetSynchronizationState(remoteSaveSet.SaveSetId) != SynchronizationState.NoSynchronizationNeeded)
                                                    .Select(remoteSaveSet => remoteSaveSet.SaveSetExt));

            }

            return needSynchro;
        }

        public bool IsConnected
        {
            get
            {
                // Any exception from the test, of any type, counts as not connected.
                try
                {
                    ServiceLocator.Current.GetInstance<IRemotingConfig>().TestConnection();
                    return true;
                }
                catch
                {}
                return false;
            }
        }

        bool LastEventIsConnectionLost()
        {
            // Only events from the last month are searched; if there are none, the result is
            // false, and a network loss is then recorded as a new Error event.
            ApplicationEvent lastEvent = ServiceLocator.Current.GetInstance<IRemotingConfig>().GetEvents(TimeService.Today.AddMonths(-1))
                .LastOrDefault(evt => evt.EventType == ApplicationEventType.NetworkStatus);
            return lastEvent != null && lastEvent.Severity == ApplicationEventSeverity.Error;
        }

        void AddNetworkEvent(ApplicationEventSeverity severity)
        {
            _eventLogger.AddEvent(new ApplicationEvent
                {
                    EventType = ApplicationEventType.NetworkStatus,
                    Timestamp = TimeService.Now,
                    SaveSetName = string.Empty,
                    Severity = severity,
                    Message = string.Empty
                });
        }

        /// <summary>
        /// Pairs a save set with the task to be rescheduled for it.
        /// </summary>
        class AbortedItem
        {
            public ISaveSetExt SaveSetExt { get; set; }
            public GarroTia.RemotingSharedLib.Business.SaveSetContent.IScheduleTask Task { get; set; }
        }
    }
}
