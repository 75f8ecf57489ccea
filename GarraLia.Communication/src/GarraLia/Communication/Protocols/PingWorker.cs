/*
 * Pings the server repeatedly on a System.Timers.Timer that starts in the constructor and keeps
 * running until Dispose. Each tick calls PingServer with the backup flag. The default interval is
 * 600000 ms, which is 10 minutes.
 */
using GarraLia.ServiceCommon.Protocols;
using System;
using System.Timers;

namespace GarraLia.Communication.Protocols
{
    // Use this class to handle repeated pings to the server
    class PingWorker : IDisposable
    {
        private readonly IHttpProtocolProvider _commProviderNoProxy;
        private readonly Timer _timer;
        private readonly bool _isBackup;

        public PingWorker(IHttpProtocolProvider commProvider, bool isBackup, long interval = 600000)
        {
            _commProviderNoProxy = commProvider;
            _isBackup = isBackup;
            // With AutoReset on, the timer fires every interval rather than once. The first ping
            // comes one full interval after construction, not immediately.
            _timer = new Timer(interval)
            {
                AutoReset = true
            };
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs on a thread-pool thread, and a failed ping is simply retried on the next
                // tick.
                _commProviderNoProxy.PingServer(_isBackup);
            }
            catch (Exception)
            {
                // Do nothing because this task is not essential
            }
        }
    }
}
