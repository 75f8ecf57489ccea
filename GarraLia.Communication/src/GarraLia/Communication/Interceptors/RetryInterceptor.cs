/*
 * Repeats a proxied call that throws CommunicationLostException or AuthenticationException, up to
 * the MaxConnectionRetry preference, and rewinds stream arguments before each retry. An
 * authentication failure refreshes the token before every retry and rethrows if the refresh fails.
 * A lost connection is retried once at once, then after a token refresh, then after growing delays
 * shown as a countdown.
 */
using System;
using System.Threading;
using Castle.DynamicProxy;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Business.Exceptions;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.ServiceCommon.Services;
using GarraLia.Localization;
using Unity;

namespace GarraLia.Communication.Interceptors
{
    public class RetryInterceptor : InterceptorBase
    {
        /// <summary>
        /// Chosen once per instance, between 8 and 12 seconds.
        /// </summary>
        private readonly double _backOff;

        [Dependency]
        public IProcessControl ProcessControl { get; set; }

        [Dependency]
        public IProgressEvent ProgressEvent { get; set; }

        /// <summary>
        /// Cap on the seconds spent waiting in one Intercept call; 0 or less means no cap.
        /// </summary>
        public int MaxSeconds { get; set; }

        public RetryInterceptor()
        {
            var randomGenerator = new Random();
            _backOff = 8d + randomGenerator.NextDouble() * 4d;
        }

        public override void Intercept(IInvocation invocation)
        {
            var isCompleted = false;
            var try1 = false;
            var retryCount = 0;
            var totalSeconds = 0;

            while (!isCompleted)
            {
                try
                {
                    invocation.Proceed();
                    isCompleted = true;
                    retryCount = 0;
                }
                catch (Exception ex) when (ex is CommunicationLostException || ex is AuthenticationException)
                {
                    if (ex is AuthenticationException)
                    {
                        // Try to refresh token
                        if (retryCount > Preferences.LocalPref.MaxConnectionRetry || !RefreshOAuthToken())
                        {
                            throw;
                        }
                    }
                    else
                    {
                        if (retryCount > Preferences.LocalPref.MaxConnectionRetry)
                        {
                            throw;
                        }

                        // With MaxConnectionRetry 3, lost connections go: immediate retry,
                        // refresh, waits for retries 1, 2 and 3, then a rethrow once retryCount
                        // reaches 4.
                        if (retryCount == 0 && try1)
                        {
                            // Try to refresh token
                            RefreshOAuthToken();
                        }
                        else if (retryCount > 0)
                        {
                            RetryDelay(invocation, retryCount, ref totalSeconds);
                        }
                    }

                    RewindStreams(invocation);

                    if (try1)
                    {
                        retryCount++;
                    }
                    else
                    {
                        try1 = true;
                    }
                }
            }
        }

        /// <summary>
        /// The wait for retry n is (2^n − 1)·b − (2^(n−1) − 1)·b, which is 2^(n−1)·b truncated.
        /// With b = 10 this gives 10, 20 and 40 seconds for retries 1, 2 and 3.
        /// </summary>
        private void RetryDelay(IInvocation input, int retryCount, ref int totalSeconds)
        {
            var coef = retryCount > 1 ? (int)(Math.Pow(2, retryCount - 1) - 1) * _backOff : 0;
            var nextRetrySec = (int)((Math.Pow(2, retryCount) - 1) * _backOff - coef);

            Logger.Warn($"Method: {input.Method.Name} - Retry #{retryCount} after {nextRetrySec}s for a total of {totalSeconds}s");

            // Waits one second at a time with a countdown. It stops early on a reconnect request
            // or once the total reaches MaxSeconds, and clears ShouldReconnect in both cases.
            for (var i = 0; i < nextRetrySec; i++)
            {
                if (ProcessControl.ShouldReconnect || MaxSeconds > 0 && totalSeconds >= MaxSeconds)
                {
                    ProcessControl.ShouldReconnect = false;
                    break;
                }
                var timeSpan = TimeSpan.FromSeconds(nextRetrySec - i);
                var message = string.Format( LocalizedStrings.Instance.connection_lost + " {0:00h}:{1:00m}:{2:00s}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds );
                ProgressEvent.RaiseMessage(message, true);
                Thread.Sleep(TimeSpan.FromSeconds(1));
                totalSeconds++;
                ProcessControl.CheckStopEvents(0);
            }

            // Clears the countdown message once waiting ends.
            ProgressEvent.RaiseMessage("", true);
        }
    }
}
