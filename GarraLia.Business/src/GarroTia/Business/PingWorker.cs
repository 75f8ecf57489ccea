/*
 * Pings a server over an HTTP protocol provider on a repeating timer. Pinging starts when the
 * object is constructed and stops when it is disposed.
 */
using System;
using System.Timers;
using GarraLia.ServiceCommon.Protocols;

namespace GarroTia.Business
{
    public class PingWorker : IDisposable
    {
        private readonly IHttpProtocolProvider _commProviderNoProxy;
        private readonly Timer _timer;
        private readonly bool _isBackup;

        /// <summary>
        /// The interval is in milliseconds, and the default of 600000 is ten minutes. The timer
        /// starts at once, so the first ping comes one interval later.
        /// </summary>
        public PingWorker(IHttpProtocolProvider commProvider, bool isBackup, long interval = 10 * 60 * 1000/*10 minutes*/)
        {
            _commProviderNoProxy = commProvider;
            _isBackup = isBackup;
            _timer = new Timer(interval);
            _timer.AutoReset = true;
            _timer.Elapsed += _timer_Elapsed;
            _timer.Start();
        }

        public void Dispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }

        /// <summary>
        /// Any failure of the ping is ignored, and the next tick pings again.
        /// </summary>
        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _commProviderNoProxy.PingServer(_isBackup);
            }
            catch
            {
            }
        }
    }
}
