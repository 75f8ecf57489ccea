/*
 * Holds the cancel, pause and auto-stop state that long-running work polls through
 * CheckStopEvents. Cancel sets a manual-reset event, Pause resets the pause handle when pausing is
 * allowed, and Continue sets it again. CheckStopEvents throws OperationCanceledException when the
 * work is cancelled or AutoStopTime has passed. It returns at once when the work is not paused,
 * and otherwise blocks in WaitForResume until a resume, a cancel, or the total wait time has
 * passed.
 */
using System;
using System.Threading;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.RemotingSharedLib.Service;
using Unity;

namespace GarraLia.ProcessToolbox.Modules
{
    public class ProcessControl : IProcessControl
    {
        [Dependency]
        public ITimeService TimeService { get; set; }

        public DateTime? AutoStopTime { get; set; }

        private bool _isPaused;
        public bool IsPaused => _isPaused;
        
        private bool _canPause;
        /// <summary>
        /// Turning pausing off resumes any pause that is in effect.
        /// </summary>
        public bool CanPause {
            get
            {
                return _canPause;
            }
            set
            {
                _canPause = value;

                if (!_canPause) {
                    Continue();
                }
            }
        }

        /// <summary>
        /// WaitForResume waits up to ProgressCounter times this span: 8 × 30 minutes, or 4 hours in
        /// total.
        /// </summary>
        private readonly TimeSpan _progressTimeout = TimeSpan.FromMinutes(30);
        private readonly ManualResetEvent _isCancelled = new ManualResetEvent(false);
        /// <summary>
        /// Signalled means running and reset means paused, so the event starts out running.
        /// </summary>
        private readonly ManualResetEvent _pauseEventHandle = new ManualResetEvent(true);

        private const int ProgressCounter = 8;

        /// <summary>
        /// The event is never reset, so every later CheckStopEvents call throws.
        /// </summary>
        public void Cancel(bool cancelledByUser)
        {
            _isCancelled.Set();
        }

        public void Pause()
        {
            if (!CanPause) {
                return;
            }

            _isPaused = true;
            _pauseEventHandle.Reset();
        }

        public void Continue()
        {
            _isPaused = false;
            _pauseEventHandle.Set();
        }

        public void CheckStopEvents(long timeout = 0)
        {
            // A timeout in milliseconds waits on the cancel event; the default of 0 only polls it.
            // An AutoStopTime in the past stops the work the same way as a cancel.
            if (_isCancelled.WaitOne((int)timeout) || AutoStopTime.HasValue && TimeService.Now > AutoStopTime.Value) {
                throw new OperationCanceledException();
            }

            if (_pauseEventHandle.WaitOne(0)) {
                return;
            }

            // A reset pause handle while IsPaused is false raises PauseTimeOutException instead of
            // waiting.
            if (IsPaused) {
                WaitForResume();
            }
            else {
                throw new PauseTimeOutException("Pause timed out");
            }
        }

        public bool ShouldReconnect { get; set; }

        /// <summary>
        /// Waits up to eight times. Index 0 means cancelled and throws, index 1 means resumed and
        /// returns, and a timeout moves on to the next wait. WaitAny reports the lowest signalled
        /// index, so a cancel takes priority over a resume. After eight timeouts, Continue is
        /// called and the work resumes by itself.
        /// </summary>
        public void WaitForResume()
        {
            for (int i = 0; i < ProgressCounter; i++) {
                int signalled = WaitHandle.WaitAny(new WaitHandle[] { _isCancelled, _pauseEventHandle }, _progressTimeout);
                if (signalled == 0) {
                    throw new OperationCanceledException();
                }
                if (signalled == 1) {
                    return;
                }
            }
            
            // restore
            Continue();
        }
    }
}
