using System;
using Newtonsoft.Json;
using NLog;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business;
using GarraLia.ServiceCommon.Business;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.ControlStation;
using GarraLia.ServiceCommon.DTO;
using GarraLia.ServiceCommon.Protocols;
using Unity;

namespace GarraLia.ControlStation
{
    /// <summary>
    /// Polls the control station routes of the server for actions waiting for this computer and
    /// runs them one after another, telling the server when each one starts and ends. A backup
    /// action starts the backup of the named save set; every other action has changed the
    /// configuration on the server, which is then synchronised, and connected clients are told.
    /// </summary>
    public class ControlStationManager : IControlStationManager
    {
        private const string Started = "STARTED";
        private const string Ended = "ENDED";

        private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        [Dependency]
        public IUnityContainer Container { get; set; }

        public event RaiseCSUpdatedEventHandler RaiseCSUpdated;

        public event RaiseCSSynchroConnectedEventHandler RaiseCSSynchroConnected;

        /// <summary>
        /// No synchro session (the control station's websocket) is ever open in this build.
        /// </summary>
        public bool IsConnected => false;

        public void DoPolling()
        {
            var httpProtocolProvider = Container.Resolve<IHttpProtocolProvider>();

            while (httpProtocolProvider.HasNextControlStationAction())
            {
                var action = httpProtocolProvider.GetNextControlStationAction();
                if (action == null)
                    return;

                httpProtocolProvider.UpdateControlStationAction(action.Id, Started);
                try
                {
                    RunAction(action);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Control station action {0} ({1}) failed", action.Id, action.Action);
                }
                httpProtocolProvider.UpdateControlStationAction(action.Id, Ended);
            }
        }

        /// <summary>
        /// The synchro session runs over the control station's websocket, for which this build has
        /// no client.
        /// </summary>
        public void ConnectSynchro(string id)
        {
            throw new NotSupportedException("The control station synchro session is not available in this build");
        }

        private void RunAction(ControlStationAction action)
        {
            _logger.Info("Run control station action {0} ({1})", action.Id, action.Action);

            if (JsonConvert.DeserializeObject<BreadActionType>("\"" + action.Action + "\"") == BreadActionType.RunBackup)
            {
                var parameters = JsonConvert.DeserializeObject<RunBackupAction>(action.JsonParams ?? "{}");
                var saveSet = Container.Resolve<IServiceSaveSetManager>().GetSaveSet(parameters.Id);
                if (saveSet == null)
                    throw new InvalidOperationException($"Unknown saveset {parameters.Id}");

                saveSet.Backup(parameters.TaskId);
                return;
            }

            // The server configuration was changed by the control station: take it, and
            // reschedule the tasks, which it may have changed.
            if (!Container.Resolve<IPreferencesManager>().SynchronizeConfiguration())
            {
                foreach (var saveSet in Container.Resolve<IServiceSaveSetManager>().GetSaveSetList())
                {
                    saveSet.RescheduleTasks();
                }
            }

            RaiseCSUpdated?.Invoke();
        }
    }
}
