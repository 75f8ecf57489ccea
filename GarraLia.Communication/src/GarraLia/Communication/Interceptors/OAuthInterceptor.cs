/*
 * Retries a proxied call once after an AuthenticationException if the token refresh succeeds,
 * rewinding stream arguments first. A failed refresh or a second authentication failure is
 * rethrown.
 */
using System;
using Castle.DynamicProxy;
using GarraLia.Communication.Protocols;
using GarraLia.RemotingSharedLib.Business.Exceptions;

namespace GarraLia.Communication.Interceptors
{
    public class OAuthInterceptor : InterceptorBase
    {
        public override void Intercept(IInvocation invocation)
        {
            var isCompleted = false;
            // Allows a single refresh, so a repeated failure ends the loop instead of refreshing
            // forever.
            var tryWithOldToken = true;

            while (!isCompleted)
            {
                try
                {
                    invocation.Proceed();
                    isCompleted = true;
                }
                catch (Exception ex) when (ex is AuthenticationException)
                {
                    // Try to refresh token
                    if (tryWithOldToken && RefreshOAuthToken())
                    {
                        // Rewind current stream parameters to retry
                        RewindStreams(invocation);
                        tryWithOldToken = false;
                        continue;
                    }

                    throw;
                }
            }
        }
    }
}
