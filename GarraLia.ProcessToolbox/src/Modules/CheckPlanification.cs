/*
 * Enforces the user's stand-by window before a task runs. A scheduled run that starts inside the
 * window is refused with a PlanificationException. Whenever stand-by is enabled,
 * ProcessControl.AutoStopTime is set to the next start of the window.
 */
using Unity;
using GarraLia.ProcessToolbox.Interfaces;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using GarraLia.ServiceCommon.Business.Preferences;
using NLog;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.ProcessToolbox.Modules
{
    public class CheckPlanification : IProcessTask
    {
        [Dependency]
        public ILogger Log { get; set; }

        [Dependency]
        public IPreferencesManager AppPreferences { get; set; }

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        readonly bool _isScheduled;

        public CheckPlanification(bool isScheduled)
        {
            _isScheduled = isScheduled;
        }

        private bool IsInStandbyPeriod()
        {
            // True only when stand-by is enabled and the current time of day falls in the
            // start-to-finish range, as judged by IsInRange.
            return AppPreferences.ServerPref.IsStandByTime && 
                TimeService.Now.TimeOfDay.IsInRange(AppPreferences.ServerPref.StandByStartTime, AppPreferences.ServerPref.StandByFinishTime);
        }

        public void Start()
        {
            Log.Info("Checking user planification...");

            // Manual runs skip this refusal and are only given an auto-stop time.
            if (_isScheduled && IsInStandbyPeriod())
                throw new PlanificationException();

            var standByStart = AppPreferences.ServerPref.StandByStartTime;

            if (AppPreferences.ServerPref.IsStandByTime)
            {
                var now = TimeService.Now;
                // For example, with a start of 22:00, a run at 23:30 stops at 22:00 tomorrow and a
                // run at 08:00 stops at 22:00 today; at exactly 22:00 the else branch picks
                // today's 22:00.
                if (now.TimeOfDay > standByStart)
                {
                    ProcessControl.AutoStopTime = (now.Date.AddDays(1)).Add(standByStart);
                }
                else ProcessControl.AutoStopTime = (now.Date).Add(standByStart);

                Log.Info("Task will be stopped automatically at: {0}", ProcessControl.AutoStopTime);
            }
        }
    }
}
