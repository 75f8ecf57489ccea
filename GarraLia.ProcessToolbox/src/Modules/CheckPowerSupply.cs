/*
 * Refuses to start a backup on battery power when preferences forbid it, notifying the user on
 * manual runs and throwing PowerVerificationException to stop the task.
 */
using Unity;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.ServiceCommon.Business.Preferences;
using GarraLia.ServiceCommon.Environment;
using NLog;

namespace GarraLia.ProcessToolbox.Modules
{
    public class CheckPowerSupply : IProcessTask
    {
        private readonly IMessage _message;
        private readonly bool _isScheduled;

        [Dependency]
        public IEnvironment Environment { get; set; }

        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IPreferencesManager AppPreferences { get; set; }

        public CheckPowerSupply(IMessage message, bool isScheduled)
        {
            _message = message;
            _isScheduled = isScheduled;
        }

        public void Start()
        {
            Log.Info("Checking user power management...");

            // The whole check is skipped when preferences were not injected, and the battery is
            // queried only if the preference disallows running on battery.
            if (AppPreferences != null && (!AppPreferences.ServerPref.CanStartBackupWhileOnBattery) && Environment.ComputerOnBattery())
            {
                Log.Info("user power is battery.");

                // Scheduled runs raise no message event and only get the exception.
                if (!_isScheduled) _message.RaiseMessageEvent(new MessageEventArgs(MessageEventType.IsOnBattery));

                throw new PowerVerificationException();
            }
        }

        public void Cancel()
        {
        }
    }
}
